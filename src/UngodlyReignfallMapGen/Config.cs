using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Configuration;
using UnityEngine;

namespace UngodlyReignfallMapGen
{
    /// <summary>
    /// One record per bound setting, created only by Add. It carries the display text, the untyped
    /// entry and the numeric bounds, so callers can handle every setting without knowing its type.
    /// </summary>
    public sealed class Meta
    {
        /// <summary>
        /// One of the S1..S8 names. It is the section header in the file and also the group the
        /// setting belongs to in Sections.
        /// </summary>
        public string Section;
        /// <summary>
        /// The exact key given to File.Bind, which is also the key written into the file.
        /// </summary>
        public string Key;
        public string Label;     // short, shown in the window
        public string Explain;   // the description that is written to the file
        /// <summary>
        /// The same values or range line that opens the file's description, stored without the
        /// explanation and the timing note.
        /// </summary>
        public string Values;    // "Range: min to max (default ...)"
        /// <summary>
        /// The same object that is stored in the typed static field, held here as its untyped base
        /// so bool, float, int, enum and key entries can be treated alike.
        /// </summary>
        public ConfigEntryBase Entry;
        /// <summary>
        /// Mirrors the live flag passed to the helper. The same flag picks which Tail note was
        /// written to the file.
        /// </summary>
        public bool Live;        // true: applies instantly
        public float Min, Max;   // numeric range
        public bool IsInt;
    }

    /// <summary>
    /// Holds every entry as a static field. Every field stays null until Bind has run.
    /// </summary>
    public static class C
    {
        /// <summary>
        /// Assigned first in Bind, because every bind helper calls File.Bind through this field.
        /// </summary>
        public static ConfigFile File;

        /// <summary>
        /// These names, numeric prefix included, are the section headers written to the file. They
        /// also become the items of Sections, in the order Bind first uses them.
        /// </summary>
        private const string S1 = "01. General";
        private const string S2 = "02. Map Size";
        private const string S3 = "03. Terrain";
        private const string S4 = "04. Resources";
        private const string S5 = "05. Neutral Camps";
        private const string S6 = "06. Performance";
        private const string S7 = "07. Environment";
        private const string S8 = "08. Seed & Diagnostics";

        // ---------------- 01. General ----------------

        public static ConfigEntry<bool> Enabled;
        /// <summary>
        /// Bound through K, which always marks the entry live and gives it no numeric range.
        /// </summary>
        public static ConfigEntry<KeyCode> ToggleKey;
        public static ConfigEntry<bool> PauseWhileOpen;
        public static ConfigEntry<float> UiScale;
        public static ConfigEntry<bool> ShowLoadingOverlay;

        // ---------------- 02. Map Size ----------------

        public static ConfigEntry<MapSizePreset> SizePreset;
        /// <summary>
        /// Only read by the default branch of SizeMultiplier, and clamped there to 1..3.
        /// </summary>
        public static ConfigEntry<float> CustomSize;
        public static ConfigEntry<bool> ApplyToBattleTester;
        /// <summary>
        /// An int entry limited to 10..40. Its file description opens with "Range: 10 to 40
        /// (default 21)".
        /// </summary>
        public static ConfigEntry<int> SafeZoneRadius;

        // ---------------- 03. Terrain ----------------

        public static ConfigEntry<TerrainStyle> Style;
        public static ConfigEntry<float> CliffAmount;
        public static ConfigEntry<float> WaterAmount;
        public static ConfigEntry<float> FertileAmount;
        public static ConfigEntry<float> NoiseDetail;
        public static ConfigEntry<int> RiverCount;
        public static ConfigEntry<int> RiverWidth;
        public static ConfigEntry<int> FordSpacing;
        public static ConfigEntry<int> EdgeClearance;
        public static ConfigEntry<int> MinCliffCluster;
        public static ConfigEntry<int> MinLakeSize;
        /// <summary>
        /// An enum entry. Its Meta has Min 0, Max set to the last name index, and IsInt true, so a
        /// window can step through the options by index.
        /// </summary>
        public static ConfigEntry<PocketMode> Pockets;
        public static ConfigEntry<int> PathCarveWidth;
        public static ConfigEntry<float> GrassTileChance;
        public static ConfigEntry<float> DarknessDensity;

