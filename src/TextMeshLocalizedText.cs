/*
 * Fills the required TextMesh with a localized string each time the object is enabled. The lookup
 * runs in a coroutine one frame later, and keyType chooses which LocalizationManager table
 * resolves stringKey. Character text also depends on the currently selected character.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

/* Custom script used to put localized text on buttons that have Text-Mesh components
 */
 [RequireComponent(typeof(TextMesh))]
public class TextMeshLocalizedText : MonoBehaviour {

	private TextMesh label;
	public string stringKey;
	public LocalizationManager.KEY_TYPE keyType;
	


	void OnEnable()
	{
		SetLocalizedText();
		// label is assigned after the coroutine starts; this still works because the coroutine
		// waits a frame before it writes to label.
		if (label == null)
			label = this.GetComponent<TextMesh>();

		if (stringKey == string.Empty)
			Debug.LogWarning("<color=red>No Values assigned</color>");
	}
	
	public void SetLocalizedText()
	{
		StartCoroutine(_SetLocalizedText());
	}

	private IEnumerator _SetLocalizedText()
	{
		yield return null; // Delay for optimization
		string text = string.Empty;
		
		// A keyType not listed here leaves the text empty.
		switch (keyType)
		{
		case LocalizationManager.KEY_TYPE.CHARACTER_TEXT:
			text = LocalizationManager.Instance.GetStringForCharacterText(stringKey, CharacterNavManager.GetSelectedCharacter());
			break;
			
		case LocalizationManager.KEY_TYPE.MAIN_MENU:
			text = LocalizationManager.Instance.GetStringForMainMenu(stringKey);
			break;
			
		case LocalizationManager.KEY_TYPE.CHARACTERS:
			text = LocalizationManager.Instance.GetStringForCharacters(stringKey);
			break;
			
		case LocalizationManager.KEY_TYPE.MEDIA:
			text = LocalizationManager.Instance.GetStringForMedia(stringKey);
			break;
			
		case LocalizationManager.KEY_TYPE.VR:
			text = LocalizationManager.Instance.GetStringForVR(stringKey);
			break;
			
		case LocalizationManager.KEY_TYPE.POPUP:
			text = LocalizationManager.Instance.GetStringForPopup(stringKey);
			break;
		case LocalizationManager.KEY_TYPE.BUTTONS:
			text = LocalizationManager.Instance.GetStringForButton(stringKey);
			break;
		}
		
		label.text = text;
	}

}
