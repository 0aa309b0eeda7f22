/*
 * Drives one character button in the photo-op selection menu. It highlights the button when its
 * character is the active one, shows a lock overlay for unreleased characters, and forwards taps
 * to the PhotoOpManager singleton. The manager calls ToggleThisCharacterInUI or ToggleThisEntireUI
 * on every button as its state changes. Start reads PhotoOpManager.Instance directly, so the
 * manager's Awake must already have set that instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class PhotoOpIndividualCharacters : MonoBehaviour
{
    #region SERIALIA
    /// <summary>
    /// Character this button stands for. None is reported as an error in OnEnable, and the manager
    /// maps it to CHARACTER.AVENGERS.
    /// </summary>
    [SerializeField]
    internal GalleniaCharacters MyCharacter;
    /// <summary>
    /// Overlay image whose enabled flag is the button's on/off look; toggleThisUIButton changes
    /// nothing but this flag.
    /// </summary>
    [SerializeField]
    internal Image OnFilter;
    /// <summary>
    /// Shown in Start when the mapped character is not released; nothing in this class hides it
    /// again.
    /// </summary>
    [SerializeField]
    internal GameObject lockButton;
    /// <summary>
    /// Enabled only on the button whose character matches the one passed with an activating
    /// ToggleThisCharacterInUI call.
    /// </summary>
    [SerializeField]
    internal Image outline;

    #endregion SERIALIA

    #region PRIVATES
    Button myButton;
    #endregion PRIVATES

    #region UNITY
    void Awake() { 
    }

    void Start() { 
        if (OnFilter == null) {
            Debug.LogError("<color=red>Serialization</color> ISSUES!!! ");
        }

        // Every button starts highlighted until the manager's CharacterSelected pass turns off all
        // but the active one.
        toggleThisUIButton(true);

        // The button's own enum is converted to the lock system's CHARACTER enum before asking
        // whether it is released.
        CharacterNavManager.CHARACTER released = PhotoOpManager.Instance.GetTheAppropriateGalleniaCharacter(MyCharacter);
        if (!LockedContentManager.IsCharacterReleased(released))
        {
            lockButton.SetActive(true);
        }
    }

    void OnEnable() { 
        if (MyCharacter == GalleniaCharacters.None) { 
            
            Debug.LogError("<color=red>Character</color> not assigned yet!!!");
        }
        // The Button is looked up only while the cached reference is empty; it stays null on
        // objects without a Button.
        if (myButton == null && GetComponent<Button>() != null)
        {
            myButton = GetComponent<Button>();
        }
    }
    #endregion UNITY

    #region Events
    public void PressedTheLockButton()
    {
        PhotoOpManager.Instance.ShowUnreleasedPopup(MyCharacter);
    }

    public void PressedTheUIButtonForThisCharacter() { 
        PhotoOpManager.Instance.ActivateThisCharacter(MyCharacter);
    }
    #endregion Events

    #region Internall Methods
    /// <summary>
    /// Called on every button with the manager's active character. When turning off, only buttons
    /// other than _char lose filter and outline, so the active one keeps its look. When turning on,
    /// each button also sets the shared menu tint to _char's colour, then only the matching button
    /// is highlighted; with _char Thor, the Thor button gets filter and outline on and every other
    /// button gets both off.
    /// </summary>
    internal void ToggleThisCharacterInUI(bool _isTRUE, GalleniaCharacters _char)
    {
        switch (_isTRUE)
        {
            case false:
                if (this.MyCharacter != _char)
                {
                    toggleThisUIButton(false);
                    outline.enabled = false;
                }
                break;
            case true:
                if (_isTRUE == true)
                {
				CharacterNavManager.CHARACTER currentCharacter = PhotoOpManager.Instance.GetTheAppropriateGalleniaCharacter(_char);
					PhotoOpManager.Instance.SetMenuTintColor(CharacterNavManager.GetCharacterColor(currentCharacter));
                    if (MyCharacter == _char)
                    {
                        toggleThisUIButton(true);
                        outline.enabled = true;
                    }
                    else
                    {
                        toggleThisUIButton(false);
                        outline.enabled = false;
                    }
                    
                }
                break;
        }

    
    }

     /// <summary>
     /// Unlike ToggleThisCharacterInUI this changes only OnFilter and leaves the outline as it is.
     /// </summary>
     internal void ToggleThisEntireUI(bool _toACTIVATE) { 
         toggleThisUIButton(_toACTIVATE);
    }
    #endregion Internal Methods
    #region Private Methods

    private void toggleThisUIButton(bool _toACTIVATE)
    {
        switch (_toACTIVATE)
        {
            case false:
                OnFilter.enabled = false;
                break;
            case true:
                if (_toACTIVATE == true)
                {
                    OnFilter.enabled = true;
                }
                break;
        }
    }
    #endregion Private Methods
}
