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
	// J2: GalleniaCache syncs versions, flags and the media and character sections from the backend
	// replacement (a data folder the test writes), with the corrupt-download checks, and works offline.
	public class ContentCacheTests
	{
		static readonly string[] Heroes = { "BLACKWIDOW", "HAWKEYE", "THOR", "CAPTAINAMERICA", "IRONMAN", "VISION", "HULK", "HULKBUSTER", "ULTRON" };
		GalleniaCache cache;
		bool pageReady;

		static string F(string name) => "{\"__type\":\"File\",\"name\":\"" + name + "\"}";
		static void Table(string data, string cls, params string[] rows) => File.WriteAllText(Path.Combine(data, cls + ".json"), "[" + string.Join(",", rows) + "]");
		static string Row(string id, int order, string more) => "{\"objectId\":\"" + id + "\",\"order\":" + order + "," + more + "}";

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
			Table(data, "Gallery_US", Row("g2", 2, "\"thumbnail\":" + F("g2t.png") + ",\"image\":" + F("g2.jpg")), Row("g1", 1, "\"thumbnail\":" + F("g1t.png") + ",\"image\":" + F("g1.png")));
			Table(data, "BehindScenes_US", Row("b1", 1, "\"thumbnail\":" + F("b1t.png") + ",\"image\":" + F("b1.png")));
			Table(data, "Trailers_US", Row("tr1", 1, "\"url\":\"http://video.example/tr1\",\"thumbnail\":" + F("tr1.png")));
			Table(data, "Interviews_US", Row("iv1", 1, "\"url\":\"http://video.example/iv1\",\"thumbnail\":" + F("iv1.png")));
			Table(data, "CharacterArt", Row("t2", 2, "\"character\":\"THOR\",\"thumbnail\":" + F("t2t.png") + ",\"image\":" + F("t2.png")),
				Row("h1", 1, "\"character\":\"HAWKEYE\",\"thumbnail\":" + F("h1t.png") + ",\"image\":" + F("h1.png")),
				Row("t1", 1, "\"character\":\"THOR\",\"thumbnail\":" + F("t1t.png") + ",\"image\":" + F("t1.png")));
			Table(data, "SoundClips", Row("s1", 1, "\"character\":\"HAWKEYE\",\"mp3\":" + F("s1.mp3") + ",\"m4r\":" + F("s1.m4r")),
				Row("s2", 1, "\"character\":\"THOR\",\"mp3\":" + F("s2.mp3") + ",\"m4r\":" + F("s2.m4r")));
			foreach (string name in new[] { "g2t.png", "g1t.png", "g1.png", "b1t.png", "b1.png", "tr1.png", "iv1.png", "t1t.png", "t1.png", "t2t.png", "t2.png", "h1t.png", "h1.png" })
				File.WriteAllBytes(Path.Combine(data, "files", name), new Texture2D(5, 3).EncodeToPNG());
			File.WriteAllBytes(Path.Combine(data, "files", "g2.jpg"), new Texture2D(6, 4).EncodeToJPG());
			foreach (string name in new[] { "s1.mp3", "s1.m4r", "s2.mp3", "s2.m4r" })
				File.WriteAllText(Path.Combine(data, "files", name), "ID3 " + name);
			return data;
		}

		// Backend reads and downloads finish off the main thread, in wall-clock time: frames are cheap.
		static void Until(System.Func<bool> done) => Assert.True(EngineHost.RunUntil(done, 60000), string.Join("\n", EngineHost.Log.TakeLast(20)));

		/// <summary>A launch of a new process: the app opens MainMenu, whose Start reaches GalleniaCache.Instance.</summary>
		void Launch(string data, NetworkReachability net = NetworkReachability.ReachableViaLocalAreaNetwork)
		{
			EngineHost.Reachability = net;
			GalleniaCache.cacheIsDone = false;
			GalleniaCache.corruptAvengersAllClear = true;
			ParseClient.DataFolder = data;
			AppHost.Launch();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu", 300));
			cache = GalleniaCache.Instance;
			Until(() => GalleniaCache.cacheIsDone);
		}

		/// <summary>The media page's objects; it waits for the cache and loads the Avengers page.</summary>
		MovieContentManager OpenMediaPage()
		{
			pageReady = false;
			MovieContentManager.MovieContentReady += () => pageReady = true;
			var page = AppHost.Add<MovieContentManager>("MovieContent");
			page.scroller = AppHost.Add<ScrollRect>("Scroller");
			page.loadingGroup = new GameObject("Loading");
			page.preorderButton = new GameObject("PreOrder");
			Until(() => pageReady);
			return page;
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
			Assert.Equal(22, StoredVersions(persistent).Count);
			foreach (string hero in Heroes)
			{
				Assert.Equal(1, PlayerPrefs.GetInt("UpdateArt_" + hero));
				Assert.Equal(1, PlayerPrefs.GetInt("UpdateSounds_" + hero));
				Assert.Equal(hero == "HAWKEYE" || hero == "VISION" ? 1 : 0, PlayerPrefs.GetInt(hero, -1));
			}
			Assert.Equal(1, PlayerPrefs.GetInt("UpdateAvengers"));

			MovieContentManager page = OpenMediaPage();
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
			Assert.True(page.scroller.enabled);
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
