/*
 * Installs Harmony prefix and postfix detours on the game's map generation, loading, rendering,
 * tile lookup, highlight and minimap methods, and sends each call either to the plugin's own code
 * or back to the stock body. Apply walks Table once, resolving each target by type, name and
 * argument types, and records the outcome on that entry, which SelfTest later counts. Most detours
 * check a config switch first and return true to run the stock method when it is off or when their
 * own code throws. The minimap pairs pass a snapshot from prefix to postfix through Harmony's
 * __state, so the replaced texture and sprite can be destroyed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using MapNavKit;

namespace UngodlyReignfallMapGen
{
    /// <summary>
    /// Replacement detours. Each target method is looked up by name, so a missing method
    /// disables one feature instead of the whole plugin.
    /// </summary>
    public static class Patches
    {
        /// <summary>
        /// One detour entry: the target method, the names of the prefix and postfix in this class
        /// (null for none), and the feature it serves. Ok and Error are filled in by Apply.
        /// </summary>
        public sealed class Target
        {
            public Type Type;
            public string Method;
            public Type[] Args;
            public string Pre, Post;
            public string Feature;
            public bool Ok;
            public string Error;
        }

        /// <summary>
        /// Entries that share a Feature text, such as the four tile lookups, are installed and
        /// reported one by one, so any of them can be missing on its own.
        /// </summary>
        public static readonly List<Target> Table = new List<Target>
        {
            T(typeof(WorldMapGenerator), "GenerateMap", Type.EmptyTypes,
              "GenerateMap_Pre", "GenerateMap_Post", "enhanced generator + map size"),
            T(typeof(WorldMapGenerator), "GenerateMapBattleTester", Type.EmptyTypes,
              "BattleTester_Pre", "AfterMap_Post", "battle tester size"),
            T(typeof(MapSaveData), "LoadMap", Type.EmptyTypes,
              "LoadMap_Pre", "AfterMap_Post", "saves load at their own size"),
            T(typeof(GroundModel), "UpdateGroundTexture", Type.EmptyTypes,
              "Ground_Pre", null, "multithreaded ground texture"),
            T(typeof(WorldMapGenerator), "GenerateGrassModels", Type.EmptyTypes,
              "Grass_Pre", null, "batched grass"),
            T(typeof(WorldMapGenerator), "GenerateDepositModels", Type.EmptyTypes,
              "Rocks_Pre", null, "batched rocks"),
            T(typeof(WorldMapGenerator), "ClearCombinedModels", Type.EmptyTypes,
              null, "ClearCombined_Post", "free batched meshes"),
            T(typeof(MapNavSquare), "NodeIdx", new[] { typeof(int), typeof(int) },
              "NodeIdx_Pre", null, "instant tile lookups"),
            T(typeof(WorldMapManager), "GetTilesAroundSimple", new[] { typeof(WorldMapTile), typeof(int), typeof(bool) },
              "Around_Pre", null, "instant tile lookups"),
            T(typeof(WorldMapTile), "GetTileInDirection", new[] { typeof(TileDirection) },
              "Dir_Pre", null, "instant tile lookups"),
            T(typeof(TileCoord), "GetTile", Type.EmptyTypes,
              "Coord_Pre", null, "instant tile lookups"),
            T(typeof(WorldMapTile), "UpdateHighlight", Type.EmptyTypes,
              "Highlight_Pre", null, "on-demand highlights"),

            T(typeof(Minimap), "UpdateBaseMap", Type.EmptyTypes,
              "MmBase_Pre", "MmBase_Post", "minimap leak fix"),
            T(typeof(Minimap), "UpdateEntityMap", Type.EmptyTypes,
              "MmEntity_Pre", "MmEntity_Post", "minimap leak fix"),
            T(typeof(Minimap), "UpdateResourceMap", Type.EmptyTypes,
              "MmRes_Pre", "MmRes_Post", "minimap leak fix"),
        };

        /// <summary>
        /// Triples of type name, member name and "method" or "field", checked by SelfTest only.
        /// asm.GetType is given the bare name, so each type must resolve without a namespace.
        /// </summary>
        public static readonly string[][] Members =
        {
            new[] { "WorldMapManager", "UpdateMapBounds", "method" },
            new[] { "TerritoryTileOverlay", "InitTexture", "method" },
            new[] { "TerritoryTileOverlay", "overlayTexture", "field" },
            new[] { "LocalNavMeshBuilder", "m_Operation", "field" },
            new[] { "WorldMapGenerator", "centerTiles", "field" },
            new[] { "Minimap", "mapSprite", "field" },
            new[] { "Minimap", "entitySprite", "field" },
            new[] { "Minimap", "resourceSprite", "field" },
        };

        /// <summary>
        /// Short factory so each Table row fits on one or two lines.
        /// </summary>
        static Target T(Type t, string m, Type[] a, string pre, string post, string f)
        {
            return new Target { Type = t, Method = m, Args = a, Pre = pre, Post = post, Feature = f };
        }

        // --- install -------------------------------------------------------------------------
        public static void Apply(Harmony h)
        {
            foreach (Target t in Table)
            {
                try
                {
                    // Passing Args picks one overload. Type.EmptyTypes matches only the
                    // parameterless one.
                    MethodInfo orig = AccessTools.Method(t.Type, t.Method, t.Args);
                    if (orig == null)
                    {
                        t.Error = "target not found";
                        Report.StatusLine("[Patch] MISSING " + t.Type.Name + "." + t.Method +
                                          " -> " + t.Feature + " disabled");
                        continue;
                    }
                    // A prefix or postfix name that does not resolve ends up in the catch below,
                    // and the entry keeps Ok false.
                    HarmonyMethod pre = t.Pre == null ? null
                        : new HarmonyMethod(AccessTools.Method(typeof(Patches), t.Pre));
                    HarmonyMethod post = t.Post == null ? null
                        : new HarmonyMethod(AccessTools.Method(typeof(Patches), t.Post));
                    // Ok is set only after Patch returns, so a throw here leaves the entry counted
                    // as not applied.
                    h.Patch(orig, prefix: pre, postfix: post);
                    t.Ok = true;
                    Report.StatusLine("[Patch] OK " + t.Type.Name + "." + t.Method + " (" + t.Feature + ")");
                }
                catch (Exception e)
                {
                    t.Error = e.Message;
                    Log.Ex("[Patch] " + t.Type.Name + "." + t.Method, e);
                }
            }
        }

        // --- self-test: resolve every member by reflection, no method bodies execute ---------
        public static void SelfTest()
        {
            // Every type is looked up in the assembly that defines WorldMapManager. Nothing is
            // invoked, so this is safe to run at any time.
            Assembly asm = typeof(WorldMapManager).Assembly;
            int bad = 0;
            foreach (string[] m in Members)
            {
                Type t = asm.GetType(m[0]);
                // Member kind is chosen by the third string. Anything other than "method" is
                // looked up as a field.
                bool ok = t != null && (m[2] == "method"
                    ? AccessTools.Method(t, m[1]) != null
                    : AccessTools.Field(t, m[1]) != null);
                if (!ok) { bad++; }
                Report.StatusLine("[SelfTest] " + (ok ? "OK      " : "MISSING ") + m[0] + "." + m[1] + " (" + m[2] + ")");
            }
            int applied = 0;
            // Applied counts depend on Apply having run first. Before it, this reports 0.
            foreach (Target t in Table) { if (t.Ok) { applied++; } }
            Report.StatusLine(string.Format(
                "[SelfTest] {0}/{1} patches applied, {2} reflected members missing.",
                applied, Table.Count, bad));
        }

        // --- detours -------------------------------------------------------------------------

        /// <summary>Prefix: run our pipeline and skip the stock body; fall back to stock on any failure.</summary>
        static bool GenerateMap_Pre(WorldMapGenerator __instance)
        {
            // Another GenerateMap call made while the pipeline is already running goes straight to
            // the stock body.
            if (MapGen.Busy) { return true; } // re-entrancy: leave the stock body alone
            // Harmony skips the original when the prefix returns false. When Run reports true, the
            // custom map replaces the stock one, and on false the stock generator runs.
            try { return !MapGen.Run(__instance); }
            catch (Exception e) { Log.Ex("GenerateMap_Pre", e); return true; }
        }

        /// <summary>
        /// A Harmony postfix runs even when the prefix skipped the original, so AfterMap fires
        /// after both the custom and the stock path.
        /// </summary>
        static void GenerateMap_Post() { AfterMap("new map"); }

        /// <summary>
        /// A void prefix never skips the original. It only prepares state before the stock battle
        /// tester runs.
        /// </summary>
        static void BattleTester_Pre(WorldMapGenerator __instance)
        {
            try { MapGen.BattleTester(__instance); }
            catch (Exception e) { Log.Ex("BattleTester_Pre", e); }
        }

        /// <summary>
        /// Also void, so the stock LoadMap always runs after BeforeLoad.
        /// </summary>
        static void LoadMap_Pre(MapSaveData __instance)
        {
            try { MapGen.BeforeLoad(__instance); }
            catch (Exception e) { Log.Ex("LoadMap_Pre", e); }
        }

        static void AfterMap_Post() { AfterMap("map ready"); }

        static void AfterMap(string why)
        {
            try { Co.AfterMapReady(why); }
            catch (Exception e) { Log.Ex("AfterMap", e); }
        }

        // --- render speedups -----------------------------------------------------------------

        static bool Ground_Pre(GroundModel __instance)
        {
            // Same contract as GenerateMap_Pre. Ground.Build returning true means the texture is
            // done and the stock painter is skipped.
            if (!C.FastGroundTexture.Value) { return true; }
            try { return !Ground.Build(__instance); }
            catch (Exception e) { Log.Ex("Ground_Pre (stock painter used)", e); return true; }
        }

        static bool Grass_Pre(WorldMapGenerator __instance)
        {
            if (!C.BatchedDecorations.Value) { return true; }
            // Once BuildGrass returns without throwing, the stock body is skipped.
            try { Decor.BuildGrass(__instance); return false; }
            catch (Exception e) { Log.Ex("Grass_Pre (stock grass used)", e); return true; }
        }

        static bool Rocks_Pre(WorldMapGenerator __instance)
        {
            if (!C.BatchedDecorations.Value) { return true; }
            try { Decor.BuildRocks(__instance); return false; }
            catch (Exception e) { Log.Ex("Rocks_Pre (stock rocks used)", e); return true; }
        }

        static void ClearCombined_Post()
        {
            // Runs after the stock clear, so batched meshes are released together with the game's
            // own combined models.
            try { Decor.ReleaseOwned(); }
            catch (Exception e) { Log.Ex("ClearCombined_Post", e); }
        }

        // --- tile lookups (grid-backed; every call falls back to stock for a non-grid map) ---

        static bool NodeIdx_Pre(MapNavSquare __instance, int q, int r, ref int __result)
        {
            // Row-major index with r as the row. On a 10x8 map, (3,2) gives 2*10+3 = 23, and q=10
            // or r=-1 gives -1.
            if (!C.FastTileLookups.Value || !FastGrid.Regular(__instance)) { return true; }
            int w = __instance.mapHorizontalSize, h = __instance.mapVerticalSize;
            __result = q < 0 || r < 0 || q >= w || r >= h ? -1 : r * w + q;
            return false;
        }

        static bool Around_Pre(WorldMapManager __instance, WorldMapTile tile, int radius,
                               bool includeTile, ref List<WorldMapTile> __result)
        {
            WorldMapNav nav = __instance.mapNav;
            if (!C.FastTileLookups.Value || nav == null || !FastGrid.Regular(nav)) { return true; }
            var list = new List<WorldMapTile>();
            // A null tile or a negative radius returns an empty list without running the stock
            // body. Radius zero scans the centre cell alone.
            if (tile == null || radius < 0) { __result = list; return false; }
            // Scans a square of side 2*radius+1 and clips it to the map. On a 10x10 map with
            // radius 1 at (0,0), only (0,0), (0,1), (1,0) and (1,1) are visited.
            int w = nav.mapHorizontalSize, h = nav.mapVerticalSize;
            int x0 = tile.q, y0 = tile.r;
            MapNavNode[] grid = nav.grid;
            for (int x = x0 - radius; x <= x0 + radius; x++)
            {
                if (x < 0 || x >= w) { continue; }
                for (int y = y0 - radius; y <= y0 + radius; y++)
                {
                    if (y < 0 || y >= h) { continue; }
                    // Grid slots can be null, and those cells are skipped.
                    var t = (WorldMapTile)grid[y * w + x];
                    if (t != null) { list.Add(t); }
                }
            }
            // The centre is removed by reference when excluded. When it is included but its grid
            // slot did not hold this object, it is appended at the end.
            if (!includeTile) { list.RemoveAll(obj => obj == tile); }
            else if (!list.Contains(tile)) { list.Add(tile); }
            __result = list;
            return false;
        }

        static bool Dir_Pre(WorldMapTile __instance, TileDirection direction, ref WorldMapTile __result)
        {
            WorldMapManager mgr = WorldMapManager.instance;
            WorldMapNav nav = mgr != null ? mgr.mapNav : null;
            if (!C.FastTileLookups.Value || nav == null || !FastGrid.Regular(nav)) { return true; }
            int x = __instance.q, y = __instance.r;
            // North and South move along r, East and West along q. Off-map results are null rather
            // than an exception.
            switch (direction)
            {
                case TileDirection.North: y = __instance.r + 1; break;
                case TileDirection.South: y = __instance.r - 1; break;
                case TileDirection.East: x = __instance.q + 1; break;
                case TileDirection.West: x = __instance.q - 1; break;
            }
            __result = x < 0 || y < 0 || x >= nav.mapHorizontalSize || y >= nav.mapVerticalSize
                ? null : (WorldMapTile)nav.grid[y * nav.mapHorizontalSize + x];
            return false;
        }

        /// <summary>
        /// Same bounds rule and row-major index as Dir_Pre, with no offset.
        /// </summary>
        static bool Coord_Pre(TileCoord __instance, ref WorldMapTile __result)
        {
            WorldMapManager mgr = WorldMapManager.instance;
            WorldMapNav nav = mgr != null ? mgr.mapNav : null;
            if (!C.FastTileLookups.Value || nav == null || !FastGrid.Regular(nav)) { return true; }
            int x = __instance.q, y = __instance.r;
            __result = x < 0 || y < 0 || x >= nav.mapHorizontalSize || y >= nav.mapVerticalSize
                ? null : (WorldMapTile)nav.grid[y * nav.mapHorizontalSize + x];
            return false;
        }

        // --- highlights ----------------------------------------------------------------------

        static void Highlight_Pre(WorldMapTile __instance)
        {
            // Void prefix, so the stock UpdateHighlight always runs next. This only creates a
            // missing highlight object, and a tile that already has one is left untouched.
            if (__instance.highlight != null) { return; }
            try
            {
                ControlManager cm = ControlManager.instance;
                // Highlights are built only while a building is being placed and a tile is
                // hovered, and only for the tiles that building occupies.
                if (cm == null || cm.currentConstructBuilding == null || cm.hoverTile == null) { return; }
                if (cm.currentConstructBuilding.occupyingTiles.Contains(__instance))
                {
                    GridResizer.MakeHighlight(__instance);
                }
            }
            catch (Exception e) { Log.V("Highlight_Pre: " + e.Message); }
        }

        // --- minimap leak fix: destroy the texture/sprite Update replaces --------------------

        static FieldInfo _mapSpr, _entSpr, _resSpr;

        /// <summary>
        /// Caches the FieldInfo in the static passed by ref on first use. Any lookup or read
        /// failure yields null, so the caller simply frees nothing for the sprite.
        /// </summary>
        static Sprite Spr(ref FieldInfo f, string name, Minimap m)
        {
            try
            {
                if (f == null) { f = AccessTools.Field(typeof(Minimap), name); }
                return f != null ? f.GetValue(m) as Sprite : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Destroys the old object only when the update replaced it. If the same reference is still
        /// held, it is in use and kept.
        /// </summary>
        static void Free(Texture2D oldT, Texture2D newT, Sprite oldS, Sprite newS)
        {
            if (!C.FixMinimapLeak.Value) { return; }
            if (oldT != null && !ReferenceEquals(oldT, newT)) { UnityEngine.Object.Destroy(oldT); }
            if (oldS != null && !ReferenceEquals(oldS, newS)) { UnityEngine.Object.Destroy(oldS); }
        }

        /// <summary>
        /// Snapshot taken before the stock update, handed by Harmony from each Mm*_Pre to its
        /// matching Mm*_Post.
        /// </summary>
        public struct MmState { public Texture2D Tex; public Sprite Spr; }

        /// <summary>
        /// The prefix returns void, so the stock update always runs between this snapshot and the
        /// postfix.
        /// </summary>
        static void MmBase_Pre(Minimap __instance, out MmState __state)
        { __state = new MmState { Tex = __instance.mapTexture, Spr = Spr(ref _mapSpr, "mapSprite", __instance) }; }

        static void MmBase_Post(Minimap __instance, MmState __state)
        {
            // The new sprite is read after the update, and the old one is compared with it by
            // reference.
            try { Free(__state.Tex, __instance.mapTexture, __state.Spr, Spr(ref _mapSpr, "mapSprite", __instance)); }
            catch (Exception e) { Log.V(e.Message); }
        }

        static void MmEntity_Pre(Minimap __instance, out MmState __state)
        { __state = new MmState { Tex = __instance.entityTexture, Spr = Spr(ref _entSpr, "entitySprite", __instance) }; }

        static void MmEntity_Post(Minimap __instance, MmState __state)
        {
            // Same release pattern as the base map, for the entity texture and sprite.
            try { Free(__state.Tex, __instance.entityTexture, __state.Spr, Spr(ref _entSpr, "entitySprite", __instance)); }
            catch (Exception e) { Log.V(e.Message); }
        }

        static void MmRes_Pre(Minimap __instance, out MmState __state)
        { __state = new MmState { Tex = __instance.resourceTexture, Spr = Spr(ref _resSpr, "resourceSprite", __instance) }; }

        static void MmRes_Post(Minimap __instance, MmState __state)
        {
            // Same release pattern, for the resource texture and sprite.
            try { Free(__state.Tex, __instance.resourceTexture, __state.Spr, Spr(ref _resSpr, "resourceSprite", __instance)); }
            catch (Exception e) { Log.V(e.Message); }
        }
    }
}
