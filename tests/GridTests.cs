using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the level rests on: cuts and islands, armor and strong pixels, the win share, the
/// field's edges and coordinates, unit bounces and deaths, and seeded unit placement.
/// The screen is 1280x720 and the field covers it in 10-pixel cells, so cell (x, y) lies under
/// screen pixels 10x..10x+9, 10y..10y+9.
/// </summary>
public class GridTests
{
    const string PLAY = "click GameScreen/BeginSubScreen/DownPoint/SelectBonus/PlayButton";

    static GridLevel grid
    {
        get { return Ref.gridLevel; }
    }

    /// <summary>
    /// Loads the level as the menu does; it waits on the begin screen, paused.
    /// </summary>
    static void LoadLevel(int level)
    {
        AppManager.LoadGame(level);
        Play.Do("wait 3");
    }

    static void LoadPaused(int level)
    {
        AppManager.LoadGame(level);
        Play.Do("wait 0.5");
    }

    /// <summary>
    /// Boots, loads the level and starts play. Units of the kinds not kept are removed
    /// first, so that no moving unit breaks a test's line.
    /// </summary>
    static void StartLevel(int level, params System.Type[] keep)
    {
        Play.Boot();
        LoadLevel(level);
        Play.Do(PLAY, "wait 3");
        foreach (Enemy e in Enemy.enemyInsts.Where(e => !keep.Contains(e.GetType())).ToList())
        {
            Object.Destroy(e.gameObject);
        }
        Play.Do("wait 0.1");
        Assert.True(Ref.level.isPlay);
    }

    /// <summary>
    /// A finger drawn from one screen point to another; touches on pixels move to the nearest
    /// free cell, so a line from row 0 to row 71 runs from the rim below to the rim above.
    /// </summary>
    static void Line(float x0, float y0, float x1, float y1)
    {
        Play.Do(string.Format(CultureInfo.InvariantCulture, "down {0} {1}", x0, y0),
            string.Format(CultureInfo.InvariantCulture, "move {0} {1}", x1, y1), "up");
    }

    /// <summary>
    /// A vertical line through column x, bottom to top.
    /// </summary>
    static void CutColumn(int x)
    {
        Line(x * 10 + 5, 1, x * 10 + 5, 719);
    }

    static bool[] Column(int x)
    {
        return Enumerable.Range(0, 72).Select(y => grid.GetPixel(new IntVector2(x, y)).isExists).ToArray();
    }

    static bool IsColumnEmpty(int x)
    {
        return Column(x).All(e => !e);
    }

    static bool IsColumnFull(int x)
    {
        return Column(x).All(e => e);
    }

    static IntVector2 Cell(Component c)
    {
        return grid.GetLocalByGlobal(c.transform.position);
    }

    [Fact]
    public void Cut_RemovesLineAndSmallerIsland_UnitThereDiesBouncerStays()
    {
        StartLevel(3, typeof(SimpleEnemy), typeof(PingPongEnemy));
        Assert.Equal(128 * 72, grid.pixelCounter);
        // Keep the bouncer furthest right; the island left of column 30 holds a standing unit.
        Enemy bouncer = Enemy.enemyInsts.OfType<PingPongEnemy>().OrderBy(e => e.transform.position.x).Last();
        foreach (PingPongEnemy p in Enemy.enemyInsts.OfType<PingPongEnemy>().Where(p => p != bouncer).ToList())
        {
            Object.Destroy(p.gameObject);
        }
        List<SimpleEnemy> left = Enemy.enemyInsts.OfType<SimpleEnemy>().Where(e => Cell(e).x < 30).ToList();
        List<SimpleEnemy> right = Enemy.enemyInsts.OfType<SimpleEnemy>().Where(e => Cell(e).x > 30).ToList();
        Assert.NotEmpty(left);
        Assert.True(Cell(bouncer).x > 60);

        CutColumn(30);
        Play.Do("wait 5");

        // The line's cells and the smaller side went; the larger side stays whole.
        Assert.True(Enumerable.Range(0, 31).All(IsColumnEmpty));
        Assert.True(Enumerable.Range(31, 97).All(IsColumnFull));
        Assert.Equal(97 * 72, grid.pixelCounter);
        Assert.Single(grid.GetZones());
        // A unit left with no pixel around dies; one on the kept side lives.
        Assert.True(left.All(e => e == null));
        Assert.True(right.All(e => e != null && Enemy.enemyInsts.Contains(e)));

        // The bouncer turns back at the cut edge (and the field's rim) and never leaves the pixels.
        bool isAtEdge = false, isBack = false;
        for (int i = 0; i < 300; i++)
        {
            Play.Do("wait 0.1");
            Assert.True(bouncer != null);
            IntVector2 cell = Cell(bouncer);
            Assert.True(cell.x >= 30 && cell.x <= 128 && cell.y >= -1 && cell.y <= 72, "left the field at " + cell.x + "," + cell.y);
            isAtEdge |= cell.x <= 33;
            isBack |= isAtEdge && cell.x >= 50;
        }
        Assert.True(isBack);
        Assert.True(grid.GetPixel(Cell(bouncer)).isExists);
        Play.NoErrors();
    }