        // ---------------- 04. Resources ----------------

        public static ConfigEntry<float> ForestAmount;
        public static ConfigEntry<float> ForestSize;
        public static ConfigEntry<float> StoneAmount;
        public static ConfigEntry<float> IronAmount;
        public static ConfigEntry<bool> StarterResources;
        public static ConfigEntry<int> ResourceSpacing;

        // ---------------- 05. Neutral Camps ----------------

        public static ConfigEntry<float> CampAmount;
        public static ConfigEntry<int> CampSpacing;
        public static ConfigEntry<bool> TierByDistance;

        // ---------------- 06. Performance ----------------

        public static ConfigEntry<bool> FastTileLookups;
        public static ConfigEntry<bool> FastGroundTexture;
        /// <summary>
        /// An int limit in pixels per side, from 1024 to 8192.
        /// </summary>
        public static ConfigEntry<int> GroundTextureMaxSize;
        public static ConfigEntry<bool> ReleaseGroundCpuCopy;
        public static ConfigEntry<bool> BatchedDecorations;
        public static ConfigEntry<int> DecorationChunkTiles;
        public static ConfigEntry<float> GrassDensity;
        public static ConfigEntry<float> RockDensity;
        public static ConfigEntry<bool> LazyTileHighlights;
        public static ConfigEntry<bool> FixMinimapLeak;
        /// <summary>
        /// Read by Co.AfterMapReady only after it has consumed Env.NavChanged. When this is false,
        /// no warm-up coroutine is started for that change.
        /// </summary>
        public static ConfigEntry<bool> NavMeshWarmup;
        /// <summary>
        /// Marked live. Co._Warmup reads Value each time a warm-up starts and clamps it again to
        /// 5..120, so this range and that clamp agree.
        /// </summary>
        public static ConfigEntry<float> NavMeshWarmupTimeout;

        // ---------------- 07. Environment ----------------

        public static ConfigEntry<bool> ScaleMapSurfaces;
        public static ConfigEntry<bool> GrowNavMesh;
        public static ConfigEntry<bool> GrowWater;
        public static ConfigEntry<bool> GrowClouds;
        public static ConfigEntry<bool> MoveScenery;
        public static ConfigEntry<bool> HideStuckScenery;
        /// <summary>
        /// The field is named OverlayExt, but its key in the file is "GroundPatternExtension".
        /// </summary>
        public static ConfigEntry<OverlayExtension> OverlayExt;

        // ---------------- 08. Seed & Diagnostics ----------------

        public static ConfigEntry<int> Seed;
        public static ConfigEntry<bool> VerboseLog;
        public static ConfigEntry<bool> SelfTest;

        /// <summary>
        /// All settings in the exact order Bind declares them. Bind clears this list, so it only
        /// reflects the latest Bind.
        /// </summary>
        public static readonly List<Meta> All = new List<Meta>();
        /// <summary>
        /// Distinct section names in first-use order. Because Bind walks S1 to S8 in sequence, the
        /// list ends up in that same order.
        /// </summary>
        public static readonly List<string> Sections = new List<string>();

