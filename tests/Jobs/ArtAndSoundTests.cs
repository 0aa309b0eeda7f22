/*
 * Writes a data-folder backend of character art and sound rows, launches to MainMenu with the
 * content cache done, then builds the Characters scene's loaders by hand and checks which
 * thumbnails and clips they show. Backend writes the tables and files. Launched sets reachability
 * and the selected hero before launch. Fill downloads heroes and moves their versions on.
 * Characters registers and loads the scene. Shown, Clips and Shows read the visible pool items,
 * and Wait polls frames until a condition holds.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using HERO = CharacterNavManager.CHARACTER;

namespace Tests.Jobs
{
	// Character art and sound clips fill from the content cache, update, open, play and share.
	public class ArtAndSoundTests
	{
		/// <summary>
		/// Shared by both item prefabs; Assert.Same later checks that a closed full image falls
		/// back to this exact sprite.
		/// </summary>
		static readonly Sprite Spinner = Sprite.Placeholder("spinner", 4, 4);

		// The backend for two heroes: HAWKEYE has three pictures (thumbnails 10..12 px wide, full images
		// 20..22) and two clips, VISION one picture (13/23) and one clip.
		static void Backend()
		{
			string dir = AppHost.NewFolder("parse");
			Directory.CreateDirectory(Path.Combine(dir, "files"));
			// Writes the bytes into the files folder and returns the JSON file reference that a
			// row embeds by name.
			string F(string n, byte[] bytes) { File.WriteAllBytes(Path.Combine(dir, "files", n), bytes); return "{\"__type\":\"File\",\"name\":\"" + n + "\"}"; }
			// Square images: the width alone identifies which picture a sprite came from, e.g.
			// h2's thumbnail is 11 wide and its full image 21.
			byte[] Png(int w) => new Texture2D(w, w).EncodeToPNG();
			var art = new List<string>(); var sounds = new List<string>(); var versions = new List<string>();
			// The width doubles as "order", so HAWKEYE's rows sort as h1, h2, h3.
			foreach (var (hero, id, w) in new[] { ("HAWKEYE", "h1", 10), ("HAWKEYE", "h2", 11), ("HAWKEYE", "h3", 12), ("VISION", "v1", 13) })
				art.Add($"{{\"objectId\":\"{id}\",\"character\":\"{hero}\",\"order\":{w},\"thumbnail\":{F(id + "t.png", Png(w))},\"image\":{F(id + ".png", Png(w + 10))}}}");
			// Every sound row has order 1.
			foreach (var (hero, id) in new[] { ("HAWKEYE", "hawk1"), ("HAWKEYE", "hawk2"), ("VISION", "vis1") })
				sounds.Add($"{{\"objectId\":\"{id}\",\"character\":\"{hero}\",\"order\":1,\"mp3\":{F(id + ".mp3", new byte[] { 73, 68, 51 })},\"m4r\":{F(id + ".m4r", new byte[] { 1, 2 })}}}");
			// Every section starts at version 1.
			foreach (string s in new[] { "CharacterArt_HAWKEYE", "CharacterArt_VISION", "SoundClips_HAWKEYE", "SoundClips_VISION" })
				versions.Add("{\"section\":\"" + s + "\",\"version\":1}");
			File.WriteAllText(Path.Combine(dir, "CharacterArt.json"), "[" + string.Join(",", art) + "]");
			File.WriteAllText(Path.Combine(dir, "SoundClips.json"), "[" + string.Join(",", sounds) + "]");
			File.WriteAllText(Path.Combine(dir, "Versions.json"), "[" + string.Join(",", versions) + "]");
			Parse.ParseClient.DataFolder = dir;
		}

		// A launched app at MainMenu whose content cache has initialized (as MainMenuNavManager starts it).
		static GalleniaCache Launched(HERO selected, bool online = true)
		{
			// Set before the launch so that the cache's start-up sees the intended network state.
			EngineHost.Reachability = online ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
			CharacterNavManager.SetSelectedCharacter(selected);
			AppHost.Launch();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu", 300));
			GalleniaCache cache = GalleniaCache.Instance;
			// Pages read the cache only after cacheIsDone, so the helper returns only after that.
			Assert.True(Wait(() => GalleniaCache.cacheIsDone));
			return cache;
		}

		// The cache downloads these heroes' art and sounds, and their update flags are turned off as the
		// character page does when a download finishes.
		static void Fill(GalleniaCache cache, params string[] heroes)
		{
			foreach (string h in heroes)
			{
				cache.UpdateCharacterArt(h);
				Assert.True(Wait(() => AppHost.LogHas("Finished Writing Art Subsection " + h)));
				cache.UpdateCharacterSounds(h);
				Assert.True(Wait(() => AppHost.LogHas("Finished Writing Sound Subsection " + h)));
				// The log already holds earlier "Done Versions Update" lines, so the count is
				// taken first and two more are awaited, one per version call.
				int updates = EngineHost.Log.Count(l => l.Contains("Done Versions Update"));
				cache.UpdateCharacterArtVersion(h);
				cache.UpdateCharacterSoundsVersion(h);
				Assert.True(Wait(() => EngineHost.Log.Count(l => l.Contains("Done Versions Update")) == updates + 2));
			}
		}

		static T Part<T>(GameObject parent, string name) where T : Component
		{
			var go = new GameObject(name);
			// SetParent with false keeps the child's local values, as a UI child needs.
			go.transform.SetParent(parent.transform, false);
			go.AddComponent<RectTransform>();
			return go.AddComponent<T>();
		}

		// The Characters scene's objects: the page's loading screen, an art row and a sound row, each with a
		// pool of one item made from its prefab.
		static (ArtLoader art, SoundClipsLoader sounds, GameObject loading) Characters()
		{
			(ArtLoader, SoundClipsLoader, GameObject) made = default;
			// made is read right after LoadLevelNow, so the test relies on the builder having run
			// by then.
			EngineHost.Scenes["Characters"] = () =>
			{
				new GameObject("Panel").AddComponent<RectTransform>();
				// The character page itself is tested in CharacterBrowserTests; here only the loading screen that the loaders turn on.
				var nav = AppHost.Add<CharacterNavManager>("CharacterNavManager");
				// Disabled so that the page logic stays idle; the loaders only use its scroller
				// and loading group.
				nav.enabled = false;
				nav.scroller = AppHost.Add<ScrollRect>("Scroller");
				nav.loadingGroup = new GameObject("Loading");
				nav.loadingGroup.SetActive(false);

				GameObject artPrefab = EngineHost.NewPrefab("ArtItem");
				artPrefab.AddComponent<RectTransform>();
				var ai = artPrefab.AddComponent<ArtItem>();
				ai.bgImage = Part<Image>(artPrefab, "Bg");
				ai.image = Part<Image>(artPrefab, "Thumb");
				ai.fullImage = Part<Image>(artPrefab, "Full");
				ai.fullScreenContainer = ai.fullImage.gameObject;
				ai.fullScreenContainer.SetActive(false);
				ai.originalParent = artPrefab.transform;
				ai.spinner = Spinner;
				var art = AppHost.Add<ArtLoader>("ArtLoader");
				art.galleryType = ArtLoader.GALLERY_TYPE.CHARACTER;
				art.itemPrefab = artPrefab;
				art.itemParent = Part<RectTransform>(art.gameObject, "ArtItems");
				art.artSection = art.itemParent.gameObject;
				art.vLayoutRect = Part<RectTransform>(art.gameObject, "VLayout");
				art.scrollerContentRect = Part<RectTransform>(art.gameObject, "ScrollContent");
				art.horizontalScroller = Part<ScrollRect>(art.gameObject, "ArtScroller");
				// The built-in fallback sprites that the offline test expects when nothing is
				// stored.
				art.hawkeyeSprites = new List<Sprite> { Sprite.Placeholder("hawkeye0"), Sprite.Placeholder("hawkeye1") };
				// Each pool starts with one instance under the row's parent; the tests check that
				// it grows and that extra items are hidden.
				art.scriptPool = new List<ArtItem> { Object.Instantiate(artPrefab, art.itemParent).GetComponent<ArtItem>() };

				GameObject soundPrefab = EngineHost.NewPrefab("SoundItem");
				soundPrefab.AddComponent<RectTransform>();
				var si = soundPrefab.AddComponent<SoundItem>();
				si.bgImage = Part<Image>(soundPrefab, "Bg");
				si.image = Part<Image>(soundPrefab, "Icon");
				si.source = soundPrefab.AddComponent<AudioSource>();
				si.spinner = Spinner;
				si.waves = Sprite.Placeholder("waves");
				var sounds = AppHost.Add<SoundClipsLoader>("SoundClipsLoader");
				sounds.itemPrefab = soundPrefab;
				sounds.itemParent = Part<RectTransform>(sounds.gameObject, "SoundItems");
				sounds.soundSection = sounds.itemParent.gameObject;
				// Both rows share one layout rect and one scroll content rect.
				sounds.vLayoutRect = art.vLayoutRect;
				sounds.scrollerContentRect = art.scrollerContentRect;
				sounds.horizontalScroller = Part<ScrollRect>(sounds.gameObject, "SoundScroller");
				sounds.scriptPool = new List<SoundItem> { Object.Instantiate(soundPrefab, sounds.itemParent).GetComponent<SoundItem>() };
				made = (art, sounds, nav.loadingGroup);
			};
			EngineHost.LoadLevelNow("Characters");
			return made;
		}

		// The widths of the shown thumbnails, in pool order (hidden items left out).
		static int[] Shown(ArtLoader art) => art.scriptPool.Where(i => i.gameObject.activeSelf).Select(i => i.image.sprite == null ? 0 : i.image.sprite.texture.width).ToArray();
		/// <summary>
		/// Reports an empty string for an item with no clip.
		/// </summary>
		static string[] Clips(SoundClipsLoader s) => s.scriptPool.Where(i => i.gameObject.activeSelf).Select(i => i.source.clip == null ? "" : i.source.clip.name).ToArray();
		static bool Shows(ArtLoader art, SoundClipsLoader s, int[] thumbs, string[] clips) => Shown(art).SequenceEqual(thumbs) && Clips(s).SequenceEqual(clips);

		/// <summary>
		/// A generous bound, because downloads finish off the main thread.
		/// </summary>
		static bool Wait(System.Func<bool> condition) => EngineHost.RunUntil(condition, 20000);

		[Fact]
		public void FlaggedHeroDownloadsThenShowsArtAndSounds_OpensPlaysAndShares()
		{
			string persistent = AppHost.Fresh();
			Backend();
			Launched(HERO.HAWKEYE);
			var (art, sounds, loading) = Characters();
			// The first visit: HAWKEYE is flagged for update, so the cache downloads before the rows fill.
			Assert.True(Wait(() => Shows(art, sounds, new[] { 10, 11, 12 }, new[] { "hawk1", "hawk2" })));
			// The loading screen that the loaders turned on is still active once the rows have
			// filled.
			Assert.True(loading.activeSelf);
			// Three distinct Images: each pool item has its own, and none is shared from the
			// prefab.
			Assert.Equal(3, art.scriptPool.Select(i => i.image).Distinct().Count());
			Assert.All(art.scriptPool, i => Assert.Same(i.transform, i.image.transform.parent));

			// The second item is h2: thumbnail 11 wide, full image 21.
			ArtItem item = art.scriptPool[1];
			item.OpenItem();
			Assert.True(Wait(() => item.fullImage.sprite != null && item.fullImage.sprite.texture.width == 21));
			// Opening moves the full-screen container under Panel; closing moves it back under the
			// item and restores the spinner.
			Assert.Equal("Panel", item.fullScreenContainer.transform.parent.name);
			Assert.True(item.fullScreenContainer.activeSelf);
			item.CloseItem();
			Assert.Same(item.transform, item.fullScreenContainer.transform.parent);
			Assert.False(item.fullScreenContainer.activeSelf);
			Assert.Same(Spinner, item.fullImage.sprite);

			// The picture is saved to the gallery as the persistent root plus a relative path,
			// then shared with the combined full path.
			item.ShareItem();
			RecordedCall save = EtceteraAndroid.Calls.Last(c => c.Method == "saveImageToGallery");
			Assert.Equal(new object[] { persistent, "CharacterArt/HAWKEYE/h2.png" }, save.Args);
			var share = AndroidJavaObject.Calls.Last(c => c.method == "Present_SharingMenu_WithPictureAndText");
			Assert.Equal(new object[] { Path.Combine(persistent, "CharacterArt/HAWKEYE/h2.png"), "Check out this character art.", "Shared from the companion app" }, share.args);

			SoundItem clip = sounds.scriptPool[1];
			clip.OpenItem();
			Assert.True(clip.source.isPlaying);
			clip.ShareItem();
			// A sound is shared as its .m4r file through the email composer, with an empty first
			// argument.
			RecordedCall mail = EtceteraAndroid.Calls.Last(c => c.Method == "showEmailComposer");
			Assert.Equal(new object[] { "", "Shared from the companion app", "Listen to this sound clip.", false, Path.Combine(persistent, "SoundClips/HAWKEYE/hawk2.m4r") }, mail.Args);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void StoredHeroesShowOnlyTheSelectedHero_PoolGrowsAndHidesWithoutDownloading()
		{
			AppHost.Fresh();
			Backend();
			// VISION is selected and both heroes are filled first; the download count is kept to
			// show that later switches add none.
			Fill(Launched(HERO.VISION), "HAWKEYE", "VISION");
			int downloads = EngineHost.Log.Count(l => l.Contains("Updating art subsection"));
			var (art, sounds, loading) = Characters();
			// Only VISION's one picture and clip show, so the pool is still a single item.
			Assert.True(Wait(() => Shows(art, sounds, new[] { 13 }, new[] { "vis1" })));
			Assert.Single(art.scriptPool);

			art.UpdateCharacterArt("HAWKEYE");
			sounds.UpdateCharacterSounds("HAWKEYE");
			Assert.True(Wait(() => Shows(art, sounds, new[] { 10, 11, 12 }, new[] { "hawk1", "hawk2" })));
			art.UpdateCharacterArt("VISION");
			sounds.UpdateCharacterSounds("VISION");
			Assert.True(Wait(() => Shows(art, sounds, new[] { 13 }, new[] { "vis1" })));
			// HAWKEYE's three pictures grew the pool to three; back on VISION, the two extra items
			// are hidden rather than removed.
			Assert.Equal(3, art.scriptPool.Count);
			Assert.Equal(new[] { true, false, false }, art.scriptPool.Select(i => i.gameObject.activeSelf));
			Assert.Equal(downloads, EngineHost.Log.Count(l => l.Contains("Updating art subsection")));
			// Nothing was flagged for update, so the loading screen never came on.
			Assert.False(loading.activeSelf);

			// A hero without art hides the art section; the next hero with art shows it again.
			art.SetCharacterArt("THOR");
			Assert.True(Wait(() => !art.artSection.activeSelf));
			art.SetCharacterArt("VISION");
			Assert.True(Wait(() => art.artSection.activeSelf && Shown(art).SequenceEqual(new[] { 13 })));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void OfflineShowsStoredHawkeyeArtElseTheBuiltInSprites(bool stored)
		{
			AppHost.Fresh();
			Backend();
			if (stored)
			{
				Fill(Launched(HERO.HAWKEYE), "HAWKEYE");
				// A new process, so the offline launch starts from the stored content only.
				AppHost.Relaunch();
			}
			Launched(HERO.VISION, online: false);
			var (art, sounds, _) = Characters();
			if (stored)
				Assert.True(Wait(() => Shows(art, sounds, new[] { 10, 11, 12 }, new[] { "hawk1", "hawk2" })));
			else
			{
				// Without stored art, the pool grows to two items for the two built-in sprites and
				// the sound section is hidden.
				Assert.True(Wait(() => art.scriptPool.Count == 2 && !sounds.soundSection.activeSelf));
				Assert.Equal(new[] { "hawkeye0", "hawkeye1" }, art.scriptPool.Select(i => i.image.sprite.name));
			}
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
