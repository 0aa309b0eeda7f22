/*
 * Sends XML-RPC requests for account registration and login to a remote server and reports the
 * outcome through a static event. RegisterUserWithGallenia or LogThisUserIn builds a methodCall
 * document into xmlRPCValue. postXMLUsingRPCProtocol then posts it as UTF-8 text/xml to the
 * staging or production endpoint, and the WaitForRequest coroutine waits for the reply. Before
 * raising OnCompletionWithGalleniaConnection, the coroutine stores a user-facing message and, for
 * fault replies, an error category, so listeners can read both from Instance inside their handler.
 * One component is kept as a static singleton, and later copies destroy themselves in Awake.
 */
using UnityEngine;
using System.Collections;
using System.Security;
using System.Xml;
using System.Security.Cryptography;
using System.Text;

public class GalleniaXMLRPCCommunicator : MonoBehaviour
{
    // =========================
    // _____ EVENTS
    // =========================

    internal delegate void CommunicationWithGalleniaServer( bool isSUCCESS );

    /// <summary>
    /// Raised once per finished request: false for a server fault or a transport error, true
    /// otherwise. Because the event is static, each subscriber must remove its own handler, as
    /// LogInManager does in OnDisable.
    /// </summary>
    internal static event CommunicationWithGalleniaServer OnCompletionWithGalleniaConnection;

    // =========================
    // _____ PUBLIC VARIABLES
    // =========================
    [SerializeField] internal bool isPRODUCTION;

    // =========================
    // _____ PRIVATE VARIABLES
    // =========================
    private string messageFromGallenia = string.Empty;
    /// <summary>
    /// Request body shared between the builder methods and postXMLUsingRPCProtocol. It is cleared
    /// after each reply, and an empty value makes a post do nothing.
    /// </summary>
    private string xmlRPCValue = string.Empty;
    /// <summary>
    /// Category of the last fault reply, written only through setErrorCode on the fault path.
    /// Success and transport errors leave it as it was.
    /// </summary>
    private ErrorMessageCategory currentError;
    private static GalleniaXMLRPCCommunicator instance;

    // =========================
    // _____ PROPERTIES
    // =========================
    internal string MessageFromGalleniaServerUponCompletionOfRPC{ get { return messageFromGallenia; } }
    internal ErrorMessageCategory CurrentError{ get { return currentError; } }

    /// <summary>
    /// Returns null until a copy of this component has run Awake in the loaded scene, and again
    /// after that copy is destroyed.
    /// </summary>
    internal static GalleniaXMLRPCCommunicator Instance
    {
        get
        {
            if( instance == null )
            {
                // _____ this script must be on an object in the scene
                return null;
            }// IF : no instance

            return instance;
        }// GET
    }// PROP : Instance

    // =========================
    // _____ UNITY FUNCTIONS
    // =========================

    void Awake()
    {
        // A second copy removes its whole GameObject at once and returns before it touches the
        // stored instance or the defaults.
        if( instance != null )
        {
            // _____ if an instance already exists - make this one off and destroy it
            DestroyImmediate( gameObject );
            return;
        }// IF : SystemManagerInstance

        // _____ store the instance
        instance = this;

        // _____ set defaults
        currentError = ErrorMessageCategory.none;

    }// FUNC : Awake

    void OnDestroy()
    {
        // This check stops a duplicate destroyed in Awake from clearing the instance that is still
        // alive.
        if( instance == this )
        {
            instance = null;
        }// IF : this is the stored instance
    }// FUNC : OnDestroy

    // =========================
    // _____ MY FUNCTIONS
    // =========================