        /// <summary>
        /// Binds every setting and rebuilds All and Sections. The order of the calls below is the
        /// order settings appear in All, and so the order of their sections.
        /// </summary>
        public static void Bind(ConfigFile f)
        {
            // Must come before any helper call, since B, F, I, E and K all call File.Bind.
            File = f;
            // Without this, calling Bind a second time would append a second Meta for every key.
            // The typed fields are simply reassigned.
            All.Clear();
            Sections.Clear();

            // ---------------------------------------------------------
            Enabled = B(S1, "Enabled", true, false, "Master switch",
                "ON: every new map is built by the Ungodly generator at the size you choose under Map Size. "
                + "OFF: Reignfall's own generator runs exactly as shipped and the map returns to its stock size "
                + "on your next new game. Saved games ALWAYS load at the size they were saved at, whatever this "
                + "says, so nothing you saved can be cut short.");
            // K writes "Values: any Unity KeyCode name, e.g. F6, F10, Insert, Home (default F6)"
            // and always adds the immediate-effect note.
            ToggleKey = K(S1, "ToggleKey", KeyCode.F6, "Window key",
                "Opens and closes this settings window. F7, F8 and F9 belong to the other Ungodly Reignfall mods "
                + "and Reignfall itself binds no F-keys. If your key collides with another Ungodly mod or a game "
                + "binding, the next free key is used automatically and the Status tab tells you which.");
            PauseWhileOpen = B(S1, "PauseWhileOpen", true, true, "Pause while open",
                "Pauses the game while this window is open. The pause is shared fairly with the other Ungodly "
                + "mods: the game only resumes when every Ungodly window that asked for a pause has closed.");
            // A live float. The file gets "Range: 0.6 to 2.5 (default 1). Makes the whole window
            // ... [Takes effect immediately.]"
            UiScale = F(S1, "UiScale", 1f, 0.6f, 2.5f, true, "Window size",
                "Makes the whole window bigger or smaller. Raise it on 1440p or 4K screens if the text looks tiny.");
            ShowLoadingOverlay = B(S1, "ShowLoadingOverlay", true, true, "Loading progress panel",
                "While an enlarged map finishes preparing (its navigation mesh has to cover the new land), shows a "
                + "small progress panel at the bottom of the loading screen so you know it has not frozen.");

            // ---------------------------------------------------------
            SizePreset = E(S2, "MapSizePreset", MapSizePreset.Large, false, "Map size",
                "How big a NEW map is, per side, compared with Reignfall's own map. Stock = as shipped. Large = "
                + "1.5x per side (2.25x the land). Huge = 2x (4x the land). Epic = 2.5x (6.25x). Colossal = 3x "
                + "(9x). Custom = the multiplier below. Bigger maps give more room to build and expand, more "
                + "resources and neutral camps to fight, and invaders march further before they reach your walls. "
                + "They take longer to generate and use more memory; Reignfall is a 32-bit game, so Epic and "
                + "Colossal are for strong PCs.");
            // The range 1..3 matches the clamp in SizeMultiplier, so an in-range value passes
            // through it unchanged.
            CustomSize = F(S2, "CustomSizeMultiplier", 1.5f, 1f, 3f, false, "Custom size multiplier",
                "Size per side used when Map size is Custom. The result is rounded so the map stays centred "
                + "exactly on your keep and every original tile keeps its exact position.");
            ApplyToBattleTester = B(S2, "ApplyToBattleTester", false, false, "Enlarge Battle Tester",
                "Use the enlarged size in the Battle Tester sandbox too. OFF keeps the Battle Tester on the stock map.");
            // An int entry. The file description starts "Range: 10 to 40 (default 21)" and ends
            // with the next-map note, because live is false.
            SafeZoneRadius = I(S2, "SafeZoneRadius", 21, 10, 40, false, "Keep safe zone",
                "Radius in tiles around your keep where no neutral camp may spawn (the stock game uses 21). "
                + "Larger = a calmer start with more room to settle before you meet monsters. Smaller = camps can "
                + "sit right on your doorstep.");

            // ---------------------------------------------------------
            Style = E(S3, "TerrainStyle", TerrainStyle.Wildlands, false, "Terrain style",
                "The overall look of the land. Classic = Reignfall's own blobby cliffs and ponds, scaled to your "
                + "map size. Ridgelands = long mountain ridges and passes that funnel armies, fewer lakes. "
                + "Lakelands = big lakes and winding shores, fewer cliffs. Wildlands = a natural mix of ridges, "
                + "lakes, rivers and meadows. EVERY style guarantees a walkable route from every map edge and "
                + "every neutral camp to your keep.");
            CliffAmount = F(S3, "CliffAmount", 1f, 0f, 3f, false, "Cliffs",
                "Multiplies cliff terrain on top of the Cliffs slider on Reignfall's new-game screen. 0 = no "
                + "cliffs (wide open land). 1 = normal. 3 = rugged mountain country with few easy approaches: "
                + "great natural defences, less room to build.");
            WaterAmount = F(S3, "WaterAmount", 1f, 0f, 3f, false, "Lakes & ponds",
                "Multiplies how much lake and pond water appears. Water blocks walking and building, so more "
                + "water means natural moats but a more cramped map. Rivers are set separately below.");
            FertileAmount = F(S3, "FertileAmount", 1f, 0f, 3f, false, "Fertile land",
                "Multiplies the lush green fertile ground that farms need. More = food comes easier and you can "
                + "grow bigger. Less = every fertile patch is worth fighting over. As in stock, one fertile patch "
                + "is always placed near your keep, unless you set this to 0.");
            NoiseDetail = F(S3, "NoiseDetail", 1f, 0.5f, 2f, false, "Feature size",
                "For Ridgelands, Lakelands and Wildlands: lower = broad, sweeping ridges and lakes; higher = "
                + "busier, more broken terrain. Classic ignores this.");
            RiverCount = I(S3, "RiverCount", 1, 0, 6, false, "Rivers",
                "Rivers winding from one map edge to the other. They funnel attackers to crossings (fords) but "
                + "never fully cut the map. 0 = no rivers (purist stock feel).");
            RiverWidth = I(S3, "RiverWidth", 1, 1, 3, false, "River width",
                "How many tiles wide rivers are. Wider rivers are bigger obstacles and take more land.");
            FordSpacing = I(S3, "FordSpacing", 10, 4, 30, false, "Ford spacing",
                "A walkable ford is left in every river roughly this many tiles apart. Low = many crossings "
                + "(rivers barely slow anyone). High = few crossings you can fortify.");
            EdgeClearance = I(S3, "EdgeClearance", 3, 1, 8, false, "Edge clearance",
                "Tiles along the map edge kept free of water (stock 3). Cliffs stay this minus 2 tiles "
                + "from the edge (minimum 1); Reignfall's own cliff code has no edge limit at all, so this is "
                + "stricter than stock. Invaders arrive on the edge, so it always stays walkable.");
            MinCliffCluster = I(S3, "MinCliffCluster", 2, 1, 12, false, "Smallest cliff group",
                "Cliff groups smaller than this many tiles are removed (1 = keep everything). Cleans up lonely "
                + "single rocks so the land reads clearly.");
            MinLakeSize = I(S3, "MinLakeSize", 2, 1, 20, false, "Smallest lake",
                "Water bodies smaller than this many tiles are removed (1 = keep everything). Cleans up puddle "
                + "specks.");
            // An enum entry. Its values line lists every PocketMode name joined by " / ", followed
            // by "(default CarvePasses)".
            Pockets = E(S3, "PocketHandling", PocketMode.CarvePasses, false, "Sealed pockets",
                "Land that cliffs or water have sealed off. CarvePasses = open the shortest narrow pass so the "
                + "hidden valley becomes usable (and reachable by enemies). FillWithCliffs = fill it in solid "
                + "like the stock game does (stock misses the inside of large pockets; this does it completely). "
                + "Pockets touching the map edge or a camp are always connected.");
            PathCarveWidth = I(S3, "PathCarveWidth", 1, 1, 3, false, "Pass width",
                "Width in tiles of passes carved to connect sealed areas. Wider passes are easier for big armies "
                + "(yours and theirs).");
            // The value is a percent from 0 to 30, not a fraction, so the stock chance is stored
            // as 6 and not as 0.06.
            GrassTileChance = F(S3, "GrassTileChance", 6f, 0f, 30f, false, "Tall grass tiles (%)",
                "Percent chance a normal tile gets decorative tall grass (stock 6). Pure looks; higher costs a little performance.");
            DarknessDensity = F(S3, "DarknessDensity", 1f, 0f, 3f, false, "Ground shading patches",
                "How many subtle darker and lighter patches are painted across the ground (stock = 1). Pure looks.");

            // ---------------------------------------------------------
            ForestAmount = F(S4, "ForestAmount", 1f, 0f, 3f, false, "Forests",
                "Multiplies how many forests grow (stock count is already scaled to your map size). Forests feed "
                + "your woodcutters; very dense forest also leaves less open building land.");
            ForestSize = F(S4, "ForestSize", 1f, 0.25f, 3f, false, "Forest size",
                "Multiplies how many tiles each forest covers. Low = many small groves. High = deep woods.");
            StoneAmount = F(S4, "StoneAmount", 1f, 0f, 3f, false, "Stone deposits",
                "Multiplies stone deposits, needed for stone buildings and walls.");
            IronAmount = F(S4, "IronAmount", 1f, 0f, 3f, false, "Iron deposits",
                "Multiplies iron deposits, needed for better weapons and armour. Iron is rare in the stock game, "
                + "so even 1.5 changes the economy noticeably.");
            StarterResources = B(S4, "StarterResources", true, false, "Starter forest",
                "Stone and iron are ALWAYS placed within 10 tiles of your keep, exactly as the stock game does. "
                + "ON also guarantees a forest 8-16 tiles from your keep (new), so no start is short of wood. "
                + "OFF leaves forests fully random.");
            ResourceSpacing = I(S4, "ResourceSpacing", 2, 0, 12, false, "Deposit spacing",
                "Minimum distance in tiles between the starting points of two deposits of the same kind. Spreads "
                + "resources across the map instead of clumping (0 = stock random).");

            // ---------------------------------------------------------
            CampAmount = F(S5, "CampAmount", 1f, 0f, 3f, false, "Neutral camps",
                "Scales how many neutral monster camps appear. The count already grows with the camp-legal land "
                + "(the stock map has 4 weak, 4 medium and 3 strong camps plus the Mysterious Cave); this "
                + "multiplies that. Camps guard loot and reinforcements: more camps = more to conquer and more danger.");
            CampSpacing = I(S5, "CampSpacing", 10, 6, 30, false, "Camp spacing",
                "Minimum distance in tiles between two camps (stock 10). Higher spreads camps out; lower allows "
                + "monster clusters.");
            TierByDistance = B(S5, "TierByDistance", true, false, "Harder further out",
                "Weak camps spawn nearer your keep and strong camps further out, so difficulty rises the further "
                + "you push. OFF = fully random like the stock game.");

            // ---------------------------------------------------------
            FastTileLookups = B(S6, "FastTileLookups", true, true, "Instant tile lookups",
                "Stock tile lookups past the map edge search the whole map one tile at a time. This replaces that with an instant bounds check giving identical results. The bigger the map, the bigger the win.");
            FastGroundTexture = B(S6, "FastGroundTexture", true, false, "Multithreaded ground painting",
                "Paints the ground texture on up to 8 CPU cores instead of one pixel at a time on the main thread. Same colours and pattern (only the random per-pixel speckle differs), much shorter loading.");
            // The range reaches 8192, but the default is 4096, and the description itself advises
            // against going higher.
            GroundTextureMaxSize = I(S6, "GroundTextureMaxSize", 4096, 1024, 8192, false, "Ground texture limit (px)",
                "Largest ground texture allowed, in pixels per side. The stock map needs its tiles per side x the game's pixels per tile; the real figure is written to the log each time the ground is painted. Larger maps get slightly less detail per tile to stay under this. Each doubling costs 4x the memory: 4096 is the safe maximum for a 32-bit game; 8192 can crash low-memory systems.");
            ReleaseGroundCpuCopy = B(S6, "ReleaseGroundCpuCopy", true, false, "Free ground texture copy",
                "Frees the CPU-side copy of the ground texture after upload. Nothing in the game reads it back (verified in the decompiled code), so this saves 4 bytes per pixel (16 MB at 2048 px, 64 MB at 4096 px) of the 32-bit game's limited memory.");
            BatchedDecorations = B(S6, "BatchedDecorations", true, false, "Batched grass & rocks",
                "Builds grass and rock decorations straight into combined meshes, skipping the tens of thousands of temporary objects the stock game spawns. Splits them into chunks the camera skips when off-screen. Much faster generation and better FPS on big maps; same look.");
            DecorationChunkTiles = I(S6, "DecorationChunkTiles", 16, 8, 64, false, "Decoration chunk size",
                "Tiles per side of each decoration chunk. Smaller = better off-screen culling but more draw calls; 16 is a good balance.");
            GrassDensity = F(S6, "GrassDensity", 1f, 0.25f, 2f, false, "Grass density",
                "Multiplies decorative grass blades per grass or fertile tile (stock = 1). Lower it on weak GPUs.");
            RockDensity = F(S6, "RockDensity", 1f, 0.25f, 2f, false, "Rock density",
                "Multiplies decorative rocks on stone and iron deposits (stock = 1).");
            LazyTileHighlights = B(S6, "LazyTileHighlights", true, false, "On-demand tile highlights",
                "Creates each new tile's building-placement highlight the first time it is needed instead of for every tile up front. Same look, far less memory on big maps.");
            FixMinimapLeak = B(S6, "FixMinimapLeak", true, true, "Fix minimap memory leak",
                "The stock minimap creates new textures every second and never frees the old ones. This frees them, stopping memory creeping up over long sessions (it creeps much faster on big maps).");
            NavMeshWarmup = B(S6, "NavMeshWarmup", true, true, "Navigation warm-up",
                "After an enlarged map is built or loaded, holds the loading screen until the navigation mesh covers the new land. Any unit placed before it was ready is then re-attached where it stands (no teleporting). Prevents units freezing in the outer regions.");
            // One of the few live floats, so the window can apply a change immediately. A warm-up
            // already running keeps the limit it clamped when it started.
            NavMeshWarmupTimeout = F(S6, "NavMeshWarmupTimeout", 30f, 5f, 120f, true, "Warm-up time limit (s)",
                "Longest the navigation warm-up may hold the loading screen, in seconds. Play continues normally if it runs out.");

            // ---------------------------------------------------------
            ScaleMapSurfaces = B(S7, "ScaleMapSurfaces", true, false, "Scale ground & overlays",
                "Stretches the ground surface, territory overlay and grid overlay over the enlarged map. "
                + "LEAVE ON: without it the added land has no visible ground.");
            GrowNavMesh = B(S7, "GrowNavMesh", true, false, "Grow navigation area",
                "Grows the area units can walk on to cover the enlarged map. LEAVE ON: without it units cannot "
                + "walk on the added land.");
            GrowWater = B(S7, "GrowWater", true, false, "Grow water plane",
                "Rebuilds the animated water surface so it covers the enlarged map with the same wave detail.");
            GrowClouds = B(S7, "GrowClouds", true, false, "Grow cloud area",
                "Lets drifting cloud shadows cover the whole enlarged map instead of only the middle.");
            MoveScenery = B(S7, "MoveScenery", true, false, "Move edge scenery",
                "Scenery that stood outside the stock map's edge moves outward to the new edge, so it does not "
                + "end up standing in your playable area. Every move is written to the log.");
            HideStuckScenery = B(S7, "HideStuckScenery", true, false, "Hide immovable scenery",
                "Static-batched scenery cannot be moved at runtime. If such an object would end up inside the new "
                + "playable land, it is hidden and its colliders are switched off instead.");
            // The enum default is MirrorTile. The key differs from the field name, so search the
            // file for "GroundPatternExtension".
            OverlayExt = E(S7, "GroundPatternExtension", OverlayExtension.MirrorTile, false, "Ground pattern",
                "The ground's large shading pattern. MirrorTile continues it seamlessly across the added land. "
                + "StockCorner reproduces stock behaviour exactly (the pattern covers only the original area). The "
                + "original centre looks identical either way.");

            // ---------------------------------------------------------
            Seed = I(S8, "Seed", 0, 0, int.MaxValue, false, "Map seed",
                "0 = a fresh random map every game. Any other number always builds the same map for the same "
                + "settings and mods, so you can share seeds. The seed of the last map is shown in the Status tab.");
            // Live, so the verbose logging switch needs no new map to take effect.
            VerboseLog = B(S8, "VerboseLog", false, true, "Verbose log",
                "Writes extra detail (every environment adjustment, per-phase numbers) to "
                + "BepInEx/LogOutput.log. Useful for bug reports.");
            // Not live: the note written to the file says it takes effect on the next new map or
            // load.
            SelfTest = B(S8, "SelfTest", true, false, "Startup self-test",
                "At startup, checks every game method and field this mod relies on, then writes the results to the log "
                + "and the Status tab.");
        }

