/*
 * Fills a horizontal list of sound items for the selected character from the shared GalleniaCache.
 * Start waits for the cache's init event, or runs at once when the cache is already done. That
 * handler then updates sounds online when a per-character flag asks for it, otherwise loads stored
 * sounds, and falls back to HAWKEYE when offline. The cache's sounds-downloaded event loads again
 * for the named character. Each load stops the previous coroutine, filters the cache's dictionary
 * to one character, resizes the pooled rows, fills them, and resizes the scroller content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class SoundClipsLoader : MonoBehaviour
{
    #region PUBLIC MEMBERS
    public GameObject itemPrefab;
    public Transform itemParent;
    /// <summary>
    /// Pooled rows reused across loads; the pool only grows, and rows past the current count are
    /// deactivated.
    /// </summary>
    public List<SoundItem> scriptPool;
    public GameObject soundSection;
    public RectTransform vLayoutRect;
    public RectTransform scrollerContentRect;
    public ScrollRect horizontalScroller;
    #endregion PUBLIC MEMBERS

    #region PRIVATE MEMBERES
    private GalleniaCache galleniaCache;

    /// <summary>
    /// Value.Key is the character name matched by FilterCharacter; Value.Value supplies the two
    /// strings passed to SoundItem.SetItem.
    /// </summary>
    private Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>> itemList;

    /// <summary>
    /// Holds the running load so the next SetCharacterSounds can stop it; two loads never run side
    /// by side.
    /// </summary>
    private IEnumerator currentRoutine;
    #endregion PRIVATE MEMBERS

    #region UNITY METHODS
    void Start()
    {
        // Get a list of items
        itemList = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>>();
        galleniaCache = GalleniaCache.Instance;

        // Subscribing before checking cacheIsDone covers both a cache that finishes later and one
        // that has already finished.
        GalleniaCache.CacheDoneInitializing += HandleCacheDoneInitializing;
        GalleniaCache.CharacterSoundsDoneDownloading += HandleCharacterDoneDownloading;

        if (GalleniaCache.cacheIsDone)
        {
            HandleCacheDoneInitializing();
        }
    }


    void OnDestroy()
    {
        GalleniaCache.CacheDoneInitializing -= HandleCacheDoneInitializing;
        GalleniaCache.CharacterSoundsDoneDownloading -= HandleCharacterDoneDownloading;
    }
    #endregion UNITY METHODS

    #region EVENT HANDLERS
    void HandleCharacterDoneDownloading(string characterName)
    {
        SetCharacterSounds(characterName);
    }

    void HandleCacheDoneInitializing()
    {
        Debug.Log("Cache is done");

        if (GalleniaCache.cacheStatus == GalleniaCache.STATUS.ONLINE)
        {
            string characterName = CharacterNavManager.GetSelectedCharacter().ToString();
            Debug.Log(characterName + "!!!!!");

            // A stored "UpdateSounds_" flag of 1 for the character routes to an update through the
            // cache instead of reading stored items.
            if (PlayerPrefs.GetInt("UpdateSounds_" + characterName, 0) == 1)
            {
                UpdateCharacterSounds(characterName);
            }
            else
            {
                SetCharacterSounds(characterName);
            }
        }
        else if (GalleniaCache.cacheStatus == GalleniaCache.STATUS.OFFLINE)
        {
            HandleCacheIsOffline();
        }
    }

    private void HandleCacheIsOffline()
    {
        SetCharacterSounds("HAWKEYE");
    }
    #endregion EVENT HANDLERS

    #region PUBLIC METHODS
    /// <summary>
    /// Online, a flag of 1 asks the cache to update and any other value loads stored items.
    /// Offline, items load only if a folder for the character exists under
    /// persistentDataPath/SoundClips; otherwise the list is left as it was.
    /// </summary>
    public void UpdateCharacterSounds(string characterName)
    {
        string directoryPath = Application.persistentDataPath + "/SoundClips/" + characterName;
        if (GalleniaCache.cacheStatus == GalleniaCache.STATUS.ONLINE)
        {
            Debug.LogWarning("UPDATE CHARACTER SOUNDS"); 
            // check if character needs to be updated
            if (PlayerPrefs.GetInt("UpdateSounds_" + characterName, 0) == 1)
            {
                Debug.Log("updating char " + characterName);
                galleniaCache.UpdateCharacterSounds(characterName);
            }
            else
            {
                Debug.LogWarning("CALLED SET INSTEAD for " + characterName);
                SetCharacterSounds(characterName);
            }
        }
        else if (GalleniaCache.cacheStatus == GalleniaCache.STATUS.OFFLINE)
        {
            if (System.IO.Directory.Exists(directoryPath))
            {
                SetCharacterSounds(characterName);
            }
        }
    }

    public void SetCharacterSounds(string characterName)
    {
        if (currentRoutine != null)
        {
            StopCoroutine(currentRoutine);
        }

        currentRoutine = GetDataFromStorage(characterName);
        StartCoroutine(currentRoutine);
    }


    // Load in data from storage by refilling the scriptPool with most up to date info
    IEnumerator GetDataFromStorage(string characterName = "")
    {
        // Waits frame by frame until Start has created itemList.
        while(itemList == null) {
            yield return null;
        }

        // Get a list of items
        itemList = galleniaCache.soundClipItems;

        // filter out character
        FilterCharacter(characterName);

        // The section is shown or hidden first; after one frame end the content height is copied
        // from vLayoutRect.
        if (itemList.Count == 0)
        {
            soundSection.SetActive(false);
            yield return new WaitForEndOfFrame();
			Vector2 sizeD = scrollerContentRect.sizeDelta;
			sizeD.y = vLayoutRect.sizeDelta.y;
			scrollerContentRect.sizeDelta = sizeD;
        }
        else
        {
            soundSection.SetActive(true);
            yield return new WaitForEndOfFrame();
			Vector2 sizeD = scrollerContentRect.sizeDelta;
			sizeD.y = vLayoutRect.sizeDelta.y;
			scrollerContentRect.sizeDelta = sizeD;
        }


        // fill the itempool additively when the count is too low!!
        if (itemList.Count > scriptPool.Count)
        {
            // With 5 items and 3 rows, 2 rows are created under itemParent with scale reset to 1.
            // With 2 items and 5 rows, rows 4, 3 and 2 (zero-based) are deactivated.
            int numberToAdd = itemList.Count - scriptPool.Count;
            for (int i = 0; i < numberToAdd; i++)
            {
                // Add to the pool!
                GameObject tempPrefab = Instantiate(itemPrefab, itemPrefab.transform.position, itemPrefab.transform.rotation) as GameObject;
                tempPrefab.transform.SetParent(itemParent);
                RectTransform prefabRect = tempPrefab.GetComponent<RectTransform>();
                prefabRect.localScale = new Vector3(1f, 1f, 1f);
                SoundItem prefabScript = tempPrefab.GetComponent<SoundItem>();
                scriptPool.Add(prefabScript);
            }
        }
        else if (itemList.Count < scriptPool.Count)
        {
            for (int i = scriptPool.Count - 1; i >= itemList.Count; i--)
            {
                scriptPool[i].gameObject.SetActive(false);
            }
        }

        // iterator for pool script
        int poolCount = 0;

        // Fill List Items
         //activates the next available item in our pool with the current iteration, then increments
        foreach (string key in itemList.Keys)
        {
            scriptPool[poolCount].gameObject.SetActive(true);


            // characterName must be a CHARACTER enum name, or Enum.Parse throws and the load
            // stops.
            CharacterNavManager.CHARACTER character = 
                (CharacterNavManager.CHARACTER) Enum.Parse(typeof(CharacterNavManager.CHARACTER), characterName);
            scriptPool[poolCount].SetItem(character, itemList[key].Value.Key, itemList[key].Value.Value, CharacterNavManager.GetCharacterColor(character));
            poolCount++;
        }

        // After one more frame the scroller is moved back to its left end.
        yield return null;
        horizontalScroller.horizontalNormalizedPosition = 0f;

    }
    #endregion PUBLIC METHODS

    #region PRIVATE METHODS
    /// <summary>
    /// Matching uses exact, case-sensitive string equality. Matches go into a new dictionary, so
    /// the cache's own dictionary is not altered.
    /// </summary>
    private void FilterCharacter(string characterName)
    {
        Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>> temp = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>>();

        foreach (KeyValuePair<string, KeyValuePair<string, KeyValuePair<string, string>>> pair in itemList)
        {
            if (pair.Value.Key == characterName)
            {
                temp.Add(pair.Key, pair.Value);
            }
        }

        itemList = temp;
    }
    #endregion PRIVATE METHODS
}
