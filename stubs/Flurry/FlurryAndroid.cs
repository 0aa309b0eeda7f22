// A plain stand-in for the analytics service's Android plug-in: nothing is sent anywhere. Every call is
// recorded in FlurryAndroid.Calls (method name and arguments, in call order) and logged with Debug.Log.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>One recorded call of the analytics plug-in.</summary>
public sealed class FlurryCall
{
    public FlurryCall(string method, object[] args)
    {
        Method = method;
        Args = args;
    }

    public string Method { get; private set; }

    public object[] Args { get; private set; }

    public override string ToString()
    {
        List<string> parts = new List<string>();
        foreach (object arg in Args)
        {
            parts.Add(arg is string ? "\"" + arg + "\"" : Convert.ToString(arg, System.Globalization.CultureInfo.InvariantCulture));
        }
        return Method + "(" + string.Join(", ", parts) + ")";
    }
}

public static class FlurryAndroid
{
    private static readonly object Gate = new object();

    /// <summary>Every call so far, oldest first. The host's part may Clear it.</summary>
    public static readonly List<FlurryCall> Calls = new List<FlurryCall>();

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
        FlurryCall call = new FlurryCall(method, args);
        lock (Gate)
        {
            Calls.Add(call);
        }
        Debug.Log("FlurryAndroid." + call);
    }
}
