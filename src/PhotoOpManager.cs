/*
 * Runs the AR photo-op screen as a small state machine of Init, CharacterSelected, TrackingGained
 * and ScreenshotCapture around one active character. Menu taps reach it through
 * ActivateThisCharacter, tracker events through handleOnTrackingChanges, and capture buttons
 * through the Pressed handlers; all of them end in changeThisStateTo. That method switches off the
 * old state's UI, records the new state and character, then switches on the new state's UI.
 * isARCAMERAACTIVE, set by those state changes, decides whether tracker events are heard at all.
 * Other scripts reach it through the static Instance set in Awake, and it needs a CaptureImage on
 * the same object.
 */
using UnityEngine;
using System.Collections;
using Vuforia;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(CaptureImage))]
public class PhotoOpManager : MonoBehaviour
{

    #region SERIALIA
    [SerializeField]
    internal PhotoOpIndividualCharacters[] MyUICharacters = new PhotoOpIndividualCharacters[8];
    [SerializeField]
    internal PhotoOpTargets MyTargets;
    [SerializeField]
    internal PopupController UITrackerImageController;
    [SerializeField]
    internal Image navMenuBG;

    #endregion SERIALIA

    #region PUBLIC
    public UnreleasedPopupController unreleasedPopupController;
    public SceneDownloader sceneDowloader;
    #endregion PUBLIC

    #region PRIVATES
    /// <summary>
    /// Starts as None, the enum's default, so the first ActivateThisCharacter call from Start
    /// passes the same-character check unless the chosen character is None.
    /// </summary>
    GalleniaCharacters activeCharacter;

    /// <summary>
    /// Gate for handleOnTrackingChanges: events are dropped while false. CharacterSelected and
    /// TrackingGained set it; Init and ScreenshotCapture clear it.
    /// </summary>
    bool isARCAMERAACTIVE = false;

    CaptureImage myCaptureModule;

    /// <summary>
    /// Set once ActivateThisCharacter has taken its HulkBuster/Ultron loading branch, so that
    /// branch runs once; the download-later event clears it so the next request tries again.
    /// </summary>
    bool loadedAdditive;
    #endregion PRIVATES

    internal enum PhotoOpStates { Init, CharacterSelected, TrackingGained, ScreenshotCapture }

    /// <summary>
    /// Starts at Init, the first enum value, so the first change to CharacterSelected also switches
    /// off the Init UI, re-enabling every button's filter.
    /// </summary>
    PhotoOpStates currentState;

    #region SINGLETON
    static PhotoOpManager instance;
    #endregion SINGLETON

    #region UNITY
    /// <summary>
    /// Hawkeye is the default first character. When the previous level was "Characters", the
    /// character chosen there is used instead; in the MEX locale only if that character is
    /// released.
    /// </summary>
    void Start() {
        DownloadPopupController.DownloadLaterPressed += DownloadPopupController_DownloadLaterPressed;

        GalleniaCharacters initialCharacter = GalleniaCharacters.Hawkeye;

        if (GalleniaCache.lastLevel == "Characters")
        {
            if (LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.MEX)
            {
                if (LockedContentManager.IsCharacterReleased(CharacterNavManager.GetSelectedCharacter()))
                {
                    initialCharacter = ConvertToGalleniaCharacter(CharacterNavManager.GetSelectedCharacter());
                }
            }
            else
            {
                initialCharacter = ConvertToGalleniaCharacter(CharacterNavManager.GetSelectedCharacter());
            }
        }

        ActivateThisCharacter(initialCharacter);
    }

    void DownloadPopupController_DownloadLaterPressed()
    {
        loadedAdditive = false;
    }

