/*
 * Fetches a character's product list over HTTP and turns the JSON reply into a static list of
 * string dictionaries with the keys name, url, image and price. The static entry points clear
 * itemList and then run the fetch as a coroutine on the single instance stored in Awake, so an
 * instance must have woken first. Callers yield on the returned enumerator and read itemList
 * afterwards; it stays null until the parse finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;


internal enum GalleniaCharacters
{
    None,
    Ironman, 
    HulkBuster,
    Hulk,
    Ultron,
    Hawkeye,
    Thor,
    CaptainAmerica,
    Vision,
    BlackWidow,
}

public class JalvaviaBridge : MonoBehaviour 
{
    string baseUrl = "http://mobile.retailer.example/api/topic/";
    /// <summary>
    /// Indexed by the character number passed in. Index 9 is the combined list that
    /// FetchAvengersProductList asks for, and an index outside 0 to 9 throws inside the coroutine.
    /// </summary>
    string[] characterUrl = { "black-widow", "avengers-hawkeye", "avengers-thor", "avengers-captain-america", "iron-man", "avengers-vision", "hulk", "hulkbuster", "ultron", "avengers" };
    string baseProdUrl = "http://www.retailer.example";
    
    
    public static List<Dictionary<string, string>> itemList = null;

    static JalvaviaBridge _instance = null;

    void Awake()
    {
        _instance = this;
    }

    public static IEnumerator FetchAvengersProductList()
    {
        // Cleared first so that a caller never reads a previous fetch's result as this one's.
        itemList = null;
        yield return _instance.StartCoroutine(_instance._FetchProductList(9));
    }

    public static IEnumerator FetchProductList(int character)
    {
        itemList = null;
        yield return _instance.StartCoroutine(_instance._FetchProductList(character));
    }

    IEnumerator _FetchProductList(int character)
    {
        WWW www = new WWW(baseUrl + characterUrl[character]);
        yield return www;

        string json = www.text;
        // The text is read before Dispose because the body is still needed after the request is
        // released.
        www.Dispose();
        
        JSONNode dataObj = JSONNode.Parse(json);
        // A failed request or a body that is not JSON parses to null: the list is then empty.
        if (dataObj == null)
        {
            itemList = new List<Dictionary<string, string>>();
            yield break;
        }
        JSONArray items = dataObj["item"].AsArray;

        itemList = new List<Dictionary<string, string>>();
        for (int i = 0; i < items.Count; i++)
        {
            string name = items[i]["name"];
            // Product urls in the reply are relative and get baseProdUrl put in front of them.
            string url = baseProdUrl + items[i]["url"];
            string imagePath = items[i]["itemImage300"];
            string price = items[i]["price"];
            
            // These four keys are the ones ProductsLoader reads back for each entry.
            Dictionary<string, string> prod = new Dictionary<string, string>(){
                {"name", name},
                {"url", url},
                {"image", imagePath},
                {"price", price}
                };

            itemList.Add(prod);
        }

        yield return null;
    }
}