    [Fact]
    public void MovingStar_IsCollectedWhenNoActiveUnitIsLeftToFollow()
    {
        StartLevel(3, typeof(SimpleEnemy));
        SnapEnemy star = (SnapEnemy)Object.FindObjectOfType(typeof(SnapEnemy));
        Assert.NotNull(star);
        foreach (Enemy e in Enemy.enemyInsts.ToList()) e.gameObject.SetActive(false);
        Play.Do("wait 0.5");
        Assert.True(star == null);
        Assert.True(Ref.level.GetStar((int)Star.StarType.MOVE));
        Play.NoErrors();
    }

    [Fact]
    public void Cut_DiagonalLineSplitsSideConnectedZones()
    {
        StartLevel(3, typeof(SimpleEnemy));
        // From the rim below column 30 up 73 cells at 45 degrees: the line steps diagonally, so
        // the two sides touch only at corners.
        Line(305, 1, 1035, 719);
        Play.Do("wait 8");

        List<List<IntVector2>> zones = grid.GetZones();
        Assert.Single(zones);
        // The line holds the cells with x - y = 31; below-right of it is the smaller side.
        Assert.True(grid.GetPixel(new IntVector2(0, 71)).isExists);
        Assert.True(grid.GetPixel(new IntVector2(60, 40)).isExists);
        Assert.False(grid.GetPixel(new IntVector2(60, 20)).isExists);
        Assert.False(grid.GetPixel(new IntVector2(127, 0)).isExists);
        Assert.Equal(zones[0].Count, grid.pixelCounter);
        Assert.True(zones[0].All(c => c.x - c.y < 31));
        Assert.True(zones[0].Count(c => c.x - c.y == 30) == 72);
        Play.NoErrors();
    }

    [Fact]
    public void Cut_MadeWhileAnIslandIsStillRemoved_TakesOnlyWhatItSplitsOff()
    {
        StartLevel(3);
        // Columns 71-127 go 10 pixels a frame; at once a line from the left rim to that cut
        // splits columns 0-69 at row 36.
        CutColumn(70);
        Line(2, 365, 695, 365);
        Play.Do("wait 8");
        Assert.Equal(70 * 36, grid.pixelCounter);
        Assert.Single(grid.GetZones());
        Assert.False(Ref.level.isWinGame);
        Play.NoErrors();
    }

    [Fact]
    public void Map_ArmorAndBuildPatchesFromTheirLevels_ArmorStopsACutUntilTheArmorBonus()
    {
        System.Func<System.Func<GridLevel.GridPixel, bool>, List<IntVector2>> cells = k => grid.getNativeGrid.Cast<GridLevel.GridPixel>().Where(k).Select(p => p.pos).ToList();
        Play.Boot();
        LoadPaused(4);
        Assert.Empty(cells(p => p.isArmor || p.isBuild));
        LoadPaused(5);
        Assert.NotEmpty(cells(p => p.isArmor));
        Assert.Empty(cells(p => p.isBuild));

        StartLevel(10);
        Assert.NotEmpty(cells(p => p.isBuild));
        // Not on the field's side column, which a line along the rim would pass by.
        IntVector2 armor = cells(p => p.isArmor).First(c => c.x > 0 && c.x < 127);
        int all = grid.pixelCounter;
        CutColumn(armor.x);
        Play.Do("wait 1");
        Assert.Equal(all, grid.pixelCounter);

        Ref.level.AddActiveBonus("armor", Vector2.zero);
        CutColumn(armor.x);
        Play.Do("wait 0.2");
        Assert.False(grid.GetPixel(armor).isExists);
        Assert.False(Ref.level.IsActiveBonus("armor"));
        Play.NoErrors();
    }

    [Fact]
    public void Cut_StoppedByArmorAndStrongPixels()
    {
        // Strong patches appear from this level on, where the map puts them (armor patches too);
        // armor is also what a worm lays.
        StartLevel(Labels.levelStartShowStrongPixel);
        List<IntVector2> strongs = grid.getNativeGrid.Cast<GridLevel.GridPixel>().Where(p => p.isStrong).Select(p => p.pos).ToList();
        Assert.NotEmpty(strongs);
        // A column whose strong cells are all of one patch, and a column far from every patch.
        List<IntVector2> patch = null;
        int strongX = strongs.Select(c => c.x).First(x =>
        {
            patch = grid.GetZoneByCondition(p => p.isStrong, strongs.First(c => c.x == x), int.MaxValue);
            return strongs.Where(c => c.x == x).All(patch.Contains) && Enumerable.Range(0, 72).All(y => !grid.GetPixel(new IntVector2(x, y)).isArmor);
        });
        int armorX = Enumerable.Range(10, 108).First(x => strongs.All(c => Mathf.Abs(c.x - x) > 3) && Mathf.Abs(x - strongX) > 10);
        IntVector2 armor = new IntVector2(armorX, 40);
        grid.SetPixelToArmor(armor);
        int all = grid.pixelCounter;

        CutColumn(armorX);
        Play.Do("wait 1");
        Assert.Equal(all, grid.pixelCounter);
        Assert.True(grid.GetPixel(armor).isArmor);

        CutColumn(strongX);
        Play.Do("wait 0.1");
        Assert.Equal(all, grid.pixelCounter);
        // The hit patch softens ring by ring and stays on the field.
        Play.Do("wait 5");
        Assert.True(patch.All(c => grid.GetPixel(c).isExists && !grid.GetPixel(c).isStrong));
        Assert.Equal(all, grid.pixelCounter);

        // Once soft, the same line cuts.
        CutColumn(strongX);
        Play.Do("wait 0.2");
        Assert.False(grid.GetPixel(patch.First(c => c.x == strongX)).isExists);
        Play.NoErrors();
    }