        /// <summary>
        /// Returns the per-side scale for a new map. For example, Huge returns 2, which doubles
        /// each side and gives 2 × 2 = 4 times the land.
        /// </summary>
        public static float SizeMultiplier()
        {
            // Reads the preset's current Value on every call, so this must not run before Bind has
            // assigned SizePreset.
            switch (SizePreset.Value)
            {
                case MapSizePreset.Stock: return 1f;
                case MapSizePreset.Large: return 1.5f;
                case MapSizePreset.Huge: return 2f;
                case MapSizePreset.Epic: return 2.5f;
                case MapSizePreset.Colossal: return 3f;
                // Reached for any preset the cases above do not list. It returns CustomSize
                // clamped to 1..3, so 0.5 becomes 1 and 4 becomes 3.
                default: return Mathf.Clamp(CustomSize.Value, 1f, 3f);
            }
        }

        // ---------------- bind helpers ----------------

        private static string Inv(float v) { return v.ToString("0.###", CultureInfo.InvariantCulture); }

        /// <summary>
        /// Records one setting. It notes its section the first time it is seen and appends its Meta
        /// to All.
        /// </summary>
        private static void Add(string sec, string key, string label, string explain, ConfigEntryBase e,
            bool live, string values, float min, float max, bool isInt)
        {
            // A linear check, but Sections holds at most eight names. It keeps each section once,
            // in the order first used.
            if (!Sections.Contains(sec)) Sections.Add(sec);
            // Min, Max and IsInt are passed in by the calling helper. The helper's type decides
            // them, as described on Meta.
            All.Add(new Meta { Section = sec, Key = key, Label = label, Explain = explain, Entry = e,
                Live = live, Values = values, Min = min, Max = max, IsInt = isInt });
        }

