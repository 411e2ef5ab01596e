// Stand-in for the Unity engine (UnityEngine.Rendering.Universal): decal projectors keep their material and size.
namespace UnityEngine.Rendering.Universal
{
    public class DecalProjector : Behaviour
    {
        public Material material { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 pivot { get; set; }
        public float fadeFactor { get; set; } = 1f;
    }
    public class UniversalAdditionalCameraData : MonoBehaviour { }
}
