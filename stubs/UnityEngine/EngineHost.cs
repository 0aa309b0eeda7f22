// Not an engine API: the engine stand-in's own control class. It holds the stand-in's settings (also
// read from environment variables, so the start command and a try can set them), keeps the scene,
// delivers lifecycle messages in the engine's documented order and steps simulated frames. The host's
// part (the example program, a test) builds a scene's objects and calls Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class EngineHost
	{
		// ---- Settings ----
		public static string PersistentDataPath;
		public static string DataPath;
		public static string StreamingAssetsFolder;
		public static string PlayerPrefsFile;
		public static string BundleCacheFolder;
		public static NetworkReachability Reachability;
		public static bool IsDebugBuild;
		public static int ScreenWidth, ScreenHeight;
		public static float ScreenDpi;
		public static float FrameStep;
		public static float AnimationClipLength;
		public static int RandomSeed = Env("UNITY_RANDOM_SEED", 12345);
		/// <summary>Fixed hosts named by the code, mapped to a base URL on this machine (e.g. http://127.0.0.1:5000).</summary>
		public static readonly Dictionary<string, string> HostMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>What a level holds: the host's part adds the objects when the level loads.</summary>
		public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
		/// <summary>Level names in build order; a name loaded for the first time is appended.</summary>
		public static readonly List<string> Levels = new List<string>();
		public static readonly List<string> Log = new List<string>();
		public static readonly List<Exception> Exceptions = new List<Exception>();
		public static bool EchoLog = Env("UNITY_QUIET", 0) == 0;

		static int Env(string name, int fallback) => int.TryParse(Environment.GetEnvironmentVariable(name), out int v) ? v : fallback;
		static float EnvF(string name, float fallback) => float.TryParse(Environment.GetEnvironmentVariable(name), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v) ? v : fallback;
		static string EnvS(string name) { string v = Environment.GetEnvironmentVariable(name); return string.IsNullOrEmpty(v) ? null : v; }

		static EngineHost() { Reset(); }

		/// <summary>A fresh engine: the settings from the environment, an empty scene, time at zero, prefs reloaded from their file.</summary>
		public static void Reset()
		{
			foreach (GameObject go in all.ToArray()) go.destroyed = true;
			all.Clear(); coroutines.Clear(); destroyQueue.Clear(); levelQueue.Clear(); Scenes.Clear(); Levels.Clear();
			Log.Clear(); Exceptions.Clear(); HostMap.Clear();
			AndroidJavaObject.Calls.Clear(); WebCamTexture.Devices.Clear();
			PersistentDataPath = EnvS("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "app-persistent");
			DataPath = EnvS("UNITY_DATA_PATH") ?? Path.Combine(AppContext.BaseDirectory, "app.apk");
			StreamingAssetsFolder = EnvS("UNITY_STREAMING_ASSETS");
			PlayerPrefsFile = EnvS("UNITY_PLAYERPREFS");
			BundleCacheFolder = EnvS("UNITY_BUNDLE_CACHE");
			Reachability = Enum.TryParse(EnvS("UNITY_INTERNET") ?? "", true, out NetworkReachability r) ? r : NetworkReachability.ReachableViaLocalAreaNetwork;
			IsDebugBuild = Env("UNITY_DEBUG_BUILD", 0) != 0;
			ScreenWidth = Env("UNITY_SCREEN_WIDTH", 1536);
			ScreenHeight = Env("UNITY_SCREEN_HEIGHT", 2048);
			ScreenDpi = EnvF("UNITY_SCREEN_DPI", 320f);
			// Every Step advances time by this fixed amount, whereas Unity's Time.deltaTime
			// follows the real length of each frame.
			FrameStep = EnvF("UNITY_FRAME_STEP", 1f / 60f);
			AnimationClipLength = EnvF("UNITY_ANIMATION_CLIP_LENGTH", 1f);
			foreach (string pair in (EnvS("UNITY_HOST_MAP") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0) HostMap[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
			}
			Time.Reset();
			Input.Reset();
			Screen.Reset();
			Application.Reset();
			PlayerPrefs.Load();
			// Seeds Random with the same value at every Reset, so each run draws the same
			// sequence; Unity seeds its generator differently at each launch.
			UnityEngine.Random.InitState(RandomSeed);
			frameCount = 0;
			BuildingPrefab = false;
		}

		/// <summary>Reads the prefs file again (after PersistentDataPath or PlayerPrefsFile changed), as a new launch does.</summary>
		public static void ReloadPlayerPrefs() => PlayerPrefs.Load();

		/// <summary>Maps the given fixed hosts to a base URL on this machine.</summary>
		public static void MapHosts(string baseUrl, params string[] hosts) { foreach (string h in hosts) HostMap[h] = baseUrl.TrimEnd('/'); }

		internal static string MapUrl(string url)
		{
			if (!Uri.TryCreate(url, UriKind.Absolute, out Uri u) || !(u.Scheme == "http" || u.Scheme == "https")) return url;
			return HostMap.TryGetValue(u.Host, out string target) ? target.TrimEnd('/') + u.PathAndQuery : url;
		}

		// ---- Scene ----
		static readonly List<GameObject> all = new List<GameObject>();
		internal static bool BuildingPrefab;
		internal static void Register(GameObject go) => all.Add(go);
		internal static IEnumerable<GameObject> SceneObjects() => all.Where(g => g.inScene && !g.destroyed).ToArray();
		internal static bool IsLive(GameObject go) => go != null && !go.destroyed && go.inScene && go.activeInHierarchy;
		public static IEnumerable<GameObject> Roots => SceneObjects().Where(g => g.transform.parent == null);

		/// <summary>A GameObject kept out of the scene, as a prefab asset: no lifecycle, not found by Find. Children parented to it are out of the scene too.</summary>
		public static GameObject NewPrefab(string name)
		{
			BuildingPrefab = true;
			try { return new GameObject(name); } finally { BuildingPrefab = false; }
		}

		internal static void SetInScene(GameObject go, bool inScene)
		{
			go.inScene = inScene;
			foreach (Transform c in go.transform.children) SetInScene(c.gameObject, inScene);
		}

		static IEnumerable<GameObject> Subtree(GameObject go)
		{
			yield return go;
			foreach (Transform c in go.transform.children.ToArray())
				foreach (GameObject g in Subtree(c.gameObject)) yield return g;
		}
		static List<MonoBehaviour> LiveBehaviours(GameObject root) =>
			Subtree(root).Where(IsLive).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(m => m.awoken && m.enabled && !m.destroyed).ToList();

		/// <summary>Runs a change of active state or parent and delivers Awake, OnEnable and OnDisable for what it changed.</summary>
		internal static void Change(GameObject root, Action change)
		{
			var before = LiveBehaviours(root);
			change();
			foreach (MonoBehaviour mb in before)
				if (!mb.IsLive())
				{
					Send(mb, "OnDisable");
					if (!IsLive(mb.gameObject)) StopCoroutines(mb, c => true);
				}
			var beforeSet = new HashSet<MonoBehaviour>(before);
			foreach (GameObject g in Subtree(root).ToArray())
				foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToArray())
				{
					if (!IsLive(g) || mb.destroyed) continue;
					if (!mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
					if (mb.enabled && !beforeSet.Contains(mb) && IsLive(g)) Send(mb, "OnEnable");
				}
		}

		internal static void AwakeAndEnable(MonoBehaviour mb)
		{
			mb.awoken = true;
			Send(mb, "Awake");
			if (mb.enabled && mb.IsLive() && !mb.destroyed) Send(mb, "OnEnable");
		}

		internal static void SwapToRect(GameObject go)
		{
			Transform old = go.transform;
			var rt = new RectTransform { localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
			rt.parentTransform = old.parentTransform;
			if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rt;
			foreach (Transform c in old.children) { c.parentTransform = rt; rt.children.Add(c); }
			go.ReplaceTransform(rt);
		}

		// ---- Messages ----
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		internal static MethodInfo FindMethod(Type t, string name, int argCount)
		{
			var key = (t, name, argCount);
			if (methods.TryGetValue(key, out MethodInfo m)) return m;
			for (Type x = t; x != null && m == null; x = x.BaseType)
				m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == argCount);
			methods[key] = m;
			return m;
		}

		internal static void Send(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, 0);
			if (m != null) Invoke(mb, m, Array.Empty<object>(), name);
		}

		internal static bool SendWithValue(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, 1);
			if (m != null)
			{
				Type p = m.GetParameters()[0].ParameterType;
				if (value == null && p.IsValueType) value = Activator.CreateInstance(p);
				if (value == null || p.IsInstanceOfType(value)) { Invoke(mb, m, new[] { value }, name); return true; }
			}
			m = FindMethod(mb.GetType(), name, 0);
			if (m == null) return false;
			Invoke(mb, m, Array.Empty<object>(), name);
			return true;
		}

		static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args, string name)
		{
			try
			{
				object r = m.Invoke(mb, args);
				if (r is IEnumerator e) StartCoroutine(mb, e, name);
			}
			catch (TargetInvocationException ex) { Report(ex.InnerException ?? ex); }
		}

		internal static void Report(Exception ex)
		{
			Exceptions.Add(ex);
			Debug.LogError(ex.GetType().Name + ": " + ex.Message + "\n" + ex.StackTrace);
		}

		// ---- Coroutines ----
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static int frameCount;
		static bool inEndOfFrame;

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (!IsLive(owner.gameObject))
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			c.stack.Push(routine);
			coroutines.Add(c);
			Resume(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (Coroutine c in coroutines.Where(c => c.owner == (object)owner && !c.done && which(c)).ToArray())
			{
				c.done = true;
				coroutines.Remove(c);
			}
		}

		internal static IEnumerator InvokeLater(MonoBehaviour mb, string method, float delay, float repeat)
		{
			yield return new WaitForSeconds(delay);
			do
			{
				Send(mb, method);
				if (repeat < 0) yield break;
				yield return new WaitForSeconds(repeat);
			} while (true);
		}

		static void Advance(Coroutine c)
		{
			c.waitingOn = null; c.resumeAt = 0; c.resumeFrame = 0; c.endOfFrame = false; c.fixedStep = false;
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception ex) { Report(ex); Finish(c); return; }
				if (c.done) return;
				if (!moved)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) { Finish(c); return; }
					continue;
				}
				object y = top.Current;
				switch (y)
				{
					case null: c.resumeFrame = frameCount + 1; return;
					case WaitForSeconds w: c.resumeAt = Time.time + w.seconds; c.resumeFrame = frameCount + 1; if (w.seconds <= 0) c.resumeAt = 0; return;
					case WaitForEndOfFrame _: c.endOfFrame = true; c.resumeFrame = inEndOfFrame ? frameCount + 1 : frameCount; return;
					case WaitForFixedUpdate _: c.fixedStep = true; return;
					case Coroutine other: if (other.done) continue; c.waitingOn = other; return;
					case IEnumerator nested: c.stack.Push(nested); continue;
					case WWW www: c.waitingOn = www; return;
					case AsyncOperation op: c.waitingOn = op; return;
					default: c.resumeFrame = frameCount + 1; return;
				}
			}
		}

		/// <summary>Runs a coroutine to its next yield and queues it behind those that yielded before it: waiting
		/// coroutines resume in the order they yielded, as the engine's queue of delayed calls runs them.</summary>
		static void Resume(Coroutine c)
		{
			Advance(c);
			if (!c.done && coroutines.Remove(c)) coroutines.Add(c);
		}

		// A coroutine that waits on a finished one goes on at once, in the same frame.
		static void Finish(Coroutine c)
		{
			c.done = true;
			coroutines.Remove(c);
			foreach (Coroutine waiter in coroutines.Where(w => w.waitingOn == c && !w.done).ToArray())
				if (!waiter.owner.destroyed && IsLive(waiter.owner.gameObject)) Resume(waiter);
		}

		static bool Ready(Coroutine c, bool endOfFramePhase, bool fixedPhase)
		{
			if (c.done) return false;
			if (c.owner.destroyed || !IsLive(c.owner.gameObject)) { Finish(c); return false; }
			if (fixedPhase) return c.fixedStep;
			if (c.fixedStep) return false;
			if (c.endOfFrame != endOfFramePhase) return false;
			switch (c.waitingOn)
			{
				case Coroutine other: return other.done;
				case WWW www: return www.isDone;
				case AsyncOperation op: return op.isDone;
			}
			return frameCount >= c.resumeFrame && Time.time >= c.resumeAt;
		}

		static void RunCoroutines(bool endOfFramePhase, bool fixedPhase)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (Ready(c, endOfFramePhase, fixedPhase)) Resume(c);
		}

		// ---- Destroy ----
		static readonly List<(Object obj, float due)> destroyQueue = new List<(Object, float)>();
		internal static void ScheduleDestroy(Object obj, float delay)
		{
			if (obj == null) return;
			destroyQueue.Add((obj, Time.time + delay));
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			if (obj is GameObject go)
			{
				var subtree = Subtree(go).ToList();
				foreach (GameObject g in subtree)
					foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToArray())
						if (mb.awoken && mb.IsLive()) Send(mb, "OnDisable");
				foreach (GameObject g in subtree)
					foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToArray())
					{
						StopCoroutines(mb, c => true);
						if (mb.awoken) Send(mb, "OnDestroy");
					}
				go.transform.parentTransform?.children.Remove(go.transform);
				foreach (GameObject g in subtree)
				{
					g.destroyed = true;
					foreach (Component c in g.components) c.destroyed = true;
					all.Remove(g);
				}
			}
			else if (obj is Component comp)
			{
				if (comp is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the game object instead."); return; }
				if (comp is MonoBehaviour mb)
				{
					if (mb.awoken && mb.IsLive()) Send(mb, "OnDisable");
					StopCoroutines(mb, c => true);
					if (mb.awoken) Send(mb, "OnDestroy");
				}
				comp.owner?.components.Remove(comp);
				comp.destroyed = true;
			}
			else obj.destroyed = true;
		}

		// ---- Levels ----
		static readonly Queue<(string name, bool additive, AsyncOperation op)> levelQueue = new Queue<(string, bool, AsyncOperation)>();
		internal static int LevelIndex(string name)
		{
			int i = Levels.IndexOf(name);
			// An unknown level name is appended here and still loads, as an empty level when
			// Scenes has no entry for it; Unity cannot load a level missing from the build
			// settings and logs an error instead.
			if (i < 0) { Levels.Add(name); i = Levels.Count - 1; }
			return i;
		}
		internal static AsyncOperation QueueLevel(string name, bool additive)
		{
			var op = new AsyncOperation();
			levelQueue.Enqueue((name, additive, op));
			return op;
		}

		/// <summary>Loads a level now, as the end of a frame would: what the host's part does for the first scene.</summary>
		public static void LoadLevelNow(string name, bool additive = false)
		{
			if (!additive)
				foreach (GameObject root in Roots.ToArray())
					if (!root.keptOnLoad) DestroyNow(root);
			if (!additive) { Application.loadedLevelName = name; Application.loadedLevel = LevelIndex(name); }
			else LevelIndex(name);
			if (Scenes.TryGetValue(name, out Action build)) build();
			int index = LevelIndex(name);
			foreach (GameObject g in SceneObjects().ToArray())
				foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToArray())
					if (!mb.destroyed && mb.awoken && IsLive(g)) SendWithValueOnly(mb, "OnLevelWasLoaded", index);
		}
		static void SendWithValueOnly(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, 1);
			if (m != null) Invoke(mb, m, new[] { value }, name);
		}

		// ---- Frames ----
		public static int FrameCount => frameCount;

		/// <summary>One frame: Start, FixedUpdate steps, Update, coroutines, LateUpdate, end-of-frame coroutines, destroys, a pending level load.</summary>
		public static void Step()
		{
			frameCount++;
			Time.Advance(FrameStep);
			foreach (MonoBehaviour mb in Behaviours()) if (!mb.started && mb.IsLive()) { mb.started = true; Send(mb, "Start"); }
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-6f)
			{
				Time.BeginFixed();
				foreach (MonoBehaviour mb in Behaviours()) if (mb.started && mb.IsLive()) Send(mb, "FixedUpdate");
				RunCoroutines(false, true);
				Time.EndFixed();
			}
			foreach (MonoBehaviour mb in Behaviours()) if (mb.started && mb.IsLive()) Send(mb, "Update");
			RunCoroutines(false, false);
			foreach (MonoBehaviour mb in Behaviours()) if (mb.started && mb.IsLive()) Send(mb, "LateUpdate");
			inEndOfFrame = true;
			RunCoroutines(true, false);
			inEndOfFrame = false;
			// Objects queued through ScheduleDestroy go only after the end-of-frame coroutines, so
			// those coroutines still see them; Unity destroys such objects after the Update loop
			// and before rendering, which is ahead of WaitForEndOfFrame.
			foreach (var d in destroyQueue.ToArray())
				if (Time.time >= d.due) { destroyQueue.Remove(d); DestroyNow(d.obj); }
			while (levelQueue.Count > 0)
			{
				var (name, additive, op) = levelQueue.Dequeue();
				LoadLevelNow(name, additive);
				op.Complete();
			}
			Input.EndFrame();
		}

		static MonoBehaviour[] Behaviours() =>
			all.Where(g => g.inScene && !g.destroyed).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(m => !m.destroyed).ToArray();

		public static void Step(int frames) { for (int i = 0; i < frames; i++) Step(); }
		public static void RunFor(float seconds) { float end = Time.realtimeSinceStartup + seconds; while (Time.realtimeSinceStartup < end - 1e-6f) Step(); }
		// ---- Work off the main thread ----
		static int pendingWork;

		/// <summary>Runs work on a pool thread (a download, a backend query), counted so that RunUntil lets it progress.</summary>
		public static Task<T> OffMainThread<T>(Func<T> work)
		{
			System.Threading.Interlocked.Increment(ref pendingWork);
			return Task.Run(() => { try { return work(); } finally { System.Threading.Interlocked.Decrement(ref pendingWork); } });
		}
		public static Task OffMainThread(Action work) => OffMainThread<bool>(() => { work(); return true; });

		/// <summary>Steps frames until the condition holds (checked before each frame). While work runs off the main
		/// thread, a frame takes at least FrameStep of real time, so simulated time runs no faster than that work.
		/// False once maxFrames have passed and at least five seconds of real time.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames = 6000)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			for (int i = 0; i < maxFrames || clock.ElapsedMilliseconds < 5000; i++)
			{
				if (condition()) return true;
				long frameStart = clock.ElapsedMilliseconds;
				Step();
				while (pendingWork > 0 && clock.ElapsedMilliseconds - frameStart < FrameStep * 1000f) System.Threading.Thread.Sleep(1);
				if (frameCount % 4 == 0) System.Threading.Thread.Sleep(1);
			}
			return condition();
		}

		// ---- Instantiate ----
		internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null) return original.Copy();
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone;
			BuildingPrefab = true;
			try { clone = CloneGameObject(srcGo, map); }
			finally { BuildingPrefab = false; }
			foreach (var pair in map.ToArray())
				if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
			clone.name = srcGo.name + "(Clone)";
			Transform t = clone.transform;
			if (parent == null) { t.localPosition = srcGo.transform.position; t.localRotation = srcGo.transform.rotation; }
			if (pos.HasValue) t.localPosition = pos.Value;
			if (rot.HasValue) t.localRotation = rot.Value;
			if (parent != null)
			{
				Vector3 wp = t.localPosition; Quaternion wr = t.localRotation;
				t.parentTransform = parent;
				parent.children.Add(t);
				if (worldStays || pos.HasValue) { t.position = wp; t.rotation = wr; }
			}
			bool inScene = parent == null || parent.gameObject.inScene;
			Change(clone, () => SetInScene(clone, inScene));
			return original is Component oc ? (Object)map[oc] : clone;
		}

		static GameObject CloneGameObject(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, src.transform is RectTransform) { tag = src.tag, layer = src.layer };
			go.activeSelfFlag = src.activeSelfFlag;
			map[src] = go;
			map[src.transform] = go.transform;
			Transform s = src.transform, d = go.transform;
			d.localPosition = s.localPosition; d.localRotation = s.localRotation; d.localScale = s.localScale;
			if (s is RectTransform sr && d is RectTransform dr) CopyDeclared(typeof(RectTransform), sr, dr, map, true);
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.owner = go;
				go.components.Add(nc);
				map[c] = nc;
			}
			foreach (Transform child in s.children)
			{
				GameObject cc = CloneGameObject(child.gameObject, map);
				cc.transform.parentTransform = d;
				d.children.Add(cc.transform);
			}
			return go;
		}

		static readonly Assembly engineAssembly = typeof(EngineHost).Assembly;

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			for (Type t = src.GetType(); t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				if (t == typeof(Behaviour)) { ((Behaviour)dst).enabled = ((Behaviour)src).enabled; break; }
				CopyDeclared(t, src, dst, map, t.Assembly == engineAssembly);
			}
		}

		static void CopyDeclared(Type t, object src, object dst, Dictionary<Object, Object> map, bool everyField)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsInitOnly && !everyField) continue;
				if (!everyField && !Serialized(f)) continue;
				f.SetValue(dst, Remap(f.GetValue(src), map, 0));
			}
		}

		static bool Serialized(FieldInfo f) =>
			!f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !typeof(Delegate).IsAssignableFrom(f.FieldType);

		static object Remap(object v, Dictionary<Object, Object> map, int depth)
		{
			switch (v)
			{
				case null: return null;
				case string _: return v;
				case Object o: return map.TryGetValue(o, out Object m) ? m : o;
				// A listener on an object of the cloned hierarchy is pointed at its clone, as a persistent listener is.
				case Delegate d when d.Target is Object target && map.TryGetValue(target, out Object nt): return Delegate.CreateDelegate(d.GetType(), nt, d.Method);
				case Array a:
					if (a.GetType().GetElementType().IsPrimitive) return a.Clone();
					var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map, depth + 1), i);
					return na;
				case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
					var nl = (IList)Activator.CreateInstance(v.GetType());
					foreach (object e in list) nl.Add(Remap(e, map, depth + 1));
					return nl;
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || depth > 8 || !t.IsSerializable || typeof(Delegate).IsAssignableFrom(t)) return v;
			if (t.IsValueType && !t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(f => !f.FieldType.IsValueType)) return v;
			object copy = t.IsValueType ? v : RuntimeHelpers.GetUninitializedObject(t);
			for (Type x = t; x != null && x != typeof(object); x = x.BaseType)
				foreach (FieldInfo f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(copy, Remap(f.GetValue(v), map, depth + 1));
			return copy;
		}
	}

	/// <summary>Not an engine API: one call recorded by a plug-in stand-in (the native dialogs, the analytics service).</summary>
	public sealed class RecordedCall
	{
		public RecordedCall(string method, object[] args) { Method = method; Args = args; }
		public string Method { get; }
		public object[] Args { get; }
		public override string ToString() =>
			Method + "(" + string.Join(", ", Args.Select(a => a is string ? "\"" + a + "\"" : Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture))) + ")";
	}
}
