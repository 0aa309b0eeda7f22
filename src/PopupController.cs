/*
 * Shows a popup for a character, with a scrollable set of hero sprites, an optional location
 * banner and body text that gets the character's name filled in. SetCharacter and
 * SetAlternateSelection pick a sprite array, reset the index, show the canvas and start
 * UpdateText, which waits for the body text before rewriting it. The scroll methods step through
 * whichever array was picked last, and TapToDismiss hides the popup and raises a static event.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class PopupController : MonoBehaviour 
{
	public enum POPUP_TYPE
	{
		UNKNOWN,
		TRACKER,
		UNLOCKED
	}

	/// <summary>
	/// Static, so subscribers hear dismissals from any popup instance.
	/// </summary>
	public static event System.Action DidDismissPopup;

	public POPUP_TYPE popupType;
	public Text body;
	public GameObject canvas;
	public Image heroImage;

	public GameObject[] arrowButtons;

	public Sprite[] blackwidowSprites;
	public Sprite[] hawkeyeSprites;
	public Sprite[] thorSprites;
	public Sprite[] captainamericaSprites;
	public Sprite[] ironmanSprites;
	public Sprite[] visionSprites;
	public Sprite[] hulkSprites;
	public Sprite[] hulkbusterSprites;
	public Sprite[] ultronSprites;
	public Sprite[] vrSprites;
	public Sprite[] comicSprites;

	public bool photoOp;
	public GameObject banner;
	public Text bannerText;
	
	/// <summary>
	/// Maps the nine characters to their sprite arrays; the VR and comic arrays are not in it.
	/// </summary>
	protected Dictionary<CharacterNavManager.CHARACTER, Sprite[]> heroSprites;
	protected Sprite[] currentHeroSprites;
	protected int currentSpriteIndex;
	/// <summary>
	/// Lets either selection method build the table itself when it runs before Start.
	/// </summary>
	protected bool initialized;

	protected virtual void Start()
	{
		Initialize();
	}

	private void Initialize()
	{
		heroSprites = new Dictionary<CharacterNavManager.CHARACTER, Sprite[]>();
		heroSprites[CharacterNavManager.CHARACTER.BLACKWIDOW] = blackwidowSprites;
		heroSprites[CharacterNavManager.CHARACTER.HAWKEYE] = hawkeyeSprites;
		heroSprites[CharacterNavManager.CHARACTER.THOR] = thorSprites;
		heroSprites[CharacterNavManager.CHARACTER.CAPTAINAMERICA] = captainamericaSprites;
		heroSprites[CharacterNavManager.CHARACTER.IRONMAN] = ironmanSprites;
		heroSprites[CharacterNavManager.CHARACTER.VISION] = visionSprites;
		heroSprites[CharacterNavManager.CHARACTER.HULK] = hulkSprites;
		heroSprites[CharacterNavManager.CHARACTER.HULKBUSTER] = hulkbusterSprites;
		heroSprites[CharacterNavManager.CHARACTER.ULTRON] = ultronSprites;

		initialized = true;
	}

	public virtual void SetCharacter(CharacterNavManager.CHARACTER character)
	{
		// Clearing the body between hide and show makes UpdateText wait until the text is set
		// again, instead of rewriting the old text.
		TogglePopUp(false);
		body.text = string.Empty;
		TogglePopUp(true);

		if (!initialized)
		{
			Initialize();
		}

		if (banner != null)
		{
			if (!photoOp)
			{
				// Outside photo mode the banner is hidden for these two characters; a character
				// with no label branch below keeps whatever text the banner last showed.
				if (character != CharacterNavManager.CHARACTER.BLACKWIDOW &&
					character != CharacterNavManager.CHARACTER.CAPTAINAMERICA)
				{
					banner.SetActive(true);
				}
				else
				{
					banner.SetActive(false);
				}

				if (character == CharacterNavManager.CHARACTER.HULK)
				{
					bannerText.text = "TOYS AISLE";
				}
				else if (character == CharacterNavManager.CHARACTER.ULTRON)
				{
					bannerText.text = "ELECTRONICS";
				}
				else if (character == CharacterNavManager.CHARACTER.HULKBUSTER)
				{
					bannerText.text = "TOYS AISLE";
				}
				else if (character == CharacterNavManager.CHARACTER.THOR)
				{
					bannerText.text = "FRONT OF STORE";
				}
				else if (character == CharacterNavManager.CHARACTER.IRONMAN)
				{
					bannerText.text = "SNACKS AISLE";
				}
			}
			else
			{
				// In photo mode the banner is always shown, with one label for HULKBUSTER and
				// another for every other character.
				banner.SetActive(true);

				if (character == CharacterNavManager.CHARACTER.HULKBUSTER)
				{
					bannerText.text = "TOYS AISLE";
				}
				else
				{
					bannerText.text = "SNACKS AISLE";
				}
			}
		}
		
		// Throws if the character is not one of the nine keys, and slot 0 needs at least one
		// sprite in the array.
		currentHeroSprites = heroSprites[character];
		currentSpriteIndex = 0;
		heroImage.sprite = currentHeroSprites[0];

		canvas.SetActive(true);

		StartCoroutine(UpdateText(character, DiscoverManager.ALT_UNLOCK.NONE));

		// When arrow buttons are set, the first two are toggled together and shown only if there
		// is another sprite to scroll to.
		if (arrowButtons.Length > 0)
		{
			if (currentHeroSprites.Length > 1)
			{
				Debug.Log("NEED BUTTONS");
				arrowButtons[0].SetActive(true);
				arrowButtons[1].SetActive(true);
			}
			else
			{
				Debug.Log("DONT NEED BUTTONS");
				arrowButtons[0].SetActive(false);
				arrowButtons[1].SetActive(false);
			}
		}
	}

	public virtual void SetAlternateSelection(DiscoverManager.ALT_UNLOCK selection)
	{
		if (!initialized)
		{
			Initialize();
		}

		// Any selection other than VR or COMIC keeps the array picked by the previous call.
		if (selection == DiscoverManager.ALT_UNLOCK.VR)
		{
			currentHeroSprites = vrSprites;
		}
		else if (selection == DiscoverManager.ALT_UNLOCK.COMIC)
		{
			currentHeroSprites = comicSprites;
		}

		if (banner != null)
		{
			banner.SetActive(true);
			if (selection == DiscoverManager.ALT_UNLOCK.COMIC)
			{
				bannerText.text = "SODA AISLE";
			}
			else if (selection == DiscoverManager.ALT_UNLOCK.VR)
			{
				bannerText.text = "SNACKS AISLE";
			}
		}

		currentSpriteIndex = 0;
		heroImage.sprite = currentHeroSprites[0];
		
		canvas.SetActive(true);
		
		// AVENGERS is passed so UpdateText picks the alternate strings instead of replacing the
		// name placeholder.
		StartCoroutine(UpdateText(CharacterNavManager.CHARACTER.AVENGERS, selection));
		
		if (arrowButtons.Length > 0)
		{
			if (currentHeroSprites.Length > 1)
			{
				Debug.Log("NEED BUTTONS");
				arrowButtons[0].SetActive(true);
				arrowButtons[1].SetActive(true);
			}
			else
			{
				Debug.Log("DONT NEED BUTTONS");
				arrowButtons[0].SetActive(false);
				arrowButtons[1].SetActive(false);
			}
		}
	}
	
	private IEnumerator UpdateText(CharacterNavManager.CHARACTER character, DiscoverManager.ALT_UNLOCK alt)
	{
		// Polls once per frame until the body holds text, then waits one more frame before
		// rewriting it.
		while (string.IsNullOrEmpty(body.text))
		{
			yield return null;
		}

		yield return null;
		
		// For AVENGERS, only UNLOCKED and TRACKER popups get new text, chosen by the alternate;
		// other popup types leave the body unchanged.
		if (character == CharacterNavManager.CHARACTER.AVENGERS && popupType == POPUP_TYPE.UNLOCKED)
		{
			if (alt == DiscoverManager.ALT_UNLOCK.VR)
			{
				body.text = LocalizationManager.Instance.GetStringForPopup("unlockedVr_body");
			}
			else if (alt == DiscoverManager.ALT_UNLOCK.COMIC)
			{
				body.text = LocalizationManager.Instance.GetStringForPopup("unlockedComic_body");
			}
		}
		else if (character == CharacterNavManager.CHARACTER.AVENGERS && popupType == POPUP_TYPE.TRACKER)
		{
			if (alt == DiscoverManager.ALT_UNLOCK.VR)
			{
				body.text = LocalizationManager.Instance.GetStringForPopup("scanSign_vr");
			}
			else if (alt == DiscoverManager.ALT_UNLOCK.COMIC)
			{
				body.text = LocalizationManager.Instance.GetStringForPopup("scanSign_comic");
			}
		}
		else if (character != CharacterNavManager.CHARACTER.AVENGERS)
		{
			// Puts the localized character name in place of each %% placeholder.
			body.text = body.text.Replace("%%", LocalizationManager.Instance.GetStringForCharacterText("name", character));
		}
	}

	public void TogglePopUp(bool show)
	{
		canvas.SetActive(show);
	}

	public void TapToDismiss()
	{
		canvas.SetActive(false);
		
		if (banner != null)
		{
			banner.SetActive(false);
		}

		if (DidDismissPopup != null)
		{
			DidDismissPopup();
		}
	}

	public virtual void ScrollLeft()
	{
		// Wraps from the first sprite to the last; otherwise the index just drops by one, e.g.
		// with three sprites 0 goes to 2 and 2 goes to 1.
		currentSpriteIndex = currentSpriteIndex == 0 ? currentHeroSprites.Length - 1 : (currentSpriteIndex - 1) % currentHeroSprites.Length;
		heroImage.sprite = currentHeroSprites[currentSpriteIndex];
	}

	public virtual void ScrollRight()
	{
		// Wraps past the end, e.g. with three sprites index 2 goes back to 0.
		currentSpriteIndex = (currentSpriteIndex + 1) % currentHeroSprites.Length;
		heroImage.sprite = currentHeroSprites[currentSpriteIndex];
	}
}
