using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Parse;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Jobs
{
	// GalleniaCache syncs versions, flags and the media and character sections from the backend
	// replacement (a data folder the test writes), with the corrupt-download checks, and works offline.
	public class ContentCacheTests
	{
		static readonly string[] Heroes = { "BLACKWIDOW", "HAWKEYE", "THOR", "CAPTAINAMERICA", "IRONMAN", "VISION", "HULK", "HULKBUSTER", "ULTRON" };
		GalleniaCache cache;
		bool pageReady;

		static string F(string name) => "{\"__type\":\"File\",\"name\":\"" + name + "\"}";
		static void Table(string data, string cls, params string[] rows) => File.WriteAllText(Path.Combine(data, cls + ".json"), "[" + string.Join(",", rows) + "]");
		static string Row(string id, int order, string more) => "{\"objectId\":\"" + id + "\",\"order\":" + order + "," + more + "}";

		static string Pic(string id, int order, string ext, string more) => Row(id, order, more + "\"thumbnail\":" + F(id + "t.png") + ",\"image\":" + F(id + ext));
		static string Sound(string id, string hero) => Row(id, 1, "\"character\":\"" + hero + "\",\"mp3\":" + F(id + ".mp3") + ",\"m4r\":" + F(id + ".m4r"));
		static string Video(string id) => Row(id, 1, "\"url\":\"http://video.example/" + id + "\",\"thumbnail\":" + F(id + ".png"));
		static string Art(string id, int order, string hero) => Pic(id, order, ".png", "\"character\":\"" + hero + "\",");

		static void Versions(string data, params (string section, int version)[] newer)
		{
			var sections = new[] { "Gallery", "BehindScenes", "Trailers", "Interviews" }.Concat(Heroes.SelectMany(h => new[] { "CharacterArt_" + h, "SoundClips_" + h }));
			Table(data, "Versions", sections.Select(s => "{\"section\":\"" + s + "\",\"version\":" + newer.Where(n => n.section == s).Select(n => n.version).DefaultIfEmpty(1).First() + "}").ToArray());
		}

		static string Backend()
		{
			string data = AppHost.NewFolder("backend");
			Directory.CreateDirectory(Path.Combine(data, "files"));
			Versions(data);
			// Rows out of order: the downloads must follow "order".
			Table(data, "Gallery_US", Pic("g2", 2, ".jpg", ""), Pic("g1", 1, ".png", ""));
			Table(data, "BehindScenes_US", Pic("b1", 1, ".png", ""));
			Table(data, "Trailers_US", Video("tr1"));
			Table(data, "Interviews_US", Video("iv1"));
			Table(data, "CharacterArt", Art("t2", 2, "THOR"), Art("h1", 1, "HAWKEYE"), Art("t1", 1, "THOR"));
			Table(data, "SoundClips", Sound("s1", "HAWKEYE"), Sound("s2", "THOR"));
			foreach (string id in new[] { "g1", "g2", "b1", "h1", "t1", "t2", "tr1", "iv1" })
			{
				File.WriteAllBytes(Path.Combine(data, "files", id + "t.png"), new Texture2D(5, 3).EncodeToPNG());
				File.WriteAllBytes(Path.Combine(data, "files", id + ".png"), new Texture2D(5, 3).EncodeToPNG());
			}
			foreach (string name in new[] { "s1.mp3", "s1.m4r", "s2.mp3", "s2.m4r" })
				File.WriteAllText(Path.Combine(data, "files", name), "ID3 " + name);
			File.WriteAllBytes(Path.Combine(data, "files", "g2.jpg"), new Texture2D(6, 4).EncodeToJPG());
			return data;
		}

		// Backend reads and downloads finish off the main thread, in wall-clock time: frames are cheap.
		static void Until(System.Func<bool> done) => Assert.True(EngineHost.RunUntil(done, 60000), string.Join("\n", EngineHost.Log.TakeLast(20)));

		/// <summary>A new process launches to MainMenu and reaches GalleniaCache.Instance as MainMenuNavManager.Start does.</summary>
		void Launch(string data, NetworkReachability net = NetworkReachability.ReachableViaLocalAreaNetwork)
		{
			EngineHost.Reachability = net;
			ParseClient.DataFolder = data;
			AppHost.Launch();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu", 300));
			cache = GalleniaCache.Instance;
			Until(() => GalleniaCache.cacheIsDone);
		}

		/// <summary>The media page's objects; it waits for the cache and loads the Avengers page.</summary>
		void OpenMediaPage()
		{
			pageReady = false;
			MovieContentManager.MovieContentReady += () => pageReady = true;
			var page = AppHost.Add<MovieContentManager>("MovieContent");
			page.scroller = AppHost.Add<ScrollRect>("Scroller");
			page.loadingGroup = new GameObject("Loading");
			page.preorderButton = new GameObject("PreOrder");
			Until(() => pageReady);
		}

		static int VersionUpdates() => EngineHost.Log.Count(l => l.Contains("Done Versions Update"));

		/// <summary>The character page's part: a hero's art downloads, then its stored version is moved on.</summary>
		void UpdateArtAndVersion(string hero)
		{
			bool done = false;
			GalleniaCache.CharacterArtDoneDownloading += name => done = true;
			cache.UpdateCharacterArt(hero);
			Until(() => done);
			int before = VersionUpdates();
			cache.UpdateCharacterArtVersion(hero);
			Until(() => VersionUpdates() > before);
		}

		static Dictionary<string, int> StoredVersions(string persistent)
		{
			var versions = new Dictionary<string, int>();
			using (var reader = new BinaryReader(File.OpenRead(Path.Combine(persistent, "globalVersion.dat"))))
				while (reader.BaseStream.Position != reader.BaseStream.Length)
					versions.Add(reader.ReadString(), reader.ReadInt32());
			return versions;
		}

		[Fact]
		public void FirstLaunchStoresVersionsAndFlags_MediaPageDownloadsFourSections()
		{
			string persistent = AppHost.Fresh();
			Launch(Backend());
			Assert.Equal(4 + 2 * Heroes.Length, StoredVersions(persistent).Count);
			foreach (string hero in Heroes)
			{
				Assert.Equal(1, PlayerPrefs.GetInt("UpdateArt_" + hero));
				Assert.Equal(1, PlayerPrefs.GetInt("UpdateSounds_" + hero));
				Assert.Equal(hero == "HAWKEYE" || hero == "VISION" ? 1 : 0, PlayerPrefs.GetInt(hero, -1));
			}
			Assert.Equal(1, PlayerPrefs.GetInt("UpdateAvengers"));

			OpenMediaPage();
			Assert.Equal(new[] { "g1", "g2" }, cache.galleryItems.Keys);
			Assert.Equal("Gallery/AVENGERS/g2.jpg", cache.galleryItems["g2"].Value.Value);
			var saved = new Texture2D(2, 2);
			Assert.True(saved.LoadImage(File.ReadAllBytes(Path.Combine(persistent, "Gallery/AVENGERS/g2.jpg"))));
			Assert.Equal(6, saved.width);
			Assert.True(File.Exists(Path.Combine(persistent, "BehindScenes/AVENGERS/b1.png")));
			Assert.Equal("http://video.example/tr1", cache.trailerItems["tr1"].Key);
			Assert.True(File.Exists(Path.Combine(persistent, "Trailers/tr1.png")));
			Assert.True(File.Exists(Path.Combine(persistent, "Interviews/iv1.png")));
			foreach (string catalog in new[] { "galleryData.dat", "behindData.dat", "trailerData.dat", "interviewData.dat" })
				Assert.True(File.Exists(Path.Combine(persistent, catalog)), catalog);
			Assert.Equal(0, PlayerPrefs.GetInt("UpdateAvengers"));
			Assert.Equal(0, PlayerPrefs.GetInt("CorruptDownload_Avengers"));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void CharacterDownloadsMergeCatalogs_NewerServerVersionsRaiseFlags()
		{
			string persistent = AppHost.Fresh();
			string data = Backend();
			Launch(data);
			var art = new List<string>();
			var sounds = new List<string>();
			GalleniaCache.CharacterArtDoneDownloading += art.Add;
			GalleniaCache.CharacterSoundsDoneDownloading += sounds.Add;
			cache.UpdateCharacterArt("HAWKEYE");
			cache.UpdateCharacterSounds("HAWKEYE");
			Until(() => art.Count == 1 && sounds.Count == 1);
			cache.UpdateCharacterArt("THOR");
			cache.UpdateCharacterSounds("THOR");
			Until(() => art.Count == 2 && sounds.Count == 2);
			Assert.Equal(new[] { "h1", "t1", "t2" }, cache.characterArtItems.Keys);
			Assert.Equal(new[] { "s1", "s2" }, cache.soundClipItems.Keys);
			Assert.Equal(File.ReadAllBytes(Path.Combine(data, "files", "t1.png")), File.ReadAllBytes(Path.Combine(persistent, "CharacterArt/THOR/t1.png")));
			Assert.Equal("ID3 s2.m4r", File.ReadAllText(Path.Combine(persistent, "SoundClips/THOR/s2.m4r")));

			// THOR's art changes on the server: his entries are replaced, HAWKEYE's are kept, and only
			// THOR's stored version advances.
			Table(data, "CharacterArt", Art("h1", 1, "HAWKEYE"), Art("t2", 2, "THOR"));
			Versions(data, ("CharacterArt_THOR", 2), ("CharacterArt_HAWKEYE", 5));
			cache.UpdateCharacterArt("THOR");
			Until(() => art.Count == 3);
			Assert.Equal(new[] { "h1", "t2" }, cache.characterArtItems.Keys);
			Assert.False(File.Exists(Path.Combine(persistent, "CharacterArt/THOR/t1.png")));
			cache.UpdateCharacterArtVersion("THOR");
			Until(() => AppHost.LogHas("Done Versions Update"));
			Dictionary<string, int> stored = StoredVersions(persistent);
			Assert.Equal(2, stored["CharacterArt_THOR"]);
			Assert.Equal(1, stored["CharacterArt_HAWKEYE"]);

			// Every hero seen, then a second launch against newer CharacterArt_THOR and Gallery versions.
			foreach (string hero in Heroes)
			{
				PlayerPrefs.SetInt("UpdateArt_" + hero, 0);
				PlayerPrefs.SetInt("UpdateSounds_" + hero, 0);
			}
			PlayerPrefs.SetInt("UpdateAvengers", 0);
			Versions(data, ("CharacterArt_THOR", 3), ("Gallery", 2));
			AppHost.Relaunch();
			Launch(data);
			Until(() => PlayerPrefs.GetInt("UpdateAvengers") == 1);
			Assert.Equal(1, PlayerPrefs.GetInt("UpdateArt_THOR"));
			Assert.Equal(1, PlayerPrefs.GetInt("UpdateCharacters"));
			Assert.Equal(0, PlayerPrefs.GetInt("UpdateArt_HAWKEYE"));
			Assert.Equal(0, PlayerPrefs.GetInt("UpdateSounds_THOR"));
			Assert.Equal(new[] { "h1", "t2" }, cache.characterArtItems.Keys);

			// THOR's art is updated before the media page is seen: Gallery keeps its stored version, so the
			// page still finds its update.
			UpdateArtAndVersion("THOR");
			Assert.Equal(3, StoredVersions(persistent)["CharacterArt_THOR"]);
			Assert.Equal(1, StoredVersions(persistent)["Gallery"]);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void NonImageDownloadsSetCorruptFlags_AndForceTheNextDownload()
		{
			string persistent = AppHost.Fresh();
			string data = Backend();
			File.WriteAllText(Path.Combine(data, "files", "g2.jpg"), "<html>503 Service Unavailable</html>");
			Launch(data);
			OpenMediaPage();
			Assert.False(GalleniaCache.corruptAvengersAllClear);
			Assert.Equal(1, PlayerPrefs.GetInt("CorruptDownload_Avengers"));

			// Character art tests the downloaded bytes: what the gallery saved for the bad image, served as THOR's.
			File.Copy(Path.Combine(persistent, "Gallery/AVENGERS/g2.jpg"), Path.Combine(data, "files", "t1.png"), true);
			bool artDone = false;
			GalleniaCache.CharacterArtDoneDownloading += name => artDone = true;
			cache.UpdateCharacterArt("THOR");
			Until(() => artDone);
			Assert.Equal(1, PlayerPrefs.GetInt("CorruptDownloadArt_THOR"));
			cache.UpdateCharacterArtVersion("THOR");
			Assert.Equal(1, PlayerPrefs.GetInt("UpdateArt_THOR"));

			// Failed downloads (the files are gone from the server) count as corrupt: neither version moves on.
			File.Delete(Path.Combine(data, "files", "t1.png"));
			File.Delete(Path.Combine(data, "files", "s2.m4r"));
			artDone = false;
			bool soundsDone = false;
			GalleniaCache.CharacterSoundsDoneDownloading += name => soundsDone = true;
			cache.UpdateCharacterArt("THOR");
			cache.UpdateCharacterSounds("THOR");
			Until(() => artDone && soundsDone);
			Assert.Equal(1, PlayerPrefs.GetInt("CorruptDownloadArt_THOR"));
			cache.UpdateCharacterSoundsVersion("THOR");
			Assert.Equal(1, PlayerPrefs.GetInt("UpdateSounds_THOR"));

			// Next launch, versions unchanged: the flag alone downloads the media page again.
			File.WriteAllBytes(Path.Combine(data, "files", "g2.jpg"), new Texture2D(6, 4).EncodeToJPG());
			AppHost.Relaunch();
			Launch(data);
			OpenMediaPage();
			Assert.Equal(0, PlayerPrefs.GetInt("CorruptDownload_Avengers"));
			var saved = new Texture2D(2, 2);
			Assert.True(saved.LoadImage(File.ReadAllBytes(Path.Combine(persistent, "Gallery/AVENGERS/g2.jpg"))));
			Assert.Equal(6, saved.width);
			Assert.Empty(EngineHost.Exceptions);
		}

		bool pageLoaded;
		IEnumerator VisitAvengersPage()
		{
			yield return cache.StartCoroutine(cache.LoadAvengersPage());
			pageLoaded = true;
		}

		[Fact]
		public void OfflineCacheFinishesWithoutVersionsFile_AndServesWhatItStored()
		{
			string persistent = AppHost.Fresh();
			Launch(null, NetworkReachability.NotReachable);
			Assert.False(File.Exists(Path.Combine(persistent, "globalVersion.dat")));
			Assert.Equal(1, PlayerPrefs.GetInt("UpdateArt_THOR"));
			Assert.Equal(1, PlayerPrefs.GetInt("HAWKEYE"));
			pageLoaded = false;
			cache.StartCoroutine(VisitAvengersPage());
			Until(() => pageLoaded);
			Assert.Empty(cache.galleryItems);

			// The network comes back in the same session and THOR's art is updated: the versions file is
			// written, with what was never downloaded at 0.
			EngineHost.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			ParseClient.DataFolder = Backend();
			UpdateArtAndVersion("THOR");
			Assert.Equal(1, StoredVersions(persistent)["CharacterArt_THOR"]);
			Assert.Equal(0, StoredVersions(persistent)["Gallery"]);

			// Online once, then offline with no backend at all (a query would fault).
			AppHost.Relaunch();
			Launch(Backend());
			OpenMediaPage();
			bool soundsDone = false;
			GalleniaCache.CharacterSoundsDoneDownloading += name => soundsDone = true;
			cache.UpdateCharacterSounds("HAWKEYE");
			Until(() => soundsDone);
			AppHost.Relaunch();
			Launch(null, NetworkReachability.NotReachable);
			pageLoaded = false;
			cache.StartCoroutine(VisitAvengersPage());
			Until(() => pageLoaded);
			Assert.Equal(new[] { "g1", "g2" }, cache.galleryItems.Keys);
			Assert.Equal("http://video.example/iv1", cache.interviewItems["iv1"].Key);
			Assert.Empty(EngineHost.Exceptions);

			// Online, but the backend cannot be reached: the versions queries fault, and the cache and the
			// media page still finish on what was stored.
			AppHost.Relaunch();
			Launch(null);
			Assert.Equal(new[] { "s1" }, cache.soundClipItems.Keys);
			Assert.Equal(new[] { "t1", "t2" }, cache.characterArtItems.Keys);
			OpenMediaPage();
			Assert.Equal(new[] { "g1", "g2" }, cache.galleryItems.Keys);
			Assert.Equal("http://video.example/tr1", cache.trailerItems["tr1"].Key);
			// A corrupt flag asks for the downloads, whose queries fault too: the page is still ready, the files kept.
			PlayerPrefs.SetInt("CorruptDownload_Avengers", 1);
			OpenMediaPage();
			Assert.Equal(1, PlayerPrefs.GetInt("CorruptDownload_Avengers"));
			Assert.True(File.Exists(Path.Combine(persistent, "Gallery/AVENGERS/g1.png")));
			Assert.True(File.Exists(Path.Combine(persistent, "Trailers/tr1.png")));

			// A first launch online with the backend unreachable finishes as offline, without a versions file.
			persistent = AppHost.Fresh();
			Launch(null);
			Assert.False(File.Exists(Path.Combine(persistent, "globalVersion.dat")));
			Assert.Equal(1, PlayerPrefs.GetInt("UpdateArt_THOR"));
		}
	}
}
