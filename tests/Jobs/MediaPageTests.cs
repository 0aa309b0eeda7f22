/*
 * Checks that the media page loads its gallery, behind-the-scenes and video sections through the
 * cache, online and offline. Each test writes a backend folder of JSON tables and PNG files,
 * points the Parse client at it with Fresh, launches to the main menu so the cache syncs, then
 * builds and loads the Avengers scene through Visit. Thumbs reports, per section, how many pooled
 * items show a 4x4 thumbnail, and Downloads counts "Finished Writing" log lines. Together these
 * show whether a visit filled the page and whether it fetched files again. Visit(launch: false)
 * reopens the page in the running app, while AppHost.Relaunch keeps the persistent folder so
 * stored content can be read back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Parse;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Jobs
{
	// The media page loads the gallery, behind-the-scenes and video sections through the cache.
	public class MediaPageTests
	{
		/// <summary>
		/// Holds the scene objects BuildPage creates, so tests can reach the loaders, their item
		/// pools and the manager.
		/// </summary>
		class Page { public MovieContentManager manager; public ArtLoader gallery, bts; public VideoLoader trailers, interviews; public PreOrder preorder; }

		/// <summary>
		/// Builds a Parse File value, leaving out url when none is given. For example,
		/// FileField("g1.png") gives {"__type":"File","name":"g1.png"}.
		/// </summary>
		static string FileField(string name, string url = null) => "{\"__type\":\"File\",\"name\":\"" + name + "\"" + (url == null ? "" : ",\"url\":\"" + url + "\"") + "}";

		// A backend folder: versions, two gallery, one behind-the-scenes, two trailer rows and `interviews` interview rows.
		static string Backend(int interviews, byte[] trailerThumb = null)
		{
			string dir = AppHost.NewFolder("backend");
			Directory.CreateDirectory(Path.Combine(dir, "files"));
			// Every stored image is this 4x4 PNG, which Shown recognizes by a texture width of 4.
			byte[] png = new Texture2D(4, 4).EncodeToPNG();
			// Each class becomes one JSON array file named after it, for example Gallery_US.json.
			void Write(string cls, IEnumerable<string> rows) => System.IO.File.WriteAllText(Path.Combine(dir, cls + ".json"), "[" + string.Join(",", rows) + "]");
			// Art("g", 2) yields rows g1 and g2 with orders 1 and 2, thumbnails g1t.png and
			// g2t.png, and images g1.png and g2.png.
			IEnumerable<string> Art(string id, int n) => Enumerable.Range(1, n).Select(i => $"{{\"objectId\":\"{id}{i}\",\"order\":{i},\"thumbnail\":{FileField(id + i + "t.png")},\"image\":{FileField(id + i + ".png")}}}");
			IEnumerable<string> Video(string id, int n) => Enumerable.Range(1, n).Select(i => $"{{\"objectId\":\"{id}{i}\",\"order\":{i},\"url\":\"http://video.example/{id}{i}\",\"thumbnail\":{FileField(id + i + "t.png")}}}");
			// All four sections list version 1 in the Versions table.
			Write("Versions", new[] { "Trailers", "Interviews", "Gallery", "BehindScenes" }.Select(s => $"{{\"section\":\"{s}\",\"version\":1}}"));
			Write("Gallery_US", Art("g", 2));
			Write("BehindScenes_US", Art("b", 1));
			Write("Trailers_US", Video("t", 2));
			Write("Interviews_US", Video("i", interviews));
			// Only the first interview's thumbnail is written, matching the interview counts of 0
			// and 1 the tests use.
			foreach (string f in new[] { "g1t", "g1", "g2t", "g2", "b1t", "b1", "t1t", "t2t", "i1t" })
				System.IO.File.WriteAllBytes(Path.Combine(dir, "files", f + ".png"), png);
			// Written after the PNGs, so the given bytes replace the second trailer's thumbnail.
			if (trailerThumb != null) System.IO.File.WriteAllBytes(Path.Combine(dir, "files", "t2t.png"), trailerThumb);
			return dir;
		}

		static T Item<T>(string name, GameObject prefab = null) where T : MonoBehaviour
		{
			// Without a prefab, a new one is made under the given name; the RectTransform lets the
			// item sit in UI layouts.
			GameObject go = prefab ?? EngineHost.NewPrefab(name);
			go.AddComponent<RectTransform>();
			return go.AddComponent<T>();
		}

		static RectTransform Rect(string name, Transform parent) => AppHost.Add<RectTransform>(name, parent);

		// The Avengers scene's objects, as the scene holds them.
		static Page BuildPage()
		{
			var p = new Page();
			var panel = new GameObject("Panel");
			var content = Rect("Content", panel.transform);
			// The loaders subscribe in their Start to the event that MovieContentManager raises in its own Start
			// (at once when offline), so the scene runs them first (a script execution order).
			p.gallery = Art(ArtLoader.GALLERY_TYPE.GALLERY);
			p.bts = Art(ArtLoader.GALLERY_TYPE.BTS);
			p.trailers = Video(VideoLoader.GALLERY_TYPE.TRAILER);
			p.interviews = Video(VideoLoader.GALLERY_TYPE.INTERVIEW);
			p.manager = AppHost.Add<MovieContentManager>("MovieContentManager");
			p.manager.scroller = AppHost.Add<ScrollRect>("Scroller", panel.transform);
			// The group starts hidden. The first test expects the manager to show it within a
			// frame and hide it once content is ready.
			p.manager.loadingGroup = new GameObject("Loading");
			p.manager.loadingGroup.SetActive(false);
			// Named so a shown copy can be found as "DataConnection(Clone)".
			p.manager.dataConnectionPrefab = EngineHost.NewPrefab("DataConnection");
			p.preorder = AppHost.Add<PreOrder>("PreOrder", panel.transform);
			p.manager.preorderButton = p.preorder.gameObject;
			// Each art loader is its own section object with its items under a child rect. Its
			// layout and scroll content are the shared Content rect, and its pool starts as an
			// empty list. Its item prefab carries a background, a thumbnail and a full-screen
			// image.
			ArtLoader Art(ArtLoader.GALLERY_TYPE type)
			{
				var art = AppHost.Add<ArtLoader>(type.ToString(), content);
				art.galleryType = type;
				art.artSection = art.gameObject;
				art.itemParent = Rect("Items", art.transform);
				art.vLayoutRect = content; art.scrollerContentRect = content;
				art.horizontalScroller = art.gameObject.AddComponent<ScrollRect>();
				art.scriptPool = new List<ArtItem>();
				var item = Item<ArtItem>("ArtItem");
				item.bgImage = AppHost.Add<Image>("Bg", item.transform);
				item.image = AppHost.Add<Image>("Thumb", item.transform);
				item.fullScreenContainer = Rect("Full", item.transform).gameObject;
				item.fullImage = item.fullScreenContainer.AddComponent<Image>();
				art.itemPrefab = item.gameObject;
				return art;
			}
			// Video loaders are wired like art loaders, but without a horizontal scroller or a
			// full-screen image.
			VideoLoader Video(VideoLoader.GALLERY_TYPE type)
			{
				var video = AppHost.Add<VideoLoader>(type.ToString(), content);
				video.galleryType = type;
				video.videoSection = video.gameObject;
				video.itemParent = Rect("Items", video.transform);
				video.vLayoutRect = content; video.scrollerContentRect = content;
				video.scriptPool = new List<VideoItem>();
				var item = Item<VideoItem>("VideoItem");
				item.bgImage = AppHost.Add<Image>("Bg", item.transform);
				item.image = AppHost.Add<Image>("Thumb", item.transform);
				video.itemPrefab = item.gameObject;
				return video;
			}
			return p;
		}

		// A launched app whose main menu has brought up the cache, then the media page opened.
		static Page Visit(bool launch = true)
		{
			if (launch)
			{
				AppHost.Launch();
				Assert.True(Until(() => Application.loadedLevelName == "MainMenu"));
				_ = GalleniaCache.Instance; // as the main menu does
				Assert.True(Until(() => GalleniaCache.cacheIsDone));
			}
			Page page = null;
			// The builder sets page while the level loads, so the page returned is the one just
			// built.
			EngineHost.Scenes["Avengers"] = () => page = BuildPage();
			EngineHost.LoadLevelNow("Avengers");
			return page;
		}

		static string Fresh(string backend)
		{
			// Resets the app and returns its persistent folder before pointing the client at the
			// backend, so this must run before any launch.
			string persistent = AppHost.Fresh();
			ParseClient.DataFolder = backend;
			return persistent;
		}

		/// <summary>
		/// The null-conditional makes an item with no sprite compare false, so it counts as not
		/// shown.
		/// </summary>
		static int Shown<T>(List<T> pool, System.Func<T, Image> image) where T : Component => pool.Count(i => i.gameObject.activeSelf && image(i).sprite?.texture.width == 4);
		// Per section (gallery, behind the scenes, trailers, interviews): the shown items with their 4x4 thumbnail.
		static int[] Thumbs(Page p) => new[] { Shown(p.gallery.scriptPool, i => i.image), Shown(p.bts.scriptPool, i => i.image),
			Shown(p.trailers.scriptPool, i => i.image), Shown(p.interviews.scriptPool, i => i.image) };

		/// <summary>
		/// Waits with a limit of 30000; the result is false if the condition never holds.
		/// </summary>
		static bool Until(System.Func<bool> condition) => EngineHost.RunUntil(condition, 30000);

		/// <summary>
		/// Counts every "Finished Writing" line in the log so far, so later visits in the same test
		/// add to the first visit's count.
		/// </summary>
		static int Downloads() => EngineHost.Log.Count(l => l.StartsWith("Finished Writing"));

		[Fact]
		public void PageDownloadsSectionsFillsGalleriesAndVideos_OpensVideo_LaterVisitsReadStorageOnlineAndOffline()
		{
			Fresh(Backend(1));
			Page page = Visit();
			EngineHost.Step();
			// After one frame the loading group is up and scrolling is off until the sections are
			// ready.
			Assert.True(page.manager.loadingGroup.activeSelf);
			Assert.False(page.manager.scroller.enabled);
			Assert.True(Until(() => !page.manager.loadingGroup.activeSelf));
			// With one interview row, the expected counts are 2 gallery, 1 behind-the-scenes, 2
			// trailer and 1 interview thumbnail.
			Assert.True(Until(() => Thumbs(page).SequenceEqual(new[] { 2, 1, 2, 1 })));
			Assert.Equal(4, Downloads());
			Assert.True(page.preorder.gameObject.activeSelf);
			Assert.True(page.manager.scroller.enabled);
			// Both the update flag and the corrupt flag are expected at 0 after a clean load.
			Assert.Equal(0, PlayerPrefs.GetInt("UpdateAvengers", -1));
			Assert.Equal(0, PlayerPrefs.GetInt("CorruptDownload_Avengers", 0));

			// The second trailer's row holds the URL ending in t2, so opening it is expected to
			// open that URL.
			page.trailers.scriptPool[1].OpenItem();
			Assert.Equal("http://video.example/t2", Application.OpenedUrls.Last());
			var play = page.preorder.gameObject.AddComponent<PlayVideoButton>();
			play.url = "http://video.example/feature";
			play.PlayVideo();
			Assert.Equal(play.url, Application.OpenedUrls.Last());
			page.preorder.OpenWebsite();
			Assert.Equal("showWebView", EtceteraAndroid.Calls.Last().Method);

			// A second visit in the same app must fill the page with no further "Finished Writing"
			// lines.
			page = Visit(launch: false);
			Assert.True(Until(() => Thumbs(page).SequenceEqual(new[] { 2, 1, 2, 1 })));
			Assert.Equal(4, Downloads());
			Assert.Empty(EngineHost.Exceptions);

			// Offline on the same device: what the cache stored fills the page, with no popup.
			AppHost.Relaunch();
			EngineHost.Reachability = NetworkReachability.NotReachable;
			page = Visit();
			Assert.True(Until(() => Thumbs(page).SequenceEqual(new[] { 2, 1, 2, 1 })));
			Assert.True(page.manager.scroller.enabled && !page.manager.loadingGroup.activeSelf);
			Assert.Null(GameObject.Find("DataConnection(Clone)"));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void FlagsClearAfterLoad_CorruptFlagKeptUntilAllClear_EmptySectionHidden()
		{
			// The second trailer thumbnail arrives cut short: 122 bytes that are no image.
			string backend = Backend(0, new byte[122]);
			Fresh(backend);
			var flagsAtReady = new List<(int update, int corrupt)>();
			Page page = Visit();
			// The handler records both flags at each ready event. It is added after the page is
			// built, and on a later visit it still records.
			MovieContentManager.MovieContentReady += () => flagsAtReady.Add((PlayerPrefs.GetInt("UpdateAvengers"), PlayerPrefs.GetInt("CorruptDownload_Avengers")));
			Assert.True(Until(() => flagsAtReady.Count == 1 && !page.manager.loadingGroup.activeSelf));
			EngineHost.Step(5);
			// At ready both flags are 1. Five frames later the update flag has dropped to 0, while
			// the corrupt flag stays at 1.
			Assert.Equal((1, 1), flagsAtReady[0]);
			Assert.Equal(0, PlayerPrefs.GetInt("UpdateAvengers"));
			Assert.Equal(1, PlayerPrefs.GetInt("CorruptDownload_Avengers"));
			// The section with no rows is hidden, while trailers stays shown despite its bad
			// thumbnail.
			Assert.False(page.interviews.gameObject.activeSelf);
			Assert.True(page.trailers.gameObject.activeSelf);

			// Mended on the server: the corrupt flag makes the next visit download again, and all clear ends it.
			System.IO.File.Copy(Path.Combine(backend, "files", "t1t.png"), Path.Combine(backend, "files", "t2t.png"), true);
			page = Visit(launch: false);
			EngineHost.Step();
			// Because the corrupt flag is still set, the revisit shows loading again and
			// downloads.
			Assert.True(page.manager.loadingGroup.activeSelf);
			Assert.True(Until(() => flagsAtReady.Count == 2 && !page.manager.loadingGroup.activeSelf));
			// After a download with every file valid, the corrupt flag is cleared.
			Assert.Equal(0, PlayerPrefs.GetInt("CorruptDownload_Avengers"));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void OtherLocaleHidesPreOrder_OfflineWithoutMediaShowsPopup()
		{
			string persistent = Fresh(Backend(1));
			AppHost.Launch();
			Assert.True(Until(() => Application.loadedLevelName == "MainMenu"));
			// The locale file and localization tables are read from VStreamingAssets in the
			// persistent folder. Writing AUS there and copying the US tables to AUS names switches
			// the next launch to the AUS locale.
			string loc = Path.Combine(persistent, "VStreamingAssets");
			System.IO.File.WriteAllText(Path.Combine(loc, "AppLocale.txt"), "AUS\n");
			foreach (string t in new[] { "CharacterText", "BundleVersions" })
				System.IO.File.Copy(Path.Combine(loc, "Localization", t + "_US.txt"), Path.Combine(loc, "Localization", t + "_AUS.txt"));

			AppHost.Relaunch();
			// The first launch only reached the menu and never opened the media page, so nothing
			// was stored.
			EngineHost.Reachability = NetworkReachability.NotReachable;
			AppHost.Launch();
			Assert.True(Until(() => Application.loadedLevelName == "MainMenu"));
			Page page = Visit(launch: false);
			// Three frames let the manager react to being offline: the pre-order button is hidden
			// for AUS, the connection popup shows, and scrolling stays off.
			EngineHost.Step(3);
			Assert.Equal(LocalizationManager.LOCALE.AUS, LocalizationManager.Instance.appLocale);
			Assert.False(page.preorder.gameObject.activeSelf);
			Assert.NotNull(GameObject.Find("DataConnection(Clone)"));
			Assert.False(page.manager.scroller.enabled);
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
