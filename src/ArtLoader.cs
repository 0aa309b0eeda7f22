using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;

/* Slide art is populated in the Scrollersa inside the main experience scene controlled by this class. 
 * It also coordinates all the downloads that are then displayed, 
 * see the GalleniaCache singleton class for further analysis. */
public class ArtLoader : MonoBehaviour 
{
	/* Our enum that determines whether we look through the character art library, 
	 * or the gallery / behind the scenes collections */
	public enum GALLERY_TYPE
	{
		CHARACTER,
		GALLERY,
		BTS
	}

	public GALLERY_TYPE galleryType;

	/* Item we Instantiate into, holds the ArtItem script that populates the item with data */
	public GameObject itemPrefab;
	
	/* Used function as a Transform parent to itemPrefabs - done primarily to keep
	 * things organized in the inspector */
	public Transform itemParent;
	
	/* Section of the page we set active or not */
	public GameObject artSection;

	/* Handles to the UI layout rects (used in Avengers.unity) */
	public RectTransform vLayoutRect, scrollerContentRect;

	/* Horizontal scroller, reset after each population */
	public UnityEngine.UI.ScrollRect horizontalScroller;
	
	/* Pool of art item scripts, grown as needed */
	public List<ArtItem> scriptPool;
	
	/* Constant holds for when we have nothing but the app's internal Resource 
	 * files to populate (new users) - THESE MUST BE IN SEQUENTIAL ORDER */
	public List<Sprite> hawkeyeSprites, visionSprites;
	
	#region local storage
	/* Where we store and pass back and forth data about sprites
	 * being displayed on screen */
	private GalleniaCache galleniaCache;
	private Dictionary<string,KeyValuePair<string, KeyValuePair<string, string>>> itemList;
	#endregion
	
	/* Keeps track of a current Coroutine (important for processes that
	 * can execute multiple times from UI sources) so that we stop and start
	 * them */
	private IEnumerator currentRoutine;
	
	// Use this for initialization
	void Awake ()
	{
		// Mono reads this variable to choose its reflection-based serializer; it is set in Awake
		// so it is in place before any serialization in Start.
		Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");	
	}

	void Start ()
	{
		itemList = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>> ();
		galleniaCache = GalleniaCache.Instance;

		if (galleryType == GALLERY_TYPE.CHARACTER)
		{
			GalleniaCache.CharacterArtDoneDownloading += HandleCharacterDoneDownloading;
			GalleniaCache.CacheDoneInitializing += HandleCacheDoneInitializing;
			// The cache may have finished before this view subscribed, so the view populates
			// straight away instead of waiting for an event that has already fired.
			if (GalleniaCache.cacheIsDone)
			{
				HandleCacheDoneInitializing ();
			}
		} else {
			MovieContentManager.MovieContentReady += HandleCacheDoneInitializing;		
		}
	}
	
	void OnDestroy()
	{
		if (galleryType == GALLERY_TYPE.CHARACTER)
		{
			GalleniaCache.CacheDoneInitializing -= HandleCacheDoneInitializing;
			GalleniaCache.CharacterArtDoneDownloading -= HandleCharacterDoneDownloading;
		} else {
			MovieContentManager.MovieContentReady -= HandleCacheDoneInitializing;		
		}
	}
	
	void HandleCharacterDoneDownloading (string characterName)
	{
		//download OR update has finished, so refresh art with new paths/content
		Debug.Log("Update is done");
		SetCharacterArt (characterName);
	}
	
	void HandleCacheDoneInitializing ()
	{
		//cache is done one-time initialization or update process if it has occurred, time to populate view
		//based on where we need it feteching from
		Debug.Log ("Cache is done");
		if (GalleniaCache.cacheStatus == GalleniaCache.STATUS.ONLINE) 
		{
			if (galleryType == GALLERY_TYPE.CHARACTER)
			{
				string characterName = CharacterNavManager.GetSelectedCharacter ().ToString();
				Debug.Log(characterName + "!!!!!");
				// A flag for an update or for a corrupt download makes the art download again
				// instead of coming from storage.
				if (PlayerPrefs.GetInt("UpdateArt_" + characterName, 0) == 1 || PlayerPrefs.GetInt("CorruptDownloadArt_" + characterName, 0) == 1)	
				{
					UpdateCharacterArt(characterName);
				} else {
					SetCharacterArt (characterName);
				}		
			} else if (galleryType == GALLERY_TYPE.GALLERY || galleryType == GALLERY_TYPE.BTS){
				SetCharacterArt ("AVENGERS");
			}
		} else if (GalleniaCache.cacheStatus == GalleniaCache.STATUS.OFFLINE)
		{
			HandleCacheIsOffline ();
		}
	}
	
