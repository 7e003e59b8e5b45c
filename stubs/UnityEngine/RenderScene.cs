// Stand-in for UnityEngine's Camera, colliders, Terrain, TerrainData and Canvas: their settings and bounds only.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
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
