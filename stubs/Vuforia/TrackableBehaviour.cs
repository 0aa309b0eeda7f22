// A plain stand-in for the AR SDK's tracked target (a device part: there is no camera tracking).
// A TrackableBehaviour sits on a target's GameObject; scripts register ITrackableEventHandlers with it.
// The host's part (an example or a test) plays the tracker: SetStatus(newStatus) changes CurrentStatus
// and, when it differs from the previous status, calls OnTrackableStateChanged(previous, new) on every
// registered handler in registration order. A new trackable starts at Status.NOT_FOUND; TrackableName is
// the target's name, settable by the host (the GameObject's name until set).
using System.Collections.Generic;

namespace Vuforia
{
    /// <summary>Receives the status changes of a trackable it registered with.</summary>
    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    public class TrackableBehaviour : UnityEngine.MonoBehaviour
    {
        /// <summary>How well the target is seen.</summary>
        public enum Status
        {
            NOT_FOUND,
            UNKNOWN,
            UNDEFINED,
            DETECTED,
            TRACKED,
            EXTENDED_TRACKED
        }

        private readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();
        private Status status = Status.NOT_FOUND;
        private string trackableName;

        /// <summary>The status last set.</summary>
        public Status CurrentStatus
        {
            get { return status; }
        }

        /// <summary>The target's name (the GameObject's name until the host sets one).</summary>
        public string TrackableName
        {
            get { return trackableName ?? name; }
            set { trackableName = value; }
        }

        public void RegisterTrackableEventHandler(ITrackableEventHandler trackableEventHandler)
        {
            if (trackableEventHandler != null && !handlers.Contains(trackableEventHandler))
            {
                handlers.Add(trackableEventHandler);
            }
        }

        public bool UnregisterTrackableEventHandler(ITrackableEventHandler trackableEventHandler)
        {
            return handlers.Remove(trackableEventHandler);
        }

        /// <summary>For the host's part (the tracker): sets the status and, if it changed, notifies every
        /// registered handler with (previous, new). Returns whether it changed.</summary>
        public bool SetStatus(Status newStatus)
        {
            Status previous = status;
            if (previous == newStatus)
            {
                return false;
            }
            status = newStatus;
            UnityEngine.Debug.Log("Trackable " + TrackableName + ": " + previous + " -> " + newStatus);
            foreach (ITrackableEventHandler handler in handlers.ToArray())
            {
                handler.OnTrackableStateChanged(previous, newStatus);
            }
            return true;
        }
    }
}
