// The host's part: loads the plug-in as the plugin loader does, builds the game's scene (stand-in)
// and plays the game from commands read on standard input, one a line (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using MEC;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    internal static class Program
    {
        /// <summary>
        /// The manager object that holds the plug-in components. Quit destroys it, and that is what
        /// unloads them.
        /// </summary>
        static GameObject _loader;

        /// <summary>
        /// Plug-ins are added before GameScene.Build, so their Awake runs before the scene exists.
        /// Input then runs one command a line until end of input or quit, and both paths finish in
        /// Quit.
        /// </summary>
        static int Main()
        {
            _loader = LoadPlugins(typeof(UngodlyReignfallMapGen.Plugin).Assembly);
            GameScene.Build();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Splits into at most three parts, so the last part keeps its inner spaces: "input
                // 4 hello world" gives input, 4 and "hello world". Trimming first makes a blank or
                // all-space line come out as zero parts, and that line is skipped.
                string[] a = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (a.Length == 0) continue;
                if (a[0] == "quit") break;
                // A failing command is printed and the loop goes on, so a bad argument such as
                // "frames x" (FormatException) does not end the session.
                try { Run(a); }
                catch (Exception e) { Console.WriteLine("[Host] " + a[0] + " failed: " + e); }
            }
            Quit();
            return 0;
        }

        // As the loader does: one manager object, a component for each plug-in class, whose Awake
        // runs as it is added.
        static GameObject LoadPlugins(System.Reflection.Assembly asm)
        {
            var go = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(go);
            // Types are taken in GetTypes order. BepInPlugin must be declared on the class itself,
            // not inherited, so a BaseUnityPlugin subclass without its own attribute is skipped.
            foreach (Type t in asm.GetTypes())
            {
                if (typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.IsDefined(typeof(BepInPlugin), false))
                    go.AddComponent(t);
            }
            return go;
        }

        /// <summary>
        /// A missing argument becomes the empty string, so the numeric commands throw and Main
        /// prints the error. place reads a[1] and a[2] directly, so with fewer parts it throws an
        /// index error, which is caught the same way.
        /// </summary>
        static void Run(string[] a)
        {
            string arg = a.Length > 1 ? a[1] : "";
            switch (a[0])
            {
                case "new": GameManager.instance.NewGame(); Grid(); break;
                case "battle": GameManager.instance.StartBattleTester(); Grid(); break;
                case "save": GameManager.instance.SaveGame(arg); Console.WriteLine("[Host] saved " + arg); break;
                case "load": GameManager.instance.LoadGame(arg); Grid(); break;
                case "frames": Frames(int.Parse(arg, CultureInfo.InvariantCulture)); break;
                // Key names match case-insensitively, so "key escape" gives KeyCode.Escape. key,
                // click and input each step exactly one frame after acting.
                case "key": EngineLoop.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); Frames(1); break;
                case "click": GuiRecorder.Click(int.Parse(arg, CultureInfo.InvariantCulture)); Frames(1); break;
                case "input":
                    GuiRecorder.SetInput(int.Parse(arg, CultureInfo.InvariantCulture), a.Length > 2 ? a[2] : "");
                    Frames(1);
                    break;
                case "screen": Screen(); break;
                case "map": Map(); break;
                case "ground": Ground(arg); break;
                case "scene": SceneDump(); break;
                case "place":
                    ControlManager.instance.StartPlacing(int.Parse(a[1], CultureInfo.InvariantCulture),
                        int.Parse(a[2], CultureInfo.InvariantCulture));
                    Console.WriteLine("[Host] placing over " + a[1] + "," + a[2]);
                    break;
                // Stores the current real time in the shared hub under the name plus ".hb", so
                // "beat map" sets "map.hb".
                case "beat": Hub()[arg + ".hb"] = Time.realtimeSinceStartup; Console.WriteLine("[Host] " + arg + " heartbeat"); break;
                case "hub": HubDump(); break;
                default: Console.WriteLine("[Host] unknown command: " + a[0]); break;
            }
        }

        static void Frames(int n)
        {
            for (int i = 0; i < n; i++) EngineLoop.Step();
        }

        static void Grid()
        {
            var nav = WorldMapManager.instance.mapNav;
            Console.WriteLine("[Host] grid " + nav.mapHorizontalSize + " x " + nav.mapVerticalSize);
        }

        static void Screen()
        {
            // The rectangle part, " (x,y wxh)", is rounded to whole numbers and added only when
            // HasRect. Without it the line ends at the quoted text.
            foreach (GuiControl c in GuiRecorder.LastFrame)
            {
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "#{0} {1} \"{2}\"{3}", c.Index, c.Kind,
                    c.Text, c.HasRect ? string.Format(CultureInfo.InvariantCulture, " ({0:0},{1:0} {2:0}x{3:0})",
                        c.Rect.x, c.Rect.y, c.Rect.width, c.Rect.height) : ""));
            }
        }

        // One character a tile, top row first.
        static void Map()
        {
            // Reads grid as row-major with index r * width + q, so on a 3-wide map tile q=1, r=2
            // is grid[7]. Because r counts down from height-1, row 0 is printed last.
            var wm = WorldMapManager.instance;
            var nav = wm.mapNav;
            // Every tile covered by any NeutralCamp in the scene. Such a tile prints C whatever
            // else it holds, unless it is the keep.
            var camp = new HashSet<WorldMapTile>();
            foreach (NeutralCamp c in UnityEngine.Object.FindObjectsOfType<NeutralCamp>())
                foreach (WorldMapTile t in c.occupyingTiles) camp.Add(t);
            // The keep is the tile at the world origin, and it prints K ahead of every other mark.
            WorldMapTile keep = wm.GetTileAtPosition(Vector3.zero);
            var sb = new StringBuilder();
            for (int r = nav.mapVerticalSize - 1; r >= 0; r--)
            {
                for (int q = 0; q < nav.mapHorizontalSize; q++)
                {
                    var t = (WorldMapTile)nav.grid[r * nav.mapHorizontalSize + q];
                    ResourceDeposit d = t.resourceDeposit;
                    // The first matching test wins: keep, camp, cliff, water, fertile, then
                    // deposit, then grass or bare floor. Any deposit that is neither Tree nor
                    // Stone prints as I.
                    sb.Append(t == keep ? 'K' : camp.Contains(t) ? 'C' : t.hasCliff ? '^' : t.isWater ? '~'
                        : t.fertile ? 'f' : d == null ? (t.hasGrass ? '"' : '.')
                        : d.depositType == ResourceDepositType.Tree ? 'T' : d.depositType == ResourceDepositType.Stone ? 'S' : 'I');
                }
                sb.Append('\n');
            }
            Console.Write(sb.ToString());
        }

        // The ground texture as a binary PPM image.
        static void Ground(string file)
        {
            Texture2D tex = WorldMapGenerator.instance.groundModel.groundTexture;
            Color32[] px = tex.ReadGpuPixels();
            using (var f = File.Create(file))
            {
                byte[] head = Encoding.ASCII.GetBytes("P6\n" + tex.width + " " + tex.height + "\n255\n");
                f.Write(head, 0, head.Length);
                var row = new byte[tex.width * 3];
                // Rows go out from y = height-1 down to 0, so pixel row 0 ends up at the bottom of
                // the image. A 4 x 2 texture writes "P6\n4 2\n255\n" and then two 12-byte rows,
                // y=1 first. Alpha is dropped.
                for (int y = tex.height - 1; y >= 0; y--)
                {
                    for (int x = 0; x < tex.width; x++)
                    {
                        Color32 c = px[y * tex.width + x];
                        row[x * 3] = c.r; row[x * 3 + 1] = c.g; row[x * 3 + 2] = c.b;
                    }
                    f.Write(row, 0, row.Length);
                }
            }
            Console.WriteLine("[Host] ground " + tex.width + " x " + tex.height + " -> " + file);
        }

        static void SceneDump()
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene s = SceneManager.GetSceneAt(i);
                Console.WriteLine("[Scene] " + s.name);
                foreach (GameObject go in s.GetRootGameObjects())
                {
                    // shown needs the object to be active in the hierarchy and every Renderer
                    // under it, inactive children included, to be enabled. An active object with
                    // no renderers counts as shown.
                    bool shown = go.activeInHierarchy && go.GetComponentsInChildren<Renderer>(true).All(r => r.enabled);
                    Console.WriteLine("  " + go.name + " pos " + go.transform.position.ToString("F1") + " scale "
                        + go.transform.localScale.ToString("F2") + (shown ? " shown" : " hidden"));
                }
            }
            // Counts every loaded object by type name, assets and inactive objects included,
            // sorted by that name.
            foreach (var g in Resources.FindObjectsOfTypeAll<UnityEngine.Object>().GroupBy(o => o.GetType().Name).OrderBy(g => g.Key))
                Console.WriteLine("[Live] " + g.Key + " " + g.Count());
        }

        static Dictionary<string, object> Hub()
        {
            // The dictionary is shared through the AppDomain's data under Link.HubKey. If nothing
            // is stored there, GetData gives null, and beat or hub then fail with the error
            // printed by Main.
            return (Dictionary<string, object>)AppDomain.CurrentDomain.GetData(UngodlyReignfallMapGen.Link.HubKey);
        }

        static void HubDump()
        {
            // Ordinal key order and invariant-culture values keep the output the same on any
            // locale: a float 1.5 prints as 1.5, never 1,5.
            foreach (var kv in Hub().OrderBy(k => k.Key, StringComparer.Ordinal))
                Console.WriteLine("[Hub] " + kv.Key + " = " + Convert.ToString(kv.Value, CultureInfo.InvariantCulture));
            Console.WriteLine("[Hub] cursor: visible " + (Cursor.visible ? "true" : "false") + ", lock " + Cursor.lockState);
            Console.WriteLine("[Hub] game paused: " + (TimeManager.instance.devPause ? "true" : "false"));
        }

        // Unloading: the loader's object goes, and with it the plug-in's OnDestroy.
        static void Quit()
        {
            // One frame is stepped after Destroy so the removal takes effect before the checks.
            // The report then gives the pause flag, the MEC coroutines left in the three update
            // segments (0 when no Timing instance exists) and the sceneLoaded handlers left.
            UnityEngine.Object.Destroy(_loader);
            Frames(1);
            Timing t = Timing.Instance;
            int running = t == null ? 0 : t.UpdateCoroutines + t.SlowUpdateCoroutines + t.RealtimeUpdateCoroutines;
            Console.WriteLine("[Host] unloaded: game paused " + (TimeManager.instance.devPause ? "true" : "false")
                + ", coroutines running " + running + ", sceneLoaded handlers " + SceneManager.SceneLoadedHandlers);
        }
    }
}
