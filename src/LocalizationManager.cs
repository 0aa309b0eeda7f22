using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;

/*
 * Loads in a mapping of keys to app strings for translation.
 * Persists for the whole app session.
 */
public class LocalizationManager : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake rather than Start, so other scripts can reach Instance from their own Start; if
	/// none is present at launch, Instance logs an error and returns null.
	/// </summary>
	private static LocalizationManager _instance;
	
	/* Locales list to be added to progressively, once a market is ready to go*/
	public enum LOCALE
	{
		NONE,
		US,
		CAN_EN,
		CAN_FR,
		MEX,
		AUS
	}
	
	/* Types of data to be retrieved for dictionaries */
	public enum KEY_TYPE
	{
		CHARACTER_TEXT,
		MAIN_MENU,
		CHARACTERS,
		MEDIA,
		POPUP,
		BUTTONS,
		SHARE,
		VR,
		POPUP_SPECIAL
	}
	
	private LOCALE _appLocale;
	public LOCALE appLocale 
	{
		get 
		{
			return _appLocale;
		}
	}
	
	//character specific lore/bio text on Discover screens
	private Dictionary<CharacterNavManager.CHARACTER, Dictionary<string, string>> characterText;
	//artwork bundle versions and names
	private Dictionary<string, Dictionary<int, string>> bundles;
	private Dictionary<string, string> mainMenu, characters, media, vr, popups, buttons, share;
	
	public static LocalizationManager Instance 
	{
		get
		{
			if (_instance == null) 
			{
				Debug.LogError("A LocalizationManager must be present in the scene at launch.");
			}
			return _instance;
		}
	}

	/* Will be called once the translation services are done loading. */
	public static event Action LocalizationDidFinish;

	void Awake() 
	{
		_instance = this;
	}
	
	// Use this for initialization
	void Start () 
	{
		//persist through scenes
		DontDestroyOnLoad(gameObject);
		
		//load txt files and set up dictionaries
		InitLocale();
		// Each of these files is read with File.OpenRead, so a missing file throws here and
		// LocalizationDidFinish is never raised.
		InitCharacterStringDictionary();
		InitBundlesDictionary();
		// The string files hold alternating key and value lines; a repeated key makes
		// Dictionary.Add throw and stops the load.
		InitStringDictionary("MainMenu", out mainMenu);
		InitStringDictionary("Characters", out characters);
		InitStringDictionary("Media", out media);
		InitStringDictionary("VR", out vr);
		InitStringDictionary("Popups", out popups);
		InitStringDictionary("Buttons", out buttons);
		InitStringDictionary("ShareText", out share);

		// Listeners that subscribe after Start has run never get this event, because it is raised
		// only once.
		if (LocalizationDidFinish != null)
		{
			LocalizationDidFinish();
		}
	}

	private void InitLocale()
	{
		Debug.Log ("attempting to InitLocale()");
		/* Example txt file:
		US
		*/
		string filePath = SAVirtualizer.vStreamingAssetsPath + "/AppLocale.txt";
		// Only the first line is read, and it must match a LOCALE name exactly, for example "US";
		// Enum.Parse throws on anything else.
		using (StreamReader sr = new StreamReader(File.OpenRead(filePath)))
		{
			string locale = sr.ReadLine();
			_appLocale = (LOCALE)(Enum.Parse(typeof(LOCALE), locale));
		}
		Debug.Log ("set locale to " + appLocale);
	}

	private void InitCharacterStringDictionary()
	{
		// The locale name picks the file, so US loads CharacterText_US.txt.
		string filePath = SAVirtualizer.vStreamingAssetsPath + "/Localization/CharacterText_" + appLocale.ToString() + ".txt";
		characterText = new Dictionary<CharacterNavManager.CHARACTER, Dictionary<string, string>>();
		using (StreamReader sr = new StreamReader(File.OpenRead(filePath)))
		{	
			// Each record is five lines: the character name, then two key/value pairs. A record
			// cut short gives null keys, and Add throws on them.
			while (!sr.EndOfStream)
			{
				//dump whole character's mapping in one pass
				CharacterNavManager.CHARACTER thisCharacter = (CharacterNavManager.CHARACTER)(Enum.Parse(typeof(CharacterNavManager.CHARACTER), sr.ReadLine ()));
				Dictionary<string, string> thisCharacterDict = new Dictionary<string, string>();
				thisCharacterDict.Add(sr.ReadLine(), sr.ReadLine());
				thisCharacterDict.Add(sr.ReadLine(), sr.ReadLine());
				characterText.Add(thisCharacter, thisCharacterDict);
			}
		}
	}

	//being deprecated as we move to a more agnostic system, for now stays intact for lore
	private void InitBundlesDictionary()
	{
		// Each record is three lines: the bundle name, a version number, then a display name.
		string filePath = SAVirtualizer.vStreamingAssetsPath + "/Localization/BundleVersions_" + appLocale.ToString() + ".txt";
		bundles = new Dictionary<string, Dictionary<int, string>>();
		using (StreamReader sr = new StreamReader(File.OpenRead(filePath)))
		{	
			while (!sr.EndOfStream)
			{
				//dump whole bundle's mapping in one pass
				string bundleName = sr.ReadLine ();
				Dictionary<int, string> bundleDict = new Dictionary<int, string>();
				int version;
				// If the version line does not parse, TryParse leaves version at 0 instead of
				// throwing.
				int.TryParse(sr.ReadLine(), out version);
				bundleDict.Add(version, sr.ReadLine());
				bundles.Add(bundleName, bundleDict);
			}
		}
	}
	
	/* Generic parsing of a string-string dictionary */
	private void InitStringDictionary(string fileName, out Dictionary<string, string> dict)
	{
		string filePath = SAVirtualizer.vStreamingAssetsPath + "/Localization/" + fileName + ".txt";
		dict = new Dictionary<string, string>();
		using (StreamReader sr = new StreamReader(File.OpenRead(filePath)))
		{	
			// An odd line count leaves the last key paired with a null value, which still gets
			// added.
			while (!sr.EndOfStream)
			{
				string key = sr.ReadLine();
				string value = sr.ReadLine();
				dict.Add(key, value);
			}
		}
	}
	
	/* 
	 * Retrieve lore strings for a character.
	 * Must provide the key for string and the character we want */
	public string GetStringForCharacterText(string key, CharacterNavManager.CHARACTER character)
	{
		Dictionary<string, string> characterText;
		// If the character has no entry, characterText is null and the next lookup throws.
		this.characterText.TryGetValue(character, out characterText);
		
		string applicationString;
		characterText.TryGetValue(key, out applicationString);

		return FormatString (applicationString);
	}
	
	/* 
	 * Retrieve version and name for a bundle.
	 * Only deals with a single version key/value pair */
	public KeyValuePair<int, string> GetInfoForBundle(string key)
	{
		Dictionary<int, string> versionString;
		bundles.TryGetValue(key, out versionString);
		
		var result = new KeyValuePair<int, string>();
		
		// Every record builds exactly one entry, so this loop returns that one pair; an unknown
		// key leaves versionString null and the loop throws.
		foreach (KeyValuePair<int, string> entry in versionString)
		{
			result = entry;
		}

		return result;
	}
	
	public string GetStringForMainMenu(string key)
	{
		// A missing key gives null, and FormatString passes null straight through, so callers must
		// handle null text.
		string applicationString;
		mainMenu.TryGetValue(key, out applicationString);

		return FormatString(applicationString);
	}
	
	public string GetStringForCharacters(string key)
	{
		string applicationString;
		characters.TryGetValue(key, out applicationString);

		return FormatString(applicationString);
	}
	
	public string GetStringForMedia(string key)
	{
		string applicationString;
		media.TryGetValue(key, out applicationString);

		return FormatString(applicationString);
	}

	public string GetStringForVR(string key)
	{
		string applicationString;
		vr.TryGetValue(key, out applicationString);

		return FormatString(applicationString);
	}

	public string GetStringForPopup(string key)
	{
		string applicationString;
		popups.TryGetValue(key, out applicationString);

		return FormatString(applicationString);
	}
	
	public string GetStringForButton(string key)
	{
		string applicationString;
		buttons.TryGetValue(key, out applicationString);

		return FormatString(applicationString);
	}

	public string GetStringForShare(string key)
	{
		string applicationString;
		share.TryGetValue(key, out applicationString);

		return FormatString(applicationString);
	}
	
	private string FormatString(string text)
	{
		// The text files hold a literal backslash followed by n; it is swapped for a real line
		// break, so "A\nB" comes out as two lines.
		return text != null && text.Contains(@"\n") ? text.Replace(@"\n", Environment.NewLine) : text;
	}
}
