/*
 * Holds private string constants for platform keys, grouped by region suffix, with iOS keys and
 * secrets and Android keys. Start has an empty body.
 */
using UnityEngine;

public class PushNotifications : MonoBehaviour {

  private const string IOS_KEY_CANADA_ENG = "YOUR_IOS_KEY_CANADA_ENG";
  private const string IOS_KEY_CANADA_FRE = "YOUR_IOS_KEY_CANADA_FRE";
  private const string IOS_KEY_US = "YOUR_IOS_KEY_US";
  private const string IOS_KEY_MEXICO = "YOUR_IOS_KEY_MEXICO";
  private const string IOS_KEY_AUS = "YOUR_IOS_KEY_AUS";

  /// <summary>
  /// Each secret shares its region suffix with the matching iOS key above.
  /// </summary>
  private const string IOS_SECRET_CANADA_ENG = "YOUR_IOS_SECRET_CANADA_ENG";
  private const string IOS_SECRET_CANADA_FRE = "YOUR_IOS_SECRET_CANADA_FRE";
  private const string IOS_SECRET_US = "YOUR_IOS_SECRET_US";
  private const string IOS_SECRET_MEXICO = "YOUR_IOS_SECRET_MEXICO";
  private const string IOS_SECRET_AUS = "YOUR_IOS_SECRET_AUS";

  private const string ANDROID_KEY_CANADA_ENG = "";
  private const string ANDROID_KEY_CANADA_FRE = "";
  private const string ANDROID_KEY_US = "";
  private const string ANDROID_KEY_MEXICO = "";
  private const string ANDROID_KEY_AUS = "";

  // Use this for initialization
  void Start ()
  {
  
  }
}
