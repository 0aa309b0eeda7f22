using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.IO;

public class SoundItem : MonoBehaviour 
{
	public Image bgImage;
	public Image image;
	public Sprite spinner;
	public Sprite waves;
	public AudioSource source;
	public GameObject unlockPrefab;
	private string ringtonePath;
	private CharacterNavManager.CHARACTER character;

	public void SetItem(CharacterNavManager.CHARACTER itemCharacter, string itemAudioPath, string itemRingtonePath, Color itemColor)
	{
		bgImage.color = itemColor;
		this.image.sprite = waves;
		StopAllCoroutines();
		StartCoroutine(this.LoadAudioFromStorage(itemAudioPath));

		ringtonePath = itemRingtonePath;
		character = itemCharacter;
	}
	
	public void ClearItem()
	{
		this.image.sprite = spinner;
	}
	
	public void OpenItem()
	{
		source.Play();
	}

	public void ShareItem()
	{
		Metrics.Event("Sound Clip Shared");
		
		Debug.Log("Share body: " + LocalizationManager.Instance.GetStringForShare("soundClips_iOS"));
		
		EtceteraAndroid.showEmailComposer("",
		                                  LocalizationManager.Instance.GetStringForShare("emailSubject"),
		                                  LocalizationManager.Instance.GetStringForShare("soundClips_android"),
		                                  false,
		                                  Path.Combine(Application.persistentDataPath, ringtonePath)
		                                  );

	}
	
	private IEnumerator LoadAudioFromStorage(string audioPath)
	{
		string url = string.Empty;
		Debug.Log("SoundItem::LoadAudioFromStorage audioPath: " + audioPath);
		#if UNITY_IOS
		url = "file://" + System.IO.Path.Combine(Application.persistentDataPath, audioPath);
		#else
		url = "file://" + System.IO.Path.Combine(Application.persistentDataPath, audioPath);
		#endif
		WWW www = new WWW (url);
		
		yield return www;
		
		if (www.error != null) {
			Debug.Log(www.error + " - " + url);
			PlayerPrefs.SetInt("CorruptDownloadArt_" + character.ToString(), 1);
			PlayerPrefs.Save();
			yield break;
		}
		
		AudioClip clip = www.GetAudioClip (false);
		
		source.clip = clip;
		
		www = null;
		
		yield return null;
	}
}
