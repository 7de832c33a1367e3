using System.Linq;
using UnityEngine;
using Type = Labels.EnemyDetail.Type;

/// <summary>
/// The data the editor would set on components, in the plainest form that names every id the code
/// uses. Level ranges, costs and times are this start program's own choice.
/// </summary>
static class Data
{
	public static void SetLabels(Labels l)
	{
		l.levelDetail = new[] {
			new Labels.LevelDetail { level = 1, isGenerate = true, tutorial = 1 },
			new Labels.LevelDetail { level = 2, isGenerate = true, tutorial = 2 },
			// Laid out by hand so that the block the tap tutorial shows is there.
			new Labels.LevelDetail { level = 4, tutorial = 3, randomPosUnit1 = Prefabs.qblockDestroy, randomPosUnitCount1 = 1, randomPosUnit2 = Prefabs.units["SimpleEnemy"], randomPosUnitCount2 = 2 },
			new Labels.LevelDetail { level = 60, isGenerate = true, isSpecialMusic = true },
		};
		// Timed bonuses run timeWork seconds; special is the time scale of stop/slow and the factor of 2x.
		l.bonusDetail = new[] {
			Bonus("life", 0, 0, true, 150), Bonus("armor", 0, 0, false, 100), Bonus("stop", 5, 0.1f, false, 50),
			Bonus("slow", 8, 0.5f, false, 50), Bonus("2x", 10, 2, false, 100),
		};
		l.enemyDetail = new[] {
			Unit(Prefabs.starStand, Type.STAR_STAND, 1, 300, 0, 0), Unit(Prefabs.starMove, Type.STAR_MOVE, 1, 300, 0, 0),
			Unit(Prefabs.qblockRandom, Type.QBLOCK, 3, 300, 0, 0), Unit(Prefabs.qblockDestroy, Type.QBLOCK, 5, 300, 0, 0),
			Unit(Prefabs.qblockUnit, Type.QBLOCK, 20, 300, 0, 0), Unit(Prefabs.qblockStar, Type.QBLOCK, 40, 300, 0, 0),
			Unit("SimpleEnemy", 1, 300, 3, 1), Unit("PingPongEnemy", 1, 300, 5, 2), Unit("StopEnemy", 6, 300, 4, 3),
			Unit("HorVerPingPongEnemy", 10, 300, 5, 4), Unit("PerimeterEnemy", 15, 300, 6, 5, Type.PERIMETER),
			Unit("RotatePingPongEnemy", 20, 300, 8, 6), Unit("CooperateEnemy", 25, 300, 6, 7), Unit("ScaleLinePingPongEnemy", 30, 300, 9, 8),
			Unit("SnakeEnemy", 40, 300, 10, 9), Unit("EyeEnemy", 50, 300, 10, 10), Unit("PackmanEnemy", 60, 300, 10, 11),
			Unit("PlatformaEnemy", 70, 300, 10, 12), Unit("Platforma2Enemy", 80, 300, 10, 12), Unit("PoleEnemy", 90, 300, 12, 13),
			Unit("SpaceInvEnemy", 100, 300, 10, 14), Unit("MotherShipEnemy", 120, 300, 14, 15), Unit("MetamorphEnemy", 140, 300, 12, 16),
			Unit("FlowerEnemy", 160, 300, 12, 17), Unit("OctoEnemy", 180, 300, 14, 18), Unit("ImmortalityEnemy", 200, 300, 15, 19),
		};
		// Each id is also a "<id>_Bonus" slot of the begin screen and a bonusDetail id.
		l.startLevelbonusDetail = startBonus.Select((id, i) => new Labels.StartLevelBonusDetail { id = id, timeRecharge = 300 * (i + 1) }).ToArray();
		l.achievementsDetail = System.Enum.GetValues(typeof(AchievementsManager.AchievementType)).Cast<AchievementsManager.AchievementType>()
			.Select(t => new Labels.AchievementDetail { type = t, name = "achievement_" + t, id = "YOUR_ACHIEVEMENT_ID_" + t }).ToArray();
		// cost: crystals for an item, crystals granted by a pack; -1 shows "∞", -2 nothing.
		l.shopItemsDetail = new[] {
			Crystal("crystal0", 10, 0.99f, 0), Crystal("crystal1", 30, 1.99f, 1), Crystal("crystal2", 100, 4.99f, 2),
			Crystal("crystal3", -1, 9.99f, 3), Crystal("crystal4", 3, 0, 4), Crystal("crystal5", -2, 0, 5),
			Item("multiline", 20, 10), Item("removeAds", 30, 11), Item("rechargeBonus", 15, 12),
			Item("lineRED", 10, 13), Item("lineYELLOW", 10, 14), Item("lineBLUE", 10, 15), Item("lineBROWN", 10, 16), Item("lineGREEN", 10, 17),
			Item("location3", 50, 18), Item("location4", 75, 19), Item("location5", 100, 20),
		};
	}

	/// <summary>
	/// Armor patches from level 5, past the tutorials, and build patches from level 10.
	/// </summary>
	public static void SetGrid(GridLevel grid)
	{
		grid.levelStartShowArmorPixel = 5;
		grid.levelStartShowBuildPixel = 10;
	}

	/// <summary>
	/// Start bonuses, recharged in 5, 10 and 15 minutes.
	/// </summary>
	public static readonly string[] startBonus = { "life", "armor", "slow" };

	/// <summary>
	/// Music numbered from 0 without gaps, then the sound effects the code plays by name.
	/// </summary>
	public static readonly string[] clips = {
		"BackgroundMenu0", "Background0", "Background1", "BackgroundSpecial0",
		"BreakLine", "ButtonClick", "BuyItem", "CutArmor", "CutNotArmor", "CutPixel", "CutStrong", "EnemyDie", "Fail", "GetBonus",
		"GetScoreWinner", "GetStar", "LevelPlaneBoom", "PutStarWinner", "QBlockTap", "RemoveArmorBonus", "RemoveBonus",
		"RemoveLifeBonus", "ScoreAddCounter", "Winner",
	};

	/// <summary>
	/// Named as the "FontFamily" texts of the localization name them.
	/// </summary>
	public static readonly string[] fonts = { "GameFont" };

	static Labels.BonusDetail Bonus(string id, float timeWork, float special, bool isDublicate, int score)
	{
		return new Labels.BonusDetail { id = id, prefab = Prefabs.bonus[id], timeWork = timeWork, special = special, isDublicate = isDublicate, score = score };
	}

	static Labels.EnemyDetail Unit(GameObject prefab, Type type, int min, int max, float difficult, int group)
	{
		return new Labels.EnemyDetail { prefab = prefab, type = type, requireLevelMin = min, requireLevelMax = max, difficult = difficult, group = group, isGen = true, slotUnitRequire = 1 };
	}

	static Labels.EnemyDetail Unit(string unit, int min, int max, float difficult, int group, Type type = Type.PINGPONG)
	{
		return Unit(Prefabs.units[unit], type, min, max, difficult, group);
	}

	static Labels.ShopItemDetail Crystal(string id, int cost, float costMoney, int position)
	{
		Labels.ShopItemDetail item = Item(id, cost, position);
		item.isCrystal = true;
		item.costMoney = costMoney;
		item.skuId = id;
		return item;
	}

	static Labels.ShopItemDetail Item(string id, int cost, int position)
	{
		return new Labels.ShopItemDetail { id = id, icon = id, name = id + "_name", description = id + "_desc", cost = cost, shopPosition = position };
	}
}
