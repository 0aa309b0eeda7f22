// A plain stand-in for the native-dialogs plug-in (a device part): no dialog, web view, mail app or
// gallery exists. Every call is recorded in EtceteraAndroid.Calls (method name and arguments, in call
// order) and logged with Debug.Log. showAlert also becomes the shown alert
// (EtceteraAndroidManager.ShownAlert); the host's part presses one of its buttons with
// EtceteraAndroidManager.PressAlertButton(text), PressPositiveButton() or PressNegativeButton(), which
// raises EtceteraAndroidManager.alertButtonClickedEvent with the button's text, as the device would.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>An alert shown by showAlert and not yet answered.</summary>
public sealed class EtceteraAlert
{
    public EtceteraAlert(string title, string message, string positiveButton, string negativeButton)
    {
        Title = title;
        Message = message;
        PositiveButton = positiveButton;
        NegativeButton = negativeButton;
    }

    public string Title { get; private set; }

    public string Message { get; private set; }

    public string PositiveButton { get; private set; }

    public string NegativeButton { get; private set; }
}

public static class EtceteraAndroid
{
    private static readonly object Gate = new object();

    /// <summary>Every call so far, oldest first. The host's part may Clear it.</summary>
    public static readonly List<RecordedCall> Calls = new List<RecordedCall>();

    public static void showWebView(string url)
    {
        Record("showWebView", url);
    }

    public static void saveImageToGallery(string path, string name)
    {
        Record("saveImageToGallery", path, name);
    }

    public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML)
    {
        Record("showEmailComposer", toAddress, subject, text, isHTML);
    }

    public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML, string attachmentFilePath)
    {
        Record("showEmailComposer", toAddress, subject, text, isHTML, attachmentFilePath);
    }

    public static void showAlert(string title, string message, string positiveButton, string negativeButton)
    {
        Record("showAlert", title, message, positiveButton, negativeButton);
        EtceteraAndroidManager.ShownAlert = new EtceteraAlert(title, message, positiveButton, negativeButton);
    }

    private static void Record(string method, params object[] args)
    {
        RecordedCall call = new RecordedCall(method, args);
        lock (Gate)
        {
            Calls.Add(call);
        }
        Debug.Log("EtceteraAndroid." + call);
    }
}

public static class EtceteraAndroidManager
{
    /// <summary>Raised with the text of the alert button the user pressed.</summary>
    public static event Action<string> alertButtonClickedEvent;

    /// <summary>The alert on screen, or null when none is shown (not a plug-in API).</summary>
    public static EtceteraAlert ShownAlert { get; internal set; }

    /// <summary>For the host's part: presses the shown alert's button with this text (the alert closes and
    /// alertButtonClickedEvent is raised with the text). Throws when no alert is shown or it has no such
    /// button.</summary>
    public static void PressAlertButton(string buttonText)
    {
        EtceteraAlert alert = ShownAlert;
        if (alert == null)
        {
            throw new InvalidOperationException("No alert is shown.");
        }
        if (buttonText != alert.PositiveButton && buttonText != alert.NegativeButton)
        {
            throw new ArgumentException("The shown alert has no button \"" + buttonText + "\" (it has \""
                + alert.PositiveButton + "\" and \"" + alert.NegativeButton + "\").", "buttonText");
        }
        ShownAlert = null;
        Debug.Log("EtceteraAndroidManager: alert button pressed: " + buttonText);
        Action<string> handler = alertButtonClickedEvent;
        if (handler != null)
        {
            handler(buttonText);
        }
    }

    /// <summary>For the host's part: presses the shown alert's positive button.</summary>
    public static void PressPositiveButton()
    {
        if (ShownAlert == null)
        {
            throw new InvalidOperationException("No alert is shown.");
        }
        PressAlertButton(ShownAlert.PositiveButton);
    }

    /// <summary>For the host's part: presses the shown alert's negative button.</summary>
    public static void PressNegativeButton()
    {
        if (ShownAlert == null)
        {
            throw new InvalidOperationException("No alert is shown.");
        }
        PressAlertButton(ShownAlert.NegativeButton);
    }
}