    /// <summary>
    /// Gets the AR locked content character based on a GalleniaCharacter enum
    /// </summary>
    /// <returns>The appropriate gallenia character.</returns>
    /// <param name="_character">Character.</param>
    internal CharacterNavManager.CHARACTER GetTheAppropriateGalleniaCharacter(GalleniaCharacters _character)
    {
        // None and any unlisted value both map to CHARACTER.AVENGERS.
        switch (_character)
        {
            case GalleniaCharacters.None:
                return CharacterNavManager.CHARACTER.AVENGERS;
            case GalleniaCharacters.BlackWidow:
                return CharacterNavManager.CHARACTER.BLACKWIDOW;
            case GalleniaCharacters.CaptainAmerica:
                return CharacterNavManager.CHARACTER.CAPTAINAMERICA;
            case GalleniaCharacters.Hawkeye:
                return CharacterNavManager.CHARACTER.HAWKEYE;
            case GalleniaCharacters.Hulk:
                return CharacterNavManager.CHARACTER.HULK;
            case GalleniaCharacters.HulkBuster:
                return CharacterNavManager.CHARACTER.HULKBUSTER;
            case GalleniaCharacters.Thor:
                return CharacterNavManager.CHARACTER.THOR;
            case GalleniaCharacters.Ultron:
                return CharacterNavManager.CHARACTER.ULTRON;
            case GalleniaCharacters.Vision:
                return CharacterNavManager.CHARACTER.VISION;
            case GalleniaCharacters.Ironman:
                return CharacterNavManager.CHARACTER.IRONMAN;
            default:
                return CharacterNavManager.CHARACTER.AVENGERS;
        }
    }

    internal GalleniaCharacters ConvertToGalleniaCharacter(CharacterNavManager.CHARACTER _character)
    {
        // Inverse of GetTheAppropriateGalleniaCharacter. AVENGERS and unlisted values give None,
        // which changeThisStateTo ignores, so such a selection never becomes active.
        switch (_character)
        {
            case CharacterNavManager.CHARACTER.AVENGERS:
                return GalleniaCharacters.None;
            case CharacterNavManager.CHARACTER.BLACKWIDOW:
                return GalleniaCharacters.BlackWidow;
            case CharacterNavManager.CHARACTER.CAPTAINAMERICA:
                return GalleniaCharacters.CaptainAmerica;
            case CharacterNavManager.CHARACTER.HAWKEYE:
                return GalleniaCharacters.Hawkeye;
            case CharacterNavManager.CHARACTER.HULK:
                return GalleniaCharacters.Hulk;
            case CharacterNavManager.CHARACTER.HULKBUSTER:
                return GalleniaCharacters.HulkBuster;
            case CharacterNavManager.CHARACTER.THOR:
                return GalleniaCharacters.Thor;
            case CharacterNavManager.CHARACTER.ULTRON:
                return GalleniaCharacters.Ultron;
            case CharacterNavManager.CHARACTER.VISION:
                return GalleniaCharacters.Vision;
            case CharacterNavManager.CHARACTER.IRONMAN:
                return GalleniaCharacters.Ironman;
            default:
                return GalleniaCharacters.None;
        }
    }

    /// <summary>
    /// A second manager destroys itself and leaves the static instance to the first.
    /// </summary>
    void Awake() { 
        if (instance != null) { 
        
            DestroyImmediate(gameObject);
            return;
        }

        instance = this;

        isARCAMERAACTIVE = false;
    }

    void OnEnable() { 
        if (myCaptureModule == null) { 
            myCaptureModule = GetComponent<CaptureImage>();
        }

        // Tracking events are subscribed in OnEnable and removed in OnDisable, while the
        // download-later subscription lasts from Start to OnDestroy.
        PhotoOpTrackableEventHandler.OnTrackingChanges += handleOnTrackingChanges;
    }

    void OnDisable() { 
        PhotoOpTrackableEventHandler.OnTrackingChanges -= handleOnTrackingChanges;
    }

    void OnDestroy() { 
        DownloadPopupController.DownloadLaterPressed -= DownloadPopupController_DownloadLaterPressed;
    }

    /// <summary>
    /// Each menu button calls this during an activating CharacterSelected pass, all with the same
    /// colour.
    /// </summary>
    public void SetMenuTintColor(Color color)
    {
        navMenuBG.color = color;
    }

    // Update is called once per frame
    void Update()
    {

        // D opens the gate, makes HulkBuster active and feeds a found 3D event for HulkBuster
        // through the same handler the tracker uses.
        if (Input.GetKeyDown(KeyCode.D)) {

            isARCAMERAACTIVE = true;

            activeCharacter = GalleniaCharacters.HulkBuster;
            handleOnTrackingChanges(true, GalleniaCharacters.HulkBuster, false);
        }

        // F jumps to ScreenshotCapture; Ultron only passes the None guard, since that state does
        // not store the character.
        if (Input.GetKeyDown(KeyCode.F)) {
            changeThisStateTo(PhotoOpStates.ScreenshotCapture, GalleniaCharacters.Ultron);
        }

        // Q closes the gate first, so the lost event sent next is dropped by
        // handleOnTrackingChanges.
        if (Input.GetKeyDown(KeyCode.Q))
        {
            isARCAMERAACTIVE = false;

            handleOnTrackingChanges(false, GalleniaCharacters.HulkBuster, false);
        }

    }

