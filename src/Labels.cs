/*
 * Holds the inspector-filled tables for levels, bonuses, enemies, start bonuses, achievements and
 * shop items, and exposes them through static properties. These properties go through the Labels
 * instance registered with Reference. It also defines fixed game numbers and the arithmetic that
 * maps a global level number, counted from 1, to a location (60 levels each) and a star barrier
 * (every 20 levels). It decides whether a level is open, wraps the crystal count, and supplies
 * seeded random generators for map, unit, QBlock and star choices.
 */
using System;
using UnityEngine;
using System.Linq;

public class Labels : Reference {

	//RELEASE SETINGS!!!!
	public static readonly string  STORE_GOOGLE_KEY = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

	public static readonly string  STORE_SLIDE_ME_KEY = "YOUR_SLIDEME_LICENSE_KEY";

	public static readonly string  STORE_APPLAND_KEY = "YOUR_APPLAND_LICENSE_KEY";

	//RELEASE SETINGS!!!!
	public static readonly string  STORE_YANDEX_KEY = "YOUR_YANDEX_STORE_LICENSE_KEY";


	public static readonly string REVMOB_ID = "YOUR_REVMOB_APP_ID";

	public static readonly string AMAZON_GAME_CIRCLE =  "YOUR_AMAZON_GAMECIRCLE_API_KEY";

	public static readonly int ITEM_COST_UNLOCK_BARRIER = 5;
	public static readonly int ITEM_COST_RECHARGE_BONUS = 1;
	public static readonly string LEADERBOARD_DEFAULT = "YOUR_LEADERBOARD_ID";

	public static readonly int QBLOCK_CRYSTALS = 5; 
	
	[Serializable]
	public class StartLevelBonusDetail {
		public string id;
		public int timeRecharge;

		public int timeRechargeFactor {
			get {
				// With the recharge bonus active, the time is divided by 1.5 and truncated, so 10
				// becomes 6; otherwise it is unchanged.
				return (int)(Ref.iap.isRechargeBonus ? timeRecharge / 1.5f : timeRecharge);
			}
		}
		
	}
	
	[Serializable]
	public class LevelDetail {
		public int level;
		public bool isGenerate;
		public bool isSpecialMusic;
		public int tutorial;

		public GameObject defaultUnit0;
		public GameObject defaultUnit1;
		public int randomPosUnitCount1;
		public GameObject randomPosUnit1;
		public int randomPosUnitCount2;
		public GameObject randomPosUnit2;
	}
	
	[Serializable]
	public class BonusDetail {
		public GameObject prefab;
		public float timeWork;
		public string id;
		public bool isDublicate;
		public float special;
		public int score;
	}
	
	[Serializable]
	public class EnemyDetail {
		public GameObject prefab;
		public int group;
		public int requireLevelMin;
		public int requireLevelMax;
		public float difficult;			
		public Type type;
		public bool isGen;
		public int slotUnitRequire;

		public enum Type {
			NONE,
			PINGPONG,
			CASTLE,
			PERIMETER,
			TURTLE,
			STAR_STAND,
			STAR_MOVE,
			QBLOCK
		}
	}

	[Serializable]
	public class AchievementDetail {
		public string name;
		public AchievementsManager.AchievementType type;
		public string id;
	}
	
	[Serializable]
	public class ShopItemDetail {
		public string id;
		public string icon;
		public string name;
		public string description;
		public int cost;
		public bool isCrystal;
		public string skuId;
		public int shopPosition;
		public float costMoney;
	}

	public LevelDetail[] levelDetail;
	public BonusDetail[] bonusDetail;
	public EnemyDetail[] enemyDetail;
	public StartLevelBonusDetail[] startLevelbonusDetail;
	public AchievementDetail[] achievementsDetail;
	public ShopItemDetail[] shopItemsDetail;
	private System.Random _randomUnit;
	private static System.Random _randomMap;
	private static System.Random _randomStar;
	private System.Random _randomQBlock;

	public static bool IsUseInPlay() {
		return true;
	}

	public static bool IsAdvertisingId() {
		return true;
	}	

	public static bool IsGooglePlayServices() {
		return true;
	}

	/// <summary>
	/// Every static table accessor looks up the registered Labels instance on each call, so a
	/// Labels instance must exist.
	/// </summary>
	public static BonusDetail[] bonus {
		get {
			return Reference.Get<Labels>().bonusDetail;
		}
	}
	
	public static EnemyDetail[] enemes {
		get {
			return Reference.Get<Labels>().enemyDetail;
		}
	}
	
