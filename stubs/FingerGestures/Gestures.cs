// A plain stand-in for the touch-gesture plug-in: only the gesture objects that scripts receive as the
// messages OnTap(TapGesture), OnPinch(PinchGesture) and OnTwist(TwistGesture). Nothing here reads
// touches: the host's part (an example or a test) makes a gesture, sets its properties and sends it,
// e.g. gameObject.SendMessage("OnPinch", new PinchGesture(ContinuousGesturePhase.Updated, 50f)).
using UnityEngine;

/// <summary>The phase of a gesture that lasts over several frames.</summary>
public enum ContinuousGesturePhase
{
    None,
    Started,
    Updated,
    Ended
}

/// <summary>One or more taps at a place; Taps counts them (2 for a double tap).</summary>
public class TapGesture
{
    public TapGesture()
    {
        Taps = 1;
    }

    public TapGesture(int taps)
    {
        Taps = taps;
    }

    public int Taps { get; set; }
}

/// <summary>Two fingers moving apart or together. Delta is the change of their gap in pixels since the
/// last report (positive when spreading).</summary>
public class PinchGesture
{
    public PinchGesture()
    {
    }

    public PinchGesture(ContinuousGesturePhase phase, float delta)
    {
        Phase = phase;
        Delta = delta;
    }

    public ContinuousGesturePhase Phase { get; set; }

    public float Delta { get; set; }
}

/// <summary>Two fingers turning. DeltaRotation is the turn in degrees since the last report.</summary>
public class TwistGesture
{
    public TwistGesture()
    {
    }

    public TwistGesture(ContinuousGesturePhase phase, float deltaRotation)
    {
        Phase = phase;
        DeltaRotation = deltaRotation;
    }

    public ContinuousGesturePhase Phase { get; set; }

    public float DeltaRotation { get; set; }
}

/// <summary>Unit conversion the gesture scripts use.</summary>
public static class FingerGesturesUnits
{
    /// <summary>Used when the screen reports no density (Screen.dpi is 0 when it is unknown).</summary>
    public const float FallbackDpi = 160f;

    /// <summary>A distance in pixels as centimetres on this screen: pixels / Screen.dpi * 2.54.</summary>
    public static float Centimeters(this float pixels)
    {
        float dpi = Screen.dpi;
        if (dpi <= 0f)
        {
            dpi = FallbackDpi;
        }
        return pixels / dpi * 2.54f;
    }
}
