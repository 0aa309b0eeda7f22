/*
 * Drives a three-panel account UI (menu, login and registration) and shows server errors next to
 * the matching input. UI callbacks store the typed user name, password and e-mail in fields and
 * switch panels through ChangeStateTo. The login and create-account buttons pass those values to
 * the communicator singleton. While enabled, the manager listens to the communicator's static
 * completion event. On failure it reads the stored message and error category from the
 * communicator to choose which label shows the text. Only one panel is active at a time, tracked
 * by activeTransform and activeState.
 */
using UnityEngine;
using UnityEngine.UI;

public class LogInManager : MonoBehaviour
{
    // =========================
    // _____ PUBLIC VARIABLES
    // =========================

    // _____ UI Base Structure
    [SerializeField] internal Transform MenuContainer;
    [SerializeField] internal Transform LoginContainer;
    [SerializeField] internal Transform RegistrationContainer;

    // _____ UI Text
    [SerializeField] private Text RegistrationEmailErrorText;
    [SerializeField] private Text RegistrationUsernameText;
    [SerializeField] private Text RegistrationPasswordText;

    [SerializeField] private Text LoginUsernameErrorText;
    [SerializeField] private Text LoginPasswordErrorText;

    /// <summary>
    /// Resized per panel in ChangeStateTo so the scroll area fits the taller registration form.
    /// </summary>
    [SerializeField] private RectTransform ScrollAdjustBar;

    // =========================
    // _____ PRIVATE VARIABLES
    // =========================
    // _____ UI Base Structure
    private Transform activeTransform;

    // _____ User Information
    private string emailAddress;
    /// <summary>
    /// The login and registration callbacks write the same username and password fields, so values
    /// typed on one panel carry over to the other.
    /// </summary>
    private string username;
    private string password;

    // _____ Specifics
    private bool toREGISTER;
    /// <summary>
    /// Read by the error handler to decide which panel's labels get the message; in MenuState no
    /// label is written.
    /// </summary>
    private loginStates activeState;

    /// <summary>
    /// ChangeStateTo receives these as integers in declaration order (0 menu, 1 login, 2
    /// registration), matching the literal ids the button callbacks pass.
    /// </summary>
    private enum loginStates { MenuState = 0, LoginState, RegistrationState };

    // =========================
    // _____ UNITY FUNCTIONS
    // =========================
    void Awake()
    {
        // _____ init visibility
        MenuContainer.gameObject.SetActive( false );
        LoginContainer.gameObject.SetActive( false );
        RegistrationContainer.gameObject.SetActive( false );

        // _____ init vars
        emailAddress = username = password = string.Empty;

        // Error labels start empty, so no text set in the scene shows before a request fails.
        resetUIErrorMessageText();

        // _____ init UI
        //open menu
		activeTransform = MenuContainer;
        // activeTransform must point at a container before this call because ChangeStateTo first
        // deactivates it. State 0 then reactivates the menu.
        ChangeStateTo( 0 );
    }// FUNC : Awake

    void Start()
    {
    }// FUNC : Start

    void OnEnable()
    {
        // Subscribing in OnEnable and unsubscribing in OnDisable keeps the static event from
        // calling this manager while it is disabled or destroyed.
        GalleniaXMLRPCCommunicator.OnCompletionWithGalleniaConnection += HandleOnCompletionWithGalleniaConnection;
    }// FUNC : OnEnable

    void OnDisable()
    {
        GalleniaXMLRPCCommunicator.OnCompletionWithGalleniaConnection -= HandleOnCompletionWithGalleniaConnection;
    }// FUNC : OnDisable

    private void resetUIErrorMessageText()
    {
        RegistrationEmailErrorText.text = RegistrationUsernameText.text = RegistrationPasswordText.text = LoginPasswordErrorText.text = LoginUsernameErrorText.text = string.Empty;
    }// FUNC : resetUIErrorMessageText

    void OnDestroy()
    {
        RegistrationEmailErrorText = RegistrationUsernameText = RegistrationPasswordText = LoginUsernameErrorText = LoginPasswordErrorText = null;
        MenuContainer = LoginContainer = RegistrationContainer = null;
        activeTransform = null;
    }// FUNC : OnDestroy
    
