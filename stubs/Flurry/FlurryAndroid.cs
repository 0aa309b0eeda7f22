// A plain stand-in for the analytics service's Android plug-in: nothing is sent anywhere. Every call is
// recorded in FlurryAndroid.Calls (method name and arguments, in call order) and logged with Debug.Log.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class FlurryAndroid
{
    private static readonly object Gate = new object();

    /// <summary>Every call so far, oldest first. The host's part may Clear it.</summary>
    public static readonly List<RecordedCall> Calls = new List<RecordedCall>();

    public static void setContinueSessionMillis(long milliseconds)
    {
        Record("setContinueSessionMillis", milliseconds);
    }

    public static void onStartSession(string apiKey, bool firstOption, bool secondOption)
    {
        Record("onStartSession", apiKey, firstOption, secondOption);
    }

    public static void logEvent(string eventName, bool isTimed)
    {
        Record("logEvent", eventName, isTimed);
    }

    public static void endTimedEvent(string eventName)
    {
        Record("endTimedEvent", eventName);
    }

    private static void Record(string method, params object[] args)
    {
        RecordedCall call = new RecordedCall(method, args);
        lock (Gate)
        {
            Calls.Add(call);
        }
        Debug.Log("FlurryAndroid." + call);
    }
}
