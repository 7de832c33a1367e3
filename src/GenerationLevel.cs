using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EnemyType = Labels.EnemyDetail.Type;

/// <summary>
/// Places the units of a level on the field. Every choice comes from the Random of the setting,
/// which is seeded per level, so a level always gets the same units.
/// </summary>
public static class GenerationLevel
{
    public struct UnitGeneration
    {
        public Labels.EnemyDetail unit;
        public IntVector2 gridPos;
    }

    public class GenerationUnitSetting
    {
        public GridLevel.GridPixel[,] grid;
        public System.Random rand;
        /// <summary>
        /// The kinds allowed, already filtered by the caller.
        /// </summary>
        public Labels.EnemyDetail[] units;
        /// <summary>
        /// Cells kept between castles.
        /// </summary>
        public int minDistanceCastle;
        /// <summary>
        /// Cells out along the four axes that must hold pixels around a castle.
        /// </summary>
        public int sizeCrossCastle;
        /// <summary>
        /// How many unit groups (EnemyDetail.group) the level mixes.
        /// </summary>
        public int groupMin;
        public int groupMax;
        /// <summary>
        /// Unit slots; each unit takes its slotUnitRequire (at least one).
        /// </summary>
        public int unitMax;
        /// <summary>
        /// Difficulty budget; each unit takes its difficult.
        /// </summary>
        public float summaryDifficult;
        /// <summary>
        /// Pick weight is difficult^(difficultCurve - 1): above 1 favours harder units, 1 is even.
        /// </summary>
        public float difficultCurve;
        /// <summary>
        /// Question blocks to place.
        /// </summary>
        public int qblock;
    }

    private static readonly IntVector2[] SIDES = { new IntVector2(-1, 0), new IntVector2(1, 0), new IntVector2(0, -1), new IntVector2(0, 1) };

    /// <summary>
    /// One standing star and the question blocks are placed outside the budgets; then ordinary units
    /// of a few groups are picked while slots and difficulty last. The moving star is left to the
    /// caller. Each unit gets its own cell holding a pixel that is not armor.
    /// </summary>
    public static UnitGeneration[] GenerationUnit(GenerationUnitSetting s)
    {
        List<UnitGeneration> result = new List<UnitGeneration>();
        List<IntVector2> free = new List<IntVector2>();
        foreach (GridLevel.GridPixel pixel in s.grid)
        {
            if (pixel.isExists && !pixel.isArmor)
            {
                free.Add(pixel.pos);
            }
        }

        Labels.EnemyDetail star = s.units.FirstOrDefault(x => x.type == EnemyType.STAR_STAND);
        if (star != null)
        {
            _Place(s, result, free, star, free);
        }
        Labels.EnemyDetail[] qblocks = s.units.Where(x => x.type == EnemyType.QBLOCK).ToArray();
        for (int i = 0; i < s.qblock && qblocks.Length > 0; i++)
        {
            _Place(s, result, free, qblocks[s.rand.Next(qblocks.Length)], free);
        }

        Labels.EnemyDetail[] ordinary = s.units.Where(x => x.type != EnemyType.STAR_STAND && x.type != EnemyType.STAR_MOVE && x.type != EnemyType.QBLOCK).ToArray();
        int[] groups = ordinary.Select(x => x.group).Distinct().OrderBy(x => s.rand.Next()).ToArray();
        int[] useGroups = groups.Take(Mathf.Clamp(s.rand.Next(s.groupMin, s.groupMax + 1), 1, groups.Length)).ToArray();
        List<Labels.EnemyDetail> candidates = ordinary.Where(x => useGroups.Contains(x.group)).ToList();
        int slots = 0;
        float difficult = 0;
        while (true)
        {
            List<Labels.EnemyDetail> fit = candidates.Where(x => slots + _Slots(x) <= s.unitMax && difficult + x.difficult <= s.summaryDifficult).ToList();
            if (fit.Count == 0)
            {
                break;
            }
            Labels.EnemyDetail unit = _PickWeighted(s, fit);
            List<IntVector2> cells = unit.type == EnemyType.CASTLE ? free.Where(x => _IsCastleCell(s, result, x)).ToList() : free;
            if (_Place(s, result, free, unit, cells))
            {
                slots += _Slots(unit);
                difficult += unit.difficult;
            }
            else
            {
                // No cell is left for this kind.
                candidates.Remove(unit);
            }
        }
        return result.ToArray();
    }

    private static bool _Place(GenerationUnitSetting s, List<UnitGeneration> result, List<IntVector2> free, Labels.EnemyDetail unit, List<IntVector2> cells)
    {
        if (cells.Count == 0)
        {
            return false;
        }
        IntVector2 cell = cells[s.rand.Next(cells.Count)];
        free.Remove(cell);
        result.Add(new UnitGeneration { unit = unit, gridPos = cell });
        return true;
    }

    private static int _Slots(Labels.EnemyDetail unit)
    {
        return Mathf.Max(unit.slotUnitRequire, 1);
    }

    private static Labels.EnemyDetail _PickWeighted(GenerationUnitSetting s, List<Labels.EnemyDetail> units)
    {
        float[] weights = units.Select(x => Mathf.Pow(Mathf.Max(x.difficult, 1f), s.difficultCurve - 1f)).ToArray();
        double roll = s.rand.NextDouble() * weights.Sum();
        for (int i = 0; i < units.Count - 1; i++)
        {
            roll -= weights[i];
            if (roll < 0)
            {
                return units[i];
            }
        }
        return units[units.Count - 1];
    }

    /// <summary>
    /// Pixels without armor along the four axes up to sizeCrossCastle, and no other castle closer
    /// than minDistanceCastle.
    /// </summary>
    private static bool _IsCastleCell(GenerationUnitSetting s, List<UnitGeneration> result, IntVector2 cell)
    {
        for (int i = 1; i <= s.sizeCrossCastle; i++)
        {
            foreach (IntVector2 side in SIDES)
            {
                IntVector2 c = cell + side * i;
                if (c.x < 0 || c.y < 0 || c.x >= s.grid.GetLength(0) || c.y >= s.grid.GetLength(1) || !s.grid[c.x, c.y].isExists || s.grid[c.x, c.y].isArmor)
                {
                    return false;
                }
            }
        }
        return result.All(x => x.unit.type != EnemyType.CASTLE || (x.gridPos - cell).magnitude >= s.minDistanceCastle);
    }
}
