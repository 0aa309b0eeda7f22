/*
 * When its toggle turns on, sends a simulated pointer click to either the download button or the
 * regular button. An active download button is clicked and hidden. In the Characters scene,
 * though, the download button is clicked and hidden, together with the new-content indicator, only
 * while the cache is online. Offline, a white download button spawns the data-connection prefab,
 * and a button of any other colour still gets the click. With no active download button, the
 * regular button is clicked. Turning the toggle off does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class NavButton : MonoBehaviour
{
	public Toggle toggle;
	public Button button;
	public Button downloadButton;
	public GameObject newContentIndicator;
	public GameObject dataConnectionPrefab;
	
	// Use this for initialization
	void Start () 
	{
		toggle.onValueChanged.AddListener (FireAllEvents);
	}
	
	public void FireAllEvents(bool isOn)
	{
		if (isOn)
		{
			
			PointerEventData pointer = new PointerEventData(EventSystem.current);
			
			if (downloadButton != null && downloadButton.gameObject.activeSelf)
			{
				if (Application.loadedLevelName != "Characters")
				{
					ExecuteEvents.Execute(downloadButton.gameObject, pointer, ExecuteEvents.pointerClickHandler);
					downloadButton.gameObject.SetActive(false);
				}
				else if (Application.loadedLevelName == "Characters")
				{
					if (GalleniaCache.cacheStatus == GalleniaCache.STATUS.ONLINE)
					{
						ExecuteEvents.Execute(downloadButton.gameObject, pointer, ExecuteEvents.pointerClickHandler);
						downloadButton.gameObject.SetActive(false);
						newContentIndicator.SetActive(false);
					}
					else if (GalleniaCache.cacheStatus == GalleniaCache.STATUS.OFFLINE)
					{
						Image buttonImage = downloadButton.GetComponent<Image>();
						if (buttonImage.color == Color.white)
						{
							Instantiate(dataConnectionPrefab);
							Debug.Log ("NEED A DATA CONNECTION TO UPDATE CHARACTER");
						}
						else
						{
							Debug.Log ("special case");
							ExecuteEvents.Execute(downloadButton.gameObject, pointer, ExecuteEvents.pointerClickHandler);
						}
						
					}
				}
			}
			else
			{
				Debug.Log ("DISABLE DL BUTTON");
				ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.pointerClickHandler);
			}
			
		}
	}
}
