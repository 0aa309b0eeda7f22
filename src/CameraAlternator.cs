using UnityEngine;

/// <summary>
/// The pedestal's camera rig: one single camera for the plain view and a left/right stereo pair for
/// the headset view; ChangeToASingleCamera keeps the single camera on and the pair off.
/// </summary>
public class CameraAlternator : MonoBehaviour {

	#region Unity-GameInspector vars
	[SerializeField]
	internal Camera SingleCamera;
	[SerializeField]
	internal Camera[] StereoCameras = new Camera[2];
	#endregion

	#region Interface Methods
	internal void ChangeToASingleCamera(){
		SingleCamera.enabled = true;
		foreach( Camera _stereoCamera in StereoCameras ){
			_stereoCamera.enabled = false;
		}
	}
	#endregion
}
