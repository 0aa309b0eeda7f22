/*
 * Launches the app from a fresh persistent folder and checks that unpacked localization files
 * exist, the locale is US, and a LocalizedText label shows the Buttons table's string. A second
 * launch over the same folder must log that it skips the unpack. A folder left half-unpacked,
 * holding only AppLocale.txt, must not count as unpacked.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Jobs
{
	// Launch unpacks the APK's assets, loads the locale's tables and opens MainMenu.
	public class LaunchTests
	{
		[Fact]
		public void FirstLaunchUnpacksLoadsTablesAndOpensMainMenu_SecondLaunchSkipsUnpack()
		{
			// Fresh returns the persistent data folder the unpack writes into.
			string persistent = AppHost.Fresh();
			AppHost.Launch();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu", 300));
			Assert.True(File.Exists(Path.Combine(persistent, "VStreamingAssets", "Localization", "Buttons.txt")));
			Assert.Equal(LocalizationManager.LOCALE.US, LocalizationManager.Instance.appLocale);

			// The label is added after MainMenu is up, and two frames let LocalizedText fill it.
			var label = AppHost.Add<Text>("Label");
			var localized = label.gameObject.AddComponent<LocalizedText>();
			localized.label = label;
			localized.stringKey = "continue";
			localized.keyType = LocalizationManager.KEY_TYPE.BUTTONS;
			EngineHost.Step(2);
			Assert.Equal(LocalizationManager.Instance.GetStringForButton("continue"), label.text);
			Assert.False(string.IsNullOrEmpty(label.text));
			Assert.Equal("Thor", CharacterNavManager.GetCharacterName(CharacterNavManager.CHARACTER.THOR));
			Assert.Empty(EngineHost.Exceptions);

			// Relaunch keeps the persistent folder, so the files from the first launch are still
			// there.
			AppHost.Relaunch();
			AppHost.Launch();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu", 300));
			Assert.True(AppHost.LogHas("skipping unpack"));
		}

		[Fact]
		public void UnpackCutShortAfterTheFolderWasMadeRunsAgain()
		{
			string persistent = AppHost.Fresh();
			// The archive was extracted and the copy stopped after the first file.
			foreach (string dir in new[] { "apkunpack/assets", "VStreamingAssets" })
			{
				Directory.CreateDirectory(Path.Combine(persistent, dir));
				// Only AppLocale.txt exists in each folder, so Buttons.txt must come from a new
				// unpack.
				File.WriteAllText(Path.Combine(persistent, dir, "AppLocale.txt"), "US\n");
			}
			AppHost.Launch();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu", 300));
			Assert.True(File.Exists(Path.Combine(persistent, "VStreamingAssets", "Localization", "Buttons.txt")));
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
