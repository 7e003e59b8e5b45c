// Stand-in for the game's ground model: the map-wide ground plane and its stock texture painter.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Random = UnityEngine.Random;

public class GroundColor
{
    public Color colorA;
    public Color colorB;

    public GroundColor(Color colorA, Color colorB)
    {
        this.colorA = colorA;
        this.colorB = colorB;
    }
}

public class GroundModel : MonoBehaviour
{
    public Renderer groundRend;
    public int tileResolution = 16;
    public List<GroundColor> tileColorsBaseGround = new List<GroundColor>();
    public List<GroundColor> tileColorsFertile = new List<GroundColor>();
    public List<GroundColor> tileColorsBorder = new List<GroundColor>();
    public Color defaultColor = new Color(0.45f, 0.42f, 0.3f);
    public List<Texture2D> groundOverlayTextures = new List<Texture2D>();
    public int groundOverlayIndex;
    public bool groundoverlayFlip;
    public float noiseScale = 4f;
    public float perlinOffsetX;
    public float perlinOffsetZ;
    public Texture2D groundTexture;

    public void RandomizeGroundOverlay()
    {
        groundOverlayIndex = Random.Range(0, groundOverlayTextures.Count);
        perlinOffsetX = Random.Range(0f, 1000f);
        perlinOffsetZ = Random.Range(0f, 1000f);
    }

    // The stock painter: one pixel at a time on the main thread.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGroundTexture()
    {
        WorldMapNav nav = WorldMapManager.instance.mapNav;
        int w = nav.mapHorizontalSize, h = nav.mapVerticalSize, res = tileResolution;
        int tw = w * res, th = h * res;
        Texture2D ov = groundOverlayTextures[groundOverlayIndex];
        Color32[] ovPx = ov.GetPixels32();
        var px = new Color[tw * th];
        for (int y = 0; y < th; y++)
        {
            for (int x = 0; x < tw; x++)
            {
                var t = (WorldMapTile)nav.grid[(y / res) * w + x / res];
                List<GroundColor> list = t.isBorderTile ? tileColorsBorder : t.fertile ? tileColorsFertile : tileColorsBaseGround;
                float noise = Mathf.PerlinNoise(perlinOffsetX + x / (float)tw * noiseScale, perlinOffsetZ + y / (float)th * noiseScale);
                GroundColor gc = list[t.visualData.variant % list.Count];
                Color c = Color.Lerp(gc.colorA, gc.colorB, noise);
                float f = t.fertile ? 1f : t.visualData.darkness;
                int ox = x % ov.width, oy = y % ov.height;
                f *= ovPx[oy * ov.width + ox].r / 255f + 0.5f;
                px[y * tw + x] = new Color(c.r * f, c.g * f, c.b * f, t.isWater ? 0f : 1f);
            }
        }
        var tex = new Texture2D(tw, th);
        tex.SetPixels(px);
        tex.Apply();
        Texture2D old = groundTexture;
        groundRend.material.mainTexture = tex;
        groundTexture = tex;
        if (old != null)
        {
            Destroy(old);
        }
    }
}
