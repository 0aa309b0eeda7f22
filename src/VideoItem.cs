using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class VideoItem : MonoBehaviour
{
	public Image bgImage;
	public Image image;
	public Sprite spinner;
	private string url;
	
	public void SetItem(string itemImagePath, string itemUrl, Color itemColor)
	{
		url = itemUrl;
		StartCoroutine(LoadSpriteFromStorage(itemImagePath));
		bgImage.color = itemColor;
	}
	
	public void ClearItem()
	{
		this.image.sprite = spinner;
		url = string.Empty;
	}
	
	public void OpenItem()
	{
		Application.OpenURL(url);
	}
	
	IEnumerator LoadSpriteFromStorage(string imagePath)
	{
		image.sprite = null;

		string url = string.Empty;
		
		Debug.Log("VideoItem::LoadSpriteFromStorage imagePath: " + imagePath);
		
		#if UNITY_IOS
		url = "file://" + System.IO.Path.Combine(Application.persistentDataPath, imagePath);
		#else
		url = "file://" + System.IO.Path.Combine(Application.persistentDataPath, imagePath);
		#endif
		
		WWW www = new WWW(url);
		
		yield return www;
		
		if (www.error != null)
		{
			Debug.Log(www.error + " - " + url);
			
			PlayerPrefs.SetInt("CorruptDownload_Avengers", 1);
			PlayerPrefs.Save();
			
			yield break;
		}
		
		Texture2D texture = www.texture;
		
		texture.Compress( true );
		
		image.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1.0f);
		
		www = null;
		
		yield return null;
	}
}
