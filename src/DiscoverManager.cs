/*
 * Runs the discover screen by listening for character and section unlocks from
 * UnlockTrackableEventHandler, saving each unlock as a PlayerPrefs flag, and switching between a
 * tracker popup and an unlocked popup through two PopupControllers. navButtons is indexed by
 * character enum value for entries 0–8, and by 9 plus the ALT_UNLOCK value for the VR and comic
 * entries. Start hides buttons for content that is already unlocked, then picks which tracker to
 * open from GalleniaCache.lastLevel. After an unlock, RemoveFromMenu polls didDismissPopup before
 * animating the button away. ShowPopup and ShowAlternatePopup clear that flag, and the
 * DidDismissPopup event sets it.
 */
using UnityEngine;
using System.Collections;

public class DiscoverManager : MonoBehaviour {
	/// <summary>
	/// VR and COMIC serve as offsets from 9 into navButtons, and their names become PlayerPrefs
	/// keys. NONE marks that a character tracker, not a section tracker, is showing.
	/// </summary>
	public enum ALT_UNLOCK {VR = 0, COMIC, NONE };
	public UnityEngine.UI.Image navBg;
	/// <summary>
	/// Static, so other code can read the tracked character without a reference to this component.
	/// It is reassigned by both ShowTracker and ShowAlternateTracker.
	/// </summary>
	public static CharacterNavManager.CHARACTER currentCharacter = CharacterNavManager.CHARACTER.HAWKEYE;

	public static ALT_UNLOCK alternateSelection = ALT_UNLOCK.NONE;
	public PopupController unlockedController, trackerController;
	public GameObject nothingToUnlockPrefab;
	public GameObject[] navButtons;
	/// <summary>
	/// RemoveFromMenu polls this flag. It is cleared when an unlocked popup opens and set when any
	/// popup reports dismissal.
	/// </summary>
	private bool didDismissPopup;

	/// <summary>
	/// Inspector switch: when ticked, the next Update wipes all PlayerPrefs and then unticks
	/// itself.
	/// </summary>
	public bool resetPP = false;


	// Use this for initialization
	void Start () 
	{
		// These are static events, so the matching removals in OnDestroy keep them from calling
		// into a destroyed component.
		UnlockTrackableEventHandler.CharacterUnlocked += HandleCharacterUnlocked;
		UnlockTrackableEventHandler.AlternateUnlocked += HandleAlternateUnlocked;

		PopupController.DidDismissPopup += HandleDidDismissPopup;
		// Assumes character enum values 0–8 line up with the first nine navButtons.
		for(int i = 0; i < 9; ++i)
		{
			// Check for ids so we don't remove nav buttons that are already unlocked.
			bool show = !LockedContentManager.IsCharacterUnlocked((CharacterNavManager.CHARACTER)i);
			navButtons[i].SetActive(show);
		}

		// Only the US locale updates the VR and comic buttons; in other locales, entries 9 and 10
		// keep their scene state.
		if (LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.US)
		{
			for(int i = 0; i < 2; ++i)
			{
				// Check for ids so we don't remove nav buttons that are already unlocked.
				bool show = !LockedContentManager.IsSectionUnlocked((ALT_UNLOCK)i);
				navButtons[9+i].SetActive(show);
			}
		}

		Debug.Log("**** GALLENIA LAST LEVEL ****:" + GalleniaCache.lastLevel);

		// lastLevel holds the name of the scene the player came back from, and the matching nav
		// entry is reselected.
		if (GalleniaCache.lastLevel == "Characters")
		{
			navButtons[(int)CharacterNavManager.GetSelectedCharacter()].GetComponent<UnityEngine.UI.Toggle>().isOn = true;
			ShowTracker(CharacterNavManager.GetSelectedCharacter().ToString());
		}
		else if (GalleniaCache.lastLevel == "360VR-Menu")
		{
			navButtons[9].GetComponent<UnityEngine.UI.Toggle>().isOn = true;
			ShowAlternateTracker(ALT_UNLOCK.VR);
		}
		else if (GalleniaCache.lastLevel == "Comic")
		{
			navButtons[10].GetComponent<UnityEngine.UI.Toggle>().isOn = true;
			ShowAlternateTracker(ALT_UNLOCK.COMIC);
		}
		else
		{
			// Find the first character that is still locked.
			for(int i = 0; i < 9; ++i)
			{
				// The first character still locked gets the tracker. If all nine are unlocked, no
				// toggle is turned on and no tracker opens.
				if (!LockedContentManager.IsCharacterUnlocked((CharacterNavManager.CHARACTER)i))
				{
					navButtons[i].GetComponent<UnityEngine.UI.Toggle>().isOn = true;
					ShowTracker(((CharacterNavManager.CHARACTER)i).ToString());
					break;
				}
			}
		}
	}

	void OnDestroy()
	{
		UnlockTrackableEventHandler.CharacterUnlocked -= HandleCharacterUnlocked;
		UnlockTrackableEventHandler.AlternateUnlocked -= HandleAlternateUnlocked;
		PopupController.DidDismissPopup -= HandleDidDismissPopup;
	}

