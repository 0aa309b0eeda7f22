using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.IO;
using System.Collections.Generic;

public class ArtItem : MonoBehaviour 
{
	public Image bgImage;
	public Image image;
	public Image fullImage;
	public GameObject fullScreenContainer;
	public Sprite spinner;
	public Transform originalParent;
	public GameObject unlockPrefab;
	public GameObject dataConnectionPrefab;

	private GameObject panel;
	private RectTransform rectTrans;
	
	private CharacterNavManager.CHARACTER character;
	private string fullImagePath = string.Empty;

	private void Start()
	{
		panel = GameObject.Find("Panel");
		rectTrans = fullScreenContainer.GetComponent<RectTransform>();
	}

	public void SetItem(CharacterNavManager.CHARACTER itemCharacter, string itemImagePath, string itemFullImagePath, Color itemColor)
	{
		bgImage.color = itemColor;
		this.image.sprite = spinner;
		StopAllCoroutines();
		StartCoroutine(this.LoadSpriteFromStorage(itemImagePath, false));
		
		fullImagePath = itemFullImagePath;
		character = itemCharacter;
	}

	public void SetItemCharacter(CharacterNavManager.CHARACTER itemCharacter, Sprite itemThumb, Color itemColor)
	{
		StopAllCoroutines();
		this.image.sprite = itemThumb;
		bgImage.color = itemColor;
		character = itemCharacter;
		fullImagePath = string.Empty;
	}
	
	public void ClearItem()
	{
		this.image.sprite = null;
		this.fullImage.sprite = null;
		fullImagePath = string.Empty;
	}
	
	public void OpenItem()
	{
		if (fullImagePath != string.Empty)
		{
			fullScreenContainer.transform.SetParent(panel.transform);
			
			StartCoroutine(LoadSpriteFromStorage(fullImagePath, true));
			
			rectTrans.sizeDelta = Vector2.zero;
			rectTrans.anchoredPosition = Vector2.zero;
			
			fullScreenContainer.SetActive(true);
		}
		else
		{
			Instantiate(dataConnectionPrefab);
		}
	}
	
	public void ShareItem()
	{
		Metrics.Event("Character Art Shared");
		
		EtceteraAndroid.saveImageToGallery(Application.persistentDataPath, fullImagePath);

		NativeSharing.Instance.Share_Picture_WithCaption_AndTitle(Path.Combine(Application.persistentDataPath, fullImagePath),
		                                                          LocalizationManager.Instance.GetStringForShare("characterArt"), 
		                                                          LocalizationManager.Instance.GetStringForShare("emailSubject")
		                                                          );
	}
	
	public void CloseItem()
	{
		fullScreenContainer.transform.SetParent(originalParent);
		
		fullImage.sprite = spinner;
		
		rectTrans.sizeDelta = Vector2.zero;
		rectTrans.anchoredPosition = Vector2.zero;
		
		fullScreenContainer.SetActive(false);
	}
	
	private IEnumerator LoadSpriteFromStorage(string imagePath, bool isFullImage)
	{
		string url = string.Empty;
		
		Debug.Log("ArtItem::LoadSpriteFromStorage imagePath: " + imagePath);
		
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
			
			PlayerPrefs.SetInt("CorruptDownloadArt_" + character.ToString(), 1);
			PlayerPrefs.Save();
			
			yield break;
		}

		Texture2D texture = www.texture;
		
		texture.Compress( true );
		
		if (isFullImage)
		{
			fullImage.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1.0f);
		}
		else
		{
			image.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1.0f);
		}
		
		www = null;
		
		yield return null;
	}
}
