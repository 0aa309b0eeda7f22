/*
 * Keeps this object active only for the US locale. On request, it opens a store page in an Android
 * web view.
 */
using UnityEngine;

public class PreOrder : MonoBehaviour {

    void Start()
    {
        if (LocalizationManager.Instance.appLocale != LocalizationManager.LOCALE.US)
        {
            this.gameObject.SetActive(false);
        }
        else
        {
            this.gameObject.SetActive(true);
        }
    }

    public void OpenWebsite()
    {
        string URL = "http://store.example/avengers";
        EtceteraAndroid.showWebView(URL);
    }
}
