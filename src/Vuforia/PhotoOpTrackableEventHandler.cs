/*
 * Forwards a Vuforia target's tracking state to listeners of the static OnTrackingChanges event,
 * tagged with this target's character and 2D flag. Registration with the TrackableBehaviour
 * follows enable and disable, so disabled targets report nothing.
 */
using UnityEngine;
using Vuforia;

namespace Vuforia {
	public class PhotoOpTrackableEventHandler : MonoBehaviour, ITrackableEventHandler {
		[SerializeField]
		internal GalleniaCharacters ThisCharacter;
		[SerializeField]
		internal bool is2DTRACKER;

		private TrackableBehaviour myTrackableBehaviour;
		internal delegate void PhotoOpTracking(bool _hasTRACKED, GalleniaCharacters _char, bool _is2DTRACKER);
		internal static event PhotoOpTracking OnTrackingChanges;

		void OnEnable() {
			// None is only logged. The component still registers and reports None.
			if(ThisCharacter == GalleniaCharacters.None) {
				Debug.LogError("Character not assigned!!!");
			}
			if(myTrackableBehaviour == null) {
				myTrackableBehaviour = GetComponent<TrackableBehaviour>();
			}
			if(myTrackableBehaviour != null) {
				myTrackableBehaviour.RegisterTrackableEventHandler(this);
			}
		}

		void OnDisable() {
			if(myTrackableBehaviour != null) {
				myTrackableBehaviour.UnregisterTrackableEventHandler(this);
			}
		}

		public void OnTrackableStateChanged(
			TrackableBehaviour.Status previousStatus,
			TrackableBehaviour.Status newStatus) {
			// DETECTED, TRACKED and EXTENDED_TRACKED count as found. Any other status reports
			// false. With no subscribers, the change is dropped.
			if (newStatus == TrackableBehaviour.Status.DETECTED ||
			    newStatus == TrackableBehaviour.Status.TRACKED ||
			    newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED) {
				Debug.LogWarning("Tracker = " + ThisCharacter + " => " + is2DTRACKER);
				if(OnTrackingChanges != null) {
					OnTrackingChanges(true, ThisCharacter, is2DTRACKER);
				}
			}
			else {
				if(OnTrackingChanges != null) {
					OnTrackingChanges(false, ThisCharacter, is2DTRACKER);
				}
			}
		}
	}
}
