/*
 * Builds the Characters scene by hand, with the manager, nine NavButtons and a localized bio
 * label, and drives it by clicking toggles. The tests check texts, download buttons, new-content
 * marks, the three background images and the files written under Backgrounds. OpenCharacters
 * registers Build as the scene builder, launches to MainMenu, loads Characters and waits for the
 * cache. Pick clicks a hero's toggle. Widths reads the background widths, which identify the
 * source file. A CHARACTER value indexes toggles, download buttons and marks alike.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static CharacterNavManager;

namespace Tests.Jobs
{
	// The character browser picks a hero, fills his texts and lock state, and loads his backgrounds.
	public class CharacterBrowserTests
	{
		CharacterNavManager nav;
		/// <summary>
		/// One per hero. nav.toggles has ten slots, and slot 9 is a plain toggle with no hero
		/// wiring.
		/// </summary>
		NavButton[] navs = new NavButton[9];
		Text bio;

		/// <summary>
		/// Images are always 7 high, so their width alone tells the files apart.
		/// </summary>
		static void Png(string path, int w) { Directory.CreateDirectory(Path.GetDirectoryName(path)); File.WriteAllBytes(path, new Texture2D(w, 7).EncodeToPNG()); }
		static Image Img(string name) => AppHost.Add<Image>(name);

		// The Characters scene: the manager, a NavButton (toggle, hero button, download button, mark) per hero, the bio label.
		void Build()
		{
			nav = AppHost.Add<CharacterNavManager>("CharacterNavManager");
			nav.scroller = AppHost.Add<ScrollRect>("Scroller");
			nav.spinner = Sprite.Placeholder("spinner");
			nav.loadingGroup = new GameObject("Loading"); nav.loadingGroup.SetActive(false);
			nav.headerName = AppHost.Add<Text>("Header"); nav.photoOppName = AppHost.Add<Text>("PhotoOp");
			nav.suitUpBg = Img("SuitUpBg"); nav.charImage1 = Img("C1"); nav.charImage2 = Img("C2"); nav.charImage3 = Img("C3");
			nav.grad1 = Img("G1"); nav.grad2 = Img("G2");
			nav.suitUpUnlockButton = new GameObject("Unlock"); nav.suitUpLaunchButton = new GameObject("Launch");
			nav.suitUpSection = new GameObject("SuitUp");
			nav.photoOppSectionLayout = AppHost.Add<LayoutElement>("PhotoOpSection");
			nav.grad1Sprites = Enumerable.Range(0, 10).Select(i => Sprite.Placeholder("g1_" + i)).ToArray();
			nav.grad2Sprites = Enumerable.Range(0, 10).Select(i => Sprite.Placeholder("g2_" + i)).ToArray();
			bio = AppHost.Add<Text>("Bio");
			var localized = bio.gameObject.AddComponent<LocalizedText>();
			localized.label = bio; localized.stringKey = "bio"; localized.keyType = LocalizationManager.KEY_TYPE.CHARACTER_TEXT;
			var bioLoader = AppHost.Add<BioLoader>("BioLoader"); bioLoader.heroBio = localized;
			var group = AppHost.Add<ToggleGroup>("Toggles");
			var popup = EngineHost.NewPrefab("DataConnectionPopup");
			nav.toggles = new Toggle[10]; nav.downloadButtons = new GameObject[9]; nav.newContentIndicators = new GameObject[9];
			for (int i = 0; i < 9; i++)
			{
				int hero = i;
				var nb = navs[i] = AppHost.Add<NavButton>("Nav" + i);
				// All toggles share one group, so a single hero is on at a time.
				nb.toggle = nav.toggles[i] = nb.gameObject.AddComponent<Toggle>(); nb.toggle.group = group;
				nb.button = AppHost.Add<Button>("Hero" + i);
				nb.downloadButton = AppHost.Add<Button>("Download" + i); nb.downloadButton.gameObject.AddComponent<Image>();
				// UnityEvent listeners run in the order they were added, so SetBio runs after
				// SetCharacter has changed the hero.
				foreach (Button b in new[] { nb.button, nb.downloadButton }) { b.onClick.AddListener(() => nav.SetCharacter(hero)); b.onClick.AddListener(bioLoader.SetBio); }
				// Hidden until the manager turns on the flagged heroes' buttons.
				nav.downloadButtons[i] = nb.downloadButton.gameObject; nav.downloadButtons[i].SetActive(false);
				nb.newContentIndicator = nav.newContentIndicators[i] = new GameObject("New" + i); nb.newContentIndicator.SetActive(false);
				nb.dataConnectionPrefab = popup;
			}
			nav.toggles[9] = AppHost.Add<Toggle>("Toggle9");
		}

		void OpenCharacters()
		{
			AppHost.Launch();
			Assert.True(Until(() => Application.loadedLevelName == "MainMenu"));
			EngineHost.Scenes["Characters"] = Build;
			Application.LoadLevel("Characters");
			// Both are needed: Build has run, and the cache that sets the flags is done.
			Assert.True(Until(() => nav != null && GalleniaCache.cacheIsDone));
		}

		static bool Until(System.Func<bool> done) => EngineHost.RunUntil(done, 3000);
		/// <summary>
		/// The click goes through ExecuteEvents, so the toggle's own click handling runs as it
		/// would for a tap.
		/// </summary>
		void Pick(CHARACTER hero) => ExecuteEvents.Execute(nav.toggles[(int)hero].gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		/// <summary>
		/// Reports 0 for an image with no sprite.
		/// </summary>
		int[] Widths() => new[] { nav.charImage1, nav.charImage2, nav.charImage3 }.Select(i => i.sprite?.texture.width ?? 0).ToArray();
		static bool On(GameObject[] gos, CHARACTER c) => gos[(int)c].activeSelf;

		[Fact]
		public void FirstRun_PickThor_DownloadsAndShowsHisBackgrounds_FillsTexts()
		{
			string persistent = AppHost.Fresh();
			string data = Parse.ParseClient.DataFolder = AppHost.NewFolder("parse");
			// An empty version list, so on this first run the flags come from the first-run path
			// alone.
			File.WriteAllText(Path.Combine(data, "Versions.json"), "[]");
			string F(string n) => "{\"__type\":\"File\",\"name\":\"" + n + "\"}";
			// HULK has only a bio entry; THOR and IRONMAN both use t0..t2 (10..12 wide), and
			// ULTRON uses t3..t5 (13..15 wide).
			File.WriteAllText(Path.Combine(data, "CharacterBackgrounds.json"), "[{\"character\":\"HULK\",\"bio\":" + F("x") + "},"
				+ "{\"character\":\"THOR\",\"bio\":" + F("t0.png") + ",\"photoOpp\":" + F("t1.png") + ",\"digitalDressup\":" + F("t2.png") + "},"
				+ "{\"character\":\"IRONMAN\",\"bio\":" + F("t0.png") + ",\"photoOpp\":" + F("t1.png") + ",\"digitalDressup\":" + F("t2.png") + "},"
				+ "{\"character\":\"ULTRON\",\"bio\":" + F("t3.png") + ",\"photoOpp\":" + F("t4.png") + ",\"digitalDressup\":" + F("t5.png") + "}]");
			for (int i = 0; i < 6; i++) Png(Path.Combine(data, "files", "t" + i + ".png"), 10 + i);
			OpenCharacters();

			// First run flags every hero; HAWKEYE's button is transparent and unmarked, THOR's shown and marked.
			Assert.True(On(nav.downloadButtons, CHARACTER.THOR) && On(nav.newContentIndicators, CHARACTER.THOR));
			Assert.Equal(0f, nav.downloadButtons[1].GetComponent<Image>().color.a);
			Assert.False(On(nav.newContentIndicators, CHARACTER.HAWKEYE));
			// The starting hero's backgrounds are 4, 5 and 6 wide, unlike any backend file.
			Assert.True(Until(() => Widths().SequenceEqual(new[] { 4, 5, 6 })));
			Assert.True(nav.suitUpLaunchButton.activeSelf && !nav.suitUpUnlockButton.activeSelf);

			// The pick shows the loading screen and clears THOR's button and mark at once, before
			// the download finishes.
			Pick(CHARACTER.THOR);
			Assert.True(nav.loadingGroup.activeSelf);
			Assert.False(On(nav.downloadButtons, CHARACTER.THOR) || On(nav.newContentIndicators, CHARACTER.THOR));
			Assert.True(Until(() => Widths().SequenceEqual(new[] { 10, 11, 12 })));
			// Downloads are saved as Backgrounds/THOR/THOR0.png to THOR2.png.
			for (int i = 0; i < 3; i++) Assert.True(File.Exists(Path.Combine(persistent, "Backgrounds", "THOR", "THOR" + i + ".png")));
			Assert.Equal("THOR", nav.headerName.text);
			Assert.Equal("Take a photo with Thor.", nav.photoOppName.text);
			Assert.True(nav.suitUpUnlockButton.activeSelf && !nav.suitUpLaunchButton.activeSelf);
			// THOR's gradient is grad1Sprites[2].
			Assert.Same(nav.grad1Sprites[2], nav.grad1.sprite);
			Assert.Equal(LocalizationManager.Instance.GetStringForCharacterText("bio", CHARACTER.THOR), bio.text);

			// ULTRON picked while IRONMAN's download runs: ULTRON's download finishes and shows, THOR's backgrounds are destroyed.
			var thor = new[] { nav.charImage1, nav.charImage2, nav.charImage3 }.SelectMany(i => new Object[] { i.sprite, i.sprite.texture }).ToArray();
			string bg = Path.Combine(persistent, "Backgrounds");
			Pick(CHARACTER.IRONMAN);
			// Waiting for IRONMAN1.png puts the ULTRON pick in the middle of IRONMAN's download.
			Assert.True(Until(() => File.Exists(Path.Combine(bg, "IRONMAN", "IRONMAN1.png"))));
			Pick(CHARACTER.ULTRON);
			Assert.True(Until(() => Widths().SequenceEqual(new[] { 13, 14, 15 })));
			Assert.True(File.Exists(Path.Combine(bg, "ULTRON", "ULTRON2.png")));
			Assert.Equal("ULTRON", nav.headerName.text);
			// A destroyed UnityEngine.Object compares equal to null, which is how destruction is
			// seen.
			Assert.All(thor, o => Assert.True(o == null));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void DownloadFlags_OfflinePopup_VisionLayout_UnreadableFileShowsSpinner()
		{
			string persistent = AppHost.Fresh();
			Parse.ParseClient.DataFolder = AppHost.NewFolder("parse");
			Directory.CreateDirectory(persistent);
			File.WriteAllBytes(Path.Combine(persistent, "globalVersion.dat"), new byte[0]); // not a first run
			// Flags for THOR's art, IRONMAN's sounds and HULK's corrupt art, plus VISION with both
			// art and DidFirstUpdate; these four are the heroes shown below.
			PlayerPrefs.SetInt("UpdateArt_THOR", 1); PlayerPrefs.SetInt("UpdateSounds_IRONMAN", 1); PlayerPrefs.SetInt("CorruptDownloadArt_HULK", 1);
			PlayerPrefs.SetInt("UpdateArt_VISION", 1); PlayerPrefs.SetInt("DidFirstUpdate_VISION", 1);
			PlayerPrefs.Save();
			// Backgrounds 0 and 2 are stored and 1 is not, so the middle image later falls back to
			// the spinner (the 4 in 9, 4, 9) and the hero gets CorruptDownloadArt.
			Png(Path.Combine(persistent, "Backgrounds", "CAPTAINAMERICA", "CAPTAINAMERICA0.png"), 9);
			Png(Path.Combine(persistent, "Backgrounds", "CAPTAINAMERICA", "CAPTAINAMERICA2.png"), 9);
			OpenCharacters();

			var shown = new[] { CHARACTER.THOR, CHARACTER.IRONMAN, CHARACTER.VISION, CHARACTER.HULK };
			for (int i = 0; i < 9; i++)
			{
				Assert.Equal(shown.Contains((CHARACTER)i), On(nav.downloadButtons, (CHARACTER)i));
				Assert.Equal(shown.Contains((CHARACTER)i), On(nav.newContentIndicators, (CHARACTER)i));
			}
			// Index 5 is VISION: a flagged hero's button is fully white, unlike HAWKEYE's
			// transparent one.
			Assert.Equal(Color.white, nav.downloadButtons[5].GetComponent<Image>().color);

			// Offline, a white download button brings the data-connection popup and picks nothing.
			EngineHost.Reachability = NetworkReachability.NotReachable;
			// Offline, the pick only opens the popup: the header still names HAWKEYE and VISION's
			// button stays on.
			Pick(CHARACTER.VISION);
			Assert.NotNull(GameObject.Find("DataConnectionPopup(Clone)"));
			Assert.Equal("HAWKEYE", nav.headerName.text);
			Assert.True(On(nav.downloadButtons, CHARACTER.VISION));

			EngineHost.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			Pick(CHARACTER.HAWKEYE); Pick(CHARACTER.VISION);
			Assert.False(nav.suitUpSection.activeSelf);
			// VISION hides the suit-up section and doubles the photo section's height to 1536;
			// CAPTAINAMERICA restores 768.
			Assert.Equal(1536, nav.photoOppSectionLayout.preferredHeight);
			Assert.True(Until(() => Widths().SequenceEqual(new[] { 5, 6, 7 })));

			Pick(CHARACTER.CAPTAINAMERICA);
			Assert.True(nav.suitUpSection.activeSelf);
			Assert.Equal(768, nav.photoOppSectionLayout.preferredHeight);
			Assert.True(Until(() => Widths().SequenceEqual(new[] { 9, 4, 9 })));
			Assert.Same(nav.spinner, nav.charImage2.sprite);
			Assert.Equal(1, PlayerPrefs.GetInt("CorruptDownloadArt_CAPTAINAMERICA", 0));

			// The backend unreachable: the background query fails and the loading screen goes away.
			Parse.ParseClient.DataFolder = null;
			Pick(CHARACTER.THOR);
			Assert.True(nav.loadingGroup.activeSelf);
			Assert.True(Until(() => !nav.loadingGroup.activeSelf));
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
