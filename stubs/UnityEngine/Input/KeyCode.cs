// Stands in for the engine's KeyCode: key identifiers at the engine's values.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        F = 102,
    }
}
