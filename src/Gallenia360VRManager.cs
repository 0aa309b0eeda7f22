/*
 * Runs the 360 VR experience scene through one static instance. While it is alive it fixes the
 * frame rate and keeps the screen awake, and every frame it casts a gaze ray from the pedestal
 * camera. It forwards each hit or miss to the UI manager, which drives the restart control and the
 * crosshair. Other code moves the experience along by passing an integer state to ChangeStateTo,
 * which can shake the camera, show the crosshair or load the menu scene. The turret and target
 * methods play named animation clips, and the UI manager calls back through Instance to reload the
 * scene.
 */
using UnityEngine;
using System.Collections;

public class Gallenia360VRManager : MonoBehaviour {

	#region Instance
	internal static Gallenia360VRManager Instance { 
		get {
			if( instance == null )
				return null;
			return instance;
		}
	}
	private static Gallenia360VRManager instance;

	#endregion 

	#region Unity Game Inspector Variables
	[SerializeField]
	internal enum VRExperienceStates {
		Start,
		Strength,
		Accuracy,
		Durability,
		Maneuverability,
		End = 10
	}
	private VRExperienceStates activeState;

	[SerializeField]
	internal CameraAlternator PedestalCamera;
	[SerializeField]
	internal Animation TurretAnimation;
	[SerializeField]
	internal Animation TargetsAnimation;
	[SerializeField]
	internal Hulkbuster360AnimationController HulkbusterController;
	[SerializeField]
	internal Gallenia360VRUIManager MyUIManager;
	[SerializeField]
	internal IndividualParticleSystemComponent[] muzzleShots = new IndividualParticleSystemComponent[4];

	#endregion

	#region Animation-Clip Names
	private readonly string TurretFireAnimationClip = "fire";
	private readonly string TurretPopUpAnimationClip = "popUp";
	private readonly string TurretPushDownAnimationClip = "popDown";
	private readonly string TargetsAnimationClip = "targetsToDestroy";
	#endregion

	#region Setup

	private RaycastHit hitInfo;

	private GyroRotation myGyroComponent;
	/// <summary>
	/// Records whether the restart UI was last told to animate. ToggleAnimationOnRestartUI is then
	/// called only when the gaze moves onto or off the restart object, not every frame.
	/// </summary>
	private bool hasRESTARTANIMATION;
	#endregion

	#region Standard Unity-Callbacks
	void Awake(){
		// A second manager destroys its own object immediately and leaves the instance to the
		// first.
		if (instance!=null) { DestroyImmediate(gameObject); return; } 
		instance = this;
		// OnDestroy restores both settings, but only in the registered instance.
		Application.targetFrameRate = 30; 
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		PedestalCamera.ChangeToASingleCamera();
	}

	void OnEnable(){
		if( myGyroComponent == null ){
			myGyroComponent = PedestalCamera.GetComponent<GyroRotation>();
		}
	}

	void Start(){
		if( muzzleShots.Length > 0 ){
			foreach( IndividualParticleSystemComponent _individualParticle in muzzleShots ){
				_individualParticle.PlayTheEffectInAccordance(false);
			}
		}
	}

	void OnDestroy(){
		if (instance != this) { return; }
		Application.targetFrameRate = -1; 
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}

	void Update(){
		// The mask 1 << 9 limits the ray to layer 9, and with Mathf.Infinity any collider on that
		// layer straight ahead counts as a hit.
		if( Physics.Raycast (PedestalCamera.transform.position, PedestalCamera.transform.forward, out hitInfo, Mathf.Infinity, 1 << 9) ) {
			if (!hasRESTARTANIMATION && hitInfo.transform.gameObject.GetInstanceID () == MyUIManager.RestartGameobjectID) {
				hasRESTARTANIMATION = true;
				MyUIManager.ToggleAnimationOnRestartUI (hasRESTARTANIMATION);
			} else if (hasRESTARTANIMATION && hitInfo.transform.gameObject.GetInstanceID () != MyUIManager.RestartGameobjectID) {
				hasRESTARTANIMATION = false;
				MyUIManager.ToggleAnimationOnRestartUI (hasRESTARTANIMATION);
			} 
			// In Durability, any hit on the layer counts, not just the restart object: it marks
			// input as received and turns the crosshair green, and a miss undoes both.
			if( activeState == VRExperienceStates.Durability ){
				HulkbusterController.INPUTisBEINGRECEIVED = true;
				MyUIManager.SetMaterialOnCrossHairToGreen(true);
			}
		} else {
			if (hasRESTARTANIMATION) {
				hasRESTARTANIMATION = false;
				MyUIManager.ToggleAnimationOnRestartUI (hasRESTARTANIMATION);
			} 
			if( activeState == VRExperienceStates.Durability ){
				HulkbusterController.INPUTisBEINGRECEIVED = false;
				MyUIManager.SetMaterialOnCrossHairToGreen(false);
			}
		}
	}
	#endregion

	#region Interface Methods
	internal void ToggleActionStatUserInterface(bool _toACTIVATE, bool _toDELAY ){
		MyUIManager.ToggleActionPanelTo(_toACTIVATE, _toDELAY);
	}

	internal void ChangeStateTo(int _state){
		// Any integer is stored as is; a value with no case below changes nothing else.
		activeState = (VRExperienceStates)_state;
		switch (activeState) {
			case VRExperienceStates.Start :

				break;
			case VRExperienceStates.Maneuverability :
				// Strength and Maneuverability start the same camera-shake coroutine on the gyro
				// component. Only the first argument differs: 13 here against 8.5.
				StartCoroutine( myGyroComponent.DelayShakeOnCameraBasedOn(8.5f, false, transform.up, 0.8f, 20f, 5f ) );
				break;
			case VRExperienceStates.Durability :
				MyUIManager.ToggleCrossHair(true);
				break;
			case VRExperienceStates.Accuracy :
				
				break;
			case VRExperienceStates.Strength :
				StartCoroutine( myGyroComponent.DelayShakeOnCameraBasedOn(13f, false, transform.up, 0.8f, 20f, 5f ) );
				break;
			case VRExperienceStates.End :
				Application.LoadLevel("360VR-Menu");
				break;
		}
	}

	public void PressedBackButtonInUI(){
		Application.LoadLevel("360VR-Menu");
	}

	internal void ToggleCrossHair(bool _toACTIVATE){
		MyUIManager.ToggleCrossHair(_toACTIVATE);
	}

	internal void RestartThisExperience(){
		// Reloading the current level index rebuilds the scene, so all the state of this manager
		// and the UI starts fresh.
		Application.LoadLevel(Application.loadedLevel);
	}
	#endregion

	internal void ShakeCameraForGunTurret(){
		myGyroComponent.ShakeCameraBasedOn(false, GyroRotation.DirectionOfShake.Forward, 0.8f, 20f, 7f );
	}

	internal void PopTheTurretUp(){
		TurretAnimation.Play (TurretPopUpAnimationClip);
	}

	internal void FireTheTurret(){
		TurretAnimation.Play (TurretFireAnimationClip);
	}

	internal void PushTheTurrentDown(){
		StartCoroutine (pushTheTurretDown ());
	}
	private IEnumerator pushTheTurretDown(){
		TurretAnimation.Play (TurretPushDownAnimationClip);
		// Waits until the clip finishes; deactivating the turret earlier would cut the push-down
		// animation short.
		while (TurretAnimation.isPlaying) {
			yield return null;
		}
		TurretAnimation.gameObject.SetActive(false);
	}

	internal void DestroyTheTargets(){
		TargetsAnimation.Play (TargetsAnimationClip);
	}
}
