/*
 * Runs the app's product list and wishlist on a hosted engine. Each test first calls LaunchApp to
 * reach the main menu. Serve writes topic JSON and PNG images to a temp folder and points the
 * retailer host names at a local server reading it. Scene callbacks then build the objects
 * ProductsLoader and WishlistManager need. Tests check fetched items in order, favourites written
 * under the persistent Wishlist folder and read back in a later level, the record layout, sharing,
 * the link prompt, a hero switch mid-download, and the offline and non-US paths.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WebServer;
using Xunit;

namespace Tests.Jobs
{
	// Retailer products of the selected hero from the stand-in server, favourites in the wishlist.
	public class ProductsTests
	{
		/// <summary>
		/// Each name's index i sets its item's URL /p/i, image width 3+i and price $1i.99. The
		/// apostrophe and quotes test JSON escaping, and they reappear as underscores in the saved
		/// image file names.
		/// </summary>
		static readonly string[] Names = { "Thor Hammer", "Thor's Cape", "Asgard \"Mug\"" };

		/// <summary>
		/// Builds the THOR topic and its images, starts the server on that folder and maps both
		/// retailer hosts to its base URL. The caller owns the server and disposes it.
		/// </summary>
		static StandInServer Serve()
		{
			string data = AppHost.NewFolder("retailer");
			Directory.CreateDirectory(Path.Combine(data, "topics"));
			Directory.CreateDirectory(Path.Combine(data, "files", "img"));
			// The name goes through JsonSerializer so the quotes in the third name stay valid
			// JSON. For example, i = 1 gives url /p/1, image t1.png of width 4 and price $11.99.
			string items = string.Join(",", Names.Select((n, i) =>
			{
				// Widths differ per item, so a test can tell which image landed on which row.
				File.WriteAllBytes(Path.Combine(data, "files", "img", "t" + i + ".png"), new Texture2D(3 + i, 2).EncodeToPNG());
				return "{\"name\":" + System.Text.Json.JsonSerializer.Serialize(n) + ",\"url\":\"/p/" + i + "\",\"itemImage300\":\"http://www.retailer.example/img/t" + i + ".png\",\"price\":\"$1" + i + ".99\"}";
			}));
			// The file is avengers-thor.json because the first test expects a GET
			// /api/topic/avengers-thor request.
			File.WriteAllText(Path.Combine(data, "topics", "avengers-thor.json"), "[" + items + "]");
			StandInServer server = StandInServer.Start(data);
			EngineHost.MapHosts(server.BaseUrl, "mobile.retailer.example", "www.retailer.example");
			return server;
		}

		/// <summary>
		/// Returns the persistent folder, where the tests look for wishlist files. Any locale other
		/// than US needs a second launch, because the locale file and tables are written only after
		/// the first launch has created VStreamingAssets.
		/// </summary>
		static string LaunchApp(string locale = "US")
		{
			string persistent = AppHost.Fresh();
			Parse.ParseClient.DataFolder = AppHost.NewFolder("parse");
			AppHost.Launch();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu", 300));
			if (locale != "US")
			{
				string loc = Path.Combine(persistent, "VStreamingAssets");
				File.WriteAllText(Path.Combine(loc, "AppLocale.txt"), locale);
				// The US CharacterText_ and BundleVersions_ tables are copied under the new
				// locale's name, so the relaunch finds a table for it.
				foreach (string table in new[] { "CharacterText_", "BundleVersions_" })
					File.Copy(Path.Combine(loc, "Localization", table + "US.txt"), Path.Combine(loc, "Localization", table + locale + ".txt"));
				// Relaunch keeps files and prefs but clears the scene and statics, and Launch
				// reruns Initialization so the new locale is read.
				AppHost.Relaunch();
				AppHost.Launch();
				Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu", 300));
			}
			return persistent;
		}

		/// <summary>
		/// Both managers clone this prefab. Tests read each clone's image, name, price, favourite
		/// toggle and link URL through itemScriptPool.
		/// </summary>
		static GameObject ItemPrefab()
		{
			GameObject root = EngineHost.NewPrefab("ProductItem");
			root.AddComponent<RectTransform>();
			ProductItem item = root.AddComponent<ProductItem>();
			item.image = AppHost.Add<Image>("Image", root.transform);
			item.description = AppHost.Add<Text>("Name", root.transform);
			item.price = AppHost.Add<Text>("Price", root.transform);
			item.favToggle = AppHost.Add<Toggle>("Fav", root.transform);
			item.webViewButton = root.AddComponent<WebViewLinkButton>();
			return root;
		}

		/// <summary>
		/// The empty message starts hidden and the share button exists. The second test checks that
		/// both flip once the list empties.
		/// </summary>
		static WishlistManager Wishlist()
		{
			WishlistManager wishlist = AppHost.Add<WishlistManager>("Wishlist");
			wishlist.itemPrefab = ItemPrefab();
			wishlist.itemScriptPool = new System.Collections.Generic.List<ProductItem>();
			wishlist.emptyListMessage = new GameObject("Empty");
			wishlist.emptyListMessage.SetActive(false);
			wishlist.shareButton = new GameObject("Share");
			return wishlist;
		}

		static ProductsLoader Products()
		{
			AppHost.Add<JalvaviaBridge>("JalvaviaBridge");
			Wishlist();
			ProductsLoader loader = AppHost.Add<ProductsLoader>("Products");
			loader.scroller = loader.gameObject.AddComponent<ScrollRect>();
			loader.contentContainer = new GameObject("Content");
			loader.emptyListMessage = new GameObject("Empty");
			loader.emptyListMessage.SetActive(false);
			loader.itemPrefab = ItemPrefab();
			loader.itemScriptPool = new System.Collections.Generic.List<ProductItem>();
			return loader;
		}

		/// <summary>
		/// A long frame bound, since images are fetched over the loopback server.
		/// </summary>
		static bool Until(System.Func<bool> condition) => EngineHost.RunUntil(condition, 15000);

		/// <summary>
		/// Sends a pointer click straight to the object's handlers, so a toggle flips as if tapped,
		/// with no raycast or layout.
		/// </summary>
		static void Click(Component c) => ExecuteEvents.Execute(c.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

		[Fact]
		public void ThorTopicShowsProducts_FavouritesSavedAndListedInOrderByNewManagerInWishlistLevel()
		{
			string persistent = LaunchApp();
			using StandInServer server = Serve();
			ProductsLoader loader = null;
			// Runs when Characters loads. The cache instance is touched before the loader is
			// built, and loader stays null until then, which the waits below rely on.
			EngineHost.Scenes["Characters"] = () => { GalleniaCache cache = GalleniaCache.Instance; loader = Products(); };
			CharacterNavManager.SetSelectedCharacter(CharacterNavManager.CHARACTER.THOR);
			Application.LoadLevel("Characters");
			// Waits for all three rows and their sprites, not just the rows.
			Assert.True(Until(() => loader != null && loader.itemScriptPool.Count == 3 && loader.itemScriptPool.All(p => p.image.sprite != null)));
			Assert.Contains("GET /api/topic/avengers-thor", server.Requests);
			Assert.Equal(Names, loader.itemScriptPool.Select(p => p.description.text));
			Assert.Equal(new[] { "$10.99", "$11.99", "$12.99" }, loader.itemScriptPool.Select(p => p.price.text));
			// Widths 3, 4, 5 show that image i went to item i.
			Assert.Equal(new[] { 3, 4, 5 }, loader.itemScriptPool.Select(p => p.image.sprite.texture.width));
			// The relative /p/1 is resolved against the www host.
			Assert.Equal("http://www.retailer.example/p/1", loader.itemScriptPool[1].webViewButton.url);
			Assert.False(loader.emptyListMessage.activeSelf);

			EngineHost.Step();
			// Favouriting the third item before the second makes the later list order (Names[2],
			// Names[1]) follow click order, not product order.
			Click(loader.itemScriptPool[2].favToggle);
			Click(loader.itemScriptPool[1].favToggle);
			Assert.True(File.Exists(Path.Combine(persistent, "Wishlist", "wishlist.dat")));
			// The image is saved as .jpg, with the apostrophe in the name replaced by an
			// underscore; both quotes in the third name become underscores too.
			Assert.True(File.Exists(Path.Combine(persistent, "Wishlist", "Thor_s_Cape.jpg")));
			Assert.True(File.Exists(Path.Combine(persistent, "Wishlist", "Asgard__Mug_.jpg")));

			WishlistManager listed = null;
			// A new manager in a new level has only wishlist.dat and the saved images to list
			// from.
			EngineHost.Scenes["Wishlist"] = () => listed = Wishlist();
			Application.LoadLevel("Wishlist");
			Assert.True(Until(() => listed != null && listed.itemScriptPool.Count == 2 && listed.itemScriptPool.All(p => p.image.sprite != null)));
			Assert.Equal(new[] { Names[2], Names[1] }, listed.itemScriptPool.Select(p => p.description.text));
			Assert.Equal(new[] { 5, 4 }, listed.itemScriptPool.Select(p => p.image.sprite.texture.width));
			Assert.All(listed.itemScriptPool, p => Assert.True(p.favToggle.isOn));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void WishlistRecordsInOrder_UnfavouriteRewritesWithoutIt_ShareSendsHtmlLinks()
		{
			string persistent = LaunchApp();
			Wishlist();
			EngineHost.Step();
			byte[] png = new Texture2D(2, 2).EncodeToPNG();
			// Three favourites are added straight through the static UpdateItem. The slash in
			// "B/1" becomes an underscore in its image path only.
			foreach (string n in new[] { "A", "B/1", "C" })
				WishlistManager.UpdateItem(n, "http://x/" + n, png, "$" + n, true);
			// Reads the file as consecutive length-prefixed strings, four per item: name, URL,
			// image path relative to the persistent folder, and price.
			string[] Records()
			{
				var fields = new System.Collections.Generic.List<string>();
				using (var reader = new BinaryReader(File.OpenRead(Path.Combine(persistent, "Wishlist", "wishlist.dat"))))
					while (reader.BaseStream.Position < reader.BaseStream.Length) fields.Add(reader.ReadString());
				return fields.ToArray();
			}
			Assert.Equal(new[] { "A", "http://x/A", "Wishlist/A.jpg", "$A", "B/1", "http://x/B/1", "Wishlist/B_1.jpg", "$B/1", "C", "http://x/C", "Wishlist/C.jpg", "$C" }, Records());

			WishlistManager listed = null;
			EngineHost.Scenes["Wishlist"] = () => listed = Wishlist();
			Application.LoadLevel("Wishlist");
			Assert.True(Until(() => listed != null && listed.itemScriptPool.Count == 3 && listed.itemScriptPool.All(p => p.image.sprite != null)));
			// Unfavouriting the middle row hides it and rewrites the file without its four fields,
			// keeping the order of the others.
			Click(listed.itemScriptPool[1].favToggle);
			Assert.Equal(new[] { "A", "C" }, listed.itemScriptPool.Where(p => p.gameObject.activeSelf).Select(p => p.description.text));
			Assert.Equal(new[] { "A", "http://x/A", "Wishlist/A.jpg", "$A", "C", "http://x/C", "Wishlist/C.jpg", "$C" }, Records());

			EtceteraAndroid.Calls.Clear();
			listed.ShareWishlist();
			RecordedCall mail = Assert.Single(EtceteraAndroid.Calls);
			// Expected arguments are an empty first argument, the subject, an HTML body with one
			// <p/><a> block per remaining item (name<br/>price), and true.
			Assert.Equal(new object[] { "", "My Avengers Wishlist", "<p/><a href='http://x/A'>A<br/>$A</a><p/><a href='http://x/C'>C<br/>$C</a>", true }, mail.Args);

			// After these two clicks on the first row, no records are left, the empty message
			// shows and the share button hides.
			Click(listed.itemScriptPool[0].favToggle);
			Click(listed.itemScriptPool[0].favToggle);
			Assert.True(listed.emptyListMessage.activeSelf);
			Assert.False(listed.shareButton.activeSelf);
			Assert.Empty(Records());
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void NewHeroWhileImagesDownload_KeepsItsOwnImages_FailedFetchShowsEmptyMessage()
		{
			LaunchApp();
			using StandInServer server = Serve();
			// THOR's images come slowly; HULK, picked meanwhile, has one product whose image is a local file.
			server.FileChunkBytes = 8; server.FileChunkDelayMs = 100;
			string png = Path.Combine(server.DataFolder, "h.png");
			File.WriteAllBytes(png, new Texture2D(9, 2).EncodeToPNG());
			File.WriteAllText(Path.Combine(server.DataFolder, "topics", "hulk.json"), "[{\"name\":\"Fist\",\"url\":\"/h\",\"itemImage300\":\"file://" + png + "\",\"price\":\"$1\"}]");
			ProductsLoader loader = null;
			EngineHost.Scenes["Characters"] = () => { GalleniaCache cache = GalleniaCache.Instance; loader = Products(); };
			CharacterNavManager.SetSelectedCharacter(CharacterNavManager.CHARACTER.THOR);
			Application.LoadLevel("Characters");
			// Waits for the THOR rows only, not their sprites, so the switch below happens
			// mid-download.
			Assert.True(Until(() => loader != null && loader.itemScriptPool.Count == 3));
			loader.SetProducts("HULK");
			Assert.True(Until(() => loader.itemScriptPool[0].image.sprite?.texture.width == 9));
			// About two seconds of frames, so any late THOR image has time to arrive. Row 0 must
			// still show Fist with the 9-wide image.
			for (int i = 0; i < 200; i++) { EngineHost.Step(); System.Threading.Thread.Sleep(10); }
			Assert.Equal("Fist", loader.itemScriptPool[0].description.text);
			Assert.Equal(9, loader.itemScriptPool[0].image.sprite.texture.width);

			// The retailer unreachable: the fetch fails and the empty-list message shows.
			server.Dispose();
			loader.SetProducts("THOR");
			Assert.True(Until(() => loader.emptyListMessage.activeSelf));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void ProductLinkAsksFirst_CancelOpensNothing_ContinueOpensUrlOnce()
		{
			LaunchApp();
			var link = AppHost.Add<WebViewLinkButton>("Link");
			link.url = "http://www.retailer.example/p/0";
			// The link first shows a confirmation alert with the exitApp_body popup text, and
			// opens nothing yet.
			link.OpenWebView();
			Assert.Equal(LocalizationManager.Instance.GetStringForPopup("exitApp_body"), EtceteraAndroidManager.ShownAlert.Message);
			Assert.Equal("Cancel", EtceteraAndroidManager.ShownAlert.NegativeButton);
			EtceteraAndroidManager.PressNegativeButton();
			Assert.Empty(Application.OpenedUrls);
			link.OpenWebView();
			// Continue opens the URL, and only the second attempt's URL is recorded.
			EtceteraAndroidManager.PressAlertButton("Continue");
			Assert.Equal(new[] { link.url }, Application.OpenedUrls);
		}

		[Theory]
		[InlineData("US", NetworkReachability.NotReachable)]
		[InlineData("AUS", NetworkReachability.ReachableViaLocalAreaNetwork)]
		public void OfflineShowsEmptyMessage_NonUsLeavesListUntouched(string locale, NetworkReachability reach)
		{
			// US is paired with no network and AUS with a network. Neither sends a request, but
			// only US shows the empty message.
			LaunchApp(locale);
			using StandInServer server = Serve();
			EngineHost.Reachability = reach;
			GalleniaCache.cacheIsDone = true;
			ProductsLoader loader = Products();
			// Sixty frames with short sleeps, giving the loader time to send a request if it were
			// going to.
			for (int i = 0; i < 60; i++) { EngineHost.Step(); System.Threading.Thread.Sleep(5); }
			// Expects true for US and false for AUS.
			Assert.Equal(locale == "US", loader.emptyListMessage.activeSelf);
			Assert.Empty(loader.itemScriptPool);
			Assert.Empty(server.Requests);
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
