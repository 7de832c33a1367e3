/*
 * Drives each scenario through Play: a fresh boot, then clicks on scene paths with short waits,
 * then checks of both the screen dump and the live objects reached through Ref. Text pulls one
 * labelled value out of that dump, and Locks reads the lock overlays of the location planes. Most
 * tests boot again on the same PlayerPrefs file and check that what was written before is read
 * back. Play.NoErrors closes each phase, so a logged error or exception fails the test even when
 * the visible result looks right.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Rules of the storage, shop, offer wall and audio classes, through the menu and shop as the
/// player uses them, and what a restart reads back.
/// </summary>
public class ServicesTests
{
	/// <summary>
	/// Paths as the screen dump prints them; a "#n" suffix picks the n-th sibling of that name, so
	/// a bare name is the first.
	/// </summary>
	const string Shop = "SubScreens/ShopSubScreen/ShopScreen(Clone)/";
	const string Items = Shop + "Scroll/LevelContainer/Content/";
	const string Message = "SubScreens/MessageSubScreen/MessageScreen(Clone)/Form/";
	const string Menu = "MenuScreen/AllState/";

	static string Text(string screen, string path)
	{
		// Dump lines read "text <path>: <value>", possibly with CRLF endings; the first exact
		// prefix match wins, and the trailing ": " keeps a shorter path from matching a longer
		// one. No match gives null, so Assert.Equal fails on null instead of throwing.
		string line = screen.Split('\n').Select(l => l.TrimEnd('\r')).FirstOrDefault(l => l.StartsWith("text " + path + ": "));
		return line == null ? null : line.Substring(("text " + path + ": ").Length);
	}

	static void OpenShop()
	{
		// The wait lets the shop finish opening before the next click targets its items.
		Play.Do("click " + Menu + "DownLeftContainer/CrystalButton", "wait 1");
	}

	[Fact]
	public void CrystalItems_ChargeOnceWhenAffordable_AndStayOwnedAfterRestart()
	{
		Play.Boot();
		Ref.storage.coin = 25;
		OpenShop();
		Play.Do("click " + Items + "ItemShop(Clone)#2/removeAdsButton");
		string screen = Play.Screen();
		Assert.Equal("Not enough crystals", Text(screen, Message + "Head"));
		// The refused purchase leaves the balance untouched; the counter pads to two digits.
		Assert.Equal("25", Text(screen, Shop + "Head/TotalCrystalCounter/Text"));
		Assert.False(Ref.iap.isRemoveAds);

		// Multiline then costs 20, since 25 becomes 05.
		Play.Do("click " + Message + "Buttons/CloseButton", "wait 1", "click " + Items + "ItemShop(Clone)/multilineButton");
		// Charged once by the shop, not again by ShopManager; the counter follows through SET_CRYSTAL.
		Assert.Equal("05", Text(Play.Screen(), Shop + "Head/TotalCrystalCounter/Text"));
		Assert.True(Ref.iap.isMultiline);
		Play.Do("wait 1");
		// An owned item is not sold again.
		Play.Do("click " + Items + "ItemShop(Clone)/multilineButton");
		Assert.Equal(5, Ref.storage.coin);
		Play.NoErrors();

		// Same PlayerPrefs file: ownership and the balance of 5 must come back as saved.
		Play.Boot(restart: true);
		Assert.True(Ref.iap.isMultiline);
		Assert.False(Ref.iap.isRemoveAds);
		Assert.Equal("05", Text(Play.Screen(), Menu + "UpPoint/TotalCrystalCounter/Text"));
		Play.NoErrors();
	}

	[Fact]
	public void StorePurchases_AnswerUnpaidUnlessMarkedPaid_OfferWallUnavailable()
	{
		Play.Boot();
		OpenShop();
		// Without MarkPaid the store reports the purchase unpaid and nothing is granted, so the
		// balance stays 0.
		Play.Do("click " + Items + "ItemShopCrystal(Clone)/crystal0Button");
		Assert.Equal("Purchase failed: Purchase of crystal0 was not paid", Text(Play.Screen(), Message + "Head"));
		Assert.Equal(0, Ref.storage.coin);

		Play.Do("click " + Message + "Buttons/CloseButton", "wait 1");
		Billing.Store.MarkPaid("crystal0");
		Play.Do("click " + Items + "ItemShopCrystal(Clone)/crystal0Button");
		// crystal0 adds 10 to the empty balance.
		Assert.Equal("10", Text(Play.Screen(), Shop + "Head/TotalCrystalCounter/Text"));
		// The mark pays one purchase only; a second tap is unpaid again and grants nothing.
		Play.Do("wait 1", "click " + Items + "ItemShopCrystal(Clone)/crystal0Button", "click " + Message + "Buttons/CloseButton", "wait 1");
		Assert.Equal(10, Ref.storage.coin);

		Play.Do("click " + Items + "ItemShopCrystal(Clone)#6/crystal5Button");
		Assert.Equal("Offers are not available", Text(Play.Screen(), Message + "Head"));
		Play.Do("click " + Message + "Buttons/CloseButton", "wait 1");
		// Without the offer-wall service the tap says the same.
		Object.Destroy(Ref.tapjoy.gameObject);
		Play.Do("wait 0.1", "click " + Items + "ItemShopCrystal(Clone)#6/crystal5Button");
		Assert.Equal("Offers are not available", Text(Play.Screen(), Message + "Head"));
		Play.Do("click " + Message + "Buttons/CloseButton", "wait 1");

		Billing.Store.MarkPaid("crystal3");
		Play.Do("click " + Items + "ItemShopCrystal(Clone)#4/crystal3Button");
		// crystal3 makes the balance infinite, and the counter shows ∞ instead of digits.
		Assert.Equal("∞", Text(Play.Screen(), Shop + "Head/TotalCrystalCounter/Text"));
		Play.NoErrors();

		Play.Boot(restart: true);
		Assert.True(Ref.iap.isInfinityCrystals);
		Assert.Equal("∞", Text(Play.Screen(), Menu + "UpPoint/TotalCrystalCounter/Text"));
		Play.NoErrors();
	}

	static bool[] Locks()
	{
		// One flag per location plane in location order, true where its Lock child is active; a
		// plane without a Lock child makes Find return null and this throws.
		return Object.FindObjectsOfType<UILocationPlane>().OrderBy(p => p.nLocation).Select(p => p.transform.Find("Lock").gameObject.activeSelf).ToArray();
	}

	[Fact]
	public void Locations_FreeOnesOpen_PaidOneBoughtFromTheMenuStaysBought()
	{
		Play.Boot();
		Ref.storage.coin = 60;
		Play.Do("wait 7");
		// Locations 0 and 1 are open, 2 to 4 locked.
		Assert.Equal(new[] { false, false, true, true, true }, Locks());

		// The fourth plane costs more than 60, so the buy is refused and both the message and the
		// buy screen are closed.
		Play.Do("click " + Menu + "CenterPoint/LevelContainer/ScrollContainer/LocationPlace(Clone)#4", "wait 1",
			"click SubScreens/BuyLocationSubScreen/BuyLocationScreen(Clone)/Form/Buttons/BuyLocationButton");
		Assert.Equal("Not enough crystals", Text(Play.Screen(), Message + "Head"));
		Play.Do("click " + Message + "Buttons/CloseButton", "click SubScreens/BuyLocationSubScreen/BuyLocationScreen(Clone)/Form/Buttons/CancelButton", "wait 1");

		// The third plane is location 2; its price is 50, since 60 leaves 10.
		Play.Do("click " + Menu + "CenterPoint/LevelContainer/ScrollContainer/LocationPlace(Clone)#3", "wait 1",
			"click SubScreens/BuyLocationSubScreen/BuyLocationScreen(Clone)/Form/Buttons/BuyLocationButton", "wait 2");
		// Paid once, and the first level of the location loads.
		Assert.Equal(10, Ref.storage.coin);
		Assert.StartsWith("scene Main", Play.Screen());
		// Levels count from 1, so location 2 starts after two full locations: 2 * levelPerLocation
		// + 1.
		Assert.Equal(2 * Labels.levelPerLocation + 1, Ref.level.currentLevel);
		Play.NoErrors();

		Play.Boot(restart: true);
		Play.Do("wait 7");
		// Only location 2 changes after the restart.
		Assert.Equal(new[] { false, false, false, true, true }, Locks());
		Play.NoErrors();
	}

	[Fact]
	public void Progress_IsReadBackAfterRestart_TotalScoreIsTheSumOfBestScores()
	{
		Play.Boot();
		Play.Do("wait 7");
		StorageProperty s = Ref.storage;
		// Storage is filled directly: two scored levels, three stars with two on level 1, and 7
		// crystals.
		s.levelComplete = 3;
		s.SetLevelScore(1, 120);
		s.SetLevelScore(2, 30);
		s.SetStar(1, 0, true);
		s.SetStar(1, 2, true);
		s.SetStar(2, 1, true);
		s.coin = 7;
		// The menu counter follows the coin setter at once, before any restart.
		Assert.Equal("07", Text(Play.Screen(), Menu + "UpPoint/TotalCrystalCounter/Text"));
		// Every start bonus keeps its id but gets 12345 ticks, so the read-back can be checked.
		StorageProperty.StaticSetTimeBonus(s.GetTimeBonus().Select(b => new StorageProperty.StartLevelTimeBonusDetail(b.id, 12345)).ToArray());
		Play.NoErrors();

		Play.Boot(restart: true);
		Play.Do("wait 7", "click " + Menu + "CenterPoint/LevelContainer/ScrollContainer/LocationPlace(Clone)", "wait 3");
		string screen = Play.Screen();
		// 120 + 30 = 150, padded to six digits; each level score pads to four.
		Assert.Equal("000150", Text(screen, Menu + "UpPoint/TotalScoreCounter/Text"));
		Assert.Equal("07", Text(screen, Menu + "UpPoint/TotalCrystalCounter/Text"));
		UILevelPlane[] planes = Object.FindObjectsOfType<UILevelPlane>();
		Assert.Equal(3, planes.Length);
		Assert.Contains("Container/ScoreCounter/Text: 0120", screen);
		Assert.Contains("Container/ScoreCounter/Text: 0030", screen);
		Assert.Equal(3, Ref.storage.GetStarTotal());
		Assert.Equal(2, Ref.storage.GetTotalStarOneToLevel(1));
		Assert.All(Ref.storage.GetTimeBonus(), b => Assert.Equal(12345, b.utcTicks));
		// Recharging wipes the times, so every start bonus is ready again; nothing loaded writes nothing.
		StorageProperty.ClearTimeBonus();
		StorageProperty.StaticSetTimeBonus(null);
		// After clearing, the list holds each id of Labels.startBonus in the same order, all with
		// zero ticks.
		Assert.Equal(Labels.startBonus.Select(b => b.id), Ref.storage.GetTimeBonus().Select(b => b.id));
		Assert.All(Ref.storage.GetTimeBonus(), b => Assert.Equal(0, b.utcTicks));
		Play.NoErrors();
	}

	[Fact]
	public void IgnoreNull_TakesANullClipSilently_AndStillPlaysAValidOne()
	{
		Play.Boot();
		// The returned track is not playing, and NoErrors below shows the null clip logged
		// nothing.
		Assert.False(Ref.audioManager.Play((AudioClip)null, AudioOption.SFX | AudioOption.IGNORE_NULL).isPlay);
		Assert.True(Ref.audioManager.Play(Ref.sound.Get("BreakLine"), AudioOption.SFX | AudioOption.IGNORE_NULL).isPlay);
		Play.NoErrors();
	}

	[Fact]
	public void SoundToggle_StopsWhatPlays_IsSaved_AndResumesOnce()
	{
		Play.Boot();
		// Exactly one track plays right after boot.
		Assert.Single(Ref.audioManager.GetTracks(), t => t.isPlay);
		Play.Do("click " + Menu + "DownLeftContainer/State0/SoundCheck");
		Assert.DoesNotContain(Ref.audioManager.GetTracks(), t => t.isPlay);
		Play.NoErrors();

		Play.Boot(restart: true);
		// The saved off state shows in the toggle's label, and nothing plays after the restart.
		Assert.Contains("SoundCheck (off)", Play.Screen());
		Assert.DoesNotContain(Ref.audioManager.GetTracks(), t => t.isPlay);
		Play.Do("click " + Menu + "DownLeftContainer/State0/SoundCheck", "wait 1");
		// Sound back on starts exactly one track, not a second copy.
		Assert.Single(Ref.audioManager.GetTracks(), t => t.isPlay);
		Play.NoErrors();
	}
}
