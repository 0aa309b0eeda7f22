using UnityEngine;
using Parse;
using System.IO;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
// This script takes responsibility of downloading content at runtime to the device.
// It keeps track of versions so that the downloads only happen when needed.

public class GalleniaCache : MonoBehaviour
{
    public static bool SecretReleaseEnable;
    /// <summary>
    /// Reset to true by LoadAvengersPage and set false by the Avengers download coroutines when a
    /// query fails or a downloaded image fails the corruption test, so once the page has loaded it
    /// tells whether that visit's downloads all came through.
    /// </summary>
    public static bool corruptAvengersAllClear = true;

    // DOWNLOAD MANAGEMENT
    private Dictionary<string,int> globalVersions;

    /// <summary>
    /// Raised from Start just before the initialization coroutine is started.
    /// </summary>
    public static event System.Action CacheStartedInitializing;
    /// <summary>
    /// Raised by InitializeCacheFiles once the versions, character art and sound catalogs are
    /// ready; Start subscribes HandleCacheDoneInitializing to it.
    /// </summary>
    public static event System.Action CacheDoneInitializing;
    /// <summary>
    /// Raised with the character name after DownloadArtSubSection has written that character's
    /// files and the merged catalog.
    /// </summary>
    public static event System.Action<string> CharacterArtDoneDownloading;
    /// <summary>
    /// Raised with the character name after DownloadSoundSubSection has written that character's
    /// files and the merged catalog.
    /// </summary>
    public static event System.Action<string> CharacterSoundsDoneDownloading;

    // DATA CATALOG - info needed to display items
    public Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>> characterArtItems; // Contains the file ID as a key, value is dictionary containing a pair containing character name and a pair containing the file path
    /// <summary>
    /// Keyed by Parse ObjectId; the value pairs the character name ("AVENGERS" for entries written
    /// by DownloadGallerySection) with the thumbnail and full image paths, both relative to
    /// persistentDataPath.
    /// </summary>
    public Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>> galleryItems;
    /// <summary>
    /// Keyed by ObjectId; the value pairs the video URL with the thumbnail path and a version
    /// number, which DownloadVideoSection stores as 0.
    /// </summary>
    public Dictionary<string, KeyValuePair<string, KeyValuePair<string, int>>> interviewItems;
    /// <summary>
    /// Same layout as interviewItems, filled from the Trailers section.
    /// </summary>
    public Dictionary<string, KeyValuePair<string, KeyValuePair<string, int>>> trailerItems;
    /// <summary>
    /// Same layout as galleryItems, filled from the BehindScenes section.
    /// </summary>
    public Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>> behindItems;
    /// <summary>
    /// Keyed by ObjectId; the value pairs the character name with the mp3 path and the m4r ringtone
    /// path, both relative to persistentDataPath.
    /// </summary>
    public Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>> soundClipItems;
    /// <summary>
    /// Relative name; every use prefixes Application.persistentDataPath and a slash.
    /// </summary>
    string versionsFilePath = "globalVersion.dat";

    /// <summary>
    /// Builds the relative folder for one character's files, e.g. ("HAWKEYE", "CharacterArt") gives
    /// "CharacterArt/HAWKEYE/"; the trailing slash lets callers append a server file name directly.
    /// </summary>
    public string characterFilePath(string characterName,string section){
        return section + "/" + characterName + "/";
    }

    /// <summary>
    /// Set by HandleCacheDoneInitializing; no code in this class sets it back to false.
    /// </summary>
    public static bool cacheIsDone;
    
    // Booleans that store whether or not a particular section is done initializing
    bool doneVersions, doneCharacters, doneGallery, doneInterviews, doneTrailers, doneSoundClips, doneBTS;

    /// <summary>
    /// Backing field for Instance, assigned in Awake.
    /// </summary>
    private static GalleniaCache _instance;
    
    /// <summary>
    /// Static mirror of toggleEditorSimulateOffline, copied from the inspector toggle each frame by
    /// Update.
    /// </summary>
    public static bool editorSimulateOffline;
    public bool toggleEditorSimulateOffline;

    /// <summary>
    /// Result type of HasConnectivity and cacheStatus.
    /// </summary>
    public enum STATUS{
        ONLINE,
        OFFLINE
    }
    
    /// <summary>
    /// Returns the live instance, creating a GameObject with this component when none has woken
    /// yet.
    /// </summary>
    public static GalleniaCache Instance
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject("GalleniaCache");
                // AddComponent runs Awake right away, which already stores the new component in
                // _instance; the GetComponent below returns that same component.
                go.AddComponent<GalleniaCache>();
                
