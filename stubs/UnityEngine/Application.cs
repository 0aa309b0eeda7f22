// Stand-in for the engine's static services: Application (paths, platform, reachability, levels,
// OpenURL recorded), Time (simulated), Screen, Input (set by the host's part), PlayerPrefs (kept in a
// file), Debug (to the console), Caching, Resources and AsyncOperation. Settings come from EngineHost.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static class Application
	{
		public static readonly List<string> OpenedUrls = new List<string>();
		internal static void Reset() { OpenedUrls.Clear(); loadedLevelName = ""; loadedLevel = 0; targetFrameRate = -1; }

		public static string persistentDataPath { get { Directory.CreateDirectory(EngineHost.PersistentDataPath); return EngineHost.PersistentDataPath; } }
		public static string dataPath => EngineHost.DataPath;
		public static string streamingAssetsPath => EngineHost.StreamingAssetsFolder ?? "jar:file://" + EngineHost.DataPath + "!/assets";
		public static string temporaryCachePath => Path.Combine(EngineHost.PersistentDataPath, "cache");
		/// <summary>
		/// Always Android in this stub, whatever the host; Unity reports the platform the player
		/// actually runs on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static bool isEditor => false;
		public static bool isMobilePlatform => true;
		public static NetworkReachability internetReachability => EngineHost.Reachability;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static string loadedLevelName { get; internal set; } = "";
		public static int loadedLevel { get; internal set; }
		/// <summary>
		/// Always false in this stub, since queued levels are handled by EngineHost; Unity is true
		/// while a level loads.
		/// </summary>
		public static bool isLoadingLevel => false;
		/// <summary>
		/// A fixed "1.0" in this stub; Unity gives the application's own version string.
		/// </summary>
		public static string version => "1.0";

		public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("Application.OpenURL: " + url); }
		/// <summary>
		/// Only logs in this stub; Unity closes the running application.
		/// </summary>
		public static void Quit() { Debug.Log("Application.Quit"); }
		public static void LoadLevel(string name) => EngineHost.QueueLevel(name, false);
		public static void LoadLevel(int index) => EngineHost.QueueLevel(EngineHost.Levels[index], false);
		public static void LoadLevelAdditive(string name) => EngineHost.QueueLevel(name, true);
		public static void LoadLevelAdditive(int index) => EngineHost.QueueLevel(EngineHost.Levels[index], true);
		public static AsyncOperation LoadLevelAsync(string name) => EngineHost.QueueLevel(name, false);
		public static AsyncOperation LoadLevelAdditiveAsync(string name) => EngineHost.QueueLevel(name, true);
		public static AsyncOperation LoadLevelAdditiveAsync(int index) => EngineHost.QueueLevel(EngineHost.Levels[index], true);
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; private set; }
		/// <summary>
		/// Jumps straight from 0 to 1 when Complete runs in this stub; Unity also reports progress
		/// in between.
		/// </summary>
		public float progress => isDone ? 1f : 0f;
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
		internal void Complete() => isDone = true;
	}

	public static class Time
	{
		static float scaledTime, unscaled, dt, fixedT, savedDt;
		static bool inFixed;
		internal static void Reset() { scaledTime = unscaled = dt = fixedT = 0; timeScale = 1f; frameCount = 0; inFixed = false; }
		internal static void Advance(float step)
		{
			unscaled += step;
			unscaledDeltaTime = step;
			dt = step * timeScale;
			scaledTime += dt;
			frameCount++;
		}
		internal static void BeginFixed() { fixedT += fixedDeltaTime; inFixed = true; savedDt = dt; }
		internal static void EndFixed() { inFixed = false; dt = savedDt; }

		public static float time => inFixed ? fixedT : scaledTime;
		public static float deltaTime => inFixed ? fixedDeltaTime * timeScale : dt;
		public static float unscaledDeltaTime { get; private set; }
		public static float unscaledTime => unscaled;
		/// <summary>
		/// The simulated unscaled clock in this stub; Unity measures real wall-clock time.
		/// </summary>
		public static float realtimeSinceStartup => unscaled;
		public static float timeSinceLevelLoad => scaledTime;
		public static float fixedTime => fixedT;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		/// <summary>
		/// The raw frame step in this stub; Unity smooths it over recent frames.
		/// </summary>
		public static float smoothDeltaTime => dt;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }
	}

	public static class Screen
	{
		internal static void Reset() { orientation = ScreenOrientation.Portrait; sleepTimeout = SleepTimeout.SystemSetting; }
		public static int width => EngineHost.ScreenWidth;
		public static int height => EngineHost.ScreenHeight;
		public static float dpi => EngineHost.ScreenDpi;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; } = true;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
	}

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

	/// <summary>Input as the host's part sets it each frame: pointer, buttons, keys pressed this frame and touches.</summary>
	public static class Input
	{
		public static Vector3 mousePosition { get; set; }
		public static readonly bool[] MouseButtons = new bool[3];
		static readonly bool[] mouseLast = new bool[3];
		public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
		public static readonly HashSet<KeyCode> KeysHeld = new HashSet<KeyCode>();
		public static readonly List<Touch> Touches = new List<Touch>();
		public static Gyroscope gyro { get; } = new Gyroscope();
		public static Vector3 acceleration { get; set; }
		public static bool multiTouchEnabled { get; set; } = true;

		internal static void Reset() { mousePosition = Vector3.zero; Array.Clear(MouseButtons); Array.Clear(mouseLast); KeysDown.Clear(); KeysHeld.Clear(); Touches.Clear(); gyro.Reset(); }
		internal static void EndFrame() { KeysDown.Clear(); Array.Copy(MouseButtons, mouseLast, 3); }

		public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);
		public static bool GetKey(KeyCode key) => KeysHeld.Contains(key) || KeysDown.Contains(key);
		/// <summary>
		/// Always false in this stub; Unity is true in the frame a key is released.
		/// </summary>
		public static bool GetKeyUp(KeyCode key) => false;
		public static bool GetMouseButton(int b) => MouseButtons[b];
		public static bool GetMouseButtonDown(int b) => MouseButtons[b] && !mouseLast[b];
		public static bool GetMouseButtonUp(int b) => !MouseButtons[b] && mouseLast[b];
		public static int touchCount => Touches.Count;
		public static Touch[] touches => Touches.ToArray();
		public static Touch GetTouch(int index) => Touches[index];
		/// <summary>
		/// Always 0 in this stub; Unity reads the configured input axis.
		/// </summary>
		public static float GetAxis(string axis) => 0f;
		/// <summary>
		/// Always false in this stub; Unity reports the named virtual button.
		/// </summary>
		public static bool GetButtonDown(string button) => false;
	}

	/// <summary>The device's gyroscope; the host's part moves its attitude.</summary>
	public class Gyroscope
	{
		public bool enabled { get; set; }
		public Quaternion attitude { get; set; } = Quaternion.identity;
		public Vector3 rotationRate { get; set; }
		public Vector3 rotationRateUnbiased { get; set; }
		public Vector3 gravity { get; set; } = new Vector3(0, -1, 0);
		public Vector3 userAcceleration { get; set; }
		public float updateInterval { get; set; }
		internal void Reset() { enabled = false; attitude = Quaternion.identity; rotationRate = Vector3.zero; }
	}

	public static class SystemInfo
	{
		public static bool supportsGyroscope => true;
		public static string deviceUniqueIdentifier => "stand-in-device";
		public static string deviceModel => "stand-in";
		public static string operatingSystem => "Android OS (stand-in)";
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> prefs = new Dictionary<string, JsonElement>();
		static string File => EngineHost.PlayerPrefsFile ?? EngineHost.PersistentDataPath.TrimEnd('/', '\\') + ".playerprefs.json";

		internal static void Load()
		{
			prefs = new Dictionary<string, JsonElement>();
			try { if (System.IO.File.Exists(File)) prefs = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(System.IO.File.ReadAllText(File)); }
			catch (JsonException) { }
		}
		static void Write()
		{
			string dir = Path.GetDirectoryName(Path.GetFullPath(File));
			Directory.CreateDirectory(dir);
			System.IO.File.WriteAllText(File, JsonSerializer.Serialize(prefs));
		}
		/// <summary>
		/// Writes the file on every change in this stub; Unity keeps changes in memory until Save
		/// or quit.
		/// </summary>
		static void Set(string key, object v) { prefs[key] = JsonSerializer.SerializeToElement(v); Write(); }

		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value);
		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) => prefs.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : defaultValue;
		public static float GetFloat(string key) => GetFloat(key, 0f);
		public static float GetFloat(string key, float defaultValue) => prefs.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => prefs.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
		public static bool HasKey(string key) => prefs.ContainsKey(key);
		public static void DeleteKey(string key) { prefs.Remove(key); Write(); }
		public static void DeleteAll() { prefs.Clear(); Write(); }
		public static void Save() => Write();
	}

	public static class Debug
	{
		public static bool isDebugBuild => EngineHost.IsDebugBuild;
		static void Write(string kind, object message)
		{
			string line = kind + (message?.ToString() ?? "Null");
			lock (EngineHost.Log) EngineHost.Log.Add(line);
			if (EngineHost.EchoLog) Console.WriteLine(line);
		}
		public static void Log(object message) => Write("", message);
		public static void Log(object message, Object context) => Write("", message);
		public static void LogWarning(object message) => Write("Warning: ", message);
		public static void LogWarning(object message, Object context) => Write("Warning: ", message);
		public static void LogError(object message) => Write("Error: ", message);
		public static void LogError(object message, Object context) => Write("Error: ", message);
		public static void LogException(Exception ex) => Write("Exception: ", ex);
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	public static class Caching
	{
		internal static string Folder => EngineHost.BundleCacheFolder ?? EngineHost.PersistentDataPath.TrimEnd('/', '\\') + ".bundlecache";
		public static bool CleanCache()
		{
			if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
			return true;
		}
		public static bool IsVersionCached(string url, int version) => System.IO.File.Exists(WWW.CachePath(url, version));
	}

	public static class Resources
	{
		/// <summary>
		/// Already done when returned in this stub; Unity's operation finishes over later frames.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
	}
}