    /// <summary>
    /// Reached by name through the communicator's SendMessage after a successful request when this
    /// component sits on the communicator's object. It destroys the whole object.
    /// </summary>
    public void DestroyThisGameObject()
    {
        Destroy( gameObject );
    }// FUNC : DestroyThisGameObject

    // =========================
    // _____ MY FUNCTIONS
    // =========================
    internal void ChangeStateTo( int _stateID )
    {
        // Hides the current panel before switching. An id outside 0 to 2 matches no case, so the
        // same panel is shown again while activeState keeps the unmatched value.
        activeTransform.gameObject.SetActive( false );
        activeState = (loginStates)_stateID;

        switch( activeState )
        {
            case loginStates.MenuState:
                activeTransform = MenuContainer;
                ScrollAdjustBar.sizeDelta = new Vector2(1300f, 800f);
                break;
            case loginStates.LoginState:
                activeTransform = LoginContainer;
                ScrollAdjustBar.sizeDelta = new Vector2(1300f, 800f);
                break;
            case loginStates.RegistrationState:
                activeTransform = RegistrationContainer;
                // Registration gets a 1300 by 1400 area instead of 1300 by 800 to fit its extra
                // e-mail field.
                ScrollAdjustBar.sizeDelta = new Vector2(1300f, 1400f);
                break;
        }// SWITCH : activeState

        activeTransform.gameObject.SetActive( true );
        // Clearing after every switch keeps errors from an earlier attempt off the new panel.
        resetUIErrorMessageText();
    }// FUNC : ChangeStateTo

    /// <summary>
    /// Called when the communicator finishes a request. The success branch does nothing here. On
    /// failure the message is formatted and placed in a label chosen by the error category and the
    /// active panel.
    /// </summary>
    private void HandleOnCompletionWithGalleniaConnection( bool _isSUCCESS )
    {
        const bool SUCCESS = true;

        string errorMessageTobeShown = string.Empty;

        switch( _isSUCCESS )
        {
            case !SUCCESS:
                errorMessageTobeShown = GalleniaXMLRPCCommunicator.Instance.MessageFromGalleniaServerUponCompletionOfRPC;
                // For example, User name already taken becomes * USER NAME ALREADY TAKEN.
                errorMessageTobeShown = "* " + errorMessageTobeShown.ToUpper();

                Debug.LogWarning("Error Message = " + errorMessageTobeShown + activeState);
                Debug.LogWarning("Error Code = " + GalleniaXMLRPCCommunicator.Instance.CurrentError);

                bool flasher = true;

                // flasher flips to false at the end of the first pass, so the body runs exactly
                // once.
                while(flasher)
                {
                    switch( GalleniaXMLRPCCommunicator.Instance.CurrentError )
                    {
                        // The login panel has only username and password error labels, so e-mail
                        // errors there go to the username label.
                        case ErrorMessageCategory.email:
                            if( activeState == loginStates.LoginState )
                            {
                                LoginUsernameErrorText.enabled = true;
                                LoginUsernameErrorText.text = errorMessageTobeShown;
                            }
                            else if( activeState == loginStates.RegistrationState )
                            {
                                RegistrationEmailErrorText.enabled = true;
                                RegistrationEmailErrorText.text = errorMessageTobeShown;
                            }
                            break;

                        case ErrorMessageCategory.username:
                            if( activeState == loginStates.LoginState )
                            {
                                LoginUsernameErrorText.enabled = true;
                                LoginUsernameErrorText.text = errorMessageTobeShown;
                            }
                            else if( activeState == loginStates.RegistrationState )
                            {
                                RegistrationUsernameText.enabled = true;
                                RegistrationUsernameText.text = errorMessageTobeShown;
                            }
                            break;

                        case ErrorMessageCategory.password:
                            if( activeState == loginStates.LoginState )
                            {
                                LoginPasswordErrorText.enabled = true;
                                LoginPasswordErrorText.text = errorMessageTobeShown;
                            }
                            else if( activeState == loginStates.RegistrationState )
                            {
                                RegistrationPasswordText.enabled = true;
                                RegistrationPasswordText.text = errorMessageTobeShown;
                            }
                            break;

                        // Categories not tied to one field go to the username label when logging
                        // in and to the e-mail label when registering.
                        case ErrorMessageCategory.generic:
                        case ErrorMessageCategory.NA:
                        case ErrorMessageCategory.dev:
                        case ErrorMessageCategory.none:
                            if( activeState == loginStates.LoginState )
                            {
                                LoginUsernameErrorText.enabled = true;
                                LoginUsernameErrorText.text = errorMessageTobeShown;
                            }
                            else if( activeState == loginStates.RegistrationState )
                            {
                                RegistrationEmailErrorText.enabled = true;
                                RegistrationEmailErrorText.text = errorMessageTobeShown;
                            }
                            break;
                    
                    
                    }// SWITCH : GalleniaXMLRPCCommunicator.Instance.CurrentError
                    
                    flasher = !flasher;

                }// WHILE : run until false (1 cycle)

                break;            

            case SUCCESS:
                break;
        }// SWITCH : _isSUCCESS
        
    }// FUNC : HandleOnCompletionWithGalleniaConnection

