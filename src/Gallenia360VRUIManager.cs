/*
 * Drives the HUD for the 360 VR scene. It scales the action panel open or closed over half a
 * real-time second with opening and closing sounds, and reveals one action sequence per opening.
 * It also swaps the crosshair material and runs the gaze-to-restart spin. The manager reports gaze
 * changes through ToggleAnimationOnRestartUI and reads RestartGameobjectID to recognize the
 * restart object.
 */
using UnityEngine;
using System.Collections;

public class Gallenia360VRUIManager : MonoBehaviour {

	#region Unity Inspector Variables
	[SerializeField]
	internal Transform InfoUI;
	[SerializeField]
	internal Transform ActionUI;
	[SerializeField]
	internal AudioClip HUDOpeningClip;
	[SerializeField]
	internal AudioClip HUDClosingClip;

	[SerializeField]
	internal GameObject CrossHair;
	[SerializeField]
	internal Material WhiteHair;
	[SerializeField]
	internal Material GreenHair;

	[SerializeField]
	internal Animation RestartUI;
	[SerializeField]
	internal Material MexicanRestartMaterial;
	[SerializeField]
	internal MeshRenderer SwitchIconRenderer;

	[SerializeField]
	internal GameObject[] ActionSequences = new GameObject[4];
	/// <summary>
	/// Starts before the first sequence and advances on each opening, capped at 3. Four openings
	/// show ActionSequences[0] through [3]; later openings reuse [3], and closing hides the current
	/// one.
	/// </summary>
	private int index = -1;
	#endregion

	#region Support-Setup
	private float actionUIScaleX = 17f;
	private float actionUIScaleY = 13f;  
	/// <summary>
	/// Mirrors the crosshair's current material so it is reassigned only on a change; false means
	/// white is taken to be showing at start.
	/// </summary>
	private bool isMATERIALSET;
	private bool toRESTART;

	private AudioSource myAudioSource;
	#endregion

	#region Computed Properties
	internal int RestartGameobjectID{
		get {
			// Gives 0 when RestartUI is unassigned; the manager compares this ID against the
			// instance ID of each hit object.
			return (RestartUI) ? RestartUI.gameObject.GetInstanceID() : 0;
		}
	}
	#endregion

	#region Monobehaviour Standard Unity Callbacks
	void OnEnable(){
		if( myAudioSource == null ){
			myAudioSource = GetComponent<AudioSource>();
		}
	}

	void Start(){
		// With the MEX locale, the switch icon takes the alternate restart material.
		if( LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.MEX ) {
			SwitchIconRenderer.material = MexicanRestartMaterial;
		}
	}
	#endregion

	internal void ToggleActionPanelTo(bool _toACTIVE, bool _toDELAY ){
		if (_toACTIVE && index < 3) { 
			index += 1; 
		}
		StartCoroutine (scaleActionUI (_toACTIVE, _toDELAY ) );
	}
	private IEnumerator scaleActionUI(bool _toENLARGE, bool _toDELAY){

		if (_toDELAY) { 
			yield return new WaitForSeconds (2f);
		} 
		// Only Y animates: opening runs from (17,1,1) to (17,13,1), and closing swaps the two. At
		// _t = 0.5, Y is 7 either way.
		Vector3 _startScale =  new Vector3 ( actionUIScaleX ,1, 1);
		Vector3 _endScale = new Vector3 ( actionUIScaleX ,actionUIScaleY, 1);
		if(!_toENLARGE) {
			Vector3 _temp = _endScale;
			_endScale = _startScale;
			_startScale = _temp;
			playThisAudioClip(HUDClosingClip);
		} else {
			playThisAudioClip (HUDOpeningClip);
		}
		
		float _t = 0;
		float _lastTime = Time.realtimeSinceStartup;
		float _timer = 0.5f;
		
		ActionUI.gameObject.SetActive(true);
		ActionUI.localScale = _startScale;
		
		while( _t < 1 ){
			ActionUI.localScale = Vector3.Lerp( _startScale, _endScale, _t);
			// Advancing by real elapsed time divided by 0.5 takes about half a second whatever
			// Time.timeScale is. At 30 fps, _t grows about 0.067 per frame, so roughly 15 frames.
			_t += (Time.realtimeSinceStartup - _lastTime)/_timer;
			_lastTime = Time.realtimeSinceStartup;
			yield return null;
		}
		ActionUI.localScale = _endScale;

		if (_toENLARGE) {
			yield return new WaitForSeconds(0.3f);
			if (index < 4) {
				ActionSequences[index].SetActive (true);
			}
		} else {
			if( index < 4 )
				ActionSequences[index].SetActive(false);
			ActionUI.gameObject.SetActive(false);
		}

		yield return null;
	}

	internal void ToggleCrossHair(bool _toACTIVATE){
		CrossHair.SetActive( _toACTIVATE );
	}

	private void playThisAudioClip(AudioClip _clip) {
		if( myAudioSource.isPlaying ) myAudioSource.Stop();
		myAudioSource.clip = _clip;
		myAudioSource.Play();
	}


	internal void SetMaterialOnCrossHairToGreen(bool _toFIRE){
		// The early return stops the material being reassigned every frame while Update keeps
		// sending the same value.
		if (isMATERIALSET == _toFIRE)
			return;
		if (_toFIRE == false) {
			CrossHair.renderer.material = WhiteHair;
			isMATERIALSET = false;
		} else if (_toFIRE == true) {
			CrossHair.renderer.material = GreenHair;
			isMATERIALSET = true;
		}
	}

	internal void ToggleAnimationOnRestartUI(bool _toACTIVATE){
		if (_toACTIVATE == false) {
			toRESTART = false;
			stopRestartAnimation ();
		} else if( _toACTIVATE == true) {
			toRESTART = true;
			// A spin that is already running is left alone rather than restarted.
			if( !RestartUI.isPlaying ){
				StartCoroutine (playAnimationOnRestartUI ());
			}
		}
	}
	IEnumerator playAnimationOnRestartUI(){
		// Speed 0.1 stretches the clip to ten times its length, which gives the gaze time to leave
		// before the restart fires.
		RestartUI["rotate"].speed =  0.1f;
		RestartUI.Play("rotate");
		while (RestartUI.isPlaying) {
			yield return null;
		}
		yield return null;
		// If the gaze left during the spin, toRESTART is false, and the fast replay in
		// stopRestartAnimation ends the wait loop above. The reload is then skipped.
		if (toRESTART) {
			Gallenia360VRManager.Instance.RestartThisExperience();
			stopRestartAnimation();
		}
	}
	private void stopRestartAnimation(){
		if( RestartUI.isPlaying ){
			RestartUI.Stop();
		}
		// Replaying at speed 100 finishes the spin almost at once.
		RestartUI["rotate"].speed = 100f;
		RestartUI.Play("rotate");
	}
}
