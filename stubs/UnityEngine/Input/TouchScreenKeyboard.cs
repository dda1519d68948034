// Stands in for the engine's TouchScreenKeyboard: no device here, so the on-screen keyboard is never shown.
namespace UnityEngine
{
    public class TouchScreenKeyboard
    {
        public static bool visible => false;
    }
}
