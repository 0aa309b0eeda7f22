// Test support: the host's part of each test. A fresh engine on fresh folders for every test, the
// app's static singletons and events cleared, frames stepped, the stand-in server started on loopback.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public static class AppHost
	{
		public static readonly Assembly App = typeof(SAVirtualizer).Assembly;

		public static string NewFolder(string name = "t")
		{
			string dir = Path.Combine(Path.GetTempPath(), "app-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>A new engine on a new persistent folder (and its own prefs file), with the app's statics cleared.</summary>
		public static string Fresh(string persistent = null)
		{
			EngineHost.Reset();
			EngineHost.EchoLog = false;
			EngineHost.PersistentDataPath = persistent ?? Path.Combine(NewFolder("persistent"), "files");
			EngineHost.ReloadPlayerPrefs();
			EtceteraAndroid.Calls.Clear();
			FlurryAndroid.Calls.Clear();
			ClearAppStatics();
			return EngineHost.PersistentDataPath;
		}

		/// <summary>A second launch on the same persistent folder: the scene and statics go, files and prefs stay.</summary>
		public static void Relaunch()
		{
			string persistent = EngineHost.PersistentDataPath;
			Fresh(persistent);
		}

		static System.Collections.Generic.Dictionary<FieldInfo, object> initialStatics;

		/// <summary>As a new process would have them: static events and static references to engine objects of the
		/// app's classes are cleared, and static numbers, flags, enums and strings go back to their first values.</summary>
		public static void ClearAppStatics()
		{
			var fields = App.GetTypes().Where(t => !t.ContainsGenericParameters)
				.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				.Where(f => !f.IsLiteral && !f.IsInitOnly).ToList();
			if (initialStatics == null)
			{
				initialStatics = new System.Collections.Generic.Dictionary<FieldInfo, object>();
				foreach (FieldInfo f in fields)
					if (f.FieldType.IsPrimitive || f.FieldType.IsEnum || f.FieldType == typeof(string)) initialStatics[f] = f.GetValue(null);
			}
			foreach (FieldInfo f in fields)
			{
				if (typeof(Delegate).IsAssignableFrom(f.FieldType) || typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType))
					f.SetValue(null, null);
				else if (initialStatics.TryGetValue(f, out object first))
					f.SetValue(null, first);
			}
		}

		/// <summary>The Initialization scene's objects, as the example program makes them.</summary>
		public static void Launch()
		{
			EngineHost.Scenes["Initialization"] = () =>
			{
				new GameObject("SAVirtualizer").AddComponent<SAVirtualizer>();
				// LaunchLoader subscribes in its Start to the event that LocalizationManager raises in its own
				// Start, so the scene runs LaunchLoader first (a script execution order).
				new GameObject("LaunchLoader").AddComponent<LaunchLoader>();
				new GameObject("LocalizationManager").AddComponent<LocalizationManager>();
			};
			EngineHost.LoadLevelNow("Initialization");
		}

		public static bool LogHas(string text) => EngineHost.Log.Any(l => l.Contains(text));

		public static T Add<T>(string name, Transform parent = null) where T : Component
		{
			var go = new GameObject(name);
			if (parent != null) go.transform.SetParent(parent, false);
			return go.AddComponent<T>();
		}
	}
}