    #endregion UNITY
   
    #region Event Handlers

    /// <summary>
    /// Returns null until some manager's Awake has run; callers such as the menu buttons
    /// dereference it directly.
    /// </summary>
    internal static PhotoOpManager Instance
    {
        get {
            if (instance == null)
            {
				return null;
            }
            return instance; 
        }
    }

	/// <summary>
	/// A None character cancels the whole change, UI toggles included. The old state's UI is
	/// switched off only when the state actually changes, so re-entering CharacterSelected just
	/// re-runs its activating pass. Only CharacterSelected stores _nextChar and Init clears the
	/// character to None; the other states keep activeCharacter.
	/// </summary>
	private void changeThisStateTo(PhotoOpStates _nextState, GalleniaCharacters _nextChar)
    {
        if (_nextChar == GalleniaCharacters.None) { 
            return;
        }


        if (this.currentState != _nextState)
        {
            toggleUIForThisState(false, this.currentState);
        }
        this.currentState = _nextState;

        Debug.Log("NEXT STATE " + _nextState.ToString() + "NEXT CHAR " + _nextChar.ToString());

        switch (_nextState)
        {
            case PhotoOpStates.Init:
                changeActiveCharacterTo(GalleniaCharacters.None);
                isARCAMERAACTIVE = false;
                break;
            case PhotoOpStates.CharacterSelected:
                changeActiveCharacterTo(_nextChar);
                Debug.LogWarning("Ghost Image");
                // The tracker hint and the targets are pointed at the new character before the
                // gate opens.
                UITrackerImageController.SetCharacter(GetTheAppropriateGalleniaCharacter(_nextChar));
                MyTargets.CharacterForTracking = activeCharacter;

                isARCAMERAACTIVE = true;
                break;
            case PhotoOpStates.TrackingGained:
                isARCAMERAACTIVE = true;
                break;
            case PhotoOpStates.ScreenshotCapture:
                // make it so the tracking nolonger works

                isARCAMERAACTIVE = false;
                break;
        }

        // Runs after the switch so the UI pass sees the updated activeCharacter.
        toggleUIForThisState(true, currentState);

    }

