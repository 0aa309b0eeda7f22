/*
 * Sets every localized image and label in the game scene once, when Start runs. Start reads the
 * app locale from LocalizationManager, turns it into one index, and uses that index to pick an
 * entry from each parallel array: sprites for images, strings for texts. Every array must be
 * filled in the inspector in the same language order: 0 for the default, 1 for CAN_FR and 2 for
 * MEX. The unlock-story label is the one exception, because it has its own slot for the US locale.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameLocalization : MonoBehaviour {

	/// <summary>
	/// Shared index into every per-language array. Start overwrites it, so any value set in the
	/// inspector is ignored.
	/// </summary>
	public int localeSetting;
	
	public Image encouragement1;
	public Sprite[] encouragement1Sprites;
	public Image encouragement2;
	public Sprite[] encouragement2Sprites;
	public Image encouragement3;
	public Sprite[] encouragement3Sprites;
	public Image encouragement4;
	public Sprite[] encouragement4Sprites;
	public Image encouragement5;
	public Sprite[] encouragement5Sprites;

	public Image[] swipeLeft;
	public Sprite[] swipeLeftSprites;
	public Image swipeRight;
	public Sprite[] swipeRightSprites;

	public Image tap, tap2;
	public Sprite[] tapSprites;

	public Image doubleTap, doubleTap2;
	public Sprite[] doubleTapSprites;
	
	public Image tripleTap, tripleTap2;
	public Sprite[] tripleTapSprites;

	public Image rapidTap;
	public Sprite[] rapidTapSprites;
	public Image rapidTap2;
	public Sprite[] rapidTap2Sprites;

	public Image damage2;
	public Sprite[] damage2Sprites;
	public Image damage5;
	public Sprite[] damage5Sprites;
	public Image damage10;
	public Sprite[] damage10Sprites;
	public Image countdown;
	public Sprite[] countdownSprites;
	public Image damage;
	public Sprite[] damageSprites;
	public Image hulkdiverted;
	public Sprite[] hulkdivertedSprites;

	/// <summary>
	/// Each comic panel image takes the entry at its own position in the chosen language array, so
	/// these arrays line up with comicPanels by index.
	/// </summary>
	public Image[] comicPanels;
	public Sprite[] englishSprites;
	public Sprite[] frenchSprites;
	public Sprite[] spanishSprites;

	public Text gameover;
	public string[] gameoverText;

	public Text gamewon;
	public string[] gamewonText;

	public Text gamelost;
	public string[] gamelostText;

	public Text paused;
	public string[] pausedText;

	public Text success;
	public string[] successText;

	public Text[] restart;
	public string[] restartText;

	public Text mainmenu;
	public string[] mainmenuText;

	public Text exit;
	public string[] exitText;

	public Text resume;
	public string[] resumeText;

	public Text quit;
	public string[] quitText;

	public Text play;
	public string[] playText;

	public Text unlocknow;
	public string[] unlocknowText;

	public Text unlocklater;
	public string[] unlocklaterText;

	public Text continueStory;
	public string[] continueStoryText;

	public Text unlockStory;
	public string[] unlockStoryText;

	public Text gameon;
	public string[] gameonText;

	public Text gameoncopy;
	public string[] gameoncopyText;

	// Use this for initialization
	void Start () {
		// MEX gives 2 and CAN_FR gives 1. Every other locale, including US, falls back to 0. For
		// example, CAN_FR makes each assignment below read element 1.
		if(LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.MEX)
			localeSetting = 2;
		else if(LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.CAN_FR)
			localeSetting = 1;
		else
			localeSetting = 0;

		// Each array needs at least localeSetting + 1 entries. A shorter array throws
		// IndexOutOfRangeException, and every assignment after it in Start is skipped.
		encouragement1.sprite = encouragement1Sprites[localeSetting];
		encouragement2.sprite = encouragement2Sprites[localeSetting];
		encouragement3.sprite = encouragement3Sprites[localeSetting];
		encouragement4.sprite = encouragement4Sprites[localeSetting];
		encouragement5.sprite = encouragement5Sprites[localeSetting];

		swipeRight.sprite = swipeRightSprites[localeSetting];
		// All swipe-left images share one sprite per language, so there is no per-image array.
		foreach(Image swipes in swipeLeft) {
			swipes.sprite = swipeLeftSprites[localeSetting];
		}

		// Both tap images, and likewise the double-tap and triple-tap pairs, read the same array.
		// Rapid tap has a separate array for its second image.
		tap.sprite = tapSprites[localeSetting];
		tap2.sprite = tapSprites[localeSetting];

		doubleTap.sprite = doubleTapSprites[localeSetting];
		doubleTap2.sprite = doubleTapSprites[localeSetting];

		tripleTap.sprite = tripleTapSprites[localeSetting];
		tripleTap2.sprite = tripleTapSprites[localeSetting];

		rapidTap.sprite = rapidTapSprites[localeSetting];
		rapidTap2.sprite = rapidTap2Sprites[localeSetting];

		damage2.sprite = damage2Sprites[localeSetting];
		damage5.sprite = damage5Sprites[localeSetting];
		damage10.sprite = damage10Sprites[localeSetting];
		countdown.sprite = countdownSprites[localeSetting];
		damage.sprite = damageSprites[localeSetting];
		hulkdiverted.sprite = hulkdivertedSprites[localeSetting];

		gameover.text = gameoverText[localeSetting];
		gamewon.text = gamewonText[localeSetting];
		gamelost.text = gamelostText[localeSetting];
		paused.text = pausedText[localeSetting];

		success.text = successText[localeSetting];

		exit.text = exitText[localeSetting];
		mainmenu.text = mainmenuText[localeSetting];

		resume.text = resumeText[localeSetting];

		gameon.text = gameonText[localeSetting];
		gameoncopy.text = gameoncopyText[localeSetting];

		unlocknow.text = unlocknowText[localeSetting];
		unlocklater.text = unlocklaterText[localeSetting];

		// US reads fixed slot 3, so unlockStoryText needs four entries. A non-US locale other than
		// MEX or CAN_FR still reads index 0 here.
		if(LocalizationManager.Instance.appLocale != LocalizationManager.LOCALE.US)
			unlockStory.text = unlockStoryText[localeSetting];
		else
			unlockStory.text = unlockStoryText[3];

		continueStory.text = continueStoryText[localeSetting];


		play.text = playText[localeSetting];
		quit.text = quitText[localeSetting];

		foreach(Text restarts in restart) {
			restarts.text = restartText[localeSetting];
		}

		// englishSprites, frenchSprites and spanishSprites must each be at least as long as
		// comicPanels. Only the array for the current localeSetting is read.
		for(int i = 0; i < comicPanels.Length; i++) {
			if(localeSetting == 0) {
				comicPanels[i].sprite = englishSprites[i];
			}
			else if(localeSetting == 1) {
				comicPanels[i].sprite = frenchSprites[i];
			}
			else if(localeSetting == 2) {
				comicPanels[i].sprite = spanishSprites[i];
			}
		}
	}
}