	#region Alternate loading systems 
	/* 
	 * Used when the cache reports being offline */
	void HandleCacheIsOffline()
	{
		if (galleryType == GALLERY_TYPE.CHARACTER)
		{
			//first need to check if we have images of our own
			string imagePath = Application.persistentDataPath + "/CharacterArt/HAWKEYE";
			// When offline, the view falls back to HAWKEYE, using stored downloads first and
			// built-in sprites second.
			if (Directory.Exists(imagePath))
			{
				SetCharacterArt ("HAWKEYE");
			} else {
				SetCharacterNoArt ("HAWKEYE");
			}
		} else if (galleryType == GALLERY_TYPE.GALLERY || galleryType == GALLERY_TYPE.BTS) {
			string imagePath = Application.persistentDataPath + (galleryType == GALLERY_TYPE.GALLERY ? "/Gallery" : "/BehindScenes") + "/AVENGERS";
			if (Directory.Exists(imagePath))
			{
				SetCharacterArt ("AVENGERS");
			}
		}
	}
	
	public void UpdateCharacterArt (string characterName)
	{
		//this process downloads the character art again if it is flagged for update, otherwise uses the
		//stored images, then the app's internal images, and finally it will show NOTHING in the scene
		string imagePath = Application.persistentDataPath + "/CharacterArt/" + characterName;

		if (GalleniaCache.cacheStatus == GalleniaCache.STATUS.ONLINE)
		{
			
			if (PlayerPrefs.GetInt("UpdateArt_" + characterName, 0) == 1 || PlayerPrefs.GetInt("CorruptDownloadArt_" + characterName, 0) == 1)	
			{
				CharacterNavManager.TurnOnLoadingScreen ();
				Debug.Log ("updating char " + characterName);
				galleniaCache.UpdateCharacterArt (characterName);
			} else {
				//nothing to update
				SetCharacterArt (characterName);
			}	
		} else if (GalleniaCache.cacheStatus == GalleniaCache.STATUS.OFFLINE)
		{
			//total lack of connection, but need to stay in scene with some imagery
			if (Directory.Exists(imagePath))
			{
				SetCharacterArt (characterName);
			} else {
				Debug.Log("NO ART");
				SetCharacterNoArt (characterName);
			}
		}
	}
	
	public void SetCharacterArt (string characterName)
	{
		//now the main process that runs in the context of Avengers.unity, and depends on the others to 
		//get content. This simply determines what content paths we will use, and then grabs base malleable content 
		//keys to get individual images
		
		Debug.Log ("setting char art " + characterName);
		
		if (currentRoutine != null)
		{
			// Stopping the previous run keeps two populations from writing into the same pool at
			// once.
			StopCoroutine (currentRoutine);	
		}
		
		currentRoutine = GetDataFromStorage(characterName);
		
		StartCoroutine(currentRoutine);
	}
	
	//populates the scroller with the app's internal sprites when no downloaded art is available
	public void SetCharacterNoArt(string characterName)
	{
		//in the case where we have no internet/docs at all, we have to assume the unaltered
		//Resources will be put into the view at certain points, to see anything
		CharacterNavManager.CHARACTER selectedCharacter = (CharacterNavManager.CHARACTER)Enum.Parse(typeof(CharacterNavManager.CHARACTER), characterName);
		// Only HAWKEYE and VISION have built-in sprites; any other character gets an empty list,
		// so every item is hidden.
		List<Sprite> spritesToUse = new List<Sprite>();
		if (selectedCharacter == CharacterNavManager.CHARACTER.HAWKEYE)
		{
			spritesToUse = hawkeyeSprites;
		} else if (selectedCharacter == CharacterNavManager.CHARACTER.VISION)
		{
			spritesToUse = visionSprites;
		}
		
		//match the pool to the amount of sprites, adding items or hiding the extras
		if (spritesToUse.Count > scriptPool.Count)
		{
			int numberToAdd = spritesToUse.Count - scriptPool.Count;
			for (int i = 0; i < numberToAdd; i++)
			{
				GameObject _newItem = Instantiate(itemPrefab, itemPrefab.transform.position, itemPrefab.transform.rotation) as GameObject;
				//make sure the prefab instance is in the right spot
				_newItem.transform.parent = itemParent;
				RectTransform _newItemRect = _newItem.GetComponent<RectTransform>();
				//Unity was not scaling it correctly on awake or start()
				_newItemRect.localScale = new Vector3(1f, 1f, 1f);
				ArtItem _newArtScript = _newItem.GetComponent<ArtItem>();
				scriptPool.Add(_newArtScript);	
			}
		} else if (spritesToUse.Count < scriptPool.Count)
		{
			// Extra items are hidden rather than destroyed, so the pool can be used again later.
			for (int i = scriptPool.Count - 1; i >= spritesToUse.Count; i--)
			{
				scriptPool[i].gameObject.SetActive(false);
			}
		}
		
		if (spritesToUse.Count > 0)
		{
			artSection.SetActive(true);
		}
		
		//display items
		for (int i = 0; i < spritesToUse.Count; i++)
		{
			scriptPool[i].gameObject.SetActive(true);
			
			CharacterNavManager.CHARACTER _charName = (CharacterNavManager.CHARACTER)Enum.Parse(typeof(CharacterNavManager.CHARACTER), characterName);
			scriptPool[i].SetItemCharacter(_charName,
											 spritesToUse[i], 
											 CharacterNavManager.GetCharacterColor (_charName));
		}
	}
	