                _instance = go.GetComponent<GalleniaCache>();
            }

            return _instance;
        }
    }

    public static string lastLevel = "Initialization";
    
    /// <summary>
    /// Calls HasConnectivity on every read, so two reads in one method can disagree if the network
    /// changes between them, and each read writes a log line.
    /// </summary>
    public static STATUS cacheStatus{
        get{
            return HasConnectivity();
        }
    }

    void Update()
    {
        editorSimulateOffline = toggleEditorSimulateOffline;
    }
    
	void Awake()
    {        
        // The last GalleniaCache to wake becomes the instance. Start then keeps it across scene
        // loads.
        _instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // Keeps the cache object, and with it its running coroutines, alive across scene loads
        // while downloads span many frames.
        DontDestroyOnLoad(gameObject);

        // The catalogs are created here rather than in field initializers, so they are null until
        // Start runs; DownloadArtSubSection and DownloadSoundSubSection guard against that.
        globalVersions = new Dictionary<string,int>();
        characterArtItems = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>>();
        soundClipItems = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>>();
        trailerItems = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, int>>>();
        behindItems = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>>();
        interviewItems = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, int>>>();
        galleryItems = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>>();

        // All seven done flags start false; InitializeCacheFiles and LoadAvengersPage poll them.
        doneVersions = doneGallery = doneCharacters = doneInterviews = doneTrailers = doneSoundClips = doneBTS = false;

        // Subscribed before the initialization coroutine starts, so the done event raised at its
        // end reaches this handler.
        CacheDoneInitializing += HandleCacheDoneInitializing;

        // A static event with no subscribers is null, hence the check.
        if (CacheStartedInitializing != null)
            CacheStartedInitializing();

        // Not awaited: Start returns at the coroutine's first yield and the rest runs over later
        // frames.
        StartCoroutine(InitializeCacheFiles());
    }

    void HandleCacheDoneInitializing()
    {
        cacheIsDone = true;
    }

    /// <summary>
    /// Loads versions first and waits for it, because the art, sound and Avengers checks read
    /// globalVersions. The three later coroutines then run side by side; CheckAvengersUpdates is
    /// not awaited, so the done event can fire before it has set UpdateAvengers.
    /// </summary>
    public IEnumerator InitializeCacheFiles()
    {   
        yield return StartCoroutine(InitializeVersions());
        StartCoroutine(CheckAvengersUpdates());
        StartCoroutine(InitializeArtSection("characterData.dat","CharacterArt"));
        StartCoroutine(InitializeSoundClips("soundData.dat","SoundClips"));

        // Polls once per frame; doneVersions is already true here, so in practice this waits for
        // the character art and sound catalogs.
        while(!doneVersions || !doneCharacters || !doneSoundClips)
            yield return null;
        if (CacheDoneInitializing != null)
        {
            Debug.Log("Cache done initializing");
            CacheDoneInitializing();
        }
    }

    /// <summary>
    /// Loads the four Avengers sections at once and finishes only when all four done flags are set,
    /// so a caller that yields on it can read galleryItems, behindItems, trailerItems and
    /// interviewItems afterwards. Each section either reads its stored catalog or downloads again,
    /// as InitializeArtSection and InitializeVideoSection decide.
    /// </summary>
    public IEnumerator LoadAvengersPage()
    {
        corruptAvengersAllClear = true;
        // The flags are cleared so the wait below covers this visit, not an earlier one.
        doneInterviews = doneTrailers = doneBTS = doneGallery = false;
        StartCoroutine(InitializeVideoSection("trailerData.dat", "Trailers"));
        StartCoroutine(InitializeVideoSection("interviewData.dat", "Interviews"));
        StartCoroutine(InitializeArtSection("galleryData.dat", "Gallery"));
        StartCoroutine(InitializeArtSection("behindData.dat", "BehindScenes"));
        while(!doneTrailers || !doneInterviews || !doneBTS || !doneGallery)
           yield return null;
    }


    // This function checks for content updates, rather than downloading the data itself
    IEnumerator CheckAvengersUpdates()
    {
        // Offline, nothing is checked and UpdateAvengers keeps its stored value.
        if (cacheStatus == STATUS.ONLINE)
        {
            ParseQuery<ParseObject> query = ParseObject.GetQuery("Versions");
            Task<IEnumerable<ParseObject>> queryTask = query.FindAsync();
            
            // FindAsync runs on a task; the coroutine yields a frame at a time until it completes
            // instead of blocking the main thread.
            while (!queryTask.IsCompleted)
            {
                yield return null;
            }
            
            IEnumerable results = queryTask.Result;

            foreach (ParseObject po in results)
            {
                string section = po.Get<string>("section");

                // Only the four Avengers sections count here; character sections are checked by
                // InitializeArtSection and InitializeSoundClips.
                if (section == "Trailers" || section == "BehindScenes" || section == "Interviews" || section == "Gallery")
                {
                    int currentVersion = globalVersions[section];
                    int version = po.Get<int>("version");

                    // The first stale section is enough: e.g. local Gallery 3 against server 4
                    // sets UpdateAvengers to 1 and stops the loop. Nothing in this method sets it
                    // back to 0.
                    if (currentVersion < version)
                    {
                        // Avengers has new content!
                        Debug.Log("STAR AVENGERS PAGE");
                        PlayerPrefs.SetInt("UpdateAvengers",1);
                        PlayerPrefs.Save();
                        break;
                    }                    
                }                
            }
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Recomputes the Characters page flag from the per-character flags: it starts at 0 and becomes
    /// 1 if any character has UpdateArt_ or UpdateSounds_ set, e.g. only one character's
    /// UpdateSounds_ at 1 still gives 1.
    /// </summary>
    public void UpdateCharactersNewContent()
    {
        PlayerPrefs.SetInt("UpdateCharacters",0);
        // Indices 0 to 8 are cast to CharacterNavManager.CHARACTER and the ToString name forms the
        // PlayerPrefs keys; every per-character loop in this class uses the same bound.
        for (int i = 0; i < 9; i++)
        {
			string name = ((CharacterNavManager.CHARACTER)i).ToString();
			
            if (PlayerPrefs.GetInt("UpdateArt_" + name,0) == 1 || PlayerPrefs.GetInt("UpdateSounds_" + name,0) == 1)
            {
                // There is an update
                PlayerPrefs.SetInt("UpdateCharacters",1);
                PlayerPrefs.Save();
                Debug.Log("FOUND UPDATE " + name);
                // One flagged character is enough, so the loop stops.
                break;
            }
        }
        PlayerPrefs.Save();
    }

    /// RETRIEVING GLOBAL VERSION NUMBERS  =========================================================
    IEnumerator InitializeVersions()
    {        
        // With a stored file, versions are read from it and nothing is fetched. Without one, they
        // come from the server when online, and every cached asset and preference is reset as on a
        // first launch.
        string fileName = Application.persistentDataPath +
            "/" + versionsFilePath;
        
        Debug.Log("init versions " + fileName);
        if (File.Exists(fileName))
        {
            using (BinaryReader reader = new BinaryReader(File.Open(fileName, FileMode.Open))) {
                // The file is a plain run of (BinaryWriter string, Int32) pairs, read until the
                // stream ends; both writers in this class produce that layout.
                while (reader.BaseStream.Position != reader.BaseStream.Length) {
                    string section = reader.ReadString();
                    int version = reader.ReadInt32();
                    globalVersions.Add(section, version);
                }
            }
            // Refreshes UpdateCharacters from the per-character flags saved on earlier runs.
            UpdateCharactersNewContent();
        }
        else
        {
            // No versions file. Offline, globalVersions stays empty and no file is written, so the
            // next launch takes this branch again.
            if (cacheStatus == STATUS.ONLINE)
            {
                ParseQuery<ParseObject> query = ParseObject.GetQuery("Versions");
                Task<IEnumerable<ParseObject>> queryTask = query.FindAsync();

                while (!queryTask.IsCompleted)
                {
                    yield return null;
                }

                // A failed query is taken as offline: no versions file is written.
                IEnumerable results = queryTask.IsFaulted ? null : queryTask.Result;

                // Write catalog to file

                if (results != null)
                {
                    // Each pair is added to globalVersions and written in the same order, giving
                    // the layout read above.
                    using (BinaryWriter writer = new BinaryWriter(File.Open(fileName, FileMode.Create))) {
                        foreach (ParseObject po in results) {
                            string section = po.Get<string>("section");
                            int version = po.Get<int>("version");
                            globalVersions.Add(section, version);
                        
                            writer.Write(section);
                            writer.Write(version);
                        }
                    }
                }

            }
            
            // Runs whether or not the server answered: Unity's asset cache is emptied and every
            // PlayerPrefs key is deleted, including the CorruptDownload and DidFirstUpdate keys
            // used elsewhere in this class, before the defaults below are set.
            Caching.CleanCache();
            PlayerPrefs.DeleteAll();
            for (int i = 0; i < 9; i++)
            {
                string heroName = ((CharacterNavManager.CHARACTER)i).ToString();
                // Every character starts with both update flags on, which also makes
                // UpdateCharacters 1 below.
                PlayerPrefs.SetInt("UpdateArt_" + heroName, 1);
                PlayerPrefs.SetInt("UpdateSounds_" + heroName, 1);
                // Indices 1 and 5 start unlocked with their DidFirstUpdate_ key at 0; every other
                // index gets 0 under its own name key.
                if (i == 1 || i == 5)
                {
                    Debug.Log("UNLOCKING " + heroName);
                    PlayerPrefs.SetInt(heroName, 1);
                    PlayerPrefs.SetInt("DidFirstUpdate_" + heroName, 0);
                }
                else
                {
                    PlayerPrefs.SetInt(heroName, 0);
                }
                Debug.Log("TURN UPDATE FLAG ON FOR " + heroName);
            }
            
            // Both page-level update flags start on.
            PlayerPrefs.SetInt("UpdateAvengers", 1);
            PlayerPrefs.SetInt("UpdateCharacters", 1);
            PlayerPrefs.Save();
        }
        Debug.Log("Done Versions");
        // Set on every path, including offline with no versions, so InitializeCacheFiles can
        // continue.
        doneVersions = true;
    }
    
    // Update the version of just one character
    IEnumerator UpdateVersions(string characterName,string parseTableName)
    {        
        string fileName = Application.persistentDataPath +
            "/" + versionsFilePath;

        Dictionary<string, int> newVersions = new Dictionary<string, int>();

        ParseQuery<ParseObject> query = ParseObject.GetQuery("Versions");
        Task<IEnumerable<ParseObject>> queryTask = query.FindAsync();

        while (!queryTask.IsCompleted)
        {
            yield return null;
        }

        IEnumerable results = queryTask.Result;
        
        foreach (ParseObject po in results) {
            string section = po.Get<string>("section");
            int version = po.Get<int>("version");
            newVersions.Add(section, version);
        }
        
        // Keys whose new value is taken from the local map instead of the server.
        List<string> keys = new List<string>();

        // Updating art section. Character art table looks like this "CharacterArt_" + CHARACTER_NAME
        foreach (string key in newVersions.Keys)
        {
            // parseTableName is matched as a prefix, so "CharacterArt" selects every CharacterArt_
            // key.
            if (key.StartsWith(parseTableName))
            {
                // This takes the text after the first underscore, e.g. "CharacterArt_HAWKEYE"
                // gives "HAWKEYE". Other characters' keys in this table get their old local
                // version back, so only this character's version advances.
                string substr = key.Substring(key.IndexOf("_") + 1);
                if (substr != characterName)
                {
                    keys.Add(key);
                }
            }
            else if (PlayerPrefs.GetInt("UpdateAvengers", 0) == 1)
            {
                // While the Avengers page has an update it has not loaded, sections outside this
                // table keep their local version too, so the page still finds that update.
                // Otherwise they take the server value.
                keys.Add(key);
            }
        }
        foreach (string key in keys)
        {
            // A section never stored here (e.g. after a first launch offline) gets 0, so its
            // server version still counts as newer.
            newVersions[key] = globalVersions.ContainsKey(key) ? globalVersions[key] : 0;
        }
        // The whole map is replaced, so the file written below holds the server's set of sections,
        // with the restored values for the sections kept above.
        globalVersions = newVersions;

        // FileMode.Create truncates, so the file holds exactly the merged map.
        using (BinaryWriter writer = new BinaryWriter(File.Open(fileName, FileMode.Create))) {
            foreach (string s in globalVersions.Keys) {
                writer.Write(s);
                writer.Write(globalVersions[s]);
            }
        }

        // Both callers in this class have just cleared this character's UpdateArt_ or
        // UpdateSounds_ flag, so the page flag is recomputed.
        UpdateCharactersNewContent();

        Debug.Log("Done Versions Update");
    }
        
    /// INITIALIZE SOUNDS ------------------------------------------------------------------------------------------
    IEnumerator InitializeSoundClips(string cacheFileName, string parseTableName)
    {
        // Only checks sound versions and reads the stored catalog; no sound file is downloaded
        // here. Stale characters get UpdateSounds_ set, and the download happens later through
        // UpdateCharacterSounds.
        string dataFile = Application.persistentDataPath +
            "/" + cacheFileName;

        Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>> tempItemList
            = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>>();
                
        if (File.Exists(dataFile))
        {
            // Offline, the stored catalog is read without any version check.
            if (cacheStatus == STATUS.ONLINE)
            {
                int updateCount = 0;
                // One Versions query per character, run one after another, each waiting its own
                // frames; section names are "SoundClips_" plus the character name.
                for (int i = 0; i < 9; i++)
                {
                    string heroName = ((CharacterNavManager.CHARACTER)i).ToString();
                    string tableName = parseTableName + "_" + heroName;
                    
                    ParseQuery<ParseObject> query = ParseObject.GetQuery("Versions")
                        .WhereEqualTo("section",tableName);
                    
                    Task<IEnumerable<ParseObject>> queryTask = query.FindAsync();
                    
                    while( !queryTask.IsCompleted){
                        yield return null;
                    }
                    
                    IEnumerable results = queryTask.IsFaulted ? null : queryTask.Result;
                    
                    // Without an answer the check stops and the stored catalog is read below.
                    if (results == null) {
                        soundClipItems = tempItemList;
                        break;
                    }
                    
                    //// CHECK FOR UPDATES
                    foreach (ParseObject po in results) {
                        // Only the first matching row is compared, then the loop breaks.
                        int latestVersion = po.Get<int>("version");                       
					    int currentVersion = globalVersions[tableName];
                        if (currentVersion < latestVersion)
                        {
                            // updateCount only has to be non-zero; it decides the Characters flag
                            // below.
                            updateCount++;
                            PlayerPrefs.SetInt("UpdateSounds_" + heroName, 1);
                            PlayerPrefs.Save();
                        }
                        break;
                    }
                }
                
                //// IF SOUND UPDATE -> STAR
                if (updateCount > 0)
                {
                    Debug.Log("STAR CHARACTERS PAGE");
                    PlayerPrefs.SetInt("UpdateCharacters", 1);
                    PlayerPrefs.Save();
                }
            }
            
            //// CACHE
            using (BinaryReader reader = new BinaryReader(File.Open(dataFile, FileMode.Open))) {

                while (reader.BaseStream.Position != reader.BaseStream.Length) {               
                    
                    string fileID = reader.ReadString();
                    string character = reader.ReadString();
                    string filepath = reader.ReadString();
                    string ringtonePath = reader.ReadString();
                    
                    // Assigned by index, so a repeated id keeps its last entry.
                    tempItemList[fileID] = new KeyValuePair<string, KeyValuePair<string, string>>(character, new KeyValuePair<string,string>(filepath,ringtonePath));
                }
            }
            soundClipItems = tempItemList;
            doneSoundClips = true;
        }
        else
        {
            Debug.Log("NEED TO DL SOUNDS");
            // No catalog file: the section is empty and still marked done, so startup does not
            // wait on it.
            soundClipItems = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>>();
            doneSoundClips = true;
        }
    }
    
    /// INITIALIZE STORAGE CATALOG ------------------------------------------------------------------------------------------
    IEnumerator InitializeArtSection(string cacheFileName, string parseTableName)
    {
        // With a stored catalog, Gallery and BehindScenes are downloaded again when the server
        // version is newer or CorruptDownload_Avengers is set; otherwise, and in every case for
        // CharacterArt, the stored catalog is read. For CharacterArt the check only sets
        // UpdateArt_ flags, as InitializeSoundClips does for sounds.
        string dataFile = Application.persistentDataPath +
            "/" + cacheFileName;

        Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>> tempItemList
            = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>>();
                
        if (File.Exists(dataFile))
        {
            bool needsUpdate = false;
            // Offline, needsUpdate stays false and the stored catalog is read.
            if (cacheStatus == STATUS.ONLINE)
            {
                if (parseTableName == "Gallery" || parseTableName == "BehindScenes")
                {

                    ParseQuery<ParseObject> query = ParseObject.GetQuery("Versions")
                        .WhereEqualTo("section", parseTableName);

                    Task<IEnumerable<ParseObject>> queryTask = query.FindAsync();

                    while (!queryTask.IsCompleted)
                    {
                        yield return null;
                    }

                    // A failed query or a null result finds no newer version.
                    foreach (ParseObject po in queryTask.IsFaulted || queryTask.Result == null ? new ParseObject[0] : queryTask.Result)
                    {
                        // Only the first row is compared; e.g. local 2 against server 3 sets
                        // needsUpdate.
                        int latestVersion = po.Get<int>("version");
                        int currentVersion = globalVersions[parseTableName];
                        if (currentVersion < latestVersion)
                        {
                            needsUpdate = true;
                        }
                        break;
                    }
                    // A corrupt flag left by an earlier Avengers download forces a fresh download
                    // even when the version matches.
                    if (PlayerPrefs.GetInt("CorruptDownload_Avengers", 0) == 1)
                    {
                        Debug.LogWarning("CORRUPT DL AVENGERS NEED TO DL");

                        needsUpdate = true;
                    }
                }
                else if (parseTableName == "CharacterArt")
                {
                    int updateCount = 0;
                    // Same per-character check as for sounds, using "CharacterArt_" keys.
                    for (int i = 0; i < 9; i++)
                    {
                        string heroName = ((CharacterNavManager.CHARACTER)i).ToString();
                        string tableName = parseTableName + "_" + heroName;

                        ParseQuery<ParseObject> query = ParseObject.GetQuery("Versions")
                            .WhereEqualTo("section", tableName);

                        Task<IEnumerable<ParseObject>> queryTask = query.FindAsync();

                        while (!queryTask.IsCompleted)
                        {
                            yield return null;
                        }
                        // Without an answer the check stops and the stored catalog is read below.
                        if (queryTask.IsFaulted || queryTask.Result == null)
                            break;
                        foreach (ParseObject po in queryTask.Result)
                        {
                            int latestVersion = po.Get<int>("version");
                            int currentVersion = globalVersions[tableName];
                            if (currentVersion < latestVersion)
                            {
                                updateCount++;
                                PlayerPrefs.SetInt("UpdateArt_" + heroName, 1);
                                Debug.Log("TURN UPDATE FLAG ON FOR " + heroName);
                            }
                            break;
                        }
                    }
                    // Saved once after the loop, covering all flags set inside it.
                    PlayerPrefs.Save();

                    if (updateCount > 0)
                    {
                        Debug.Log("STAR CHARACTERS PAGE");
                        PlayerPrefs.SetInt("UpdateCharacters", 1);
                        PlayerPrefs.Save();
                    }
                }
            }

            // The download coroutine fills the dictionary and sets the done flag itself, so the
            // catalog file is not read in this branch.
            if (needsUpdate && (parseTableName == "Gallery" || parseTableName == "BehindScenes"))
            {
                Debug.Log("THERe'S AN UPDATE");
                StartCoroutine(DownloadGallerySection(cacheFileName, parseTableName));
            }
            else
            {
                using (BinaryReader reader = new BinaryReader(File.Open(dataFile, FileMode.Open)))
                {

                    while (reader.BaseStream.Position != reader.BaseStream.Length)
                    {

                        // Each entry is four strings: id, character, thumbnail path, full image
                        // path, the layout both art download coroutines write.
                        string fileID = reader.ReadString();
                        string character = reader.ReadString();
                        string thumbfilepath = reader.ReadString();
                        string fullfilepath = reader.ReadString();

                        tempItemList[fileID] = new KeyValuePair<string, KeyValuePair<string, string>>(character, new KeyValuePair<string, string>(thumbfilepath, fullfilepath));
                    }
                }
                // A table name other than these three reads the file but stores nothing and sets
                // no flag.
                if(parseTableName == "Gallery")
                {
                    galleryItems = tempItemList;
                    doneGallery = true;
                }else if(parseTableName == "BehindScenes")
                {
                    behindItems = tempItemList;
                    doneBTS = true;
                }else if(parseTableName == "CharacterArt")
                {
                    characterArtItems = tempItemList;
                    doneCharacters = true;
                }
            }
        }else if(parseTableName == "Gallery")
        {
            // No stored gallery: online it is downloaded; offline the section is marked done with
            // galleryItems unchanged.
            if (cacheStatus == STATUS.ONLINE)
            {
                StartCoroutine(DownloadGallerySection(cacheFileName, parseTableName));
            }else{
                doneGallery = true;
            }
        }else if(parseTableName == "BehindScenes")
        {
            if (cacheStatus == STATUS.ONLINE)
            {
                StartCoroutine(DownloadGallerySection(cacheFileName, parseTableName));
            }else{
                doneBTS = true;
            }
        }else if(parseTableName == "CharacterArt"){
            // No stored character art: marked done with characterArtItems as it was; art arrives
            // only through UpdateCharacterArt.
            doneCharacters = true;
		}
    }

    /// INITIALIZE VIDEOS -----------------------------------------------------------------------------------------------
    IEnumerator InitializeVideoSection(string cacheFileName, string parseTableName)
    {
        // Works like the Gallery branch of InitializeArtSection for the Trailers and Interviews
        // sections: a newer server version or the Avengers corrupt flag starts
        // DownloadVideoSection, otherwise the stored catalog is read.
        string dataFile = Application.persistentDataPath +
            "/" + cacheFileName;

        Dictionary<string, KeyValuePair<string, KeyValuePair<string, int>>> tempItemList
            = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, int>>>();

        if (File.Exists(dataFile))
        {
            bool needsUpdate = false;
            if (cacheStatus == STATUS.ONLINE)
            {
                ParseQuery<ParseObject> query = ParseObject.GetQuery("Versions")
                    .WhereEqualTo("section", parseTableName);

                Task<IEnumerable<ParseObject>> queryTask = query.FindAsync();

                while (!queryTask.IsCompleted)
                {
                    yield return null;
                }

                // A failed query or a null result finds no newer version.
                foreach (ParseObject po in queryTask.IsFaulted || queryTask.Result == null ? new ParseObject[0] : queryTask.Result)
                {
                    // Only the first row is compared; e.g. server 5 against local 4 sets
                    // needsUpdate.
                    int latestVersion = po.Get<int>("version");
                    int currentVersion = globalVersions[parseTableName];
                    if (latestVersion > currentVersion)
                    {
                        needsUpdate = true;
                    }
                    break;
                }

                if (PlayerPrefs.GetInt("CorruptDownload_Avengers", 0) == 1)
                {
                   Debug.LogWarning("CORRUPT DL AVENGERS NEED TO DL");

                    needsUpdate = true;
                }
            }
            if (needsUpdate)
            {
                StartCoroutine(DownloadVideoSection(cacheFileName, parseTableName));
            }
            else
            {
                using (BinaryReader reader = new BinaryReader(File.Open(dataFile, FileMode.Open)))
                {

                    while (reader.BaseStream.Position != reader.BaseStream.Length)
                    {

                        string fileID = reader.ReadString();
                        // Each entry is id, url and thumbnail path strings followed by an Int32
                        // version, the layout DownloadVideoSection writes.
                        string url = reader.ReadString();
                        string filename = reader.ReadString();
                        int versionNumber = reader.ReadInt32();

                        tempItemList[fileID] = new KeyValuePair<string, KeyValuePair<string, int>>(url, new KeyValuePair<string, int>(filename, versionNumber));
                    }
                }
                
                // Other table names set no catalog and no flag.
                switch (parseTableName)
                {
                case "Trailers":
                    trailerItems = tempItemList;
                    doneTrailers = true;
                        break;
                case "Interviews":
                    interviewItems = tempItemList;
                    doneInterviews = true;
                    break;
                }
            }
        }
        else
        {
            // cacheStatus is read again in the else-if below. Offline, both video flags are set
            // together, whichever section this call is for.
            if (cacheStatus == STATUS.ONLINE)
            {
                StartCoroutine(DownloadVideoSection(cacheFileName, parseTableName));
            }else if(cacheStatus == STATUS.OFFLINE){
                doneTrailers = doneInterviews = true;
            }
        }
    }

    /// DOWNLOAD GALLERY -----------------------------------------------------------------------------------------------
    IEnumerator DownloadGallerySection(string cacheFileName, string parseTableName)
    {
        // Downloads a whole Avengers image section from the locale-specific table, the section
        // name followed by "_" and LocalizationManager.Instance.appLocale, then rebuilds the
        // catalog file and the folder from scratch.
        string localTable = parseTableName + "_" + LocalizationManager.Instance.appLocale;

        string dataFile = Application.persistentDataPath +
            "/" + cacheFileName;

        Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>> tempItemList
            = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>>();

        // Ordered by the server's order field; entries go to the catalog file in that order.
        ParseQuery<ParseObject> query = ParseObject.GetQuery(localTable).OrderBy("order");
        Task<IEnumerable<ParseObject>> queryTask = query.FindAsync();

        while (!queryTask.IsCompleted)
        {
            yield return null;
        }

        // A failed query keeps the stored files and ends the section, so the page does not wait
        // forever; not all clear keeps a corrupt flag for the next visit.
        if (queryTask.IsFaulted)
        {
            corruptAvengersAllClear = false;
            if (parseTableName == "Gallery") doneGallery = true;
            else if (parseTableName == "BehindScenes") doneBTS = true;
            yield break;
        }

        IEnumerable results = queryTask.Result;

        // FileMode.Create empties the catalog before any download and the folder is deleted next,
        // so a download that stops partway leaves only the entries written so far.
        using (BinaryWriter writer = new BinaryWriter(File.Open(dataFile, FileMode.Create)))
        {
            // Every entry is filed under this fixed name, so its files sit in e.g.
            // "Gallery/AVENGERS/".
            string characterName = "AVENGERS";
            string filepath = characterFilePath(characterName, parseTableName);

            // If the directory for the character exists, clear the contents
            if (Directory.Exists(Path.Combine(Application.persistentDataPath, filepath)))
            {
                Directory.Delete(Path.Combine(Application.persistentDataPath, filepath), true);
            }
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, filepath));

            foreach (ParseObject po in results)
            {
                string fileID = po.ObjectId;
                
                ParseFile imageFile = po.Get<ParseFile>("thumbnail");
                ParseFile fullImageFile = po.Get<ParseFile>("image");
                // Paths are stored relative to persistentDataPath and joined with it only when
                // writing.
                string filename = filepath + imageFile.Name;
                string fullfilename = filepath + fullImageFile.Name;

                tempItemList[fileID] = new KeyValuePair<string, KeyValuePair<string, string>>(characterName, new KeyValuePair<string, string>(filename, fullfilename));

                // The thumbnail and the full image are fetched one after the other, each awaited
                // before the next starts.
                WWW imageRequest = new WWW(imageFile.Url.AbsoluteUri);
                yield return imageRequest;

                WWW fullImageRequest = new WWW(fullImageFile.Url.AbsoluteUri);
                yield return fullImageRequest;
                
                // Gallery images are decoded and re-encoded as PNG before saving. Character art
                // below writes the raw downloaded bytes instead. Each texture read makes a new
                // texture, so each is read once and destroyed after the test below.
                Texture2D texture = imageRequest.texture;
                Texture2D fullTexture = fullImageRequest.texture;
                var bytes = texture.EncodeToPNG();
                var fullbytes = fullTexture.EncodeToPNG();

                // && binds tighter than ||, so an item counts as corrupt when either image encodes
                // to a 122-byte PNG whose texture has 64 pixels. The flag is set, but the files
                // are still written below.
                if (bytes.Length == 122 && texture.GetPixels().Length == 64 || fullbytes.Length == 122 && fullTexture.GetPixels().Length == 64)
                {
                    corruptAvengersAllClear = false;
                    Debug.LogWarning("CORRUPT DL ON AVENGERS");
                    PlayerPrefs.SetInt("CorruptDownload_Avengers", 1);
                    PlayerPrefs.Save();
                }
                Destroy(texture);
                Destroy(fullTexture);
                imageRequest.Dispose();
                fullImageRequest.Dispose();
                
                // The re-encoded PNG bytes are written, not the bytes as served.
                File.WriteAllBytes(Path.Combine(Application.persistentDataPath, filename),bytes);
                File.WriteAllBytes(Path.Combine(Application.persistentDataPath, fullfilename),fullbytes);                
                // Yielding a frame per item spreads the work of a long section across frames.
                yield return null;
                
                // The catalog entry is written after both files, so each entry in the file has its
                // images on disk.
                writer.Write(fileID);
                writer.Write(characterName);
                writer.Write(filename);
                writer.Write(fullfilename);
            }
        }
        
        // Done check
        if (parseTableName == "Gallery")
        {
            galleryItems = tempItemList;
            doneGallery = true;
        }else if (parseTableName == "BehindScenes")
        {
            behindItems = tempItemList;
            doneBTS = true;
        }

        Debug.Log("Finished Writing Gallery Section " + parseTableName);
    }  


    // UPDATE CHARACTER ART -----------------------------------------------------------------------------------------------

    public void UpdateCharacterArtVersion(string characterName){
        // Advances this character's art version only when the last DownloadArtSubSection for it
        // left CorruptDownloadArt_ at 0; otherwise UpdateArt_ stays on and the art can be
        // downloaded again.
        if (PlayerPrefs.GetInt("CorruptDownloadArt_" + characterName,0) == 0)
        {
            Debug.Log("TURN UPDATE FLAG OFF FOR " + characterName);
            // These two names also record that their first update is done.
            if(characterName == "HAWKEYE" || characterName == "VISION")
                PlayerPrefs.SetInt("DidFirstUpdate_" + characterName, 1);
            PlayerPrefs.SetInt("UpdateArt_" + characterName, 0);
            PlayerPrefs.Save();
            // UpdateArt_ is cleared before UpdateVersions runs, so the page flag it recomputes at
            // the end sees this character as up to date.
            StartCoroutine(UpdateVersions(characterName,"CharacterArt"));
        }
    }

    /// <summary>
    /// Starts the download only; completion is signalled by CharacterArtDoneDownloading, and the
    /// version is advanced separately by UpdateCharacterArtVersion.
    /// </summary>
    public void UpdateCharacterArt(string characterName)
    {
        StartCoroutine(DownloadArtSubSection("characterData.dat","CharacterArt",characterName));
    }

    /// <summary>
    /// Replaces one character's art: queries the CharacterArt table for that character, wipes its
    /// folder, downloads both images per row, merges the rows into characterArtItems in place of
    /// the character's old entries, rewrites characterData.dat and raises
    /// CharacterArtDoneDownloading.
    /// </summary>
    IEnumerator DownloadArtSubSection(string cacheFileName,string parseTableName, string characterName)
    {
        Debug.Log("Updating art subsection "+ characterName);

        Debug.LogWarning("CORRUPT DL OFF " + characterName);
        // Cleared first, so only a failure in this run leaves it set for
        // UpdateCharacterArtVersion.
        PlayerPrefs.SetInt("CorruptDownloadArt_" + characterName, 0);
        PlayerPrefs.Save();

         string dataFile = Application.persistentDataPath +
            "/" + cacheFileName;
      
        // Guards a call made before Start has created the catalogs.
        if (characterArtItems == null) {
            characterArtItems = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>>();
        }
        
        Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>> tempItemList
            = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>>();
        
        ParseQuery<ParseObject> query = ParseObject.GetQuery(parseTableName).WhereEqualTo("character",characterName).OrderBy("order");
        Task<IEnumerable<ParseObject>> queryTask = query.FindAsync();
        
        while( !queryTask.IsCompleted){
            yield return null;
        }
        
        IEnumerable results = queryTask.Result;
              
        string filepath = characterFilePath(characterName, parseTableName);
            
        
        // If the directory for the character exists, clear it, then create it
        if (Directory.Exists(Path.Combine(Application.persistentDataPath, filepath)))
        {
            Directory.Delete(Path.Combine(Application.persistentDataPath, filepath), true);
        }
        // Old files are removed before any new one arrives; the catalog file is rewritten only at
        // the end, after all downloads.
        Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, filepath));
        

        // Proceed with downloading
        foreach (ParseObject po in results) {
            string fileID = po.ObjectId;
            
            ParseFile imageFile = po.Get<ParseFile>("thumbnail");
            ParseFile fullImageFile = po.Get<ParseFile>("image");
            string filename =  filepath + imageFile.Name;
            string fullfilename = filepath + fullImageFile.Name;

            tempItemList[fileID] = new KeyValuePair<string, KeyValuePair<string, string>>(characterName, new KeyValuePair<string, string>(filename, fullfilename));

            WWW imageRequest = new WWW(imageFile.Url.AbsoluteUri);
            // Both requests are created before the first yield, so the two images download at the
            // same time.
            WWW fullImageRequest = new WWW(fullImageFile.Url.AbsoluteUri);
            yield return imageRequest;
            yield return fullImageRequest;

            // Raw bytes are saved as served, unlike the gallery, which re-encodes to PNG.
            var bytes = imageRequest.bytes;
            var fullbytes = fullImageRequest.bytes;

            // A failed request, or the same size and pixel test as the gallery, but the result goes
            // into a per-character key. UpdateCharacterArtVersion reads that key to decide whether
            // the stored version may move forward.
            if (imageRequest.error != null || fullImageRequest.error != null || bytes.Length == 122 && imageRequest.texture.GetPixels().Length == 64 || fullbytes.Length == 122 && fullImageRequest.texture.GetPixels().Length == 64)
            {
                Debug.LogWarning("CORRUPT DL ON " + characterName);
                PlayerPrefs.SetInt("CorruptDownloadArt_" + characterName, 1);
                PlayerPrefs.Save();
            }
            
            // Files are written even when flagged corrupt.
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, filename),bytes);
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, fullfilename),fullbytes);
            
            yield return null;
            // Drops references to the finished requests before the next item.
            bytes = null;
            fullbytes = null;
            imageRequest = null;
            fullImageRequest = null;
        }

        // Write catalog to file
        Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>> newItemList
            = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>>();

        // Keeps every entry belonging to another character; this character's old entries are
        // dropped even if the server no longer lists them. E.g. 3 HAWKEYE and 4 VISION entries
        // plus 5 new HAWKEYE rows give 9 entries.
        foreach (KeyValuePair<string, KeyValuePair<string, KeyValuePair<string, string>>> kv in characterArtItems)
        {
            if (kv.Value.Key != characterName)
            {
                newItemList.Add(kv.Key, kv.Value);
            }
        }

        // ADD NEW VALUES
        foreach (KeyValuePair<string, KeyValuePair<string, KeyValuePair<string, string>>> kv in tempItemList)
        {
            newItemList.Add(kv.Key, kv.Value);
        }


        // Create the new file cache
        characterArtItems = newItemList;
        // The whole catalog, all characters, is rewritten in dictionary order.
        using (BinaryWriter writer = new BinaryWriter(File.Open(dataFile, FileMode.Create)))
        {
            foreach (KeyValuePair<string, KeyValuePair<string, KeyValuePair<string, string>>> kv in characterArtItems)
            {
                writer.Write(kv.Key);
                writer.Write(kv.Value.Key);
                writer.Write(kv.Value.Value.Key);
                writer.Write(kv.Value.Value.Value);
            }
        }

        if (CharacterArtDoneDownloading != null)
        {
            CharacterArtDoneDownloading(characterName);
        }


        Debug.Log("Finished Writing Art Subsection " + characterName);
    }

    // UPDATE CHARACTER SOUNDS -----------------------------------------------------------------------------------------------
    public void UpdateCharacterSoundsVersion(string characterName){
        // As for art, the version only advances when the last sound download had no failed
        // request; otherwise UpdateSounds_ stays at 1 and the sounds download again.
        if (PlayerPrefs.GetInt("CorruptDownloadSounds_" + characterName,0) == 0)
        {
            Debug.Log("TURN UPDATE FLAG OFF FOR " + characterName);
            if(characterName == "HAWKEYE" || characterName == "VISION")
                PlayerPrefs.SetInt("DidFirstUpdate_" + characterName, 1);        
            PlayerPrefs.SetInt("UpdateSounds_" + characterName, 0);
            PlayerPrefs.Save();
            StartCoroutine(UpdateVersions(characterName,"SoundClips"));
        }
    }
    
    /// <summary>
    /// Starts the download only; UpdateCharacterSoundsVersion advances the version afterwards.
    /// </summary>
    public void UpdateCharacterSounds(string characterName)
    {
        StartCoroutine(DownloadSoundSubSection("soundData.dat","SoundClips",characterName));
    }

    /// <summary>
    /// Same shape as DownloadArtSubSection for the SoundClips table: each row yields an mp3 and an
    /// m4r ringtone file, saved as raw bytes under "SoundClips/" plus the character name, and the
    /// merged catalog goes to soundData.dat before CharacterSoundsDoneDownloading is raised.
    /// </summary>
    IEnumerator DownloadSoundSubSection(string cacheFileName,string parseTableName, string characterName)
    {
        Debug.Log("Updating sound subsection "+ characterName);
        // Cleared before downloading, so only a failure during this run leaves it set.
        PlayerPrefs.SetInt("CorruptDownloadSounds_" + characterName, 0);
        PlayerPrefs.Save();
        string dataFile = Application.persistentDataPath +
            "/" + cacheFileName;
      
        if (soundClipItems == null) {
            soundClipItems = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>>();
        }
        
        Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>> tempItemList
        = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>>();
        
        ParseQuery<ParseObject> query = ParseObject.GetQuery(parseTableName).WhereEqualTo("character",characterName).OrderBy("order");
        Task<IEnumerable<ParseObject>> queryTask = query.FindAsync();
        
        while( !queryTask.IsCompleted){
            yield return null;
        }
        
        IEnumerable results = queryTask.Result;
        
        if (results == null) {
            soundClipItems = tempItemList;
            yield break;
        }
        
        string filepath = characterFilePath(characterName, parseTableName);

        
        // If the directory for the character exists, clear it, then create it
        if (Directory.Exists(Path.Combine(Application.persistentDataPath, filepath)))
        {
            Directory.Delete(Path.Combine(Application.persistentDataPath, filepath), true);
        }
        Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, filepath));

        // Proceed with downloading
        foreach (ParseObject po in results) {
            // The character name comes from the row; with the query filtered on characterName it
            // matches the parameter, and it drives the merge below.
            string character = po.Get<string>("character");
            
            string fileID = po.ObjectId;
            ParseFile soundFile = po.Get<ParseFile>("mp3");
            ParseFile ringtoneFile = po.Get<ParseFile>("m4r");
            string filename = filepath + soundFile.Name;
            string ringtoneFileName = filepath + ringtoneFile.Name;
            tempItemList[fileID] = new KeyValuePair<string, KeyValuePair<string, string>>(character, new KeyValuePair<string, string>(filename,ringtoneFileName));
            WWW soundRequest = new WWW(soundFile.Url.AbsoluteUri);
            // Both requests start before the first yield, so they download together.
            WWW ringtoneRequest = new WWW(ringtoneFile.Url.AbsoluteUri);
            yield return soundRequest;
            yield return ringtoneRequest;
            var bytes = soundRequest.bytes;
            var ringtonebytes = ringtoneRequest.bytes;
            // Only request errors count here; there is no size or pixel test for audio.
            if (soundRequest.error != null || ringtoneRequest.error != null)
            {
                Debug.LogWarning("CORRUPT DL ON " + characterName);
                PlayerPrefs.SetInt("CorruptDownloadSounds_" + characterName, 1);
                PlayerPrefs.Save();
            }
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, filename),bytes);
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, ringtoneFileName),ringtonebytes);
            
            yield return null;
        }

        // Write catalog to file
        Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>> newItemList
            = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, string>>>();

        // Same merge as for art: other characters' entries are kept, and this character's are
        // replaced by the new rows.
        foreach (KeyValuePair<string, KeyValuePair<string, KeyValuePair<string, string>>> kv in soundClipItems)
        {
            if (kv.Value.Key != characterName)
            {
                newItemList.Add(kv.Key,kv.Value);
            }
        }

        // ADD NEW VALUES
        foreach (KeyValuePair<string, KeyValuePair<string, KeyValuePair<string, string>>> kv in tempItemList)
        {
            newItemList.Add(kv.Key, kv.Value);
        }
        
        // The merged map replaces soundClipItems before the file write, so listeners to the event
        // see the new entries.
        soundClipItems = newItemList;
        using (BinaryWriter writer = new BinaryWriter(File.Open(dataFile, FileMode.Create)))
        {
            foreach (KeyValuePair<string, KeyValuePair<string, KeyValuePair<string, string>>> kv in soundClipItems)
            {
                writer.Write(kv.Key);
                writer.Write(kv.Value.Key);
                writer.Write(kv.Value.Value.Key);
                writer.Write(kv.Value.Value.Value);
            }
        }
        
        if (CharacterSoundsDoneDownloading != null)
        {
            CharacterSoundsDoneDownloading(characterName);
        }

        Debug.Log("Finished Writing Sound Subsection " + characterName);
    }  

    /// DOWNLOAD VIDEO -----------------------------------------------------------------------------------------------
    IEnumerator DownloadVideoSection(string cacheFileName, string parseTableName)
    {
        // Downloads a video section's catalog from the locale-specific table. Only thumbnails are
        // stored on the device; each video is kept as its URL.
        string localTable = parseTableName + "_" + LocalizationManager.Instance.appLocale;
        string dataFile = Application.persistentDataPath +
            "/" + cacheFileName;

        Dictionary<string, KeyValuePair<string, KeyValuePair<string, int>>> tempItemList
            = new Dictionary<string, KeyValuePair<string, KeyValuePair<string, int>>>();

        // Ordered by the order field, which is also the order of entries in the catalog file.
        ParseQuery<ParseObject> query = ParseObject.GetQuery(localTable).OrderBy("order");
        Task<IEnumerable<ParseObject>> queryTask = query.FindAsync();
        
        while (!queryTask.IsCompleted)
        {
            yield return null;
        }

        // A failed query keeps the stored files and ends the section, so the page does not wait
        // forever; not all clear keeps a corrupt flag for the next visit.
        if (queryTask.IsFaulted)
        {
            corruptAvengersAllClear = false;
            if (parseTableName == "Trailers") doneTrailers = true;
            else if (parseTableName == "Interviews") doneInterviews = true;
            yield break;
        }

        IEnumerable results = queryTask.Result;

        // As for the gallery, the catalog is emptied and the folder deleted before any download;
        // this section's folder has no character level, e.g. "Trailers/".
        using (BinaryWriter writer = new BinaryWriter(File.Open(dataFile, FileMode.Create)))
        {
            string filepath = parseTableName + "/";
            if (Directory.Exists(Path.Combine(Application.persistentDataPath, filepath)))
            {
                Directory.Delete(Path.Combine(Application.persistentDataPath, filepath), true);
            }
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, filepath));

            foreach (ParseObject po in results)
            {
                string url = po.Get<string>("url");
                Debug.Log("URL " + url);

                string fileID = po.ObjectId;
                // Every downloaded entry gets version 0.
                int versionNumber = 0;

                ParseFile imageFile = po.Get<ParseFile>("thumbnail");
                string filename = filepath + imageFile.Name;
                
                tempItemList[fileID] = new KeyValuePair<string, KeyValuePair<string, int>>(url, new KeyValuePair<string, int>(filename, versionNumber));

                WWW imageRequest = new WWW(imageFile.Url.AbsoluteUri);
                
                yield return imageRequest;

                var bytes = imageRequest.bytes;
                // A failed request, or the same size and pixel test as the gallery, applied to the
                // thumbnail only. It sets the shared Avengers corrupt flag.
                if (imageRequest.error != null || bytes.Length == 122 && imageRequest.texture.GetPixels().Length == 64)
                {
                    corruptAvengersAllClear = false;
                    Debug.Log("Download was interrupted");

                    PlayerPrefs.SetInt("CorruptDownload_Avengers", 1);
                    PlayerPrefs.Save();
                }
                // Written even when flagged.
                File.WriteAllBytes(Path.Combine(Application.persistentDataPath, filename),bytes);
                
                // Each entry is written after its thumbnail file, in the layout
                // InitializeVideoSection reads.
                writer.Write(fileID);
                writer.Write(url);
                writer.Write(filename);
                writer.Write(versionNumber);
                yield return null;
            }
            switch (parseTableName)
            {
                case "Trailers":
                    trailerItems = tempItemList;
                    Debug.LogWarning("HERE");
                    doneTrailers = true;
                    break;
                case "Interviews":
                    interviewItems = tempItemList;
                    doneInterviews = true;
                    break;
            }
        }
        Debug.Log("Finished Writing Video Section " + parseTableName);
    }

    /// <summary>
    /// Maps Application.internetReachability to a status: a local area network or carrier data
    /// route counts as ONLINE, anything else as OFFLINE. It reports an available route, not that
    /// the Parse server answers.
    /// </summary>
    public static STATUS HasConnectivity()
    {
        editorSimulateOffline = false;
        if (editorSimulateOffline)
        {
            return STATUS.OFFLINE;
        }
        else{
            if(Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork){
                Debug.Log("HAS WIFI");
                return STATUS.ONLINE;
            }else
            if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                Debug.Log("HAS DATA");
                return STATUS.ONLINE;
            }else{
                Debug.Log("DOES NOT HAVE CONNECTIVITY");
                return STATUS.OFFLINE;
            }
        }
    }
}
