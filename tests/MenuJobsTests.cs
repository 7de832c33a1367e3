/*
 * Drives the running game through text commands and checks both what the menu shows and what the
 * game's stored state holds afterwards. Each test boots with Play.Boot and feeds command strings
 * such as click, wait, down/move/up, back and turn to Play.Do. It reads results three ways:
 * substrings of the Play.Screen dump, the live object tree walked by Find and its Text and Shown
 * wrappers, and fields on Ref objects. To seed earlier progress, a test boots, writes Ref.storage,
 * then boots again with restart set so the new session reads that data. Logs collects
 * Engine.Logged messages only while its commands run, and each test calls Play.NoErrors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The player's jobs in the menu (part A of the job list): boot, browsing, barrier and location
/// purchases, shop, promo code, sound, share, leaderboard, achievements, texts, saved progress and
/// quit. Prior progress or purchases are written through the game's own storage, then restarted.
/// </summary>
public class MenuJobsTests
{
	/// <summary>
	/// Slash-separated object paths in the scene tree, used as prefixes. The same strings appear in
	/// the Screen dump and are accepted by Find and by the "click" command, so one constant serves
	/// both lookups and input.
	/// </summary>
	const string Menu = "MenuScreen/AllState/";
	/// <summary>
	/// The strip holds location tiles on the first view and level planes once a location is opened,
	/// so both are found under this one prefix.
	/// </summary>
	const string Strip = Menu + "CenterPoint/LevelContainer/ScrollContainer/";
	const string Counters = Menu + "UpPoint/";
	const string Sound = Menu + "DownLeftContainer/State0/SoundCheck";
	/// <summary>
	/// The "(Clone)" segments are part of the object names as they appear in the tree, so paths
	/// must keep them.
	/// </summary>
	const string Shop = "SubScreens/ShopSubScreen/ShopScreen(Clone)/";
	const string Items = Shop + "Scroll/LevelContainer/Content/";
	const string Message = "SubScreens/MessageSubScreen/MessageScreen(Clone)/Form/";
	const string Barrier = "SubScreens/BuyBarrierSubScreen/BuyBarrierScreen(Clone)/Form/Buttons/";
	const string Location = "SubScreens/BuyLocationSubScreen/BuyLocationScreen(Clone)/Form/Buttons/";
	const string Promo = "SubScreens/PromocodeSubScreen/PromocodeScreen(Clone)/Form/Buttons/";
	const string Quit = "MenuScreen/QuitSubScreen/QuitScreen(Clone)/Form/Buttons/";

	/// <summary>
	/// Boots (or restarts on the same saved data) and waits for the first launch's location strip.
	/// </summary>
	static void ToLocations(bool restart = false)
	{
		// With restart false the game starts afresh; with true it keeps the data written to
		// Ref.storage since the last boot.
		Play.Boot(restart);
		// The title holds the location strip back for 6 s (BootShowsTitleCountersThenLocations
		// checks it is absent before this wait), so callers can click tiles right after.
		Play.Do("wait 6");
	}

	/// <summary>
	/// An active object by path, "name#n" being the n-th active child of that name (as "click" takes it).
	/// </summary>
	static GameObject Find(string path)
	{
		// The walk starts from the scene roots; each path segment then narrows the search to the
		// direct children of the previous match.
		IEnumerable<Transform> level = Engine.Roots().Select(r => r.transform);
		Transform found = null;
		foreach (string part in path.Split('/'))
		{
			string[] n = part.Split('#');
			// "#n" skips n-1 active matches, so "LocationPlace(Clone)#3" takes the third active
			// child of that name and a bare name takes the first. Inactive children are not
			// counted, and a non-numeric suffix makes int.Parse throw.
			found = level.Where(t => t.gameObject.activeSelf && t.name == n[0]).Skip(n.Length > 1 ? int.Parse(n[1]) - 1 : 0).FirstOrDefault();
			// A segment with no active match ends the walk, so Shown reports false for a hidden
			// parent as well as a hidden leaf.
			if (found == null) return null;
			// Enumerating a Transform yields only its direct children, so each segment must name
			// the next level down with none skipped.
			level = found.Cast<Transform>();
		}
		return found.gameObject;
	}

	static string Text(string path)
	{
		GameObject go = Find(path);
		// Null means the path was not found; a found object must carry a TextMesh, since the
		// component is used without a check.
		return go == null ? null : go.GetComponent<TextMesh>().text;
	}

	static bool Shown(string path)
	{
		return Find(path) != null;
	}

	static List<string> Logs(params string[] commands)
	{
		List<string> logs = new List<string>();
		// The handler is held in a variable so that the same delegate added here is the one
		// removed.
		Action<string> add = logs.Add;
		Engine.Logged += add;
		try { Play.Do(commands); }
		finally { Engine.Logged -= add; }
		return logs;
	}

	// ---- jobs ----

	[Fact]
	public void BootShowsTitleCountersThenLocations()
	{
		Play.Boot();
		string screen = Play.Screen();
		Assert.Contains("scene Menu", screen);
		// On fresh data both counters read zero, padded to six digits for score and two for
		// crystals.
		Assert.Contains("text " + Counters + "TotalScoreCounter/Text: 000000", screen);
		Assert.Contains("text " + Counters + "TotalCrystalCounter/Text: 00", screen);
		Assert.Contains("button " + Sound + " (on)", screen);
		Assert.False(Shown(Strip + "LocationPlace(Clone)"));
		Play.Do("wait 6");
		for (int i = 1; i <= 5; i++)
		{
			// The first tile takes no suffix and later ones take "#i", so the loop checks that
			// five tiles are numbered 1 to 5 in tree order.
			Assert.Equal(i.ToString(), Text(Strip + "LocationPlace(Clone)" + (i > 1 ? "#" + i : "") + "/Text"));
		}
		Play.NoErrors();
	}

	[Fact]
	public void LocationShowsItsLevelsAndBackReturns()
	{
		ToLocations();
		Play.Do("click " + Strip + "LocationPlace(Clone)", "wait 2");
		string screen = Play.Screen();
		Assert.Contains("text " + Strip + "LevelPlace(Clone)/LevelPlane(Clone)/Container/Text: 1", screen);
		Assert.DoesNotContain("LocationPlace", screen);
		// The level view's Back button sits under State1, while the sound and share buttons of the
		// location view are under State0.
		Play.Do("click " + Menu + "DownLeftContainer/State1/BackButton", "wait 2");
		screen = Play.Screen();
		// The fifth tile's label shows that all five locations came back.
		Assert.Contains("LocationPlace(Clone)#5/Text: 5", screen);
		Assert.DoesNotContain("LevelPlace(Clone)", screen);
		Play.NoErrors();
	}

	[Fact]
	public void SwipingTheStripBringsLevelOneIntoViewAndItStarts()
	{
		Play.Boot();
		// Written before the restart so that the opened location reads 20 levels won.
		Ref.storage.levelComplete = 20;
		ToLocations(true);
		Play.Do("wait 1", "click " + Strip + "LocationPlace(Clone)", "wait 2");
		// The trailing "\n" makes only level 1's own line count, not "Text: 10" to "Text: 19";
		// "\r" is removed first so the match holds with either line ending.
		Assert.DoesNotContain(Strip + "LevelPlace(Clone)/LevelPlane(Clone)/Container/Text: 1\n", Play.Screen().Replace("\r", ""));
		// A flick to the right: the strip follows the finger, glides on and snaps to level 1.
		Play.Do("down 100 360", "move 1200 360", "up", "wait 4");
		// The wait gives the level time to load before its state is read.
		Play.Do("click " + Strip + "LevelPlace(Clone)/LevelPlane(Clone)/Container", "wait 6");
		Assert.Contains("level 1, playing", Play.Screen());
		Play.NoErrors();
	}

	[Fact]
	public void TurningTheDeviceShowsTheRotateOverlayAndRelaysTheMenu()
	{
		ToLocations();
		Play.Do("turn portrait");
		string screen = Play.Screen();
		Assert.Contains("shows " + Menu + "RotateSubScreen", screen);
		// After the turn the dump reports a portrait 720x1280 screen.
		Assert.Contains("screen 720x1280", screen);
		Play.Do("wait 1");
		// The overlay is gone a second later, and the click that follows shows the menu still
		// takes input.
		Assert.DoesNotContain("RotateSubScreen", Play.Screen());
		Play.Do("click " + Strip + "LocationPlace(Clone)", "wait 2");
		Assert.Contains(Strip + "LevelPlace(Clone)/LevelPlane(Clone)/Container/Text: 1", Play.Screen());
		Play.NoErrors();
	}

	/// <summary>
	/// Level 20 was won without the stars for level 21; the barrier opens for 5 crystals only.
	/// </summary>
	[Fact]
	public void StarBarrierUnlocksForCrystals()
	{
		Play.Boot();
		Ref.storage.levelComplete = 20;
		Ref.storage.nextLevelCompleteBarrier = 20;
		ToLocations(true);
		Play.Do("click " + Strip + "LocationPlace(Clone)", "wait 2");
		string lockStar = Strip + "LevelPlaceLock(Clone)/Container/LockStar";
		// No stars were set, so the lock shows none of the 49 it needs.
		Assert.Equal("0/49", Text(lockStar + "/ScoreCounter/Text"));
		Assert.Equal("5", Text(lockStar + "/ScoreCounter/CrystalCounter/Text"));
		// With zero crystals the purchase is refused and the level count below stays at 20.
		Play.Do("click " + lockStar, "click " + Barrier + "BuyBarrierButton");
		Assert.Equal("Not enough crystals", Text(Message + "Head"));
		Assert.Equal(20, Ref.storage.levelComplete);
		Play.Do("click " + Message + "Buttons/CloseButton", "wait 1");
		// Set while the session runs, with no restart, so the next purchase reads the new balance
		// straight from storage.
		Ref.storage.coin = 5;
		Play.Do("click " + lockStar, "click " + Barrier + "BuyBarrierButton", "wait 2");
		// All 5 crystals are spent and level 21 opens: 5 - 5 = 0, 20 + 1 = 21.
		Assert.Equal(0, Ref.storage.coin);
		Assert.Equal(21, Ref.storage.levelComplete);
		// "#21" picks the 21st level plane, which now shows its number instead of a lock.
		Assert.Contains("LevelPlace(Clone)#21/LevelPlane(Clone)/Container/Text: 21", Play.Screen());
		Assert.False(Shown(lockStar));
		Play.NoErrors();
	}

	[Fact]
	public void LocationIsBoughtForCrystalsAndItsFirstLevelLoads()
	{
		ToLocations();
		// The third location is not free, so clicking it opens the buy dialog instead of its
		// levels.
		Play.Do("click " + Strip + "LocationPlace(Clone)#3");
		Assert.Equal("Buy for 50 crystals", Text(Location + "BuyLocationButton/TextMesh"));
		Play.Do("click " + Location + "BuyLocationButton");
		Assert.Equal("Not enough crystals", Text(Message + "Head"));
		Assert.False(Ref.iap.IsItemBuyLocation(3));
		Play.Do("click " + Message + "Buttons/CloseButton", "wait 1");
		// The message closes alone; the buy dialog beneath it stays open.
		Assert.False(Shown(Message));
		// Exactly the price, so a balance of 0 afterwards shows that 50 was spent.
		Ref.storage.coin = 50;
		Play.Do("click " + Location + "BuyLocationButton", "wait 3");
		Assert.True(Ref.iap.IsItemBuyLocation(3));
		Assert.Equal(0, Ref.storage.coin);
		Assert.Contains("scene Main", Play.Screen());
		// Buying from the dialog loads the Main scene at 121, the first level of location 3.
		Assert.Equal(121, Ref.level.currentLevel);
		Play.NoErrors();
	}

	[Fact]
	public void ShopPackFailsUnpaidItemIsBoughtForCrystalsBackCloses()
	{
		ToLocations();
		Play.Do("click " + Menu + "DownLeftContainer/CrystalButton", "wait 1");
		Assert.Equal("Shop", Text(Shop + "Head/Text"));
		Assert.False(Shown(Strip));
		// No MarkPaid was made for crystal0, so the store answers "not paid" and the balance below
		// stays at 0.
		Play.Do("click " + Items + "ItemShopCrystal(Clone)/crystal0Button");
		Assert.Equal("Purchase failed: Purchase of crystal0 was not paid", Text(Message + "Head"));
		Assert.Equal(0, Ref.storage.coin);
		Play.Do("click " + Message + "Buttons/CloseButton");
		Ref.storage.coin = 25;
		Play.Do("click " + Items + "ItemShop(Clone)/multilineButton");
		// 25 crystals less the item's price leave 05, so the multiline item costs 20.
		Assert.Equal("05", Text(Shop + "Head/TotalCrystalCounter/Text"));
		Assert.True(Shown(Items + "ItemShop(Clone)/multilineButton/BuyThis"));
		Play.Do("click " + Shop + "BackShopButton", "wait 1");
		Assert.Contains("sub-screen SubScreens/ShopSubScreen (closed)", Play.Screen());
		Assert.True(Shown(Strip + "LocationPlace(Clone)"));
		Play.NoErrors();
		// After the error check the game restarts, to show that the item and the remaining 5
		// crystals were saved.
		Play.Boot(true);
		Assert.True(Ref.iap.isMultiline);
		Assert.Equal(5, Ref.storage.coin);
	}

	[Fact]
	public void PromoCodeGivesTwentyCrystalsOnce()
	{
		ToLocations();
		Play.Do("click " + Menu + "DownLeftContainer/CrystalButton", "wait 1", "click " + Items + "ItemShopPromo(Clone)/PROMOCODEButton");
		// Button ids in order; the promo field shows Up and Right as arrows, as the check on a
		// second entry shows.
		string[] code = { "A", "C", "Up", "Right", "A", "B", "C", "Right" };
		Play.Do(code.Select(id => "click " + Promo + id + "Button").ToArray());
		Assert.Equal("Code accepted: +20 crystals", Text(Message + "Head"));
		// The shop header updates at once, before the message is closed.
		Assert.Equal("20", Text(Shop + "Head/TotalCrystalCounter/Text"));
		Play.Do("click " + Message + "Buttons/CloseButton", "click " + Items + "ItemShopPromo(Clone)/PROMOCODEButton");
		Play.Do(code.Select(id => "click " + Promo + id + "Button").ToArray());
		// Underscores fill the unused slots of the field and are trimmed; the whole code was
		// taken, but a second use pays nothing, so the balance stays 20.
		Assert.Equal("AC↑→ABC→", Text(Promo + "Container/Enter").TrimEnd('_'));
		Assert.Equal(20, Ref.storage.coin);
		Play.NoErrors();
		// The restart shows that the 20 crystals and the used-code flag were both saved.
		Play.Boot(true);
		Assert.Equal("20", Text(Counters + "TotalCrystalCounter/Text"));
		Assert.True(Ref.storage.isUseCode);
	}

	[Fact]
	public void SoundOffIsKeptAcrossRestart()
	{
		Play.Boot();
		Play.Do("click " + Sound);
		// Turning sound off deactivates the GLOBAL audio option at once, not only the button's
		// look.
		Assert.False(Ref.audioManager[AudioOption.GLOBAL].active);
		// The off state survives a restart, in the button label and in the audio option alike.
		Play.Boot(true);
		Assert.Contains("button " + Sound + " (off)", Play.Screen());
		Assert.False(Ref.audioManager[AudioOption.GLOBAL].active);
		Play.Do("click " + Sound);
		Assert.Contains("button " + Sound + " (on)", Play.Screen());
		Assert.True(Ref.audioManager[AudioOption.GLOBAL].active);
		// Held for 2 s, the button shows who made the sounds.
		Play.Do("click " + Sound + " 2");
		Assert.Contains(Message + "Head: Sounds by contributors", Play.Screen());
		Play.NoErrors();
	}

	[Fact]
	public void ShareSendsTextWithTotalScore()
	{
		Play.Boot();
		// Scores are written, then the game restarts so the menu reads them: 300 + 150 = 450 in
		// the shared text.
		Ref.storage.SetLevelScore(1, 300);
		Ref.storage.SetLevelScore(2, 150);
		Play.Boot(true);
		// Play.Do returns the output of the click, which holds the share call with its text.
		Assert.Contains(".share(I have 450 points. Can you beat me?)", Play.Do("click " + Menu + "DownRightContainer/State0/ShareSocialButton"));
		Play.NoErrors();
	}

	/// <summary>
	/// Sign-in answers on a later frame; the total score is reported once while it is unchanged.
	/// </summary>
	[Fact]
	public void LeaderboardSignsInReportsTheScoreOnceAndOpens()
	{
		Play.Boot();
		Ref.storage.SetLevelScore(1, 300);
		Ref.storage.SetLevelScore(2, 150);
		ToLocations(true);
		string button = "click " + Menu + "DownRightContainer/State0/LeaderboardButton";
		// Two presses, each followed by a wait so the sign-in answer arrives on a later frame.
		List<string> logs = Logs(button, "wait 1", button, "wait 1");
		Assert.True(Ref.social.isAuthenticate);
		// The score reaches the default leaderboard once over both presses, while the UI below
		// opens once per press, giving two.
		Assert.Single(logs, l => l == "Social.ReportScore(450, " + Labels.LEADERBOARD_DEFAULT + ")");
		Assert.Equal(2, logs.Count(l => l == "Social.ShowLeaderboardUI()"));
		Play.NoErrors();
	}

	/// <summary>
	/// All 900 stars held from earlier play: the menu completes the achievement and shows its notice.
	/// </summary>
	[Fact]
	public void CompletedAchievementShowsNoticeAndButtonReportsIt()
	{
		Play.Boot();
		// Every star of every level is set, so the collect-all-stars achievement is complete when
		// the menu loads.
		for (int level = 1; level <= Labels.levelMax; level++)
		{
			for (int i = 0; i < 3; i++) Ref.storage.SetStar(level, i, true);
		}
		Play.Boot(true);
		Assert.Contains(": Collect all stars", Play.Screen());
		// The notice leaves the screen alone within 12 s.
		Play.Do("wait 12");
		Assert.DoesNotContain(": Collect all stars", Play.Screen());
		List<string> logs = Logs("click " + Menu + "DownRightContainer/State0/AchievementButton", "wait 1");
		string id = Labels.achievements.First(p => p.type == AchievementsManager.AchievementType.ALL_STAR_COLLECT).id;
		// A completed achievement reports progress 1.
		Assert.Contains("Social.ReportProgress(" + id + ", 1)", logs);
		Assert.Contains("Social.ShowAchievementsUI()", logs);

		// A partial achievement rising from 3 to 5 of 10 reports its whole progress, not the rise.
		string reload = Labels.achievements.First(p => p.type == AchievementsManager.AchievementType.RELOAD_LEVEL_WITHOUT_CUT_PIXELS).id;
		Ref.achi.SetAchievement(AchievementsManager.AchievementType.RELOAD_LEVEL_WITHOUT_CUT_PIXELS, 3);
		// This press sends the earlier value of 3; only the log of the next press, after the value
		// becomes 5, is checked, and it holds 5 of 10 as 0.5.
		Play.Do("click " + Menu + "DownRightContainer/State0/AchievementButton", "wait 1");
		Ref.achi.SetAchievement(AchievementsManager.AchievementType.RELOAD_LEVEL_WITHOUT_CUT_PIXELS, 5);
		Assert.Contains("Social.ReportProgress(" + reload + ", 0.5)", Logs("click " + Menu + "DownRightContainer/State0/AchievementButton", "wait 1"));

		// One item bought completes the buy-item achievement and shows its notice.
		Ref.achi.IncrementAchievement(AchievementsManager.AchievementType.BUY_ITEM);
		Assert.Contains(": Buy an item", Play.Screen());
		Play.NoErrors();
	}

	[Fact]
	public void TextsComeFromTheLocalizationFile()
	{
		ToLocations();
		// Each line of the Localization asset is key, tab, value; "\r" is trimmed for Windows line
		// endings, lines without a tab are dropped, and a repeated key makes ToDictionary throw.
		Dictionary<string, string> texts = Resources.Load<TextAsset>("Localization").text.Split('\n')
			.Select(l => l.TrimEnd('\r').Split('\t')).Where(p => p.Length > 1).ToDictionary(p => p[0], p => p[1]);
		Play.Do("click " + Strip + "LocationPlace(Clone)#4");
		// The fourth location costs 75, and the text fills the buyLocation template with the price
		// and the lower-cased currency word.
		Assert.Equal(string.Format(texts["buyLocation"], 75, texts["currency"].ToLower()), Text(Location + "BuyLocationButton/TextMesh"));
		Play.Do("click " + Location + "CancelButton", "click " + Menu + "DownLeftContainer/CrystalButton", "wait 1");
		Assert.Equal(texts["promoCode"], Text(Items + "ItemShopPromo(Clone)/PROMOCODEButton/Head"));
		// "#4" is the fourth ItemShop tile, the red-line item.
		Assert.Equal(texts["lineRED_name"], Text(Items + "ItemShop(Clone)#4/lineREDButton/Head"));
		Play.NoErrors();
	}

	/// <summary>
	/// Progress from earlier play (levels, stars, best scores, crystals) shows after a restart.
	/// </summary>
	[Fact]
	public void SavedProgressShowsAfterRestart()
	{
		Play.Boot();
		Ref.storage.levelComplete = 3;
		Ref.storage.SetStar(1, 0, true);
		Ref.storage.SetStar(1, 2, true);
		Ref.storage.SetLevelScore(1, 450);
		Ref.storage.SetLevelScore(2, 300);
		Ref.storage.coin = 7;
		ToLocations(true);
		// The total score is the sum of best scores, 450 + 300 = 750, padded to 000750; the 7
		// crystals show as 07.
		Assert.Equal("000750", Text(Counters + "TotalScoreCounter/Text"));
		Assert.Equal("07", Text(Counters + "TotalCrystalCounter/Text"));
		Play.Do("click " + Strip + "LocationPlace(Clone)", "wait 2");
		string plane = Strip + "LevelPlace(Clone)/LevelPlane(Clone)/Container/";
		// A level's best score is padded to four digits.
		Assert.Equal("0450", Text(plane + "ScoreCounter/Text"));
		// Stars 0 and 2 were set, yet Star0 and Star1 show, so the plane draws the count of stars
		// held and not which ones.
		Assert.True(Shown(plane + "Star0") && Shown(plane + "Star1") && !Shown(plane + "Star2"));
		Assert.Equal("3", Text(Strip + "LevelPlace(Clone)#3/LevelPlane(Clone)/Container/Text"));
		Assert.True(Shown(Strip + "LevelPlaceLock(Clone)"));
		// The last locked plane holds the in-play ad.
		Assert.Equal("Blank ad", Text(Strip + "LevelPlaceLock(Clone)/Container/Lock/AdInPlay/Text"));
		Play.NoErrors();
	}

	[Fact]
	public void BackOnLocationsAsksToQuit()
	{
		ToLocations();
		// Back on the location view opens the quit dialog instead of leaving at once.
		Play.Do("back");
		Assert.Equal("Quit the game?", Text("MenuScreen/QuitSubScreen/QuitScreen(Clone)/Form/Head"));
		Play.Do("click " + Quit + "CancelButton", "wait 1");
		Assert.Contains("sub-screen MenuScreen/QuitSubScreen (closed)", Play.Screen());
		Play.Do("back");
		// The exit button's output holds the quit line.
		Assert.Contains("the game quit", Play.Do("click " + Quit + "ExitButton"));
		Play.NoErrors();
	}

	// ---- rules and branches the jobs rest on ----

	/// <summary>
	/// Locations 1-2 are free; 3 asks to be bought until the shop (opened from that dialog) sells
	/// it, which closes the dialog; then it opens like a free one.
	/// </summary>
	[Fact]
	public void Locations_BeyondTheFreeOnesAreLockedUntilBought()
	{
		ToLocations();
		// No dialog opens for the free second location; the strip switches to its levels, so no
		// location tile is left.
		Play.Do("click " + Strip + "LocationPlace(Clone)#2", "wait 1");
		Assert.DoesNotContain("(open)", Play.Screen());
		Assert.False(Shown(Strip + "LocationPlace(Clone)"));
		Play.Do("back", "wait 2");
		Ref.storage.coin = 60;
		Play.Do("click " + Strip + "LocationPlace(Clone)#3", "click " + Location + "ShopButton", "wait 1");
		// The ninth ItemShop tile sells location 3: 60 - 50 = 10 crystals left.
		Play.Do("click " + Items + "ItemShop(Clone)#9/location3Button");
		Assert.Equal(10, Ref.storage.coin);
		// A shop purchase closes the buy dialog it was opened from.
		Assert.Contains("sub-screen SubScreens/BuyLocationSubScreen (closed)", Play.Screen());
		Play.Do("click " + Shop + "BackShopButton", "wait 1", "click " + Strip + "LocationPlace(Clone)#3", "wait 1");
		Assert.DoesNotContain("(open)", Play.Screen());
		Assert.False(Shown(Strip + "LocationPlace(Clone)"));
		// Unlike a purchase from the buy dialog, which loads Main, this one stays in the Menu
		// scene; the first field of the dump names the scene.
		Assert.Equal("scene Menu", Play.Screen().Split(',')[0]);
		Play.NoErrors();
	}

	/// <summary>
	/// Without crystals or a paid store answer nothing is bought: an item short of crystals, an
	/// unpaid endless-crystals pack and the offer wall (unavailable); the watched video pays.
	/// </summary>
	[Fact]
	public void Shop_NothingIsGainedWithoutCrystalsOrStoreButTheVideoPays()
	{
		ToLocations();
		// 5 crystals is below the multiline item's 20, so the purchase is refused.
		Ref.storage.coin = 5;
		Play.Do("click " + Menu + "DownLeftContainer/CrystalButton", "wait 1", "click " + Items + "ItemShop(Clone)/multilineButton");
		Assert.Equal("Not enough crystals", Text(Message + "Head"));
		Assert.False(Ref.iap.isMultiline);
		Play.Do("click " + Message + "Buttons/CloseButton", "click " + Items + "ItemShopCrystal(Clone)#4/crystal3Button");
		Assert.Equal("Purchase failed: Purchase of crystal3 was not paid", Text(Message + "Head"));
		Assert.False(Ref.iap.isInfinityCrystals);
		Play.Do("click " + Message + "Buttons/CloseButton", "click " + Items + "ItemShopCrystal(Clone)#6/crystal5Button");
		Assert.Equal("Offers are not available", Text(Message + "Head"));
		// The video pack pays after its wait with no message: 5 + 3 = 8, shown as 08.
		Play.Do("click " + Message + "Buttons/CloseButton", "click " + Items + "ItemShopCrystal(Clone)#5/crystal4Button", "wait 3");
		Assert.False(Shown(Message));
		Assert.Equal(8, Ref.storage.coin);
		Assert.Equal("08", Text(Shop + "Head/TotalCrystalCounter/Text"));
		Play.NoErrors();
	}

	/// <summary>
	/// Paid store answers (marked by the test): a pack adds its crystals; endless crystals shows
	/// "∞", drops the pack tiles and items are bought without spending stored crystals.
	/// </summary>
	[Fact]
	public void Shop_PaidPacksAddCrystalsOrMakeThemEndless()
	{
		ToLocations();
		Play.Do("click " + Menu + "DownLeftContainer/CrystalButton", "wait 1");
		// The store answers "paid" for crystal1 only because it is marked before the click.
		Billing.Store.MarkPaid("crystal1");
		Play.Do("click " + Items + "ItemShopCrystal(Clone)#2/crystal1Button");
		// The crystal1 pack adds 30 to an empty balance.
		Assert.Equal(30, Ref.storage.coin);
		Billing.Store.MarkPaid("crystal3");
		Play.Do("click " + Items + "ItemShopCrystal(Clone)#4/crystal3Button", "wait 1");
		Assert.Equal("∞", Text(Shop + "Head/TotalCrystalCounter/Text"));
		// With endless crystals no crystal pack tile is left in the shop.
		Assert.False(Shown(Items + "ItemShopCrystal(Clone)"));
		Play.Do("click " + Items + "ItemShop(Clone)#2/removeAdsButton");
		Assert.True(Ref.iap.isRemoveAds);
		// The ad removal was bought, yet the stored balance is still 30.
		Assert.Equal(30, Ref.storage.coin);
		Play.Do("click " + Shop + "BackShopButton", "wait 1");
		Assert.Equal("∞", Text(Counters + "TotalCrystalCounter/Text"));
		Play.Do("click " + Strip + "LocationPlace(Clone)", "wait 3");
		// With ads removed the lock shows WithoutAd instead of the in-play ad.
		Assert.True(Shown(Strip + "LevelPlaceLock(Clone)/Container/Lock/WithoutAd"));
		Assert.False(Shown(Strip + "LevelPlaceLock(Clone)/Container/Lock/AdInPlay"));
		Play.NoErrors();
	}

	/// <summary>
	/// Enough stars open the barrier level for free; a barrier bought before its level is won
	/// shows a plain lock and does not advance progress.
	/// </summary>
	[Fact]
	public void Barrier_OpensByStarsAndCanBeBoughtAhead()
	{
		Play.Boot();
		Ref.storage.levelComplete = 20;
		Ref.storage.nextLevelCompleteBarrier = 20;
		for (int level = 1; level <= 17; level++)
		{
			// Levels 1–16 get all three stars and level 17 only its first: 16 × 3 + 1 = 49,
			// exactly the count the lock asks for.
			for (int i = 0; i < 3; i++) Ref.storage.SetStar(level, i, level < 17 || i == 0);
		}
		ToLocations(true);
		Play.Do("click " + Strip + "LocationPlace(Clone)", "wait 2");
		// Opening the location finds enough stars and moves progress to 21 with no crystals spent.
		Assert.Equal(21, Ref.storage.levelComplete);
		Assert.Equal("21", Text(Strip + "LevelPlace(Clone)#21/LevelPlane(Clone)/Container/Text"));
		Assert.False(Shown(Strip + "LevelPlaceLock(Clone)/Container/LockStar"));

		// A plain boot, not a restart, so the second half starts without the stars and without a
		// barrier set.
		Play.Boot();
		Ref.storage.levelComplete = 20;
		Ref.storage.coin = 5;
		ToLocations(true);
		Play.Do("click " + Strip + "LocationPlace(Clone)", "wait 2", "click " + Strip + "LevelPlaceLock(Clone)/Container/LockStar", "click " + Barrier + "BuyBarrierButton", "wait 2");
		Assert.Equal(0, Ref.storage.coin);
		// The 5 crystals are spent, but progress stays at 20 because level 20's barrier was never
		// reached.
		Assert.Equal(20, Ref.storage.levelComplete);
		Assert.True(Shown(Strip + "LevelPlaceLock(Clone)/Container/Lock"));
		Assert.False(Shown(Strip + "LevelPlaceLock(Clone)/Container/LockStar"));
		Play.NoErrors();
	}

	/// <summary>
	/// A wrong code pays nothing, input stops at eight symbols, Cancel closes.
	/// </summary>
	[Fact]
	public void Promo_WrongCodePaysNothingAndInputStopsAtEight()
	{
		ToLocations();
		Play.Do("click " + Menu + "DownLeftContainer/CrystalButton", "wait 1", "click " + Items + "ItemShopPromo(Clone)/PROMOCODEButton");
		// Nine presses; the field keeps eight arrows, so the ninth is ignored.
		Play.Do(Enumerable.Repeat("click " + Promo + "LeftButton", 9).ToArray());
		Assert.Equal("←←←←←←←←", Text(Promo + "Container/Enter").TrimEnd('_'));
		Assert.Equal(0, Ref.storage.coin);
		Assert.False(Ref.storage.isUseCode);
		Play.Do("click " + Promo + "CancelButton", "wait 1");
		Assert.Contains("sub-screen SubScreens/PromocodeSubScreen (closed)", Play.Screen());
		Play.NoErrors();
	}

	/// <summary>
	/// A touch shows the strip before the title's 6 s; Back goes levels → locations; Back closes
	/// only the newest dialog, and the shop.
	/// </summary>
	[Fact]
	public void Back_AndFirstTouchNavigateTheMenu()
	{
		Play.Boot();
		// A touch at the screen centre shows the strip within 1 s, well before the title's 6 s.
		Play.Do("down 640 360", "up", "wait 1");
		Assert.True(Shown(Strip + "LocationPlace(Clone)"));
		Play.Do("click " + Strip + "LocationPlace(Clone)", "wait 2", "back", "wait 2");
		Assert.True(Shown(Strip + "LocationPlace(Clone)#5"));
		// With no crystals the buy button opens a message over the dialog; Back then closes only
		// that message.
		Play.Do("click " + Strip + "LocationPlace(Clone)#4", "click " + Location + "BuyLocationButton", "back", "wait 1");
		string screen = Play.Screen();
		Assert.Contains("sub-screen SubScreens/MessageSubScreen (closed)", screen);
		Assert.Contains("sub-screen SubScreens/BuyLocationSubScreen (open)", screen);
		// A second Back closes the buy dialog; the shop is then opened and closed by Back too.
		Play.Do("back", "wait 1", "click " + Menu + "DownLeftContainer/CrystalButton", "wait 1", "back", "wait 1");
		screen = Play.Screen();
		Assert.DoesNotContain("(open)", screen);
		Assert.True(Shown(Strip + "LocationPlace(Clone)#5"));
		Play.NoErrors();
	}

	/// <summary>
	/// The notice closes by its button, and a completed achievement is not announced again.
	/// </summary>
	[Fact]
	public void Achievement_NoticeClosesAndIsNotRepeated()
	{
		Play.Boot();
		for (int level = 1; level <= Labels.levelMax; level++)
		{
			for (int i = 0; i < 3; i++) Ref.storage.SetStar(level, i, true);
		}
		Play.Boot(true);
		// The notice's close button hides it within 1.5 s, sooner than the 12 s it waits alone.
		Play.Do("click AchievementsManager/AchievementVisual(Clone)/Container/CloseButton", "wait 1.5");
		Assert.DoesNotContain(": Collect all stars", Play.Screen());
		// A second restart on the same data shows no notice, so a completed achievement is
		// announced only once.
		Play.Boot(true);
		Assert.DoesNotContain(": Collect all stars", Play.Screen());
		Play.NoErrors();
	}
}
