/*
 * Keeps a wishlist of favourite products in static state shared across scenes. favItems maps each
 * name to its url, image and price, and orderedList keeps the order of adding. Start reads
 * wishlist.dat or creates it, and in the Wishlist scene fills pooled ProductItem views. UpdateItem
 * adds or removes a favourite, saving the image file and rewriting the data file through
 * UpdateWishlist. ShareWishlist builds an HTML email body. The static members need a Start to have
 * run, because favItems is null before that, and refreshing views goes through _instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class WishlistManager : MonoBehaviour 
{
    public GameObject itemPrefab;
    public List<ProductItem> itemScriptPool;
    public GameObject emptyListMessage;
    public GameObject shareButton;

    /// <summary>
    /// Holds the same names as orderedList's entries, each once; both are changed together
    /// everywhere in this class.
    /// </summary>
    static Dictionary<string, Dictionary<string, string>> favItems = null;
    static List<string> orderedList = null;

    static WishlistManager _instance = null;

    void Awake()
    {
        _instance = this;
    }

	// Use this for initialization
	void Start ()
    {
        // Rebuilt on every Start, so each new manager reloads the wishlist from disk rather than
        // keeping what was in memory.
        favItems = new Dictionary<string, Dictionary<string, string>>();
        orderedList = new List<string>();

        string wishlistPath = Application.persistentDataPath + "/Wishlist";
	    if(File.Exists(wishlistPath+"/wishlist.dat"))
        {
            using (BinaryReader reader = new BinaryReader(File.Open(Application.persistentDataPath+"/Wishlist/wishlist.dat", FileMode.Open)))
            {
                reader.BaseStream.Position = 0;
                // Each record is four length-prefixed strings: name, url, image, price. A file cut
                // off mid-record throws, and a name repeated in the file throws on Add.
                while (reader.BaseStream.Position != reader.BaseStream.Length)
                {
                    string itemName = reader.ReadString();
                    string itemUrl = reader.ReadString();
                    string itemImage = reader.ReadString();
                    string itemPrice = reader.ReadString();

                    favItems.Add(itemName, new Dictionary<string, string>() { { "url", itemUrl }, { "image", itemImage }, { "price", itemPrice } });
                    orderedList.Add(itemName);
                }
            }

            if(Application.loadedLevelName == "Wishlist")
            {
                LoadWishlistItems();
            }
        }
        else
        {
            Directory.CreateDirectory(wishlistPath);
            // Create returns an open stream, which is disposed at once, leaving an empty file that
            // the reader loop treats as no records.
            File.Create(wishlistPath + "/wishlist.dat").Dispose();

            // Always true here, because favItems was just created and nothing was added in this
            // branch.
            if (favItems.Count == 0)
            {
                emptyListMessage.SetActive(true);
                // The share button is optional in this path, and an unassigned reference converts
                // to false.
                if (shareButton)
                {
                    shareButton.SetActive(false);
                }
            }
        }
	}

    void LoadWishlistItems()
    {
        if (favItems.Count == 0)
        {
            emptyListMessage.SetActive(true);
            shareButton.SetActive(false);
        }

        for (int i = 0; i < itemScriptPool.Count; i++)
        {
            itemScriptPool[i].ClearItem();
        }
     
        //need more item prefabs
        if (favItems.Count > itemScriptPool.Count)
        {
            int prefabsToAdd = favItems.Count - itemScriptPool.Count;
            for (int i = 0; i < prefabsToAdd; i++)
            {
                //create new prefab
                GameObject prefab = Instantiate(itemPrefab) as GameObject;
                // Setting parent directly keeps the world transform, so localScale is put back to
                // 1 afterwards.
                prefab.transform.parent = transform;
                RectTransform prefabRect = prefab.GetComponent<RectTransform>();
                prefabRect.localScale = new Vector3(1, 1, 1);
                ProductItem prefabScript = prefab.GetComponent<ProductItem>();
                itemScriptPool.Add(prefabScript);
            }

        }
        //have more item prefabs than we need
        else if (favItems.Count < itemScriptPool.Count)
        {
            for (int i = itemScriptPool.Count - 1; i >= favItems.Count; i--)
            {
                //deactivate the item from the prefab pool
                itemScriptPool[i].gameObject.SetActive(false);
            }
        }

        //just set data
        for (int i = 0; i < orderedList.Count; i++)
        {
            // Walks orderedList instead of the dictionary so the views follow the order of adding.
            string itemName = orderedList[i];
            Dictionary<string, string> item = favItems[itemName];
            itemScriptPool[i].gameObject.SetActive(true);
            itemScriptPool[i].SetWishlistItem(itemName, item["url"], item["image"], item["price"]);
        }
    }

    public static bool IsItemFavorite(string itemName)
    {
        // Throws if called before any manager's Start has created favItems.
        return favItems.ContainsKey(itemName);
    }

    /// <summary>
    /// Only two cases act: removing an existing favourite and adding a new one. Marking an existing
    /// favourite again, or unmarking a missing one, does nothing.
    /// </summary>
    public static void UpdateItem(string itemName, string itemUrl, byte[] itemImageBytes, string itemPrice, bool markAsFav)
    {
        //already fav
        //trying to unfav
        if (favItems.ContainsKey(itemName) && markAsFav == false)
        {
            Debug.Log("Removing Item " + itemName + " from Wishlist");
            favItems.Remove(itemName);
            orderedList.Remove(itemName);

            if (Application.loadedLevelName == "Wishlist")
            {
                // Refreshes the shown views only when the Wishlist scene is loaded.
                _instance.LoadWishlistItems();
            }

            UpdateWishlist();
        }
        //not fav yet
        //trying to fav
        else if (!favItems.ContainsKey(itemName) && markAsFav == true)
        {
            Debug.Log("Saving Item " + itemName + " to Wishlist");

            if (!Directory.Exists(Application.persistentDataPath + "/Wishlist"))
            {
                Directory.CreateDirectory(Application.persistentDataPath + "/Wishlist");
            }

            // Makes the name usable as a file name. Different names can map to one file: "A B" and
            // "A/B" both become "A_B", so a path another favourite holds gets a number.
            string imageName = itemName.Replace("/", "_");
            imageName = imageName.Replace("\"", "_");
            imageName = imageName.Replace("'", "_");
            imageName = imageName.Replace(" ", "_");
            string imagePath = "Wishlist/" + imageName + ".jpg";
            // For example, the first A_B takes Wishlist/A_B.jpg, the next takes A_B_2.jpg, then
            // A_B_3.jpg.
            for (int n = 2; favItems.Values.Any(fav => fav["image"] == imagePath); n++)
            {
                imagePath = "Wishlist/" + imageName + "_" + n + ".jpg";
            }
            // The stored path is relative to persistentDataPath, and any file already at that path
            // is replaced.
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, imagePath), itemImageBytes);

            favItems.Add(itemName, new Dictionary<string, string>() { { "url", itemUrl }, { "image", imagePath }, { "price", itemPrice } });
            orderedList.Add(itemName);

            UpdateWishlist();
        }
    }

    /// <summary>
    /// Rewrites the whole file from favItems, in orderedList's order, on every call. Field order must
    /// match the reader in Start: name, url, image, price.
    /// </summary>
    static public void UpdateWishlist()
    {
        // FileMode.Create empties an existing file. The Wishlist folder must exist; Start or
        // UpdateItem creates it.
        using (BinaryWriter wishlistWriter = new BinaryWriter(File.Open(Application.persistentDataPath+"/Wishlist/wishlist.dat", FileMode.Create)))
        {
            foreach (string itemName in orderedList)
            {
                // Throws if orderedList holds a name that favItems lacks.
                KeyValuePair<string, Dictionary<string, string>> item = new KeyValuePair<string, Dictionary<string, string>>(itemName, favItems[itemName]);
                wishlistWriter.Write(item.Key);

                string itemUrl = string.Empty;
                // Every entry built in this class has url, image and price, so each lookup finds
                // its key.
                item.Value.TryGetValue("url", out itemUrl);
                wishlistWriter.Write(itemUrl);

                string itemImage = string.Empty;
                item.Value.TryGetValue("image", out itemImage);
                wishlistWriter.Write(itemImage);

                string itemPrice = string.Empty;
                item.Value.TryGetValue("price", out itemPrice);
                wishlistWriter.Write(itemPrice);
            }
        }
    }

    public void ShareWishlist()
    {
        string wishlistMsg = string.Empty;
        
        // Each item becomes a paragraph break followed by a link whose text is the name and price;
        // an empty list gives an empty body.
        for (int i = 0; i < orderedList.Count; i++)
        {
            string itemName = orderedList[i];
            Dictionary<string, string> item = favItems[itemName];

            wishlistMsg = wishlistMsg + "<p/><a href='" + item["url"] + "'>" + itemName + "<br/>" + item["price"] + "</a>";

            Debug.Log(wishlistMsg);
        }

        EtceteraAndroid.showEmailComposer(string.Empty, "My Avengers Wishlist", wishlistMsg, true);

        // Recorded after the composer call, each time sharing is started.
        Metrics.Event("Wishlist Shared");
    }
}
