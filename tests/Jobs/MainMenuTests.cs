using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WebServer;
using Xunit;

namespace Tests.Jobs
{
	// The main menu, scene loading with the Comic bundle prompt, and the navigation helpers.
	public class MainMenuTests : IDisposable
	{
		/// <summary>
		/// Created only on a fresh launch and kept across a relaunch, so BundleRequests counts
		/// bundle requests over both launches of a test.
		/// </summary>
		StandInServer server;
		MainMenuNavManager menu;
		/// <summary>
		/// BuildMenu sets these each time MainMenu is built, so after a relaunch they refer to the
		/// newest menu's objects.
		/// </summary>
		GameObject hiddenForUS, downloading;
		Text downloadingText;
		RectTransform arrow;

		public void Dispose()
		{
			server?.Dispose();
			// Clearing the data folder keeps a later test from reading this test's Parse folder.
			Parse.ParseClient.DataFolder = null;
		}

		/// <summary>
		/// Every object gets a RectTransform so UI components can be added to it. SetParent with
		/// false keeps local layout, and an inactive object can be built before a test expects it
		/// to appear.
		/// </summary>
		static GameObject Go(string name, Transform parent = null, bool active = true)
		{
			var g = new GameObject(name, typeof(RectTransform));
			if (parent != null) g.transform.SetParent(parent, false);
			g.SetActive(active);
			return g;
		}

		/// <summary>
		/// The label's text is not set here. Assertions on it depend on the LocalizedText lookup of
		/// the key in the POPUP key table.
		/// </summary>
		static Text Localized(Transform parent, string key)
		{
			var label = Go("Text", parent).AddComponent<Text>();
			var lt = label.gameObject.AddComponent<LocalizedText>();
			lt.label = label; lt.stringKey = key; lt.keyType = LocalizationManager.KEY_TYPE.POPUP;
			return label;
		}

		/// <summary>
		/// The prefab is named after the key. Instantiated copies get Unity's "(Clone)" suffix,
		/// which is how the tests find a shown popup by name.
		/// </summary>
		static GameObject Popup(string key)
		{
			var p = EngineHost.NewPrefab(key);
			Localized(p.transform, key);
			p.AddComponent<DismissPopup>();
			return p;
		}

		static Canvas Splash()
		{
			var s = Go("Splash").AddComponent<LoadingSplashScreen>();
			// The Canvas is both stored on the splash and returned, so a test can watch the splash
			// switch it off.
			return s.canvas = s.gameObject.AddComponent<Canvas>();
		}

		void BuildMenu()
		{
			Splash();
			var root = Go("Menu");
			menu = root.AddComponent<MainMenuNavManager>();
			hiddenForUS = Go("PhotoOpButton", root.transform);
			// Only the US list holds an object; the other locale lists are empty arrays rather
			// than null. Under the US launch, the first test expects this button to be hidden.
			menu.hideForUS = new[] { hiddenForUS };
			menu.hideForCan = menu.hideForMexico = menu.hideForAus = new GameObject[0];
			menu.labels = new Text[0];
			menu.loadingGroup = Go("Loading", root.transform, false);
			menu.loadingGroup.AddComponent<LoadingTimeOut>();
			Go("Spinner", menu.loadingGroup.transform).AddComponent<LoadingSpinner>();
			// Sets the four public newContent_ fields by name through reflection, each as an
			// inactive child of the menu.
			foreach (string mark in new[] { "media", "characters", "suitUp", "photoOpp" })
				typeof(MainMenuNavManager).GetField("newContent_" + mark).SetValue(menu, Go(mark, root.transform, false));
			// The first test expects this indicator's scale to settle at Vector3.one within a
			// second of running.
			menu.newContent_media.AddComponent<NewIndicatorAppear>();

			// GetComponent is used rather than AddComponent, so this step needs a SceneDownloader
			// to already be on the object that received MainMenuNavManager; without one the next
			// line throws.
			var sd = root.GetComponent<SceneDownloader>();
			sd.dataConnectionPrefab = Popup("noConnection_body");
			sd.downloadPrefab = Popup("download_body");
			var controller = sd.downloadPrefab.AddComponent<DownloadPopupController>();
			// The body is the localized label under the download prefab; passing true also finds
			// it while the prefab is inactive.
			controller.body = sd.downloadPrefab.GetComponentInChildren<Text>(true);
			downloading = sd.downloadingGroup = Go("Downloading", root.transform, false);
			downloadingText = sd.downloadingText = Localized(downloading.transform, "downloading");
			// The cast holds because Go always adds a RectTransform, which Image then uses as its
			// transform.
			arrow = (RectTransform)Go("Arrow", downloading.transform).AddComponent<Image>().transform;
			arrow.gameObject.AddComponent<DownloadingAnimation>();
		}

