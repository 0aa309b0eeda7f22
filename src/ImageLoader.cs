/*
 * Static coroutines that load an image into a point-filtered sprite kept in the shared
 * loadedSprite field; callers yield on the coroutine, then read the field, which stays null on
 * error.
 */
using UnityEngine;
using System.Collections;

public class ImageLoader
{

	public static Sprite loadedSprite;
    public static byte[] loadedBytes;




    public static IEnumerator LoadSpriteFromStorage(string imageName)
    {
        loadedSprite = null;

        // A jar:file URL reads imageName from the assets folder inside the archive at
        // Application.dataPath, the layout of an Android package.
        string url = "jar:file://" + Application.dataPath + "!/assets/" + imageName;
        WWW www = new WWW(url);
        yield return www;
        if (www.error != null)
        {
            Debug.Log(www.error);
            yield break;
        }

        Texture2D texture = www.textureNonReadable;
        texture.filterMode = FilterMode.Point;
        loadedSprite = (Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1));
        yield return null;
    }

    public static IEnumerator LoadSpriteFromUrl(string url)
    {

        loadedSprite = null;

        // needs url
        WWW www = new WWW(url);
        yield return www;
        if (www.error != null)
        {
            Debug.Log(www.error);
            yield break;
        }

        Texture2D texture = www.textureNonReadable;
        texture.filterMode = FilterMode.Point;
        // Unlike the storage loader, this also keeps the raw bytes; any later load overwrites both
        // static fields.
        loadedBytes = www.bytes;
        loadedSprite = (Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1));
        yield return null;
        
    }

}
