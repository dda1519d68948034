// Stand-in for the engine's StaticBatchingUtility: nothing is drawn, so combining meshes does nothing.
namespace UnityEngine
{
    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject staticBatchRoot)
        {
        }
    }
}
