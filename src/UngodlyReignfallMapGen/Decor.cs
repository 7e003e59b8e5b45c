/*
 * Builds combined meshes for grass and rock decoration over the world map tiles. Each build
 * scatters random instances per tile and takes their mesh parts from a cached template of the
 * prefab. It adds every part to a batch keyed by category, material and tile chunk. A batch
 * becomes a new GameObject when it would pass its vertex budget, and the rest are flushed at the
 * end into g.combinedModels. Meshes and material copies made here go into Owned for ReleaseOwned
 * to destroy, and a failed build destroys the GameObjects it made and rethrows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace UngodlyReignfallMapGen
{
    static class Decor
    {
        /// <summary>
        /// Combined meshes from Flush and material copies from Copy; GameObjects are not kept here,
        /// so they outlive ReleaseOwned.
        /// </summary>
        static readonly List<UnityEngine.Object> Owned = new List<UnityEngine.Object>();
        /// <summary>
        /// Templates keyed by prefab instance ID * 2 plus 1 when only the first renderer is wanted;
        /// both Build methods clear it at the start.
        /// </summary>
        static readonly Dictionary<int, Tpl> Tpls = new Dictionary<int, Tpl>();
        /// <summary>
        /// Material copies per category and source material; cleared with Owned so no entry points
        /// at a destroyed material.
        /// </summary>
        static readonly Dictionary<long, Material> MatCopies = new Dictionary<long, Material>();

        sealed class Part
        {
            public Mesh Mesh;
            public Material Mat;
            /// <summary>
            /// Maps the part's local space into the prefab root's local space.
            /// </summary>
            public Matrix4x4 Rel;
            public int Verts;
        }
        sealed class Tpl
        {
            public Part[] Parts;
            /// <summary>
            /// World rotation of the prefab root, applied before the random yaw.
            /// </summary>
            public Quaternion RootRot;
        }
        sealed class Batch
        {
            public string Name;
            public Material Mat;
            public readonly List<CombineInstance> List = new List<CombineInstance>(256);
            /// <summary>
            /// Vertex budget for one combined object; Serial numbers the objects flushed from this
            /// batch.
            /// </summary>
            public int Limit;
            public int Verts;
            public int Serial;
        }
        struct Key : IEquatable<Key>
        {
            /// <summary>
            /// Category: 0 grass, 1 fertile grass, 2 deposits. Mat is the source material's
            /// instance ID, or 0 when it has none.
            /// </summary>
            public int Cat;
            public int Mat;
            public int Cx;
            public int Cz;
            public bool Equals(Key o) { return Cat == o.Cat && Mat == o.Mat && Cx == o.Cx && Cz == o.Cz; }
            public override bool Equals(object o) { return o is Key && Equals((Key)o); }
            public override int GetHashCode() { return (((Cat * 397) ^ Mat) * 397 ^ Cx) * 397 ^ Cz; }
        }

        /// <summary>
        /// Counts from the most recent build: GameObjects made and instances placed.
        /// </summary>
        public static int LastObjects;
        public static int LastInstances;

        public static void ReleaseOwned()
        {
            foreach (var o in Owned)
            {
                // Unity's null comparison also skips objects already destroyed elsewhere.
                if (o != null) UnityEngine.Object.Destroy(o);
            }
            Owned.Clear();
            MatCopies.Clear();
        }

        /// <summary>
        /// Walks up from t and checks activeSelf on each transform up to and including root; any
        /// inactive one excludes the renderer.
        /// </summary>
        static bool ActiveChain(Transform t, Transform root)
        {
            for (var c = t; c != null; c = c.parent)
            {
                if (!c.gameObject.activeSelf) return false;
                if (c == root) break;
            }
            return true;
        }

        // first: stop at the first active mesh renderer.
        static Tpl Template(GameObject prefab, bool first)
        {
            Tpl t;
            // Example: prefab ID 100 gives key 201 with first set and 200 without, so the two
            // modes cache separately.
            int key = prefab.GetInstanceID() * 2 + (first ? 1 : 0);
            if (Tpls.TryGetValue(key, out t))
            {
                return t;
            }
            var parts = new List<Part>();
            var root = prefab.transform;
            Matrix4x4 inv = root.worldToLocalMatrix;
            foreach (var r in prefab.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (!ActiveChain(r.transform, root)) continue;
                var mf = r.GetComponent<MeshFilter>();
                // In first mode, a first active renderer with no mesh adds a placeholder and stops
                // the loop; RemoveAll then leaves zero parts, which BuildGrass skips.
                if (first && parts.Count == 0 && (mf == null || mf.sharedMesh == null)) { parts.Add(null); break; }
                if (mf == null || mf.sharedMesh == null) continue;
                parts.Add(new Part
                {
                    Mesh = mf.sharedMesh,
                    Mat = r.sharedMaterial,
                    Rel = inv * r.transform.localToWorldMatrix,
                    Verts = mf.sharedMesh.vertexCount
                });
                if (first) break;
            }
            parts.RemoveAll(p => p == null);
            t = new Tpl { Parts = parts.ToArray(), RootRot = root.rotation };
            Tpls[key] = t;
            return t;
        }

        static Material Copy(int cat, Material src)
        {
            if (src == null) return null;
            // The uint cast stops a negative instance ID from sign-extending over the category
            // bits: cat 1, ID -5 gives 0x1_00000000 ^ 0xFFFFFFFB = 0x1FFFFFFFB.
            long key = ((long)cat << 32) ^ (uint)src.GetInstanceID();
            Material m;
            if (!MatCopies.TryGetValue(key, out m))
            {
                m = new Material(src);
                Owned.Add(m);
                MatCopies[key] = m;
            }
            return m;
        }

        static void Add(Dictionary<Key, Batch> groups, List<GameObject> made, int cat, string name, WorldMapTile tile, Part part, Matrix4x4 m, int limit)
        {
            // Chunking uses the source tile's axial coordinates. Example: chunk 8, q 17, r -3
            // gives Cx 2, Cz 0, because integer division truncates toward zero and r from -7 to 7
            // all land in chunk 0.
            int chunk = Mathf.Max(1, C.DecorationChunkTiles.Value);
            var key = new Key
            {
                Cat = cat,
                Mat = part.Mat != null ? part.Mat.GetInstanceID() : 0,
                Cx = tile.q / chunk,
                Cz = tile.r / chunk
            };
            Batch b;
            if (!groups.TryGetValue(key, out b))
            {
                b = new Batch
                {
                    Name = name + "_" + key.Cx + "_" + key.Cz,
                    Mat = Copy(cat, part.Mat),
                    Limit = limit
                };
                groups[key] = b;
            }
            // Flushes before adding only when the batch already holds something, so a single part
            // over the limit still forms an object of its own.
            if (b.Verts + part.Verts > b.Limit && b.List.Count > 0) Flush(b, made);
            // Only submesh 0 of each part is combined.
            b.List.Add(new CombineInstance { mesh = part.Mesh, transform = m, subMeshIndex = 0 });
            b.Verts += part.Verts;
        }

        static void Flush(Batch b, List<GameObject> made)
        {
            if (b.List.Count == 0) return;
            // The object stays at the origin with no rotation because each CombineInstance already
            // carries a world matrix.
            var go = new GameObject(b.Name + "_" + b.Serial++);
            go.transform.position = Vector3.zero;
            go.transform.rotation = Quaternion.identity;
            var mr = go.AddComponent<MeshRenderer>();
            var mf = go.AddComponent<MeshFilter>();
            var m = new Mesh { name = go.name };
            // Merges submeshes and applies the matrices. The 60000 and 55000 budgets stay below
            // 65535, the vertex limit of Unity's default 16-bit index buffer.
            m.CombineMeshes(b.List.ToArray(), true, true);
            Owned.Add(m);
            mf.sharedMesh = m;
            mr.sharedMaterial = b.Mat;
            made.Add(go);
            b.List.Clear();
            b.Verts = 0;
        }

        static void Finish(WorldMapGenerator g, Dictionary<Key, Batch> groups, List<GameObject> made)
        {
            // Writes out whatever remains in each batch below its limit.
            foreach (var b in groups.Values) Flush(b, made);
            g.combinedModels.AddRange(made);
            LastObjects = made.Count;
        }

        static void Abort(List<GameObject> made)
        {
            // Only the GameObjects are destroyed; their meshes stay in Owned until ReleaseOwned.
            for (int i = 0; i < made.Count; i++)
            {
                if (made[i] != null) UnityEngine.Object.Destroy(made[i]);
            }
        }

        public static void BuildGrass(WorldMapGenerator g)
        {
            var man = WorldMapManager.instance;
            var groups = new Dictionary<Key, Batch>();
            var made = new List<GameObject>();
            Tpls.Clear();
            int count = 0;
            try
            {
                // Example: density 0.5 turns n = 40 into 20 instances. Values outside 0.25 to 2
                // are clamped first.
                float scale = Mathf.Clamp(C.GrassDensity.Value, 0.25f, 2f);
                foreach (WorldMapTile tile in man.allTiles)
                {
                    if (tile == null) continue;
                    if (tile.fertile ? g.grassFertileModels.Count <= 0 : g.grassModels.Count <= 0) continue;
                    // Fertile tiles always get grass; other tiles only when hasGrass is set.
                    if (!tile.fertile && !tile.hasGrass) continue;
                    // Integer Random.Range excludes the upper bound, so n is 30 to 49 before
                    // scaling.
                    int n = Random.Range(30, 50);
                    if (scale != 1f) n = Mathf.RoundToInt(n * scale);
                    for (int k = 0; k < n; k++)
                    {
                        var prefab = tile.fertile ? g.grassFertileModels[Random.Range(0, g.grassFertileModels.Count)] : g.grassModels[Random.Range(0, g.grassModels.Count)];
                        if (!prefab) continue;
                        Vector3 pos = tile.position + Random.insideUnitSphere * 10f;
                        WorldMapTile tileAtPosition = man.GetTileAtPosition(pos);
                        // Scatter points within 10 units that land on water, on a cliff or off the
                        // map are dropped, but the chunk key still uses the source tile.
                        if (tileAtPosition == null || tileAtPosition.isWater || tileAtPosition.hasCliff) continue;
                        float v = Random.Range(0.3f, 0.6f);
                        if (tile.fertile) v = Random.Range(0.4f, 0.8f);
                        int angle = Random.Range(0, 360);
                        var gt = Template(prefab, true);
                        if (gt.Parts.Length == 0) continue;
                        // Height is forced to 0; scale v is uniform and larger on fertile tiles
                        // (0.4 to 0.8 against 0.3 to 0.6).
                        var m = Matrix4x4.TRS(new Vector3(pos.x, 0f, pos.z), gt.RootRot * Quaternion.AngleAxis(angle, Vector3.up), new Vector3(v, v, v));
                        Add(groups, made, tile.fertile ? 1 : 0, tile.fertile ? "FertileCombined" : "GrassCombined", tile, gt.Parts[0], m * gt.Parts[0].Rel, 60000);
                        count++;
                    }
                }
                Finish(g, groups, made);
                LastInstances = count;
            }
            catch { Abort(made); throw; }
        }

        public static void BuildRocks(WorldMapGenerator g)
        {
            WorldMapManager man = WorldMapManager.instance;
            var groups = new Dictionary<Key, Batch>();
            var made = new List<GameObject>();
            Tpls.Clear();
            int count = 0;
            try
            {
                float scale = Mathf.Clamp(C.RockDensity.Value, 0.25f, 2f);
                foreach (WorldMapTile tile in man.allTiles)
                {
                    if (tile == null || tile.resourceDeposit == null) continue;
                    ResourceDepositType depositType = tile.resourceDeposit.depositType;
                    // Only stone and iron deposits get rocks; each uses its own model list.
                    if (depositType != ResourceDepositType.Stone && depositType != ResourceDepositType.Iron) continue;
                    List<GameObject> list = depositType == ResourceDepositType.Stone ? g.stoneModels : g.ironModels;
                    if (list.Count <= 0) continue;
                    int n = Random.Range(40, 50);
                    if (scale != 1f) n = Mathf.RoundToInt(n * scale);
                    for (int k = 0; k < n; k++)
                    {
                        GameObject prefab = list[Random.Range(0, list.Count)];
                        Vector3 positionInTile = tile.GetRandomPositionInTile();
                        int angle = Random.Range(0, 360);
                        // Random draws happen before the prefab check, so a skipped null prefab
                        // still uses up its random values.
                        Vector3 size = new Vector3(Random.Range(1f, 3f), Random.Range(1f, 1.5f), Random.Range(1f, 3f));
                        if (!prefab) continue;
                        var tpl = Template(prefab, false);
                        var m = Matrix4x4.TRS(positionInTile, tpl.RootRot * Quaternion.AngleAxis(angle, Vector3.up), size);
                        // Every active mesh part of the prefab is placed, while count still rises
                        // once per instance.
                        foreach (var part in tpl.Parts)
                            Add(groups, made, 2, "DepositCombined", tile, part, m * part.Rel, 55000);
                        count++;
                    }
                }
                Finish(g, groups, made);
                LastInstances = count;
            }
            catch { Abort(made); throw; }
        }
    }
}
