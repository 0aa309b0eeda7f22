/*
 * Popup that fills a download size into its body text and raises static events when the user picks
 * download now or later. After the event, it destroys its own object immediately.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

public class DownloadPopupController : MonoBehaviour {

	public static event Action DownloadNowPressed; 
	public static event Action DownloadLaterPressed; 

	public Text body;

	public void SetDownloadSize(string sceneBundleName) {
		StartCoroutine(_SetDownloadSize(sceneBundleName));
	}

  // Make sure that UI has been localized before setting number
	IEnumerator _SetDownloadSize(string sceneBundleName) {
		string size = LocalizationManager.Instance.GetStringForPopup("downloadSize_" + sceneBundleName);
		// Waits until the body text has been filled in, plus one more frame. Every ## is then
		// replaced with the size, so "## MB" with a size of "40" becomes "40 MB".
		while(string.IsNullOrEmpty(body.text)) {
			yield return null;
		}
    yield return null;
    // Replace ## with size
    body.text = body.text.Replace("##", size);
	}

	public void DownloadNow() {
		if(DownloadNowPressed != null) {
			DownloadNowPressed();
		}
    
		DestroyImmediate(gameObject);
	}

	public void DownloadLater() {
		if(DownloadLaterPressed != null) {
			DownloadLaterPressed();
		}

		DestroyImmediate(gameObject);
	}
}
