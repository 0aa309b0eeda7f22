/*
 * Sets up the main menu. It hides locale-specific buttons, drives new-content badges and a loading
 * group from the cache's static events, enlarges labels on wide screens, and routes scene loads
 * through the required SceneDownloader. Badges come from PlayerPrefs flags equal to 1. They are
 * applied in Start if the cache has already finished, and otherwise when CacheDoneInitializing
 * fires. A hidden button sets a secret release flag after ten taps.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(SceneDownloader))]
public class MainMenuNavManager : MonoBehaviour
{
	public Text[] labels;
	public GameObject[] hideForUS;
	public GameObject[] hideForCan;
	public GameObject[] hideForMexico;
	public GameObject[] hideForAus;
	public GameObject loadingGroup;
	public GameObject newContent_media;
	public GameObject newContent_characters;
	public GameObject newContent_suitUp;
	public GameObject newContent_photoOpp;
	public GameObject nothingToUnlockPrefab;
	private GalleniaCache cache;
	private GalleniaXMLRPCCommunicator loginApi;
	private SceneDownloader sceneDownloader;
	private int secretTaps;

	// Use this for initialization
	void Start ()
	{
		cache = GalleniaCache.Instance;
		// These static subscriptions are removed in OnDestroy so the cache does not keep calling a
		// destroyed menu.
		GalleniaCache.CacheStartedInitializing += HandleCacheStartedInitializing;
		GalleniaCache.CacheDoneInitializing += HandleCacheDoneInitializing;

		sceneDownloader = GetComponent<SceneDownloader>();

		// Sets the selected character to a fixed default each time the menu starts.
		CharacterNavManager.SetSelectedCharacter(CharacterNavManager.CHARACTER.HAWKEYE);

		// Only one list is hidden, chosen by the app locale. Both Canadian locales share
		// hideForCan, and any other locale hides nothing.
		if (LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.US) // Disable certain buttons for users
		{
			for (int i = 0; i < hideForUS.Length; i++)
			{
				hideForUS[i].SetActive(false);
			}
		}
		else if (LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.MEX) // Disable certain buttons for users
		{
			for (int i = 0; i < hideForMexico.Length; i++)
			{
				hideForMexico[i].SetActive(false);
			}
		}
		else if (LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.AUS) // Disable certain buttons for users
		{
			for (int i = 0; i < hideForAus.Length; i++)
			{
				hideForAus[i].SetActive(false);
			}
		}
		else if (LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.CAN_EN || LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.CAN_FR)
		{
			for (int i = 0; i < hideForCan.Length; i++)
			{
				hideForCan[i].SetActive(false);
			}
		}


		// Covers the case where the cache finished before this menu started. Otherwise
		// HandleCacheDoneInitializing sets the same badges.
		if (GalleniaCache.cacheIsDone)
		{
			if (PlayerPrefs.GetInt("UpdateAvengers", 0) == 1) // Enable new content indicators for users
			{
				newContent_media.SetActive(true);
			}

			if (PlayerPrefs.GetInt("UpdateCharacters", 0) == 1) // Enable new content indicators for users
			{
				newContent_characters.SetActive(true);
			}

			if (PlayerPrefs.GetInt("UpdateSuitUp", 0) == 1) // Enable new content indicators for users
			{
				newContent_suitUp.SetActive(true);
			}

			if (PlayerPrefs.GetInt("UpdatePhotoOpp", 0) == 1) // Enable new content indicators for users
			{
				newContent_photoOpp.SetActive(true);
			}
		}

		// For example, 1920 by 1080 gives 1.78 and sets the labels to size 38, while 1024 by 768
		// gives 1.33 and keeps their size.
		if ((float)Screen.width/(float)Screen.height > 1.4)
		{
			for (int i = 0; i < labels.Length; i++)
			{
				labels[i].fontSize = 38;
			}
		}

	}
	
	void OnDestroy()
	{
		GalleniaCache.CacheStartedInitializing -= HandleCacheStartedInitializing;
		GalleniaCache.CacheDoneInitializing -= HandleCacheDoneInitializing;
	}

	void HandleCacheStartedInitializing()
	{
		loadingGroup.SetActive(true);
	}
	
	void HandleCacheDoneInitializing()
	{
		loadingGroup.SetActive(false);
		if (PlayerPrefs.GetInt("UpdateAvengers", 0) == 1) // Enable new content indicators for users
		{
			newContent_media.SetActive(true);
		}
		
		if (PlayerPrefs.GetInt("UpdateCharacters", 0) == 1) // Enable new content indicators for users
		{
			newContent_characters.SetActive(true);
		}
		
		if (PlayerPrefs.GetInt("UpdateSuitUp", 0) == 1) // Enable new content indicators for users
		{
			newContent_suitUp.SetActive(true);
		}
		
		if (PlayerPrefs.GetInt("UpdatePhotoOpp", 0) == 1) // Enable new content indicators for users
		{
			newContent_photoOpp.SetActive(true);
		}
	}
	
	public void LoadOrDownloadScene(string sceneName)
	{
		// Records MainMenu as the last level before the downloader loads or fetches the requested
		// scene.
		GalleniaCache.lastLevel = "MainMenu";
		sceneDownloader.LoadScene(sceneName);
	}
	
	// Secret unlock
	public void TapSecretButton()
	{
		secretTaps++;
		
		// The exact comparison fires once, because later taps push the count past 10.
		if (secretTaps == 10) // Unlock Secret
		{
			Debug.LogWarning("SECRET UNLOCK!");
			GalleniaCache.SecretReleaseEnable = true;
		}
	}
	
	public void TOSLink()
	{
		Debug.Log("Firing TOSLink");
		
		string url = "http://studio.example/terms";
		
		EtceteraAndroid.showWebView(url);
	}
}
