using System;
using System.IO;
using UnityEngine;
using UngodlyReignfallMapGen;

namespace Tests
{
    // The plug-in and the game's scene, loaded once in this test process as the example loads them
    // (in a temporary folder, so its config file is a fresh one). Tests that change a setting put
    // it back.
    internal static class World
    {
        static bool _up;

        public static void Up()
        {
            if (_up) return;
            _up = true;
            string dir = Path.Combine(Path.GetTempPath(), "mapgen-unit-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            var go = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<Plugin>();
            GameScene.Build();
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++) EngineLoop.Step();
        }
    }
}
