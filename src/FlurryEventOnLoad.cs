using UnityEngine;

/*
 * Utility components that can be attached to UI elements for quick logging. 
 * BE VERIFY IF USING THEY ARE SINGULAR (no timepaired event match check as of current)
*/
public class FlurryEventOnLoad : MonoBehaviour 
{
	public string eventName;
	
	public bool timed;
	
	void Start()
	{
		
		// With no name set, the GameObject name is used as the event name.
		if (string.IsNullOrEmpty(eventName))
		{
			eventName = gameObject.name;
		}
		if (timed)
		{
			// Each time this loads it toggles the timed event, so two loads start a timer and then
			// stop it.
			Metrics.TimedEvent(eventName);
		} else {
			Metrics.Event(eventName);
		}
	}
}