	IEnumerator GetDataFromStorage(string characterName = "AVENGERS")
	{
		//we have to dump some things in the scripts, but in general we pull imagery out, and the json data used to populate
		//most scenes like captions, etc.
		switch (galleryType)
		{
			case GALLERY_TYPE.CHARACTER:
				itemList = galleniaCache.characterArtItems;
				// The filter needs the full collection, so it runs after itemList is assigned.
				FilterCharacter (characterName);
				break;
			case GALLERY_TYPE.GALLERY:
				itemList = galleniaCache.galleryItems;
				break;
			case GALLERY_TYPE.BTS:
				itemList = galleniaCache.behindItems;
				break;
		}

		//get rid of old sprites - needed because we reuse the view
		for (int i = 0; i < scriptPool.Count; i++)
		{
			scriptPool[i].ClearItem ();
		}
		
		if (itemList.Count == 0)
		{
			artSection.SetActive (false);
			// Waiting one frame lets the layout rebuild with the section hidden before the content
			// height is copied.
			yield return new WaitForEndOfFrame ();
			//this has to be done so other UI elements can bounce properly, it is the only way to get it
			//done gracefullly
			Vector2 UIContainerSize = scrollerContentRect.sizeDelta;
			UIContainerSize.y = vLayoutRect.sizeDelta.y;
			scrollerContentRect.sizeDelta = UIContainerSize;
		}
		else
		{
			artSection.SetActive (true);
		}
		
		// New items go onto the end of the pool, so index i always lines up with the i-th key
		// below.
		if (itemList.Count > scriptPool.Count) {	
			int numberToAdd = itemList.Count - scriptPool.Count;
			//ORDER IS IMPORTANT FOR DEPTH PURPOSES - SEE EDITOR WORLD POSITION OF DUPLICATED ITEM
			for (int i = 0; i < numberToAdd; i++)
			{
				GameObject _tempPrefab = Instantiate(itemPrefab, itemPrefab.transform.position, itemPrefab.transform.rotation) as GameObject;
				_tempPrefab.transform.SetParent (itemParent);
				RectTransform _prefabRect = _tempPrefab.GetComponent<RectTransform>();
				_prefabRect.localScale = new Vector3(1f, 1f, 1f);
				ArtItem _newArtScript = _tempPrefab.GetComponent<ArtItem>();
				scriptPool.Add(_newArtScript);
			}
		} else if (itemList.Count < scriptPool.Count) {
			//hide unused items
			for (int i = scriptPool.Count - 1; i >= itemList.Count; i--)
			{
				scriptPool[i].gameObject.SetActive (false);
			}
		}
		
		int poolCount = 0;
		// Items follow the dictionary's key order, which Dictionary does not promise matches the
		// order they were added.
		foreach (string key in itemList.Keys)
		{
			scriptPool[poolCount].gameObject.SetActive (true);
			CharacterNavManager.CHARACTER _charName = (CharacterNavManager.CHARACTER)Enum.Parse(typeof(CharacterNavManager.CHARACTER), characterName);
			scriptPool[poolCount].SetItem(_charName,
										 itemList[key].Value.Key, 
										 itemList[key].Value.Value, 
										 CharacterNavManager.GetCharacterColor (_charName));
			
			poolCount++;
		}
		
		yield return null;
		
		//unused asset dump
		Debug.LogWarning (GC.GetTotalMemory(true));
		// The previous population's textures are dropped once the new items are assigned; the
		// memory logs before and after show how much this frees.
		yield return Resources.UnloadUnusedAssets();
		Debug.LogWarning(GC.GetTotalMemory(true));	
		//reset scroll view for each population
		horizontalScroller.horizontalNormalizedPosition = 0;
	}
	
	private void FilterCharacter(string characterName)
	{
		//slim down the data set to just the selected character's items
		Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>> filteredCollection =
			new Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>> ();
		foreach (var entry in itemList)
		{
			// Keeps only the entries whose outer value Key equals the character name.
			if (entry.Value.Key == characterName)
			{
				filteredCollection.Add(entry.Key, entry.Value);
			}
		}
		itemList = filteredCollection;
	}
	#endregion
}
