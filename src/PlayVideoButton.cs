/*
 * Opens the inspector-set url through Application.OpenURL when PlayVideo is called.
 */
using UnityEngine;

public class PlayVideoButton : MonoBehaviour
{
	public string url;
	public void PlayVideo()
	{
		Application.OpenURL(url);
	}
}