    [Fact]
    public void FillFactor_LevelWonOnceTheBarPassesTheWinShare()
    {
        StartLevel(3);
        Assert.Equal(1f, grid.fillFactor);
        // Each cut keeps the larger side: columns 0-63, then 31-63, 31-47, and 31-46.
        foreach (int x in new[] { 64, 30, 48, 47 })
        {
            CutColumn(x);
            Play.Do("wait 8");
        }
        Assert.Equal(16 * 72, grid.pixelCounter);
        Assert.Equal(16 * 72 / 9216f, grid.fillFactor, 5);
        // 87.5% cut is 97% of the 0.9 goal; the bar counts as full only above 98%.
        Assert.False(Ref.level.isWinGame);
        Assert.Contains("cut 97% of the goal", Play.Screen());

        CutColumn(46);
        Play.Do("wait 3");
        Assert.Equal(15 * 72, grid.pixelCounter);
        Assert.True(Ref.level.isWinGame);
        Play.NoErrors();
    }

    [Fact]
    public void Grid_OffGridCellsAreEmptyAndWorldGridConversionRoundTrips()
    {
        Play.Boot();
        LoadLevel(3);
        int w = grid.getNativeGrid.GetLength(0), h = grid.getNativeGrid.GetLength(1);
        Assert.Equal(128, w);
        Assert.Equal(72, h);
        foreach (IntVector2 off in new[] { new IntVector2(-1, 0), new IntVector2(0, -1), new IntVector2(w, 5), new IntVector2(5, h), new IntVector2(-20, -20), new IntVector2(w + 20, h + 20) })
        {
            GridLevel.GridPixel p = grid.GetPixel(off);
            Assert.True(p.pos == off);
            Assert.False(p.isExists || p.isArmor || p.isStrong || p.isBuild);
            Assert.False(grid.IsPixel(off));
        }
        // World to grid floors: a point just left of or below the field is off it.
        Rect view = Ref.levelCamera.view;
        Assert.False(grid.GetPixelByGlobal(new Vector2(view.xMin - 0.01f, 0)).isExists);
        Assert.False(grid.GetPixelByGlobal(new Vector2(0, view.yMin - 0.01f)).isExists);
        Assert.True(grid.GetPixelByGlobal(new Vector2(view.xMin + 0.01f, view.yMin + 0.01f)).isExists);
        for (int x = -2; x <= w + 1; x++)
        {
            for (int y = -2; y <= h + 1; y++)
            {
                IntVector2 cell = new IntVector2(x, y);
                Assert.True(grid.GetLocalByGlobal(grid.GetGlobalByLocal(cell)) == cell);
            }
        }
        // A touch lands on the cell drawn under it.
        Assert.True(grid.GetLocalByGlobal(Camera.main.ScreenToWorldPoint(new Vector3(1035, 719, 0))) == new IntVector2(103, 71));
        Play.NoErrors();
    }

    static List<string> Units()
    {
        // Read while the level is still paused, before any unit has moved.
        Assert.Equal(0f, Time.timeScale);
        // The moving star sits on a unit picked by the star's own random, not the level's.
        return Enemy.enemyInsts.Where(e => e.GetComponent<Star>() == null || e.GetComponent<Star>().type != Star.StarType.MOVE)
            .Select(e => e.GetType().Name + " " + Cell(e).x + "," + Cell(e).y).OrderBy(s => s).ToList();
    }

    [Fact]
    public void Generation_SameLevelGetsTheSameUnitsOnPixels()
    {
        Play.Boot();
        // A level before the first armor patches: the map is random per play, units avoid armor.
        LoadPaused(3);
        List<string> first = Units();
        Assert.NotEmpty(first);
        Assert.True(Enemy.enemyInsts.All(e => grid.GetPixel(Cell(e)).isExists && !grid.GetPixel(Cell(e)).isArmor));

        // Played again in the same run, then after a restart of the program.
        LoadPaused(3);
        Assert.Equal(first, Units());
        Play.Boot();
        LoadPaused(3);
        Assert.Equal(first, Units());

        LoadPaused(2);
        Assert.NotEqual(first, Units());
        Play.NoErrors();
    }
}
