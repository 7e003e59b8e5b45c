/*
 * Plugin entry point: on load it sets up logging and config, installs the detours and optionally
 * self-tests them, then starts the coroutine helper. It forwards scene loads, per-frame ticks and
 * GUI drawing to other classes, each wrapped so exceptions are logged instead of propagating.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine.SceneManagement;

namespace UngodlyReignfallMapGen
{
    /// <summary>
    /// Loads only inside the named game process.
    /// </summary>
    [BepInPlugin(GUID, Name, Version)]
    [BepInProcess("Reignfall.exe")]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony id, so all detours are grouped under it.
        /// </summary>
        public const string GUID = "com.jalvarix.ungodlyreignfallmapgen";
        public const string Name = "Ungodly Reignfall MapGen";
        public const string Version = "1.0.0";

        public static Plugin Instance;
        Harmony _harmony;

        void Awake()
        {
            Instance = this;
            // Set up first so every later step, including Patches.Apply, can log.
            Log.Init(Logger);

            // With auto-save off, binding every entry does not rewrite the file each time. The
            // single Save afterward writes it once.
            Config.SaveOnConfigSet = false;
            C.Bind(Config);
            Config.Save();

            _harmony = new Harmony(GUID);
            Patches.Apply(_harmony);
            // Must follow Apply, because SelfTest counts the Ok flags that Apply sets.
            if (C.SelfTest.Value) { Patches.SelfTest(); }

            SceneManager.sceneLoaded += OnSceneLoaded;
            Co.Begin();
            Hotkeys.Poll();

            Log.Info(Name + " " + Version + " ready. Window key " + Hotkeys.Effective +
                     ". Next map: " + C.SizePreset.Value + ", style " + C.Style.Value + ".");
        }

        void OnSceneLoaded(Scene s, LoadSceneMode m)
        {
            try { Co.SceneLoaded(); }
            catch (System.Exception e) { Log.Ex("OnSceneLoaded", e); }
        }

        void Update()
        {
            try { Gui.Tick(); }
            catch (System.Exception e) { Log.Ex("Update", e); }
        }

        void OnGUI()
        {
            try { Gui.Draw(); }
            catch (System.Exception e) { Log.Ex("OnGUI", e); }
        }

        void OnDestroy()
        {
            // Each teardown step has its own try, so a failure in one still lets the next run and
            // the scene handler is still removed.
            try { Link.ReleasePause(); } catch (System.Exception e) { Log.Ex("OnDestroy.Link", e); }
            try { Co.End(); } catch (System.Exception e) { Log.Ex("OnDestroy.Co", e); }
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }
}