    internal void RegisterUserWithGallenia( string _userName, string _emailAddress, string _password, bool _toREGISTER )
    {
        const bool ON = true;

        // Both branches call add_user; when _toREGISTER is true the struct gains the reg_source
        // and yes_to_lists integer members. SecurityElement.Escape turns XML special characters
        // into entities so user input stays text inside the string elements. For example, a name
        // a<b&c is sent as a&lt;b&amp;c.
        switch (_toREGISTER)
        {
            case !ON:
                xmlRPCValue = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                        "<methodCall> <methodName>add_user</methodName>" +
                                        "<params> <param> <value> <struct>" +

                                        "<member> <name>member_name</name> <value><string>" + SecurityElement.Escape(_userName) + "</string></value> </member>" +
                                        "<member> <name>email_address</name> <value><string>" + SecurityElement.Escape(_emailAddress) + "</string></value> </member>" +
                                        "<member> <name>password</name> <value><string>" + SecurityElement.Escape(_password) + "</string></value> </member>" +
                                        "</struct> </value> </param> </params>" +
                                        "</methodCall>";
                break;

            case ON:
                xmlRPCValue = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                        "<methodCall> <methodName>add_user</methodName>" +
                                        "<params> <param> <value> <struct>" +

                                        "<member> <name>member_name</name> <value><string>" + SecurityElement.Escape(_userName) + "</string></value> </member>" +
                                        "<member> <name>email_address</name> <value><string>" + SecurityElement.Escape(_emailAddress) + "</string></value> </member>" +
                                        "<member> <name>password</name> <value><string>" + SecurityElement.Escape(_password) + "</string></value> </member>" +
                                        "<member> <name>reg_source</name> <value><int>70</int></value> </member>" +
                                        "<member> <name>yes_to_lists</name> <value><int>1</int></value> </member>" +

                                        "</struct> </value> </param> </params>" +
                                        "</methodCall>";
                break;
        }// SWITCH : toREGISTER

        // Sends whichever body the switch just stored. The result arrives later through the event,
        // not as a return value.
        postXMLUsingRPCProtocol();
    }// FUNC : RegisterUserWithGallenia

    /// <summary>
    /// Sends fetch_user with two string params: the escaped user name and the lowercase hex MD5 of
    /// the password followed by the user name, so the plain password is not placed in the body. For
    /// password pw and user bob, the hashed input is pwbob.
    /// </summary>
    internal void LogThisUserIn( string _userName, string _password )
    {
        //concat the password with the user name has
        string hashStr = getMD5ForThisString(_password + _userName);

        xmlRPCValue =
                       "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                       " <methodCall>" +
                       " <methodName>fetch_user</methodName>" +
                       " <params>" +
                       " <param>" +
                       " <value>" +
                       " <string>" + SecurityElement.Escape(_userName) + "</string> " +
                       " </value>" +
                       " \t</param>" +
                       " <param>" +
                       " <value>" +
                       " <string>" + hashStr + "</string>" +
                       " </value>" +
                       "\t</param>" +
                       " </params>" +
                       " </methodCall>";

        postXMLUsingRPCProtocol();
    }// FUNC : LogThisUserIn

    internal void AddThisUserToMailingList( string _userName )
    {
    }// FUNC : AddThisUserToMailingList
    
    /// <summary>
    /// Hashes the UTF-8 bytes of the input and renders the 16-byte digest as 32 lowercase hex
    /// characters, two per byte. The x2 format turns a byte of 10 into 0a, so each byte keeps its
    /// leading zero.
    /// </summary>
    private string getMD5ForThisString( string _toBeHashed )
    {
        using (MD5 md5Hash = MD5.Create())
        {
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(_toBeHashed));
            StringBuilder sBuilder = new StringBuilder();
 
            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }
 
