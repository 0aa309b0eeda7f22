/*
 * Runs the character browsing screen. Picking a hero by index updates the header, the photo-op
 * text, the unlock buttons and three background images. HAWKEYE and VISION read their backgrounds
 * from a directory under SAVirtualizer.vStreamingAssetsPath. Every other hero's backgrounds come
 * from a Parse query, are saved under Application.persistentDataPath, and are then loaded as
 * sprites. PlayerPrefs flags keyed by hero name mark pending updates and show a download button,
 * and cache events close the loading screen.
 */
using Parse;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class CharacterNavManager : MonoBehaviour
{

    /* map these to the index in the UI list */
    public enum CHARACTER
    {
        /// <summary>
        /// Each value's position, 0 to 9, indexes toggles, downloadButtons, newContentIndicators
        /// and both gradient sprite arrays, and its name forms PlayerPrefs keys and file names, so
        /// reordering or renaming breaks stored flags and saved art.
        /// </summary>
        BLACKWIDOW,
        HAWKEYE,
        THOR,
        CAPTAINAMERICA,
        IRONMAN,
        VISION,
        HULK,
        HULKBUSTER,
        ULTRON,
        AVENGERS
    }

	/// <summary>
	/// Static, so the choice survives a scene change and can be restored when this screen comes
	/// back; HAWKEYE is the fallback.
	/// </summary>
	private static CHARACTER _selectedCharacter = CHARACTER.HAWKEYE;

    private static CharacterNavManager _instance;

    private GalleniaCache cache;

    public ScrollRect scroller;
    public Sprite spinner;

    public GameObject loadingGroup;
    /// <summary>
    /// Indexed by hero; an active button means art or sounds are pending, and SetCharacter then
    /// deletes and refetches that hero's saved backgrounds.
    /// </summary>
    public GameObject[] downloadButtons;
    public GameObject[] newContentIndicators;

    public Text headerName;
    public Text photoOppName;

    public Image suitUpBg;

    public Image charImage1;
    public Image charImage2;
    public Image charImage3;

    public Image grad1;
    public Image grad2;

    public GameObject suitUpUnlockButton;
    public GameObject suitUpLaunchButton;

    public GameObject suitUpSection;

    public LayoutElement photoOppSectionLayout;

    public Sprite[] grad1Sprites;
    public Sprite[] grad2Sprites;

    public Toggle[] toggles;

    Sprite[] charImageCache1;
    Sprite[] charImageCache2;
    Sprite[] charImageCache3;

    /// <summary>
    /// Result slot for LoadSpriteFromStorage, read by LoadBackgroundImages after each yield; null
    /// while loading, the spinner on error.
    /// </summary>
    Sprite loadedSprite;
    // Backgrounds that LoadSpriteFromStorage made; only these are destroyed when replaced.
    List<Sprite> loadedBackgrounds = new List<Sprite>();

    void Awake()
    {
        Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
        _instance = this;
    }

    void Start()
    {
        cache = GalleniaCache.Instance;
        GalleniaCache.CacheDoneInitializing += HandleCacheDoneInitializing;
        GalleniaCache.CharacterArtDoneDownloading += HandleCharacterDoneDownloading;
        GalleniaCache.CharacterSoundsDoneDownloading += HandleCharacterSoundsDoneDownloading;

        charImageCache1 = new Sprite[9];
        charImageCache2 = new Sprite[9];
        charImageCache3 = new Sprite[9];

        // The event may already have fired before this subscription, so the handler is called
        // directly when the cache reports done.
        if (GalleniaCache.cacheIsDone)
        {
            HandleCacheDoneInitializing();
        }
    }

    void OnDestroy()
    {
        // The events are static and would otherwise keep calling into this destroyed component.
        GalleniaCache.CacheDoneInitializing -= HandleCacheDoneInitializing;
        GalleniaCache.CharacterArtDoneDownloading -= HandleCharacterDoneDownloading;
        GalleniaCache.CharacterSoundsDoneDownloading -= HandleCharacterSoundsDoneDownloading;
    }

    /// <summary>
    /// obj is the hero's name. The loading screen closes only if that hero's UpdateSounds_ flag is
    /// clear; while sounds are still pending it stays up for the sounds handler.
    /// </summary>
    void HandleCharacterDoneDownloading(string obj)
    {
        if (GalleniaCache.cacheStatus == GalleniaCache.STATUS.ONLINE)
        {
            Debug.LogWarning("arts are done");
            cache.UpdateCharacterArtVersion(obj);
        }

        if (PlayerPrefs.GetInt("UpdateSounds_" + obj, 0) == 0)
        {
            scroller.enabled = true;
            loadingGroup.SetActive(false);
        }
    }

    /// <summary>
    /// Mirror of HandleCharacterDoneDownloading: the screen closes only when the hero's UpdateArt_
    /// flag is clear.
    /// </summary>
    void HandleCharacterSoundsDoneDownloading(string obj)
    {
        if (GalleniaCache.cacheStatus == GalleniaCache.STATUS.ONLINE)
        {
            Debug.LogWarning("Sounds are done");
            cache.UpdateCharacterSoundsVersion(obj);
        }

        if (PlayerPrefs.GetInt("UpdateArt_" + obj, 0) == 0)
        {
            scroller.enabled = true;
            loadingGroup.SetActive(false);
        }

    }

    void HandleCacheDoneInitializing()
    {
        // Covers indexes 0 to 8, BLACKWIDOW through ULTRON; AVENGERS is not checked here.
        for (int i = 0; i < 9; i++)
        {
            string hero = ((CHARACTER)i).ToString();
            if (PlayerPrefs.GetInt("UpdateArt_" + hero, 0) == 1 || PlayerPrefs.GetInt("UpdateSounds_" + hero, 0) == 1 || PlayerPrefs.GetInt("CorruptDownloadArt_" + hero, 0) == 1)
            {
                Debug.LogWarning(hero + " NEEDS DL BUTTON");
                downloadButtons[i].SetActive(true);
                newContentIndicators[i].SetActive(true);

                // Before their first update, these two keep the button active but fully
                // transparent and the indicator hidden, so they still count as pending below
                // without showing it.
                if (i == (int)CHARACTER.HAWKEYE || i == (int)CHARACTER.VISION)
                {
                    Debug.Log("CHECKING");
                    if (PlayerPrefs.GetInt("DidFirstUpdate_" + hero, 0) == 0)
                    {
                        Image downloadButtonImage = downloadButtons[i].GetComponent<Image>();
                        downloadButtonImage.color = new Color(1, 1, 1, 0);
                        newContentIndicators[i].SetActive(false);
                    }
                }
            }
        }

        // If GalleniaCache.lastLevel is "Characters" and the last hero has no active download
        // button, that hero is restored; otherwise HAWKEYE is selected. For example, THOR with its
        // button active falls back to HAWKEYE.
        Debug.LogWarning("LAST CHAR " + GetSelectedCharacter());
        // dis/enable based on dl status
        if (GalleniaCache.lastLevel == "Characters" && !downloadButtons[(int)GetSelectedCharacter()].activeSelf)
        {
            toggles[(int)GetSelectedCharacter()].isOn = true;
            SetCharacter((int)GetSelectedCharacter());
        }
        else
        {
            _selectedCharacter = CHARACTER.HAWKEYE;
            toggles[(int)CHARACTER.HAWKEYE].isOn = true;
            SetCharacter((int)CHARACTER.HAWKEYE);
        }

    }

    public static string GetCharacterName(CHARACTER characterName)
    {
        return LocalizationManager.Instance.GetStringForCharacterText("name", characterName);
    }

    /// <summary>
    /// ULTRON, AVENGERS and any other value share the default colour.
    /// </summary>
    public static Color GetCharacterColor(CHARACTER characterName)
    {
        switch (characterName)
        {
            case CHARACTER.BLACKWIDOW: return new Color(0.23921569f, 0.32941177f, 0.4f);
            case CHARACTER.HAWKEYE: return new Color(0.4862745f, 0.16470589f, 0.28235295f);
            case CHARACTER.THOR: return new Color(0.37254903f, 0.5176471f, 0.5803922f);
            case CHARACTER.CAPTAINAMERICA: return new Color(0.25882354f, 0.41568628f, 0.5058824f);
            case CHARACTER.IRONMAN: return new Color(0.7529412f, 0.14117648f, 0.16078432f);
            case CHARACTER.VISION: return new Color(0.6431373f, 0.2509804f, 0.47058824f);
            case CHARACTER.HULK: return new Color(0.56078434f, 0.57254905f, 0.25490198f);
            case CHARACTER.HULKBUSTER: return new Color(0.7490196f, 0.12941177f, 0.14901961f);
            default: return new Color(0.1882353f, 0.22745098f, 0.23137255f);
        }
    }

    public static CHARACTER GetSelectedCharacter()
    {
        return _selectedCharacter;
    }

    public static void SetSelectedCharacter(CHARACTER character)
    {
        _selectedCharacter = character;
    }

    /// <summary>
    /// Sets the selection first, so the loads and corrupt flags below apply to this hero.
    /// </summary>
    public void SetCharacter(int hero)
    {
        _selectedCharacter = (CHARACTER)hero;
        if (hero == (int)CharacterNavManager.CHARACTER.VISION)
        {
            suitUpSection.SetActive(false);
            // VISION has no suit-up section, so the photo-op block takes its room at twice the
            // usual 768.
            photoOppSectionLayout.preferredHeight = 1536;
        }
        else
        {
            suitUpSection.SetActive(true);
            photoOppSectionLayout.preferredHeight = 768;
        }

        // Header
        string characterName = LocalizationManager.Instance.GetStringForCharacterText("name", (CHARACTER)hero);
        headerName.text = characterName.ToUpper();

        // Photo Op Section
        photoOppName.text = LocalizationManager.Instance.GetStringForCharacters("photoOpp_body");
        photoOppName.text = photoOppName.text.Replace("%%", LocalizationManager.Instance.GetStringForCharacterText("name", (CHARACTER)hero));
        
        // Suit Up Section
        suitUpLaunchButton.SetActive(LockedContentManager.IsCharacterUnlocked((CHARACTER)hero));
        suitUpUnlockButton.SetActive(!LockedContentManager.IsCharacterUnlocked((CHARACTER)hero));
        // Setup Paths
        string heroName = ((CHARACTER)hero).ToString();
        // Example: hero 2 gives THOR and the path persistentDataPath/Backgrounds/THOR, and
        // LoadImages reads THOR0.png to THOR2.png. HAWKEYE and VISION never download; a missing
        // directory is only logged.
        if (hero == (int)CHARACTER.HAWKEYE || hero == (int)CHARACTER.VISION)
        {
            Debug.Log("SetCharacter conditional Hawkeye/Vision");
            string path = SAVirtualizer.vStreamingAssetsPath + "/Backgrounds/" + heroName;
            if (System.IO.Directory.Exists(path))
            {
                Debug.Log("Directory exists, loading images");
                LoadImages(hero, path + "/" + heroName);
            }
            else
            {
                Debug.Log("Directory not found, path passed to native IO is: " + path);
            }

        }
        else
        {
            string path = Application.persistentDataPath + "/Backgrounds/" + heroName;
            // Saved files are reused only when no download is pending for this hero.
            if ((System.IO.Directory.Exists(path)) && (!downloadButtons[hero].activeSelf))
            {
                LoadImages(hero, path + "/" + heroName);
            }
            else
            {
                // A pending download makes the saved copy stale, so it is removed before fetching.
                if ((System.IO.Directory.Exists(path)) && (downloadButtons[hero].activeSelf))
                {
                    System.IO.Directory.Delete(path, true);
                }
                StartCoroutine(DownloadBackgroundImages(hero, heroName, path, true));
            }
        }
    }

    /// <summary>
    /// Writes the hero's three images from its Parse row as hero0.png to hero2.png under path; the
    /// loading screen opens first when loadingScreen is true.
    /// </summary>
    IEnumerator DownloadBackgroundImages(int heroIndex, string hero, string path, bool loadingScreen = true)
    {
        if (loadingScreen)
        {
            TurnOnLoadingScreen();
        }
        bool parseDone = false;
        ParseFile[] imgs = new ParseFile[4];
        var query = ParseObject.GetQuery("CharacterBackgrounds")
                               .WhereEqualTo("character", hero);
        // Only the first matching row is read. The continuation may run off the main thread, so it
        // only fills locals that the coroutine polls each frame below.
        var filled = query.FindAsync().ContinueWith(t =>
        {
            foreach (var point in t.Result)
            {
                imgs[0] = point.Get<ParseFile>("bio");
                imgs[1] = point.Get<ParseFile>("photoOpp");
                imgs[2] = point.Get<ParseFile>("digitalDressup");
                break;
            }
            parseDone = true;
        });

        while (!filled.IsCompleted)
        {
            yield return null;
        }
        // A failed query (t.Result throws) or no row for the hero leaves nothing to download, so
        // the loading screen goes away and the next selection tries again.
        if (!parseDone || imgs[0] == null)
        {
            scroller.enabled = true;
            loadingGroup.SetActive(false);
            yield break;
        }
        Debug.Log("DONE LOADING BGs");
        System.IO.Directory.CreateDirectory(path);
        int i = 0;
        while (i < 3)
        {
            WWW www = new WWW(imgs[i].Url.ToString());
            yield return www;
            byte[] imgBytes = www.bytes;
            string imgPath = path + "/" + hero + i + ".png";
            // A response of exactly 122 bytes that decodes to 64 pixels sets the hero's
            // CorruptDownloadArt_ flag, which shows its download button on the next cache init;
            // the bytes are still written.
            if (imgBytes.Length == 122 && www.texture.GetPixels().Length == 64)
            {
                Debug.Log("Download was interrupted");
                PlayerPrefs.SetInt("CorruptDownloadArt_" + hero, 1);
                PlayerPrefs.Save();
            }
            
            www.Dispose();
            File.WriteAllBytes(imgPath, imgBytes);
            i++;
        }
        // A hero picked meanwhile has his own load; this one's files stay for next time.
        if (heroIndex == (int)_selectedCharacter)
        {
            LoadImages(heroIndex, path + "/" + hero);
        }
    }


    /// <summary>
    /// Stops every coroutine on this component, including any download or earlier load still
    /// running, so only one set of images is applied.
    /// </summary>
    void LoadImages(int hero, string path)
    {

        StopAllCoroutines();
        StartCoroutine(LoadBackgroundImages(hero, path));
    }

    /// <summary>
    /// Loads the three backgrounds in order, each replacing its image's sprite once ready; the
    /// gradients and the suit-up background come from the per-hero sprite arrays.
    /// </summary>
    IEnumerator LoadBackgroundImages(int hero, string path)
    {
        Debug.Log("LOADING BGS");
        Debug.Log("Hero Index: " + hero + " Path: " + path);
        yield return StartCoroutine(LoadSpriteFromStorage(path + 0 + ".png"));
        // The previous background is freed only after the new one is ready, so the image never
        // shows a destroyed sprite.
        DestroyLoaded(charImage1.sprite);
        charImage1.sprite = loadedSprite;
        grad1.sprite = grad1Sprites[hero];
        grad2.sprite = grad2Sprites[hero];
        suitUpBg.sprite = grad1Sprites[hero];
        if (hero == (int)CharacterNavManager.CHARACTER.VISION)
        {
            yield return StartCoroutine(LoadSpriteFromStorage(path + 1 + ".png", false));
        }
        else
        {
            yield return StartCoroutine(LoadSpriteFromStorage(path + 1 + ".png"));
        }
        DestroyLoaded(charImage2.sprite);
        charImage2.sprite = loadedSprite;
        yield return StartCoroutine(LoadSpriteFromStorage(path + 2 + ".png"));
        DestroyLoaded(charImage3.sprite);
        charImage3.sprite = loadedSprite;
    }

    /// <summary>
    /// Destroys a background that LoadSpriteFromStorage made, and its texture, as its image takes
    /// another; the spinner and the scene's own sprites stay.
    /// </summary>
    void DestroyLoaded(Sprite old)
    {
        if (old != null && loadedBackgrounds.Remove(old))
        {
            Destroy(old.texture);
            Destroy(old);
        }
    }

    /// <summary>
    /// Loads a PNG from a local path through WWW and leaves the result in loadedSprite for the
    /// caller to read after yielding on this coroutine.
    /// </summary>
    private IEnumerator LoadSpriteFromStorage(string imageName, bool compress = true)
    {
        loadedSprite = null;
        Debug.Log("CharacterNavManager::LoadSpriteFromStorage imageName: " + imageName);
        string url = "file://" + imageName;
        WWW www = new WWW(url);

	    // Waits without limit while the loading screen is hidden; once it shows, the rest of the
	    // wait is capped at 5 seconds of Time.time.
	    while (!www.isDone && !loadingGroup.activeSelf)
        {
            yield return null;
        }
        if (!www.isDone)
        {
            float startTime = Time.time;
            while (!www.isDone && Time.time - startTime < 5f)
            {
                yield return null;
            }
        }
        // On error, the selected hero's art is flagged corrupt so its download button appears on
        // the next cache init, and the spinner stands in for the image.
        if (www.error != null)
        {
            Debug.Log(www.error + " - " + url);
            PlayerPrefs.SetInt("CorruptDownloadArt_" + GetSelectedCharacter().ToString(), 1);
            PlayerPrefs.Save();
            loadedSprite = spinner;
            yield break;
        }
        Texture2D texture = www.texture;
        if (compress)
        {
            texture.Compress(true);
        }
        // Pivot at the centre, one pixel per unit; registering the sprite lets DestroyLoaded free
        // it later.
        loadedSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1);
        loadedBackgrounds.Add(loadedSprite);
        yield return null;
    }

    /// <summary>
    /// Static so other code can open the loading screen; it goes through _instance, so a live
    /// instance must have woken.
    /// </summary>
    public static void TurnOnLoadingScreen()
    {
        _instance.scroller.enabled = false;
        _instance.loadingGroup.SetActive(true);
    }
}
