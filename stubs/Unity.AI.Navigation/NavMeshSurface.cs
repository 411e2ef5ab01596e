// Stand-in for the Unity engine (Unity.AI.Navigation): a surface that bakes nothing (every point counts as on the mesh).
namespace Unity.AI.Navigation
{
    public class NavMeshSurface : UnityEngine.Behaviour
    {
        public int agentTypeID;
        public void BuildNavMesh() { }
        public void RemoveData() { }
    }
    public class NavMeshModifier : UnityEngine.Behaviour { public bool ignoreFromBuild; }
}
