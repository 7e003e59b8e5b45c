// Stand-in for the game's map save data: capture, a plain text file, and the game's own loader.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

public class TileSaveData
{
    public TileCoord coord;
    public bool cliff;
    public bool water;
    public bool fertile;
    public bool grass;
    // -1: none, else (int)ResourceDepositType.
    public int deposit = -1;
}

public class MapSaveData
{
    const string Header = "# map save: q r cliff water fertile grass deposit";

    public List<TileSaveData> tileDataList = new List<TileSaveData>();

    public static MapSaveData Capture()
    {
        var data = new MapSaveData();
        foreach (WorldMapTile t in WorldMapManager.instance.allTiles)
        {
            data.tileDataList.Add(new TileSaveData
            {
                coord = new TileCoord(t.q, t.r),
                cliff = t.hasCliff,
                water = t.isWater,
                fertile = t.fertile,
                grass = t.hasGrass,
                deposit = t.resourceDeposit != null ? (int)t.resourceDeposit.depositType : -1
            });
        }
        return data;
    }

    public void Save(string path)
    {
        var sb = new StringBuilder();
        sb.Append(Header).Append('\n');
        foreach (TileSaveData d in tileDataList)
        {
            sb.Append(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5} {6}\n",
                d.coord.q, d.coord.r, B(d.cliff), B(d.water), B(d.fertile), B(d.grass), d.deposit));
        }
        File.WriteAllText(path, sb.ToString());
    }

    public static MapSaveData Read(string path)
    {
        var data = new MapSaveData();
        string[] lines = File.ReadAllLines(path);
        // The first line is the header.
        for (int i = 1; i < lines.Length; i++)
        {
            string[] f = lines[i].Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            data.tileDataList.Add(new TileSaveData
            {
                coord = new TileCoord(I(f[0]), I(f[1])),
                cliff = f[2] == "1",
                water = f[3] == "1",
                fertile = f[4] == "1",
                grass = f[5] == "1",
                deposit = I(f[6])
            });
        }
        return data;
    }

    // The game's own loader: a tile the grid does not have is skipped and its data lost.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadMap()
    {
        WorldMapManager wm = WorldMapManager.instance;
        WorldMapGenerator gen = WorldMapGenerator.instance;
        wm.ClearMap();
        gen.ClearCombinedModels();
        gen.PopulateAllTiles();
        ResourceDepositPrefabs pfs = Global.instance.items.resourceDepositPrefabs;
        foreach (TileSaveData d in tileDataList)
        {
            WorldMapTile t = d.coord.GetTile();
            if (t == null)
            {
                continue;
            }
            t.hasCliff = d.cliff;
            t.isWater = d.water;
            t.fertile = d.fertile;
            t.hasGrass = d.grass;
            if (d.deposit >= 0)
            {
                t.resourceDeposit = pfs.GetPrefab((ResourceDepositType)d.deposit).CloneAndPlace(t, false, false);
            }
        }
        foreach (WorldMapTile t in wm.allTiles)
        {
            t.UpdateTile(false);
        }
        gen.GenerateGrassModels();
        gen.GenerateDepositModels();
        gen.groundModel.UpdateGroundTexture();
        Minimap.instance.UpdateBaseMap();
        Minimap.instance.UpdateResourceMap();
    }

    static string B(bool b)
    {
        return b ? "1" : "0";
    }

    static int I(string s)
    {
        return int.Parse(s, CultureInfo.InvariantCulture);
    }
}
