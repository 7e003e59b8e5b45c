/*
 * Plain mutable settings object. Every field except Pockets and Seed carries a default, so a fresh
 * instance is already a full configuration and callers change only what they need.
 */
namespace UngodlyReignfallMapGen
{
    /// <summary>All tunables the generator reads.</summary>
    public sealed class GenParams
    {
        public TerrainStyle Style = TerrainStyle.Wildlands;
        public int CliffBlobsBase = 10;
        public float Area = 1f, Cliff = 1f, Water = 1f, Fertile = 1f, Detail = 1f;
        public int Rivers = 1, RiverWidth = 1, FordSpacing = 10, EdgeClear = 3, MinCliff = 2, MinLake = 2, CarveWidth = 1;
        public float GrassChance = 6f, DarkDensity = 1f, Forest = 1f, ForestSize = 1f, Stone = 1f, Iron = 1f;
        public bool Starter = true;
        public int ResSpacing = 2;
        public float Camps = 1f;
        public int CampSpacing = 10, SafeZone = 21;
        public bool TierByDistance = true;
        public float CampAreaRatio = 1f;
        /// <summary>
        /// Pockets and Seed have no initializer, so they start at their type's default value.
        /// </summary>
        public PocketMode Pockets;
        public int Seed;
    }
}
