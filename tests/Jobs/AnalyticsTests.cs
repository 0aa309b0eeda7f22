/*
 * Launches the app to MainMenu and checks the calls recorded by FlurryAndroid and
 * AndroidJavaObject. The tests cover events from scene components and Metrics, timed events paired
 * by name, share requests and the plug-in's replies, a new session after a pause, and the session
 * key chosen per market. Each test starts with AppHost.Fresh. The recorded-call lists are cleared
 * before each compared block, so the assertions see only that block's calls.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Jobs
{
	// Analytics events through Metrics and the share sheet through NativeSharing.
	public class AnalyticsTests
	{
		/// <summary>
		/// Checked with StartsWith against the recorded className, so any class name that begins
		/// with this string passes.
		/// </summary>
		const string Plugin = "com.addispatch.socialsharing_plugin.SocialSharing_Activity";

		/// <summary>
		/// Renders each recorded call as a string so that whole sequences can be compared with
		/// Assert.Equal. The list keeps growing until it is cleared.
		/// </summary>
		static string[] Flurry() => FlurryAndroid.Calls.Select(c => c.ToString()).ToArray();

		static void LaunchToMainMenu()
		{
			AppHost.Launch();
			// RunUntil returns whether the condition was met within the bound. Asserting it makes
			// a launch that never reaches MainMenu fail here.
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu", 300));
		}

		[Fact]
		public void EventsAndTimedPairLoggedThroughMetrics_ShareReportedBack_PauseRestartsSession()
		{
			AppHost.Fresh();
			GameObject button = null;
			// Registered before the launch so that loading MainMenu builds these objects; button
			// is captured for the presses below.
			EngineHost.Scenes["MainMenu"] = () =>
			{
				new GameObject("MainMenu Opened").AddComponent<FlurryEventOnLoad>();
				button = new GameObject("TermsButton");
				button.AddComponent<FlurryEventOnPress>().eventName = "Terms";
				new GameObject("ShareTracker").AddComponent<FlurryEventOnShare>();
			};
			LaunchToMainMenu();
			// The expected list has "MainMenu Opened" ahead of the timed events, so this step must
			// come before them.
			EngineHost.Step();
			Metrics.TimedEvent("Intro");
			// A different case closes the "Intro" timed event, giving endTimedEvent("intro") with
			// the closing spelling.
			Metrics.TimedEvent("intro");
			button.SendMessage("OnPress", true);
			// A press followed by a release yields a single logEvent("Terms").
			button.SendMessage("OnPress", false);
			Assert.Equal(new[]
			{
				"setContinueSessionMillis(60000)", "onStartSession(\"YOUR_FLURRY_ANDROID_KEY_US\", False, False)",
				"logEvent(\"MainMenu Opened\", False)", "logEvent(\"Intro\", True)", "endTimedEvent(\"intro\")", "logEvent(\"Terms\", False)",
			}, Flurry());

			// Cleared so that the Flurry check after the share replies sees only logEvent("Mail").
			FlurryAndroid.Calls.Clear();
			string picture = Path.Combine(Application.persistentDataPath, "photo.png");
			NativeSharing.Instance.Share_Picture_WithCaption_AndTitle(picture, "Look", "Subject");
			var call = AndroidJavaObject.Calls.Last();
			Assert.StartsWith(Plugin, call.className);
			Assert.Equal("Present_SharingMenu_WithPictureAndText", call.method);
			Assert.Equal(new object[] { picture, "Look", "Subject" }, call.args);
			NativeSharing.Instance.Share_With_Text("Hello", "Subject");
			call = AndroidJavaObject.Calls.Last();
			Assert.Equal("Share_Text", call.method);
			Assert.Equal(new object[] { "Hello", "Subject" }, call.args);

			// SharedSuccess and SharedFailed are static events, so the handlers are attached to
			// the class rather than to an instance.
			string succeeded = null, failed = null;
			NativeSharing.SharedSuccess += s => succeeded = s;
			NativeSharing.SharedFailed += s => failed = s;
			// The plug-in answers through a message to the NativeSharing object.
			GameObject.Find("NativeSharing").SendMessage("Action_Succeeded", "Mail");
			GameObject.Find("NativeSharing").SendMessage("Action_Failed", "Facebook");
			Assert.Equal(("Mail", "Facebook"), (succeeded, failed));
			// Only the success is logged: "Mail" appears and "Facebook" does not.
			Assert.Equal(new[] { "logEvent(\"Mail\", False)" }, Flurry());

			// Metrics is kept across levels; only coming back from a pause starts the session again.
			Application.LoadLevel("Characters");
			EngineHost.Step(2);
			FlurryAndroid.Calls.Clear();
			GameObject metrics = GameObject.Find("Metrics");
			// A pause followed by a resume yields a new onStartSession with the same key.
			metrics.SendMessage("OnApplicationPause", true);
			metrics.SendMessage("OnApplicationPause", false);
			Metrics.Event("Characters");
			Assert.Equal(new[] { "onStartSession(\"YOUR_FLURRY_ANDROID_KEY_US\", False, False)", "logEvent(\"Characters\", False)" }, Flurry());
			// After the level change there is still exactly one Metrics object.
			Assert.Single(Object.FindObjectsOfType<Metrics>());
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TimedEventsPairByNameIgnoringCase()
		{
			AppHost.Fresh();
			LaunchToMainMenu();
			// The first event starts the session, which puts setContinueSessionMillis and
			// onStartSession first. Logging it before Clear leaves only the timed calls to
			// compare.
			Metrics.Event("warm up");
			FlurryAndroid.Calls.Clear();
			// Trace: Intro opens, INTRO closes it, Intro reopens, Outro opens, intro closes Intro,
			// outro closes Outro. Two open names are tracked separately.
			foreach (string name in new[] { "Intro", "INTRO", "Intro", "Outro", "intro", "outro" })
				Metrics.TimedEvent(name);
			Assert.Equal(new[]
			{
				"logEvent(\"Intro\", True)", "endTimedEvent(\"INTRO\")", "logEvent(\"Intro\", True)",
				"logEvent(\"Outro\", True)", "endTimedEvent(\"intro\")", "endTimedEvent(\"outro\")",
			}, Flurry());
		}

		[Theory]
		[InlineData("CAN_EN", "YOUR_FLURRY_ANDROID_KEY_CANADA_ENG")]
		[InlineData("CAN_FR", "YOUR_FLURRY_ANDROID_KEY_CANADA_FRE")]
		[InlineData("MEX", "YOUR_FLURRY_ANDROID_KEY_MEXICO")]
		[InlineData("AUS", "YOUR_FLURRY_ANDROID_KEY_AUS")]
		public void SessionStartsWithTheMarketsKey(string market, string key)
		{
			string persistent = AppHost.Fresh();
			LaunchToMainMenu();
			// The market's build ships its locale and the locale's own tables.
			string assets = Path.Combine(persistent, "VStreamingAssets");
			// The market becomes the locale, and the US tables are copied under the market's name
			// so that the localization lookups find them.
			File.WriteAllText(Path.Combine(assets, "AppLocale.txt"), market + "\n");
			foreach (string table in new[] { "CharacterText_", "BundleVersions_" })
				File.Copy(Path.Combine(assets, "Localization", table + "US.txt"), Path.Combine(assets, "Localization", table + market + ".txt"));
			// Relaunched so that the new locale is read at start-up.
			AppHost.Relaunch();
			LaunchToMainMenu();
			FlurryAndroid.Calls.Clear();
			Metrics.Event("Start");
			// Index 1 because index 0 is setContinueSessionMillis(60000).
			Assert.Equal("onStartSession(\"" + key + "\", False, False)", Flurry()[1]);
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
