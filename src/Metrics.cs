using UnityEngine;
using System.Collections.Generic;

/* 
 * Basic metric setup that handles keyed apps
 */
public class Metrics : MonoBehaviour
{
		//set based on the app locale
		private string ANDROID_KEY = string.Empty;
		
		#region Legacy metric key code
		// IOS keys - unused
		private const string IOS_KEY_CANADA_ENG = "YOUR_FLURRY_IOS_KEY_CANADA_ENG";
		private const string IOS_KEY_CANADA_FRE = "YOUR_FLURRY_IOS_KEY_CANADA_FRE";
		private const string IOS_KEY_US = "YOUR_FLURRY_IOS_KEY_US";
		private const string IOS_KEY_MEXICO = "YOUR_FLURRY_IOS_KEY_MEXICO";
		private const string IOS_KEY_AUS = "YOUR_FLURRY_IOS_KEY_AUS";
		
		// Android keys
		private const string ANDROID_KEY_CANADA_ENG = "YOUR_FLURRY_ANDROID_KEY_CANADA_ENG";
		private const string ANDROID_KEY_CANADA_FRE = "YOUR_FLURRY_ANDROID_KEY_CANADA_FRE";
		private const string ANDROID_KEY_US = "YOUR_FLURRY_ANDROID_KEY_US";
		private const string ANDROID_KEY_MEXICO = "YOUR_FLURRY_ANDROID_KEY_MEXICO";
		private const string ANDROID_KEY_AUS = "YOUR_FLURRY_ANDROID_KEY_AUS";
		#endregion
		
		//tracking mechanism for timed events where people forget to turn off the timer
		private List<string> createdTimedEvents;
		
		/// <summary>
		/// If no Metrics exists yet, Instance finds or creates a GameObject named "Metrics", so
		/// callers always get an instance back.
		/// </summary>
		private static Metrics _instance = null;
		public static Metrics Instance 
		{
				get 
				{
						if (_instance == null) 
						{
								//set up object if missing (if this occurs it will happen during load of application)
				var _instanceObject = GameObject.Find ("Metrics");
								if (_instanceObject == null) 
								{
										_instanceObject = new GameObject ("Metrics");
										_instanceObject.AddComponent<Metrics> ();
								}
				
								_instance = _instanceObject.GetComponent<Metrics> ();
						}
						return _instance;
				}
		}
		
		void Awake()
		{
				_instance = this;
				//persist through scenes
				DontDestroyOnLoad (gameObject);
				//localize if needed
				InitFromConfig ();
		}
		
		void InitFromConfig()
		{
				createdTimedEvents = new List<string> ();
		
		// Needs LocalizationManager to have read the locale first; a locale of NONE leaves the key
		// empty.
		if (LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.MEX) {
			ANDROID_KEY = ANDROID_KEY_MEXICO;
			Debug.Log ("Set to Mexico");
		} else if (LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.CAN_EN) {
			ANDROID_KEY = ANDROID_KEY_CANADA_ENG;
			Debug.Log ("Set to Canada English");
		} else if (LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.CAN_FR) {
			ANDROID_KEY = ANDROID_KEY_CANADA_FRE;
			Debug.Log ("Set to Canada French");
		} else if (LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.US) {
			ANDROID_KEY = ANDROID_KEY_US;
			Debug.Log ("Set to US");
		} else if (LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.AUS) {
			ANDROID_KEY = ANDROID_KEY_AUS;
			Debug.Log ("Set to AUS");
		}
		
		// A 60000 ms continue-session window means resuming within a minute carries on the same
		// analytics session.
		FlurryAndroid.setContinueSessionMillis (60000);
		FlurryAndroid.onStartSession (ANDROID_KEY, false, false);
				}
		
		#region Legacy pause codes
		void OnApplicationPause(bool paused)
		{
				//under Flurry you have to restart the session explicity outside of a one-time deal, 
		//or if you are inside a 2min timeout threshold
		if (!paused) 
				{
						FlurryAndroid.onStartSession (ANDROID_KEY, false, false);
				}
		}
		#endregion
		
		/* External interface for logging key-only key metrics (name value pairs possible, 
		 * just not utilized as of current*/
		public static void Event(string eventName)
		{
				Instance.NormalEvent (eventName);
		}
		
		/* External interface for logging time-piared metric. Call the same key twice 
		 * to stop the timed event */
		public static void TimedEvent(string eventName)
		{
				bool _timedEventHasPair = false;
				// Pairing ignores case, so "Intro" and "intro" open and close the same timer,
				// while the original casing is what gets sent to Flurry.
				if (Instance.createdTimedEvents.Contains (eventName.ToLower ())) 
				{
						//close
			_timedEventHasPair = true;	
				}
		
		if (_timedEventHasPair) 
				{
						//close pairing
			Instance.createdTimedEvents.Remove (eventName.ToLower ());
						FlurryAndroid.endTimedEvent (eventName);
				} else 
				{
						Instance.createdTimedEvents.Add (eventName.ToLower ());
						FlurryAndroid.logEvent (eventName, true);
				}
		
				Debug.Log ("Logging timed event: " + eventName);
				Debug.Log ("Timed events: " + Instance.createdTimedEvents.Count);
		}
		
		//Use Flurry (cross-platform) for tracking events
		void NormalEvent(string eventName)
		{
				FlurryAndroid.logEvent (eventName, false);
				Debug.Log ("Logging untimed event: " + eventName);
		}
}
