// Stand-in for the game's entity classes: deposits, buildings, camps, units and the prefab tables.
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Imitates the game's entity types: CloneAndPlace instantiates a deposit prefab at a tile's
/// position and adds the copy to EntityManager's list, camps and buildings take their footprint
/// from GetTilesAround with 1 and true around their centre tile, GlobalBuildings picks camps by
/// name or at random within a tier, and each singleton sets its instance in Awake.
/// </summary>
public enum ResourceDepositType
{
    Tree,
    Stone,
    Iron
}

public enum NeutralCampTier
{
    Tier1,
    Tier2,
    Tier3
}

public class ResourceDeposit : MonoBehaviour
{
    public ResourceDepositType depositType;

    // The two flags are the game's (sound, effects); this stand-in ignores them.
    public ResourceDeposit CloneAndPlace(WorldMapTile tile, bool a, bool b)
    {
        ResourceDeposit d = Instantiate(this, tile.position, Quaternion.identity);
        EntityManager.instance.allResourceDeposits.Add(d);
        return d;
    }
}

public class Building : MonoBehaviour
{
    public List<WorldMapTile> occupyingTiles = new List<WorldMapTile>();
}

public class NeutralCamp : Building
{
    public NeutralCampTier tier;
    public string campName;

    public void Init()
    {
        WorldMapManager wm = WorldMapManager.instance;
        occupyingTiles = wm.GetTilesAround(wm.GetTileAtPosition(transform.position), 1, true);
    }
}

public class Character : MonoBehaviour
{
}

public class Squad : MonoBehaviour
{
}

public class Projectile : MonoBehaviour
{
}

public class ResourceDepositPrefabs
{
    public ResourceDeposit tree;
    public ResourceDeposit stone;
    public ResourceDeposit iron;

    public ResourceDeposit GetPrefab(ResourceDepositType type)
    {
        switch (type)
        {
            case ResourceDepositType.Tree: return tree;
            case ResourceDepositType.Stone: return stone;
            case ResourceDepositType.Iron: return iron;
        }
        return null;
    }
}

public class GlobalItems
{
    public ResourceDepositPrefabs resourceDepositPrefabs = new ResourceDepositPrefabs();
}

public class GlobalBuildings
{
    public List<NeutralCamp> neutralCamps = new List<NeutralCamp>();

    public NeutralCamp GetNeutralCamp(string name)
    {
        foreach (NeutralCamp c in neutralCamps)
        {
            if (c.campName == name)
            {
                return c;
            }
        }
        return null;
    }

    // The cave is placed on its own, never as a tier pick.
    public NeutralCamp GetRandomNeutralCampOfTier(NeutralCampTier tier)
    {
        var of = neutralCamps.FindAll(c => c.tier == tier && c.campName != WorldMapGenerator.CaveName);
        return of[Random.Range(0, of.Count)];
    }
}

public class Global : MonoBehaviour
{
    public static Global instance;

    public GlobalItems items = new GlobalItems();
    public GlobalBuildings buildings = new GlobalBuildings();

    void Awake()
    {
        instance = this;
    }
}

public class EntityManager : MonoBehaviour
{
    public static EntityManager instance;

    public List<ResourceDeposit> allResourceDeposits = new List<ResourceDeposit>();
    public List<WorldMapTile> roadTiles = new List<WorldMapTile>();

    void Awake()
    {
        instance = this;
    }
}

public class TownManager : MonoBehaviour
{
    public static TownManager instance;

    void Awake()
    {
        instance = this;
    }

    // The game marks the tiles around its camps here; nothing in this stand-in reads them.
    public void UpdateNeutralZoneTiles()
    {
    }
}

public class ControlManager : MonoBehaviour
{
    public static ControlManager instance;

    public Building currentConstructBuilding;
    public WorldMapTile hoverTile;

    void Awake()
    {
        instance = this;
    }

    // Host helper: starts placing a 3 x 3 building over (q, r), as the build menu would.
    public void StartPlacing(int q, int r)
    {
        WorldMapManager wm = WorldMapManager.instance;
        WorldMapTile tile = new TileCoord(q, r).GetTile();
        var b = new GameObject("PlacingBuilding").AddComponent<Building>();
        b.transform.position = tile.position;
        b.occupyingTiles = wm.GetTilesAround(tile, 1, true);
        currentConstructBuilding = b;
        hoverTile = tile;
        // The new footprint's highlights come on.
        foreach (WorldMapTile t in b.occupyingTiles)
        {
            t.UpdateHighlight();
        }
    }
}
