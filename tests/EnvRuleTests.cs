using System.Linq;
using System.Reflection;
using LPWAsset;
using MEC;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UngodlyReignfallMapGen;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    // The rules under J6, J7, J11 and J12, in-process: Env through GridResizer.Ensure, the warm-up
    // through Co.AfterMapReady, highlights and the minimap through the patched game methods. The
    // stock map is 80 x 80 tiles of 10, centred on the origin: half-size 400, 600 at 120, 800 at 160.
    public class EnvRuleTests
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        static void Size(int side) { GridResizer.Ensure(side, side, "test"); }

        static void Stock() { GridResizer.Ensure(GridResizer.StockW, GridResizer.StockH, "test"); }

        static GameObject Root(string name)
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
                foreach (GameObject go in SceneManager.GetSceneAt(i).GetRootGameObjects())
                    if (go.name == name) return go;
            return null;
        }

        // A 20 x 10 x 20 box standing at pos.
        static GameObject Box(string name, Vector3 pos)
        {
            var m = new Mesh();
            m.vertices = new[] { new Vector3(-10f, 0f, -10f), new Vector3(10f, 10f, 10f), new Vector3(10f, 0f, -10f) };
            m.triangles = new[] { 0, 1, 2 };
            m.RecalculateBounds();
            var go = new GameObject(name);
            go.AddComponent<MeshFilter>().sharedMesh = m;
            go.AddComponent<MeshRenderer>();
            go.transform.position = pos;
            return go;
        }

        // A volume that covers the map grows by the growth past each edge; a local window and a
        // surface that does not collect by volume keep theirs. Only a real change asks for a rebake.
        [Fact]
        public void NavVolumeGrowsOnlyWhenItCoversTheMap()
        {
            World.Up();
            LocalNavMeshBuilder main = NavigationManager.instance.navBuilder;
            NavMeshSurface vol = NavigationManager.instance.navSurfaceList[0];
            var local = new GameObject("LocalWindow").AddComponent<LocalNavMeshBuilder>();
            local.m_Size = new Vector3(100f, 60f, 100f);
            var all = new GameObject("AllSurface").AddComponent<NavMeshSurface>();
            all.size = new Vector3(800f, 60f, 800f);
            NavigationManager.instance.navSurfaceList.Add(all);
            try
            {
                Stock();
                Env.NavChanged = false;
                Size(120);
                Assert.Equal(new Vector3(1220f, 60f, 1220f), main.m_Size);
                Assert.Equal(new Vector3(1200f, 60f, 1200f), vol.size);
                Assert.Equal(new Vector3(100f, 60f, 100f), local.m_Size);
                Assert.Equal(new Vector3(800f, 60f, 800f), all.size);
                Assert.True(Env.NavChanged);
                Env.NavChanged = false;
                Size(120);
                Assert.False(Env.NavChanged);
                C.GrowNavMesh.Value = false;
                Size(120);
                Assert.Equal(new Vector3(820f, 60f, 820f), main.m_Size);
                Assert.True(Env.NavChanged);
            }
            finally
            {
                C.GrowNavMesh.Value = true;
                NavigationManager.instance.navSurfaceList.Remove(all);
                Object.Destroy(local.gameObject);
                Object.Destroy(all.gameObject);
                Stock();
                Env.NavChanged = false;
            }
        }

        // The sea (50 cells of 20: 100 past the stock edge) keeps that margin at every size and is
        // back at its stock grid at stock size; a pond is not map-wide and is left alone. Clouds grow
        // by the growth past the edge and keep their sign.
        [Fact]
        public void WaterKeepsItsMarginAndCloudsKeepTheirSign()
        {
            World.Up();
            var sea = Root("Water").GetComponent<LowPolyWaterScript>();
            var pondGo = new GameObject("Pond");
            pondGo.AddComponent<MeshFilter>();
            pondGo.AddComponent<MeshRenderer>();
            var pond = pondGo.AddComponent<LowPolyWaterScript>();
            pond.sizeX = pond.sizeZ = 5;
            pond.Generate();
            var cloud = new GameObject("Clouds2").AddComponent<CloudSystem>();
            cloud.worldBounds = new Vector2(-450f, 500f);
            try
            {
                Stock();
                foreach (int side in new[] { 120, 160 })
                {
                    Size(side);
                    float half = side * 5f;
                    Assert.Equal(100f, sea.sizeX * sea.cellSize / 2f - half);
                    Assert.Equal(100f, sea.sizeZ * sea.cellSize / 2f - half);
                    Assert.Equal(5, pond.sizeX);
                    Assert.Equal(new Vector2(-(half + 50f), half + 100f), cloud.worldBounds);
                }
                Stock();
                Assert.Equal(50, sea.sizeX);
                Assert.Equal(new Vector2(-450f, 500f), cloud.worldBounds);
            }
            finally
            {
                Object.Destroy(pondGo);
                Object.Destroy(cloud.gameObject);
                Stock();
            }
        }

        // Movable scenery moves out by the growth on each side it lies outside, from where it first
        // stood, and is back there at stock size; with MoveScenery off it stays put.
        [Fact]
        public void SceneryMovesByTheGrowthOnEachSideItLiesOutside()
        {
            World.Up();
            Transform hills = Root("Scenery_Hills").transform; // at x 480: outside on +x only
            GameObject corner = Box("CornerRock", new Vector3(-450f, 0f, -450f));
            try
            {
                Stock();
                Size(120);
                Assert.Equal(new Vector3(680f, 0f, 0f), hills.position);
                Assert.Equal(new Vector3(-650f, 0f, -650f), corner.transform.position);
                Size(160);
                Assert.Equal(new Vector3(880f, 0f, 0f), hills.position);
                Assert.Equal(new Vector3(-850f, 0f, -850f), corner.transform.position);
                C.MoveScenery.Value = false;
                Size(160);
                Assert.Equal(new Vector3(480f, 0f, 0f), hills.position);
                C.MoveScenery.Value = true;
                Size(120);
                Stock();
                Assert.Equal(new Vector3(480f, 0f, 0f), hills.position);
                Assert.Equal(new Vector3(-450f, 0f, -450f), corner.transform.position);
            }
            finally
            {
                C.MoveScenery.Value = true;
                Object.Destroy(corner);
                Stock();
            }
        }

        // A static-batched piece the new land covers is hidden (unless HideStuckScenery is off)
        // and shown again at stock size with only the renderers that were on; one beyond the new
        // edge stays shown.
        [Fact]
        public void StaticSceneryIsHiddenInsideNewLandAndRestored()
        {
            World.Up();
            Renderer cliffs = Root("Scenery_Cliffs").GetComponent<Renderer>(); // z 450 to 490
            GameObject stuck = Box("StuckRock", new Vector3(-500f, 0f, 0f));
            Renderer off = Box("StuckRockPart", Vector3.zero).GetComponent<Renderer>();
            off.transform.SetParent(stuck.transform, false);
            off.enabled = false;
            StaticBatchingUtility.Combine(stuck);
            GameObject far = Box("FarRock", new Vector3(0f, 0f, -1000f));
            StaticBatchingUtility.Combine(far);
            try
            {
                Stock();
                Size(120);
                Assert.False(cliffs.enabled);
                Assert.False(stuck.GetComponent<Renderer>().enabled);
                Assert.True(far.GetComponent<Renderer>().enabled);
                C.HideStuckScenery.Value = false;
                Size(120);
                Assert.True(cliffs.enabled);
                C.HideStuckScenery.Value = true;
                Size(120);
                Stock();
                Assert.True(cliffs.enabled);
                Assert.True(stuck.GetComponent<Renderer>().enabled);
                Assert.False(off.enabled);
            }
            finally
            {
                C.HideStuckScenery.Value = true;
                Object.Destroy(stuck);
                Object.Destroy(far);
                Stock();
            }
        }

        // The warm-up waits for the bake that starts after its own start, not the one already
        // running, then holds the loading screen while loading goes on and releases it after.
        [Fact]
        public void WarmupLatchesTheNextBakeAndReleasesTheHoldAfterLoading()
        {
            World.Up();
            GameManager gm = GameManager.instance;
            LoadingScreen ls = GameGUI.instance.loadingScreen;
            LocalNavMeshBuilder b = NavigationManager.instance.navBuilder;
            Vector3 size = b.m_Size;
            try
            {
                World.Frames(100); // no bake left running
                gm.isLoading = true;
                typeof(GameManager).GetField("loadingFramesLeft", Private).SetValue(gm, 100000);
                ls.Show();
                b.m_Size = size + new Vector3(10f, 0f, 10f);
                World.Frames(1); // a 45-frame bake is running when the warm-up starts
                Env.NavChanged = true;
                Co.AfterMapReady("test");
                b.m_Size = size + new Vector3(20f, 0f, 20f); // the next bake starts after it
                World.Frames(60);
                Assert.True(Co.WarmupActive);
                Assert.NotEqual("Finishing up", Co.WarmupText);
                Assert.True(ls.pauseFade);
                World.Frames(60);
                Assert.Equal("Finishing up", Co.WarmupText);
                Assert.True(ls.pauseFade);
                gm.isLoading = false;
                World.Frames(2);
                Assert.False(Co.WarmupActive);
                Assert.False(ls.pauseFade);
                Assert.StartsWith("[NavMesh] warm-up after 'test': ", Report.Status.Last());
                Assert.DoesNotContain("time limit", Report.Status.Last());
            }
            finally
            {
                Timing.KillCoroutines(Co.WarmTag);
                Co.WarmupActive = false;
                gm.isLoading = false;
                ls.pauseFade = false;
                ls.gameObject.SetActive(false);
                b.m_Size = size;
                World.Frames(100);
            }
        }

        // With no new bake the warm-up ends at its limit (5 s at the least) and leaves alone a
        // pause it did not take; a request made while the warm-up is off is dropped; loading
        // that outlasts the limit is held at most 10 s more, then let go.
        [Fact]
        public void WarmupEndsAtItsLimitAndKeepsAForeignPause()
        {
            World.Up();
            GameManager gm = GameManager.instance;
            LoadingScreen ls = GameGUI.instance.loadingScreen;
            float limit = C.NavMeshWarmupTimeout.Value;
            try
            {
                World.Frames(100);
                C.NavMeshWarmup.Value = false;
                Env.NavChanged = true;
                Co.AfterMapReady("off");
                Assert.False(Env.NavChanged);
                C.NavMeshWarmup.Value = true;
                Co.AfterMapReady("off");
                Assert.False(Co.WarmupActive);

                C.NavMeshWarmupTimeout.Value = 5f;
                ls.Show();
                ls.pauseFade = true;
                Env.NavChanged = true;
                Co.AfterMapReady("limit");
                World.Frames(290);
                Assert.True(Co.WarmupActive);
                World.Frames(20);
                Assert.False(Co.WarmupActive);
                Assert.True(ls.pauseFade);
                Assert.StartsWith("[NavMesh] warm-up after 'limit': 5.0 s (time limit reached, play continues);", Report.Status.Last());

                ls.pauseFade = false;
                gm.isLoading = true;
                typeof(GameManager).GetField("loadingFramesLeft", Private).SetValue(gm, 100000);
                Env.NavChanged = true;
                Co.AfterMapReady("cap");
                World.Frames(890);
                Assert.Equal("Finishing up", Co.WarmupText);
                Assert.True(Co.WarmupActive);
                World.Frames(20);
                Assert.False(Co.WarmupActive);
                Assert.False(ls.pauseFade);
            }
            finally
            {
                Timing.KillCoroutines(Co.WarmTag);
                Co.WarmupActive = false;
                gm.isLoading = false;
                C.NavMeshWarmup.Value = true;
                C.NavMeshWarmupTimeout.Value = limit;
                ls.pauseFade = false;
                ls.gameObject.SetActive(false);
            }
        }

        // New tiles get no highlight up front; UpdateHighlight makes none for a tile outside the
        // building being placed.
        [Fact]
        public void HighlightIsMadeOnlyForThePlacedBuildingsTiles()
        {
            World.Up();
            ControlManager cm = ControlManager.instance;
            try
            {
                Size(120);
                MapNavKit.MapNavNode[] grid = WorldMapManager.instance.mapNav.grid;
                var corner = (WorldMapTile)grid[0];
                var near = (WorldMapTile)grid[3 * 120 + 3];
                corner.UpdateHighlight(); // nothing is being placed
                Assert.True(corner.highlight == null);
                cm.StartPlacing(0, 0);
                near.UpdateHighlight();
                Assert.True(near.highlight == null);
            }
            finally
            {
                if (cm.currentConstructBuilding != null) Object.Destroy(cm.currentConstructBuilding.gameObject);
                cm.currentConstructBuilding = null;
                cm.hoverTile = null;
                Stock();
            }
        }

        // A postfix that finds the same objects installed destroys nothing.
        [Fact]
        public void MinimapFixDestroysOnlyWhatACallReplaced()
        {
            World.Up();
            Minimap mm = Minimap.instance;
            FieldInfo spr = typeof(Minimap).GetField("mapSprite", Private);
            mm.UpdateBaseMap();
            typeof(Patches).GetMethod("MmBase_Post", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null,
                new object[] { mm, new Patches.MmState { Tex = mm.mapTexture, Spr = (Sprite)spr.GetValue(mm) } });
            Assert.True(mm.mapTexture != null && (Sprite)spr.GetValue(mm) != null);
        }
    }
}