		/// <summary>Launches on the current persistent folder and waits on the menu for the cache's sync.</summary>
		void LaunchToMenu(bool fresh)
		{
			if (fresh)
			{
				AppHost.Fresh();
				string data = AppHost.NewFolder("j3");
				Directory.CreateDirectory(Path.Combine(data, "files"));
				// 64 KB of bytes from a fixed seed, so every fresh run serves the same bundle
				// content.
				var bundle = new byte[64 * 1024];
				new System.Random(3).NextBytes(bundle);
				File.WriteAllBytes(Path.Combine(data, "files", "Comic.unity3d"), bundle);
				server = StandInServer.Start(data);
				// 64 KB in 4096-byte chunks is 16 chunks, with a 40 ms delay each. The download is
				// slow enough that several progress percentages show on the label.
				server.FileChunkBytes = 4096;
				server.FileChunkDelayMs = 40;
				Parse.ParseClient.DataFolder = AppHost.NewFolder("parse");
			}
			else AppHost.Relaunch();
			EngineHost.MapHosts(server.BaseUrl, "bundles.example");
			EngineHost.Scenes["MainMenu"] = BuildMenu;
			EngineHost.Scenes["Comic"] = () =>
			{
				Splash();
				// The orientation object starts inactive so its field is set before activation
				// runs its Awake and OnEnable; the test then expects LandscapeLeft on screen.
				var o = Go("Orientation", null, false).AddComponent<DeviceOrientation>();
				o.screenOrientation = ScreenOrientation.LandscapeLeft;
				o.gameObject.SetActive(true);
			};
			AppHost.Launch();
			// The wait has a limit of 30000 and fails the test if the menu or the cache sync does
			// not finish in time.
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu" && GalleniaCache.cacheIsDone, 30000));
		}

		/// <summary>
		/// Returns null once the download prompt has been closed and destroyed.
		/// </summary>
		static DownloadPopupController Prompt() => UnityEngine.Object.FindObjectOfType<DownloadPopupController>();
		int BundleRequests => server.Requests.Count(r => r == "GET /Comic.unity3d");

