/*
 * Exercises the Discover flow on a launched app that EngineHost steps frame by frame. The helpers
 * build each scene piece by hand. LaunchAs starts a fresh app and sets the market, Popup wires a
 * popup's canvas, localized body and sprite arrays, Sign puts an unlock handler on a trackable,
 * and Scan toggles that trackable's status. Each test registers scene builders or adds components
 * directly, then calls Settle before it scans anything. Between steps, unlock state lives in
 * PlayerPrefs and in static fields of DiscoverManager, GalleniaCache and LocalizationManager.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Vuforia;
using Xunit;
using C = CharacterNavManager.CHARACTER;
using L = LocalizationManager.LOCALE;

namespace Tests.Jobs
{
	// Scanning a sign in Discover unlocks a character or an extra.
	public class DiscoverTests
	{
		// A launched app on the given market (the locale is set after the US tables load).
		internal static void LaunchAs(L locale)
		{
			// Fresh runs before Launch so every test starts from cleared state, and RunUntil fails
			// the assertion if MainMenu has not loaded within 300 frames.
			AppHost.Fresh();
			AppHost.Launch();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu", 300));
			// The launch itself runs on US tables; only lookups made after this line see the
			// chosen market.
			SetLocale(locale);
			// The scenes read lastLevel to learn where the visit came from; the VR test sets
			// "360VR-Menu" here instead to open on the VR section.
			GalleniaCache.lastLevel = "MainMenu";
		}

		// A popup as the scene holds it: a canvas with a localized body, hero image, banner, arrows, sprites.
		internal static T Popup<T>(string name, PopupController.POPUP_TYPE type, string key) where T : PopupController
		{
			var p = AppHost.Add<T>(name);
			p.popupType = type;
			// The canvas is a child of the popup, and its active state is what the tests treat as
			// the popup being open.
			p.canvas = new GameObject(name + "Canvas");
			p.canvas.transform.SetParent(p.transform, false);
			p.body = AppHost.Add<Text>("Body", p.canvas.transform);
			// The label points at the body, so the tests read body.text for the localized result,
			// e.g. "You unlocked Black Widow!" for key "unlocked_body".
			var lt = p.body.gameObject.AddComponent<LocalizedText>();
			lt.label = p.body; lt.stringKey = key; lt.keyType = LocalizationManager.KEY_TYPE.POPUP_SPECIAL;
			p.heroImage = AppHost.Add<Image>("Hero", p.canvas.transform);
			p.bannerText = AppHost.Add<Text>("Banner", p.canvas.transform);
			// The banner is the banner text's own object, so the banner assertion checks that
			// object's active flag.
			p.banner = p.bannerText.gameObject;
			// Index 1 is the right arrow, which the first test expects to be shown after an
			// unlock.
			p.arrowButtons = new[] { new GameObject("Left"), new GameObject("Right") };
			// Reflection fills every public Sprite[] field of T with two sprites named after the
			// field plus 0 or 1, e.g. blackwidowSprites gets "blackwidowSprites0" and
			// "blackwidowSprites1"; the tests identify the shown image by these names.
			foreach (FieldInfo f in typeof(T).GetFields().Where(f => f.FieldType == typeof(Sprite[])))
				f.SetValue(p, new[] { Sprite.Placeholder(f.Name + 0), Sprite.Placeholder(f.Name + 1) });
			return p;
		}

		// The popups are authored open and close once their text has set up: a LocalizedText that first
		// starts while its popup opens refills "%%" a frame after PopupController put the name in.
		internal static void Settle(params PopupController[] popups)
		{
			// Two frames cover the LocalizedText start and its refill; only UNLOCKED popups are
			// then closed, so the tracker stays open.
			EngineHost.Step(2);
			foreach (PopupController p in popups) if (p.popupType == PopupController.POPUP_TYPE.UNLOCKED) p.TogglePopUp(false);
		}

		/// <summary>
		/// Builds objects named Nav0 to Nav(n-1), each with a Toggle, so tests can read isOn,
		/// activeSelf and localScale; the US manager takes 11 and the AUS manager 2.
		/// </summary>
		static GameObject[] NavButtons(int n) => Enumerable.Range(0, n).Select(i => new GameObject("Nav" + i, typeof(RectTransform), typeof(Toggle))).ToArray();

		/// <summary>
		/// The caller sets the handler's fields through set before the trackable is returned, so
		/// they are in place before any scan.
		/// </summary>
		static TrackableBehaviour Sign<T>(Action<T> set) where T : MonoBehaviour
		{
			var t = AppHost.Add<TrackableBehaviour>("Sign");
			set(t.gameObject.AddComponent<T>());
			return t;
		}

		/// <summary>
		/// alt defaults to NONE; the VR sign pairs AVENGERS with ALT_UNLOCK.VR.
		/// </summary>
		static TrackableBehaviour Sign(C c, DiscoverManager.ALT_UNLOCK alt = DiscoverManager.ALT_UNLOCK.NONE) =>
			Sign<UnlockTrackableEventHandler>(h => { h.character = c; h.alternate = alt; });

		static void Scan(TrackableBehaviour sign)
		{
			sign.SetStatus(TrackableBehaviour.Status.TRACKED);
			// Four frames give the handlers time to react; setting NOT_FOUND afterwards means the
			// next scan again starts from a lost sign.
			EngineHost.Step(4);
			sign.SetStatus(TrackableBehaviour.Status.NOT_FOUND);
		}

		static DiscoverManager BuildUs()
		{
			var m = AppHost.Add<DiscoverManager>("DiscoverManager");
			m.navBg = AppHost.Add<Image>("NavBg");
			m.trackerController = Popup<PopupController>("Tracker", PopupController.POPUP_TYPE.TRACKER, "scanSign_discover");
			m.unlockedController = Popup<PopupController>("Unlocked", PopupController.POPUP_TYPE.UNLOCKED, "unlocked_body");
			m.nothingToUnlockPrefab = EngineHost.NewPrefab("NothingToUnlock");
			m.navButtons = NavButtons(11);
			return m;
		}

		static void Dismiss(PopupController p)
		{
			// The Button routes TapToDismiss through a real pointer click, so dismissal takes the
			// same event path as a tap.
			p.canvas.AddComponent<Button>().onClick.AddListener(p.TapToDismiss);
			ExecuteEvents.Execute(p.canvas, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		}

		[Fact]
		public void UsScanOfTheLookedForSignSavesTheFlagShowsThePopupAndRemovesTheButton()
		{
			LaunchAs(L.US);
			Parse.ParseClient.DataFolder = AppHost.NewFolder("parse"); // an empty backend: the cache goes online
			DiscoverManager m = null;
			TrackableBehaviour widow = null, thor = null;
			VuforiaLicenseChecker licence = null;
			// m is set only by the Discover_US builder, so the wait below also checks that loading
			// Discover leads on to the US scene for this locale.
			EngineHost.Scenes["Discover"] = () =>
			{
				AppHost.Add<DiscoverSceneLoader>("Loader");
				licence = AppHost.Add<VuforiaLicenseChecker>("ARCamera");
				AppHost.Add<GalleniaCache>("Cache");
			};
			EngineHost.Scenes["Discover_US"] = () => { m = BuildUs(); widow = Sign(C.BLACKWIDOW); thor = Sign(C.THOR); };
			Application.LoadLevel("Discover");
			// Waits up to 60 frames for the tracker text to name Black Widow, the character looked
			// for on an empty save.
			Assert.True(EngineHost.RunUntil(() => m != null && m.trackerController.body.text.Contains("Black Widow"), 60));
			Settle(m.unlockedController);
			Assert.Equal(C.BLACKWIDOW, DiscoverManager.currentCharacter);
			Assert.True(m.navButtons[0].GetComponent<Toggle>().isOn);
			// The licence check ends by saving its flag in PlayerPrefs, which is allowed up to 600
			// frames; the key is then still the value read here and is not accepted.
			Assert.True(EngineHost.RunUntil(() => PlayerPrefs.GetInt("VuforiaLicenseChecked") == 1, 600));
			Assert.Equal("YOUR_VUFORIA_LICENSE_KEY", licence.AppLicenseKey);
			Assert.False(licence.LicenseAccepted);

			Scan(thor);
			// Summing both flags checks at once that scanning Thor while Black Widow is looked for
			// saves nothing.
			Assert.Equal(0, PlayerPrefs.GetInt("THOR") + PlayerPrefs.GetInt("BLACKWIDOW"));
			Assert.True(m.trackerController.canvas.activeSelf && !m.unlockedController.canvas.activeSelf);
			Scan(widow);
			Assert.Equal(1, PlayerPrefs.GetInt("BLACKWIDOW"));
			// The text arrives within 10 frames of the scan, because the unlock popup fills in its
			// body after opening.
			Assert.True(EngineHost.RunUntil(() => m.unlockedController.body.text == "You unlocked Black Widow!", 10));
			Assert.Equal("blackwidowSprites0", m.unlockedController.heroImage.sprite.name);
			Assert.True(!m.trackerController.canvas.activeSelf && !m.unlockedController.banner.activeSelf && m.unlockedController.arrowButtons[1].activeSelf);
			EngineHost.RunFor(1f);
			Assert.True(m.navButtons[0].activeSelf);

			Dismiss(m.unlockedController);
			float peak = 0;
			// Records the largest x scale on each frame until the button hides; a peak above 1.05
			// and an end below 0.5 mean it grows and then shrinks before hiding.
			Assert.True(EngineHost.RunUntil(() => { peak = Math.Max(peak, m.navButtons[0].transform.localScale.x); return !m.navButtons[0].activeSelf; }, 120));
			Assert.True(peak > 1.05f && m.navButtons[0].transform.localScale.x < 0.5f);
			// EngineHost collects exceptions raised during stepping; an empty list means none
			// occurred anywhere in the flow.
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void VrSignUnlocksVr_LastUnlockBringsTheNotice()
		{
			LaunchAs(L.US);
			// With every character but Black Widow unlocked, plus the comic, Black Widow and VR
			// are the only locked items.
			foreach (C c in new[] { C.HAWKEYE, C.THOR, C.CAPTAINAMERICA, C.IRONMAN, C.VISION, C.HULK, C.HULKBUSTER, C.ULTRON })
				PlayerPrefs.SetInt(c.ToString(), 1);
			PlayerPrefs.SetInt("COMIC", 1);
			DiscoverManager m = null;
			TrackableBehaviour widow = null, vr = null;
			EngineHost.Scenes["Discover_US"] = () => { m = BuildUs(); widow = Sign(C.BLACKWIDOW); vr = Sign(C.AVENGERS, DiscoverManager.ALT_UNLOCK.VR); };
			// Coming from the VR menu makes the scene open on the VR section, which sets
			// alternateSelection and toggles nav button 9.
			GalleniaCache.lastLevel = "360VR-Menu";
			EngineHost.LoadLevelNow("Discover_US");
			Settle(m.unlockedController);
			Assert.Equal(DiscoverManager.ALT_UNLOCK.VR, DiscoverManager.alternateSelection);
			Assert.True(m.navButtons[9].GetComponent<Toggle>().isOn);
			// With this save, buttons 0 and 9 stay shown while 2 and 10 are hidden.
			Assert.True(!m.navButtons[2].activeSelf && m.navButtons[0].activeSelf && m.navButtons[9].activeSelf && !m.navButtons[10].activeSelf);

			Scan(widow);
			// The Black Widow sign saves nothing while the VR section is selected.
			Assert.Equal(0, PlayerPrefs.GetInt("BLACKWIDOW"));
			Scan(vr);
			Assert.Equal(1, PlayerPrefs.GetInt("VR"));
			Assert.True(EngineHost.RunUntil(() => m.unlockedController.body.text == "You unlocked the 360 VR experience!", 10));
			Assert.Equal("vrSprites0", m.unlockedController.heroImage.sprite.name);
			Dismiss(m.unlockedController);
			EngineHost.RunFor(1f);
			// After dismissal the VR button hides, and no notice appears because Black Widow is
			// still locked.
			Assert.False(m.navButtons[9].activeSelf);
			Assert.Null(GameObject.Find("NothingToUnlock(Clone)"));

			// Coming from the main menu reselects Black Widow; scanning her unlocks the last item,
			// and Unity names the prefab copy "NothingToUnlock(Clone)".
			GalleniaCache.lastLevel = "MainMenu";
			EngineHost.LoadLevelNow("Discover_US");
			Settle(m.unlockedController);
			Assert.Equal(C.BLACKWIDOW, DiscoverManager.currentCharacter);
			Scan(widow);
			Dismiss(m.unlockedController);
			EngineHost.RunFor(1f);
			Assert.NotNull(GameObject.Find("NothingToUnlock(Clone)"));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void LockedContentRules()
		{
			LaunchAs(L.US);
			// AVENGERS counts as unlocked on an empty save, while THOR does not.
			Assert.True(LockedContentManager.IsCharacterUnlocked(C.AVENGERS));
			Assert.False(LockedContentManager.IsCharacterUnlocked(C.THOR));
			// The first nine CHARACTER values are saved under their enum names.
			for (int i = 0; i < 9; i++) PlayerPrefs.SetInt(((C)i).ToString(), 1);
			PlayerPrefs.SetInt("COMIC", 1);
			Assert.False(LockedContentManager.DidUnlockAll()); // US also needs VR
			SetLocale(L.CAN_EN);
			Assert.True(LockedContentManager.DidUnlockAll());
			PlayerPrefs.SetInt("COMIC", 0);
			Assert.False(LockedContentManager.DidUnlockAll()); // Canada needs the comic
			SetLocale(L.AUS);
			// AUS accepts the nine characters with neither the comic nor VR.
			Assert.True(LockedContentManager.DidUnlockAll());

			// The Mexico checks start from an empty save.
			PlayerPrefs.DeleteAll();
			SetLocale(L.MEX);
			foreach (C c in Enumerable.Range(0, 9).Select(i => (C)i))
				Assert.Equal(DateTime.Now >= LockedContentManager.GetMexicoReleaseDate(c), LockedContentManager.IsCharacterReleased(c));
			var mex = Popup<MexicoPopupController>("MexPopup", PopupController.POPUP_TYPE.TRACKER, "scanSign_discover");
			mex.heroBottomImage = AppHost.Add<Image>("Bottom", mex.canvas.transform);
			EngineHost.Step(2);
			mex.SetCharacter(C.THOR);
			mex.ScrollRight();
			// Popup filled both thorSprites and thorBottomSprites by reflection, so one scroll
			// moves the top and bottom images together to index 1, and ScrollLeft returns both to
			// 0.
			Assert.Equal(("thorSprites1", "thorBottomSprites1"), (mex.heroImage.sprite.name, mex.heroBottomImage.sprite.name));
			mex.ScrollLeft();
			Assert.Equal(("thorSprites0", "thorBottomSprites0"), (mex.heroImage.sprite.name, mex.heroBottomImage.sprite.name));

			GalleniaCache.SecretReleaseEnable = true;
			// With the secret release on, content counts as unlocked even on the empty save; the
			// flag is static, so it is switched off again.
			Assert.True(LockedContentManager.IsCharacterUnlocked(C.THOR) && LockedContentManager.IsSectionUnlocked(DiscoverManager.ALT_UNLOCK.VR) && LockedContentManager.DidUnlockAll());
			GalleniaCache.SecretReleaseEnable = false;
		}

		/// <summary>
		/// Writes the non-public _appLocale field on the singleton; if the field is not found,
		/// GetField returns null and SetValue throws a NullReferenceException.
		/// </summary>
		static void SetLocale(L locale) =>
			typeof(LocalizationManager).GetField("_appLocale", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(LocalizationManager.Instance, locale);

		[Fact]
		public void AusSharedSignUnlocksAllNineAndTheComicSignUnlocksTheComic()
		{
			LaunchAs(L.AUS);
			// The AUS manager is built directly with no scene loader and has only two nav buttons.
			var m = AppHost.Add<DiscoverManagerAUS>("DiscoverManagerAUS");
			m.unlockedController = Popup<PopupController>("Unlocked", PopupController.POPUP_TYPE.UNLOCKED, "unlocked_body");
			m.trackerPopup = new GameObject("Tracker");
			m.trackerImage = AppHost.Add<Image>("TrackerImage");
			m.scanText = AppHost.Add<Text>("ScanText");
			m.allCharactersTracker = Sprite.Placeholder("all"); m.englishComicTracker = Sprite.Placeholder("en"); m.frenchComicTracker = Sprite.Placeholder("fr");
			m.nothingToUnlockPrefab = EngineHost.NewPrefab("NothingToUnlock");
			m.navButtons = NavButtons(2);
			// Both signs use the same handler type and differ only in alternate.
			var shared = Sign<SharedUnlockTrackableEventHandler>(h => h.alternate = DiscoverManagerAUS.ALT_UNLOCK.ALLCHARACTERS);
			var comic = Sign<SharedUnlockTrackableEventHandler>(h => h.alternate = DiscoverManagerAUS.ALT_UNLOCK.COMIC);
			Settle(m.unlockedController);
			Assert.True(m.navButtons[0].activeSelf);

			Scan(shared);
			// One scan of the shared sign saves all nine character flags and closes the tracker.
			Assert.All(Enumerable.Range(0, 9), i => Assert.Equal(1, PlayerPrefs.GetInt(((C)i).ToString())));
			Assert.False(m.trackerPopup.activeSelf);
			Assert.True(EngineHost.RunUntil(() => m.unlockedController.body.text == "You unlocked Iron Man!", 10));
			Dismiss(m.unlockedController);
			EngineHost.RunFor(1f);
			Assert.False(m.navButtons[0].activeSelf);
			// Exactly one notice copy must exist, since AUS counts everything as unlocked without
			// the comic.
			Assert.Single(GameObject.FindObjectsOfType<GameObject>(), g => g.name == "NothingToUnlock(Clone)"); // AUS needs no comic for all

			m.ShowComicTracker();
			// ShowComicTracker swaps in the English comic sign and its scan prompt.
			Assert.Equal("en", m.trackerImage.sprite.name);
			Assert.Equal("Scan the sign to unlock the comic.", m.scanText.text);
			Scan(comic);
			Assert.Equal(1, PlayerPrefs.GetInt("COMIC"));
			Assert.True(EngineHost.RunUntil(() => m.unlockedController.body.text == "You unlocked the comic!", 10));
			Assert.Equal("comicSprites0", m.unlockedController.heroImage.sprite.name);
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
