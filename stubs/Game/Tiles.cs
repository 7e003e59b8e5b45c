// Stand-in for the game's map tile classes: the nav grid nodes, world map tiles and their lookups.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MapNavKit
{
    public class MapNavNode : ScriptableObject
    {
        public int idx;
        public int q;
        public int r;
    }

    public class MapNavSquare : MonoBehaviour
    {
        public MapNavNode[] grid;
        public int mapHorizontalSize;
        public int mapVerticalSize;
        public float nodeSize;

        // The game's own lookup: a linear search, slow on purpose (the plug-in replaces it).
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int NodeIdx(int q, int r)
        {
            for (int i = 0; i < grid.Length; i++)
            {
                MapNavNode n = grid[i];
                if (n.q == q && n.r == r)
                {
                    return n.idx;
                }
            }
            return -1;
        }
    }
}

public class WorldMapNav : MapNavKit.MapNavSquare
{
}

public enum TileDirection
{
    North,
    East,
    South,
    West,
    None
}

public class TileCliffData
{
}

public class TileVisualData
{
    public float darkness = 1f;
    public int variant;
}

public class WorldMapTile : MapNavKit.MapNavNode
{
    public float h;
    public Transform parent;
    public Vector3 localPosition;
    public TileCliffData cliffData = new TileCliffData();
    public TileVisualData visualData = new TileVisualData();
    public bool hasCliff;
    public bool isWater;
    public bool fertile;
    public bool hasGrass;
    public bool isBorderTile;
    public ResourceDeposit resourceDeposit;
    public WorldMapTileHighlight highlight;
    public GameObject cliffModel;
    public GameObject roadObject;
    public GameObject rubbleModel;

    public Vector3 position
    {
        get { return parent != null ? parent.TransformPoint(localPosition) : localPosition; }
    }

    // Back to plain floor; the highlight is kept, it belongs to the tile for good.
    public void ResetTile()
    {
        hasCliff = false;
        isWater = false;
        fertile = false;
        hasGrass = false;
        if (resourceDeposit != null)
        {
            EntityManager.instance.allResourceDeposits.Remove(resourceDeposit);
            Destroy(resourceDeposit.gameObject);
        }
        resourceDeposit = null;
        if (cliffModel != null)
        {
            Destroy(cliffModel);
        }
        cliffModel = null;
    }

    public void RandomizeVisualData()
    {
        visualData.darkness = Random.Range(0.85f, 1f);
        visualData.variant = Random.Range(0, 4);
    }

    // The flag is the game's (neighbour refresh); this stand-in only makes or removes the cliff model.
    public void UpdateTile(bool b)
    {
        if (hasCliff && cliffModel == null)
        {
            WorldMapGenerator gen = WorldMapGenerator.instance;
            cliffModel = Instantiate(gen.cliffPrefab, position, Quaternion.identity,
                WorldMapManager.instance.tileObjectHolder);
        }
        else if (!hasCliff && cliffModel != null)
        {
            Destroy(cliffModel);
            cliffModel = null;
        }
    }

    // The stock game makes every tile's highlight up front (the plug-in makes them on demand).
    public void Init()
    {
        WorldMapManager wm = WorldMapManager.instance;
        highlight = Instantiate(wm.tileHighlightPrefab, position, Quaternion.identity, wm.tileObjectHolder);
        highlight.tile = this;
        highlight.gameObject.SetActive(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateHighlight()
    {
        if (highlight == null)
        {
            return;
        }
        ControlManager cm = ControlManager.instance;
        bool show = cm.currentConstructBuilding.occupyingTiles.Contains(this);
        highlight.gameObject.SetActive(show);
    }

    public Vector3 GetRandomPositionInTile()
    {
        float half = WorldMapManager.instance.mapNav.nodeSize * 0.5f;
        return position + new Vector3(Random.Range(-half, half), 0f, Random.Range(-half, half));
    }

    // The game's own way: scans every tile for the neighbour's coordinates.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public WorldMapTile GetTileInDirection(TileDirection direction)
    {
        int x = q, y = r;
        switch (direction)
        {
            case TileDirection.North: y = r + 1; break;
            case TileDirection.South: y = r - 1; break;
            case TileDirection.East: x = q + 1; break;
            case TileDirection.West: x = q - 1; break;
        }
        List<WorldMapTile> all = WorldMapManager.instance.allTiles;
        for (int i = 0; i < all.Count; i++)
        {
            WorldMapTile t = all[i];
            if (t.q == x && t.r == y)
            {
                return t;
            }
        }
        return null;
    }
}

public class TileCoord
{
    public int q;
    public int r;

    public TileCoord(int q, int r)
    {
        this.q = q;
        this.r = r;
    }

    // The game's own way: scans the nav grid.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public WorldMapTile GetTile()
    {
        WorldMapManager wm = WorldMapManager.instance;
        MapNavKit.MapNavNode[] grid = wm.mapNav.grid;
        for (int i = 0; i < grid.Length; i++)
        {
            MapNavKit.MapNavNode n = grid[i];
            if (n.q == q && n.r == r)
            {
                return n as WorldMapTile;
            }
        }
        return null;
    }
}

public class WorldMapTileHighlight : MonoBehaviour
{
    public WorldMapTile tile;
}
