// Stand-in for the Unity engine (UnityEngine.AI): no navigation baking. Every point is on the mesh, paths are straight
// lines, and a NavMeshAgent walks toward its destination at its speed.
namespace UnityEngine.AI
{
    public struct NavMeshHit { public Vector3 position { get; set; } public float distance { get; set; } public bool hit { get; set; } public Vector3 normal { get; set; } }
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
    public class NavMeshPath
    {
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public void ClearCorners() { corners = new Vector3[0]; status = NavMeshPathStatus.PathInvalid; }
    }
    public static class NavMesh
    {
        public const int AllAreas = -1;
        /// <summary>
        /// Always true with the source position itself, ignoring maxDistance and areaMask; Unity
        /// returns false when no baked mesh lies within maxDistance.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, distance = 0f, hit = true, normal = Vector3.up };
            return true;
        }
        /// <summary>
        /// Always a complete straight path of two corners; Unity follows the baked mesh and may
        /// give a partial or invalid path.
        /// </summary>
        public static bool CalculatePath(Vector3 source, Vector3 target, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { source, target };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }
    public class NavMeshAgent : Behaviour
    {
        Vector3? target;
        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public float baseOffset { get; set; }
        public bool updateRotation { get; set; } = true;
        public bool updatePosition { get; set; } = true;
        public bool autoBraking { get; set; } = true;
        public bool isStopped { get; set; }
        public bool isOnNavMesh => enabled && gameObject.activeInHierarchy;
        public bool pathPending => false;
        public bool hasPath => target.HasValue;
        public Vector3 velocity { get; set; }
        public Vector3 destination { get => target ?? transform.position; set => SetDestination(value); }
        public float remainingDistance => target.HasValue ? Vector3.Distance(transform.position, target.Value) : 0f;
        public bool SetDestination(Vector3 p) { target = p; return true; }
        public void ResetPath() { target = null; velocity = Vector3.zero; }
        public bool Warp(Vector3 p) { transform.position = p; target = null; return true; }
        public void Move(Vector3 offset) => transform.position += offset;

        internal override void EngineUpdate(float dt)
        {
            if (!target.HasValue || isStopped) { velocity = Vector3.zero; return; }
            var to = target.Value - transform.position;
            if (to.magnitude <= Mathf.Max(stoppingDistance, 0.01f)) { velocity = Vector3.zero; if (stoppingDistance <= 0.01f) target = null; return; }
            // Full speed is reached at once: acceleration and angularSpeed are never read.
            var step = Vector3.ClampMagnitude(to, speed * dt);
            velocity = step / dt;
            if (updatePosition) transform.position += step;
            var flat = new Vector3(step.x, 0, step.z);
            if (updateRotation && flat.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.LookRotation(flat);
        }
    }
}
