// Stand-in for the engine's UnityEngine.Assertions: a failed assertion is logged as an error.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition) { if (!condition) Debug.LogError("Assertion failed. Value was False"); }
    }
}
