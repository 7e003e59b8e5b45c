/*
 * Resizes the scenery around the world map to match the map's current size relative to the stock
 * size that GridResizer recorded. Apply works out per-axis factors and half-extents, then runs the
 * surface, navmesh volume, water, cloud and scenery passes in turn, each inside its own try so one
 * failure does not stop the rest. Every pass records an object's original values in _o the first
 * time it sees it, and later calls always work from those values, so repeated calls do not
 * compound. NavChanged is only ever set here, never cleared, so the code that reads it must reset
 * it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

namespace UngodlyReignfallMapGen
{
    /// <summary>Grows the surroundings of the landscape — everything the stock map sizes ignore
    /// but a resized map still reveals to the camera as stock-sized.</summary>
    internal static class Env
    {
        /// <summary>
        /// Snapshot of an object's values as first seen; each pass fills only the fields it needs.
        /// </summary>
        private sealed class Orig
        {
            public Vector3 pos, scale, size;
            public Vector2 tiling, offset, wb;
            public float ortho;
            public int sx, sz;
            public Bounds b;
            public bool hasB;
            /// <summary>
            /// Original enabled states of renderers and colliders, in GetComponentsInChildren
            /// order, filled on the first SetVisible call.
            /// </summary>
            public bool[] rend, col;
        }
        /// <summary>
        /// Keyed by Unity instance ID; an entry is written once, when the object is first seen, and
        /// is never refreshed or removed.
        /// </summary>
        private static readonly Dictionary<int, Orig> _o = new Dictionary<int, Orig>();
        public static bool NavChanged;
        /// <summary>
        /// Reflection handle to the builder's private operation field, looked up on first use.
        /// </summary>
        private static FieldInfo _op;

        /// <summary>
        /// Returns null for an object not yet recorded; callers pair it with Put through ?? to
        /// capture originals once.
        /// </summary>
        private static Orig Get(UnityEngine.Object obj) { Orig o; _o.TryGetValue(obj.GetInstanceID(), out o); return o; }
        private static Orig Put(UnityEngine.Object obj, Orig o) { _o[obj.GetInstanceID()] = o; return o; }

        // Root objects holding any of these are never moved or hidden
        private static readonly Type[] Gameplay = new Type[]
        {
            typeof(WorldMapManager), typeof(WorldMapGenerator), typeof(Building), typeof(Character),
            typeof(Squad), typeof(NeutralCamp), typeof(ResourceDeposit), typeof(Projectile),
            typeof(Canvas), typeof(Camera), typeof(NavigationManager), typeof(GameManager),
            typeof(EntityManager), typeof(TownManager), typeof(LPWAsset.LowPolyWaterScript),
            typeof(CloudSystem), typeof(LocalNavMeshBuilder)
        };

        /// <summary>The in-flight LocalNavMesh build (the builder's private m_Operation), or null.</summary>
        public static UnityEngine.AsyncOperation BuilderOp(LocalNavMeshBuilder b)
        {
            // While the field is not found, _op stays null and the lookup is tried again on the
            // next call.
            if (_op == null) _op = AccessTools.Field(typeof(LocalNavMeshBuilder), "m_Operation");
            // A null builder or a missing field gives null rather than throwing.
            return b != null && _op != null ? _op.GetValue(b) as UnityEngine.AsyncOperation : null;
        }

        /// <summary>
        /// Start at 1 so that a first Apply at stock size does not count as a factor change.
        /// </summary>
        private static float _lastFx = 1f, _lastFz = 1f;

        public static void Apply(string why)
        {
            // Without a known stock size, neither the factors nor the centre can be computed.
            if (!GridResizer.StockKnown) return;
            var wm = WorldMapManager.instance;
            if (wm == null || wm.mapNav == null) return;

            // For example, stock width 100 and current width 150 give fx = 1.5; with HalfX0 = 50
            // this makes hx = 75, i.e. 25 extra units on each side.
            float fx = (float)wm.mapNav.mapHorizontalSize / GridResizer.StockW;
            float fz = (float)wm.mapNav.mapVerticalSize / GridResizer.StockH;
            Vector3 c = GridResizer.Center;
            float hx0 = GridResizer.HalfX0, hz0 = GridResizer.HalfZ0;
            float hx = hx0 * fx, hz = hz0 * fz;
            Report.Env.Clear();
            Report.EnvLine(string.Format("[Env] fitting to {0} x {1} (x{2:0.###} / x{3:0.###}) — {4}",
                wm.mapNav.mapHorizontalSize, wm.mapNav.mapVerticalSize, fx, fz, why));
            // The 0.0001 tolerance keeps float noise from flagging a change when the size has not
            // really changed.
            bool factorChanged = Mathf.Abs(fx - _lastFx) > 0.0001f || Mathf.Abs(fz - _lastFz) > 0.0001f;
            _lastFx = fx; _lastFz = fz;

            try { Surfaces(wm, c, fx, fz); }               catch (Exception e) { Log.Ex("Env.Surfaces", e); }
            bool navChanged = false;
            try { navChanged = NavVolumes(c, hx0, hz0, hx, hz); } catch (Exception e) { Log.Ex("Env.NavVolumes", e); }
            try { Water(c, hx0, hz0, hx, hz); }            catch (Exception e) { Log.Ex("Env.Water", e); }
            try { Clouds(c, hx0, hz0, hx, hz); }           catch (Exception e) { Log.Ex("Env.Clouds", e); }
            try { Scenery(wm, c, hx0, hz0, hx, hz); }      catch (Exception e) { Log.Ex("Env.Scenery", e); }
            // Sticky OR: a pending change survives later calls that change nothing.
            NavChanged = NavChanged || factorChanged || navChanged;
        }

        private static void Surfaces(WorldMapManager wm, Vector3 c, float fx, float fz)
        {
            // With surface scaling off, factors of 1 return the surfaces to their recorded
            // originals rather than leaving them at an earlier scale.
            if (!C.ScaleMapSurfaces.Value) { fx = 1f; fz = 1f; }
            var wg = WorldMapGenerator.instance;
            if (wg != null && wg.groundModel != null && wg.groundModel.groundRend != null)
                ScaleSurface(wg.groundModel.groundRend.transform, c, fx, fz, "ground surface", false);
            var tto = wm.territoryOverlay;
            if (tto != null)
            {
                if (tto.meshRend != null) ScaleSurface(tto.meshRend.transform, c, fx, fz, "territory overlay", false);
                // The orthographic overlay camera widens with the overlay
                if (tto.overlayCamera != null && tto.overlayCamera.orthographic)
                {
                    var cam = tto.overlayCamera;
                    var o = Get(cam) ?? Put(cam, new Orig { ortho = cam.orthographicSize, pos = cam.transform.position });
                    // Sized by the larger factor so the camera's square view covers the longer
                    // axis of a non-square map.
                    cam.orthographicSize = o.ortho * Mathf.Max(fx, fz);
                    // Position scales about the map centre and keeps its height, as surfaces do.
                    cam.transform.position = new Vector3(c.x + (o.pos.x - c.x) * fx, o.pos.y, c.z + (o.pos.z - c.z) * fz);
                    Report.EnvLine("[Env] territory overlay camera ortho " + o.ortho.ToString("F2") + " -> " + cam.orthographicSize.ToString("F2"));
                }
            }
            // Grid lines keep their texel density
            if (wm.gridOverlay != null) ScaleSurface(wm.gridOverlay.transform, c, fx, fz, "grid overlay", true);
        }

        private static void ScaleSurface(Transform t, Vector3 c, float fx, float fz, string label, bool keepTexelDensity)
        {
            // The original position and scale are captured on the first call; every later call
            // scales from them.
            var o = Get(t) ?? Put(t, new Orig { pos = t.position, scale = t.localScale });
            var ls = o.scale;
            // Scale the local axis that lies along each world X/Z
            var axes = new[] { t.right, t.up, t.forward };
            // sx and sz end up as the factors applied to the texture's U and V directions.
            float sx = 1f, sz = 1f;
            // A square map has one scale factor — every horizontal axis scales together, whatever
            // the axes' names
            bool square = Mathf.Abs(fx - fz) < 0.0001f;
            for (int i = 0; i < 3; i++)
            {
                float wx = Mathf.Abs(Vector3.Dot(axes[i], Vector3.right));
                float wz = Mathf.Abs(Vector3.Dot(axes[i], Vector3.forward));
                float wy = Mathf.Abs(Vector3.Dot(axes[i], Vector3.up));
                float f = 1f;
                // On a square map, any axis that is not mostly vertical gets fx, even when it lies
                // diagonally.
                if (square)
                {
                    if (wy < 0.3f) f = fx;
                }
                else if (wx > 0.7f) f = fx;
                else if (wz > 0.7f) f = fz;
                ls[i] = o.scale[i] * f;
                // U follows local X; V follows the first horizontal one of local Y and Z, so a
                // quad whose Y lies flat and a plane whose Z lies flat both work.
                if (i == 0) sx = f;
                else if (i == 1 && wy < 0.3f) sz = f;
                else if (i == 2 && wy < 0.3f && sz == 1f) sz = f;
            }
            t.localScale = ls;
            // Keeps the object's offset from the map centre in proportion, e.g. 10 units east of
            // centre becomes 15 at fx = 1.5.
            t.position = new Vector3(c.x + (o.pos.x - c.x) * fx, o.pos.y, c.z + (o.pos.z - c.z) * fz);
            Report.EnvLine(string.Format("[Env] {0}: localScale {1} -> {2}", label, o.scale.ToString("F3"), ls.ToString("F3")));
            if (!keepTexelDensity) return;
            foreach (var r in t.GetComponentsInChildren<Renderer>(true))
            {
                if (r.sharedMaterial == null) continue;
                // Originals come from the shared material the first time, before r.material below
                // creates the renderer's own copy.
                var o2 = Get(r) ?? Put(r, new Orig { tiling = r.sharedMaterial.mainTextureScale, offset = r.sharedMaterial.mainTextureOffset });
                var m = r.material; // renderer-local instance
                // Tiling grows with the surface so each grid cell keeps its world size.
                m.mainTextureScale   = new Vector2(o2.tiling.x * sx, o2.tiling.y * sz);
                // Shifts the offset so the texture stays centred: tiling 1, sx 2 gives offset
                // -0.5, and UV 0.5 maps to 0.5*2-0.5 = 0.5 as before.
                m.mainTextureOffset  = new Vector2(o2.offset.x - 0.5f * o2.tiling.x * (sx - 1f),
                                                   o2.offset.y - 0.5f * o2.tiling.y * (sz - 1f));
                Report.EnvLine("[Env] " + label + " '" + r.name + "' tiling " + o2.tiling.ToString("F3") + " -> " + m.mainTextureScale.ToString("F3"));
            }
        }

        private static bool NavVolumes(Vector3 c, float hx0, float hz0, float hx, float hz)
        {
            bool changed = false;
            bool grow = C.GrowNavMesh.Value;
            // The manager's builder usually also turns up in the scene search; instance IDs stop
            // it being handled twice.
            var done = new HashSet<int>();
            // Gathered through the manager's own reference as well as the scene FindObjectsOfType
            var builders = new List<LocalNavMeshBuilder>(UnityEngine.Object.FindObjectsOfType<LocalNavMeshBuilder>());
            if (NavigationManager.instance != null && NavigationManager.instance.navBuilder != null)
                builders.Add(NavigationManager.instance.navBuilder);
            foreach (var b in builders)
            {
                if (b == null || !done.Add(b.GetInstanceID())) continue;
                var o = Get(b) ?? Put(b, new Orig { size = b.m_Size });
                // A volume that covers the whole map grows with it; a local window is left alone
                bool wholeMap = o.size.x >= 2f * hx0 * 0.9f && o.size.z >= 2f * hz0 * 0.9f;
                // Adds the extra half-width on each side: original 110 with hx0 50, hx 75 becomes
                // 110 + 50 = 160. With growth off, the original is restored.
                var now = wholeMap && grow
                    ? new Vector3(o.size.x + 2f * (hx - hx0), o.size.y, o.size.z + 2f * (hz - hz0))
                    : o.size;
                // Reports a change only when the size actually moved, so a rebuild is requested
                // only when needed.
                if (b.m_Size != now) { b.m_Size = now; changed = true; }
                Report.EnvLine(string.Format("[Env] LocalNavMeshBuilder '{0}': stock volume {1} ({2}), now {3}; voxel {4}; tracked {5}",
                    b.name, o.size.ToString("F1"), wholeMap ? "covers the map" : "local window - left alone", b.m_Size.ToString("F1"), b.buildVoxelSize,
                    b.m_Tracked != null ? b.m_Tracked.position.ToString("F1") : "(self)"));
            }
            if (NavigationManager.instance != null && NavigationManager.instance.navSurfaceList != null)
                foreach (var nms in NavigationManager.instance.navSurfaceList)
                {
                    // Only volume-collecting surfaces have a size that bounds what they gather.
                    if (nms == null || nms.collectObjects != CollectObjects.Volume) continue;
                    var o = Get(nms) ?? Put(nms, new Orig { size = nms.size });
                    bool wholeMap = o.size.x >= 2f * hx0 * 0.9f && o.size.z >= 2f * hz0 * 0.9f;
                    var now = wholeMap && grow
                        ? new Vector3(o.size.x + 2f * (hx - hx0), o.size.y, o.size.z + 2f * (hz - hz0))
                        : o.size;
                    if (nms.size != now) { nms.size = now; changed = true; }
                    Report.EnvLine("[Env] NavMeshSurface '" + nms.name + "' volume " + o.size.ToString("F1") + " -> " + nms.size.ToString("F1"));
                }
            return changed;
        }

        private static void Water(Vector3 c, float hx0, float hz0, float hx, float hz)
        {
            foreach (var w in UnityEngine.Object.FindObjectsOfType<LPWAsset.LowPolyWaterScript>())
            {
                var o = Get(w);
                // Grid counts and renderer bounds are captured on first sight, so later calls
                // measure against the stock water rather than the grown mesh.
                if (o == null) { o = Put(w, new Orig { sx = w.sizeX, sz = w.sizeZ }); o.hasB = Bounds(w.gameObject, out o.b); }
                if (!o.hasB) { Report.EnvLine("[Env] water '" + w.name + "': no renderers, left alone"); continue; }
                float exX = o.b.extents.x, exZ = o.b.extents.z;
                // Map-wide means the water contains the map centre and reaches at least 80% of the
                // stock half-size on both axes.
                bool mapWide = o.b.min.x <= c.x && o.b.max.x >= c.x && o.b.min.z <= c.z && o.b.max.z >= c.z
                               && exX >= hx0 * 0.8f && exZ >= hz0 * 0.8f;
                if (!mapWide) { Report.EnvLine("[Env] water '" + w.name + "': not map-wide (" + o.b.size.ToString("F0") + "), left alone"); continue; }
                float gx = 1f, gz = 1f;
                // Keeps the margin beyond the old edge: extent 60, hx0 50, hx 75 gives (75+10)/60
                // ≈ 1.417; Max keeps it from shrinking below the original.
                if (C.GrowWater.Value) { gx = Mathf.Max(1f, (hx + (exX - hx0)) / exX); gz = Mathf.Max(1f, (hz + (exZ - hz0)) / exZ); }
                // The small subtraction stops float error, such as 170.00001, from rounding up one
                // extra cell; sizeX 120 at 1.417 gives 170.
                int nx = Mathf.CeilToInt(o.sx * gx - 0.001f), nz = Mathf.CeilToInt(o.sz * gz - 0.001f);
                // Regenerating is skipped when the counts are unchanged.
                if (nx != w.sizeX || nz != w.sizeZ)
                {
                    w.sizeX = nx; w.sizeZ = nz;
                    w.Generate();
                    Report.EnvLine("[Env] water '" + w.name + "': grid " + o.sx + "x" + o.sz + " -> " + nx + "x" + nz + " (margin beyond the edge preserved)");
                }
            }
        }

        private static void Clouds(Vector3 c, float hx0, float hz0, float hx, float hz)
        {
            foreach (var cs in UnityEngine.Object.FindObjectsOfType<CloudSystem>())
            {
                var o = Get(cs) ?? Put(cs, new Orig { wb = cs.worldBounds });
                // worldBounds is read as signed half-extents; map-wide means both magnitudes reach
                // 80% of the stock half-size.
                bool mapWide = Mathf.Abs(o.wb.x) >= hx0 * 0.8f && Mathf.Abs(o.wb.y) >= hz0 * 0.8f;
                // Grows the magnitude by the extra half-width and keeps the sign, e.g. -60 with 25
                // extra becomes -85.
                Vector2 now = mapWide && C.GrowClouds.Value
                    ? new Vector2(Mathf.Sign(o.wb.x) * (Mathf.Abs(o.wb.x) + (hx - hx0)), Mathf.Sign(o.wb.y) * (Mathf.Abs(o.wb.y) + (hz - hz0)))
                    : o.wb;
                // Written on every call, so turning growth off restores the original bounds.
                cs.worldBounds = now;
                Report.EnvLine("[Env] clouds '" + cs.name + "': bounds " + o.wb.ToString("F0") + " -> " + now.ToString("F0") + (mapWide ? "" : " (not map-wide, left alone)"));
            }
        }

        private static void Scenery(WorldMapManager wm, Vector3 c, float hx0, float hz0, float hx, float hz)
        {
            // Our own surface objects must stay exactly where the rescale put them
            var keep = new HashSet<int>();
            var wg = WorldMapGenerator.instance;
            if (wg != null && wg.groundModel != null && wg.groundModel.groundRend != null)
                keep.Add(wg.groundModel.groundRend.transform.root.GetInstanceID());
            if (wm.territoryOverlay != null) keep.Add(wm.territoryOverlay.transform.root.GetInstanceID());
            if (wm.gridOverlay != null) keep.Add(wm.gridOverlay.transform.root.GetInstanceID());
            if (Plugin.Instance != null) keep.Add(Plugin.Instance.transform.root.GetInstanceID());

            var scenes = new List<Scene>();
            // Every loaded scene is searched, not just the active one.
            for (int i = 0; i < SceneManager.sceneCount; i++) scenes.Add(SceneManager.GetSceneAt(i));
            int moved = 0, hidden = 0, roots = 0;
            foreach (var sc in scenes)
            {
                if (!sc.isLoaded) continue;
                foreach (var go in sc.GetRootGameObjects())
                {
                    if (go == null || keep.Contains(go.transform.GetInstanceID())) continue;
                    string n = go.name;
                    // Combined meshes and the timing and loader roots are left untouched.
                    if (n.IndexOf("Combined", StringComparison.OrdinalIgnoreCase) >= 0
                        || n.StartsWith("Timing Controller") || n.StartsWith("BepInEx")) continue;
                    bool gameplay = false;
                    foreach (var t in Gameplay) if (go.GetComponentInChildren(t, true) != null) { gameplay = true; break; }
                    if (gameplay) continue;
                    var o = Get(go.transform);
                    // The original position and the renderer/terrain bounds are captured once;
                    // later moves are offsets from that position.
                    if (o == null) { o = Put(go.transform, new Orig { pos = go.transform.position }); o.hasB = StaticBounds(go, out o.b); }
                    if (!o.hasB) continue;
                    roots++;
                    // Which side of the stock grid the piece's centre lies on (0 = within it on that axis)
                    float dxs = o.b.center.x > c.x + hx0 ? 1f : o.b.center.x < c.x - hx0 ? -1f : 0f;
                    float dzs = o.b.center.z > c.z + hz0 ? 1f : o.b.center.z < c.z - hz0 ? -1f : 0f;
                    // A piece whose centre lies within the stock grid on both axes stays where it
                    // is.
                    if (dxs == 0f && dzs == 0f) continue;
                    bool oldGrid = o.b.min.x <= c.x - hx0 && o.b.max.x >= c.x + hx0
                                && o.b.min.z <= c.z - hz0 && o.b.max.z >= c.z + hz0;
                    if (oldGrid) continue; // spans the stock grid: keep it fully where it is
                    // Pushes outward by the extra half-width on each outside axis; a corner piece
                    // moves diagonally. With hx0 50 and hx 75, d.x is ±25.
                    var d = new Vector3(dxs * (hx - hx0), 0f, dzs * (hz - hz0));
                    // batched static renderers ignore instance moves — hide those instead
                    bool anyStatic = false;
                    foreach (var r in go.GetComponentsInChildren<Renderer>(true))
                        if (r.isPartOfStaticBatch) { anyStatic = true; break; }
                    if (!anyStatic)
                    {
                        // With moving off, the piece returns to its original position.
                        var np = C.MoveScenery.Value ? o.pos + d : o.pos;
                        if (go.transform.position != np) { go.transform.position = np; moved++;
                            Report.EnvLine("[Env] scenery '" + n + "' moved by " + (np - o.pos).ToString("F1")); }
                    }
                    else
                    {
                        // a static piece the new land now covers would ghost inside it
                        bool inside = d != Vector3.zero && o.b.max.x > c.x - hx && o.b.min.x < c.x + hx
                                      && o.b.max.z > c.z - hz && o.b.min.z < c.z + hz;
                        bool stuck = inside && C.HideStuckScenery.Value;
                        // A non-stuck piece is made visible again, which undoes an earlier hiding.
                        bool changed = SetVisible(go, o, !stuck);
                        if (changed)
                        { if (stuck) hidden++; Report.EnvLine("[Env] static scenery '" + n + "' " + (stuck ? "hidden (inside new land)" : "restored")); }
                    }
                }
            }
            Report.EnvLine("[Env] scenery roots examined " + roots + ", moved " + moved + ", hidden " + hidden);
        }

        private static bool SetVisible(GameObject root, Orig o, bool visible)
        {
            var rs = root.GetComponentsInChildren<Renderer>(true);
            var cs = root.GetComponentsInChildren<Collider>(true);
            // Original enabled states are taken on the first call, before any hiding, and drive
            // every later restore.
            if (o.rend == null) { o.rend = new bool[rs.Length]; for (int i = 0; i < rs.Length; i++) o.rend[i] = rs[i].enabled;
                                  o.col = new bool[cs.Length]; for (int i = 0; i < cs.Length; i++) o.col[i] = cs[i].enabled; }
            bool changed = false;
            // Showing restores only what was originally enabled; the length check guards against
            // the child count changing.
            for (int i = 0; i < rs.Length && i < o.rend.Length; i++) { bool e = visible && o.rend[i]; if (rs[i].enabled != e) { rs[i].enabled = e; changed = true; } }
            for (int i = 0; i < cs.Length && i < o.col.Length; i++) { bool e = visible && o.col[i]; if (cs[i].enabled != e) { cs[i].enabled = e; changed = true; } }
            return changed;
        }

        private static bool Bounds(GameObject go, out Bounds b)
        {
            // Only enabled renderers count; false means nothing to measure, and the out value is
            // then unusable.
            b = new Bounds(); bool any = false;
            foreach (var r in go.GetComponentsInChildren<Renderer>(true))
            {
                if (!r.enabled) continue;
                if (!any) { b = r.bounds; any = true; } else b.Encapsulate(r.bounds);
            }
            return any;
        }

        // Mesh and skinned renderers plus terrains only; colliders are not counted
        private static bool StaticBounds(GameObject go, out Bounds b)
        {
            // Unlike Bounds, particle, line and other renderer types are ignored.
            b = new Bounds(); bool any = false;
            foreach (var r in go.GetComponentsInChildren<Renderer>(true))
            {
                if (!r.enabled || !(r is MeshRenderer || r is SkinnedMeshRenderer)) continue;
                if (!any) { b = r.bounds; any = true; } else b.Encapsulate(r.bounds);
            }
            foreach (var t in go.GetComponentsInChildren<Terrain>(true))
            {
                if (t.terrainData == null) continue;
                // A terrain's position is its corner, so the centre is offset by half its size.
                var tb = new Bounds(t.GetPosition() + t.terrainData.size * 0.5f, t.terrainData.size);
                if (!any) { b = tb; any = true; } else b.Encapsulate(tb);
            }
            return any;
        }

        /// <summary>
        /// After a scene load, newly created objects get new instance IDs, so their originals are
        /// captured fresh by the Apply call.
        /// </summary>
        public static void ReapplyAfterSceneLoad()
        {
            var wm = WorldMapManager.instance;
            if (!GridResizer.StockKnown || wm == null || wm.mapNav == null) return;
            Apply("scene loaded");
        }
    }
}
