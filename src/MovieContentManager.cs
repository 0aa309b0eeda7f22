/*
 * Sets up the movie gallery screen. It shows the preorder button by locale. When offline with no
 * cached gallery folder, it shows a no-connection prefab. Otherwise it waits for the shared cache,
 * loads the page and raises MovieContentReady. If an update or corrupt-download flag was stored,
 * scrolling stays disabled and the loading group visible until loading ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

public class MovieContentManager : MonoBehaviour
{
    public ScrollRect scroller;
    public GameObject loadingGroup;
    public GameObject dataConnectionPrefab;

    GalleniaCache cache;

    public static event Action MovieContentReady;

    public GameObject preorderButton;

    IEnumerator Start()
    {
        //Preorder button is only shown for the US locale
        if (LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.US)
        {
            preorderButton.SetActive(true);
        }
        else
        {
            preorderButton.SetActive(false);
        }

        //Check if there's any data connection
        if((GalleniaCache.cacheStatus == GalleniaCache.STATUS.OFFLINE) && (!System.IO.Directory.Exists(Application.persistentDataPath + "/Gallery/AVENGERS")))
        {
            scroller.enabled = false;
            Instantiate(dataConnectionPrefab);
        }
        else
        {
            // Either stored flag means the content has to be fetched again, so scrolling is
            // blocked behind the loading indicator.
            if (PlayerPrefs.GetInt("UpdateAvengers", 0) == 1 || PlayerPrefs.GetInt("CorruptDownload_Avengers", 0) == 1)
            {
                Debug.LogWarning("NEED TO DOWNLOAD AVENGERS");
                scroller.enabled = false;
                loadingGroup.SetActive(true);
            }

            cache = GalleniaCache.Instance;

            while (!GalleniaCache.cacheIsDone)
            {
                yield return null;
            }

            yield return StartCoroutine(cache.LoadAvengersPage());
            if (MovieContentReady != null)
            {
                MovieContentReady();
            }

            PlayerPrefs.SetInt("UpdateAvengers", 0);

            // The corrupt-download flag is cleared only when the cache reports the load all clear.
            // Otherwise it stays set, and the loading indicator shows again on the next visit.
            if (GalleniaCache.corruptAvengersAllClear)
            {
                Debug.LogWarning("CORRUPT DL OFF AVENGERS");
                PlayerPrefs.SetInt("CorruptDownload_Avengers", 0);
                PlayerPrefs.Save();
            }

            scroller.enabled = true;
            loadingGroup.SetActive(false);
        }
    }
}
