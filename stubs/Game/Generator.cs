// Stand-in for the game's own map generator: plain terrain, camps, deposits and one object per
// grass blade or rock.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Random = UnityEngine.Random;

public class WorldMapGenerator : MonoBehaviour
{
    public const string CaveName = "MYSTERIOUSCAVE";

    public static WorldMapGenerator instance;

    public GroundModel groundModel;
    public int cliffBlobsAmount = 10;
    public List<GameObject> combinedModels = new List<GameObject>();
    public List<GameObject> grassModels = new List<GameObject>();
    public List<GameObject> grassFertileModels = new List<GameObject>();
    public List<GameObject> stoneModels = new List<GameObject>();
    public List<GameObject> ironModels = new List<GameObject>();
    public GameObject cliffPrefab;
    public List<WorldMapTile> allTiles = new List<WorldMapTile>();
    List<WorldMapTile> centerTiles = new List<WorldMapTile>();

    void Awake()
    {
        instance = this;
    }

    public void PopulateAllTiles()
    {
        allTiles = new List<WorldMapTile>(WorldMapManager.instance.allTiles);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateMap()
    {
        WorldMapManager wm = WorldMapManager.instance;
        wm.ClearMap();
        ClearCombinedModels();
        PopulateAllTiles();
        foreach (WorldMapTile t in allTiles)
        {
            t.ResetTile();
            t.RandomizeVisualData();
        }
        WorldMapTile keep = wm.GetTileAtPosition(Vector3.zero);
        centerTiles = wm.GetTilesAround(keep, 5, true);
        var centre = new HashSet<WorldMapTile>(centerTiles);

        // Cliffs: random walks from random starts.
        for (int b = 0; b < cliffBlobsAmount; b++)
        {
            WorldMapTile cur = allTiles[Random.Range(0, allTiles.Count)];
            int steps = Random.Range(30, 50);
            for (int s = 0; s < steps; s++)
            {
                if (!cur.isBorderTile && !centre.Contains(cur))
                {
                    cur.hasCliff = true;
                }
                WorldMapTile next = cur.GetTileInDirection((TileDirection)Random.Range(0, 4));
                if (next != null)
                {
                    cur = next;
                }
            }
        }
        // Ponds, then fertile patches, each a small square around a random tile.
        int ponds = Random.Range(4, 7);
        for (int i = 0; i < ponds; i++)
        {
            foreach (WorldMapTile t in wm.GetTilesAround(allTiles[Random.Range(0, allTiles.Count)], Random.Range(1, 3), true))
            {
                if (!t.isBorderTile && !centre.Contains(t) && !t.hasCliff)
                {
                    t.isWater = true;
                }
            }
        }
        int patches = Random.Range(6, 9);
        for (int i = 0; i < patches; i++)
        {
            foreach (WorldMapTile t in wm.GetTilesAround(allTiles[Random.Range(0, allTiles.Count)], Random.Range(1, 3), true))
            {
                if (!t.isBorderTile && !centre.Contains(t) && !t.hasCliff && !t.isWater)
                {
                    t.fertile = true;
                }
            }
        }

        HashSet<WorldMapTile> campTiles = PlaceCamps(wm, keep);
        TownManager.instance.UpdateNeutralZoneTiles();

        // Deposits on free floor.
        var free = new List<WorldMapTile>();
        foreach (WorldMapTile t in allTiles)
        {
            if (!t.hasCliff && !t.isWater && !t.isBorderTile && !centre.Contains(t) && !campTiles.Contains(t))
            {
                free.Add(t);
            }
        }
        ResourceDepositPrefabs pfs = Global.instance.items.resourceDepositPrefabs;
        PlaceDeposits(free, pfs.GetPrefab(ResourceDepositType.Tree), Random.Range(30, 51));
        PlaceDeposits(free, pfs.GetPrefab(ResourceDepositType.Stone), Random.Range(3, 9));
        PlaceDeposits(free, pfs.GetPrefab(ResourceDepositType.Iron), Random.Range(3, 6));

        foreach (WorldMapTile t in allTiles)
        {
            if (!t.hasCliff && !t.isWater && Random.value < 0.06f)
            {
                t.hasGrass = true;
            }
        }

        GenerateGrassModels();
        GenerateDepositModels();
        GenerateWaterRidges();
        foreach (WorldMapTile t in allTiles)
        {
            t.UpdateTile(false);
        }
        groundModel.RandomizeGroundOverlay();
        groundModel.UpdateGroundTexture();
        CombineCliffModels();
        UpdateNavObstacles();
        Minimap.instance.UpdateBaseMap();
        Minimap.instance.UpdateResourceMap();
    }

    // Camps sit more than 21 tiles from the keep and 2 from the edge; their ground is cleared.
    HashSet<WorldMapTile> PlaceCamps(WorldMapManager wm, WorldMapTile keep)
    {
        int w = wm.mapNav.mapHorizontalSize, h = wm.mapNav.mapVerticalSize;
        int kq = keep.q, kr = keep.r;
        var spots = new List<WorldMapTile>();
        foreach (WorldMapTile t in allTiles)
        {
            bool inside = t.q >= 2 && t.r >= 2 && t.q < w - 2 && t.r < h - 2;
            if (inside && Mathf.Max(Mathf.Abs(t.q - kq), Mathf.Abs(t.r - kr)) > 21)
            {
                spots.Add(t);
            }
        }
        GlobalBuildings gb = Global.instance.buildings;
        var prefabs = new List<NeutralCamp> { gb.GetNeutralCamp(CaveName) };
        for (int i = 0; i < 4; i++)
        {
            prefabs.Add(gb.GetRandomNeutralCampOfTier(NeutralCampTier.Tier1));
        }
        for (int i = 0; i < 4; i++)
        {
            prefabs.Add(gb.GetRandomNeutralCampOfTier(NeutralCampTier.Tier2));
        }
        for (int i = 0; i < 3; i++)
        {
            prefabs.Add(gb.GetRandomNeutralCampOfTier(NeutralCampTier.Tier3));
        }
        var used = new HashSet<WorldMapTile>();
        foreach (NeutralCamp prefab in prefabs)
        {
            WorldMapTile at = spots[Random.Range(0, spots.Count)];
            NeutralCamp camp = Instantiate(prefab, at.position, Quaternion.identity);
            camp.Init();
            foreach (WorldMapTile t in camp.occupyingTiles)
            {
                t.hasCliff = false;
                t.isWater = false;
                used.Add(t);
            }
            // Keeps camps apart.
            spots.RemoveAll(t => Mathf.Max(Mathf.Abs(t.q - at.q), Mathf.Abs(t.r - at.r)) < 4);
        }
        return used;
    }

    static void PlaceDeposits(List<WorldMapTile> free, ResourceDeposit prefab, int count)
    {
        for (int i = 0; i < count; i++)
        {
            int k = Random.Range(0, free.Count);
            WorldMapTile t = free[k];
            free[k] = free[free.Count - 1];
            free.RemoveAt(free.Count - 1);
            t.resourceDeposit = prefab.CloneAndPlace(t, false, false);
        }
    }

    // The stock battle sandbox: plain floor and a few trees.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateMapBattleTester()
    {
        WorldMapManager wm = WorldMapManager.instance;
        wm.ClearMap();
        ClearCombinedModels();
        PopulateAllTiles();
        var free = new List<WorldMapTile>();
        foreach (WorldMapTile t in allTiles)
        {
            t.ResetTile();
            t.RandomizeVisualData();
            if (!t.isBorderTile)
            {
                free.Add(t);
            }
        }
        PlaceDeposits(free, Global.instance.items.resourceDepositPrefabs.GetPrefab(ResourceDepositType.Tree), 8);
        foreach (WorldMapTile t in allTiles)
        {
            t.UpdateTile(false);
        }
        groundModel.UpdateGroundTexture();
    }

    // One object per blade: this is the slow part the plug-in batches.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateGrassModels()
    {
        WorldMapManager wm = WorldMapManager.instance;
        foreach (WorldMapTile tile in wm.allTiles)
        {
            if (!tile.fertile && !tile.hasGrass)
            {
                continue;
            }
            List<GameObject> models = tile.fertile ? grassFertileModels : grassModels;
            int n = Random.Range(30, 50);
            for (int k = 0; k < n; k++)
            {
                GameObject prefab = models[Random.Range(0, models.Count)];
                Vector3 p = tile.position + Random.insideUnitSphere * 10f;
                p.y = 0f;
                WorldMapTile at = wm.GetTileAtPosition(p);
                if (at == null || at.isWater || at.hasCliff)
                {
                    continue;
                }
                combinedModels.Add(Instantiate(prefab, p, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f), transform));
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateDepositModels()
    {
        WorldMapManager wm = WorldMapManager.instance;
        foreach (WorldMapTile tile in wm.allTiles)
        {
            if (tile.resourceDeposit == null)
            {
                continue;
            }
            ResourceDepositType type = tile.resourceDeposit.depositType;
            if (type != ResourceDepositType.Stone && type != ResourceDepositType.Iron)
            {
                continue;
            }
            List<GameObject> models = type == ResourceDepositType.Stone ? stoneModels : ironModels;
            int n = Random.Range(40, 50);
            for (int k = 0; k < n; k++)
            {
                GameObject prefab = models[Random.Range(0, models.Count)];
                combinedModels.Add(Instantiate(prefab, tile.GetRandomPositionInTile(),
                    Quaternion.Euler(0f, Random.Range(0f, 360f), 0f), transform));
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ClearCombinedModels()
    {
        foreach (GameObject go in combinedModels)
        {
            Destroy(go);
        }
        combinedModels.Clear();
    }

    // Shore decoration is not modelled in this stand-in.
    public void GenerateWaterRidges()
    {
    }

    // The cliff models stay one per tile in this stand-in.
    public void CombineCliffModels()
    {
    }

    // Obstacles are not modelled in this stand-in.
    public void UpdateNavObstacles()
    {
    }
}
