// Stands in for the engine's Gyroscope: no sensor here, so the attitude stays at rest.
namespace UnityEngine
{
    public class Gyroscope
    {
        public bool enabled { get; set; }
        public Quaternion attitude => Quaternion.identity;
    }
}
