/*
 * Runs the 360 VR menu and experience scene on a hosted engine. BuildExperience assembles the
 * scene objects and sets their serialized fields, private ones too, by reflection. It stores them
 * in the static vr and counts builds, so a level reload shows as builds going from 1 to 2. Tests
 * aim the camera only by setting Input.gyro.attitude and stepping frames or seconds. Launch must
 * run first: it resets the count and registers the 360VR scene callback.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.Jobs
{
	// The 360 VR menu and the experience: one camera, gaze ray on layer 9, stages, shakes, restart, beam.
	public class VirtualRealityTests
	{
		/// <summary>
		/// Holds the objects the assertions read after a build.
		/// </summary>
		class Vr
		{
			public Gallenia360VRManager manager; public Transform pedestal;
			public Camera single; public Camera[] stereo; public GameObject crossHair; public Material green;
			public Hulkbuster360AnimationController hulk; public ParticleSystem[] shots; public ParticleEmitter[] thrust;
			public LineRenderer beam; public Transform start, info, action; public GameObject[] sequences;
		}

		/// <summary>
		/// Identity faces +z onto Restart at (0,0,5), a 90° yaw faces +x onto Target at (5,0,0),
		/// and 180° faces -z, where nothing is.
		/// </summary>
		static readonly Quaternion AtRestart = Quaternion.identity, AtTarget = Quaternion.Euler(0, 90, 0), Away = Quaternion.Euler(0, 180, 0);
		static int builds;
		/// <summary>
		/// Each build overwrites it, so tests take it right after loading 360VR.
		/// </summary>
		static Vr vr; // the experience scene's objects as last built

		// The scene's serialized fields (internal ones too), set as the engine's loader sets them.
		static T With<T>(T c, params object[] fieldsAndValues) where T : Component
		{
			// Arguments come as name/value pairs. An int given for an enum field is converted, so
			// ("ThisParticleEffect", 2) sets the member whose value is 2. An unknown name leaves f
			// null, and the next line throws.
			for (int i = 0; i < fieldsAndValues.Length; i += 2)
			{
				FieldInfo f = typeof(T).GetField((string)fieldsAndValues[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				object v = fieldsAndValues[i + 1];
				f.SetValue(c, f.FieldType.IsEnum ? System.Enum.ToObject(f.FieldType, v) : v);
			}
			return c;
		}
		/// <summary>
		/// Reads only non-public instance fields, looked up on the object's runtime type.
		/// </summary>
		static object Get(object o, string field) => o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

		// The experience scene: pedestal rig, restart switch ahead and a target to the right (layer 9), stage parts, weapon.
		static Vr BuildExperience()
		{
			// Counted at the start, so a reload raises the count as soon as its scene callback
			// runs.
			builds++;
			var v = new Vr();
			var root = new GameObject("Experience");
			// The root stays inactive until every field is set at the end, so components wake with
			// their references in place.
			root.SetActive(false);
			// The root sits at the origin, so setting the world position after parenting without
			// keeping world position also sets the local position.
			GameObject Go(string name, Vector3 pos = default, int layer = 0, bool active = true)
			{
				var g = new GameObject(name) { layer = layer };
				g.transform.SetParent(root.transform, false);
				g.transform.position = pos;
				g.SetActive(active);
				return g;
			}
			v.pedestal = Go("Pedestal").transform;
			v.single = AppHost.Add<Camera>("Single", v.pedestal);
			// Tagged MainCamera so that Camera.main lookups resolve to the single camera.
			v.single.gameObject.tag = "MainCamera";
			v.stereo = new[] { AppHost.Add<Camera>("Left", v.pedestal), AppHost.Add<Camera>("Right", v.pedestal) };
			var rig = With(v.pedestal.gameObject.AddComponent<CameraAlternator>(), "SingleCamera", v.single, "StereoCameras", v.stereo);
			v.pedestal.gameObject.AddComponent<GyroRotation>();

			// Restart and Target share layer 9 and both have colliders. The first test checks that
			// gazing at Target does not count toward a restart.
			var restart = Go("Restart", new Vector3(0, 0, 5), 9);
			restart.AddComponent<BoxCollider>();
			Go("Target", new Vector3(5, 0, 0), 9).AddComponent<BoxCollider>();
			v.crossHair = Go("CrossHair", active: false);
			v.crossHair.AddComponent<MeshRenderer>();
			v.green = new Material((Shader)null) { name = "Green" };
			// Four sequences, all hidden. Each panel opening shows one, and the index stops at 3.
			v.sequences = Enumerable.Range(0, 4).Select(i => Go("Sequence" + i, active: false)).ToArray();
			v.action = Go("ActionUI", active: false).transform;
			v.info = Go("InfoUI", new Vector3(0, 2, 5)).transform;
			v.info.gameObject.AddComponent<LookAtObject>().target = v.pedestal;
			var uiGo = Go("UI");
			uiGo.AddComponent<AudioSource>();
			var ui = With(uiGo.AddComponent<Gallenia360VRUIManager>(), "InfoUI", v.info, "ActionUI", v.action, "CrossHair", v.crossHair,
				"WhiteHair", new Material((Shader)null) { name = "White" }, "GreenHair", v.green, "RestartUI", restart.AddComponent<Animation>(),
				"SwitchIconRenderer", restart.AddComponent<MeshRenderer>(), "ActionSequences", v.sequences);

			var hulkGo = Go("Hulkbuster");
			v.hulk = hulkGo.AddComponent<Hulkbuster360AnimationController>();
			With(hulkGo.AddComponent<AnimationTest>(), "AnimationClipName", "idle");
			IndividualParticleSystemComponent Muzzle(int type, string field, object effects) => With(Go("Muzzle").AddComponent<IndividualParticleSystemComponent>(), "ThisParticleEffect", type, field, effects);
			// The shots start out playing, so the first test can check that the experience stops
			// them.
			ParticleSystem Shot() { var s = Go("Shot").AddComponent<ParticleSystem>(); s.Play(); return s; }
			v.shots = new[] { Shot(), Shot(), Shot() };
			v.thrust = new[] { Go("ThrustL").AddComponent<ParticleEmitter>(), Go("ThrustR").AddComponent<ParticleEmitter>() };
			// Effect types run 0, 0, 2, 0 (the enum value after each muzzle), matching the
			// trailing comment; the third muzzle drives the thrust emitters instead of a shot.
			var muzzles = new[] { Muzzle(0, "MyParticleEffect", new[] { v.shots[0] }), Muzzle(1, "MyParticleEffect", new[] { v.shots[1] }),
				Muzzle(2, "ThrustEmitters", v.thrust), Muzzle(0, "MyParticleEffect", new[] { v.shots[2] }) }; // Accuracy, Durability, Maneuverability, Accuracy
			v.manager = With(Go("VRManager").AddComponent<Gallenia360VRManager>(), "PedestalCamera", rig, "TurretAnimation", Go("Turret").AddComponent<Animation>(),
				"TargetsAnimation", Go("Targets").AddComponent<Animation>(), "HulkbusterController", v.hulk, "MyUIManager", ui, "muzzleShots", muzzles);

			GameObject Effect(string name) { var p = EngineHost.NewPrefab(name); p.AddComponent<ParticleSystem>(); return p; }
			var splash = Go("Splash");
			splash.AddComponent<MeshRenderer>();
			splash.AddComponent<ParticleSystem>();
			v.start = Go("StartPoint", new Vector3(0.5f, -0.5f, 0)).transform;
			var weapon = Go("Weapon").AddComponent<WeaponControlling>();
			weapon.lineRendererObj = Go("Beam");
			v.beam = weapon.lineRendererObj.AddComponent<LineRenderer>();
			weapon.splashObj = splash; weapon.start_point_obj = v.start; weapon.MAIN_COLOR = Color.red;
			// Prefabs, so a hit shows up as a "Hit(Clone)" object.
			weapon.targetObj = Effect("Hit"); weapon.targetObjPerTime = Effect("Sparks");
			weapon.listTextures = new Texture[] { new Texture2D(1, 1) };
			root.SetActive(true);
			// Published through the static vr because the scene callback discards the return
			// value.
			return vr = v;
		}

		static void Launch()
		{
			AppHost.Fresh();
			// Reset here because builds is a static of this test class, which ClearAppStatics does
			// not touch.
			builds = 0;
			EngineHost.Scenes["360VR"] = () => BuildExperience();
			AppHost.Launch();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu", 300));
		}

		[Fact]
		public void MenuLaunchesWhenUnlocked_ExperienceStartsOnOneCamera_GazeOnRestartReloads()
		{
			Launch();
			GameObject unlock = null, launch = null;
			EngineHost.Scenes["360VR-Menu"] = () =>
			{
				var splash = new GameObject("Splash");
				splash.AddComponent<LoadingSplashScreen>().canvas = splash.AddComponent<Canvas>();
				unlock = new GameObject("Unlock");
				launch = new GameObject("Launch");
				launch.AddComponent<LoadSceneButton>().sceneToLoad = "360VR";
				launch.AddComponent<Button>().onClick.AddListener(launch.GetComponent<LoadSceneButton>().LoadScene);
				var menu = AppHost.Add<VRMenuManager>("VRMenu");
				menu.unlockBtn = unlock; menu.launchBtn = launch;
			};
			EngineHost.LoadLevelNow("360VR-Menu");
			EngineHost.Step();
			// Without the unlock pref, only the unlock button shows.
			Assert.True(unlock.activeSelf && !launch.activeSelf);
			Assert.Equal("360VR-Menu", GalleniaCache.lastLevel);
			// The VR unlock key set to 1 makes the reloaded menu show launch instead.
			PlayerPrefs.SetInt(DiscoverManager.ALT_UNLOCK.VR.ToString(), 1); // what the comic-sign scan stores
			EngineHost.LoadLevelNow("360VR-Menu");
			EngineHost.Step();
			Assert.True(!unlock.activeSelf && launch.activeSelf);

			// Facing away, so nothing is gazed at when the experience starts.
			Input.gyro.attitude = Away;
			ExecuteEvents.Execute(launch, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
			EngineHost.Step(2);
			Vr v = vr;
			Assert.Equal("360VR", Application.loadedLevelName);
			Assert.Equal(30, Application.targetFrameRate);
			Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
			Assert.True(v.single.enabled);
			Assert.All(v.stereo, c => Assert.False(c.enabled));
			Assert.All(v.shots, s => Assert.False(s.isPlaying));
			Assert.All(v.thrust, e => Assert.False(e.emit));
			Assert.True(v.hulk.GetComponent<Animation>().IsPlaying("idle"));
			// A dot product above 0.999 means InfoUI faces the pedestal within about 2.6°.
			Assert.True(Vector3.Dot(v.info.forward, (v.pedestal.position - v.info.position).normalized) > 0.999f);

			// Gaze on the restart switch, then away before its slow spin ends: no reload.
			Input.gyro.attitude = AtRestart;
			// Five seconds on the switch then ten away: the spin restarts from zero, so builds
			// stays 1.
			EngineHost.RunFor(5);
			Input.gyro.attitude = Away;
			EngineHost.RunFor(10);
			Assert.Equal(1, builds);
			// Or straight onto the target, also on layer 9: no reload either.
			Input.gyro.attitude = AtRestart;
			EngineHost.RunFor(5);
			// Jumping straight to Target, also on layer 9, still breaks the gaze on Restart.
			Input.gyro.attitude = AtTarget;
			EngineHost.RunFor(10);
			Assert.Equal(1, builds);
			// Gaze held through the whole spin (10 s): the level reloads.
			Input.gyro.attitude = AtRestart;
			// The reload comes only after 10 s: none at 9.5 s, one after a further second.
			EngineHost.RunFor(9.5f);
			Assert.Equal(1, builds);
			EngineHost.RunFor(1);
			Assert.Equal(2, builds);
			Assert.Equal("360VR", Application.loadedLevelName);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void CrosshairFollowsHitOnlyInDurability_PanelIndexStopsAt3_ShakeReturnsToRest_BeamWhileHeld_EndLoadsMenu()
		{
			Launch();
			// Set before loading, so the gaze ray hits Target from the first frame.
			Input.gyro.attitude = AtTarget;
			EngineHost.LoadLevelNow("360VR");
			Vr v = vr;
			EngineHost.Step(2);
			bool Green() => v.crossHair.GetComponent<MeshRenderer>().material == v.green;
			bool InputFlag() => (bool)Get(v.hulk, "INPUTisBEINGRECEIVED");
			Assert.False(v.crossHair.activeSelf || Green() || InputFlag());
			// Only Durability turns the crosshair green and sets the Hulkbuster's private input
			// flag when aimed at the target. Looking away clears both, and Accuracy below leaves
			// them off.
			v.manager.SendMessage("ChangeStateTo", 3); // Durability, from an animation event
			EngineHost.Step();
			Assert.True(v.crossHair.activeSelf && Green() && InputFlag());
			Input.gyro.attitude = Away;
			EngineHost.Step();
			Assert.False(Green() || InputFlag());
			v.manager.SendMessage("ChangeStateTo", 2); // Accuracy
			Input.gyro.attitude = AtTarget;
			EngineHost.Step(2);
			Assert.False(Green() || InputFlag());

			// Five openings of the action panel: the sequence shown stops at the last one.
			MethodInfo toggle = typeof(Gallenia360VRManager).GetMethod("ToggleActionStatUserInterface", BindingFlags.Instance | BindingFlags.NonPublic);
			var shown = new System.Collections.Generic.List<int>();
			for (int i = 0; i < 5; i++)
			{
				// The arguments (true, false) open the panel and (false, false) close it. After
				// each second-long open, the panel's scale must be 17, 13, 1.
				toggle.Invoke(v.manager, new object[] { true, false });
				EngineHost.RunFor(1);
				Assert.Equal(new Vector3(17, 13, 1), v.action.localScale);
				shown.Add(System.Array.FindIndex(v.sequences, s => s.activeSelf));
				toggle.Invoke(v.manager, new object[] { false, false });
				EngineHost.RunFor(1);
				Assert.False(v.action.gameObject.activeSelf);
			}
			// Five openings show sequences 0 to 3, then 3 again.
			Assert.Equal(new[] { 0, 1, 2, 3, 3 }, shown);

			// Strength shakes the camera after 13 s for 5 s, then it is back at rest.
			Vector3 rest = v.pedestal.localPosition;
			// State 1 shakes the pedestal only after 13 s. It must be unmoved at 12.9 s.
			v.manager.SendMessage("ChangeStateTo", 1);
			EngineHost.RunFor(12.9f);
			Assert.Equal(rest, v.pedestal.localPosition);
			float moved = 0;
			// The largest offset over sixty frames must pass 0.1, showing a shake happened.
			for (int i = 0; i < 60; i++) { EngineHost.Step(); moved = Mathf.Max(moved, (v.pedestal.localPosition - rest).magnitude); }
			Assert.True(moved > 0.1f);
			// Five more seconds end the shake, with the pedestal back exactly at rest.
			EngineHost.RunFor(5);
			Assert.Equal(rest, v.pedestal.localPosition);

			// Fire held: the beam runs from the start point to the aimed collider's face; released: hidden.
			Input.gyro.attitude = AtRestart;
			// A held left button fires. The beam must appear, start at the start point and be red.
			Input.MouseButtons[0] = true;
			EngineHost.Step(5);
			Assert.True(v.beam.gameObject.activeSelf);
			Assert.Equal(v.start.position, v.beam.Positions[0]);
			// The Restart box has unit size at z = 5, so its near face, where the beam ends, is at
			// z = 4.5.
			Assert.True((v.beam.Positions[1] - new Vector3(0, 0, 4.5f)).magnitude < 1e-4f);
			Assert.Equal(Color.red, v.beam.StartColor);
			Assert.NotNull(GameObject.Find("Hit(Clone)"));
			Input.MouseButtons[0] = false;
			EngineHost.Step();
			Assert.False(v.beam.gameObject.activeSelf);

			// State 10 ends the experience and loads the menu level.
			v.manager.SendMessage("ChangeStateTo", 10); // End
			EngineHost.Step();
			Assert.Equal("360VR-Menu", Application.loadedLevelName);
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
