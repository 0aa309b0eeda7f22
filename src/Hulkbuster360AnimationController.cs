using UnityEngine;

/// <summary>
/// Holds whether the player's gaze input is being received during the Durability stage and hands it
/// to the Hulkbuster's Animator as the bool parameter of the same name.
/// </summary>
public class Hulkbuster360AnimationController : MonoBehaviour {

	#region Setup
	internal bool INPUTisBEINGRECEIVED;
	private Animator hulkbusterAnimator;
	#endregion

	#region Standard Unity-Callbacks
	void Awake(){
		hulkbusterAnimator = GetComponent<Animator>();
	}

	void Update(){
		if( hulkbusterAnimator != null ){
			hulkbusterAnimator.SetBool("INPUTisBEINGRECEIVED", INPUTisBEINGRECEIVED);
		}
	}
	#endregion
}
