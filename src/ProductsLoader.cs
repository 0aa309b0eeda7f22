/*
 * Fills a horizontal list with products fetched through JalvaviaBridge. Start waits for
 * GalleniaCache to finish. It then asks for AVENGERS in the scene named Avengers and for the
 * selected character's name elsewhere. SetProducts does nothing outside the US locale. When the
 * cache is online it restarts LoadProducts, and when it is offline it shows the empty message.
 * LoadProducts clears the pooled ProductItem views and awaits the fetch. It then grows or hides
 * the pool to match the product count, fills it and scrolls back to the start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProductsLoader : MonoBehaviour 
{
    public ScrollRect scroller;
    public GameObject contentContainer;
    public GameObject emptyListMessage;
    public GameObject itemPrefab;
    public List<ProductItem> itemScriptPool;
    
    IEnumerator Start()
    {
        while (!GalleniaCache.cacheIsDone)
        {
            yield return null;
        }

        if(Application.loadedLevelName == "Avengers")
        {
            SetProducts("AVENGERS");
            yield break;
        }
        SetProducts(CharacterNavManager.GetSelectedCharacter().ToString());
    }

    public void SetProducts(string hero)
    {
        if (LocalizationManager.Instance.appLocale != LocalizationManager.LOCALE.US)
        {
            return;
        }

        if(GalleniaCache.cacheStatus == GalleniaCache.STATUS.ONLINE)
        {
            Debug.Log("SET PRODUCTS " + hero);

            // Enum.Parse throws when hero is not a member name of CHARACTER. The member's number
            // becomes the index into JalvaviaBridge's topic table.
            CharacterNavManager.CHARACTER character = (CharacterNavManager.CHARACTER)System.Enum.Parse(typeof(CharacterNavManager.CHARACTER), hero);
            // Cancels a LoadProducts still running from an earlier call, so two fetches never fill
            // the pool at once.
            StopAllCoroutines();
            StartCoroutine(LoadProducts((int)character));
        }
        else if(GalleniaCache.cacheStatus == GalleniaCache.STATUS.OFFLINE)
        {
            emptyListMessage.SetActive(true);
        }
    }

    IEnumerator LoadProducts(int hero)
    {
        emptyListMessage.SetActive(false);

        for (int i = 0; i < itemScriptPool.Count; i++)
        {
            itemScriptPool[i].ClearItem();
        }

        // By the time this returns, itemList holds the new result, which is an empty list when the
        // reply did not parse.
        yield return StartCoroutine(JalvaviaBridge.FetchProductList(hero));
        List<Dictionary<string, string>> prodList = JalvaviaBridge.itemList;

        //need more item prefabs
        if (prodList.Count > itemScriptPool.Count)
        {
            // For example, 7 products and 4 pooled views give 3 new views.
            int prefabsToAdd = prodList.Count - itemScriptPool.Count;
            for (int i = 0; i < prefabsToAdd; i++)
            {
                //create new prefab
                GameObject prefab = Instantiate(itemPrefab) as GameObject;
                prefab.transform.SetParent(contentContainer.transform);
                RectTransform prefabRect = prefab.GetComponent<RectTransform>();
                // SetParent keeps the world scale by changing localScale under a scaled canvas, so
                // the scale is put back to 1.
                prefabRect.localScale = new Vector3(1, 1, 1);
                ProductItem prefabScript = prefab.GetComponent<ProductItem>();
                itemScriptPool.Add(prefabScript);
            }

        }
        //have more item prefabs than we need
        else if (prodList.Count < itemScriptPool.Count)
        {
            // For example, 3 products and 5 views hide indices 4 and 3, walking down from the end.
            for (int i = itemScriptPool.Count - 1; i >= prodList.Count; i--)
            {
                //deactivate the item from the prefab pool
                itemScriptPool[i].gameObject.SetActive(false);
            }
        }

        if(prodList.Count == 0)
        {
            emptyListMessage.SetActive(true);
        }

        //just set data
        for (int i = 0; i < prodList.Count; i++)
        {
            // Turns back on any view that a shorter earlier list hid.
            itemScriptPool[i].gameObject.SetActive(true);
            itemScriptPool[i].SetItem(prodList[i]["name"], prodList[i]["url"], prodList[i]["image"], prodList[i]["price"]);
        }

        // Zero is the left end, so each new list starts scrolled to its first item.
        scroller.horizontalNormalizedPosition = 0.0f;
    }

   
}
