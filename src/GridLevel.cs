using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level field: a grid of pixels that lines cut and units roam. Local cell (x, y) covers the
/// world square from origin + (x, y) * PIXEL_SIZE; cells outside the grid read as empty.
/// </summary>
public class GridLevel : MonoBehaviour
{
    /// <summary>
    /// Snapshot of one cell. A pixel is of one kind at most: normal, armor, strong or build.
    /// </summary>
    public struct GridPixel
    {
        public IntVector2 pos;
        public bool isExists;
        public bool isArmor;
        public bool isStrong;
        public bool isBuild;
    }

    public const int PIXEL_SIZE = 10;

    /// <summary>
    /// Unit places (kind, cell) for levels that are not generated: 0 and 1 fortresses, 2 a star.
    /// </summary>
    public List<Tuple<int, IntVector2>> anchor = new List<Tuple<int, IntVector2>>();

    private static readonly IntVector2[] SIDES = { new IntVector2(-1, 0), new IntVector2(1, 0), new IntVector2(0, -1), new IntVector2(0, 1) };

    private GridPixel[,] _grid;
    private Vector2 _origin;
    private int _pixelAllCounter;
    private int _pixelCounter;
    private bool _isCutSomePixel;

    /// <summary>
    /// First levels whose field holds armor and build patches, as the editor sets them.
    /// </summary>
    public int levelStartShowArmorPixel;
    public int levelStartShowBuildPixel;

    /// <summary>
    /// How far, in cells, a touch on a pixel may be moved to a free cell: a finger's reach.
    /// </summary>
    private const int NEAR_FREE_REACH = 8;

    private void Awake()
    {
        // The field fills the level view with normal pixels. From levelStartShowStrongPixel on,
        // the map generator adds one to three square patches of strong pixels, and likewise
        // armor and build patches from their first levels.
        Rect view = Ref.levelCamera.view;
        _origin = new Vector2(view.x, view.y);
        _grid = new GridPixel[Mathf.FloorToInt(view.width / PIXEL_SIZE), Mathf.FloorToInt(view.height / PIXEL_SIZE)];
        for (int x = 0; x < _grid.GetLength(0); x++)
        {
            for (int y = 0; y < _grid.GetLength(1); y++)
            {
                _grid[x, y] = new GridPixel { pos = new IntVector2(x, y), isExists = true };
            }
        }
        // The map's Random is taken once (on the blue line each access reseeds it), and only for a
        // level that gets patches.
        if (LevelManager.staticCurrentLevel >= Mathf.Min(Labels.levelStartShowStrongPixel, Mathf.Min(levelStartShowArmorPixel, levelStartShowBuildPixel)))
        {
            System.Random rand = Labels.randomMap;
            _AddPatches(rand, Labels.levelStartShowStrongPixel, new GridPixel { isExists = true, isStrong = true });
            _AddPatches(rand, levelStartShowArmorPixel, new GridPixel { isExists = true, isArmor = true });
            _AddPatches(rand, levelStartShowBuildPixel, new GridPixel { isExists = true, isBuild = true });
        }
        _pixelAllCounter = _pixelCounter = _grid.Length;
    }

    private void _AddPatches(System.Random rand, int levelStart, GridPixel kind)
    {
        if (LevelManager.staticCurrentLevel >= levelStart)
        {
            for (int i = rand.Next(1, 4); i > 0; i--)
            {
                int size = rand.Next(3, 7);
                int left = rand.Next(_grid.GetLength(0) - size);
                int bottom = rand.Next(_grid.GetLength(1) - size);
                for (int x = left; x < left + size; x++)
                {
                    for (int y = bottom; y < bottom + size; y++)
                    {
                        kind.pos = new IntVector2(x, y);
                        _grid[x, y] = kind;
                    }
                }
            }
        }
    }

    #region Grid and world

    public GridPixel GetPixel(IntVector2 local)
    {
        if (local.x >= 0 && local.y >= 0 && local.x < _grid.GetLength(0) && local.y < _grid.GetLength(1))
        {
            return _grid[local.x, local.y];
        }
        return new GridPixel { pos = local };
    }

    public GridPixel GetPixelByGlobal(Vector2 world)
    {
        return GetPixel(GetLocalByGlobal(world));
    }

    /// <summary>
    /// Floor, so points just left of or below the field fall on cell -1, off the grid.
    /// </summary>
    public IntVector2 GetLocalByGlobal(Vector2 world)
    {
        return new IntVector2(Mathf.FloorToInt((world.x - _origin.x) / PIXEL_SIZE), Mathf.FloorToInt((world.y - _origin.y) / PIXEL_SIZE));
    }