    private void postThisErrorMessage()
    {
        switch( activeState )
        {
            case loginStates.LoginState:
                break;

            case loginStates.RegistrationState:
                break;

            case loginStates.MenuState:
                break;
			
	    default:
		break;
        }// SWITCH : activeState
    }// FUNC : postThisErrorMessage

    // =========================
    // _____ UI FUNCTIONS
    // =========================
    private void logInToGalleniaServer()
    {
        Debug.Log( "User Name = " + username );
        // Only the user name is logged; the password line prints a fixed mask.
        Debug.Log( "Password = ********" );
        GalleniaXMLRPCCommunicator.Instance.LogThisUserIn( username, password );
    }// FUNC : logInToGalleniaServer

    private void registerWithGalleniaServer()
    {
        Debug.Log( "User Name = " + username );
        Debug.Log( "Password = ********" );
        Debug.Log( "Email Address  = " + emailAddress );
        // toREGISTER chooses which add_user body is built. It starts false and flips with each
        // press of the subscription toggle.
        GalleniaXMLRPCCommunicator.Instance.RegisterUserWithGallenia( username, emailAddress, password, toREGISTER );
    }// FUNC : registerWithGalleniaServer

    public void RegistrationFromMenuButton()
    {
        ChangeStateTo( 2 );
    }// FUNC : RegistrationFromMenuButton

    public void LoginFromMenuButton()
    {
        ChangeStateTo( 1 );
    }// FUNC : LoginFromMenuButton

    public void UserNameFromLoginField( string _userName )
    {
        username = _userName;
    }// FUNC : UserNameFromLoginField

    public void PasswordFromLoginField( string _password )
    {
        password = _password;
    }// FUNC : PasswordFromLoginField

    public void LoginFromLoginButton()
    {
        Debug.Log( "Should Log In Right Now" );
        logInToGalleniaServer();
    }// FUNC : LoginFromLoginButton

    public void EmailAddressFromRegistrationField( string _emailAddress )
    {
        emailAddress = _emailAddress;
    }// FUNC : EmailAddressFromRegistrationField

    public void UsernameFromRegistrationField( string _userName )
    {
        username = _userName;
    }// FUNC : UsernameFromRegistrationField

    public void PasswordFromRegistrationField( string _password )
    {
        password = _password;
    }// FUNC : PasswordFromRegistrationField
    
    public void CreateAccountFromRegistrationButton()
    {
        registerWithGalleniaServer();
    }// FUNC : CreateAccountFromRegistrationButton

    public void LoginFromRegistrationButton()
    {
        ChangeStateTo( 1 );
    }// FUNC : LoginFromRegistrationButton

    public void ToggleSubscriptionFromRegistrationButton()
    {
        // Each press inverts the flag. Panel changes never reset it.
        toREGISTER = !toREGISTER;
    }// FUNC : ToggleSubscriptionFromRegistrationButton
}