        /// <summary>
        /// The timing note appended to every file description. Live entries say the change is
        /// immediate; all others say it waits for the next new map or load.
        /// </summary>
        private static string Tail(bool live)
        {
            // Both notes start with a space, because they are appended directly after the
            // explanation's final full stop.
            return live
                ? " [Takes effect immediately.]"
                : " [Takes effect on the next new map or load.]";
        }

        /// <summary>
        /// Binds a bool setting. Its description is "Values: true / false (default true)." followed
        /// by the explanation and the Tail note.
        /// </summary>
        private static ConfigEntry<bool> B(string sec, string key, bool def, bool live, string label, string explain)
        {
            // The default is written as lowercase "true" or "false" by hand instead of using
            // bool's own text form.
            string v = "Values: true / false (default " + (def ? "true" : "false") + ")";
            // No acceptable-value constraint is given, since a bool has only two values.
            var e = File.Bind(sec, key, def, new ConfigDescription(v + ". " + explain + Tail(live)));
            // The range 0..1 gives a window a numeric view of a bool, while IsInt false keeps it
            // from being treated as an int entry.
            Add(sec, key, label, explain, e, live, v, 0f, 1f, false);
            return e;
        }

        /// <summary>
        /// Binds a float setting with an AcceptableValueRange, so BepInEx itself keeps the stored
        /// value within min..max.
        /// </summary>
        private static ConfigEntry<float> F(string sec, string key, float def, float min, float max,
            bool live, string label, string explain)
        {
            // Inv formats with invariant culture and "0.###". For example, 0.6 becomes "0.6" and 1
            // becomes "1", and the decimal point does not turn into a comma on other locales.
            string v = "Range: " + Inv(min) + " to " + Inv(max) + " (default " + Inv(def) + ")";
            // The same min and max go both into the range constraint and into the text, so the
            // written range and the enforced range cannot differ.
            var e = File.Bind(sec, key, def,
                new ConfigDescription(v + ". " + explain + Tail(live), new AcceptableValueRange<float>(min, max)));
            Add(sec, key, label, explain, e, live, v, min, max, false);
            return e;
        }

