using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class LevelOutcomeTests
{
    const string Levels = "MenuScreen/AllState/CenterPoint/LevelContainer/ScrollContainer/";
    const string Begin = "GameScreen/BeginSubScreen/DownPoint/SelectBonus/";
    const string Fail = "GameScreen/FailSubScreen/FailScreen(Clone)/";
    const string Win = "GameScreen/WinSubScreen/Container/";

    /// <summary>
    /// Progress as if the levels before had been played (levelComplete is the furthest open
    /// level), then the level picked in the menu; levels after 2 stop at the begin screen.
    /// </summary>
    static void Level(int level, int complete = 0, Action progress = null)
    {
        Play.Boot();
        Ref.storage.levelComplete = Math.Max(level, complete);
        if (progress != null) progress();
        Play.Boot(restart: true);
        int location = (level - 1) / 60 + 1;
        Play.Do("wait 7", "click " + Levels + "LocationPlace(Clone)" + (location > 1 ? "#" + location : ""), "wait 2",
            "click " + Levels + "LevelPlace(Clone)#" + (level - (location - 1) * 60) + "/LevelPlane(Clone)/Container", "wait 3");
    }

    /// <summary>
    /// A stroke through a unit, as a careless player draws it, and the fail screen that follows.
    /// </summary>
    static void Lose()
    {
        for (int i = 0; i < 10 && !Ref.level.isFinishGame; i++)
        {
            Enemy unit = Enemy.enemyInsts.First(e => e != null && e.GetComponent<Star>() == null && !(e is QBlockEnemy));
            float x = unit.transform.position.x + 640;
            Play.Do($"down {x} 725", $"move {x} -5", "up");
        }
        Play.Do("wait 3");
    }

    /// <summary>
    /// The runner of the fail screen's Animate3, played as a player watching the screen would:
    /// each step (a touch command, 6 or 7 frames) holds or releases the finger, picked by
    /// looking four steps ahead at the blocks and the Life in sight. Returns when the Life is
    /// caught or the runner crashed.
    /// </summary>
    static void PlayRunner()
    {
        Transform game = Engine.Find(Fail + "Animate3").transform;
        Transform runner = game.Find("Packman");
        Transform life = game.Find("Life");
        float lifeStart = life.localPosition.x;
        float c = Engine.Find(Fail + "CenterPoint").transform.localPosition.y;
        bool isDown = false;
        float speed = 350, lastX = float.NaN;
        int frames = 0;
        for (int step = 0; step < 200; step++)
        {
            // The run ends when the runner or its blocks stop (a crash or the Life caught).
            Transform[] blocks = runner == null ? null : game.Cast<Transform>().Where(t => t.name == "Block").ToArray();
            if (blocks == null || blocks.Length > 0 && blocks[0].localPosition.x == lastX) break;
            // The blocks' speed, as seen from one step to the next.
            if (blocks.Length > 0 && !float.IsNaN(lastX) && blocks[0].localPosition.x < lastX) speed = (lastX - blocks[0].localPosition.x) / frames * 60;
            bool isLife = life.gameObject.activeSelf && life.localPosition.x < lifeStart - 1;
            float best = float.MinValue;
            bool hold = false;
            for (int plan = 0; plan < 16; plan++)
            {
                float y = runner.localPosition.y, v = speed, value = 0;
                float[] xs = blocks.Select(b => b.localPosition.x).ToArray();
                float lx = life.localPosition.x;
                bool down = isDown, done = false;
                for (int k = 0; k < 4 && !done; k++)
                {
                    bool h = (plan >> k & 1) == 1;
                    int n = h == down ? 6 : 7;
                    for (int f = 0; f < n && !done; f++)
                    {
                        v += 350 * 0.2f / 60;
                        for (int b = 0; b < xs.Length; b++) xs[b] -= v / 60;
                        lx -= isLife ? v / 60 : 0;
                        if (isLife && Math.Abs(lx - runner.localPosition.x) < 50 && Math.Abs(life.localPosition.y - y) < 40) { value = 1000 - k; done = true; }
                        else if (Enumerable.Range(0, xs.Length).Any(b => Math.Abs(xs[b] - runner.localPosition.x) < 62 && Math.Abs(blocks[b].localPosition.y - y) < 54)) { value = -1000 + k * 10 + f; done = true; }
                        y = Mathf.Clamp(y + (h || (f == 0 && down && !h) ? 500 : -500) / 60f, c + 168, c + 332);
                    }
                    down = h;
                }
                if (!done) value = -Math.Abs(y - (isLife ? life.localPosition.y : c + 250)) / 100;
                if (value > best) { best = value; hold = (plan & 1) == 1; }
            }
            lastX = blocks.Length > 0 ? blocks[0].localPosition.x : float.NaN;
            frames = hold == isDown ? 6 : 7;
            Play.Do(hold == isDown ? "wait 0" : hold ? "down 100 700" : "up");
            isDown = hold;
        }
        if (isDown) Play.Do("up");
    }

    static string Music()
    {
        return Regex.Match(Play.Screen(), @"music: (\S+)").Groups[1].Value;
    }

    /// <summary>
    /// Waits until the cut-off islands are gone.
    /// </summary>
    static void Settle()
    {
        int before;
        do
        {
            before = Ref.gridLevel.pixelCounter;
            Play.Do("wait 0.3");
        } while (Ref.level != null && Ref.gridLevel.pixelCounter != before);
    }

    /// <summary>
    /// A player's cut: one straight stroke from rim to rim of what is left, through the middle
    /// where no unit is near, vertical or horizontal, so the smaller half falls away.
    /// Returns false when no stroke is clear of units.
    /// </summary>
    static bool CutHalf()
    {
        GridLevel.GridPixel[,] cells = Ref.gridLevel.getNativeGrid;
        List<GridLevel.GridPixel> field = cells.Cast<GridLevel.GridPixel>().Where(p => p.isExists).ToList();
        int x0 = field.Min(p => p.pos.x), x1 = field.Max(p => p.pos.x), y0 = field.Min(p => p.pos.y), y1 = field.Max(p => p.pos.y);
        List<Vector2> units = Enemy.enemyInsts.Where(e => e != null).Select(e => (Vector2)e.transform.position + new Vector2(640, 360)).ToList();
        // Candidate strokes: (is vertical, cell), best first (nearest the middle of the longer side).
        var strokes = Enumerable.Range(x0 + 1, Math.Max(0, x1 - x0 - 1)).Select(c => (v: true, c, d: Math.Abs(c - (x0 + x1) / 2f) / (x1 - x0 + 1)))
            .Concat(Enumerable.Range(y0 + 1, Math.Max(0, y1 - y0 - 1)).Select(c => (v: false, c, d: Math.Abs(c - (y0 + y1) / 2f) / (y1 - y0 + 1))))
            .OrderBy(s => s.d - (s.v == (x1 - x0 > y1 - y0) ? 0.2f : 0));
        foreach (var s in strokes)
        {
            float at = s.c * 10 + 5;
            if (units.Any(u => Math.Abs((s.v ? u.x : u.y) - at) < 60)) continue;
            if (s.v) Play.Do($"down {at} {y1 * 10 + 15}", $"move {at} {y0 * 10 - 5}", "up");
            else Play.Do($"down {x1 * 10 + 15} {at}", $"move {x0 * 10 - 5} {at}", "up");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Cuts until the level is over (won, or lost when a unit breaks a stroke).
    /// </summary>
    static void CutToEnd()
    {
        for (int i = 0; i < 60 && Ref.level != null && !Ref.level.isFinishGame; i++)
        {
            if (CutHalf()) Settle();
            else Play.Do("wait 0.2");
        }
    }

    /// <summary>
    /// The size of the first question block's centre: 0 when shut, about 1 when open.
    /// </summary>
    static float QBlockSize()
    {
        return Engine.Find("Level/MainSurface/Enemy/QBlockRandom(Clone)/BlockCenter").GetComponent<tk2dSprite>().scale.x;
    }

    static bool Active(string path)
    {
        return Engine.Find(path) != null;
    }

    // ---- bonuses, question blocks, crystals ----

    [Fact]
    public void TappingAClosedQuestionBlockGivesCrystalsOncePerLevel()
    {
        Level(5);
        Play.Do("click " + Begin + "PlayButton", "wait 1");
        int blocks = Enemy.enemyInsts.Count(e => e is QBlockEnemy);
        // The player waits until the block has shut (its centre gone); it stays shut for seconds,
        // then the player taps it.
        for (int i = 0; i < 100 && QBlockSize() > 0; i++) Play.Do("wait 0.1");
        Play.Do("wait 3");
        Assert.Equal(0f, QBlockSize());
        Play.Do("click Level/MainSurface/Enemy/QBlockRandom(Clone)", "wait 3");
        Assert.Equal(Labels.QBLOCK_CRYSTALS, Ref.storage.coin);
        Assert.Equal(blocks - 1, Enemy.enemyInsts.Count(e => e is QBlockEnemy));
        Assert.Contains("playing", Play.Screen());
        Play.NoErrors();
        Play.Boot(restart: true);
        Assert.Contains("TotalCrystalCounter/Text: 05", Play.Screen());

        // The first crystal is guaranteed once per level: another level's block pays it too.
        AppManager.LoadGame(7);
        Play.Do("wait 3", "click " + Begin + "PlayButton", "wait 1");
        for (int i = 0; i < 100 && QBlockSize() > 0; i++) Play.Do("wait 0.1");
        Play.Do("click Level/MainSurface/Enemy/QBlockRandom(Clone)", "wait 3");
        Assert.Equal(2 * Labels.QBLOCK_CRYSTALS, Ref.storage.coin);
        Play.NoErrors();
    }

    [Fact]
    public void ABonusShowsItsIconUntilItsTimeRunsOut()
    {
        Level(5);
        Play.Do("click " + Begin + "slow_Bonus/Button", "click " + Begin + "PlayButton", "wait 1");
        Assert.Contains("bonuses: slow", Play.Screen());
        Assert.True(Active("GameScreen/AllState/UpRightContainer/BonusContainer/Bonus_slow(Clone)"));
        Assert.Equal(0.5f, Time.timeScale);
        Play.Do("wait 20");
        Assert.Contains("bonuses: " + Environment.NewLine, Play.Screen());
        Assert.False(Active("GameScreen/AllState/UpRightContainer/BonusContainer/Bonus_slow(Clone)"));
        Assert.Equal(1f, Time.timeScale);
        Play.NoErrors();
    }

    // ---- win, stars, progress ----

    [Fact]
    public void CuttingNinetyPercentWinsAndSavesStarsAndScore()
    {
        Level(1);
        CutToEnd();
        Play.Do("wait 16");
        string screen = Play.Screen();
        Assert.Contains("sub-screen GameScreen/WinSubScreen (open)", screen);
        // Every score pixel that flew to the counter is gone.
        Assert.Null(Engine.Find("PixelScore(Clone)"));
        int score = Ref.storage.GetLevelScore(1);
        Assert.True(score > 0);
        Assert.Contains(Win + "AlignContainer2/ScoreCounter/Text: " + score.ToString("0000"), screen);
        Assert.Contains(Win + "AlignContainer2/ScoreCounter/AddText: +" + score, screen);
        bool[] stars = new[] { "StarStand/Sprite", "StarMove/Sprite", "StarScore/Star" }.Select(s => screen.Contains("shows " + Win + "AlignContainer3/" + s)).ToArray();
        Assert.Equal(Enumerable.Range(0, 3).Select(i => Ref.level.GetStar(i)), stars);
        Assert.Equal(2, Ref.storage.levelComplete);
        Play.NoErrors();
        Play.Boot(restart: true);
        Assert.Equal(2, Ref.storage.levelComplete);
        Assert.Equal(score, Ref.storage.GetLevelScore(1));
        Assert.Equal(stars, Enumerable.Range(0, 3).Select(i => Ref.storage.GetStar(1, i)));
        // The level's plane in the menu shows as many stars.
        Play.Do("wait 7", "click " + Levels + "LocationPlace(Clone)", "wait 2");
        Assert.Equal(stars.Count(x => x), Regex.Matches(Play.Screen(), @"shows " + Regex.Escape(Levels) + @"LevelPlace\(Clone\)/LevelPlane\(Clone\)/Container/Star\d").Count);
    }

    [Theory]
    [InlineData("NextButton/Unlock1", "Main", 2)]
    [InlineData("RestartLevel1", "Main", 1)]
    [InlineData("BackMenu1", "Menu", 0)]
    public void WinScreenButtons(string button, string scene, int level)
    {
        Level(1);
        CutToEnd();
        Play.Do("wait 6", "click " + Win + button + "Button", "wait 3");
        Assert.Equal(scene, Application.loadedLevelName);
        if (level > 0) Assert.Contains("level " + level + ", playing, cut 0%", Play.Screen());
        Play.NoErrors();
    }

    // ---- fail and revive ----

    [Theory]
    [InlineData("RestartLevel2", "Main")]
    [InlineData("BackMenu2", "Menu")]
    public void FailScreenButtons(string button, string scene)
    {
        Level(1);
        Play.Do("wait 1");
        Lose();
        Assert.Contains("sub-screen GameScreen/FailSubScreen (open)", Play.Screen());
        Assert.False(Active(Fail + "NextButton"));
        Play.Do("click " + Fail + button + "Button", "wait 3");
        Assert.Equal(scene, Application.loadedLevelName);
        if (scene == "Main") Assert.Contains("level 1, playing, cut 0%", Play.Screen());
        Play.NoErrors();
    }

    [Fact]
    public void CatchingTheLifeInTheRunnerResumesTheLevel()
    {
        Level(1);
        Play.Do("wait 1");
        int pixels = 0;
        // The fail screen picks one of four scenes: the player restarts until the runner comes,
        // and again after a crash.
        for (int i = 0; i < 40; i++)
        {
            Lose();
            pixels = Ref.gridLevel.pixelCounter;
            string fail = Play.Screen();
            Assert.Matches("shows " + Regex.Escape(Fail) + "Animate[0-3]", fail);
            if (fail.Contains("shows " + Fail + "Animate3"))
            {
                Assert.Contains("runner: height", fail);
                PlayRunner();
                Play.Do("wait 5");
                if (Ref.level.isPlay) break;
            }
            Play.Do("click " + Fail + "RestartLevel2Button", "wait 3");
        }
        string screen = Play.Screen();
        Assert.Contains("sub-screen GameScreen/FailSubScreen (closed)", screen);
        Assert.Contains("level 1, playing", screen);
        Assert.Equal(pixels, Ref.gridLevel.pixelCounter);
        Assert.Equal("Background1", Music());
        Play.NoErrors();
    }

    // ---- ads ----

    /// <summary>
    /// The fullscreen ad is shown as the 4th counted start loads; every level holds the ad creature.
    /// </summary>
    [Fact]
    public void EveryFourthCountedLevelStartShowsAnAdAndTheAdCreatureFlies()
    {
        Level(6);
        List<string> logs = new List<string>();
        Action<string> add = logs.Add;
        Engine.Logged += add;
        try
        {
            for (int start = 1; start <= 4; start++)
            {
                Assert.Equal(start % 4, PlayerPrefs.GetInt("Ads:elsc", 0));
                Assert.Equal(start == 4 ? 1 : 0, logs.Count(l => l == "RevMob: fullscreen ad shown"));
                Assert.DoesNotContain("(locked)", Play.Screen());
                Play.Do("click " + Begin + "PlayButton", "wait 2");
                string screen = Play.Screen();
                Assert.Contains("level 6, playing", screen);
                Assert.Contains("LevelAds(Clone)/Body/AdInPlay/Text: Blank ad", screen);
                Play.Do("click GameScreen/PlayState/UpLeftContainer/PlayButton", "click GameScreen/PauseState/RestartButton", "wait 3");
            }
        }
        finally { Engine.Logged -= add; }
        Assert.Equal(1, PlayerPrefs.GetInt("Ads:elsc", 0));
        Play.NoErrors();
    }

    [Fact]
    public void TutorialLevelsAndRemovedAdsCountNoStart()
    {
        Level(5);
        Assert.Equal(5, Ref.level.currentLevel);
        Assert.Equal(0, PlayerPrefs.GetInt("Ads:elsc", 0));
        Level(6, 0, () => Ref.iap.BuyItem(ShopManager.ITEM_REMOVE_ADS));
        Assert.Equal(6, Ref.level.currentLevel);
        Assert.Equal(0, PlayerPrefs.GetInt("Ads:elsc", 0));
        Assert.DoesNotContain("LevelAds(Clone)", Play.Screen());
    }

    // ---- music ----

    [Fact]
    public void MusicPlaysInMenuAndLevelUntilSoundIsOff()
    {
        Play.Boot();
        Assert.Equal("BackgroundMenu0", Music());
        Level(1);
        Assert.Equal("Background1", Music());
        Play.Do("click GameScreen/PlayState/UpLeftContainer/PlayButton", "wait 1");
        Assert.Equal("none", Music());
        Play.Do("click GameScreen/PauseState/PlayButton", "wait 1");
        Assert.Equal("Background1", Music());
        // The pause faded the music group out; playing again brings it back to full volume.
        Assert.Equal(1f, Ref.audioManager[AudioOption.MUSIC].volume);
        Play.Do("click GameScreen/AllState/UpLeftContainer/LeftContainer/SoundCheck", "wait 1");
        Assert.Equal("none", Music());
        Play.NoErrors();
    }

    // ---- barrier and location from the level ----

    [Fact]
    public void FailScreenLockBuysTheBarrierWithCrystals()
    {
        // Level 20 was won without the stars the barrier asks for, and 5 crystals were earned.
        Level(20, 0, () => { Ref.storage.nextLevelCompleteBarrier = 20; Ref.storage.coin = 5; });
        Play.Do("click " + Begin + "PlayButton", "wait 2");
        Lose();
        Assert.Contains(Fail + "NextButton/Lock2Button/ScoreCounter/Text: 0/49", Play.Screen());
        Play.Do("click " + Fail + "NextButton/Lock2Button", "wait 1");
        Assert.Contains("sub-screen GameScreen/BuyBarrierSubScreen (open)", Play.Screen());
        Play.Do("click GameScreen/BuyBarrierSubScreen/BuyBarrierScreen(Clone)/Form/Buttons/BuyBarrierButton", "wait 3");
        Assert.Equal(21, Ref.level.currentLevel);
        Assert.Equal(0, Ref.storage.coin);
        Assert.Equal(21, Ref.storage.levelComplete);
        Play.NoErrors();
    }

    [Fact]
    public void FailScreenBuyMoreOpensTheLocationDialog()
    {
        Level(120, 121);
        Play.Do("click " + Begin + "PlayButton", "wait 2");
        Lose();
        Play.Do("click " + Fail + "NextButton/BuyMore2Button", "wait 1");
        Assert.Contains("sub-screen GameScreen/BuyLocationSubScreen (open)", Play.Screen());
        Play.NoErrors();
    }

    // ---- rules and error paths ----

    [Fact]
    public void BelowTheWinShareTheLevelGoesOn()
    {
        Level(1);
        Assert.True(CutHalf());
        Settle();
        Play.Do("wait 3");
        string screen = Play.Screen();
        Assert.Contains("level 1, playing", screen);
        Assert.Contains("sub-screen GameScreen/WinSubScreen (closed)", screen);
        Assert.InRange(Ref.level.complete01, 0.3f, 0.99f);
    }

    [Fact]
    public void ABarrierWithoutStarsOrCrystalsStaysLocked()
    {
        Level(20, 0, () => Ref.storage.nextLevelCompleteBarrier = 20);
        Play.Do("click " + Begin + "PlayButton", "wait 2");
        Lose();
        Play.Do("click " + Fail + "NextButton/Lock2Button", "wait 1",
            "click GameScreen/BuyBarrierSubScreen/BuyBarrierScreen(Clone)/Form/Buttons/BuyBarrierButton", "wait 1");
        Assert.Contains("sub-screen SubScreens/MessageSubScreen (open)", Play.Screen());
        Assert.Equal(20, Ref.level.currentLevel);
        Assert.Equal(20, Ref.storage.levelComplete);
        Assert.False(Labels.IsLevelOpen(21));
    }

    [Fact]
    public void TappingAnOpenQuestionBlockFailsTheLevel()
    {
        Level(5);
        Play.Do("click " + Begin + "PlayButton");
        // The player taps once the block has looked open for a while.
        for (int open = 0; open < 3; open = QBlockSize() >= 0.8f ? open + 1 : 0) Play.Do("wait 0.3");
        Play.Do("click Level/MainSurface/Enemy/QBlockRandom(Clone)", "wait 3");
        Assert.Contains("sub-screen GameScreen/FailSubScreen (open)", Play.Screen());
        Assert.Equal(0, Ref.storage.coin);
    }
}
