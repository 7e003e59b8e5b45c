// Stand-in for UnityEngine's Camera, colliders, Terrain, TerrainData and Canvas: their settings and bounds only.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float m_Aspect = -1f;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public RenderTexture targetTexture { get; set; }

        // Follows the target (or the screen) until set, as the engine does.
        public float aspect
        {
            get
            {
                if (m_Aspect > 0f) return m_Aspect;
                if (targetTexture != null && targetTexture.height > 0) return (float)targetTexture.width / targetTexture.height;
                return (float)Screen.width / Screen.height;
            }
            set { m_Aspect = value; }
        }

        // The first enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.tag == "MainCamera") return c;
                return null;
            }
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        public override Bounds bounds { get { return RenderBounds.ToWorld(new Bounds(center, size), transform.localToWorldMatrix); } }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public override Bounds bounds
        {
            get { return sharedMesh == null ? base.bounds : RenderBounds.ToWorld(sharedMesh.bounds, transform.localToWorldMatrix); }
        }
    }

    public class TerrainData : Object
    {
        public Vector3 size { get; set; }
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }

        // The terrain's corner: its data spans from here by terrainData.size.
        public Vector3 GetPosition() { return transform.position; }
    }

    public class Canvas : Behaviour
    {
    }
}
