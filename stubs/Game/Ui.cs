// Stand-in for the game's UI classes: the loading screen and the minimap.
using System.Runtime.CompilerServices;
using UnityEngine;

public class GameGUI : MonoBehaviour
{
    public static GameGUI instance;

    public LoadingScreen loadingScreen;

    void Awake()
    {
        instance = this;
    }
}

public class LoadingScreen : MonoBehaviour
{
    const int FadeFrames = 10;

    public bool pauseFade;
    int fade;

    public void Show()
    {
        gameObject.SetActive(true);
        fade = 0;
    }

    void Update()
    {
        // The fade starts once loading is over, and holds while someone pauses it.
        if (GameManager.instance.isLoading || pauseFade)
        {
            return;
        }
        if (++fade >= FadeFrames)
        {
            gameObject.SetActive(false);
            Debug.Log("[Game] Loading screen closed.");
        }
    }
}

public class Minimap : MonoBehaviour
{
    public static Minimap instance;

    public Texture2D mapTexture;
    public Texture2D entityTexture;
    public Texture2D resourceTexture;
    Sprite mapSprite;
    Sprite entitySprite;
    Sprite resourceSprite;
    public float mapUpdateTimer;

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        mapUpdateTimer -= Time.unscaledDeltaTime;
        if (mapUpdateTimer <= 0f)
        {
            UpdateBaseMap();
            UpdateEntityMap();
            UpdateResourceMap();
            mapUpdateTimer = 1f;
        }
    }

    // Each map is a new texture and sprite; the old ones are left alive (the game's leak).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateBaseMap()
    {
        Texture2D tex = NewMap();
        foreach (WorldMapTile t in WorldMapManager.instance.allTiles)
        {
            Color c = t.hasCliff ? Color.gray : t.isWater ? Color.blue : t.fertile ? Color.green : new Color(0.5f, 0.45f, 0.3f);
            tex.SetPixel(t.q, t.r, c);
        }
        tex.Apply();
        mapTexture = tex;
        mapSprite = NewSprite(tex);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateEntityMap()
    {
        Texture2D tex = NewMap();
        WorldMapManager wm = WorldMapManager.instance;
        foreach (NeutralCamp c in FindObjectsOfType<NeutralCamp>())
        {
            foreach (WorldMapTile t in c.occupyingTiles)
            {
                tex.SetPixel(t.q, t.r, Color.red);
            }
        }
        foreach (Character ch in FindObjectsOfType<Character>())
        {
            WorldMapTile t = wm.GetTileAtPosition(ch.transform.position);
            if (t != null)
            {
                tex.SetPixel(t.q, t.r, Color.white);
            }
        }
        tex.Apply();
        entityTexture = tex;
        entitySprite = NewSprite(tex);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateResourceMap()
    {
        Texture2D tex = NewMap();
        foreach (WorldMapTile t in WorldMapManager.instance.allTiles)
        {
            if (t.resourceDeposit == null)
            {
                continue;
            }
            ResourceDepositType type = t.resourceDeposit.depositType;
            tex.SetPixel(t.q, t.r, type == ResourceDepositType.Tree ? Color.green : type == ResourceDepositType.Stone ? Color.gray : Color.red);
        }
        tex.Apply();
        resourceTexture = tex;
        resourceSprite = NewSprite(tex);
    }

    static Texture2D NewMap()
    {
        WorldMapNav nav = WorldMapManager.instance.mapNav;
        var tex = new Texture2D(nav.mapHorizontalSize, nav.mapVerticalSize);
        tex.SetPixels(new Color[nav.mapHorizontalSize * nav.mapVerticalSize]);
        return tex;
    }

    static Sprite NewSprite(Texture2D tex)
    {
        return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
    }
}
