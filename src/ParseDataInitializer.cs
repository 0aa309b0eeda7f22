/*
 * Writes the chosen locale to AppLocale.txt in streaming assets and, if asked, rebuilds the
 * Localization folder from Parse tables. Start writes the locale first, then optionally runs
 * InitLanguageFiles, which fetches the tables one at a time. Each fetch polls a FindAsync task
 * once per frame, then writes the rows as plain lines. Readers must know each table's layout: the
 * bundle versions use name, version, url triples, the character text uses fixed five-line records,
 * and the region-filtered tables use key and value line pairs.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using Parse;
using System.Collections.Generic;

public class ParseDataInitializer : MonoBehaviour {

  /// <summary>
  /// The locale's name selects the per-locale tables, fills the region filter, and is the text
  /// written to AppLocale.txt.
  /// </summary>
  public LocalizationManager.LOCALE locale;

  public bool updateLanguageFiles;

  IEnumerator Start()
  {
    Debug.Log("INITIALIZING.. PLEASE WAIT..");
    InitLocale();
    // When this is off, only the locale file is written and the existing localization files stay
    // as they are.
    if(updateLanguageFiles) {
      yield return StartCoroutine(InitLanguageFiles());
    }
    Debug.Log("DONE INITIALIZATION");
  }

  void InitLocale()
  {
    // File.Create truncates, so a shorter locale name leaves no old trailing bytes in the file.
    using (StreamWriter writer = new StreamWriter(File.Create(Application.streamingAssetsPath + "/AppLocale.txt")))
    {
      writer.WriteLine(locale.ToString());
    }
  }

  IEnumerator InitLanguageFiles()
  {
    // Deleting recursively and recreating the folder clears earlier output, which matters because
    // the writers below use OpenWrite, and that does not truncate existing files.
    if(Directory.Exists(Application.streamingAssetsPath + "/Localization")) {
      Directory.Delete(Application.streamingAssetsPath + "/Localization", true);
    }

    Directory.CreateDirectory(Application.streamingAssetsPath + "/Localization");

    // Each step yields on the one before it, so queries run in sequence. The first two tables are
    // named with a locale suffix; the rest are filtered on their region column instead.
    yield return StartCoroutine(InitBundleVersions("BundleVersions_" + locale));
    yield return StartCoroutine(InitCharacterText("CharacterText_" + locale));
    yield return StartCoroutine(InitMainMenu("MainMenu"));
    yield return StartCoroutine(InitCharacters("Characters"));
    yield return StartCoroutine(InitMedia("Media"));
    yield return StartCoroutine(InitVR("VR"));
    yield return StartCoroutine(InitPopups("Popups"));
    yield return StartCoroutine(InitButtons("Buttons"));
    yield return StartCoroutine(InitShare("ShareText"));
  }

  IEnumerator InitBundleVersions(string tableName) {
    var query = ParseObject.GetQuery(tableName);
    var queryTask = query.FindAsync();
    // Polling once per frame keeps the main thread running; Result is read only after the task has
    // completed.
    while(!queryTask.IsCompleted) {
      yield return null;
    }
    var results = queryTask.Result;

    // Maps each bundle name to a one-entry dictionary of version to Android url.
    Dictionary<string, Dictionary<int,string>> entries = new Dictionary<string, Dictionary<int,string>>();
    foreach (var po in results) {         
      string name = po.Get<string>("name");
      string url = po.Get<string>("url_android");
      int version = po.Get<int>("version");

      Dictionary<int,string> dict = new Dictionary<int, string>();
      dict.Add(version, url);

      // Debug builds keep only rows whose version is 2, with the last such row winning. Release
      // builds keep the highest version: for rows with versions 1, 3 and 2, the 1 is stored, 3
      // replaces it, and 2 does not.
      if (Debug.isDebugBuild) { 
        if(version == 2){
          entries[name] = dict;
        }

      } else {

      Debug.Log ("Get the highest version bundle");
      if(entries.ContainsKey(name)) {
        foreach (KeyValuePair<int,string> kv in entries[name]) {
          if(kv.Key < version) {
            entries[name] = dict;
          }
        }
      } else {
        entries[name] = dict;
      }
    }

    }  
    // Each bundle becomes three lines: name, version, url.
    using (StreamWriter serializer = new StreamWriter(System.IO.File.OpenWrite(Application.streamingAssetsPath + "/Localization/" + tableName +".txt"))) {
      Debug.Log("Write localization data");
      foreach (KeyValuePair<string, Dictionary<int,string>> kv in entries) {
        serializer.WriteLine (kv.Key);
        foreach ( KeyValuePair<int,string> inner_kv in kv.Value) {
          serializer.WriteLine (inner_kv.Key);
          serializer.WriteLine(inner_kv.Value);
        }
      }
    }
  }

  IEnumerator InitCharacterText(string tableName)
  {
    var query = ParseObject.GetQuery(tableName);
    var queryTask = query.FindAsync();
    while(!queryTask.IsCompleted) {
      yield return null;
    }
    var results = queryTask.Result;
    using (StreamWriter serializer = new StreamWriter(File.OpenWrite(Application.streamingAssetsPath + "/Localization/" + tableName +".txt"))) {     

      foreach (var po in results) {         
        // Each row becomes five lines: the character, the literal "name", the name, the literal
        // "bio", and the bio.
        serializer.WriteLine(po.Get<string>("character"));
        serializer.WriteLine("name");
        serializer.WriteLine(po.Get<string>("name"));

        serializer.WriteLine("bio");
        serializer.WriteLine(po.Get<string>("bio"));
      }



    }

  }

  IEnumerator InitMainMenu(string tableName)
  {
    // Only rows whose region equals the locale name are fetched. Every key of each row, region
    // included, is written as a key line followed by its value line.
    var query = ParseObject.GetQuery(tableName).WhereEqualTo("region",locale.ToString());
    var queryTask = query.FindAsync();

    while(!queryTask.IsCompleted) {
      yield return null;
    }
    var results = queryTask.Result;

    using (StreamWriter serializer = new StreamWriter(File.OpenWrite(Application.streamingAssetsPath + "/Localization/" + tableName +".txt"))) 
    {     

      foreach (var po in results) 
      {  
        foreach (string key in po.Keys)
        {
          serializer.WriteLine(key);
          serializer.WriteLine(po.Get<string>(key));
        }
      }
    }
  }

  IEnumerator InitCharacters(string tableName)
  {
    // Uses the same region filter and key and value line layout as InitMainMenu.
    var query = ParseObject.GetQuery(tableName).WhereEqualTo("region",locale.ToString());
    var queryTask = query.FindAsync();

    while(!queryTask.IsCompleted) {
      yield return null;
    }
    var results = queryTask.Result;

    using   (StreamWriter serializer = new StreamWriter(File.OpenWrite(Application.streamingAssetsPath + "/Localization/" + tableName +".txt"))) 
    {     

      foreach (var po in results) 
      {  
        foreach (string key in po.Keys)
        {
          serializer.WriteLine(key);
          serializer.WriteLine(po.Get<string>(key));
        }
      }
    }
  }

  IEnumerator InitMedia(string tableName)
  {
    // Uses the same region filter and key and value line layout as InitMainMenu.
    var query = ParseObject.GetQuery(tableName).WhereEqualTo("region",locale.ToString());
    var queryTask = query.FindAsync();
    while(!queryTask.IsCompleted) {
      yield return null;
    }
    var results = queryTask.Result;

    using (StreamWriter serializer = new StreamWriter(File.OpenWrite(Application.streamingAssetsPath + "/Localization/" + tableName +".txt"))) 
    {     

      foreach (var po in results) 
      {  
        foreach (string key in po.Keys)
        {
          serializer.WriteLine(key);
          serializer.WriteLine(po.Get<string>(key));
        }
      }
    }
  }

  IEnumerator InitVR(string tableName)
  {
    var query = ParseObject.GetQuery(tableName).WhereEqualTo("region",locale.ToString());
    var queryTask = query.FindAsync();

    while(!queryTask.IsCompleted) {
      yield return null;
    }
    var results = queryTask.Result;

    using (StreamWriter serializer = new StreamWriter(File.OpenWrite(Application.streamingAssetsPath + "/Localization/" + tableName +".txt"))) 
    {     

      foreach (var po in results) 
      {  
        foreach (string key in po.Keys)
        {
          serializer.WriteLine(key);
          serializer.WriteLine(po.Get<string>(key));
        }
      }
    }
  }

  IEnumerator InitPopups(string tableName)
  {
    // Uses the same region filter and key and value line layout as InitMainMenu.
    var query = ParseObject.GetQuery(tableName).WhereEqualTo("region",locale.ToString());
    var queryTask = query.FindAsync();

    while(!queryTask.IsCompleted) {
      yield return null;
    }
    var results = queryTask.Result;

    using (StreamWriter serializer = new StreamWriter(File.OpenWrite(Application.streamingAssetsPath + "/Localization/" + tableName +".txt"))) 
    {     

      foreach (var po in results) 
      {  
        foreach (string key in po.Keys)
        {
          serializer.WriteLine(key);
          serializer.WriteLine(po.Get<string>(key));
        }
      }
    }
  }

  IEnumerator InitButtons(string tableName)
  {
    var query = ParseObject.GetQuery(tableName).WhereEqualTo("region",locale.ToString());
    var queryTask = query.FindAsync();

    while(!queryTask.IsCompleted) {
      yield return null;
    }
    var results = queryTask.Result;

    using (StreamWriter serializer = new StreamWriter(File.OpenWrite(Application.streamingAssetsPath + "/Localization/" + tableName +".txt"))) 
    {     

      foreach (var po in results) 
      {  
        foreach (string key in po.Keys)
        {
          serializer.WriteLine(key);
          serializer.WriteLine(po.Get<string>(key));
        }
      }
    }
  }

  IEnumerator InitShare(string tableName)
  {
    // The last table in the sequence uses the same region filter and line-pair layout, written to
    // ShareText.txt.
    var query = ParseObject.GetQuery(tableName).WhereEqualTo("region",locale.ToString());
    var queryTask = query.FindAsync();

    while(!queryTask.IsCompleted) {
      yield return null;
    }
    var results = queryTask.Result;

    using (StreamWriter serializer = new StreamWriter(File.OpenWrite(Application.streamingAssetsPath + "/Localization/" + tableName +".txt"))) 
    {     

      foreach (var po in results) 
      {  
        foreach (string key in po.Keys)
        {
          serializer.WriteLine(key);
          serializer.WriteLine(po.Get<string>(key));
        }
      }
    }
  }
}
