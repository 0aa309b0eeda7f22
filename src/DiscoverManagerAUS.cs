/*
 * Runs a discover screen with two unlock groups, one scan that unlocks all nine characters and one
 * comic scan, both raised by SharedUnlockTrackableEventHandler. navButtons[0] is the
 * all-characters entry and navButtons[1] the comic entry. A single trackerPopup object shows the
 * image to scan, with its sprite and prompt swapped per group. On an unlock, the code writes
 * PlayerPrefs flags, hides the tracker, opens unlockedController, and runs RemoveFromMenu, which
 * waits for the DidDismissPopup event before animating the button away. Section checks reuse
 * DiscoverManager.ALT_UNLOCK.COMIC.
 */
using UnityEngine;
using System.Collections;

public class DiscoverManagerAUS : MonoBehaviour {
	/// <summary>
	/// This enum is separate from DiscoverManager.ALT_UNLOCK, and COMIC is 0 here but 1 there, so
	/// the two cannot be swapped by a cast.
	/// </summary>
	public enum ALT_UNLOCK { COMIC = 0, ALLCHARACTERS = 1, NONE };

	/// <summary>
	/// Static, and it starts on the all-characters group until a tracker method changes it.
	/// </summary>
	public static ALT_UNLOCK alternateSelection = ALT_UNLOCK.ALLCHARACTERS;
	public PopupController unlockedController;
	public GameObject trackerPopup;
	public GameObject nothingToUnlockPrefab;
	public UnityEngine.UI.Image trackerImage;
	public Sprite allCharactersTracker, englishComicTracker, frenchComicTracker;
	public GameObject[] navButtons;
	public UnityEngine.UI.Text scanText;

	private bool didDismissPopup;

	// Use this for initialization
	void Start () 
	{
		SharedUnlockTrackableEventHandler.CharacterUnlocked += HandleCharacterUnlocked;
		SharedUnlockTrackableEventHandler.ComicUnlocked += HandleAlternateUnlocked;
		
		PopupController.DidDismissPopup += HandleDidDismissPopup;

		// This stays true only if every one of the nine characters is already unlocked.
		bool canUnlockAll = true;
		for(int i = 0; i < 9; ++i)
		{
			if (!LockedContentManager.IsCharacterUnlocked((CharacterNavManager.CHARACTER)i))
			{
				canUnlockAll = false;
			}
		}

		if (canUnlockAll)
		{
			// Once every character is unlocked, the all-characters entry is hidden and the comic
			// tracker opens if the comic is still locked.
			navButtons[0].SetActive(false);
			if (!LockedContentManager.IsSectionUnlocked(DiscoverManager.ALT_UNLOCK.COMIC))
			{
				ShowComicTracker();
			}
		}
		else
		{
			navButtons[0].SetActive(true);
		}

		// Only the Canadian locales update the comic button; other locales leave it as the scene
		// set it.
		if (LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.CAN_EN ||
		    LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.CAN_FR)
		{
			if (!LockedContentManager.IsSectionUnlocked(DiscoverManager.ALT_UNLOCK.COMIC))
			{
				navButtons[1].SetActive(true);
			}
			else
			{
				navButtons[1].SetActive(false);
			}
		}

		// Coming back from the Comic scene reopens the comic tracker. If Start already opened it,
		// the second call just reassigns the same values.
		if (GalleniaCache.lastLevel == "Comic")
		{
			ShowComicTracker();
		}
	}

	void OnDestroy()
	{
		SharedUnlockTrackableEventHandler.CharacterUnlocked -= HandleCharacterUnlocked;
		SharedUnlockTrackableEventHandler.ComicUnlocked -= HandleAlternateUnlocked;
		PopupController.DidDismissPopup -= HandleDidDismissPopup;
	}
	
	void HandleDidDismissPopup ()
	{
		didDismissPopup = true;
	}
	
	/// <summary>
	/// The event carries no character, because one scan unlocks all nine.
	/// </summary>
	void HandleCharacterUnlocked ()
	{
		UnlockAllCharacters();
		HideTracker();
		ShowPopup();
	}
	
	void ShowPopup()
	{
		// The popup is always set up for IRONMAN, whichever character triggered it.
		unlockedController.SetCharacter(CharacterNavManager.CHARACTER.IRONMAN);
		didDismissPopup = false;
		unlockedController.TogglePopUp(true);
	}
	
	public void ShowComicTracker()
	{
		scanText.text = LocalizationManager.Instance.GetStringForPopup("scanSign_comic");
		trackerPopup.SetActive(true);
		alternateSelection = ALT_UNLOCK.COMIC;
		// CAN_EN and AUS get the English sprite; every other locale, CAN_FR included, gets the
		// French one.
		if (LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.CAN_EN ||
		    LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.AUS)
		{
			trackerImage.sprite = englishComicTracker;
		}
		else
		{
			trackerImage.sprite = frenchComicTracker;
		}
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
			charButton.localScale = Vector3.Lerp (charButton.localScale, Vector3.one * 1.25f, step);
			
			yield return null;
		}
		
		// Shrink the tap target off the screen.
		t = Time.time;
		while (Time.time - t < 0.5f)
		{
			float step = Time.time - t;
			charButton.localScale = Vector3.Lerp(charButton.localScale, Vector3.zero, step);
			
			yield return null;
		}
		
		// Remove from the menu.
		navButtons[character].SetActive(false);
		
		yield return null;

		if (LockedContentManager.DidUnlockAll())
		{
			Instantiate(nothingToUnlockPrefab);
		}
	}

	public void ShowAllTracker()
	{
		scanText.text = LocalizationManager.Instance.GetStringForPopup("scanSign_discover");
		trackerPopup.SetActive(true);
		alternateSelection = ALT_UNLOCK.ALLCHARACTERS;
		trackerImage.sprite = allCharactersTracker;
	}
	
	void UnlockAllCharacters()
	{
		for(int i = 0; i < 9; ++i)
		{
			// The keys are the enum names for values 0–8, each set to 1.
			PlayerPrefs.SetInt(((CharacterNavManager.CHARACTER)i).ToString(), 1);
		}
		PlayerPrefs.Save();
		// Removes the all-characters button; didDismissPopup is reset first, so the coroutine waits
		// for the popup that ShowPopup opens just after.
		didDismissPopup = false;
		StartCoroutine(RemoveFromMenu(0));
	}
	
	void ShowAlternatePopup()
	{
		// unlockedController takes DiscoverManager's enum, so its COMIC value is passed here.
		unlockedController.SetAlternateSelection(DiscoverManager.ALT_UNLOCK.COMIC);
		didDismissPopup = false;
		alternateSelection = ALT_UNLOCK.COMIC;

		unlockedController.TogglePopUp(true);
	}
	
	void UnlockCharacter(string character)
	{
		PlayerPrefs.SetInt(character, 1);
		PlayerPrefs.Save();
	}
	
	void HandleAlternateUnlocked()
	{
		// "COMIC" is the same key DiscoverManager writes when its COMIC section unlocks.
		UnlockCharacter("COMIC");
		HideTracker();
		ShowAlternatePopup();
		// Index 1 is the comic entry.
		StartCoroutine(RemoveFromMenu(1));
	}

	void HideTracker()
	{
		// Hides the tracker by deactivating its object, rather than through a PopupController.
		trackerPopup.SetActive(false);
	}
}
