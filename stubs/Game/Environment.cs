// Stand-in for the game's environment classes: the water plane, the clouds and the territory overlay.
using System.Collections.Generic;
using UnityEngine;

namespace LPWAsset
{
    public class LowPolyWaterScript : MonoBehaviour
    {
        public int sizeX = 50;
        public int sizeZ = 50;
        public float cellSize = 20f;

        void Awake()
        {
            Generate();
        }

        // A flat grid of sizeX x sizeZ cells centred on the transform.
        public void Generate()
        {
            MeshFilter mf = GetComponent<MeshFilter>();
            Mesh mesh = mf.sharedMesh;
            if (mesh == null)
            {
                mesh = new Mesh { name = "Water" };
                mf.sharedMesh = mesh;
            }
            mesh.Clear();
            var v = new Vector3[(sizeX + 1) * (sizeZ + 1)];
            float x0 = -sizeX * cellSize * 0.5f, z0 = -sizeZ * cellSize * 0.5f;
            for (int z = 0; z <= sizeZ; z++)
            {
                for (int x = 0; x <= sizeX; x++)
                {
                    v[z * (sizeX + 1) + x] = new Vector3(x0 + x * cellSize, 0f, z0 + z * cellSize);
                }
            }
            var tri = new List<int>(sizeX * sizeZ * 6);
            for (int z = 0; z < sizeZ; z++)
            {
                for (int x = 0; x < sizeX; x++)
                {
                    int a = z * (sizeX + 1) + x, b = a + sizeX + 1;
                    tri.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
                }
            }
            mesh.vertices = v;
            mesh.triangles = tri.ToArray();
            mesh.RecalculateBounds();
        }
    }
}

public class CloudSystem : MonoBehaviour
{
    public Vector2 worldBounds = new Vector2(450f, 450f);
}

public class TerritoryTileOverlay : MonoBehaviour
{
    public Renderer meshRend;
    public Camera overlayCamera;
    Texture2D overlayTexture;

    void Awake()
    {
        // Found among its children, which the scene adds before the component.
        meshRend = GetComponentInChildren<Renderer>();
        overlayCamera = GetComponentInChildren<Camera>();
        InitTexture();
    }

    // One texel a tile of the live grid; the old texture is left to the caller.
    void InitTexture()
    {
        WorldMapNav nav = WorldMapManager.instance.mapNav;
        int w = nav.mapHorizontalSize;
        int h = nav.mapVerticalSize;
        overlayTexture = new Texture2D(w, h);
        overlayTexture.SetPixels(new Color[w * h]);
        overlayTexture.Apply();
        meshRend.material.mainTexture = overlayTexture;
    }
}
