// Stand-in for the game's navigation classes: the local nav mesh builder, the navigation manager
// and the nav mesh surface component.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace UnityEngine.AI
{
    public enum CollectObjects
    {
        All,
        Volume
    }

    public class NavMeshSurface : MonoBehaviour
    {
        public CollectObjects collectObjects;
        public Vector3 size;
    }
}

public class LocalNavMeshBuilder : MonoBehaviour
{
    public Transform m_Tracked;
    public Vector3 m_Size = new Vector3(820f, 60f, 820f);
    public float buildVoxelSize = 0.5f;
    AsyncOperation m_Operation;
    Vector3 m_BakedSize;

    // The first bake is done at once, so agents enabled afterwards stand on it.
    void OnEnable()
    {
        NavMesh.Baked(this, Volume());
        m_BakedSize = m_Size;
    }

    // A changed volume is rebaked over 45 frames; the previous bake stays in use meanwhile.
    void Update()
    {
        if (m_Size != m_BakedSize && (m_Operation == null || m_Operation.isDone))
        {
            Bounds v = Volume();
            m_Operation = new AsyncOperation(45, () => NavMesh.Baked(this, v));
            m_BakedSize = m_Size;
        }
    }

    Bounds Volume()
    {
        return new Bounds(transform.position, m_Size);
    }
}

public class NavigationManager : MonoBehaviour
{
    public static NavigationManager instance;

    public LocalNavMeshBuilder navBuilder;
    public List<NavMeshSurface> navSurfaceList = new List<NavMeshSurface>();

    void Awake()
    {
        instance = this;
    }
}