    /// <summary>
    /// Filters each event by locale and by tracker kind, then turns a lost event into
    /// CharacterSelected and a found event into TrackingGained. For 3D events, AUS accepts only
    /// while Ultron or HulkBuster is active. MEX needs _char to be the active character and
    /// released. CAN accepts all, and US needs Ultron or HulkBuster active and equal to _char. Any
    /// other locale drops the event. In the US, an active HulkBuster with a 3D found event for
    /// Ultron is dropped by the second check.
    /// </summary>
    void handleOnTrackingChanges(bool _hasTRACKED, GalleniaCharacters _char, bool _is2DTRACKER)
    {
        if (!isARCAMERAACTIVE) {
            return;
        }

        Debug.Log("<color=cyan> Should enable the targets. = </color>" + _hasTRACKED + _is2DTRACKER);

        // if the _chararacter is not the active character, just return
        LocalizationManager.LOCALE localeSave = LocalizationManager.Instance.appLocale;
        if (!_is2DTRACKER)
        {
            switch (localeSave)
            {
                case LocalizationManager.LOCALE.AUS:
                    if (activeCharacter != GalleniaCharacters.Ultron && activeCharacter != GalleniaCharacters.HulkBuster)
                    {
                        return;
                    }
                    break;
                case LocalizationManager.LOCALE.MEX:
                    if (activeCharacter != _char)
                    {
                        Debug.LogWarning("RETURN");
                        return;
                    }

                    if(LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.MEX && !LockedContentManager.IsCharacterReleased(GetTheAppropriateGalleniaCharacter(_char)))
                    {
                        return;
                    }
                    break;
                case LocalizationManager.LOCALE.CAN_EN:                    
                case LocalizationManager.LOCALE.CAN_FR:
                    break;
                case LocalizationManager.LOCALE.US:
                    if (activeCharacter != GalleniaCharacters.Ultron && activeCharacter != GalleniaCharacters.HulkBuster)
                    {
                        return;
                    }
                    if (activeCharacter != _char)
                    {
                        return;
                    }
                    break;
                default:
                    return;
            }
        }
        else
        {
			// For 2D events, AUS and US drop them while Ultron or HulkBuster is active, MEX drops
			// them when the event's own character is one of those two, and CAN accepts all.
			switch (localeSave)
			{
				case LocalizationManager.LOCALE.AUS:
					if (activeCharacter == GalleniaCharacters.Ultron || activeCharacter == GalleniaCharacters.HulkBuster)
					{
						return;
					}
					break;
				case LocalizationManager.LOCALE.MEX:
					if (_char == GalleniaCharacters.Ultron || _char == GalleniaCharacters.HulkBuster)
					{
						return;
					}
					break;
				case LocalizationManager.LOCALE.CAN_EN:                    
				case LocalizationManager.LOCALE.CAN_FR:
					break;
				case LocalizationManager.LOCALE.US:
					if (activeCharacter == GalleniaCharacters.Ultron || activeCharacter == GalleniaCharacters.HulkBuster)
					{
						return;
					}
					break;
				default:
					return;
			}
        }

        // A lost event during ScreenshotCapture is ignored and the state stays. Otherwise both
        // tracker kinds fall back to CharacterSelected with the current character and stop the
        // target animation.
        if (!_hasTRACKED) {
            if (currentState == PhotoOpStates.ScreenshotCapture) { 
                return;
            }



            if (_is2DTRACKER)
            {
                changeThisStateTo(PhotoOpStates.CharacterSelected, activeCharacter);
            }
            else { 
                changeThisStateTo(PhotoOpStates.CharacterSelected, activeCharacter);
            }

            MyTargets.ToggleAnimation(false);

            return;
        }

        // Set something on the listener to be taken. again!!
        Debug.LogWarning("<color=red> Tracking = </color>Successful");

        // Both tracker kinds enter TrackingGained, then the targets are told to show the
        // character.
        if (_is2DTRACKER)
        {
            changeThisStateTo(PhotoOpStates.TrackingGained, activeCharacter);

        }
        else
        {
            changeThisStateTo(PhotoOpStates.TrackingGained, activeCharacter);
        }

        MyTargets.ToggleThisCharacter(true);
    }

    private void changeActiveCharacterTo(GalleniaCharacters _char)
    {
        activeCharacter = _char;
    }
    #endregion Event Handlers

    #region INTERNAL METHODS
    /// <summary>
    /// Asking for the already active character does nothing. The first HulkBuster or Ultron request
    /// outside ScreenshotCapture only starts work and returns. If the character is released it
    /// loads PhotoOpp3D and selects afterwards; if not, the call passes None to changeThisStateTo,
    /// which changes nothing. Later requests for these two select them only once MyTargets reports
    /// them cached.
    /// </summary>
    internal void ActivateThisCharacter(GalleniaCharacters _char)
    {
        if (activeCharacter == _char) {
            return;
        }

        if (_char == GalleniaCharacters.HulkBuster || _char == GalleniaCharacters.Ultron)
        {
            if (!loadedAdditive && currentState != PhotoOpStates.ScreenshotCapture)
            {
                loadedAdditive = true;
                if (LockedContentManager.IsCharacterReleased(GetTheAppropriateGalleniaCharacter(_char)))
                {
                    StartCoroutine(checkForAdditiveSceneLoading(_char));
                }
                else
                {
                    changeThisStateTo(PhotoOpStates.CharacterSelected, GalleniaCharacters.None);
                }
                return;
            }
        }

        // Other characters cannot be chosen during ScreenshotCapture; PressedClearImageButton is
        // what returns to CharacterSelected.
        if (currentState == PhotoOpStates.ScreenshotCapture)
        {
            return;
        }

        if (_char == GalleniaCharacters.HulkBuster || _char == GalleniaCharacters.Ultron)
        {
            if (MyTargets.isHULKANDULTRONCACHED)
            {
                changeThisStateTo(PhotoOpStates.CharacterSelected, _char);
            }
        }
        else
        {
            changeThisStateTo(PhotoOpStates.CharacterSelected, _char);
        }

    }

