// Stand-in for the Unity engine (UnityEngine.Profiling): sampling markers that record nothing.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static void BeginSample(string name) { }
        public static void EndSample() { }
        public static long GetTotalAllocatedMemoryLong() => System.GC.GetTotalMemory(false);
    }
}