            // Return the hexadecimal string.
            return sBuilder.ToString();
        }
    }// FUNC : getMD5ForThisString

    /// <summary>
    /// Turns xmlRPCValue into an HTTP POST and hands the wait to a coroutine on this component, so
    /// the caller returns at once. A WWW built with a byte payload is sent as a POST. The WWWForm
    /// is used only to obtain a headers table, whose Content-Type is set to UTF-8 XML.
    /// </summary>
    private void postXMLUsingRPCProtocol()
    {
        const bool LIVE = true;

        // Nothing is sent when no body was built, for example after a reply has cleared it.
        if( xmlRPCValue.Equals( string.Empty ) )
        {
            return;
        }

        string baseURL = string.Empty;

        // isPRODUCTION, set in the inspector, picks the HTTPS production endpoint when true and
        // the staging endpoint when false.
        switch( isPRODUCTION )
        {
            case !LIVE:
                baseURL = "http://staging.login.example/xmlrpc/login_api.php";
                break;

            case LIVE:
                baseURL = "https://api.login.example/xmlrpc/login_api.php";
                break;
        }// SWITCH : environment

        Encoding encoding = Encoding.UTF8;
        byte[] payload = encoding.GetBytes(xmlRPCValue);
        
        WWWForm form = new WWWForm();
        System.Collections.Hashtable headers = form.headers;
        headers["Content-Type"] = "text/xml;charset=UTF-8";

        WWW www = new WWW(baseURL, payload, headers);
        StartCoroutine(WaitForRequest(www));

    }// FUNC : postXMLUsingRPCProtocol

    /// <summary>
    /// Resumes when the request finishes. A reply with no transport error that contains
    /// &lt;fault&gt; is handled as a server fault; any other reply with no transport error counts
    /// as success. The message field is written before the event fires on all three paths. At the
    /// end the body is cleared and the WWW disposed whichever path ran.
    /// </summary>
    IEnumerator WaitForRequest(WWW www)
    {
        yield return www;
        
        if (www.error == null)
        {
            if (www.text.Contains("<fault>"))
            {
                // errorMessageForTheErrorCodeFromTheXML also sets currentError, so listeners see
                // both the text and its category.
                messageFromGallenia = errorMessageForTheErrorCodeFromTheXML(www.text);

                if (OnCompletionWithGalleniaConnection != null)
                {
                    OnCompletionWithGalleniaConnection(false);
                }// IF : anyone listening


            }
            else
            {
                messageFromGallenia = "Success";
                if (OnCompletionWithGalleniaConnection != null)
                {
                    OnCompletionWithGalleniaConnection(true);
                }// IF : anyone listening
                // Runs after listeners have been notified. SendMessage calls DestroyThisGameObject
                // on any component of this same object that defines it; LogInManager has such a
                // method, which destroys its object. DontRequireReceiver keeps the call silent
                // when no component has the method.
                gameObject.SendMessage("DestroyThisGameObject", SendMessageOptions.DontRequireReceiver);
            }
        }
        else
        {
            messageFromGallenia = "Issues with Gallenia Connection";
            if (OnCompletionWithGalleniaConnection != null)
            {
                OnCompletionWithGalleniaConnection(false);
            }// IF : anyone listening
        }// IF : polling succeeds

        //Reset the value
        xmlRPCValue = string.Empty;
        www.Dispose();
    }// FUNC : WaitForRequest

    private string grabTheFaultMessage( string _faultStringFromGallenia )
    {
        XmlDocument _xmlDOCUMENT = new XmlDocument();
        _xmlDOCUMENT.XmlResolver = null;
        _xmlDOCUMENT.LoadXml( _faultStringFromGallenia );

        string _xpathNode = "methodResponse/fault/value/struct/member/value/string";

        string _faultMessage = string.Empty;

        XmlNodeList _nodesWithTheKeySentFromTheUI = _xmlDOCUMENT.SelectNodes( _xpathNode );

        foreach ( XmlNode _nodeWithTheKeySentFromTheUI in _nodesWithTheKeySentFromTheUI )
        {
            _faultMessage = _nodeWithTheKeySentFromTheUI.InnerText;
        }// FOREACH : nodes with key

        return _faultMessage;
    }// FUNC : grabTheFaultMessage


    /// <summary>
    /// Reads the integer under the fault struct, records its category through setErrorCode, then
    /// maps it to display text. When several int nodes match, the loop keeps the last one. For
    /// example, a code of 4 sets the email category and returns Email address already taken. An
    /// unlisted code such as 500 returns Please try again! with category none.
    /// </summary>
    private string errorMessageForTheErrorCodeFromTheXML( string _faultStringFromGallenia )
    {
        int errorCode = 0;
        XmlDocument _xmlDOCUMENT = new XmlDocument();
        // With no resolver set, LoadXml does not fetch external DTDs or entities that the reply
        // refers to.
        _xmlDOCUMENT.XmlResolver = null;
        _xmlDOCUMENT.LoadXml(_faultStringFromGallenia);

        string _xpathNode = "methodResponse/fault/value/struct/member/value/int";

        string _faultMessage = string.Empty;

        XmlNodeList _nodesWithTheKeySentFromTheUI = _xmlDOCUMENT.SelectNodes(_xpathNode);

        foreach (XmlNode _nodeWithTheKeySentFromTheUI in _nodesWithTheKeySentFromTheUI)
        {
            _faultMessage = _nodeWithTheKeySentFromTheUI.InnerText;
        }// FOREACH : nodes with key

        errorCode = int.Parse(_faultMessage);
        setErrorCode(errorCode);

        switch (errorCode)
        {
            //username
            case 1: // 'userMemberNameCantBeBlank'
                return "Incorrect user name";
            case 2: // 'userMemberNameExists'
                return "User name already taken";
            case 10: // 'usertableMemberIdIsBlankErrorToFetch'
                return "Incorrect user name";

            //email
            case 3: // 'userEmailBlank'
                return "Invalid email address";
            case 4: // 'userEmailExists'
                return "Email address already taken";
            case 671:
                return "Invalid email address";

            //password
            case 5: // 'userPasswordBlank'
                return "Incorrect password";

            // Codes 7 and 8 get their own text here but are not listed in setErrorCode, so their
            // category falls through to none.
            case 7:
            case 8:
                return "Please fill in all fields";
            case 673:
                return "Email/username not found";
            case 6: // 'userAuthFail'
                return "Issue with username+password hash";

            case 9: // 'userGetByIdIDBlank'
                return "Issue with user ID";
            case 15: // 'subscriptionTableMemberidIsNull'
                return "Issue with subscription ID";
            case 16: // 'smUserIsNull'
                return "Issue with user ID";
            case 18:
                return "Issue with username+password hash";
            case 99: // 'xmlResFetchUserMethodNotFound'
            case 100: // 'xmlResFetchUserFuncNotDefined'
                return "Issue with method/function";
            case 101: // 'xmlResFetchUserReturnError'
                return "Issue with return payload";
            case 102: // 'xmlResFetchUserParamIssue'
                return "Issue with method params";
            case 103: // 'xmlResFetchUserUnknown'
                return "Issue with method - unknown";
            case 104: // 'xmlResFetchUserExeError1'
            case 105: // 'xmlResFetchUserExeError2'
                return "Issue with remote server. Try again or later";
            case 106: // 'requestNameNotDefined'
                return "Issue request payload";
            case 107: // 'errorConnectToDBUsers'
                return "Issue with DB - internal";

            //Not Applicable
            case 11:
            case 12:
            case 13:
            case 14:
            case 17:
                return "Not Applicable";

            //password and username
            case 670:
                return "Please check input fields";

            default:
                return "Please try again!";
        }// SWITCH : errorCode  

    }// FUNC : errorMessageForTheErrorCodeFromTheXML

    /// <summary>
    /// Groups fault codes by the input field the message belongs to; LogInManager uses that group
    /// to pick which error label shows the text. dev covers server-side and lookup failures, and
    /// generic covers the combined username and email case. Unknown codes reset the category to
    /// none.
    /// </summary>
    private void setErrorCode( int _errorCode )
    {
        switch( _errorCode )
        {
            //username
            case 1: // 'userMemberNameCantBeBlank'
            case 2: // 'userMemberNameExists'
            case 10: // 'usertableMemberIdIsBlankErrorToFetch'
            case 673:
                currentError = ErrorMessageCategory.username;
                break;

            //email
            case 3: // 'userEmailBlank'
            case 4: // 'userEmailExists'
            case 671:
                currentError = ErrorMessageCategory.email;
                break;
       
            //password
            case 5: // 'userPasswordBlank'
                currentError = ErrorMessageCategory.password;
                break;

            //NOT SURE
            case 6: // 'userAuthFail'
            case 9: // 'userGetByIdIDBlank'
            case 15: // 'subscriptionTableMemberidIsNull'
            case 16: // 'smUserIsNull'
            case 18:
            case 99: // 'xmlResFetchUserMethodNotFound'
            case 100: // 'xmlResFetchUserFuncNotDefined'
            case 101: // 'xmlResFetchUserReturnError'
            case 102: // 'xmlResFetchUserParamIssue'
            case 103: // 'xmlResFetchUserUnknown'
            case 104: // 'xmlResFetchUserExeError1'
            case 105: // 'xmlResFetchUserExeError2'
            case 106: // 'requestNameNotDefined'
            case 107: // 'errorConnectToDBUsers'
                currentError = ErrorMessageCategory.dev;
                break;

            //both username/email
            case 670:
                currentError = ErrorMessageCategory.generic;
                break;

            //NA
            case 11:
            case 12:
            case 13:
            case 14:
            case 17:
                currentError = ErrorMessageCategory.NA;
                break;

            default:
                currentError = ErrorMessageCategory.none;
                break;
        }// SWITCH : _errorCode
    }// FUNC : setErrorCode

    private string grabTheValueOfTheNext( string _xmlString, string _nodeName, string _nodeValue )
    {
        return string.Empty;
    }// FUNC : grabTheValueOfTheNext
}