        /// <summary>
        /// Binds an int setting the same way as F, with an AcceptableValueRange constraint, and
        /// marks its Meta with IsInt true.
        /// </summary>
        private static ConfigEntry<int> I(string sec, string key, int def, int min, int max, bool live,
            string label, string explain)
        {
            // Every number is formatted with invariant culture. For the Seed entry this yields
            // "Range: 0 to 2147483647 (default 0)".
            string v = "Range: " + min.ToString(CultureInfo.InvariantCulture) + " to "
                + max.ToString(CultureInfo.InvariantCulture) + " (default " + def.ToString(CultureInfo.InvariantCulture) + ")";
            // BepInEx limits the int to min..max, so values outside the range cannot reach code
            // that reads Value.
            var e = File.Bind(sec, key, def,
                new ConfigDescription(v + ". " + explain + Tail(live), new AcceptableValueRange<int>(min, max)));
            Add(sec, key, label, explain, e, live, v, min, max, true);
            return e;
        }

        /// <summary>
        /// Binds an enum setting. The values line lists every name of T, and the bound is the index
        /// range of those names.
        /// </summary>
        private static ConfigEntry<T> E<T>(string sec, string key, T def, bool live, string label, string explain) where T : struct
        {
            // The default is added through the enum's text form, so it shows as a name such as
            // "Large" and not as a number.
            string v = "Values: " + string.Join(" / ", Enum.GetNames(typeof(T)))
                + " (default " + def + ")";
            // No range constraint is attached. The values line only documents the names that are
            // allowed.
            var e = File.Bind(sec, key, def, new ConfigDescription(v + ". " + explain + Tail(live)));
            // Max is the name count minus one. For example, an enum with six names gives a Meta
            // range of 0..5 with IsInt true.
            Add(sec, key, label, explain, e, live, v, 0f, Enum.GetNames(typeof(T)).Length - 1, true);
            return e;
        }

        /// <summary>
        /// Binds a key setting. It takes no live parameter and always passes true, so key changes
        /// are recorded as immediate.
        /// </summary>
        private static ConfigEntry<KeyCode> K(string sec, string key, KeyCode def, string label, string explain)
        {
            // The example key names are fixed text; only the default part changes, following def's
            // name, such as "F6".
            string v = "Values: any Unity KeyCode name, e.g. F6, F10, Insert, Home (default " + def + ")";
            var e = File.Bind(sec, key, def, new ConfigDescription(v + ". " + explain + Tail(true)));
            // Min and Max stay 0 because a key has no numeric range, and IsInt false keeps it from
            // being stepped like an enum.
            Add(sec, key, label, explain, e, true, v, 0f, 0f, false);
            return e;
        }
    }
}
