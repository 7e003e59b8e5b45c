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
    public NavMeshData m_NavMesh;
    AsyncOperation m_Operation;
    Vector3 m_BakedSize;

    // The first bake is done at once, so agents enabled afterwards stand on it.
    void OnEnable()
    {
        m_NavMesh = new NavMeshData();
        NavMesh.AddNavMeshData(m_NavMesh);
        NavMeshBuilder.UpdateNavMeshData(m_NavMesh, Settings(), new List<NavMeshBuildSource>(), Volume());
        m_BakedSize = m_Size;
    }

    // A changed volume is rebaked in the background; the engine finishes it over later frames.
    void Update()
    {
        if (m_Size != m_BakedSize && (m_Operation == null || m_Operation.isDone))
        {
            m_Operation = NavMeshBuilder.UpdateNavMeshDataAsync(m_NavMesh, Settings(), new List<NavMeshBuildSource>(), Volume());
            m_BakedSize = m_Size;
        }
    }

    NavMeshBuildSettings Settings()
    {
        return new NavMeshBuildSettings();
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
