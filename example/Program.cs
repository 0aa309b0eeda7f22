// The start: plays the engine's part for the first scene (Initialization). It creates that scene's
// objects, steps frames until the app asks for MainMenu, prints the log and exits 0 (1 if it never does).
using System;
using UnityEngine;

static class Program
{
	static int Main()
	{
		EngineHost.EchoLog = true;
		Console.WriteLine("persistentDataPath: " + Application.persistentDataPath);
		Console.WriteLine("APK: " + Application.dataPath);
		EngineHost.Scenes["Initialization"] = () =>
		{
			new GameObject("SAVirtualizer").AddComponent<SAVirtualizer>();
			// LaunchLoader subscribes in its Start to the event that LocalizationManager raises in its own
			// Start, so the scene runs LaunchLoader first (a script execution order).
			new GameObject("LaunchLoader").AddComponent<LaunchLoader>();
			new GameObject("LocalizationManager").AddComponent<LocalizationManager>();
		};
		EngineHost.LoadLevelNow("Initialization");
		bool reached = EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu", 600);
		Console.WriteLine(reached
			? "Launched: MainMenu after " + EngineHost.FrameCount + " frames; locale " + LocalizationManager.Instance?.appLocale
			: "MainMenu was never requested");
		return reached ? 0 : 1;
	}
}
