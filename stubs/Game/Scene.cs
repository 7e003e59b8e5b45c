// Stand-in for the game's scene file: builds every game object of the world scene, wired together.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public static class GameScene
{
    // Leaves the map blank: the host's `new` generates it.
    public static void Build()
    {
        BuildManagers();
        WorldMapManager wm = BuildWorldMap();
        WorldMapGenerator.instance.groundModel = BuildGround();

        // The overlay's children come first: its Awake finds them and sizes its texture to the grid.
        var overlay = new GameObject("TerritoryOverlay");
        var plane = Surface("OverlayPlane", new Color(1f, 1f, 1f, 0.3f), 0.05f);
        plane.transform.SetParent(overlay.transform, false);
        var cam = new GameObject("OverlayCamera").AddComponent<Camera>();
        cam.transform.SetParent(overlay.transform, false);
        cam.orthographic = true;
        cam.orthographicSize = 400f;
        cam.transform.position = new Vector3(0f, 100f, 0f);
        cam.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        wm.territoryOverlay = overlay.AddComponent<TerritoryTileOverlay>();

        GameObject grid = Surface("GridOverlay", Color.white, 0.02f);
        grid.GetComponent<Renderer>().sharedMaterial.mainTextureScale = new Vector2(80f, 80f);
        wm.gridOverlay = grid;

        BuildNavigation();

        var water = new GameObject("Water");
        water.transform.position = new Vector3(0f, -1f, 0f);
        water.AddComponent<MeshFilter>();
        water.AddComponent<MeshRenderer>().sharedMaterial = Mat("Water", new Color(0.2f, 0.4f, 0.7f));
        water.AddComponent<LPWAsset.LowPolyWaterScript>();

        new GameObject("Clouds").AddComponent<CloudSystem>();

        var gui = new GameObject("GameGUI");
        gui.AddComponent<Canvas>();
        GameGUI gg = gui.AddComponent<GameGUI>();
        var loading = new GameObject("LoadingScreen");
        loading.SetActive(false);
        loading.transform.SetParent(gui.transform, false);
        gg.loadingScreen = loading.AddComponent<LoadingScreen>();

        new GameObject("Minimap").AddComponent<Minimap>();

        // Scenery beyond the stock edge: one piece movable, one static-batched.
        GameObject hills = Box(new GameObject("Scenery_Hills"), new Vector3(40f, 12f, 40f), new Color(0.3f, 0.45f, 0.25f));
        hills.transform.position = new Vector3(480f, 0f, 0f);
        GameObject cliffs = Box(new GameObject("Scenery_Cliffs"), new Vector3(40f, 30f, 40f), new Color(0.4f, 0.4f, 0.42f));
        cliffs.transform.position = new Vector3(0f, 0f, 470f);
        StaticBatchingUtility.Combine(cliffs);

        // Agents come after the builder's first bake; the third stands on land only an enlarged map has.
        Unit("Unit_1", new Vector3(30f, 0f, 20f));
        Unit("Unit_2", new Vector3(-50f, 0f, 60f));
        Unit("Unit_3", new Vector3(500f, 0f, 30f));
    }

    static void BuildManagers()
    {
        var go = new GameObject("Managers");
        go.AddComponent<GameManager>();
        go.AddComponent<TimeManager>();
        go.AddComponent<InputManager>();
        go.AddComponent<EntityManager>();
        go.AddComponent<TownManager>();
        go.AddComponent<ControlManager>();
        Global g = go.AddComponent<Global>();

        ResourceDepositPrefabs deps = g.items.resourceDepositPrefabs;
        deps.tree = Deposit("Tree", ResourceDepositType.Tree, new Vector3(2f, 8f, 2f), new Color(0.1f, 0.4f, 0.1f));
        deps.stone = Deposit("Stone", ResourceDepositType.Stone, new Vector3(4f, 3f, 4f), Color.gray);
        deps.iron = Deposit("Iron", ResourceDepositType.Iron, new Vector3(4f, 3f, 4f), new Color(0.5f, 0.3f, 0.25f));

        List<NeutralCamp> camps = g.buildings.neutralCamps;
        camps.Add(Camp("BANDITCAMP", NeutralCampTier.Tier1));
        camps.Add(Camp("WOLFDEN", NeutralCampTier.Tier1));
        camps.Add(Camp("RAIDERCAMP", NeutralCampTier.Tier2));
        camps.Add(Camp("SPIDERNEST", NeutralCampTier.Tier2));
        camps.Add(Camp("WARBAND", NeutralCampTier.Tier3));
        camps.Add(Camp("TROLLHOLD", NeutralCampTier.Tier3));
        camps.Add(Camp(WorldMapGenerator.CaveName, NeutralCampTier.Tier3));
    }

    static WorldMapManager BuildWorldMap()
    {
        var go = new GameObject("WorldMap");
        WorldMapNav nav = go.AddComponent<WorldMapNav>();
        WorldMapManager wm = go.AddComponent<WorldMapManager>();
        WorldMapGenerator gen = go.AddComponent<WorldMapGenerator>();
        wm.mapNav = nav;
        var tiles = new GameObject("Tiles");
        tiles.transform.SetParent(go.transform, false);
        wm.tileObjectHolder = tiles.transform;

        GameObject hl = Model("TileHighlight", null, new Vector3(10f, 0.1f, 10f), new Color(1f, 1f, 0.4f));
        wm.tileHighlightPrefab = hl.AddComponent<WorldMapTileHighlight>();

        gen.grassModels.Add(Model("GrassBlade", null, new Vector3(0.3f, 1f, 0.05f), new Color(0.4f, 0.6f, 0.2f)));
        gen.grassModels.Add(Model("GrassTuft", null, new Vector3(0.6f, 0.7f, 0.6f), new Color(0.45f, 0.65f, 0.25f)));
        gen.grassFertileModels.Add(Model("FertileGrass", null, new Vector3(0.4f, 1.2f, 0.05f), new Color(0.3f, 0.75f, 0.2f)));
        gen.stoneModels.Add(Rock("Rock", Color.gray, new Color(0.55f, 0.55f, 0.5f)));
        gen.ironModels.Add(Rock("IronRock", Color.gray, new Color(0.55f, 0.3f, 0.2f)));
        gen.cliffPrefab = Model("CliffModel", null, new Vector3(10f, 8f, 10f), new Color(0.45f, 0.42f, 0.4f));

        wm.BuildStockGrid();
        return wm;
    }

    static GroundModel BuildGround()
    {
        GameObject go = Surface("Ground", Color.white, 0f);
        GroundModel gm = go.AddComponent<GroundModel>();
        gm.groundRend = go.GetComponent<MeshRenderer>();
        gm.tileColorsBaseGround.Add(new GroundColor(new Color(0.42f, 0.4f, 0.24f), new Color(0.36f, 0.42f, 0.22f)));
        gm.tileColorsBaseGround.Add(new GroundColor(new Color(0.46f, 0.41f, 0.27f), new Color(0.38f, 0.44f, 0.25f)));
        gm.tileColorsFertile.Add(new GroundColor(new Color(0.3f, 0.62f, 0.18f), new Color(0.38f, 0.7f, 0.22f)));
        gm.tileColorsFertile.Add(new GroundColor(new Color(0.28f, 0.58f, 0.2f), new Color(0.35f, 0.66f, 0.2f)));
        gm.tileColorsBorder.Add(new GroundColor(new Color(0.22f, 0.22f, 0.22f), new Color(0.28f, 0.28f, 0.28f)));
        gm.tileColorsBorder.Add(new GroundColor(new Color(0.2f, 0.2f, 0.21f), new Color(0.26f, 0.26f, 0.27f)));

        // A readable smooth noise overlay as large as the stock ground texture (80 tiles x 16 px),
        // which the painter reads at stock pixel coordinates.
        const int size = 1280;
        var ov = new Texture2D(size, size) { name = "GroundOverlay", wrapMode = TextureWrapMode.Repeat };
        var px = new Color32[size * size];
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                byte v = (byte)(Mathf.PerlinNoise(x / 128f, y / 128f) * 255f);
                px[y * size + x] = new Color32(v, v, v, 255);
            }
        }
        ov.SetPixels32(px);
        ov.Apply();
        gm.groundOverlayTextures.Add(ov);
        return gm;
    }

    static void BuildNavigation()
    {
        var go = new GameObject("Navigation");
        NavigationManager nm = go.AddComponent<NavigationManager>();
        var builder = new GameObject("LocalNavMeshBuilder");
        builder.transform.SetParent(go.transform, false);
        nm.navBuilder = builder.AddComponent<LocalNavMeshBuilder>();
        var surface = new GameObject("NavMeshSurface");
        surface.transform.SetParent(go.transform, false);
        NavMeshSurface s = surface.AddComponent<NavMeshSurface>();
        s.collectObjects = CollectObjects.Volume;
        s.size = new Vector3(800f, 60f, 800f);
        nm.navSurfaceList.Add(s);
    }

    static void Unit(string name, Vector3 pos)
    {
        var go = new GameObject(name);
        go.transform.position = pos;
        go.AddComponent<Character>();
        go.AddComponent<NavMeshAgent>();
    }

    // A 10 x 10 plane scaled to span the stock 800 x 800 map.
    static GameObject Surface(string name, Color color, float y)
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(0f, y, 0f);
        go.transform.localScale = new Vector3(80f, 1f, 80f);
        go.AddComponent<MeshFilter>().sharedMesh = PlaneMesh(name);
        go.AddComponent<MeshRenderer>().sharedMaterial = Mat(name, color);
        return go;
    }

    static ResourceDeposit Deposit(string name, ResourceDepositType type, Vector3 size, Color color)
    {
        ResourceDeposit d = Model(name, null, size, color).AddComponent<ResourceDeposit>();
        d.depositType = type;
        return d;
    }

    static NeutralCamp Camp(string name, NeutralCampTier tier)
    {
        NeutralCamp c = Model("Camp_" + name, null, new Vector3(25f, 6f, 25f), new Color(0.5f, 0.35f, 0.2f)).AddComponent<NeutralCamp>();
        c.campName = name;
        c.tier = tier;
        return c;
    }

    // Two mesh parts with their own materials under an empty root.
    static GameObject Rock(string name, Color a, Color b)
    {
        GameObject root = GameObject.NewPrefab(name);
        Model(name + "_Body", root.transform, new Vector3(1f, 0.8f, 1f), a).transform.localPosition = Vector3.zero;
        Model(name + "_Top", root.transform, new Vector3(0.6f, 0.5f, 0.6f), b).transform.localPosition = new Vector3(0.2f, 0.6f, 0f);
        return root;
    }

    // A box model prefab asset, or a part under the given parent.
    static GameObject Model(string name, Transform parent, Vector3 size, Color color)
    {
        GameObject go;
        if (parent == null)
        {
            go = GameObject.NewPrefab(name);
        }
        else
        {
            go = new GameObject(name);
            go.transform.SetParent(parent, false);
        }
        return Box(go, size, color);
    }

    static GameObject Box(GameObject go, Vector3 size, Color color)
    {
        go.AddComponent<MeshFilter>().sharedMesh = BoxMesh(go.name, size);
        go.AddComponent<MeshRenderer>().sharedMaterial = Mat(go.name, color);
        return go;
    }

    static Material Mat(string name, Color color)
    {
        return new Material(Shader.Find("Standard")) { name = name, color = color };
    }

    static Mesh PlaneMesh(string name)
    {
        var m = new Mesh { name = name };
        m.vertices = new[] { new Vector3(-5f, 0f, -5f), new Vector3(5f, 0f, -5f), new Vector3(5f, 0f, 5f), new Vector3(-5f, 0f, 5f) };
        m.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 1f) };
        m.triangles = new[] { 0, 2, 1, 0, 3, 2 };
        m.RecalculateBounds();
        return m;
    }

    // Base on the ground, centred on x and z.
    static Mesh BoxMesh(string name, Vector3 size)
    {
        float x = size.x * 0.5f, z = size.z * 0.5f, y = size.y;
        var m = new Mesh { name = name };
        m.vertices = new[]
        {
            new Vector3(-x, 0f, -z), new Vector3(x, 0f, -z), new Vector3(x, 0f, z), new Vector3(-x, 0f, z),
            new Vector3(-x, y, -z), new Vector3(x, y, -z), new Vector3(x, y, z), new Vector3(-x, y, z)
        };
        m.triangles = new[]
        {
            4, 6, 5, 4, 7, 6, 0, 1, 5, 0, 5, 4, 1, 2, 6, 1, 6, 5,
            2, 3, 7, 2, 7, 6, 3, 0, 4, 3, 4, 7, 0, 2, 1, 0, 3, 2
        };
        m.RecalculateBounds();
        return m;
    }
}
