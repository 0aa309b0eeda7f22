/*
 * Records the current scene name in GalleniaCache.lastLevel and shows either the launch or unlock
 * button, depending on whether the VR section is unlocked.
 */
using UnityEngine;

public class VRMenuManager : MonoBehaviour {

	public GameObject unlockBtn, launchBtn;

	// Use this for initialization
	void Start () {

		GalleniaCache.lastLevel = Application.loadedLevelName;

		bool unlocked = LockedContentManager.IsSectionUnlocked( DiscoverManager.ALT_UNLOCK.VR );

		if( unlocked )
		{
			unlockBtn.SetActive( false );
			launchBtn.SetActive( true );
		}
		else
		{
			unlockBtn.SetActive( true );
			launchBtn.SetActive( false );
		}
	}
}
