using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.Jobs
{
	// J11: the Comic level's round. The host's part builds the level's objects as it loads (BuildComic)
	// and sends what the engine's physics and the gesture plug-in would: OnTriggerEnter2D and OnTap.
	public class GameTests
	{
		static Transform ui;
		static GameObject sounds;
		static GameController gc;
		static Hulk hulk => gc.hulk;
		static InputManager im => gc.inputManager;

		static GameObject Go(string name, Transform parent = null, bool active = true, params Type[] types)
		{
			var go = new GameObject(name, typeof(RectTransform));
			if (parent != null) go.transform.SetParent(parent, false);
			go.SetActive(active);
			foreach (Type t in types) go.AddComponent(t);
			return go;
		}
		static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component => Go(name, parent, active, typeof(T)).GetComponent<T>();
		static GameObject Button(Transform parent, string name, UnityAction act, bool active = true)
		{
			var b = Add<Button>(name, parent, active);
			b.onClick.AddListener(act);
			return b.gameObject;
		}
		static void Click(GameObject go) => ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		static Sprite[] Sprites(string n) => Enumerable.Range(0, 5).Select(i => Sprite.Placeholder(n + i)).ToArray();

		// Plain scene parts that are only played, shown or drawn: sounds, sprites, controllers, texts, markers.
		static void Fill(Component c)
		{
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				Type t = f.FieldType;
				if (f.GetValue(c) != null) continue;
				object v = null;
				if (t == typeof(AudioSource)) { var a = sounds.AddComponent<AudioSource>(); a.clip = new AudioClip { length = 0.5f }; v = a; }
				else if (t == typeof(Sprite)) v = Sprite.Placeholder(f.Name);
				else if (t == typeof(Sprite[])) v = Sprites(f.Name);
				else if (t == typeof(string[])) v = new[] { "en", "fr", "es", "us" };
				else if (t == typeof(RuntimeAnimatorController)) v = new RuntimeAnimatorController { name = f.Name };
				else if (t == typeof(GameObject)) v = Go(f.Name, ui, false);
				else if (t == typeof(Animator)) v = c.GetComponent<Animator>() ?? c.gameObject.AddComponent<Animator>();
				else if (t == typeof(Text) || t == typeof(Image)) v = c.GetComponent(t) ?? Go(f.Name, ui, true, t).GetComponent(t);
				else if (t == typeof(Text[])) v = new[] { Add<Text>(f.Name, ui) };
				else if (t == typeof(Image[])) v = new[] { Add<Image>(f.Name, ui) };
				else if (typeof(Component).IsAssignableFrom(t) && t != typeof(Transform)) v = c.GetComponent(t);
				if (v != null) f.SetValue(c, v);
			}
		}

		static SnapDrag Strip(string name, Transform parent, int panels)
		{
			var sd = Add<SnapDrag>(name, parent);
			sd.comicReader = (RectTransform)sd.transform;
			sd.comicReader.sizeDelta = new Vector2(1024, 768);
			sd.contentScroll = sd.GetComponent<ScrollRect>();
			sd.panelGroup = Add<HorizontalLayoutGroup>("Panels", sd.transform);
			sd.contentScroll.content = sd.comicPanels = (RectTransform)sd.panelGroup.transform;
			sd.comicLayouts = Enumerable.Range(0, panels).Select(i => Go("Panel" + i, sd.comicPanels, true, typeof(Image), typeof(LayoutElement)).GetComponent<LayoutElement>()).ToArray();
			sd.comicSwipe = Go("Swipe", sd.transform);
			sd.backgroundPanel = Go("Background", sd.transform);
			return sd;
		}

		static Tile TilePrefab()
		{
			GameObject root = EngineHost.NewPrefab("Tile");
			var tile = root.AddComponent<Tile>();
			tile.buildingImage = root.AddComponent<SpriteRenderer>();
			tile.buildingImages = Enumerable.Range(0, 5).Select(i => Sprite.Placeholder("Building" + i, 200, 336)).ToArray();
			tile.roadTile = Add<SpriteRenderer>("Road", root.transform);
			tile.normalRoad = Sprite.Placeholder("Road");
			tile.endRoad = Sprite.Placeholder("EndRoad");
			tile.leftTileLayout = Go("Left", root.transform, false);
			tile.rightTileLayout = Go("Right", root.transform, false);
			tile.upTileLayout = Go("Up", root.transform, false);
			tile.downTileLayout = Go("Down", root.transform, false);
			tile.finalTileLayout = Go("Final", root.transform, false);
			tile.finalFront = Go("FinalFront", tile.finalTileLayout.transform, false);
			tile.finalBack = Go("FinalBack", tile.finalTileLayout.transform, false);
			Avenger Hero(string n, string type, float x)
			{
				var a = Go(n, root.transform, true, typeof(Animator), typeof(BoxCollider2D), typeof(Avenger)).GetComponent<Avenger>();
				a.avengerName = n; a.avengerType = type; a.avengerAnimator = a.GetComponent<Animator>();
				a.handPosition = Go("Hand", a.transform).transform;
				a.transform.localPosition = new Vector3(x, 20, 0);
				return a;
			}
			tile.leftLAvengers = tile.rightLAvengers = tile.upLAvengers = tile.downLAvengers = new[] { Hero("CaptainAmerica", "First", -60), Hero("IronMan", "First", -60) };
			tile.leftRAvengers = tile.rightRAvengers = tile.upRAvengers = tile.downRAvengers = new[] { Hero("Hawkeye", "Second", 60), Hero("Thor", "Second", 60) };
			Transform Block(string n, float x, float y)
			{
				var o = Go(n, root.transform, true, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Obstacle)).GetComponent<Obstacle>();
				o.transform.localPosition = new Vector3(x, y, 0);
				o.obstacleStates = Sprites(n);
				o.explosionSprite = Go("Explosion", o.transform, false);
				o.groundMark = Go("GroundMark", o.transform, false);
				o.avengerLane = "First";
				return o.transform;
			}
			tile.leftObstaclePath = tile.rightObstaclePath = tile.upObstaclePath = tile.downObstaclePath = new[] { Block("Obstacle", 40, 30), Block("ExplosiveObstacle", 100, 70) };
			return tile;
		}

		static void BuildComic()
		{
			var cam = new GameObject("Main Camera").AddComponent<Camera>();
			cam.tag = "MainCamera"; cam.orthographic = true; cam.orthographicSize = 200;
			ui = Go("Canvas").transform;
			sounds = new GameObject("Sounds");
			// Created in this order, so their Starts run in it: the controller holds the hulk the grid set going.
			var h = Go("Hulk", null, true, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Hulk)).GetComponent<Hulk>();
			var grid = Add<GridManager>("GridManager");
			var input = Add<InputManager>("InputManager");
			gc = Add<GameController>("GameController");

			var car = Add<CarouselController>("Carousel", ui);
			string[] names = { "BlackWidow", "CaptainAmerica", "Hawkeye", "IronMan", "Thor" };
			RectTransform[] Slots(string side) => Enumerable.Range(0, 5).Select(i =>
			{
				var s = (RectTransform)Go(side + "Slot" + i, car.transform).transform;
				s.anchoredPosition = new Vector2(i * 100 - 200, 0);
				return s;
			}).ToArray();
			System.Collections.Generic.List<CarouselItem> Items(string side)
			{
				Transform p = Go(side, car.transform).transform;
				return names.Select(n =>
				{
					var it = Go(n, p, true, typeof(Image), typeof(CarouselItem)).GetComponent<CarouselItem>();
					it.mainImage = Sprite.Placeholder(n); it.smallerImage = Sprite.Placeholder(n + "Small");
					it.avengerText = Add<Text>("Label", it.transform);
					return it;
				}).ToList();
			}
			car.leftCarouselTrans = Slots("L"); car.rightCarouselTrans = Slots("R");
			car.leftCarousel = Items("Left"); car.rightCarousel = Items("Right");

			GameObject Popup(string n, int points)
			{
				var d = Go(n, ui, false, typeof(Image), typeof(Damage)).GetComponent<Damage>();
				d.damageDone = points; d.gameController = gc;
				Fill(d);
				return d.gameObject;
			}
			GameObject Boom(string n) { var x = Add<Explosion>(n, null, false); Fill(x); return x.gameObject; }
			h.gameController = gc; h.gridManager = grid; h.inputManager = input;
			h.startPosition = new Vector2(-150, -120); h.transform.position = h.startPosition;
			// The centre tile starts on its left layout, whose way out is to the right.
			h.exitDirection = "Right";
			h.boomGraphic = Boom("Boom"); h.avenger1Boom = Boom("Avenger1Boom"); h.avenger2Boom = Boom("Avenger2Boom");
			h.damageTwo = Popup("DamageTwo", 2); h.damageFive = Popup("DamageFive", 5); h.damageTen = Popup("DamageTen", 10);
			h.encouragements = Enumerable.Range(0, 4).Select(i =>
			{
				var e = Go("Encouragement" + i, ui, false, typeof(Image), typeof(Encouragement)).GetComponent<Encouragement>();
				e.startPos = new Vector2(-600, 0); e.endPos = new Vector2(600, 0);
				Fill(e);
				return e.gameObject;
			}).ToArray();
			Fill(h);

			input.hulk = h; input.gridManager = grid; input.numberOfInputs = 1;
			input.tapImages = Enumerable.Range(0, 8).Select(i =>
			{
				var p = Go("Prompt" + (InputManager.InputTypes)i, ui, false, typeof(Image), typeof(PromptLerp)).GetComponent<PromptLerp>();
				p.startPosition = new Vector3(0, -100, 0);
				Fill(p);
				return p.gameObject;
			}).ToArray();
			input.tapTrackers = Enumerable.Range(0, 8).Select(i => Go("Tracker" + i, ui, false, typeof(PromptToggle))).ToArray();
			Projectiles Shot(string n) => Go(n, null, false, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Projectiles)).GetComponent<Projectiles>();
			input.projectile1 = Shot("Projectile1"); input.projectile2 = Shot("Projectile2");
			input.ironBeam = Go("IronBeam", null, true, typeof(BeamRenderer), typeof(BeamAnimator));
			input.ironBeam.GetComponent<BeamRenderer>().sprite = Sprite.Placeholder("Beam", 64, 16);
			input.ironBeam.GetComponent<BeamRenderer>().objectB = h.transform;
			Button(ui, "AvengerOneArea", input.AvengerOneTap);
			Button(ui, "AvengerTwoArea", input.AvengerTwoTap);
			Fill(input);

			grid.tilePrefab = TilePrefab(); grid.TileMap = Go("TileMap").transform;
			grid.hulk = h; grid.testProjectile = input.projectile1; grid.carousel = car;

			SnapDrag comic = Strip("ComicReader", ui, 5);
			comic.comicLayouts[0].gameObject.AddComponent<ComicZoom>().panelGroup = comic.panelGroup;
			gc.hulk = h; gc.gridManager = grid; gc.inputManager = input; gc.carousel = car.gameObject;
			gc.comicReader = comic.gameObject; gc.comicPanels = comic.comicPanels;
			gc.losePanels = Go("LosePanels", ui, false); gc.lossPanel = Strip("LossPanel", gc.losePanels.transform, 2).gameObject;
			gc.winPanels = Go("WinPanels", ui, false); gc.winPanel = Strip("WinPanel", gc.winPanels.transform, 2).gameObject;
			gc.lossPanel.transform.localPosition = gc.winPanel.transform.localPosition = new Vector3(2048, 0, 0);
			gc.lockedPregame = Go("LockedPregame", ui, false); Button(gc.lockedPregame.transform, "UnlockNow", gc.UnlockNow);
			gc.unlockedPregame = Go("UnlockedPregame", ui, false); Button(gc.unlockedPregame.transform, "Play", gc.PlayGame);
			gc.restartButton = Button(ui, "Restart", gc.RestartGame, false);
			gc.endResult = Go("EndResult", ui); Button(gc.endResult.transform, "Quit", gc.QuitGame);
			gc.pauseButton = Go("PauseButton", ui).transform;
			gc.hulkBuster = Go("HulkBuster", null, true, typeof(SpriteRenderer), typeof(BoxCollider2D));
			gc.endPosition = new Vector3(40, 30, 0);
			gc.timeRemaining = Add<Text>("TimeRemaining", ui); gc.timeRemaining.text = "2:00";
			gc.fadeToBlack = Go("FadeBlack", ui, true, typeof(Image), typeof(FadeBlack)).GetComponent<FadeBlack>();
			Fill(gc.fadeToBlack);
			var end = Add<EndConflict>("SuperTap", ui, false);
			end.gameController = gc;
			end.superTap = Button(end.transform, "SuperTapButton", end.SuperTap, false);
			end.hulkBusterMeter = (RectTransform)Go("Meter", end.transform).transform;
			end.shockEffects = Enumerable.Range(0, 4).Select(i => Add<Animator>("Shock" + i, end.transform, false)).ToArray();
			Fill(end);
			gc.superTap = end.gameObject;
			Fill(gc);

			var loc = Add<GameLocalization>("GameLocalization");
			loc.tap = input.tapImages[0].GetComponent<Image>();
			loc.comicPanels = comic.comicLayouts.Select(l => l.GetComponent<Image>()).ToArray();
			Fill(loc);
		}

		static void Open(bool unlocked)
		{
			AppHost.Fresh();
			AppHost.Launch();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu", 300));
			if (unlocked) PlayerPrefs.SetInt("COMIC", 1);
			EngineHost.Scenes["Comic"] = BuildComic;
			Application.LoadLevel("Comic");
			EngineHost.Step(3);
		}

		static float Drag(float dx)
		{
			GameObject strip = gc.comicReader;
			var data = new PointerEventData(EventSystem.current) { delta = new Vector2(dx, 0) };
			ExecuteEvents.Execute(strip, data, ExecuteEvents.beginDragHandler);
			ExecuteEvents.Execute(strip, data, ExecuteEvents.dragHandler);
			ExecuteEvents.Execute(strip, data, ExecuteEvents.endDragHandler);
			EngineHost.RunFor(0.6f);
			return gc.comicPanels.localPosition.x;
		}

		// Reads the comic to its end, as the player does before the round, then plays through the countdown.
		static void Play()
		{
			Drag(-4500);
			Click(GameObject.Find("Play"));
			Assert.True(EngineHost.RunUntil(() => !gc.gameCountdown, 300));
		}

		static Tile Centre => gc.gridManager.GetAvenger("First").GetComponentInParent<Tile>();
		static void Touch(Transform other) => hulk.SendMessage("OnTriggerEnter2D", other.GetComponent<Collider2D>());

		[Fact]
		public void ARoundPlaysFromPlayThroughAMatchedPromptToTheLoss_RestartSkipsTheComic()
		{
			Open(true);
			Assert.True(gc.readingComic && gc.comicReader.activeSelf && gc.unlockedPregame.activeSelf);
			var loc = UnityEngine.Object.FindObjectOfType<GameLocalization>();
			Assert.Same(loc.tapSprites[0], loc.tap.sprite);
			Assert.Equal("us", loc.unlockStory.text);
			Tile centre = Centre;
			Assert.Equal(new[] { "IronMan", "Thor" }, new[] { centre.leftAvenger.name, centre.rightAvenger.name });
			Assert.True(centre.leftAvenger.gameObject.activeInHierarchy && centre.leftAvenger.transform.IsChildOf(centre.transform));
			var car = gc.carousel.GetComponent<CarouselController>();
			Assert.True(EngineHost.RunUntil(() => car.leftCarousel[2].name == "IronMan" && car.rightCarousel[2].name == "Thor", 300));

			Assert.Equal(-5120f, Drag(-4500));
			Assert.False(gc.readingComic);
			Click(GameObject.Find("Play"));
			var seen = new System.Collections.Generic.List<string>();
			for (int i = 0; i < 300 && gc.gameCountdown; i++)
			{
				EngineHost.Step();
				if (seen.LastOrDefault() == gc.countdownText.text) continue;
				seen.Add(gc.countdownText.text);
				Assert.True(gc.gameBeep.isPlaying || gc.gameBeepDone.isPlaying);
			}
			Assert.Equal(new[] { "3", "2", "1", "GO" }, seen);
			Assert.False(gc.comicReader.activeSelf);
			Assert.Equal(1f, gc.music2.volume);
			EngineHost.RunFor(0.9f);
			Assert.Equal("1:59", gc.timeRemaining.text);

			Touch(centre.leftObstaclePath[0]);
			EngineHost.Step();
			Assert.True(hulk.hulkAttack && im.tapImages[0].activeSelf);
			Click(GameObject.Find("AvengerTwoArea"));
			EngineHost.Step();
			Assert.Equal(1, im.numberOfInputs);
			Assert.False(im.projectile1.gameObject.activeSelf);
			Click(GameObject.Find("AvengerOneArea"));
			EngineHost.Step();
			Assert.Equal(0, im.numberOfInputs);
			Assert.True(im.projectile1.gameObject.activeSelf && !im.tapImages[0].activeSelf);
			Assert.Contains("Attack", centre.leftAvenger.avengerAnimator.Triggers);
			Assert.Equal(16, im.ironBeam.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
			EngineHost.Step(2);
			Assert.True(!hulk.hulkAttack && hulk.moveHulk);
			Assert.Same(centre.leftObstaclePath[1].GetComponent<Obstacle>(), hulk.currentObstacle);

			gc.cityDamage = 90;
			EngineHost.Step();
			Assert.Equal("90%", gc.damagePercent.text);
			Assert.True(gc.damagePercent.color == Color.red && gc.gameAlarm.isPlaying && gc.music3.volume == 1f);
			Touch(centre.leftObstaclePath[1]);
			Assert.True(hulk.damageTen.activeSelf && hulk.currentObstacle.explosionSprite.activeSelf);
			Assert.True(EngineHost.RunUntil(() => gc.gameOver, 60));
			Assert.Equal(100f, gc.cityDamage);
			Assert.True(gc.losePanels.activeSelf && !gc.gameAlarm.isPlaying);
			Assert.InRange(gc.lossPanel.transform.localPosition.x, 2000f, 2047f);
			EngineHost.RunFor(1.6f);
			Assert.Equal(0f, gc.lossPanel.transform.localPosition.x);
			Assert.True(gc.restartButton.activeSelf && gc.loseResult.activeSelf && gc.endResult.activeSelf);

			Click(gc.restartButton);
			EngineHost.Step(3);
			Assert.Equal("Restart", PlayerPrefs.GetString("Comic"));
			Assert.Equal("Comic", Application.loadedLevelName);
			Assert.True(!gc.readingComic && !gc.comicReader.activeSelf && gc.unlockedPregame.activeSelf);
			Assert.Empty(EngineHost.Exceptions);
			Assert.DoesNotContain(EngineHost.Log, l => l.StartsWith("Error: "));
		}

		[Fact]
		public void LockedComicHoldsThePregameAndTheTimer_UnlockNowOpensDiscover()
		{
			Open(false);
			gc.PlayGame();
			EngineHost.RunFor(4f);
			Assert.True(gc.lockedPregame.activeSelf && gc.gameCountdown);
			Assert.Equal(0f, gc.gameTimer);
			Assert.Equal("2:00", gc.timeRemaining.text);
			Click(GameObject.Find("UnlockNow"));
			EngineHost.Step();
			Assert.Equal("Discover_US", Application.loadedLevelName);
			Assert.Equal("NewGame", PlayerPrefs.GetString("Comic"));
		}

		[Fact]
		public void TimeTextAndDifficultyBandsFollowTheElapsedTime()
		{
			Open(true);
			Play();
			// The bands read the time before the frame adds its step; a value set in an earlier band stays.
			foreach (var (timer, text, inputs, random) in new[] { (9.5f, "1:50", 1, 2), (25f, "1:34", 1, 3), (45f, "1:14", 2, 4), (70f, "0:49", 2, 4), (100f, "0:19", 2, 4), (115f, "0:04", 2, 4) })
			{
				gc.gameTimer = timer;
				EngineHost.Step();
				Assert.Equal(text, gc.timeRemaining.text);
				Assert.Equal((inputs, random), (hulk.maxNumberInputs, im.maxRandom));
				Assert.Equal(timer > 110f ? Color.red : Color.white, gc.timeRemaining.color);
			}
		}

		[Fact]
		public void OnlyTheInputOfTheTopPromptFiresIt_TheLastPromptDivertsTheHulk()
		{
			Open(true);
			Play();
			Touch(Centre.leftObstaclePath[0]);
			string[] calls = { "AvengerOneTap", "AvengerTwoTap", "AvengerOneSwipe", "AvengerTwoSwipe", "AvengerOneDouble", "AvengerTwoDouble", "AvengerOneTriple", "AvengerTwoTriple" };
			for (int t = 0; t < calls.Length; t++)
			{
				im.inputsToFire.Clear();
				im.inputsToFire.Push((InputManager.InputTypes)t);
				im.numberOfInputs = 2;
				im.SendMessage(calls[t ^ 1]);
				EngineHost.Step();
				Assert.True(im.numberOfInputs == 2 && im.tapImages[t].activeSelf, calls[t ^ 1]);
				im.SendMessage(calls[t]);
				EngineHost.Step();
				Assert.True(im.numberOfInputs == 1 && !im.tapImages[t].activeSelf, calls[t]);
			}
			im.numberOfInputs = 0;
			Assert.True(EngineHost.RunUntil(() => hulk.moveTimer >= 0.5f && im.inputsToFire.Count == 1, 60));
			EngineHost.Step();
			im.SendMessage(calls[(int)im.inputsToFire.Peek()]);
			EngineHost.Step(2);
			Assert.Equal(hulk.redirectDirection, hulk.exitDirection);
			Assert.Equal(new Vector2(-275f, 120f), hulk.endPosition);
			Assert.Single(hulk.encouragements, e => e.activeSelf);
			Touch(Centre.leftObstaclePath[1].parent.Find("Obstacle"));
			Assert.False(hulk.hulkAttack);
			EngineHost.RunFor(1.6f);
			Assert.DoesNotContain(hulk.encouragements, e => e.activeSelf);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void SnapDragSnapsToWholePanels_AndZoomsOnADoubleTapOnceReady()
		{
			Open(true);
			var sd = gc.comicReader.GetComponent<SnapDrag>();
			Assert.Equal(-2048f, Drag(-1500));
			Assert.False(sd.comicSwipe.activeSelf);
			Assert.Equal(-1024f, Drag(548));
			Assert.True(sd.backgroundPanel.activeSelf && gc.readingComic);
			Assert.Equal(-5120f, Drag(-3300));
			Assert.False(sd.backgroundPanel.activeSelf || gc.readingComic);
			sd.SendMessage("OnTap", new TapGesture(2));
			Assert.False(sd.zoomed);
			sd.readyForZoom = true;
			sd.SendMessage("OnTap", new TapGesture(2));
			Assert.True(sd.zoomed && !sd.panelGroup.enabled && sd.transform.localScale == new Vector3(2, 2, 1));
			var zoom = sd.comicLayouts[0].GetComponent<ComicZoom>();
			zoom.SendMessage("OnTap", new TapGesture(1));
			Assert.False(zoom.zoomed);
			zoom.SendMessage("OnTap", new TapGesture(2));
			Assert.True(zoom.zoomed && zoom.transform.localScale == new Vector3(2, 2, 1));
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void AtTimeUpTheHulkbusterLandsAndTheSuperTapMeterDecides(bool tapping)
		{
			Open(true);
			Play();
			gc.gameTimer = 119.99f;
			var end = gc.superTap.GetComponent<EndConflict>();
			Assert.True(EngineHost.RunUntil(() => end.superTap.activeSelf, 900));
			Assert.True(hulk.finalTile && Centre.finalTile && gc.fadeToBlack.arrival.activeSelf);
			Assert.Equal(gc.endPosition, gc.hulkBuster.transform.position);
			Assert.InRange(Camera.main.orthographicSize, 75f, 199f);
			if (tapping)
			{
				void Tap(int n) { for (int i = 0; i < n; i++) Click(end.superTap); EngineHost.Step(); }
				Tap(20);
				Assert.True(end.shockEffects[1].gameObject.activeSelf && !end.shockEffects[3].gameObject.activeSelf);
				Tap(15);
				Assert.True(end.shockEffects[3].gameObject.activeSelf);
				Assert.Equal("Faster", end.shockEffects[0].CurrentState);
				Tap(20);
				Assert.True(EngineHost.RunUntil(() => gc.gameSuccess, 5));
				Assert.True(gc.winPanels.activeSelf && !gc.superTap.activeSelf);
				EngineHost.RunFor(1.6f);
				Assert.Equal(0f, gc.winPanel.transform.localPosition.x);
				Assert.True(gc.winResult.activeSelf && !gc.loseResult.activeSelf);
			}
			else
			{
				EngineHost.RunFor(1f);
				Assert.DoesNotContain(end.shockEffects, a => a.gameObject.activeSelf);
				Assert.True(EngineHost.RunUntil(() => gc.gameOver, 480));
				Assert.True(gc.loseGame && !gc.winGame && end.explosion.activeSelf && gc.losePanels.activeSelf);
				EngineHost.RunFor(1.6f);
				Assert.True(gc.loseResult.activeSelf && !gc.winResult.activeSelf);
			}
			Assert.True(gc.restartButton.activeSelf);
			Click(GameObject.Find("Quit"));
			EngineHost.Step();
			Assert.Equal("MainMenu", Application.loadedLevelName);
			Assert.Equal("NewGame", PlayerPrefs.GetString("Comic"));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TheGridIsADiamondAndAShiftMovesEveryTileOneCell()
		{
			Open(true);
			GridManager grid = gc.gridManager;
			FieldInfo cells = typeof(GridManager).GetField("gameTiles", BindingFlags.NonPublic | BindingFlags.Instance);
			Vector3 Cell(int w, int h, float ox, float oy) => new Vector3((w + h) * 86 - 344 + ox, (w - h) * 56 + oy, 0);
			var tiles = (Tile[,])cells.GetValue(grid);
			Assert.Equal(25, grid.TileMap.childCount);
			for (int w = 0; w < 5; w++)
				for (int h = 0; h < 5; h++)
					Assert.Equal(Cell(w, h, -45, -50), tiles[w, h].transform.position);
			// Each shift takes its direction's offset; a tile leaving one edge comes in at the other. The order
			// is one the hulk can run: each new centre is a tile the last generation filled.
			foreach (var (shift, dw, dh, ox, oy) in new[] { ("ShiftGridRight", -1, 0, -45f, -50f), ("ShiftGridUp", 0, -1, -70f, 30f), ("ShiftGridLeft", 1, 0, 30f, 20f), ("ShiftGridDown", 0, 1, 70f, -30f) })
			{
				var before = (Tile[,])((Tile[,])cells.GetValue(grid)).Clone();
				grid.SendMessage(shift);
				Assert.True(EngineHost.RunUntil(() => !grid.transitionNeeded, 120));
				tiles = (Tile[,])cells.GetValue(grid);
				for (int w = 0; w < 5; w++)
					for (int h = 0; h < 5; h++)
					{
						Assert.Same(before[(w + dw + 5) % 5, (h + dh + 5) % 5], tiles[w, h]);
						Assert.Equal(Cell(w, h, ox, oy), tiles[w, h].transform.position);
					}
			}
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