    /// <summary>
    /// Centre of the cell.
    /// </summary>
    public Vector2 GetGlobalByLocal(IntVector2 local)
    {
        return _origin + new Vector2(local.x + 0.5f, local.y + 0.5f) * PIXEL_SIZE;
    }

    public List<IntVector2> ConvertToGridPosition(List<Vector2> world)
    {
        return world.ConvertAll(GetLocalByGlobal);
    }

    public bool IsPixel(Vector2 world)
    {
        return GetPixelByGlobal(world).isExists;
    }

    public bool IsPixel(IntVector2 local)
    {
        return GetPixel(local).isExists;
    }

    /// <summary>
    /// A pixel on the open edge: one of its eight neighbours is empty or off the grid.
    /// </summary>
    public bool IsOpenDiagonalPixel(IntVector2 local)
    {
        if (IsPixel(local))
        {
            for (int x = -1; x <= 1; x++)
            {
                for (int y = -1; y <= 1; y++)
                {
                    if (!IsPixel(new IntVector2(local.x + x, local.y + y)))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// An empty cell, or a pixel on the open edge.
    /// </summary>
    public bool IsOpenDiagonalPixelExs(IntVector2 local)
    {
        return !IsPixel(local) || IsOpenDiagonalPixel(local);
    }

    /// <summary>
    /// The nearest cell holding no pixel within a finger's reach. The ring just outside the grid
    /// counts as free, so a full field can be cut from its rim.
    /// </summary>
    public bool GetNearFreePixel(Vector2 world, out Vector2 freeWorld)
    {
        IntVector2 local = GetLocalByGlobal(world);
        IntVector2 free = local;
        int minDistance = int.MaxValue;
        for (int x = Mathf.Max(local.x - NEAR_FREE_REACH, -1); x <= Mathf.Min(local.x + NEAR_FREE_REACH, _grid.GetLength(0)); x++)
        {
            for (int y = Mathf.Max(local.y - NEAR_FREE_REACH, -1); y <= Mathf.Min(local.y + NEAR_FREE_REACH, _grid.GetLength(1)); y++)
            {
                int distance = (x - local.x) * (x - local.x) + (y - local.y) * (y - local.y);
                if (distance < minDistance && !IsPixel(new IntVector2(x, y)))
                {
                    minDistance = distance;
                    free = new IntVector2(x, y);
                }
            }
        }
        freeWorld = GetGlobalByLocal(free);
        return minDistance != int.MaxValue;
    }

    /// <summary>
    /// The side neighbours that lie inside the grid.
    /// </summary>
    public List<IntVector2> GetNear(IntVector2 local)
    {
        List<IntVector2> near = new List<IntVector2>(4);
        foreach (IntVector2 side in SIDES)
        {
            IntVector2 cell = local + side;
            if (cell.x >= 0 && cell.y >= 0 && cell.x < _grid.GetLength(0) && cell.y < _grid.GetLength(1))
            {
                near.Add(cell);
            }
        }
        return near;
    }

    #endregion

    #region Zones

    /// <summary>
    /// Breadth-first fill over side neighbours that pass the condition, start first, at most max cells.
    /// </summary>
    public List<IntVector2> GetZoneByCondition(System.Func<GridPixel, bool> condition, IntVector2 start, int max)
    {
        List<IntVector2> zone = new List<IntVector2> { start };
        HashSet<IntVector2> seen = new HashSet<IntVector2> { start };
        for (int i = 0; i < zone.Count && zone.Count < max; i++)
        {
            foreach (IntVector2 cell in GetNear(zone[i]))
            {
                if (zone.Count < max && condition(_grid[cell.x, cell.y]) && seen.Add(cell))
                {
                    zone.Add(cell);
                }
            }
        }
        return zone;
    }

    /// <summary>
    /// Islands of pixels of any kind, side-connected, as fresh lists.
    /// </summary>
    public List<List<IntVector2>> GetZones()
    {
        return _GetZones(p => p.isExists);
    }

    /// <summary>
    /// Side-connected groups of empty cells inside the grid, as fresh lists.
    /// </summary>
    public List<List<IntVector2>> GetEmptyZones()
    {
        return _GetZones(p => !p.isExists);
    }

    private List<List<IntVector2>> _GetZones(System.Func<GridPixel, bool> condition)
    {
        List<List<IntVector2>> zones = new List<List<IntVector2>>();
        bool[,] isInZone = new bool[_grid.GetLength(0), _grid.GetLength(1)];
        foreach (GridPixel pixel in _grid)
        {
            if (!isInZone[pixel.pos.x, pixel.pos.y] && condition(pixel))
            {
                List<IntVector2> zone = GetZoneByCondition(condition, pixel.pos, int.MaxValue);
                foreach (IntVector2 cell in zone)
                {
                    isInZone[cell.x, cell.y] = true;
                }
                zones.Add(zone);
            }
        }
        return zones;
    }

    /// <summary>
    /// The first armor pixel along the cells, else a pixel with every flag off.
    /// </summary>
    public GridPixel GetArmor(List<IntVector2> cells)
    {
        foreach (IntVector2 cell in cells)
        {
            if (GetPixel(cell).isArmor)
            {
                return GetPixel(cell);
            }
        }
        return new GridPixel();
    }

    /// <summary>
    /// The first armor or strong pixel along the cells, else a pixel with every flag off.
    /// </summary>
    public GridPixel GetArmorOrStrong(List<IntVector2> cells)
    {
        foreach (IntVector2 cell in cells)
        {
            if (GetPixel(cell).isArmor || GetPixel(cell).isStrong)
            {
                return GetPixel(cell);
            }
        }
        return new GridPixel();
    }

    #endregion

    #region Changes

    /// <summary>
    /// Empties every listed cell that holds a pixel and hands back a pooled sprite for each, placed
    /// and coloured like it. Off-grid, empty and repeated cells are skipped.
    /// </summary>
    public List<tk2dSprite> RemovePixelAndGetSprite(List<IntVector2> cells)
    {
        List<tk2dSprite> sprites = new List<tk2dSprite>();
        foreach (IntVector2 cell in cells)
        {
            GridPixel pixel = GetPixel(cell);
            if (pixel.isExists)
            {
                sprites.Add(_SpawnSprite(pixel));
                _grid[cell.x, cell.y] = new GridPixel { pos = cell };
                _pixelCounter--;
                _isCutSomePixel = true;
            }
        }
        return sprites;
    }

    /// <summary>
    /// Turns a strong pixel normal and hands back a pooled sprite with its old look. There is one
    /// strong look, so no pixel is the yellow kind.
    /// </summary>
    public tk2dSprite SetPixelToNormalAndReturn(IntVector2 local, out bool isYellowStrong)
    {
        isYellowStrong = false;
        tk2dSprite sprite = _SpawnSprite(GetPixel(local));
        SetPixelToNormal(local);
        return sprite;
    }

    public void SetPixelToNormal(IntVector2 local)
    {
        _SetKind(local, false, false);
    }

    public void SetPixelToArmor(IntVector2 local)
    {
        _SetKind(local, true, false);
    }

    public void SetPixelToStrong(IntVector2 local)
    {
        _SetKind(local, false, true);
    }

    /// <summary>
    /// Every change already holds in the cells and counters, and the field itself is not drawn
    /// cell by cell, so there is nothing left to commit.
    /// </summary>
    public void Apply()
    {
    }

    private void _SetKind(IntVector2 local, bool isArmor, bool isStrong)
    {
        if (IsPixel(local))
        {
            _grid[local.x, local.y] = new GridPixel { pos = local, isExists = true, isArmor = isArmor, isStrong = isStrong };
        }
    }

    private tk2dSprite _SpawnSprite(GridPixel pixel)
    {
        tk2dSprite sprite = Ref.pool.Spawn(Ref.app.pixel8.transform, GetGlobalByLocal(pixel.pos), Quaternion.identity).GetComponent<tk2dSprite>();
        // Pool instances keep the name of their last use; "Build" marks a pixel that gives no score.
        sprite.gameObject.name = pixel.isBuild ? "Build" : "Pixel";
        sprite.color = pixel.isArmor ? Color.gray : pixel.isStrong ? Color.yellow : Ref.level.levelColor;
        sprite.scale = Vector3.one * PIXEL_SIZE / AppManager.PIXEL_UNIT_SIZE;
        return sprite;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Pixels at the start of the level.
    /// </summary>
    public int pixelAllCounter
    {
        get { return _pixelAllCounter; }
    }

    /// <summary>
    /// Pixels left.
    /// </summary>
    public int pixelCounter
    {
        get { return _pixelCounter; }
    }

    /// <summary>
    /// Share of the pixels left, 1 at the start.
    /// </summary>
    public float fillFactor
    {
        get { return _pixelAllCounter == 0 ? 1f : (float)_pixelCounter / _pixelAllCounter; }
    }

    /// <summary>
    /// Whether any pixel has been removed this level.
    /// </summary>
    public bool isCutSomePixel
    {
        get { return _isCutSomePixel; }
    }

    /// <summary>
    /// The cells, indexed [x, y] in local coordinates.
    /// </summary>
    public GridPixel[,] getNativeGrid
    {
        get { return _grid; }
    }

    #endregion
}
