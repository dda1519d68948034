// Stand-in for the engine's UnityEngine.Object: the Instantiate overloads that place the copy at a position and rotation.
namespace UnityEngine
{
    public partial class Object
    {
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Placed(original, position, rotation, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Placed(original, position, rotation, parent); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Placed(original, position, rotation, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Placed(original, position, rotation, parent); }

        static Object Placed(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null) return World.Instantiate(original, parent, false);
            var root = World.CloneTree(go, parent, false, t => { t.position = position; t.rotation = rotation; }, out var map);
            return original is GameObject ? root : map[original];
        }
    }
}
