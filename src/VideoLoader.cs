/*
 * Fills a pooled list of video items for one gallery type from GalleniaCache when
 * MovieContentManager signals that content is ready. The coroutine picks the trailer or interview
 * dictionary, hides the section if it is empty, grows or deactivates pooled VideoItem rows to
 * match the count, and fills one row per frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class VideoLoader : MonoBehaviour
{
    public enum GALLERY_TYPE { TRAILER, BTS, INTERVIEW}
    public GALLERY_TYPE galleryType;
    public GameObject itemPrefab;
    public Transform itemParent;
    public GameObject videoSection;
    public RectTransform vLayoutRect;
    public RectTransform scrollerContentRect;
    /// <summary>
    /// Pooled rows reused across loads; the pool only grows, and rows past the current count are
    /// deactivated.
    /// </summary>
    public List<VideoItem> scriptPool;

    GalleniaCache galleniaCache;

    // Use this for initialization
    void Start()
    {
        galleniaCache = GalleniaCache.Instance;

        MovieContentManager.MovieContentReady += HandleMovieContentReady;
    }

    void OnDestroy() {
        MovieContentManager.MovieContentReady -= HandleMovieContentReady;
    }

    void HandleMovieContentReady() {
        Debug.Log("Cache is done");

        StartCoroutine(GetDataFromStorage());
    }

    // Load in data from storage by refilling the scriptPool with most up to date info
    public IEnumerator GetDataFromStorage()
    {

        // Get a list of items
        Dictionary<string, KeyValuePair<string, KeyValuePair<string, int>>> itemList = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, int>>>();
        // Any type other than TRAILER or INTERVIEW logs an error and keeps the new empty
        // dictionary, so the section is hidden.
        switch (galleryType) {
            case GALLERY_TYPE.TRAILER:
                itemList = galleniaCache.trailerItems;
                break;
            case GALLERY_TYPE.INTERVIEW:
                itemList = galleniaCache.interviewItems;
                break;
            default:
			Debug.LogError ("Invalid Gallery Type");
			break;
        }

        // The section is hidden for an empty list and never set active here, and the content
        // height is updated only in that case.
        if (itemList.Count == 0)
        {
            videoSection.SetActive(false);
            yield return new WaitForEndOfFrame();
            Vector2 sizeD = scrollerContentRect.sizeDelta;
            sizeD.y = vLayoutRect.sizeDelta.y;
            scrollerContentRect.sizeDelta = sizeD;
        }

        // fill the itempool additively when the count is too low!!
        if (itemList.Count > scriptPool.Count)
        {
            int numberToAdd = itemList.Count - scriptPool.Count;
            for(int i = 0; i < numberToAdd; i++)
            {
                // Add to the pool!
                GameObject tempPrefab = Instantiate(itemPrefab, itemPrefab.transform.position, itemPrefab.transform.rotation) as GameObject;
                tempPrefab.transform.SetParent(itemParent);
                RectTransform prefabRect = tempPrefab.GetComponent<RectTransform>();
                prefabRect.localScale = new Vector3(1f, 1f, 1f);
                VideoItem prefabScript = tempPrefab.GetComponent<VideoItem>();
                scriptPool.Add(prefabScript);
            }
        }
        else if(itemList.Count < scriptPool.Count)
        {
            // With 1 item and 3 rows, rows 2 and 1 are deactivated and row 0 is reused.
            for(int i = scriptPool.Count - 1; i >= itemList.Count; i--)
            {
                scriptPool[i].gameObject.SetActive(false);
            }
        }

        // iterator for pool script
        int poolCount = 0;
        // Fill List Items
        // activates the next available item in our pool with the current iteration, then increments
        foreach (string key in itemList.Keys)
        {
            // SetItem gets the inner pair's key, then the outer pair's key; the inner pair's int
            // is not passed.
            scriptPool[poolCount].gameObject.SetActive(true);
			// default character to ultron
            scriptPool[poolCount].SetItem(itemList[key].Value.Key, itemList[key].Key, CharacterNavManager.GetCharacterColor(CharacterNavManager.CHARACTER.ULTRON));
            poolCount++;
            // Yielding after each row fills the list one row per frame.
            yield return null;
        }

    }
}
