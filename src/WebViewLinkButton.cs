/*
 * Asks for confirmation in a native alert before opening url outside the app. Continue opens it,
 * and any other button just closes the prompt.
 */
using UnityEngine;

public class WebViewLinkButton : MonoBehaviour
{
	
	public string url;
	
	public void OpenWebView()
	{
		Debug.Log ("OPEN URL");
		Metrics.Event("Jalvavia URL");
		EtceteraAndroidManager.alertButtonClickedEvent += EtceteraManager_alertButtonClickedEvent;
		EtceteraAndroid.showAlert(string.Empty, LocalizationManager.Instance.GetStringForPopup("exitApp_body"), LocalizationManager.Instance.GetStringForButton("continue"), LocalizationManager.Instance.GetStringForButton("cancel"));
	}
	
	void EtceteraManager_alertButtonClickedEvent(string obj)
	{
		if (obj == LocalizationManager.Instance.GetStringForButton("continue"))
		{
			Application.OpenURL(url);
		}
		
		// Removing the handler after any button press means one OpenWebView call handles only one
		// alert.
		EtceteraAndroidManager.alertButtonClickedEvent -= EtceteraManager_alertButtonClickedEvent;
	}
}
