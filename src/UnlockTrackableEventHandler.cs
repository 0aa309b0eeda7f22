/*
 * Turns detection of an image target into a typed unlock event, but only when the target's
 * configured character and alternate both match the current selection held statically by the
 * discover manager.
 */
using UnityEngine;

public class UnlockTrackableEventHandler : MonoBehaviour, Vuforia.ITrackableEventHandler
{
	public static event System.Action<CharacterNavManager.CHARACTER> CharacterUnlocked;
	public static event System.Action<DiscoverManager.ALT_UNLOCK> AlternateUnlocked;

	private Vuforia.TrackableBehaviour mTrackableBehaviour;
	public CharacterNavManager.CHARACTER character;
	public DiscoverManager.ALT_UNLOCK alternate;

	private void Start()
	{
		mTrackableBehaviour = GetComponent<Vuforia.TrackableBehaviour>();
		Debug.Log("Registering target " + mTrackableBehaviour.name);
		
		if (mTrackableBehaviour)
		{
			mTrackableBehaviour.RegisterTrackableEventHandler(this);
		}
	}
	
	public void OnTrackableStateChanged(Vuforia.TrackableBehaviour.Status previousStatus, Vuforia.TrackableBehaviour.Status newStatus)
	{
		if (newStatus == Vuforia.TrackableBehaviour.Status.TRACKED)
		{
			// Both fields must match; a target detected while another character or alternate is
			// selected only logs a warning.
			if (DiscoverManager.currentCharacter == this.character && DiscoverManager.alternateSelection == this.alternate)
			{
				// AVENGERS targets stand for alternate unlocks, so they report the alternate
				// instead of the character.
				if (this.character == CharacterNavManager.CHARACTER.AVENGERS)
				{
					OnTrackingFoundAlternate();
				}
				else
				{
					OnTrackingFound();
				}
			}
			else
			{
				Debug.LogWarning("STATE CHANGED for " + this.character.ToString() + " " + this.alternate.ToString());
			}
		}
	}

	private void OnTrackingFound()
	{
		if (CharacterUnlocked != null)
		{
			CharacterUnlocked(this.character);
			// The metric name comes from the enum name, e.g. THOR logs "THOR Unlocked".
			Metrics.Event(this.character.ToString() + " Unlocked");
		}

		Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");
	}

	private void OnTrackingFoundAlternate()
	{
		if (AlternateUnlocked != null)
		{
			AlternateUnlocked(this.alternate);
			Metrics.Event(this.alternate.ToString() + " Unlocked");
		}
		
		Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");
	}
}
