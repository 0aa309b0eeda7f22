/*
 * Exercises the dress-up screen on a scene that is built by hand. BuildScene wires a PropManager
 * on an inactive object so its fields are set before activation starts it. Drag sends begin-drag
 * and drag events around a move of Input.mousePosition, and gestures arrive through SendMessage.
 * Sharing is checked through the call lists that EtceteraAndroid and AndroidJavaObject record.
 * Separate tests cover the camera feed, DraggableSprite and ImageSwapper.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.Jobs
{
	// The dress-up screen: prop trays, props dragged, pinched and twisted, the camera feed, the shared picture.
	public class DressUpTests
	{
		/// <summary>
		/// BuildScene sets these and the tests read them; xUnit makes a new instance for each test,
		/// so nothing carries over between tests.
		/// </summary>
		PropManager props;
		List<GameObject> trays, lockButtons;

		/// <summary>
		/// launch false skips the app launch and the wait for MainMenu.
		/// </summary>
		void BuildScene(bool launch = true)
		{
			AppHost.Fresh();
			if (launch)
			{
				AppHost.Launch();
				Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu", 300));
			}
			// Hawkeye and Vision are saved as unlocked before PropManager starts, which decides
			// the lock buttons.
			PlayerPrefs.SetInt("HAWKEYE", 1);
			PlayerPrefs.SetInt("VISION", 1);
			var canvas = new GameObject("Canvas").transform;
			new GameObject("EventSystem").AddComponent<EventSystem>();
			var go = new GameObject("PropManager");
			// Keeping the object inactive delays PropManager's Awake until every field below is
			// wired and the object is activated.
			go.SetActive(false);
			props = go.AddComponent<PropManager>();
			// Each UI element gets a RectTransform and an Image and is parented to the canvas
			// without keeping its world position.
			GameObject Ui(string name) { var g = new GameObject(name); g.AddComponent<RectTransform>(); g.transform.SetParent(canvas, false); g.AddComponent<Image>(); return g; }
			trays = Enumerable.Range(0, 8).Select(i => Ui("Tray" + i)).ToList();
			props.propList = trays;
			// Tray order is widow, hawkeye, thor, captain, ironman, hulk, hulkbuster, ultron, so
			// THOR maps to trays[2].
			props.widowProps = trays[0]; props.hawkeyeProps = trays[1]; props.thorProps = trays[2]; props.captainProps = trays[3];
			props.ironmanProps = trays[4]; props.hulkProps = trays[5]; props.hulkbusterProps = trays[6]; props.ultronProps = trays[7];
			// Place i sits at x = 100 × i, y = 50.
			props.propPositions = Enumerable.Range(0, 8).Select(i => { var p = Ui("Place" + i).transform; p.position = new Vector3(100 * i, 50, 0); return p; }).ToList();
			props.propStartingLocation = Ui("Start").transform;
			// Cleared props return to (768, 1024).
			props.propStartingLocation.position = new Vector3(768, 1024, 0);
			props.suitUpProps = Enumerable.Range(0, 3).Select(i =>
			{
				GameObject prop = Ui("Prop" + i);
				// Each prop's DragHandler points back at this manager, and the prop stays hidden
				// until selected.
				prop.AddComponent<DragHandler>().propManager = props;
				prop.SetActive(false);
				return prop;
			}).ToList();
			props.panel = Ui("Panel").GetComponent<Image>();
			props.navMenu = Ui("Nav"); props.clearButton = Ui("Clear"); props.undoButton = Ui("Undo"); props.shareButton = Ui("Share");
			lockButtons = Enumerable.Range(0, 8).Select(i => Ui("Lock" + i)).ToList();
			props.lockButtons = lockButtons;
			props.navImages = new List<Toggle> { Ui("NavImage").AddComponent<Toggle>() };
			props.menuButtons = new List<GameObject> { Ui("MenuButton") };
			go.SetActive(true);
			// One frame lets the now-active manager start.
			EngineHost.Step();
		}

		static void Drag(GameObject prop, Vector3 to)
		{
			var data = new PointerEventData(EventSystem.current);
			// The same event data is used for begin and drag, and the pointer moves in between, so
			// the prop is expected to land on to.
			ExecuteEvents.Execute(prop, data, ExecuteEvents.beginDragHandler);
			Input.mousePosition = to;
			ExecuteEvents.Execute(prop, data, ExecuteEvents.dragHandler);
		}

		[Fact]
		public void PropsAreChosenDraggedPinchedAndThePictureIsSavedAndShared()
		{
			BuildScene();
			props.CharacterProp("THOR");
			Assert.True(trays[2].activeSelf);
			// Choosing THOR shows tray 2 at Place2 and tints the panel with Thor's colour.
			Assert.Equal(props.propPositions[2].position, trays[2].transform.position);
			Assert.Equal(CharacterNavManager.GetCharacterColor(CharacterNavManager.CHARACTER.THOR), props.panel.color);

			props.PropSelected(0);
			GameObject prop = props.suitUpProps[0];
			Drag(prop, new Vector3(300, 400, 0));
			Assert.Equal(new Vector3(300, 400, 0), prop.transform.position);
			prop.SendMessage("OnPinch", new PinchGesture(ContinuousGesturePhase.Started, 0f));
			// A 5 cm pinch, converted to pixels by 5 / 2.54 × dpi, must leave the x scale at 1.1.
			prop.SendMessage("OnPinch", new PinchGesture(ContinuousGesturePhase.Updated, 5f / 2.54f * Screen.dpi));
			Assert.Equal(1.1f, prop.transform.localScale.x, 3);
			prop.SendMessage("OnTwist", new TwistGesture(ContinuousGesturePhase.Started, 0f));
			prop.SendMessage("OnTwist", new TwistGesture(ContinuousGesturePhase.Updated, 30f));
			// A 30° twist must rotate the prop to 30° about z.
			Assert.Equal(30f, prop.transform.eulerAngles.z, 2);
			// A second prop's drag ends while the first is held: the first still follows the pointer.
			props.PropSelected(1);
			var second = new PointerEventData(EventSystem.current);
			ExecuteEvents.Execute(props.suitUpProps[1], second, ExecuteEvents.beginDragHandler);
			ExecuteEvents.Execute(props.suitUpProps[1], second, ExecuteEvents.endDragHandler);
			Input.mousePosition = new Vector3(500, 600, 0);
			ExecuteEvents.Execute(prop, second, ExecuteEvents.dragHandler);
			Assert.Equal(new Vector3(500, 600, 0), prop.transform.position);

			var capture = new GameObject("Capture").AddComponent<CaptureImage>();
			capture.navigationMenu = props.navMenu;
			capture.uiButtons = new[] { props.shareButton };
			capture.TakeScreenShot();
			// The share button hides while the capture runs.
			Assert.False(props.shareButton.activeSelf);
			Assert.True(EngineHost.RunUntil(() => EtceteraAndroid.Calls.Count > 0, 10));
			string file = Path.Combine(Application.persistentDataPath, "SuitUpImage.jpg");
			var decoded = new Texture2D(2, 2);
			// The JPEG saved under persistentDataPath must decode and be as wide as the screen.
			Assert.True(decoded.LoadImage(File.ReadAllBytes(file)));
			Assert.Equal(Screen.width, decoded.width);
			Assert.Contains(EtceteraAndroid.Calls, c => c.Method == "saveImageToGallery" && (string)c.Args[1] == "/SuitUpImage.jpg");
			// The last sharing call carries the saved file path and the localized "suitUp" share
			// text.
			var share = AndroidJavaObject.Calls.Last(c => c.method == "Present_SharingMenu_WithPictureAndText");
			Assert.EndsWith("SuitUpImage.jpg", (string)share.args[0]);
			Assert.Equal(LocalizationManager.Instance.GetStringForShare("suitUp"), share.args[2]);
			// After sharing, the hidden buttons and the menu are shown again.
			Assert.True(props.shareButton.activeSelf && props.navMenu.activeSelf);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void LockButtonsShowForHeroesNotUnlockedAndUndoClearAndClampFollowTheirRules()
		{
			BuildScene(launch: false);
			// With Hawkeye and Vision unlocked, seven of the eight lock buttons show; Hawkeye's
			// button, index 1, is hidden.
			Assert.Equal(7, lockButtons.Count(b => b.activeSelf));
			Assert.False(lockButtons[1].activeSelf);

			props.PropSelected(0);
			props.PropSelected(1);
			// Undo hides only the most recently selected prop.
			props.UndoButton();
			Assert.True(props.suitUpProps[0].activeSelf);
			Assert.False(props.suitUpProps[1].activeSelf);

			GameObject prop = props.suitUpProps[0];
			Vector3 before = prop.transform.position;
			// A drag target past the screen's right edge is rejected, so the prop keeps its
			// position.
			Drag(prop, new Vector3(Screen.width + 10, 400, 0));
			Assert.Equal(before, prop.transform.position);
			prop.SendMessage("OnPinch", new PinchGesture(ContinuousGesturePhase.Started, 0f));
			// Twenty 50 cm pinches must stop at a scale of 3.
			for (int i = 0; i < 20; i++) prop.SendMessage("OnPinch", new PinchGesture(ContinuousGesturePhase.Updated, 50f / 2.54f * Screen.dpi));
			Assert.Equal(3f, prop.transform.localScale.x);

			Drag(prop, new Vector3(200, 200, 0));
			// ClearImage hides the prop, returns it to the start point and resets its scale to
			// one.
			props.ClearImage();
			Assert.False(prop.activeSelf);
			Assert.Equal(props.propStartingLocation.position, prop.transform.position);
			Assert.Equal(Vector3.one, prop.transform.localScale);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void CameraFeedStartsOnTheFrontCameraMirroredAndFlipsToTheBack()
		{
			AppHost.Fresh();
			// The back camera is listed first, yet the feed must choose the front one.
			WebCamTexture.Devices.Add(new WebCamDevice { name = "back", isFrontFacing = false });
			WebCamTexture.Devices.Add(new WebCamDevice { name = "front", isFrontFacing = true });
			var feedObject = new GameObject("Feed");
			var raw = new GameObject("Raw");
			raw.AddComponent<RectTransform>();
			var feed = feedObject.AddComponent<CameraFeed>();
			feed.cameraFeedTexture = raw.AddComponent<RawImage>();
			EngineHost.Step();
			Assert.Equal("front", feed.webcamTexture.deviceName);
			Assert.True(feed.webcamTexture.isPlaying);
			Assert.Same(feed.webcamTexture, feed.cameraFeedTexture.texture);
			// The front feed is mirrored with x = -1, and the feed object's y scale is 1280 / 720
			// ≈ 1.778.
			Assert.Equal(new Vector3(-1, 1, 1), raw.transform.localScale);
			Assert.Equal(1280f / 720f, feedObject.transform.localScale.y, 3);
			feed.FlipCamera();
			Assert.Equal("back", feed.webcamTexture.deviceName);
			// After the flip to the back camera, the scale becomes (1, 1, -1).
			Assert.Equal(new Vector3(1, 1, -1), raw.transform.localScale);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void DraggableSpriteMovesAgainstTheFingerOnlyWhenTheRayHitsItAndImageSwapperFlips()
		{
			AppHost.Fresh();
			var cam = new GameObject("Camera") { tag = "MainCamera" };
			cam.AddComponent<Camera>();
			// The main camera sits at z = -10 facing the sticker, whose 2×2×2 box lies at the
			// origin.
			cam.transform.position = new Vector3(0, 0, -10);
			var sprite = new GameObject("Sticker");
			sprite.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
			sprite.AddComponent<DraggableSprite>();
			var touch = new Touch { phase = TouchPhase.Moved, position = new Vector2(Screen.width / 2, Screen.height / 2), deltaPosition = new Vector2(10, 0) };
			Input.Touches.Add(touch);
			EngineHost.Step();
			// A touch at screen centre moving +10 in x must move the sticker to x = -1, against
			// the finger.
			Assert.Equal(-1f, sprite.transform.position.x, 3);
			touch.position = Vector2.zero;
			Input.Touches[0] = touch;
			EngineHost.Step();
			// A touch at the screen corner misses the box, so the sticker stays at -1.
			Assert.Equal(-1f, sprite.transform.position.x, 3);

			var swapper = new GameObject("Swap");
			Image image = swapper.AddComponent<Image>();
			var swap = swapper.AddComponent<ImageSwapper>();
			swap.OnTexture = Sprite.Placeholder("on");
			swap.OffTexture = Sprite.Placeholder("off");
			// The first toggle shows the on sprite and the second the off sprite.
			swap.ToggleImage();
			Assert.Same(swap.OnTexture, image.sprite);
			swap.ToggleImage();
			Assert.Same(swap.OffTexture, image.sprite);
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
