/*
 * Drives the game through Play's text commands and checks what a player can do inside a level by
 * reading back Play's text dump of the screen. Reached edits the save between two boots, Open
 * clicks through the menu to a level, and Playing also waits out the begin screen. Map, Count and
 * PixelsLeft parse that dump: Map keeps only the 128-character rows of the field grid, one
 * character per cell, and PixelsLeft reads the remaining cell count. Touches are given in screen
 * units of 10 per cell, so column c is centred at x = c*10+5 and map row r at y = (71-r)*10+5.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Player jobs in a level: start it, its begin screen, cutting, units breaking lines, pause and
/// Back, the level-1 tutorial; then the rules those rest on.
/// </summary>
public class LevelJobsTests
{
    const string MENU = "click MenuScreen/AllState/CenterPoint/LevelContainer/ScrollContainer/";
    /// <summary>
    /// Ends with a slash so element names can be appended; the sub-screen check trims it off.
    /// </summary>
    const string BEGIN = "GameScreen/BeginSubScreen/";
    const string SHOP = "click SubScreens/ShopSubScreen/ShopScreen(Clone)/";
    /// <summary>
    /// A complete click command for the in-game pause button, not a path prefix like the other
    /// constants.
    /// </summary>
    const string PAUSE = "click GameScreen/PlayState/UpLeftContainer/PlayButton";

    /// <summary>
    /// A saved game that has reached this level, as after winning the ones before it.
    /// </summary>
    static void Reached(int level)
    {
        Play.Boot();
        // The save is changed after a first boot, and the second boot starts the game again with
        // that progress in place.
        Ref.storage.levelComplete = level;
        Play.Boot(restart: true);
    }

    /// <summary>
    /// From the menu: the location, then the level's plane (n-th in that location).
    /// </summary>
    static string Open(int level)
    {
        // Sixty levels per location, both counted from 1: level 1 gives location 1, plane 1 with
        // no "#" suffix; level 120 gives location 2 and plane 60, so "LocationPlace(Clone)#2" and
        // "LevelPlace(Clone)#60".
        int location = (level - 1) / 60 + 1, n = (level - 1) % 60 + 1;
        Play.Do("wait 7", MENU + "LocationPlace(Clone)" + (location > 1 ? "#" + location : ""), "wait 1",
            MENU + "LevelPlace(Clone)" + (n > 1 ? "#" + n : "") + "/LevelPlane(Clone)/Container", "wait 0.5");
        return Play.Screen();
    }

    /// <summary>
    /// Level 1 or 2 from the menu, its begin screen gone by itself.
    /// </summary>
    static void Playing(int level = 1)
    {
        Play.Boot();
        Open(level);
        // Three seconds lets the begin screen close by itself before the playing state is checked.
        Play.Do("wait 3");
        Assert.Contains("level " + level + ", playing", Play.Screen());
    }

    static string[] Map(string screen)
    {
        // Only lines exactly 128 characters long and made solely of grid characters count as field
        // rows, so other screen text is dropped; row 0 of the result is the top of the field.
        return screen.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length == 128 && Regex.IsMatch(l, "^[#.ASBa-z*]+$")).ToArray();
    }

    static int Count(string screen, char c)
    {
        return Map(screen).Sum(l => l.Count(x => x == c));
    }

    static int PixelsLeft(string screen)
    {
        // Reads the number from the "N pixels left" text; the full field is 9216 cells, 128
        // columns by 72 rows.
        return int.Parse(Regex.Match(screen, @"(\d+) pixels left").Groups[1].Value);
    }

    /// <summary>
    /// Holds a line across the middle of the field until a unit breaks it (it leaves the screen).
    /// </summary>
    static void HoldLineUntilBroken()
    {
        // A stroke from the left edge to the right edge at y 355, across the middle rows; the
        // finger stays down so the line stays open for units to hit.
        Play.Do("down 0 355", "move 1280 355");
        Assert.Contains("line 0 from", Play.Screen());
        for (int i = 0; i < 120 && Play.Screen().Contains("line 0 from"); i++) Play.Do("wait 0.25");
        Assert.DoesNotContain("line 0 from", Play.Screen());
        // The finger is lifted only after the break, so the stroke never completes as a cut.
        Play.Do("up");
    }

    static bool IsFingerShown()
    {
        return Play.Screen().Contains("shows Finger(Clone)");
    }

    // ---- Jobs ----

    [Fact]
    public void StartLevel_FromMenu_LoadsMainWithBeginScreenThenPlays()
    {
        Play.Boot();
        string screen = Open(1);
        Assert.Contains("scene Main", screen);
        // BEGIN without its trailing slash is the sub-screen's own path.
        Assert.Contains("sub-screen " + BEGIN.TrimEnd('/') + " (open)", screen);
        Assert.Contains("text " + BEGIN + "Number0/Text: 0", screen);
        Assert.Contains("text " + BEGIN + "Number1/Text: 1", screen);
        Assert.Contains("level 1, paused", screen);
        // Nothing is cut yet, so all 128 × 72 cells remain.
        Assert.Equal(9216, PixelsLeft(screen));

        Play.Do("wait 3");
        screen = Play.Screen();
        Assert.Contains("level 1, playing", screen);
        Assert.DoesNotContain("BeginSubScreen (open)", screen);
        Assert.Contains("time scale 1", screen);
        Play.NoErrors();
    }

    [Fact]
    public void BeginScreen_SelectBonusAndPlay_StartsWithIt()
    {
        Reached(3);
        string screen = Open(3);
        Assert.Contains("level 3, paused", screen);
        foreach (string id in new[] { "life", "armor", "slow" }) Assert.Contains("button " + BEGIN + "DownPoint/SelectBonus/" + id + "_Bonus/Button", screen);
        // Only the free grey line is owned: no picker.
        Assert.DoesNotContain("SelectLine", screen);

        Play.Do("click " + BEGIN + "DownPoint/SelectBonus/life_Bonus/Button", "wait 2");
        Assert.Contains("level 3, paused", Play.Screen());
        Play.Do("click " + BEGIN + "DownPoint/SelectBonus/PlayButton", "wait 3");
        screen = Play.Screen();
        Assert.Contains("level 3, playing", screen);
        Assert.Contains("bonuses: life", screen);
        Assert.DoesNotContain("BeginSubScreen (open)", screen);
        Play.NoErrors();
    }

    [Fact]
    public void BeginScreen_BackKey_StartsWithoutBonuses()
    {
        Reached(3);
        Open(3);
        Play.Do("click " + BEGIN + "DownPoint/SelectBonus/life_Bonus/Button", "wait 2", "back", "wait 3");
        string screen = Play.Screen();
        Assert.Contains("scene Main", screen);
        Assert.Contains("level 3, playing", screen);
        // An empty bonus list shows as "bonuses: " followed by the newline; carriage returns are
        // removed first so the check holds with either line ending.
        Assert.Contains("bonuses: \n", screen.Replace("\r", ""));
        Play.NoErrors();
    }

    [Fact]
    public void BeginScreen_ThreeOwnedLines_PickerChoosesTheLine()
    {
        Reached(3);
        // 30 crystals for money, then two colour lines for 10 crystals each: with grey, three lines.
        Billing.Store.MarkPaid("crystal1");
        string items = "Scroll/LevelContainer/Content/";
        Play.Do("click MenuScreen/AllState/DownLeftContainer/CrystalButton", "wait 1", SHOP + items + "ItemShopCrystal(Clone)#2/crystal1Button",
            SHOP + items + "ItemShop(Clone)#4/lineREDButton", SHOP + items + "ItemShop(Clone)#5/lineYELLOWButton", SHOP + "BackShopButton");
        Assert.Contains("TotalCrystalCounter/Text: 10", Play.Screen());
        string screen = Open(3);
        foreach (string line in new[] { "GRAY", "RED", "YELLOW" }) Assert.Contains("button " + BEGIN + "RightPoint/SelectLine/line" + line + "/Container/Button", screen);
        Assert.DoesNotContain("SelectLine/lineBLUE", screen);

        Play.Do("click " + BEGIN + "RightPoint/SelectLine/lineRED/Container/Button", "wait 2", "click " + BEGIN + "DownPoint/SelectBonus/PlayButton", "wait 3");
        Assert.Contains("level 3, playing", Play.Screen());
        // The picked line is held by the running level and also stored under the "selectLine"
        // preference.
        Assert.Equal(Labels.TypeLine.RED, Ref.level.selectLine);
        Assert.Equal((int)Labels.TypeLine.RED, PlayerPrefs.GetInt("selectLine", 0));
        Play.NoErrors();
    }

    [Fact]
    public void CutLine_RemovesPixels_UpdatesProgressAndScore()
    {
        Playing();
        string before = Play.Screen();
        Assert.Contains("ScoreCounter/Text: 0000", before);
        Assert.Contains("cut 0% of the goal", before);
        // Across the top-left corner, edge to edge: the corner is cut off.
        Play.Do("down 0 480", "move 240 720", "up", "wait 4");
        string after = Play.Screen();
        // The margin of 200 sits below that triangle's size; the screen text is passed as the
        // failure message.
        Assert.True(PixelsLeft(after) < 9216 - 200, after);
        // Top-left cell is cut ('.') while the opposite bottom-right cell is still filled ('#').
        Assert.Equal('.', Map(after)[0][0]);
        Assert.Equal('#', Map(after)[71][127]);
        Assert.DoesNotContain("ScoreCounter/Text: 0000", after);
        Assert.Matches(@"cut [1-9]\d*% of the goal", after);
        Play.NoErrors();
    }

    [Fact]
    public void UnitBreaksLine_WithoutLives_FailScreenShows()
    {
        Playing();
        HoldLineUntilBroken();
        Play.Do("wait 2");
        string screen = Play.Screen();
        Assert.Contains("sub-screen GameScreen/FailSubScreen (open)", screen);
        Assert.Contains("button GameScreen/FailSubScreen/FailScreen(Clone)/RestartLevel2Button", screen);
        Assert.Contains("button GameScreen/FailSubScreen/FailScreen(Clone)/BackMenu2Button", screen);
        // A time scale of 0 shows the game is stopped behind the fail screen.
        Assert.Contains("time scale 0", screen);
        Play.NoErrors();
    }

    [Fact]
    public void PauseResume_BackPausesThenGoesToMenu()
    {
        Playing();
        Play.Do(PAUSE, "wait 0.5");
        string screen = Play.Screen();
        Assert.Contains("time scale 0", screen);
        Assert.Contains("level 1, paused", screen);
        Assert.Contains("button GameScreen/PauseState/PlayButton", screen);
        Assert.DoesNotContain("GameScreen/PlayState/", screen);

        Play.Do("click GameScreen/PauseState/PlayButton", "wait 0.5");
        screen = Play.Screen();
        Assert.Contains("time scale 1", screen);
        Assert.Contains("level 1, playing", screen);
        Assert.DoesNotContain("GameScreen/PauseState/", screen);

        // The first Back from playing only pauses; the second Back, from the pause state, leaves
        // for the menu.
        Play.Do("back", "wait 0.5");
        screen = Play.Screen();
        Assert.Contains("level 1, paused", screen);
        Assert.Contains("button GameScreen/PauseState/PlayButton", screen);

        Play.Do("back", "wait 2");
        screen = Play.Screen();
        Assert.Contains("scene Menu", screen);
        Assert.Contains("time scale 1", screen);
        Play.NoErrors();
    }

    [Fact]
    public void AppPause_OpensThePauseStateAndSavesTheStartBonusTimers()
    {
        Reached(3);
        Open(3);
        Play.Do("click " + BEGIN + "DownPoint/SelectBonus/life_Bonus/Button", "wait 2", "click " + BEGIN + "DownPoint/SelectBonus/PlayButton", "wait 3");
        Play.Do("pause");
        Assert.Contains("level 3, paused", Play.Screen());
        // A nonzero tick count shows the life bonus's timer was saved when the app paused.
        Assert.NotEqual(0, Ref.storage.GetTimeBonus().First(b => b.id == "life").utcTicks);
        Play.Do("resume", "click GameScreen/PauseState/PlayButton", "wait 0.5");
        Assert.Contains("level 3, playing", Play.Screen());
        Play.NoErrors();
    }

    [Fact]
    public void TwoFingersDrawTwoLinesOnlyWithMultiline()
    {
        // Each pass boots afresh; only the multiline pass buys the item and restarts, so the
        // second finger's line must appear in that pass alone.
        foreach (bool isMultiline in new[] { true, false })
        {
            Play.Boot();
            if (isMultiline)
            {
                Ref.iap.BuyItem(ShopManager.ITEM_MULTILINE);
                Play.Boot(restart: true);
            }
            Open(1);
            Play.Do("wait 3", "down 2 300 0", "down 2 500 1");
            string screen = Play.Screen();
            Assert.Contains("line 0 from", screen);
            Assert.Equal(isMultiline, screen.Contains("line 1 from"));
            // Both fingers are released so no touch is left down for the next pass.
            Play.Do("up 1", "up 0");
        }
    }

    [Fact]
    public void DebugFpsButtonReloadsTheLevel()
    {
        Playing();
        Play.Do("down 0 480", "move 240 720", "up", "wait 3");
        // The cut must have removed something, so the later check for 0% proves the level was
        // reloaded.
        Assert.True(PixelsLeft(Play.Screen()) < 9216);
        Assert.Contains("gui button fps: ", Play.Screen());
        Play.Do("click fps", "wait 8");
        Assert.Contains("level 1, playing, cut 0%", Play.Screen());
        Play.NoErrors();
    }

    [Fact]
    public void Tutorial_Level1_FingerDragsUntilTheFirstCut()
    {
        Playing();
        bool isShown = false;
        for (int i = 0; i < 32 && !isShown; i++)
        {
            Play.Do("wait 0.25");
            isShown = IsFingerShown();
        }
        Assert.True(isShown);

        Play.Do("down 0 480", "move 240 720", "up", "wait 1");
        // 1% of 9216 is about 92 cells, so the first cut must remove more than that for the
        // tutorial to count it.
        Assert.True(PixelsLeft(Play.Screen()) < 9216 * 0.99f);
        // The shown drag finishes; no new one starts.
        Play.Do("wait 6");
        for (int i = 0; i < 20; i++)
        {
            Play.Do("wait 0.5");
            Assert.False(IsFingerShown());
        }
        Play.NoErrors();
    }

    // ---- Rules ----

    [Fact]
    public void Tutorial_CutBelowOnePercent_KeepsShowingTheFinger()
    {
        Playing();
        Play.Do("down 0 650", "move 100 720", "up", "wait 7");
        // A small corner cut under 1% of the field leaves the tutorial still waiting for a first
        // cut.
        Assert.True(PixelsLeft(Play.Screen()) > 9216 * 0.99f);
        bool isShown = false;
        // Gives the finger up to 40 × 0.25 s = 10 s to appear again.
        for (int i = 0; i < 40 && !isShown; i++)
        {
            Play.Do("wait 0.25");
            isShown = IsFingerShown();
        }
        Assert.True(isShown);
    }

    [Fact]
    public void Touch_OnFilledCell_StartsTheLineAtTheNearestFreeCellWithinReach()
    {
        Playing();
        // The middle of the full field is out of a finger's reach of any free cell: no line.
        Play.Do("down 640 360");
        Assert.DoesNotContain("line 0", Play.Screen());
        Play.Do("up", "down 640 650");
        // Near the top: the top rim is nearest (row 72, world y 365).
        Assert.Matches(@"line 0 from \(5\.0, 365\.0\)", Play.Screen());
        // A line ending inside the field cuts nothing: its end also moves to a free cell, here
        // the start itself.
        Play.Do("up", "wait 1");
        Assert.Equal(9216, PixelsLeft(Play.Screen()));
    }

    [Fact]
    public void StartBonus_OnceUsed_IsRechargingOnTheNextStart()
    {
        Reached(3);
        Open(3);
        Play.Do("click " + BEGIN + "DownPoint/SelectBonus/life_Bonus/Button", "wait 2", "click " + BEGIN + "DownPoint/SelectBonus/PlayButton", "wait 3");
        Assert.Contains("bonuses: life", Play.Screen());
        // Restart from the pause panel: the life slot counts down from 5 minutes and cannot be taken.
        Play.Do(PAUSE, "wait 0.5", "click GameScreen/PauseState/RestartButton", "wait 2");
        string screen = Play.Screen();
        // The timer reads 04:xx or 05:xx, since only a few seconds of the 5 minutes have passed.
        Assert.Matches(@"life_Bonus/BackgroundClose/Time: 0[45]:\d\d", screen);
        // Armor was not used, so its slot has no countdown and can still be taken.
        Assert.DoesNotContain("armor_Bonus/BackgroundClose/Time", screen);
        Play.Do("click " + BEGIN + "DownPoint/SelectBonus/life_Bonus/Button", "click " + BEGIN + "DownPoint/SelectBonus/armor_Bonus/Button", "wait 2",
            "click " + BEGIN + "DownPoint/SelectBonus/PlayButton", "wait 3");
        // Clicking the recharging life slot adds nothing, so armor is the only bonus the level
        // starts with.
        Assert.Contains("bonuses: armor\n", Play.Screen().Replace("\r", ""));
    }

    [Fact]
    public void BrokenLines_SpendRedLineThenLifeBonus_ThenFail()
    {
        Reached(3);
        // 10 crystals for money buy the red line; with grey that is two lines: red is taken
        // without a picker.
        Billing.Store.MarkPaid("crystal0");
        string items = "Scroll/LevelContainer/Content/";
        Play.Do("click MenuScreen/AllState/DownLeftContainer/CrystalButton", "wait 1", SHOP + items + "ItemShopCrystal(Clone)/crystal0Button",
            SHOP + items + "ItemShop(Clone)#4/lineREDButton", SHOP + "BackShopButton");
        Assert.DoesNotContain("SelectLine", Open(3));
        Play.Do("click " + BEGIN + "DownPoint/SelectBonus/life_Bonus/Button", "wait 2", "click " + BEGIN + "DownPoint/SelectBonus/PlayButton", "wait 3");
        Assert.Equal(Labels.TypeLine.RED, Ref.level.selectLine);
        Assert.Contains("bonuses: life", Play.Screen());

        // The first break spends the red line; the life bonus is still listed after it.
        HoldLineUntilBroken();
        Play.Do("wait 2");
        Assert.Contains("bonuses: life", Play.Screen());
        // The second break spends the life bonus; the level goes on without a fail screen.
        HoldLineUntilBroken();
        Play.Do("wait 2");
        string screen = Play.Screen();
        Assert.Contains("level 3, playing", screen);
        Assert.DoesNotContain("bonuses: life", screen);
        Assert.DoesNotContain("FailSubScreen (open)", screen);
        // With neither an extra line nor a life left, the third break ends in the fail screen.
        HoldLineUntilBroken();
        Play.Do("wait 2");
        Assert.Contains("FailSubScreen (open)", Play.Screen());
    }

    [Fact]
    public void StrongPixels_StopTheCut_AndBreakApart()
    {
        // Strong pixels come from level 120 on; units at half speed seldom catch the line.
        Reached(120);
        Open(120);
        Play.Do("click " + BEGIN + "DownPoint/SelectBonus/slow_Bonus/Button", "wait 2", "click " + BEGIN + "DownPoint/SelectBonus/PlayButton", "wait 3");
        string before = Play.Screen();
        Assert.Contains("level 120, playing", before);
        string[] map = Map(before);
        int strong = Count(before, 'S');
        // Edge to edge through a strong pixel, along a column or row with no unit near it and no armor on it.
        System.Func<int, int, int, char[]> near = (c, r, d) => map.Where((l, y) => r < 0 || System.Math.Abs(y - r) <= d)
            .SelectMany(l => l.Where((ch, x) => c < 0 || System.Math.Abs(x - c) <= d)).ToArray();
        // Clear means no unit character (lowercase or '*') within four cells of the line, and no
        // 'A' cell on the line itself.
        System.Func<int, int, bool> isClear = (c, r) => !near(c, r, 4).Any(ch => char.IsLower(ch) || ch == '*') && !near(c, r, 0).Contains('A');
        var cells = Enumerable.Range(0, 72).SelectMany(r => Enumerable.Range(0, 128).Where(c => map[r][c] == 'S').Select(c => new { r, c }));
        // First strong cell whose whole column is clear; the row search below is the fallback.
        var column = cells.FirstOrDefault(p => isClear(p.c, -1));
        var row = cells.FirstOrDefault(p => isClear(-1, p.r));
        // A column stroke runs from the bottom edge (y 0) to the top edge (y 720) through the cell
        // centre, e.g. column 12 at x 125.
        if (column != null) Play.Do("down " + (column.c * 10 + 5) + " 0", "move " + (column.c * 10 + 5) + " 720", "up", "wait 3");
        else Play.Do("down 0 " + ((71 - row.r) * 10 + 5), "move 1280 " + ((71 - row.r) * 10 + 5), "up", "wait 3");
        string after = Play.Screen();
        // The strong pixel stops the cut so no cells fall away, yet some strong pixels are broken
        // apart by it.
        Assert.Equal(PixelsLeft(before), PixelsLeft(after));
        Assert.True(Count(after, 'S') < strong, after);
    }
}
