/*
 * Loads a scene by name, fetching it as an asset bundle first when needed. On Android every scene
 * except Comic loads directly from the build. In other cases LocalizationManager supplies the
 * bundle's url and version. The version last stored in PlayerPrefs then picks the path. Offline
 * with nothing stored shows a connection prefab. A stored version that differs shows a popup and
 * waits for its events, then shows download progress and records the new version and url. Finally
 * the bundle is read and the scene loaded; LoadSceneAdditive does this additively and can be
 * yielded on by callers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SceneDownloader : MonoBehaviour
{
    public GameObject dataConnectionPrefab;
    public GameObject downloadPrefab;
    public GameObject downloadAllPrefab;
    public GameObject downloadingGroup;
    public Text downloadingText;

    private string baseDownloadingText = string.Empty;

    private Parse.ParseObject lastResult;

    /// <summary>
    /// Popup answer: 0 while waiting, 1 for download now, -1 for later.
    /// </summary>
    private int continueDownload;

    void Start()
    {
        // The popup's events are static, so these handlers are removed in OnDestroy to keep a
        // destroyed loader from being called.
        DownloadPopupController.DownloadNowPressed += DownloadNowPressedHandler;
        DownloadPopupController.DownloadLaterPressed += DownloadLaterPressedHandler;
    }

    void OnDestroy()
    {
        DownloadPopupController.DownloadNowPressed -= DownloadNowPressedHandler;
        DownloadPopupController.DownloadLaterPressed -= DownloadLaterPressedHandler;
    }

    void DownloadNowPressedHandler()
    {
        continueDownload = 1;
    }

    void DownloadLaterPressedHandler()
    {
        continueDownload = -1;
    }

    public void LoadScene(string sceneName)
    {
        // Reset on every load so that an answer given to an earlier popup cannot skip the wait.
        continueDownload = 0;
        StartCoroutine(DownloadStreamedScene(sceneName));
    }

    public IEnumerator LoadSceneAdditive(string sceneName)
    {
        continueDownload = 0;
        yield return StartCoroutine(DownloadStreamedScene(sceneName, true));
    }

    KeyValuePair<int, string> GetUrlForBundle(string bundleName)
    {
        // Key is the bundle version and Value is its url.
        return LocalizationManager.Instance.GetInfoForBundle(bundleName);
    }

    private IEnumerator DownloadStreamedScene(string sceneName, bool additive = false)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // Comic is the only scene that goes through the bundle path on Android.
            if(sceneName != "Comic")
            {
                if (additive)
                {
                    yield return Application.LoadLevelAdditiveAsync(sceneName);
                }
                else
                {
                    Application.LoadLevel(sceneName);
                }
                yield break;
            }
            
        }
        Debug.Log("Execute DownloadStreamedScene");

        var bundleInfo = GetUrlForBundle(sceneName);

        // A value of -1 means this scene's bundle has never been stored.
        var version = PlayerPrefs.GetInt(sceneName + "_Version", -1);

        if (GalleniaCache.cacheStatus == GalleniaCache.STATUS.OFFLINE)
        {
            Debug.Log("No Internet");

            // Offline with a stored version carries on, relying on the bundle cached under that
            // version.
            if (version == -1)
            {
                Debug.Log("Never downloaded");
                Instantiate(dataConnectionPrefab);
                yield break;
            }
        }

        Debug.Log("Cache is online");

        Debug.Log("BundleInfo.Value: " + bundleInfo.Value + " BundleInfo.Key: " + bundleInfo.Key);

        // The request starts here, before any prompt. It returns the cached bundle when one with
        // this url and version exists and downloads it otherwise.
        WWW download = WWW.LoadFromCacheOrDownload(bundleInfo.Value, bundleInfo.Key);

        // For example, stored 3 and server 4 prompt the user; a stored -1 always differs from the
        // server version and prompts as well.
        if (version != bundleInfo.Key)
        {
            GameObject go = Instantiate(downloadPrefab) as GameObject;
            DownloadPopupController controller = go.GetComponent<DownloadPopupController>();

            controller.SetDownloadSize(sceneName);
            // Checked once per frame until one of the popup handlers sets the flag.
            while (continueDownload == 0)
            {
                yield return null;
            }

            Debug.Log("USER INPUT " + continueDownload);

            if (continueDownload == -1)
            {
                download.Dispose();
                yield break;
            }

            downloadingGroup.SetActive(true);
            // Gives the downloading group one frame to appear before progress updates start.
            yield return null;

            // The text is captured once so the percentage is not appended again every frame; for
            // example, progress 0.42 shows as 42%.
            baseDownloadingText = downloadingText.text;
            while (!download.isDone)
            {
                int progress = (int)(download.progress * 100);
                downloadingText.text = baseDownloadingText + " " + progress + "%";
                yield return null;
            }

            yield return new WaitForSeconds(2.0f);

            downloadingGroup.SetActive(false);

            // On error nothing is recorded, so the versions still differ and the next attempt
            // prompts again.
            if (download.error != null)
            {
                Debug.LogError(download.error);
                download.Dispose();
                yield break;
            }

            Debug.Log("Version: " + bundleInfo.Key);

            // The version is stored only after a successful download, and it is what later loads
            // compare against.
            PlayerPrefs.SetInt(sceneName + "_Version", bundleInfo.Key);
            PlayerPrefs.SetString(sceneName + "_Url", bundleInfo.Value);
            PlayerPrefs.Save();
        }

        // Reading assetBundle loads the bundle so that its scene can be loaded by name. A cached
        // bundle is read off the main thread as well, so the request is awaited first.
        yield return download;
        AssetBundle bundle = download.assetBundle;
        if (additive)
        {
            yield return Application.LoadLevelAdditiveAsync(sceneName);
            // The scene is in place, so its bundle and the request are released.
            if (bundle != null) bundle.Unload(false);
            download.Dispose();
        }
        else
        {
            Application.LoadLevel(sceneName);
        }
    }
}
