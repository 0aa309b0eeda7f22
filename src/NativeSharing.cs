using System;
using UnityEngine;

/// <summary>
///     Native sharing of pictures, videos and text through the device's share menu
/// </summary>

public class NativeSharing : MonoBehaviour  {
    public static event Action<string> SharedSuccess;
    public static event Action<string> SharedFailed;
    
    private static NativeSharing _instance = null;
    public static NativeSharing Instance {
        get {
            if (_instance == null)
            {
                
                GameObject iosNativeSharingGO = GameObject.Find("NativeSharing");
                if (iosNativeSharingGO == null)
                {
                    iosNativeSharingGO = new GameObject("NativeSharing");
                    iosNativeSharingGO.AddComponent<NativeSharing>();
                }
                _instance = iosNativeSharingGO.GetComponent<NativeSharing>();
            }
            return _instance;
        }

    }

    void Awake()
    {
        _instance = this;
    }

    public static readonly string ACTVT_FACEBOOK = "UIActivityTypePostToFacebook";
    public static readonly string ACTVT_WEIBO = "UIActivityTypePostToWeibo";
    public static readonly string ACTVT_SMS= "UIActivityTypeMessage";
    public static readonly string ACTVT_EMAIL = "UIActivityTypeMail";
    public static readonly string ACTVT_PRINT = "UIActivityTypePrint";
    public static readonly string ACTVT_COPYPASTE = "UIActivityTypeCopyToPasteboard";
    public static readonly string ACTVT_ASSIGNCNTCT = "UIActivityTypeAssignToContact";
    public static readonly string ACTVT_SAVE = "UIActivityTypeSaveToCameraRoll";

    private static AndroidJavaObject _plugin;

#if UNITY_ANDROID && !UNITY_EDITOR
    static NativeSharing()
    {
        if (Application.platform != RuntimePlatform.Android)
            return;
        using (AndroidJavaClass jc = new AndroidJavaClass("com.addispatch.socialsharing_plugin.SocialSharing_Activity"))
        {
            _plugin = jc.CallStatic<AndroidJavaObject>("instance");
        }
    }
#endif    
    /// <summary>
    /// Shares a picture with a caption and a title
    /// </summary>
    public void Share_Picture_WithCaption_AndTitle(string filePath,string text_ToShare, string mail_Title)
    {
		Share_Picture(filePath, text_ToShare, mail_Title);
    }
	public void Share_Video_WithCaption_AndTitle(string fileName, string caption, string mailTitle) {
		Share_Video(fileName, caption, mailTitle);
	}
	public void Share_With_Text(string text, string mailTitle) {
		Share_Text(text, mailTitle);
	}

    private static void Share_Picture(string filePath, string text_ToShare, string mail_Title = "")
    {
        Debug.Log("filePAth: " + filePath);
        Debug.Log("text: " + text_ToShare);
        Debug.Log("mail: " + mail_Title);

#if UNITY_ANDROID && !UNITY_EDITOR
        _plugin.Call("Present_SharingMenu_WithPictureAndText", filePath, text_ToShare, mail_Title);
#endif
    }
	private void Share_Video(string _name,string _text, string _title) {
		#if UNITY_ANDROID && !UNITY_EDITOR
		Debug.Log("Currently not supported for Android");
		#endif
	}
	private void Share_Text (string text_ToShare, string mail_Title) {
		#if UNITY_ANDROID && !UNITY_EDITOR
		_plugin.CallStatic("Share_Text", text_ToShare, mail_Title);
		#endif
	}
	private void NativeShare_UsingNativeMenu(string filePath, string text_ToShare, string mail_Title) {
			_plugin.Call("Present_SharingMenu_WithPictureAndText", filePath, text_ToShare, string.Empty);
	}
    private void Action_Succeeded(string ActionName){
        if (SharedSuccess != null) SharedSuccess(ActionName);
    }

    private void Action_Failed(string ActionName){
        if (SharedFailed != null) SharedFailed(ActionName);
    }
}
