namespace UngodlyReignfallMapGen
{
    /// <summary>How the new land is shaped.</summary>
    public enum TerrainStyle { Classic, Ridgelands, Lakelands, Wildlands }

    /// <summary>How the overlay around a resized map is extended.</summary>
    public enum OverlayExtension { MirrorTile, StockCorner }

    /// <summary>How a pocket in the new land is filled.</summary>
    public enum PocketMode { CarvePasses, FillWithCliffs }

    /// <summary>Named map size presets; Custom keeps an explicit size.</summary>
    public enum MapSizePreset
    {
        /// <summary>
        /// Declaration order sets the underlying values, so inserting a preset before Custom shifts
        /// any value stored as a number.
        /// </summary>
        Stock,
        Large,
        Huge,
        Epic,
        Colossal,
        Custom
    }
}