		[Fact]
		public void MenuToComicThroughPromptDownloadAndStoredVersion()
		{
			LaunchToMenu(true);
			Assert.False(hiddenForUS.activeSelf);
			Assert.True(menu.newContent_media.activeSelf && menu.newContent_characters.activeSelf);
			Assert.False(menu.loadingGroup.activeSelf);
			// After one second of frames the new-content indicator on media is expected at full
			// scale.
			EngineHost.RunFor(1f);
			Assert.Equal(Vector3.one, menu.newContent_media.transform.localScale);

			menu.LoadOrDownloadScene("Comic");
			// Four frames let the scene downloader look up the size and bring up the prompt.
			EngineHost.Step(4);
			Assert.Equal("This content needs a download of 12 MB. Download now?", Prompt().body.text);
			Prompt().DownloadNow();
			var seen = new System.Collections.Generic.List<string>();
			float lowest = 0;
			// Each frame records the progress label and the lowest y the arrow reached. The 3 ms
			// sleep lets real time pass for the throttled server between frames. The loop ends
			// when Comic loads, with a limit of 3000.
			Assert.True(EngineHost.RunUntil(() =>
			{
				seen.Add(downloadingText.text);
				// The Unity bool check skips the arrow once it has been destroyed with the
				// downloading group.
				if (arrow) lowest = Math.Min(lowest, arrow.anchoredPosition.y);
				System.Threading.Thread.Sleep(3);
				return Application.loadedLevelName == "Comic";
			}, 3000));
			// "Downloading " is 12 characters, so "Downloading 37%" becomes 37. Distinct texts
			// keep their first-seen order, and at least two values must appear in ascending order.
			int[] percents = seen.Where(t => t.StartsWith("Downloading ") && t.EndsWith("%")).Distinct()
				.Select(t => int.Parse(t.Substring(12).TrimEnd('%'))).ToArray();
			Assert.True(percents.Length >= 2, string.Join(" | ", seen.Distinct()));
			Assert.Equal(percents.OrderBy(p => p), percents);
			Assert.True(lowest < -100, "the downloading arrow moves down on fixed steps");
			// A finished download stores version 1 and the bundle URL under the host name, not the
			// server's own address.
			Assert.Equal(1, PlayerPrefs.GetInt("Comic_Version", -1));
			Assert.Equal("http://bundles.example/Comic.unity3d", PlayerPrefs.GetString("Comic_Url"));
			Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
			Assert.Equal(1, BundleRequests);
			Assert.Empty(EngineHost.Exceptions);

			// Next launch: the stored version equals the table's, so Comic loads from the bundle cache at once.
			LaunchToMenu(false);
			menu.LoadOrDownloadScene("Comic");
			// A limit of 10 allows only a short wait, which is enough only if the scene comes from
			// the local cache.
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Comic", 10));
			Assert.DoesNotContain(EngineHost.Log, l => l.StartsWith("Error: "));
			Assert.Equal(1, BundleRequests);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void OfflineWithoutVersionShowsConnectionPopup_LaterCancels_OtherScenesLoadAtOnce()
		{
			LaunchToMenu(true);
			// Offline with no stored Comic version, the menu is expected to show the no-connection
			// popup instead of the download prompt.
			EngineHost.Reachability = NetworkReachability.NotReachable;
			menu.LoadOrDownloadScene("Comic");
			EngineHost.Step(3);
			var popup = UnityEngine.Object.FindObjectOfType<DismissPopup>();
			Assert.Equal("noConnection_body(Clone)", popup.name);
			Assert.Null(Prompt());
			popup.Dismiss();
			// One frame lets the dismissed popup be destroyed before the check.
			EngineHost.Step();
			Assert.Null(UnityEngine.Object.FindObjectOfType<DismissPopup>());

			EngineHost.Reachability = NetworkReachability.ReachableViaCarrierDataNetwork;
			menu.LoadOrDownloadScene("Comic");
			EngineHost.Step(4);
			// Choosing later closes the prompt; after three seconds nothing has downloaded and no
			// version is stored.
			Prompt().DownloadLater();
			EngineHost.RunFor(3f);
			Assert.Null(Prompt());
			Assert.False(downloading.activeSelf);
			Assert.Equal("MainMenu", Application.loadedLevelName);
			Assert.False(PlayerPrefs.HasKey("Comic_Version"));

			// Loading Characters from the menu is expected to reset lastLevel to MainMenu,
			// whatever level it held before.
			GalleniaCache.lastLevel = "Comic";
			menu.LoadOrDownloadScene("Characters");
			EngineHost.Step();
			Assert.Equal("Characters", Application.loadedLevelName);
			Assert.Equal("MainMenu", GalleniaCache.lastLevel);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TenSecretTapsUnlockButNine_TermsOpenInWebView_LoadingOffAfter15s_BackToTopHidesAtTop()
		{
			LaunchToMenu(true);
			// Nine taps leave the secret release off, and the tenth turns it on.
			for (int i = 0; i < 9; i++) menu.TapSecretButton();
			Assert.False(GalleniaCache.SecretReleaseEnable);
			menu.TapSecretButton();
			Assert.True(GalleniaCache.SecretReleaseEnable);

			EtceteraAndroid.Calls.Clear();
			menu.TOSLink();
			Assert.Equal("http://studio.example/terms", EtceteraAndroid.Calls.Single(c => c.Method == "showWebView").Args[0]);

			// The loading group is expected to switch itself off between 14.5 and 15.5 seconds
			// after it is shown.
			menu.loadingGroup.SetActive(true);
			EngineHost.RunFor(14.5f);
			Assert.True(menu.loadingGroup.activeSelf);
			EngineHost.RunFor(1f);
			Assert.False(menu.loadingGroup.activeSelf);

			var top = Go("Top").AddComponent<Image>();
			var toTop = top.gameObject.AddComponent<BackToTopButton>();
			toTop.scroller = Go("List").AddComponent<ScrollRect>();
			// Starting at 0.2, ScrollToTop is expected to reach 1 within half a second and fade
			// the button's image to alpha 0. Scrolling back to 0.5 shows it again after one frame.
			toTop.scroller.verticalNormalizedPosition = 0.2f;
			EngineHost.Step();
			toTop.ScrollToTop();
			EngineHost.RunFor(0.5f);
			Assert.Equal((1f, 0f), (toTop.scroller.verticalNormalizedPosition, top.color.a));
			toTop.scroller.verticalNormalizedPosition = 0.5f;
			EngineHost.Step();
			Assert.Equal(1f, top.color.a);
		}

		[Fact]
		public void LoadSceneButtonKeepsMenuLevelsAsReturnTarget_BackReturns_NoticeWhenAllUnlocked()
		{
			LaunchToMenu(true);
			Canvas splash = null;
			// Each of the three scenes builds a fresh splash, so splash always refers to the
			// latest one.
			foreach (string level in new[] { "Characters", "Discover", "PhotoOp" }) EngineHost.Scenes[level] = () => splash = Splash();
			var notice = Popup("nothingToUnlock_body");
			LoadSceneButton To(string scene)
			{
				var b = Go("To" + scene).AddComponent<LoadSceneButton>();
				b.sceneToLoad = scene; b.nothingToUnlockPrefab = notice;
				return b;
			}

			// The return target follows where the button was pressed from: Characters from the
			// menu returns to MainMenu, and Discover from Characters returns to Characters.
			// PhotoOp from Discover returns to MainMenu.
			To("Characters").LoadScene();
			EngineHost.Step();
			Assert.Equal(("Characters", "MainMenu"), (Application.loadedLevelName, GalleniaCache.lastLevel));
			To("Discover").LoadScene();
			EngineHost.Step(2);
			Assert.Equal(("Discover", "Characters"), (Application.loadedLevelName, GalleniaCache.lastLevel));
			Assert.True(splash.enabled);
			// The Discover splash is expected to switch off its canvas within 2.1 seconds.
			EngineHost.RunFor(2.1f);
			Assert.False(splash.enabled);
			To("PhotoOp").LoadScene();
			EngineHost.Step();
			Assert.Equal(("PhotoOp", "MainMenu"), (Application.loadedLevelName, GalleniaCache.lastLevel));

			GalleniaCache.lastLevel = "Characters";
			// BackButton loads whatever lastLevel holds.
			Go("Back").AddComponent<BackButton>().GoBack();
			EngineHost.Step();
			Assert.Equal("Characters", Application.loadedLevelName);

			// With every item unlocked, Discover is not loaded: the level stays Characters, and
			// the nothing-to-unlock popup appears instead.
			GalleniaCache.SecretReleaseEnable = true;
			To("Discover").LoadScene();
			EngineHost.Step(2);
			Assert.Equal("Characters", Application.loadedLevelName);
			Assert.NotNull(UnityEngine.Object.FindObjectsOfType<DismissPopup>().SingleOrDefault(p => p.name == "nothingToUnlock_body(Clone)"));
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
