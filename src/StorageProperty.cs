using UnityEngine;
using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The player's progress. Every value is read from and written straight to ObscuredPrefs, so Save
/// only flushes and a new StorageProperty in the next scene sees the same data.
/// </summary>
public class StorageProperty : MonoBehaviour
{
    private const string LEVEL_COMPLETE_KEY = "LevelComplete";
    private const string COIN_KEY = "Coin";
    private const string NEXT_BARRIER_KEY = "NextLevelCompleteBarrier";
    private const string COST_BARRIER_KEY = "CostUnlockLevelCompleteBarrier";
    private const string USE_CODE_KEY = "UseCode";
    private const string LEVEL_COIN_KEY = "LevelCoin";
    private const string FIRST_START_KEY = "FirstStart";
    // Per level: a bit mask of the stars held, and the best score.
    private const string STAR_KEY = "Star:";
    private const string SCORE_KEY = "Score:";
    // Per start bonus id: UTC ticks of its last use.
    private const string TIME_BONUS_KEY = "TimeBonus:";


    /// <summary>
    /// A start bonus and the time of its last use; secondsTimeDelta is counted anew on each read.
    /// </summary>
    public struct StartLevelTimeBonusDetail
    {
        public string id;
        public long utcTicks;

        public StartLevelTimeBonusDetail(string id, long utcTicks)
        {
            this.id = id;
            this.utcTicks = utcTicks;
        }

        public double secondsTimeDelta
        {
            get { return (DateTime.UtcNow.Ticks - utcTicks) / (double)TimeSpan.TicksPerSecond; }
        }
    }


    public int levelComplete
    {
        get { return ObscuredPrefs.GetInt(LEVEL_COMPLETE_KEY, 0); }
        set { ObscuredPrefs.SetInt(LEVEL_COMPLETE_KEY, value); }
    }


    public int coin
    {
        get { return ObscuredPrefs.GetInt(COIN_KEY, 0); }
        // Every crystal counter refreshes on this event.
        set { ObscuredPrefs.SetInt(COIN_KEY, value);
            if (Ref.mess != null)
                Ref.mess.Send(GameEvent.SET_CRYSTAL);
        }
    }


    public int nextLevelCompleteBarrier
    {
        get { return ObscuredPrefs.GetInt(NEXT_BARRIER_KEY, 0); }
        set { ObscuredPrefs.SetInt(NEXT_BARRIER_KEY, value); }
    }


    public int costUnlockLevelCompleteBarrier
    {
        get { return ObscuredPrefs.GetInt(COST_BARRIER_KEY, 0); }
        set { ObscuredPrefs.SetInt(COST_BARRIER_KEY, value); }
    }


    public bool isUseCode
    {
        get { return ObscuredPrefs.GetInt(USE_CODE_KEY, 0) != 0; }
        set { ObscuredPrefs.SetInt(USE_CODE_KEY, value ? 1 : 0); }
    }


    public int getLevelCoin
    {
        get { return ObscuredPrefs.GetInt(LEVEL_COIN_KEY + LevelManager.staticCurrentLevel, 0); }
        set { ObscuredPrefs.SetInt(LEVEL_COIN_KEY + LevelManager.staticCurrentLevel, value); }
    }


    public bool isFirstStart
    {
        get { return ObscuredPrefs.GetInt(FIRST_START_KEY, 1) != 0; }
        set { ObscuredPrefs.SetInt(FIRST_START_KEY, value ? 1 : 0); }
    }


    public bool GetStar(int level, int index)
    {
        return (ObscuredPrefs.GetInt(STAR_KEY + level, 0) & (1 << index)) != 0;
    }


    public void SetStar(int level, int index, bool value)
    {
        int stars = ObscuredPrefs.GetInt(STAR_KEY + level, 0);
        ObscuredPrefs.SetInt(STAR_KEY + level, value ? stars | (1 << index) : stars & ~(1 << index));
    }


    public int GetStarCount(int level)
    {
        int count = 0;
        for (int i = 0; i < Labels.starPerLevel; i++)
            if (GetStar(level, i))
                count++;
        return count;
    }


    /// <summary>
    /// Stars held on levels 1 to level, inclusive.
    /// </summary>
    public int GetTotalStarOneToLevel(int level)
    {
        int count = 0;
        for (int i = 1; i <= level; i++)
            count += GetStarCount(i);
        return count;
    }


    public int GetStarTotal()
    {
        return GetTotalStarOneToLevel(Labels.levelMax);
    }


    public int GetLevelScore(int level)
    {
        return ObscuredPrefs.GetInt(SCORE_KEY + level, 0);
    }


    public void SetLevelScore(int level, int score)
    {
        ObscuredPrefs.SetInt(SCORE_KEY + level, score);
    }


    /// <summary>
    /// The sum of the best scores of all levels.
    /// </summary>
    public int totalScore
    {
        get {
            int sum = 0;
            for (int i = 1; i <= Labels.levelMax; i++)
                sum += GetLevelScore(i);
            return sum;
        }
    }


    public int GetCryptoInt(string key, int def)
    {
        return ObscuredPrefs.GetInt(key, def);
    }


    public void SetCryptoInt(string key, int value)
    {
        ObscuredPrefs.SetInt(key, value);
    }


    /// <summary>
    /// One entry per Labels.startBonus id, as a new array; a bonus never used has ticks 0 and is
    /// ready.
    /// </summary>
    public StartLevelTimeBonusDetail[] GetTimeBonus()
    {
        return Labels.startBonus.Select(p => new StartLevelTimeBonusDetail(p.id, long.Parse(ObscuredPrefs.GetString(TIME_BONUS_KEY + p.id, "0")))).ToArray();
    }


    public static void ClearTimeBonus()
    {
        foreach (Labels.StartLevelBonusDetail bonus in Labels.startBonus)
            ObscuredPrefs.DeleteKey(TIME_BONUS_KEY + bonus.id);
    }


    /// <summary>
    /// Static because it runs on disable or pause, when this component may be gone; null (nothing
    /// loaded) writes nothing.
    /// </summary>
    public static void StaticSetTimeBonus(StartLevelTimeBonusDetail[] timeBonus)
    {
        if (timeBonus == null)
            return;
        foreach (StartLevelTimeBonusDetail bonus in timeBonus)
            ObscuredPrefs.SetString(TIME_BONUS_KEY + bonus.id, bonus.utcTicks.ToString());
    }


    /// <summary>
    /// Values are read from prefs on each access, so nothing is loaded ahead.
    /// </summary>
    public void PreLoad()
    {
    }


    public void Save()
    {
        PlayerPrefs.Save();
    }
}
