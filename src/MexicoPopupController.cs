/*
 * Extends the popup with a second, lower hero image that follows the same character and scroll
 * position as the base image, drawing from per-character arrays kept in a separate table. Each
 * override calls the base method first and then reuses the index it just set, so every bottom
 * array must hold at least as many sprites as the matching base array.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MexicoPopupController : PopupController 
{
	public Image heroBottomImage;

	public Sprite[] blackwidowBottomSprites;
	public Sprite[] hawkeyeBottomSprites;
	public Sprite[] thorBottomSprites;
	public Sprite[] captainamericaBottomSprites;
	public Sprite[] ironmanBottomSprites;
	public Sprite[] visionBottomSprites;
	public Sprite[] hulkBottomSprites;
	public Sprite[] hulkbusterBottomSprites;
	public Sprite[] ultronBottomSprites;
	
	private Dictionary<CharacterNavManager.CHARACTER, Sprite[]> heroBottomSprites;
	private Sprite[] currentHeroBottomSprites;
	
	protected override void Start()
	{
		base.Start();

		// This table is built only here, so Start has to run before SetCharacter; the base class
		// can initialize itself lazily, but this table cannot.
		heroBottomSprites = new Dictionary<CharacterNavManager.CHARACTER, Sprite[]>();
		heroBottomSprites[CharacterNavManager.CHARACTER.BLACKWIDOW] = blackwidowBottomSprites;
		heroBottomSprites[CharacterNavManager.CHARACTER.HAWKEYE] = hawkeyeBottomSprites;
		heroBottomSprites[CharacterNavManager.CHARACTER.THOR] = thorBottomSprites;
		heroBottomSprites[CharacterNavManager.CHARACTER.CAPTAINAMERICA] = captainamericaBottomSprites;
		heroBottomSprites[CharacterNavManager.CHARACTER.IRONMAN] = ironmanBottomSprites;
		heroBottomSprites[CharacterNavManager.CHARACTER.VISION] = visionBottomSprites;
		heroBottomSprites[CharacterNavManager.CHARACTER.HULK] = hulkBottomSprites;
		heroBottomSprites[CharacterNavManager.CHARACTER.HULKBUSTER] = hulkbusterBottomSprites;
		heroBottomSprites[CharacterNavManager.CHARACTER.ULTRON] = ultronBottomSprites;
	}

	public override void SetCharacter(CharacterNavManager.CHARACTER character)
	{
		base.SetCharacter(character);

		currentHeroBottomSprites = heroBottomSprites[character];
		heroBottomImage.sprite = currentHeroBottomSprites[0];
	}

	public override void ScrollLeft()
	{
		base.ScrollLeft();

		// Reads the index the base method just wrapped, e.g. index 0 becomes the last slot.
		heroBottomImage.sprite = currentHeroBottomSprites[currentSpriteIndex];
	}

	public override void ScrollRight()
	{
		base.ScrollRight();

		heroBottomImage.sprite = currentHeroBottomSprites[currentSpriteIndex];
	}
}