	public static LevelDetail[] levels {
		get {
			return Reference.Get<Labels>().levelDetail;
		}
	}
	
	public static StartLevelBonusDetail[] startBonus {
		get {
			return Reference.Get<Labels>().startLevelbonusDetail;
		}
	}

	public static AchievementDetail[] achievements {
		get {
			return Reference.Get<Labels>().achievementsDetail;
		}
	}

	public static ShopItemDetail[] shopItems {
		get {
			return Reference.Get<Labels>().shopItemsDetail;
		}
	}	

	/// <summary>
	/// A level with no configured entry is treated as generated.
	/// </summary>
	public static bool GetLevelDetail_IsGenerate(int level) {
		var detail = GetLevelDetail(level);
		if (detail != null) {
			return detail.isGenerate;
		} 
		return true;
	}

	public static LevelDetail GetLevelDetail(int level) {
		// Returns null when no entry matches; with duplicate level numbers, the first entry wins.
		return levels.FirstOrDefault(x => x.level == level);
	}

	public static float fillFactorToWin {
		get {
			return 0.9f;
		}
	}	
	
	public static int levelMax {
		get {
			return 300;
		}
	}

	public static bool IsLevelTutorial(int level) {
		return level <= 5;
	}
	
	public static int levelTutorialBonus {
		get {
			return 3;
		}
	}

	/// <summary>
	/// Maps each TypeLine to its display color, listed in enum order.
	/// </summary>
	public static Tuple<TypeLine,Color>[] colorLines = {
		new Tuple<TypeLine, Color>(TypeLine.GRAY, new Color(0.2f,0.2f,0.2f,1)),
		new Tuple<TypeLine, Color>(TypeLine.RED, new Color(0.6f,0,0,1)),
		new Tuple<TypeLine, Color>(TypeLine.YELLOW, new Color(0.91f,0.73f,0,1f)),
		new Tuple<TypeLine, Color>(TypeLine.BLUE, new Color(0f,0.35f,0.71f,1)),
		new Tuple<TypeLine, Color>(TypeLine.BROWN,new Color(0.55f,0.36f,0.35f,1f)),
		new Tuple<TypeLine, Color>(TypeLine.GREEN, new Color(0.15f,0.64f,0.31f,1f)),
	};

	public enum TypeLine {
		GRAY,
		RED,
		YELLOW,
		BLUE,
		BROWN,
		GREEN,
	}	

	public static float levelLocNeedStarFactor {
		get {
			return 0.83f;
		}
	}
	
	public static int levelPerStarBarrier {
		get {
			return 20;
		}
	}
	
	public static int locationMax {
		get {
			return 5;
		}
	}
	
	public static int starPerLevel {
		get {
			return 3;
		}
	}
	
	/// <summary>
	/// 3 stars × 60 levels gives 180 stars per location; starPerGame is 3 × 300 = 900.
	/// </summary>
	public static int starPerLocation {
		get {
			return starPerLevel * levelPerLocation;
		}
	}
	
	public static int starPerGame {
		get {
			return starPerLevel * levelMax;
		}
	}
	
	public static int locationFreeMax {
		get {
			return 2;
		}
	}
	
	/// <summary>
	/// 60 levels × 2 free locations makes levels 1 to 120 free.
	/// </summary>
	public static int levelFreeMax {
		get {
			return levelPerLocation * locationFreeMax;
		}
	}
	
	public static int levelPerLocation {
		get {
			return 60;
		}
	}
	
	public static int levelStartShowStrongPixel {
		get {
			return 120;
		}
	}

	public static int locationComplete {
		get {
				// Integer division truncates toward zero, so levelComplete 0 or 60 gives location
				// 1, 61 gives 2, and 301 gives 6, which is clamped to 5.
				return Mathf.Clamp((Ref.storage.levelComplete - 1) / levelPerLocation + 1, 1, locationMax);
		}
	}


	public static bool IsLevelBuy(int level) {
		// Purchase is checked per location, so every level in a bought location counts as bought.
		return Ref.iap.IsItemBuyLocation(GetLocation(level));
	}

	/// <summary>
	/// Levels 1 and 2 get 0.9; later levels get 1.25 for a count of 4 or less, and 1.45 above that.
	/// </summary>
	public static float GetStarScoreFactor(int level, int count) {
		if (level < 3) {
			return 0.9f;
		} 
		if (count <= 4) {
			return 1.25f;
		}
		return 1.45f;
	}
	
	public static int GetLocation(int level) {
		// Level 60 maps to location 1 and level 61 to location 2; level 0 also maps to 1, because
		// -1 / 60 truncates to 0.
		return (level - 1) / levelPerLocation + 1;
	}
	
