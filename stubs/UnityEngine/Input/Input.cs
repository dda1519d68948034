// Stands in for the engine's Input: there is no input device, so nothing is pressed and there are no touches.
using System;

namespace UnityEngine
{
    public static class Input
    {
        static readonly Gyroscope s_Gyro = new Gyroscope();

        public static Vector3 mousePosition => Vector3.zero;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static bool GetKeyDown(KeyCode key) => false;

        public static bool touchSupported => false;
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];
        // like the engine, asking for a touch that isn't there throws
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");

        public static Gyroscope gyro => s_Gyro;
    }
}
