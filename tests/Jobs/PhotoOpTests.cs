/*
 * Tests the photo op scene: picking a hero, tracking his marker, and taking, sharing and clearing
 * a photo, per market. Open launches as a market, selects a hero and the previous level, and sets
 * a 240x320 screen. It registers builders so that loading PhotoOp runs a PhotoOpSceneLoader. Build
 * runs only if the loader loads the market's PhotoOp_ level, and Open returns null otherwise.
 * Build sets the app's internal serialized fields through reflection and creates 2D and 3D markers
 * for Hawkeye and Ultron, which Op.Track switches between tracked and not found. Tests read
 * selection from each hero's outline and capture state from the camera button, bottom bar and
 * navigation menu.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SkiaSharp;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Vuforia;
using Xunit;
using L = LocalizationManager.LOCALE;

namespace Tests.Jobs
{
	// The photo op: pick a hero, track his marker, take, share and clear a photo.
	public class PhotoOpTests
	{
		/// <summary>
		/// All nine heroes get a UI entry, but only the first seven, up to Vision, get a model, so
		/// HulkBuster and Ultron have no Models entry.
		/// </summary>
		static readonly string[] Heroes = { "BlackWidow", "CaptainAmerica", "Hawkeye", "Hulk", "Ironman", "Thor", "Vision", "HulkBuster", "Ultron" };

		// The scene's serialized fields are internal to the app: the host sets them as the scene file would.
		static object G(string hero) => Enum.Parse(AppHost.App.GetType("GalleniaCharacters"), hero);
		/// <summary>
		/// Finds public or private instance fields by exact name. A misspelled name makes GetField
		/// return null, and the SetValue call then throws.
		/// </summary>
		static void Set(object o, string field, object v) => o.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, v);
		static GameObject Off(string name) { var g = new GameObject(name); g.SetActive(false); return g; }

		/// <summary>
		/// The object stays inactive while init fills its fields. Awake and OnEnable then run on
		/// activation with those fields already set.
		/// </summary>
		static T Make<T>(string name, Action<T> init) where T : Component
		{
			var go = Off(name);
			var c = go.AddComponent<T>();
			init(c);
			go.SetActive(true);
			return c;
		}

		class Op
		{
			public PhotoOpManager M; public CaptureImage Cap; public PhotoOpTargets Targets; public PopupController Tracker; public UnreleasedPopupController Unreleased;
			public Dictionary<string, PhotoOpIndividualCharacters> Ui; public Dictionary<string, GameObject> Models;
			public Dictionary<string, TrackableBehaviour> Markers = new Dictionary<string, TrackableBehaviour>();
			/// <summary>
			/// A hero counts as selected when his private outline image is enabled.
			/// </summary>
			public bool Selected(string hero) => ((Image)typeof(PhotoOpIndividualCharacters).GetField("outline", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Ui[hero])).enabled;
			/// <summary>
			/// Capturing means the camera button and bottom bar are shown while the navigation menu
			/// is hidden.
			/// </summary>
			public bool Capturing => Cap.cameraButton.activeSelf && Cap.bottomBar.activeSelf && !Cap.navigationMenu.activeSelf;
			public void Track(string marker, bool found) => Markers[marker].SetStatus(found ? TrackableBehaviour.Status.TRACKED : TrackableBehaviour.Status.NOT_FOUND);
		}

		// The market's PhotoOp level as the host builds it, with 2D and 3D markers for Hawkeye and Ultron.
		static Op Build()
		{
			var op = new Op();
			op.Ui = Heroes.ToDictionary(h => h, h => Make<PhotoOpIndividualCharacters>("UI" + h, c =>
			{
				Set(c, "MyCharacter", G(h)); Set(c, "lockButton", Off("Lock"));
				Set(c, "OnFilter", AppHost.Add<Image>("Filter", c.transform)); Set(c, "outline", AppHost.Add<Image>("Outline", c.transform));
			}));
			// The tracker and unreleased popups are built by DiscoverTests' helper, so they match
			// that scene's setup.
			op.Tracker = DiscoverTests.Popup<PopupController>("Tracker", PopupController.POPUP_TYPE.TRACKER, "scanSign_discover");
			op.Tracker.photoOp = true;
			op.Unreleased = DiscoverTests.Popup<UnreleasedPopupController>("Unreleased", PopupController.POPUP_TYPE.UNLOCKED, "unreleased_body");
			op.M = Make<PhotoOpManager>("PhotoOpManager", m =>
			{
				// The capture component is read from the manager's own object, so PhotoOpManager
				// must bring a CaptureImage with it. The bottom bar and camera button start hidden
				// and the navigation menu shown.
				op.Cap = m.GetComponent<CaptureImage>();
				op.Cap.navigationMenu = new GameObject("Nav"); op.Cap.bottomBar = Off("BottomBar"); op.Cap.cameraButton = Off("CameraButton");
				op.Cap.imagePreview = AppHost.Add<RawImage>("Preview").gameObject; op.Cap.imagePreview.SetActive(false);
				// Index 0 is the share button and index 1 the clear button; the tests click them
				// by these positions.
				op.Cap.uiButtons = new[] { Off("Share"), Off("Clear") };
				op.Targets = AppHost.Add<PhotoOpTargets>("Targets");
				op.Models = Heroes.Take(7).ToDictionary(h => h, Off);
				// The target field for Ironman is spelled IronMan, while every other model field
				// takes the hero's name.
				foreach (var kv in op.Models) Set(op.Targets, kv.Key == "Ironman" ? "IronMan" : kv.Key, kv.Value);
				// The two-second clip length matches the Entrance animation, and the theory
				// expects the clip's name on the targets' AudioSource.
				Set(op.Targets, "UltronEntrance", new AudioClip { name = "UltronEntrance", length = 2f });
				Set(m, "MyUICharacters", op.Ui.Values.ToArray());
				Set(m, "MyTargets", op.Targets);
				Set(m, "UITrackerImageController", op.Tracker);
				Set(m, "navMenuBG", AppHost.Add<Image>("NavBg"));
				m.unreleasedPopupController = op.Unreleased;
				m.sceneDowloader = AppHost.Add<SceneDownloader>("SceneDownloader");
			});
			// Builds four markers, keyed Hawkeye2D, Hawkeye3D, Ultron2D and Ultron3D. Each gets an
			// event handler that names its hero and whether it is a 2D tracker.
			foreach (string h in new[] { "Hawkeye", "Ultron" })
				foreach (bool twoD in new[] { true, false })
					op.Markers[h + (twoD ? "2D" : "3D")] = Make<TrackableBehaviour>(h + "Marker", t =>
					{
						var e = t.gameObject.AddComponent<PhotoOpTrackableEventHandler>();
						Set(e, "ThisCharacter", G(h)); Set(e, "is2DTRACKER", twoD);
					});
			return op;
		}

		static Op Open(L market, string from = "MainMenu", CharacterNavManager.CHARACTER picked = CharacterNavManager.CHARACTER.HAWKEYE)
		{
			DiscoverTests.LaunchAs(market);
			CharacterNavManager.SetSelectedCharacter(picked);
			GalleniaCache.lastLevel = from;
			// The captured photo is expected at exactly this 240x320 size.
			EngineHost.ScreenWidth = 240; EngineHost.ScreenHeight = 320;
			Op op = null;
			EngineHost.Scenes["PhotoOp"] = () => AppHost.Add<PhotoOpSceneLoader>("Loader");
			// CAN_EN maps to PhotoOp_CAN; every other market uses its enum name, for example
			// PhotoOp_US.
			EngineHost.Scenes["PhotoOp_" + (market == L.CAN_EN ? "CAN" : market.ToString())] = () => op = Build();
			// PhotoOpp3D adds Ultron's and HulkBuster's animated models, each with a two-second
			// Entrance clip.
			EngineHost.Scenes["PhotoOpp3D"] = () =>
			{
				foreach (string n in new[] { "UltronPhotoOp", "HulkbusterPhotoOp" })
					new GameObject(n).AddComponent<Animation>().AddClip(new AnimationClip { length = 2f }, "Entrance");
			};
			Application.LoadLevel("PhotoOp");
			EngineHost.Step(3);
			return op;
		}

		/// <summary>
		/// Adds a Button if the object has none, sends a real pointer click through the event
		/// system, then drops the listener so a later click does not call the action twice.
		/// </summary>
		static void Click(GameObject go, UnityEngine.Events.UnityAction action)
		{
			(go.GetComponent<Button>() ?? go.AddComponent<Button>()).onClick.AddListener(action);
			ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
			go.GetComponent<Button>().onClick.RemoveAllListeners();
		}

		[Fact]
		public void UsSelectTrackTakeShareAndClear()
		{
			Op op = Open(L.US);
			// Hawkeye is the default pick in Open, so he starts selected.
			Assert.True(op.Selected("Hawkeye") && !op.Selected("Thor"));
			Assert.True(op.Tracker.canvas.activeSelf && op.Tracker.bannerText.text == "SNACKS AISLE");
			Assert.True(EngineHost.RunUntil(() => op.Tracker.body.text == "Scan the Hawkeye sign to unlock Hawkeye.", 10));

			// In the US, Hawkeye's 2D marker shows his model and the capture controls and hides
			// the tracker popup. Losing the marker reverses this, and his 3D marker shows nothing.
			op.Track("Hawkeye2D", true);
			Assert.True(op.Models["Hawkeye"].activeSelf && op.Capturing && !op.Tracker.canvas.activeSelf);
			op.Track("Hawkeye2D", false);
			Assert.False(op.Models["Hawkeye"].activeSelf || op.Capturing);
			Assert.True(op.Tracker.canvas.activeSelf && op.Cap.navigationMenu.activeSelf);
			op.Track("Hawkeye3D", true);
			Assert.False(op.Models["Hawkeye"].activeSelf || op.Capturing);

			op.Track("Hawkeye2D", true);
			Click(op.Cap.cameraButton, op.M.PressedTakeImageButton);
			// After the photo is taken, the share button appearing marks the end of the capture.
			Assert.True(EngineHost.RunUntil(() => op.Cap.uiButtons[0].activeSelf, 10));
			// Exactly one Superheros<digits>.jpg is expected, and SkiaSharp decodes it at the
			// screen's 240x320 size.
			string photo = Directory.GetFiles(Application.persistentDataPath, "Superheros*.jpg").Single();
			Assert.Matches(@"Superheros\d+\.jpg$", photo);
			using (SKBitmap bmp = SKBitmap.Decode(photo)) Assert.Equal((240, 320), (bmp.Width, bmp.Height));
			Assert.True(op.Cap.imagePreview.activeSelf && op.Cap.imagePreview.GetComponent<RawImage>().texture.width == 240);
			Assert.False(op.Cap.cameraButton.activeSelf);

			Click(op.Cap.uiButtons[0], op.M.PressedShareImageButton);
			EngineHost.Step();
			// Sharing is expected to save the photo to the gallery by folder and file name, then
			// open the share menu with the full path and two strings.
			var gallery = EtceteraAndroid.Calls.Last(c => c.Method == "saveImageToGallery");
			Assert.Equal(new object[] { Application.persistentDataPath, Path.GetFileName(photo) }, gallery.Args);
			var share = AndroidJavaObject.Calls.Last(c => c.method == "Present_SharingMenu_WithPictureAndText");
			Assert.Equal(new object[] { photo, "Check out my photo op.", "Shared from the companion app" }, share.args);

			// Clearing hides the preview and bottom bar, brings the tracker back and keeps the
			// selected hero.
			Click(op.Cap.uiButtons[1], op.M.PressedClearImageButton);
			Assert.False(op.Cap.imagePreview.activeSelf || op.Cap.bottomBar.activeSelf);
			Assert.True(op.Tracker.canvas.activeSelf && op.Selected("Hawkeye"));
			Assert.Empty(EngineHost.Exceptions);
		}

		// Whether a marker shows the model and the capture controls, per market:
		// Hawkeye active (his 2D, his 3D marker), then Ultron active (his 3D, his 2D marker).
		[Theory]
		[InlineData(L.US, true, false, true, false)]
		[InlineData(L.AUS, true, false, true, false)]
		[InlineData(L.CAN_EN, true, true, true, true)]
		[InlineData(L.MEX, true, true, true, false)]
		public void MarkerRulesPerMarket(L market, bool hawk2D, bool hawk3D, bool ultron3D, bool ultron2D)
		{
			Op op = Open(market);
			// Reports whether a marker turned on capture, then loses it again so the next check
			// starts from the same state.
			bool Shows(string marker)
			{
				op.Track(marker, true);
				bool shown = op.Capturing;
				op.Track(marker, false);
				return shown;
			}
			Assert.Equal(hawk2D, Shows("Hawkeye2D"));
			Assert.Equal(hawk3D, Shows("Hawkeye3D"));

			op.Ui["Ultron"].PressedTheUIButtonForThisCharacter(); // loads PhotoOpp3D first, then selects him
			// Selecting Ultron first loads PhotoOpp3D, so right after the press his model is not
			// there yet.
			Assert.Null(GameObject.Find("UltronPhotoOp"));
			Assert.True(EngineHost.RunUntil(() => op.Selected("Ultron"), 10));
			// The loaded level name stays PhotoOp after the 3D level comes in.
			Assert.Equal("PhotoOp", Application.loadedLevelName);
			op.Track("Ultron3D", true);
			Assert.Equal(ultron3D, op.Capturing);
			if (ultron3D)
			{
				EngineHost.Step();
				var anim = GameObject.Find("UltronPhotoOp").GetComponent<Animation>();
				Assert.True(anim.IsPlaying("Entrance"));
				Assert.Equal("UltronEntrance", op.Targets.GetComponent<AudioSource>().clip.name);
				// 2.2 seconds outlasts the two-second Entrance clip, after which Idle_R plays.
				EngineHost.RunFor(2.2f);
				Assert.True(anim.IsPlaying("Idle_R"));
				op.Track("Ultron3D", false); op.Track("Ultron3D", true); // lost and found in one frame: one loop plays on
				var seen = new List<string>();
				// Over 450 frames, each change in which of the four clips plays is recorded once.
				// The loop is expected to run Idle_R, Switch, Idle_L, Action, and back to Idle_L.
				for (int i = 0; i < 450; i++)
				{
					EngineHost.Step();
					string clip = new[] { "Idle_R", "Switch", "Idle_L", "Action" }.FirstOrDefault(anim.IsPlaying);
					if (clip != null && (seen.Count == 0 || seen[^1] != clip)) seen.Add(clip);
				}
				Assert.Equal(new[] { "Idle_R", "Switch", "Idle_L", "Action", "Idle_L" }, seen);
			}
			// The 3D marker is lost first, so the 2D check starts with no marker tracked.
			op.Track("Ultron3D", false);
			Assert.Equal(ultron2D, Shows("Ultron2D"));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void NoHeroSwitchWhileAPhotoShows_UnreleasedPopupGivesTheReleaseDay()
		{
			// Opened from Characters with Thor picked, so Thor starts selected instead of Hawkeye.
			Op op = Open(L.US, "Characters", CharacterNavManager.CHARACTER.THOR);
			new GameObject("SecondManager").AddComponent<PhotoOpManager>(); // a duplicate gives way
			Assert.Same(op.M, PhotoOpManager.Instance);
			Assert.True(op.Selected("Thor") && !op.Selected("Hawkeye"));
			op.Track("Hawkeye2D", true); // a 2D marker shows the selected hero
			// Three frames let the capture finish. The preview and Thor's model stay after the
			// marker is lost.
			op.M.PressedTakeImageButton();
			EngineHost.Step(3);
			op.Track("Hawkeye2D", false);
			Assert.True(op.Cap.imagePreview.activeSelf);
			Assert.True(op.Models["Thor"].activeSelf);
			// While a photo shows, pressing another hero keeps Thor selected.
			op.Ui["Hawkeye"].PressedTheUIButtonForThisCharacter();
			Assert.True(op.Selected("Thor") && !op.Selected("Hawkeye"));

			// Once the photo is cleared, switching heroes works again.
			op.M.PressedClearImageButton();
			op.Ui["Hawkeye"].PressedTheUIButtonForThisCharacter();
			Assert.True(op.Selected("Hawkeye") && !op.Selected("Thor"));

			Input.KeysDown.Add(KeyCode.F); // the fake capture key blocks a switch too
			// One frame lets the held key register before the switch is tried.
			EngineHost.Step();
			op.Ui["Vision"].PressedTheUIButtonForThisCharacter();
			Assert.True(op.Selected("Hawkeye") && !op.Selected("Vision"));

			// Pressing a locked hero's lock shows the unreleased popup in place of the tracker,
			// with the hero's release day in its body.
			op.Ui["Hulk"].PressedTheLockButton();
			Assert.True(op.Unreleased.canvas.activeSelf && !op.Tracker.canvas.activeSelf);
			Assert.True(EngineHost.RunUntil(() => op.Unreleased.body.text == "Hulk arrives on day 23 of the month.", 10));
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
