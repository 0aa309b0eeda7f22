/*
 * Writes backend JSON files into a folder read by the Parse client, points streamingAssetsPath at
 * a writable project folder holding a stale file, and runs ParseDataInitializer until it logs
 * "DONE INITIALIZATION". The tests then read the text files it wrote. One test zips that folder as
 * the APK and launches the app to check the tables load. The bundle test shows that a debug build
 * keeps different rows than a release build.
 */
using System.IO;
using System.IO.Compression;
using UnityEngine;
using Xunit;

namespace Tests.Jobs
{
	// The editor step rebuilds AppLocale.txt and the Localization files from the backend tables.
	public class LocalizationTablesTests
	{
		/// <summary>
		/// The seven string tables; each gets one JSON file and one output file of the same name.
		/// </summary>
		static readonly string[] StringTables = { "MainMenu", "Characters", "Media", "VR", "Popups", "Buttons", "ShareText" };

		// Runs the step on a backend folder (three Comic rows, one VR row, two characters, each string
		// table with a US and an AUS row) into a writable streamingAssetsPath; returns that folder.
		static string Rebuild(bool debugBuild)
		{
			AppHost.Fresh();
			string backend = AppHost.NewFolder("backend");
			// The Comic rows come out of version order (1, 3, 2), so the chosen row can't just be
			// the first or last.
			File.WriteAllText(Path.Combine(backend, "BundleVersions_US.json"), "[" +
				"{\"name\":\"Comic\",\"version\":1,\"url_android\":\"http://b/c1\"},{\"name\":\"Comic\",\"version\":3,\"url_android\":\"http://b/c3\"}," +
				"{\"name\":\"Comic\",\"version\":2,\"url_android\":\"http://b/c2\"},{\"name\":\"VR\",\"version\":1,\"url_android\":\"http://b/v1\"}]");
			File.WriteAllText(Path.Combine(backend, "CharacterText_US.json"),
				"[{\"character\":\"THOR\",\"name\":\"Thor\",\"bio\":\"Thunder\"},{\"character\":\"HULK\",\"name\":\"Hulk\",\"bio\":\"Smash\"}]");
			foreach (string table in StringTables)
				File.WriteAllText(Path.Combine(backend, table + ".json"),
					"[{\"region\":\"AUS\",\"" + table + "_key\":\"AUS " + table + "\"},{\"region\":\"US\",\"" + table + "_key\":\"US " + table + "\"}]");
			// The Parse client reads its tables from this folder.
			Parse.ParseClient.DataFolder = backend;
			string streaming = Path.Combine(AppHost.NewFolder("project"), "assets");
			Directory.CreateDirectory(Path.Combine(streaming, "Localization"));
			// A file the rebuild must remove.
			File.WriteAllText(Path.Combine(streaming, "Localization", "Stale.txt"), "x");
			EngineHost.StreamingAssetsFolder = streaming;
			// Decides which bundle rows are kept; see the theory at the end.
			EngineHost.IsDebugBuild = debugBuild;

			ParseDataInitializer step = AppHost.Add<ParseDataInitializer>("ParseDataInitializer");
			step.locale = LocalizationManager.LOCALE.US;
			step.updateLanguageFiles = true;
			// Waits up to 15000 for the step's final log line.
			Assert.True(EngineHost.RunUntil(() => AppHost.LogHas("DONE INITIALIZATION"), 15000));
			Assert.Empty(EngineHost.Exceptions);
			return streaming;
		}

		static string[] Lines(string streaming, string file) => File.ReadAllLines(Path.Combine(streaming, "Localization", file + ".txt"));

		[Fact]
		public void ReleaseRebuildWritesLocaleAndRegionTables_LaunchedAppReadsThem()
		{
			string streaming = Rebuild(false);
			Assert.Equal(new[] { "US" }, File.ReadAllLines(Path.Combine(streaming, "AppLocale.txt")));
			Assert.False(File.Exists(Path.Combine(streaming, "Localization", "Stale.txt")));
			// Flat lines alternating keys and values per character, in backend order.
			Assert.Equal(new[] { "THOR", "name", "Thor", "bio", "Thunder", "HULK", "name", "Hulk", "bio", "Smash" }, Lines(streaming, "CharacterText_US"));
			foreach (string table in StringTables)
				Assert.Equal(new[] { "region", "US", table + "_key", "US " + table }, Lines(streaming, table));

			// The build packs streamingAssetsPath into the APK's assets/; the app unpacks and loads it.
			AppHost.Fresh();
			EngineHost.DataPath = Path.Combine(AppHost.NewFolder("build"), "app.apk");
			ZipFile.CreateFromDirectory(Path.GetDirectoryName(streaming), EngineHost.DataPath);
			AppHost.Launch();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu", 300));
			LocalizationManager strings = LocalizationManager.Instance;
			Assert.Equal("US Buttons", strings.GetStringForButton("Buttons_key"));
			Assert.Equal("US Popups", strings.GetStringForPopup("Popups_key"));
			Assert.Equal("Thunder", strings.GetStringForCharacterText("bio", CharacterNavManager.CHARACTER.THOR));
			// Of versions 1, 3 and 2, the release tables keep 3.
			Assert.Equal(3, strings.GetInfoForBundle("Comic").Key);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Theory]
		[InlineData(false, new[] { "Comic", "3", "http://b/c3", "VR", "1", "http://b/v1" })]
		[InlineData(true, new[] { "Comic", "2", "http://b/c2" })]
		public void ReleaseKeepsHighestVersion_DebugKeepsVersionTwoAndDropsNamesWithout(bool debugBuild, string[] expected)
		{
			Assert.Equal(expected, Lines(Rebuild(debugBuild), "BundleVersions_US"));
		}
	}
}