	void Update()
	{
		if (resetPP)
		{
			// DeleteAll clears every PlayerPrefs key, not only the unlock flags. Only the nine
			// character buttons are shown again; entries 9 and 10 are left as they are.
			PlayerPrefs.DeleteAll();
			for(int i = 0; i < 9; ++i)
			{
				navButtons[i].SetActive(true);
			}
			resetPP = false;
		}
	}

	void HandleDidDismissPopup ()
	{
		didDismissPopup = true;
	}

	void HandleCharacterUnlocked (CharacterNavManager.CHARACTER obj)
	{
		// The order matters: ShowPopup clears didDismissPopup before StartCoroutine runs
		// RemoveFromMenu up to its first check, so the coroutine waits for this popup to close.
		UnlockCharacter(obj.ToString());
		HideTracker();
		ShowPopup(obj);
		StartCoroutine(RemoveFromMenu((int)obj));
	}

	void HandleAlternateUnlocked (ALT_UNLOCK obj)
	{
		Debug.Log("Player Pref named: " + obj.ToString());
		// The key is the ALT_UNLOCK name, "VR" or "COMIC".
		UnlockCharacter(obj.ToString());
		HideTracker();
		ShowAlternatePopup(obj);
		// VR maps to button 9 and COMIC to button 10.
		StartCoroutine(RemoveFromMenu(9 + (int)obj));
	}

	IEnumerator RemoveFromMenu(int character) 
	{
		// Wait until popup is dismissed before removing from discover.
		while (!didDismissPopup)
		{
			yield return null;
		}

		RectTransform charButton = navButtons[character].GetComponent<RectTransform>();
		float t = Time.time;

		// Grow the tap target a bit.
		while (Time.time - t < 0.25f)
		{
			float step = Time.time - t;
			// Lerp starts from the current scale with t equal to the elapsed seconds, so it eases
			// toward 1.25. For example, at 0.1 s each frame covers 10% of the remaining gap, and
			// the loop ends before reaching 1.25 exactly.
			charButton.localScale = Vector3.Lerp (charButton.localScale, Vector3.one * 1.25f, step);

			yield return null;
		}

		// Shrink the tap target off the screen.
		t = Time.time;
		while (Time.time - t < 0.5f)
		{
			float step = Time.time - t;
			// The same easing runs over 0.5 s toward zero. The scale is not exactly zero when the
			// loop ends, but SetActive(false) hides the button anyway.
			charButton.localScale = Vector3.Lerp(charButton.localScale, Vector3.zero, step);
			
			yield return null;
		}

		// Remove from the menu.
		navButtons[character].SetActive(false);

		yield return null;

		// The all-unlocked check runs one frame after the button is hidden.
		if (LockedContentManager.DidUnlockAll())
		{
			Instantiate(nothingToUnlockPrefab);
		}
	}

	void ShowPopup(CharacterNavManager.CHARACTER character)
	{
		unlockedController.SetCharacter(character);
		// Cleared before the popup opens, so only a dismissal that comes after this point releases
		// RemoveFromMenu.
		didDismissPopup = false;
		unlockedController.TogglePopUp(true);
	}
	
	void ShowAlternatePopup(ALT_UNLOCK alt)
	{
		unlockedController.SetAlternateSelection(alt);
		didDismissPopup = false;

		unlockedController.TogglePopUp(true);
	}
	
	void UnlockCharacter(string character)
	{
		// The flag is stored under the enum name with value 1, and Save writes it out immediately.
		PlayerPrefs.SetInt(character, 1);
		PlayerPrefs.Save();
	}

	void ShowTracker(string characterName)
	{
		// Enum.Parse throws ArgumentException for a name that is not in CHARACTER. The callers
		// here pass enum ToString values.
		currentCharacter = (CharacterNavManager.CHARACTER)System.Enum.Parse(typeof(CharacterNavManager.CHARACTER), characterName);
		alternateSelection = ALT_UNLOCK.NONE;
		HideTracker();
		navBg.color = CharacterNavManager.GetCharacterColor(currentCharacter);
		Debug.Log("CHAR " + currentCharacter);
		trackerController.SetCharacter(currentCharacter);
		trackerController.TogglePopUp(true);
	}
	
	/// <summary>
	/// Parameterless entry points let UI events open a section tracker without passing an
	/// ALT_UNLOCK value.
	/// </summary>
	public void ShowVRTracker()
	{
		ShowAlternateTracker(ALT_UNLOCK.VR);
	}
	
	public void ShowComicTracker()
	{
		ShowAlternateTracker(ALT_UNLOCK.COMIC);
	}

	void ShowAlternateTracker(ALT_UNLOCK alt)
	{
		// Section trackers use the AVENGERS entry for the background color.
		currentCharacter = CharacterNavManager.CHARACTER.AVENGERS;
		alternateSelection = alt;
		HideTracker();
		navBg.color = CharacterNavManager.GetCharacterColor(currentCharacter);
		Debug.Log("CHAR " + currentCharacter);
		trackerController.SetAlternateSelection(alternateSelection);
		
		trackerController.TogglePopUp(true);
	}

	void HideTracker()
	{
		trackerController.TogglePopUp(false);
	}
}