    #endregion INTERNAL METHODS

    #region PRIVATE METHODS
    /// <summary>
    /// The state change waits until the downloader's additive load of PhotoOpp3D has finished.
    /// </summary>
    private IEnumerator checkForAdditiveSceneLoading(GalleniaCharacters _char)
    {
        yield return StartCoroutine(sceneDowloader.LoadSceneAdditive("PhotoOpp3D"));
        changeThisStateTo(PhotoOpStates.CharacterSelected, _char);
    }

    private IEnumerator thisMethodShouldNotBeInTheMainBuild()
    {
        Debug.LogWarning(" Asnycing the level.");
        AsyncOperation async = Application.LoadLevelAdditiveAsync("PhotoOpp3D");
        yield return async;
        Debug.Log("Loading complete");
    }

    /// <summary>
    /// Called with false for the state being left and true for the state entered. In TrackingGained
    /// the buttons get the inverse flag, so they are hidden while tracking and shown again on
    /// leaving it, while the capture UI follows the flag. CharacterSelected always hides the
    /// unreleased popup and shows or hides the tracker hint. Init toggles every button, and
    /// ScreenshotCapture changes nothing here.
    /// </summary>
    private void toggleUIForThisState(bool _toACTIVATE, PhotoOpStates _state)
    {
        switch (_state)
        {
            case PhotoOpStates.Init:
                foreach (PhotoOpIndividualCharacters _c in MyUICharacters)
                {
                    _c.ToggleThisEntireUI(_toACTIVATE);
                }
                break;
            case PhotoOpStates.CharacterSelected:
                foreach (PhotoOpIndividualCharacters _c in MyUICharacters)
                {
                    _c.ToggleThisCharacterInUI(_toACTIVATE, activeCharacter);
                }

                unreleasedPopupController.TogglePopUp(false);
				UITrackerImageController.TogglePopUp(_toACTIVATE);
                break;
            case PhotoOpStates.TrackingGained:

                foreach (PhotoOpIndividualCharacters _c in MyUICharacters)
                {
                    _c.ToggleThisEntireUI(!_toACTIVATE);
                }

                // Toggle capture ARUI
                myCaptureModule.ToggleUIForToTakeScreenshot(_toACTIVATE);
                break;
            case PhotoOpStates.ScreenshotCapture:

                break;
        }
    }

    /// <summary>
    /// Order matters. The CharacterSelected pass inside ActivateThisCharacter hides the unreleased
    /// popup and shows the tracker hint, so the hint is hidden and the popup filled only after it.
    /// </summary>
    internal void ShowUnreleasedPopup(GalleniaCharacters character)
    {
        ActivateThisCharacter(character);
        UITrackerImageController.TogglePopUp(false);
        unreleasedPopupController.SetCharacter(GetTheAppropriateGalleniaCharacter(character));
        unreleasedPopupController.SetReleaseDate(GetTheAppropriateGalleniaCharacter(character));
    }
    #endregion PRIVATE METHODS

    #region EVENTS
    public void PressedBackButton() { 
        

        if (activeCharacter == GalleniaCharacters.None) {
            return;
        }
    
    }

    /// <summary>
    /// Entering ScreenshotCapture closes the tracking gate. Coming from TrackingGained, it also
    /// hides the capture UI and shows the buttons again before TakeAScreenshot runs.
    /// </summary>
    public void PressedTakeImageButton() {

        changeThisStateTo(PhotoOpStates.ScreenshotCapture, activeCharacter);
        myCaptureModule.TakeAScreenshot();

        StartCoroutine(disableAnimationsForTakingScreenshot());
    }

    public void PressedShareImageButton()
    {
        myCaptureModule.ShareTheScreenshot();
    }

    /// <summary>
    /// Returning to CharacterSelected reopens the tracking gate for the same character.
    /// </summary>
    public void PressedClearImageButton() { 
        myCaptureModule.ClearTheImage();

        changeThisStateTo(PhotoOpStates.CharacterSelected, activeCharacter);
    }

    /// <summary>
    /// Stopping the animation waits two frame ends after the capture call.
    /// </summary>
    IEnumerator disableAnimationsForTakingScreenshot() {

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        MyTargets.ToggleAnimation(false);
    }
    #endregion EVENTS
}
