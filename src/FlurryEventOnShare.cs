using UnityEngine;

/* 
 * Shared event tracking for our NativeSharing plugin */
public class FlurryEventOnShare : MonoBehaviour 
{
	public string experienceName;
	
	void Start()
	{
		// Unsubscribed in OnDestroy so that the static event keeps no reference to a destroyed
		// component.
		NativeSharing.SharedSuccess += ShareEvent;
	}
	
	void OnDestroy()
	{
		NativeSharing.SharedSuccess -= ShareEvent;
	}
	
	void ShareEvent(string shareType)
	{
		Metrics.Event(shareType);
	}
}
