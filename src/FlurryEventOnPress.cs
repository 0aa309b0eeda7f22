/*
 * Logs an analytics event on each press release, using the game object's name when no event name
 * is set.
 */
using UnityEngine;

public class FlurryEventOnPress : MonoBehaviour
{
	public string eventName;
	
	public bool timed;
	public bool includeExperienceName;
	
	void Start()
	{
		if (string.IsNullOrEmpty(eventName))
		{
			eventName = gameObject.name;
		}
	}
	
	void OnPress(bool isPressed)
	{
		if (!isPressed)
		{
			// Metrics pairs repeated timed names, so alternate releases start and then end the
			// same timer.
			if (timed)
			{
				Metrics.TimedEvent(eventName);
			}
			else
			{
				Metrics.Event(eventName);
			}
		}
	}
}
