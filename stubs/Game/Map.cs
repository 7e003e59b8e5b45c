// Stand-in for the game's world map manager: the stock 80 x 80 grid and its lookups.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class WorldMapManager : MonoBehaviour
{
    public const int StockSize = 80;
    public const float StockNodeSize = 10f;

    public static WorldMapManager instance;

    public WorldMapNav mapNav;
    public List<WorldMapTile> allTiles = new List<WorldMapTile>();
    public TerritoryTileOverlay territoryOverlay;
    public GameObject gridOverlay;
    public WorldMapTileHighlight tileHighlightPrefab;
    public Transform tileObjectHolder;
    public Bounds mapBounds;

    void Awake()
    {
        instance = this;
    }

    // The scene's tiles: 80 x 80, centred on the origin, row-major (idx = r*80+q).
    public void BuildStockGrid()
    {
        int w = StockSize, h = StockSize;
        mapNav.mapHorizontalSize = w;
        mapNav.mapVerticalSize = h;
        mapNav.nodeSize = StockNodeSize;
        mapNav.grid = new MapNavKit.MapNavNode[w * h];
        allTiles.Clear();
        for (int r = 0; r < h; r++)
        {
            for (int q = 0; q < w; q++)
            {
                WorldMapTile t = ScriptableObject.CreateInstance<WorldMapTile>();
                t.name = "Tile_" + q + "_" + r;
                t.idx = r * w + q;
                t.q = q;
                t.r = r;
                t.parent = tileObjectHolder;
                t.localPosition = new Vector3((q - w / 2) * StockNodeSize + StockNodeSize / 2f, 0f,
                    (r - h / 2) * StockNodeSize + StockNodeSize / 2f);
                mapNav.grid[t.idx] = t;
                allTiles.Add(t);
            }
        }
        foreach (WorldMapTile t in allTiles)
        {
            t.Init();
        }
        UpdateBorderTiles();
        UpdateMapBounds();
    }

    public void ClearMap()
    {
        foreach (WorldMapTile t in allTiles)
        {
            t.ResetTile();
            t.hasGrass = false;
        }
        foreach (NeutralCamp c in FindObjectsOfType<NeutralCamp>())
        {
            Destroy(c.gameObject);
        }
        foreach (ResourceDeposit d in FindObjectsOfType<ResourceDeposit>())
        {
            Destroy(d.gameObject);
        }
        EntityManager.instance.allResourceDeposits.Clear();
        EntityManager.instance.roadTiles.Clear();
    }

    public WorldMapTile GetTileAtPosition(Vector3 pos)
    {
        WorldMapTile first = mapNav.grid[0] as WorldMapTile;
        Vector3 p0 = first.position;
        int q = Mathf.RoundToInt((pos.x - p0.x) / mapNav.nodeSize);
        int r = Mathf.RoundToInt((pos.z - p0.z) / mapNav.nodeSize);
        int idx = mapNav.NodeIdx(q, r);
        return idx >= 0 ? mapNav.grid[idx] as WorldMapTile : null;
    }

    // The game's own search: every cell of the square is looked up by scanning all tiles.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<WorldMapTile> GetTilesAroundSimple(WorldMapTile tile, int radius, bool includeTile)
    {
        var list = new List<WorldMapTile>();
        if (tile == null || radius < 0)
        {
            return list;
        }
        for (int x = tile.q - radius; x <= tile.q + radius; x++)
        {
            for (int y = tile.r - radius; y <= tile.r + radius; y++)
            {
                for (int i = 0; i < allTiles.Count; i++)
                {
                    WorldMapTile t = allTiles[i];
                    if (t.q == x && t.r == y)
                    {
                        list.Add(t);
                        break;
                    }
                }
            }
        }
        if (!includeTile)
        {
            list.RemoveAll(t => t == tile);
        }
        else if (!list.Contains(tile))
        {
            list.Add(tile);
        }
        return list;
    }

    public List<WorldMapTile> GetTilesAround(WorldMapTile tile, int radius, bool includeTile)
    {
        return GetTilesAroundSimple(tile, radius, includeTile);
    }

    // Sets the flag only; the game never clears it (the plug-in does before a resize).
    public void UpdateBorderTiles()
    {
        foreach (WorldMapTile t in allTiles)
        {
            if (t.GetTileInDirection(TileDirection.North) == null || t.GetTileInDirection(TileDirection.East) == null
                || t.GetTileInDirection(TileDirection.South) == null || t.GetTileInDirection(TileDirection.West) == null)
            {
                t.isBorderTile = true;
            }
        }
    }

    // The world area the tiles cover, from the first and last tile plus half a node.
    void UpdateMapBounds()
    {
        float half = mapNav.nodeSize * 0.5f;
        Vector3 a = allTiles[0].position, b = allTiles[allTiles.Count - 1].position;
        mapBounds = new Bounds((a + b) * 0.5f, new Vector3(b.x - a.x + 2f * half, 0f, b.z - a.z + 2f * half));
    }
}