	/// <summary>
	/// 0 stays 0, a multiple of 60 becomes 60 rather than 0, and 125 becomes 5.
	/// </summary>
	public static int GetLevelInLocation(int globalLevel) {
		if (globalLevel == 0) {
			return 0;
		}
		
		int levelInLocation = globalLevel % Labels.levelPerLocation;
		if (levelInLocation == 0) {
			levelInLocation = Labels.levelPerLocation;
		}
		return levelInLocation;
	}
	
	public static int GetBarrier(int level) {
		// Levels 1 to 20 give barrier 0, levels 21 to 40 give 1 (21 / 20 = 1.05, rounded up to 2,
		// minus 1), and level 41 gives 2.
		return Mathf.CeilToInt((float)level / (float)levelPerStarBarrier) - 1;
	}
	
	public static int GetBarrierNeedStar(int level) {
		// Level 21 needs floor(1 × 20 × 3 × 0.83) = floor(49.8) = 49 stars, and level 41 needs 99.
		return Mathf.FloorToInt(GetBarrier(level) * levelPerStarBarrier * starPerLevel * levelLocNeedStarFactor);
	}

	public static bool IsEndBarrier(int level) {
		return level % levelPerStarBarrier == 0;
	}
	
	public static bool IsEndLocation(int level) {
		return level % (Labels.levelPerLocation) == 0;
	}

	public static bool IsLevelOpen(int level, int addativeStar = 0) {
		// Only the first level after a barrier is gated, unless that barrier also ends a location.
		// Level 21 is gated, while levels 1 and 61 are open. A gated level opens when the stars up
		// to it, plus addativeStar, reach the barrier need, or when costUnlockLevelCompleteBarrier
		// is at least level - 1.
		if (Labels.IsEndBarrier(level - 1) && !Labels.IsEndLocation(level - 1)) {
			return Ref.storage.GetTotalStarOneToLevel(level) + addativeStar >= Labels.GetBarrierNeedStar(level) || Ref.storage.costUnlockLevelCompleteBarrier >= level - 1;
		}		
		return true;
	}
	
	public static string coinText {
		get {
			// With infinite crystals, the text is the infinity sign, reads return 100000 and
			// writes are ignored.
			if (Ref.iap.isInfinityCrystals)
				return "∞";
			// The "00" format pads to at least two digits, so 5 shows as "05".
			return Ref.storage.coin.ToString("00");
		}
	}
	
	public static int coin {
		get {
			if (Ref.iap.isInfinityCrystals)
				return 100000;
			return Ref.storage.coin;
		}
		set {
			if (!Ref.iap.isInfinityCrystals)
				Ref.storage.coin = value;
		}		
	}
	
	public static bool IsGame() {
		// True only while an AppManager is registered with Reference.
		return Reference.Get<AppManager>() != null;
	}
	
	public static System.Random randomMap {
		get {
			// With the BLUE line selected, every access creates a new generator seeded from level
			// × 10, so each access restarts the same sequence for that level. Otherwise one
			// randomly seeded static generator is kept across levels.
			if (LevelManager.GetStaticSelectLine() == TypeLine.BLUE) {
				_randomMap = new System.Random(LevelManager.staticCurrentLevel * 10); 
			} else 
			if (_randomMap == null) {
				_randomMap = new System.Random(UnityEngine.Random.Range(-int.MaxValue, int.MaxValue)); 
			}
			
			return _randomMap;
		}
	}
	
	public static System.Random randomUnit {
		get {
			var me = Reference.Get<Labels>();
			// Created on first access per Labels instance and seeded from level × 10 at that
			// moment; a later level change doesn't reseed it while the same instance lives.
			// randomQBlock works the same way.
			if (me._randomUnit == null) {
				me._randomUnit = new System.Random(LevelManager.staticCurrentLevel * 10); 
			}
			return me._randomUnit;
		}
	}

	public static System.Random randomQBlock {
		get {
			var me = Reference.Get<Labels>();
			if (me._randomQBlock == null) {
				me._randomQBlock = new System.Random(LevelManager.staticCurrentLevel * 10); 
			}
			return me._randomQBlock;
		}
	}

	public static System.Random randomStar {
		get {
			// Static and randomly seeded once, so star randomness isn't reproducible and persists
			// across levels.
			if (_randomStar == null) {
				_randomStar = new System.Random(UnityEngine.Random.Range(-int.MaxValue, int.MaxValue)); 
			}			
			return _randomStar;
		}
	}
}
