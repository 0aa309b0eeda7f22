using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ProductItem : MonoBehaviour 
{
	public Image image;
	public Sprite spinner;
	public Text description;
	public Text price;
	public Toggle favToggle;
	public WebViewLinkButton webViewButton;

	private string url;
	private byte[] imageBytes;

	private void Start()
	{
		favToggle.onValueChanged.AddListener(ToggleFavorite);
	}

	public void ToggleFavorite(bool isOn)
	{
		WishlistManager.UpdateItem(description.text, url, imageBytes, price.text, isOn);
	}

	public void SetWishlistItem(string itemName, string itemUrl, string itemImagePath, string itemPrice)
	{
		description.text = itemName;
		price.text = itemPrice;
		StartCoroutine(LoadSpriteFromStorage(itemImagePath));

		this.url = itemUrl;
		this.webViewButton.url = itemUrl;
		favToggle.isOn = true;
	}

	public void SetItem(string itemName, string itemUrl, string itemImagePath, string itemPrice)
	{
		description.text = itemName;
		price.text = itemPrice;
		StartCoroutine(LoadSpriteFromUrl(itemImagePath));

		this.url = itemUrl;
		this.webViewButton.url = itemUrl;

		favToggle.isOn = WishlistManager.IsItemFavorite(itemName);
	}
	
	public void ClearItem()
	{
		// The previous item's image load stops here, so it cannot land on the item's next use.
		StopAllCoroutines();
		description.text = string.Empty;
		price.text = string.Empty;
		image.sprite = null;
		this.webViewButton.url = string.Empty;
		favToggle.isOn = false;
	}

	public IEnumerator LoadSpriteFromUrl(string url)
	{
		image.sprite = null;
		
		WWW www = new WWW(url);
		yield return www;

		if (www.error != null)
		{
			Debug.Log(www.error);
			yield break;
		}
		
		Texture2D texture = www.textureNonReadable;
		texture.filterMode = FilterMode.Point;

		this.imageBytes = www.bytes;

		image.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1.0f);

		yield return null;
	}

	IEnumerator LoadSpriteFromStorage(string imagePath)
	{
		image.sprite = null;
		
		string url = string.Empty;
		
		Debug.Log("ProductItem::LoadSpriteFromStorage imagePath: " + imagePath);
		
		#if UNITY_IOS
		url = "file://" + System.IO.Path.Combine(Application.persistentDataPath, imagePath);
		#else
		url = "file://" + System.IO.Path.Combine(Application.persistentDataPath, imagePath);
		#endif
		
		WWW www = new WWW(url);
		yield return www;
		
		Texture2D texture = www.texture;
		
		texture.Compress( true );
		
		image.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1.0f);
		
		www = null;
		
		yield return null;
	}
}
