/*
 * Raises a parameterless static unlock event when its image target becomes tracked, choosing the
 * event from the static alternate selection rather than from anything on this object.
 */
using UnityEngine;

public class SharedUnlockTrackableEventHandler : MonoBehaviour, Vuforia.ITrackableEventHandler
{
	public static event System.Action CharacterUnlocked;
	public static event System.Action ComicUnlocked;
	
	private Vuforia.TrackableBehaviour mTrackableBehaviour;
	public DiscoverManagerAUS.ALT_UNLOCK alternate;
	private void Start()
	{
		mTrackableBehaviour = GetComponent<Vuforia.TrackableBehaviour>();
		Debug.Log("Registering target " + mTrackableBehaviour.name);
		
		if (mTrackableBehaviour)
		{
			// Registration is what makes the tracker call OnTrackableStateChanged on this object.
			mTrackableBehaviour.RegisterTrackableEventHandler(this);
		}
	}
	
	public void OnTrackableStateChanged(Vuforia.TrackableBehaviour.Status previousStatus, Vuforia.TrackableBehaviour.Status newStatus)
	{
		// Only the TRACKED status acts; every other new status, including loss of tracking, is
		// ignored.
		if (newStatus == Vuforia.TrackableBehaviour.Status.TRACKED)
		{
			// The COMIC selection raises ComicUnlocked; any selection other than COMIC or ALLCHARACTERS
			// is ignored.
			if (DiscoverManagerAUS.alternateSelection == DiscoverManagerAUS.ALT_UNLOCK.COMIC)
			{
				OnTrackingFoundAlternate();
			}
			else if (DiscoverManagerAUS.alternateSelection == DiscoverManagerAUS.ALT_UNLOCK.ALLCHARACTERS)
			{
				OnTrackingFound();
			}
		}
	}

	private void OnTrackingFound()
	{
		// The event fires and the metric is logged only when there is a subscriber; the found
		// message is logged either way.
		if (CharacterUnlocked != null)
		{
			CharacterUnlocked();
			Metrics.Event("Unlocked ALL");
		}
		
		Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");
	}

	private void OnTrackingFoundAlternate()
	{
		if (ComicUnlocked != null)
		{
			ComicUnlocked();
			Metrics.Event("COMIC Unlocked");
		}

		Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");
	}
}
