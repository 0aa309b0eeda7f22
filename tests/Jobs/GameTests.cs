/*
 * Runs whole rounds of the Comic level inside the engine host. Open launches a fresh app, waits
 * for MainMenu, registers Build as the builder for "Comic" and loads it. Build sets the shared
 * statics ui, sounds and gc, and the helpers read them, so every helper needs an Open first. Each
 * reload runs Build again, and the static fields then point at the new objects. Tests drive the
 * round with clicks, SendMessage and stepped frames (Step, RunFor, RunUntil), then assert on the
 * controller, hulk, input manager and grid.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static UnityEngine.EngineHost;

namespace Tests.Jobs
{
	// The Comic level's round. The host's part builds the level as it loads (Build) and sends what
	// the engine's physics and the gesture plug-in would: OnTriggerEnter2D and OnTap.
	public class GameTests
	{
		/// <summary>
		/// Canvas transform made by Build; Fill and the UI helpers parent their new objects under
		/// it.
		/// </summary>
		static Transform ui;
		/// <summary>
		/// Single object that receives every AudioSource Fill creates.
		/// </summary>
		static GameObject sounds;
		/// <summary>
		/// Set by Build on each load of Comic, so after a restart it refers to the newly built
		/// controller.
		/// </summary>
		static GameController gc;
		/// <summary>
		/// Read through gc on every use instead of being stored, so after a reload these follow the
		/// new controller.
		/// </summary>
		static Hulk hulk => gc.hulk;
		static InputManager im => gc.inputManager;

		/// <summary>
		/// Makes a GameObject with a RectTransform and parents it without keeping world position.
		/// Its active state is set before any component is added. The extra types are added and
		/// filled first, then T. Returns the object's T.
		/// </summary>
		static T Make<T>(string n, Transform p = null, bool on = true, params Type[] more) where T : Component
		{
			var go = new GameObject(n, typeof(RectTransform));
			if (p != null) go.transform.SetParent(p, false);
			go.SetActive(on);
			// T is appended last, so components passed in more already exist when T is filled, and
			// Fill's GetComponent lookups on the same object can find them.
			foreach (Type t in more.Append(typeof(T))) Fill(go.AddComponent(t));
			return go.GetComponent<T>();
		}
		/// <summary>
		/// Plain UI object: the GameObject of a Make&lt;RectTransform&gt;.
		/// </summary>
		static GameObject Go(string n, Transform p = null, bool on = true, params Type[] more) => Make<RectTransform>(n, p, on, more).gameObject;
		/// <summary>
		/// Wires act to the button's onClick, so Click on this object calls act.
		/// </summary>
		static GameObject Button(Transform p, string n, UnityAction act, bool on = true) { var b = Make<Button>(n, p, on); b.onClick.AddListener(act); return b.gameObject; }
		/// <summary>
		/// Sends a pointer click straight to the object's click handler, which is the Button that
		/// Button(...) added.
		/// </summary>
		static void Click(GameObject go) => ExecuteEvents.Execute(go, new PointerEventData(null), ExecuteEvents.pointerClickHandler);
		/// <summary>
		/// Always five sprites named n0 to n4; the grid test reads buildingImages[4], so a Tile
		/// needs all five.
		/// </summary>
		static Sprite[] Sprites(string n, int w = 4, int h = 4) => Enumerable.Range(0, 5).Select(i => Sprite.Placeholder(n + i, w, h)).ToArray();

		// What a scene part only plays, shows or draws: sounds, sprites, controllers, texts, markers, own parts.
		static void Fill(Component c)
		{
			// Only components from the same assembly as Hulk are filled, and only public instance
			// fields that read null. Value-type fields box to non-null and are skipped. Callers
			// overwrite fields after Make returns, so anything Fill sets is only a default.
			if (c.GetType().Assembly == typeof(Hulk).Assembly)
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.GetValue(c) == null))
			{
				Type t = f.FieldType;
				// Picks a value by field type. AudioSources go on the shared sounds object.
				// Sprites are named after the field. GameObject fields get a new inactive object
				// under ui. Text and Image fields reuse the component's own or a new active object
				// under ui. Arrays get one element. Other component types, except Transform, come
				// only from the same object and may stay null.
				object v = t == typeof(AudioSource) ? sounds.AddComponent<AudioSource>() : t == typeof(Sprite) ? Sprite.Placeholder(f.Name)
					: t == typeof(Sprite[]) ? Sprites(f.Name) : t == typeof(string[]) ? new[] { "en", "fr", "es", "us" }
					: t == typeof(RuntimeAnimatorController) ? new RuntimeAnimatorController() : t == typeof(GameObject) ? Go(f.Name, ui, false)
					: t == typeof(Animator) ? c.GetComponent<Animator>() ?? c.gameObject.AddComponent<Animator>()
					: t == typeof(Text) || t == typeof(Image) ? c.GetComponent(t) ?? Go(f.Name, ui, true, t).GetComponent(t)
					: t == typeof(Text[]) ? new[] { Make<Text>(f.Name, ui) } : t == typeof(Image[]) ? new[] { Make<Image>(f.Name, ui) }
					: typeof(Component).IsAssignableFrom(t) && t != typeof(Transform) ? c.GetComponent(t) : null;
				// Each new AudioSource gets a clip of length 0.5 s.
				if (v is AudioSource a) a.clip = new AudioClip { length = 0.5f };
				// A null result leaves the field as it was.
				if (v != null) f.SetValue(c, v);
			}
		}

		/// <summary>
		/// Builds a 1024 by 768 SnapDrag whose panel group holds `panels` Image pages as
		/// LayoutElements. The positions the tests expect from it (-1024, -2048, -5120) are whole
		/// multiples of this width.
		/// </summary>
		static SnapDrag Strip(string n, Transform p, int panels)
		{
			var sd = Make<SnapDrag>(n, p);
			(sd.comicReader = (RectTransform)sd.transform).sizeDelta = new Vector2(1024, 768);
			sd.panelGroup = Make<HorizontalLayoutGroup>("Panels", sd.transform);
			// The scroll content, comicPanels and the panel group are one transform, so Drag's
			// read of comicPanels.localPosition gives the scroll position.
			sd.contentScroll.content = sd.comicPanels = (RectTransform)sd.panelGroup.transform;
			sd.comicSwipe = Go("Swipe", sd.transform);
			// Pages are named Panel0 onward; the comic gets five pages, the win and loss strips
			// two each.
			sd.comicLayouts = Enumerable.Range(0, panels).Select(i => Make<LayoutElement>("Panel" + i, sd.comicPanels, true, typeof(Image))).ToArray();
			return sd;
		}

		/// <summary>
		/// Builds the Tile prefab the grid copies. It has a building renderer with five 200 by 336
		/// sprites, a road renderer, five inactive direction layouts (Final holds front and back),
		/// two heroes per side and a two-obstacle path.
		/// </summary>
		static Tile TilePrefab()
		{
			Transform root = NewPrefab("Tile").transform;
			var tile = root.gameObject.AddComponent<Tile>();
			tile.buildingImage = root.gameObject.AddComponent<SpriteRenderer>();
			tile.buildingImages = Sprites("Building", 200, 336);
			tile.roadTile = Make<SpriteRenderer>("Road", root);
			(tile.normalRoad, tile.endRoad) = (Sprite.Placeholder("Road"), Sprite.Placeholder("EndRoad"));
			// Order matters: layouts[0] to layouts[4] are assigned to left, right, up, down and
			// final in the next statement.
			GameObject[] layouts = new[] { "Left", "Right", "Up", "Down", "Final" }.Select(n => Go(n, root, false)).ToArray();
			(tile.leftTileLayout, tile.rightTileLayout, tile.upTileLayout, tile.downTileLayout, tile.finalTileLayout) = (layouts[0], layouts[1], layouts[2], layouts[3], layouts[4]);
			(tile.finalFront, tile.finalBack) = (Go("FinalFront", layouts[4].transform, false), Go("FinalBack", layouts[4].transform, false));
			// Hero with Animator and collider, its name and lane type, and a Hand child for the
			// hand position.
			Avenger Hero(string n, string type, float x)
			{
				var a = Make<Avenger>(n, root, true, typeof(Animator), typeof(BoxCollider2D));
				(a.avengerName, a.avengerType, a.handPosition) = (n, type, Go("Hand", a.transform).transform);
				a.transform.localPosition = new Vector3(x, 20, 0);
				return a;
			}
			// All four left-side arrays are one array, so whichever direction a tile is filled
			// for, it finds the same first-lane heroes at x -60.
			tile.leftLAvengers = tile.rightLAvengers = tile.upLAvengers = tile.downLAvengers = new[] { Hero("CaptainAmerica", "First", -60), Hero("IronMan", "First", -60) };
			tile.leftRAvengers = tile.rightRAvengers = tile.upRAvengers = tile.downRAvengers = new[] { Hero("Hawkeye", "Second", 60), Hero("Thor", "Second", 60) };
			// Obstacle in lane "First" with inactive explosion and ground mark children.
			Transform Block(string n, float x, float y)
			{
				var o = Make<Obstacle>(n, root, true, typeof(SpriteRenderer), typeof(BoxCollider2D));
				(o.explosionSprite, o.groundMark, o.avengerLane) = (Go("Explosion", o.transform, false), Go("GroundMark", o.transform, false), "First");
				o.transform.localPosition = new Vector3(x, y, 0);
				return o.transform;
			}
			// The plain obstacle comes first and the explosive one second; after an attack on [0]
			// the first test expects currentObstacle to be "ExplosiveObstacle".
			tile.leftObstaclePath = tile.rightObstaclePath = tile.upObstaclePath = tile.downObstaclePath = new[] { Block("Obstacle", 40, 30), Block("ExplosiveObstacle", 100, 70) };
			return tile;
		}

		static void Build()
		{
			// The tag lets Camera.main find this camera; the orthographic size is 200.
			var cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
			cam.orthographicSize = 200;
			// ui and sounds are replaced on every build, so earlier loads' objects aren't reused.
			ui = new GameObject("Canvas", typeof(RectTransform)).transform;
			sounds = new GameObject("Sounds");
			// Started in this order: the controller holds the hulk that the grid sets going.
			var h = Make<Hulk>("Hulk", null, true, typeof(SpriteRenderer), typeof(BoxCollider2D));
			var grid = Make<GridManager>("GridManager");
			var input = Make<InputManager>("InputManager");
			gc = Make<GameController>("GameController");

			var car = Make<CarouselController>("Carousel", ui);
			string[] names = { "BlackWidow", "CaptainAmerica", "Hawkeye", "IronMan", "Thor" };
			// Both sides share the same five slots, 100 apart on x.
			car.leftCarouselTrans = car.rightCarouselTrans = names.Select((n, i) => { var s = Make<RectTransform>("Slot" + i, car.transform); s.anchoredPosition = new Vector2(i * 100, 0); return s; }).ToArray();
			// Each side lists its items in names order, so index 2 is Hawkeye until the carousel
			// turns.
			System.Collections.Generic.List<CarouselItem> Items(string side) { Transform p = Go(side, car.transform).transform; return names.Select(n => Make<CarouselItem>(n, p, true, typeof(Image))).ToList(); }
			(car.leftCarousel, car.rightCarousel) = (Items("Left"), Items("Right"));

			// Inactive Damage popup carrying its point value; the three made below are worth 2, 5
			// and 10.
			GameObject Popup(string n, int points) { var d = Make<Damage>(n, ui, false, typeof(Image)); (d.damageDone, d.gameController) = (points, gc); return d.gameObject; }
			(h.gameController, h.gridManager, h.inputManager) = (gc, grid, input);
			// The hulk is placed at (-150, -120) and remembers it as its start.
			h.transform.position = h.startPosition = new Vector2(-150, -120);
			h.exitDirection = "Right"; // the centre starts on its left layout, whose way out is to the right
			(h.boomGraphic, h.avenger1Boom, h.avenger2Boom) = (Go("Boom", null, false, typeof(Explosion)), Go("Boom1", null, false, typeof(Explosion)), Go("Boom2", null, false, typeof(Explosion)));
			(h.damageTwo, h.damageFive, h.damageTen) = (Popup("DamageTwo", 2), Popup("DamageFive", 5), Popup("DamageTen", 10));
			// Four inactive encouragements; after a redirect the test expects exactly one shown.
			h.encouragements = Enumerable.Range(0, 4).Select(i => Go("Encouragement" + i, ui, false, typeof(Image), typeof(Encouragement))).ToArray();

			(input.hulk, input.gridManager, input.numberOfInputs) = (h, grid, 1);
			// Eight prompts and eight trackers, indexed like InputManager.InputTypes; the prompt
			// test uses tapImages[t] for t from 0 to 7.
			input.tapImages = Enumerable.Range(0, 8).Select(i => Go("Prompt" + i, ui, false, typeof(Image), typeof(PromptLerp))).ToArray();
			input.tapTrackers = Enumerable.Range(0, 8).Select(i => Go("Tracker" + i, ui, false, typeof(PromptToggle))).ToArray();
			input.projectile1 = Make<Projectiles>("Projectile1", null, false, typeof(SpriteRenderer), typeof(BoxCollider2D));
			input.projectile2 = Make<Projectiles>("Projectile2", null, false, typeof(SpriteRenderer), typeof(BoxCollider2D));
			// The beam's far end is the hulk; the first test expects a 16-vertex mesh on it.
			var beam = Make<BeamRenderer>("IronBeam", null, true, typeof(BeamAnimator));
			(input.ironBeam, beam.objectB) = (beam.gameObject, h.transform);
			// The two tap areas are buttons, so Click on them calls the input manager's tap
			// methods.
			Button(ui, "AvengerOneArea", input.AvengerOneTap);
			Button(ui, "AvengerTwoArea", input.AvengerTwoTap);

			(grid.tilePrefab, grid.TileMap, grid.hulk, grid.testProjectile, grid.carousel) = (TilePrefab(), Go("TileMap").transform, h, input.projectile1, car);

			// Five-page comic; only the first page can zoom, and it gets the strip's panel group.
			SnapDrag comic = Strip("ComicReader", ui, 5);
			comic.comicLayouts[0].gameObject.AddComponent<ComicZoom>().panelGroup = comic.panelGroup;
			(gc.hulk, gc.gridManager, gc.inputManager, gc.carousel, gc.comicReader, gc.comicPanels) = (h, grid, input, car.gameObject, comic.gameObject, comic.comicPanels);
			// Loss and win wrappers start inactive, each holding a two-page strip.
			gc.losePanels = Go("LosePanels", ui, false); gc.lossPanel = Strip("LossPanel", gc.losePanels.transform, 2).gameObject;
			gc.winPanels = Go("WinPanels", ui, false); gc.winPanel = Strip("WinPanel", gc.winPanels.transform, 2).gameObject;
			// Both end strips start at x 2048; the tests expect them near there right after the
			// round ends and at 0 about 1.6 s later.
			gc.lossPanel.transform.localPosition = gc.winPanel.transform.localPosition = new Vector3(2048, 0, 0);
			// The tests find these buttons with GameObject.Find, which only returns active
			// objects, so a button is only reachable while its pregame panel is shown.
			gc.lockedPregame = Go("LockedPregame", ui, false); Button(gc.lockedPregame.transform, "UnlockNow", gc.UnlockNow);
			gc.unlockedPregame = Go("UnlockedPregame", ui, false); Button(gc.unlockedPregame.transform, "Play", gc.PlayGame);
			// Restart starts hidden; the tests expect it shown once a round ends.
			gc.restartButton = Button(ui, "Restart", gc.RestartGame, false);
			gc.endResult = Go("EndResult", ui); Button(gc.endResult.transform, "Quit", gc.QuitGame);
			(gc.pauseButton, gc.hulkBuster, gc.endPosition) = (Go("PauseButton", ui).transform, Go("HulkBuster", null, true, typeof(SpriteRenderer)), new Vector3(40, 30, 0));
			// timeRemaining is the Text that Fill supplied; the round starts at "2:00".
			gc.timeRemaining.text = "2:00";
			gc.fadeToBlack = Make<FadeBlack>("FadeBlack", ui, true, typeof(Image));
			// The end-of-round meter lives on the SuperTap object, and its own button starts
			// hidden.
			var end = gc.superTap = Go("SuperTap", ui, false, typeof(EndConflict));
			var meter = end.GetComponent<EndConflict>();
			(meter.gameController, meter.superTap) = (gc, Button(end.transform, "SuperTapButton", meter.SuperTap, false));
			// Four inactive shock animators; the tap count decides how many are shown.
			meter.shockEffects = Enumerable.Range(0, 4).Select(i => Make<Animator>("Shock" + i, end.transform, false)).ToArray();

			// Localization swaps the first prompt's image and the comic pages' images.
			var loc = Make<GameLocalization>("GameLocalization");
			(loc.tap, loc.comicPanels) = (input.tapImages[0].GetComponent<Image>(), comic.comicLayouts.Select(l => l.GetComponent<Image>()).ToArray());
		}

		/// <summary>
		/// Loads Comic, which runs Build, then runs three frames before returning.
		/// </summary>
		static void Load() { Application.LoadLevel("Comic"); Step(3); }
		static void Open(bool unlocked)
		{
			// Fresh state, then a launch and a wait of up to 300 for MainMenu.
			AppHost.Fresh();
			AppHost.Launch();
			Assert.True(RunUntil(() => Application.loadedLevelName == "MainMenu", 300));
			// Unlocking is stored before the load, so the level opens unlocked.
			if (unlocked) PlayerPrefs.SetInt("COMIC", 1);
			// Must be set before Load so loading Comic runs Build.
			Scenes["Comic"] = Build;
			Load();
		}

		/// <summary>
		/// A whole drag in one call: begin, drag and end with the same event data.
		/// </summary>
		static void Drag(GameObject target, PointerEventData data)
		{
			ExecuteEvents.Execute(target, data, ExecuteEvents.beginDragHandler);
			ExecuteEvents.Execute(target, data, ExecuteEvents.dragHandler);
			ExecuteEvents.Execute(target, data, ExecuteEvents.endDragHandler);
		}

		/// <summary>
		/// One horizontal drag on the comic by dx, then 0.6 s to settle; returns the panels' x.
		/// From the start, -1500 ends at -2048.
		/// </summary>
		static float Drag(float dx)
		{
			Drag(gc.comicReader, new PointerEventData(null) { delta = new Vector2(dx, 0) });
			RunFor(0.6f);
			return gc.comicPanels.localPosition.x;
		}

		// Reads the comic to its end, as the player does, then plays through the countdown.
		static void Play()
		{
			// -4500 reaches the last page (-5120), which ends the reading.
			Drag(-4500);
			Click(GameObject.Find("Play"));
			// Waits up to 300 for the countdown to finish.
			Assert.True(RunUntil(() => !gc.gameCountdown, 300));
		}

		/// <summary>
		/// The tile that holds the hero the grid returns for lane "First".
		/// </summary>
		static Tile Centre => gc.gridManager.GetAvenger("First").GetComponentInParent<Tile>();
		/// <summary>
		/// SendMessage runs the handler at once, so asserts right after Touch see its effect
		/// without a Step.
		/// </summary>
		static void Touch(Transform other) => hulk.SendMessage("OnTriggerEnter2D", other.GetComponent<Collider2D>());
		/// <summary>
		/// No exception and no log line starting with "Error: ".
		/// </summary>
		static void Clean() { Assert.Empty(Exceptions); Assert.DoesNotContain(Log, l => l.StartsWith("Error: ")); }

		[Fact]
		public void ARoundFromTheLockedPregameThroughAMatchedPromptToTheLoss_RestartSkipsTheComic()
		{
			// Opened locked: PlayGame leaves the locked pregame up and neither the countdown nor
			// the timer moves.
			Open(false);
			gc.PlayGame();
			RunFor(4f);
			Assert.True(gc.lockedPregame.activeSelf && gc.gameCountdown && gc.gameTimer == 0 && gc.timeRemaining.text == "2:00");
			// UnlockNow leaves for Discover_US and stores "NewGame" under "Comic".
			Click(GameObject.Find("UnlockNow"));
			Step();
			Assert.Equal(("Discover_US", "NewGame"), (Application.loadedLevelName, PlayerPrefs.GetString("Comic")));
			PlayerPrefs.SetInt("COMIC", 1); // what the comic scan in Discover stores
			Load();

			// Once unlocked, the level opens reading the comic with the unlocked pregame behind
			// it.
			Assert.True(gc.readingComic && gc.comicReader.activeSelf && gc.unlockedPregame.activeSelf);
			var loc = UnityEngine.Object.FindObjectOfType<GameLocalization>();
			Assert.True(loc.tap.sprite == loc.tapSprites[0] && loc.unlockStory.text == "us");
			Tile centre = Centre;
			Assert.Equal(("IronMan", "Thor"), (centre.leftAvenger.name, centre.rightAvenger.name));
			Assert.True(centre.leftAvenger.transform.IsChildOf(centre.transform));
			var car = gc.carousel.GetComponent<CarouselController>();
			// The carousels turn until index 2 shows the centre tile's heroes.
			Assert.True(RunUntil(() => car.leftCarousel[2].name == "IronMan" && car.rightCarousel[2].name == "Thor", 300));
			RunFor(3f);
			car.SetCarousel("BlackWidow", "Thor"); // two steps on the left, a second each
			// After five frames the left carousel hasn't moved yet; it reaches BlackWidow within
			// 90.
			Step(5);
			Assert.Equal("Thor", car.leftCarousel[2].name);
			Assert.True(RunUntil(() => car.leftCarousel[2].name == "BlackWidow", 90));
			// Past the last page the drag snaps to -5120 and reading ends.
			Assert.Equal(-5120f, Drag(-4500));
			Assert.False(gc.readingComic);

			Click(GameObject.Find("Play"));
			var seen = new System.Collections.Generic.List<string>();
			// Records each new countdown text; every change must come with one of the beep sounds
			// playing.
			for (int i = 0; i < 300 && gc.gameCountdown; i++)
			{
				Step();
				if (seen.LastOrDefault() == gc.countdownText.text) continue;
				seen.Add(gc.countdownText.text);
				Assert.True(gc.gameBeep.isPlaying || gc.gameBeepDone.isPlaying);
			}
			Assert.Equal(new[] { "3", "2", "1", "GO" }, seen);
			Assert.True(!gc.comicReader.activeSelf && gc.music2.volume == 1f && hulk.moveHulk);
			RunFor(0.9f);
			// 0.9 s after GO, plus the frames that passed, the clock reads 1:59.
			Assert.Equal("1:59", gc.timeRemaining.text);

			// Hitting the first obstacle starts an attack and shows the first prompt.
			Touch(centre.leftObstaclePath[0]);
			Step();
			Assert.True(hulk.hulkAttack && im.tapImages[0].activeSelf);
			// The wrong hero's area neither takes the input nor fires a projectile.
			Click(GameObject.Find("AvengerTwoArea"));
			Step();
			Assert.True(im.numberOfInputs == 1 && !im.projectile1.gameObject.activeSelf);
			// The right area takes the last input, fires, hides the prompt and triggers the hero's
			// attack.
			Click(GameObject.Find("AvengerOneArea"));
			Step();
			Assert.True(im.numberOfInputs == 0 && im.projectile1.gameObject.activeSelf && !im.tapImages[0].activeSelf);
			Assert.Contains("Attack", centre.leftAvenger.avengerAnimator.Triggers);
			Assert.Equal(16, im.ironBeam.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
			var sheetBeam = new GameObject("SheetBeam").AddComponent<BeamRenderer>(); // its sprite sits at (32, 16) in a 64 px sheet
			(sheetBeam.sprite, sheetBeam.objectA, sheetBeam.objectB) = (Sprite.Create(new Texture2D(64, 64), new Rect(32, 16, 32, 32), Vector2.zero), hulk.transform, centre.transform);
			Step();
			Vector2[] uv = sheetBeam.GetComponent<MeshFilter>().sharedMesh.uv;
			Assert.Equal((new Vector2(0.5f, 0.25f), new Vector2(1f, 0.75f)), (uv[0], uv[15]));
			Step(2);
			// Two frames later the attack is over and the hulk heads for the next obstacle.
			Assert.True(!hulk.hulkAttack && hulk.moveHulk && hulk.currentObstacle.name == "ExplosiveObstacle");

			// At 90 the display turns red, the alarm sounds and the third music track plays.
			gc.cityDamage = 90;
			Step();
			Assert.True(gc.damagePercent.text == "90%" && gc.damagePercent.color == Color.red && gc.gameAlarm.isPlaying && gc.music3.volume == 1f);
			// The explosive obstacle adds 10, which takes 90 to 100 and ends the round.
			Touch(centre.leftObstaclePath[1]);
			Assert.True(hulk.damageTen.activeSelf && hulk.currentObstacle.explosionSprite.activeSelf);
			Assert.True(RunUntil(() => gc.gameOver, 60));
			Assert.True(gc.cityDamage == 100 && gc.losePanels.activeSelf && !gc.gameAlarm.isPlaying);
			// The loss strip has only just started its slide from 2048.
			Assert.InRange(gc.lossPanel.transform.localPosition.x, 2000f, 2047f);
			RunFor(1.6f);
			Assert.Equal(0f, gc.lossPanel.transform.localPosition.x);
			Assert.True(gc.restartButton.activeSelf && gc.loseResult.activeSelf && gc.endResult.activeSelf);

			// Restart reloads Comic with "Restart" stored, and the level then skips the comic.
			Click(gc.restartButton);
			Step(3);
			Assert.Equal(("Comic", "Restart"), (Application.loadedLevelName, PlayerPrefs.GetString("Comic")));
			Assert.True(!gc.readingComic && !gc.comicReader.activeSelf && gc.unlockedPregame.activeSelf);
			Clean();
		}

		[Fact]
		public void TimeTextAndDifficultyBandsFollowTheElapsedTime()
		{
			// Each row sets the elapsed time and checks the clock, the hulk's input count and the
			// input manager's maximum. The text is whole seconds left after the frame's step: 25 s
			// plus a step leaves just under 95 s, truncated to 94, shown as 1:34.
			Open(true);
			Play();
			// The bands read the time before the frame adds its step; what an earlier band set stays.
			foreach (var (timer, text, inputs, random) in new[] { (9.5f, "1:50", 1, 2), (25f, "1:34", 1, 3), (45f, "1:14", 2, 4), (70f, "0:49", 2, 4), (100f, "0:19", 2, 4), (115f, "0:04", 2, 4) })
			{
				gc.gameTimer = timer;
				Step();
				Assert.Equal((text, inputs, random), (gc.timeRemaining.text, hulk.maxNumberInputs, im.maxRandom));
				// The clock turns red only once more than 110 s have passed.
				Assert.Equal(timer > 110f ? Color.red : Color.white, gc.timeRemaining.color);
			}
		}

		[Fact]
		public void OnlyTheInputOfTheTopPromptFiresIt_TheLastPromptDivertsTheHulk()
		{
			Open(true);
			Play();
			Touch(Centre.leftObstaclePath[0]);
			gc.PauseGame(); // a pause and resume in the attack leave the hulk at the obstacle
			gc.PauseGame();
			// In InputTypes order, so calls[t] matches type t, and t ^ 1 is the other hero's same
			// gesture (0 and 1, 2 and 3, and so on).
			string[] calls = { "AvengerOneTap", "AvengerTwoTap", "AvengerOneSwipe", "AvengerTwoSwipe", "AvengerOneDouble", "AvengerTwoDouble", "AvengerOneTriple", "AvengerTwoTriple" };
			for (int t = 0; t < calls.Length; t++)
			{
				// One prompt of type t on the queue with two inputs left. The other hero's call
				// changes nothing; the matching call takes one input and hides prompt t.
				im.inputsToFire.Clear();
				im.inputsToFire.Push((InputManager.InputTypes)t);
				im.numberOfInputs = 2;
				im.SendMessage(calls[t ^ 1]);
				Step();
				Assert.True(im.numberOfInputs == 2 && im.tapImages[t].activeSelf, calls[t ^ 1]);
				im.SendMessage(calls[t]);
				Step();
				Assert.True(im.numberOfInputs == 1 && !im.tapImages[t].activeSelf, calls[t]);
			}
			// The hero of each prompt fires it: the second hero's four, though the pattern's hero is the first.
			Assert.Equal(4, Centre.rightAvenger.avengerAnimator.Triggers.Count(n => n == "Attack"));
			im.numberOfInputs = 0;
			// With no inputs left, waits until the hulk has moved at least 0.5 s and one prompt is
			// queued, then answers it.
			Assert.True(RunUntil(() => hulk.moveTimer >= 0.5f && im.inputsToFire.Count == 1, 60));
			Step();
			im.SendMessage(calls[(int)im.inputsToFire.Peek()]);
			Step(2);
			// Answering the last prompt sends the hulk the redirect way, ending at (-275, 120).
			Assert.True(hulk.exitDirection == hulk.redirectDirection && hulk.endPosition == new Vector2(-275f, 120f));
			Assert.Single(hulk.encouragements, e => e.activeSelf);
			// While diverted, touching the obstacle starts no attack; the encouragement is gone
			// 1.6 s later.
			Touch(Centre.leftObstaclePath[0]);
			Assert.False(hulk.hulkAttack);
			RunFor(1.6f);
			Assert.DoesNotContain(hulk.encouragements, e => e.activeSelf);
			Clean();
		}

		[Fact]
		public void SnapDragSnapsToWholePanels_AndAPageZoomsOnADoubleTapAndFollowsTheDrag()
		{
			Open(true);
			var sd = gc.comicReader.GetComponent<SnapDrag>();
			// -1500 snaps to two pages; the swipe hint hides after the first drag.
			Assert.Equal(-2048f, Drag(-1500));
			Assert.False(sd.comicSwipe.activeSelf);
			// +548 from -2048 snaps back one page, and reading goes on with the background shown.
			Assert.Equal(-1024f, Drag(548));
			Assert.True(sd.backgroundPanel.activeSelf && gc.readingComic);
			Assert.Equal(-5120f, Drag(-3300));
			Assert.False(sd.backgroundPanel.activeSelf || gc.readingComic);
			// A double tap before readyForZoom doesn't zoom.
			sd.SendMessage("OnTap", new TapGesture(2));
			Assert.False(sd.zoomed);
			sd.readyForZoom = true;
			sd.SendMessage("OnTap", new TapGesture(2));
			// Zooming scales the reader to 2 and turns its layout off.
			Assert.True(sd.zoomed && !sd.panelGroup.enabled && sd.transform.localScale == new Vector3(2, 2, 1));
			var zoom = sd.comicLayouts[0].GetComponent<ComicZoom>();
			zoom.SendMessage("OnTap", new TapGesture(2));
			Assert.True(zoom.zoomed && zoom.transform.localScale == new Vector3(2, 2, 1));
			Vector3 DragPage()
			{
				Vector3 at = zoom.transform.position;
				// The drag moves the page by position minus press position: (560, 370) - (500,
				// 400) = (60, -30).
				Drag(zoom.gameObject, new PointerEventData(null) { pressPosition = new Vector2(500, 400), position = new Vector2(560, 370) });
				return zoom.transform.position - at;
			}
			Assert.True(DragPage() == new Vector3(60, -30, 0));
			zoom.SendMessage("OnTap", new TapGesture(2));
			// After a second double tap the page is no longer zoomed and a drag leaves it in
			// place.
			Assert.True(DragPage() == Vector3.zero);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void AtTimeUpTheHulkbusterLandsAndTheSuperTapMeterDecides(bool tapping)
		{
			Open(true);
			Play();
			// 0.01 s before the end, so time runs out within a step or two.
			gc.gameTimer = 119.99f;
			var end = gc.superTap.GetComponent<EndConflict>();
			Assert.True(RunUntil(() => end.superTap.activeSelf, 900));
			// At time up the hulk and centre tile are on the final tile, the fade shows the
			// arrival, and the Hulkbuster sits at endPosition.
			Assert.True(hulk.finalTile && Centre.finalTile && gc.fadeToBlack.arrival.activeSelf && gc.hulkBuster.transform.position == gc.endPosition);
			if (tapping)
			{
				// n clicks inside one frame, then one Step.
				void Tap(int n) { for (int i = 0; i < n; i++) Click(end.superTap); Step(); }
				Tap(20);
				// After 20 taps the second shock shows but not the fourth; after 35, the fourth
				// shows and the first runs faster.
				Assert.True(end.shockEffects[1].gameObject.activeSelf && !end.shockEffects[3].gameObject.activeSelf);
				Tap(15);
				Assert.True(end.shockEffects[3].gameObject.activeSelf && end.shockEffects[0].CurrentState == "Faster");
				Tap(20);
				// After 55 taps the round is won within 5.
				Assert.True(RunUntil(() => gc.gameSuccess, 5) && gc.winPanels.activeSelf && !gc.superTap.activeSelf);
				RunFor(1.6f);
				Assert.True(gc.winPanel.transform.localPosition.x == 0 && gc.winResult.activeSelf && !gc.loseResult.activeSelf);
			}
			else
			{
				// Without taps no shock shows, and the round is lost within 480 with the explosion
				// shown.
				RunFor(1f);
				Assert.DoesNotContain(end.shockEffects, a => a.gameObject.activeSelf);
				Assert.True(RunUntil(() => gc.gameOver, 480));
				Assert.True(gc.loseGame && !gc.winGame && end.explosion.activeSelf && gc.losePanels.activeSelf);
				RunFor(1.6f);
				Assert.True(gc.loseResult.activeSelf && !gc.winResult.activeSelf);
			}
			Assert.True(gc.restartButton.activeSelf);
			// Quit returns to MainMenu and stores "NewGame".
			Click(GameObject.Find("Quit"));
			Step();
			Assert.Equal(("MainMenu", "NewGame"), (Application.loadedLevelName, PlayerPrefs.GetString("Comic")));
			Clean();
		}

		[Fact]
		public void TheGridIsADiamondAndAShiftMovesEveryTileOneCell()
		{
			Open(true);
			GridManager grid = gc.gridManager;
			// Reads GridManager's private gameTiles array.
			Tile[,] Tiles() => (Tile[,])typeof(GridManager).GetField("gameTiles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(grid);
			// Diamond layout: x = (w + h) * 86 - 344 + ox and y = (w - h) * 56 + oy, so cell (2,
			// 2) sits at (ox, oy) and cell (0, 0) at x -344 + ox.
			Vector3 Cell(int w, int h, float ox, float oy) => new Vector3((w + h) * 86 - 344 + ox, (w - h) * 56 + oy, 0);
			// 25 tiles, one per cell of the 5 by 5 grid.
			Assert.Equal(25, grid.TileMap.childCount);
			// Each shift takes its direction's offset, and a tile leaving one edge comes in at the other. The
			// order is one the hulk can run: each new centre is a tile the last generation filled.
			foreach (var (shift, dw, dh, ox, oy) in new[] { ("", 0, 0, -45f, -50f), ("ShiftGridRight", -1, 0, -45f, -50f), ("ShiftGridUp", 0, -1, -70f, 30f), ("ShiftGridLeft", 1, 0, 30f, 20f), ("ShiftGridDown", 0, 1, 70f, -30f) })
			{
				// The empty shift only checks the first layout. For the others the grid is copied
				// first, so each new cell can be compared with where its tile was.
				var before = (Tile[,])Tiles().Clone();
				if (shift != "") grid.SendMessage(shift);
				Assert.True(RunUntil(() => !grid.transitionNeeded, 120));
				for (int w = 0; w < 5; w++)
					for (int h = 0; h < 5; h++)
					{
						// The tile now at (w, h) came from (w + dw, h + dh), wrapping mod 5: after
						// ShiftGridRight (dw -1), cell (0, h) holds the old (4, h).
						Assert.Same(before[(w + dw + 5) % 5, (h + dh + 5) % 5], Tiles()[w, h]);
						Assert.Equal(Cell(w, h, ox, oy), Tiles()[w, h].transform.position);
					}
			}
			// A tile that was an end piece and is filled for a direction again shows its direction only.
			Tile reused = Tiles()[2, 1];
			// Filled as the end piece first, then for Up.
			reused.PopulateTiles("FinalFront", 0);
			reused.PopulateTiles("Up", 0);
			Assert.True(!reused.finalTileLayout.activeSelf && !reused.finalFront.activeSelf && reused.roadTile.sprite == reused.normalRoad && reused.buildingImage.sprite != reused.buildingImages[4]);
			Clean();
		}
	}
}
