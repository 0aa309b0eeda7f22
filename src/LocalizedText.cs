/*
 * Fills label with the string for stringKey from the LocalizationManager table chosen by keyType,
 * refreshing on Start and on every enable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LocalizedText : MonoBehaviour
{

    public Text label;
    public string stringKey;
    public LocalizationManager.KEY_TYPE keyType;

    /// <summary>
    /// On first activation both OnEnable and Start run, so the lookup happens twice.
    /// </summary>
    void Start()
    {
        SetLocalizedText();
    }

    void OnEnable()
    {
        SetLocalizedText();
    }


    public void SetLocalizedText()
    {
        StartCoroutine(_SetLocalizedText());
    }

    IEnumerator _SetLocalizedText()
    {
        // The lookup waits one frame, so values such as the selected hero are read after the frame
        // in which the object was enabled.
        yield return null;
		string text = string.Empty;
        switch (keyType)
        {
            // Uses the hero currently selected in CharacterNavManager, whose static value carries
            // over between scenes.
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
            // Same as POPUP, except scanSign_discover becomes scanSign_captainAmerica while
            // DiscoverManager.currentCharacter is CAPTAINAMERICA.
            case LocalizationManager.KEY_TYPE.POPUP_SPECIAL:
                var curChar = DiscoverManager.currentCharacter;
                if (curChar == CharacterNavManager.CHARACTER.CAPTAINAMERICA && stringKey == "scanSign_discover")
                {
                    text = LocalizationManager.Instance.GetStringForPopup("scanSign_captainAmerica");
                }
                else
                {
                    text = LocalizationManager.Instance.GetStringForPopup(stringKey);
                }
                break;
            case LocalizationManager.KEY_TYPE.BUTTONS:
                text = LocalizationManager.Instance.GetStringForButton(stringKey);
                break;
            case LocalizationManager.KEY_TYPE.SHARE:
                text = LocalizationManager.Instance.GetStringForShare(stringKey);
                break;
		}
		// A keyType with no case leaves the label empty.
		label.text = text;
	}

}
