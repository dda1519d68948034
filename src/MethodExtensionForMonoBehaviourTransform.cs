using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Extension methods on GameObject and Component: get-or-add a component, and send an event to the
/// object's handlers through ExecuteEvents.
/// </summary>
public static class MethodExtensionForMonoBehaviourTransform
{
    public static T GetOrAddComponent<T>(this GameObject go) where T : Component
    {
        T component = go.GetComponent<T>();
        if (component == null)
        {
            component = go.AddComponent<T>();
        }
        return component;
    }

    public static T GetOrAddComponent<T>(this Component child) where T : Component
    {
        return child.gameObject.GetOrAddComponent<T>();
    }

    /// <summary>
    /// Calls action on every handler of T on the object; true if there was one.
    /// </summary>
    public static bool Execute<T>(this GameObject go, Action<T> action) where T : IEventSystemHandler
    {
        return UnityEngine.EventSystems.ExecuteEvents.Execute<T>(go, null, (x, y) => action(x));
    }

    public static bool ExecuteEvents<T>(this GameObject go, Action<T> action) where T : IEventSystemHandler
    {
        return go.Execute<T>(action);
    }

    public static bool CanHandleEvent<T>(this GameObject go) where T : IEventSystemHandler
    {
        return UnityEngine.EventSystems.ExecuteEvents.CanHandleEvent<T>(go);
    }

    public static bool CanHandleEvents<T>(this GameObject go) where T : IEventSystemHandler
    {
        return go.CanHandleEvent<T>();
    }

    /// <summary>
    /// The object's events, to be sent with Execute and an ExecuteEvents function.
    /// </summary>
    public static GameObjectEvents ExecuteEvents(this GameObject go)
    {
        return new GameObjectEvents(go);
    }

    public struct GameObjectEvents
    {
        readonly GameObject target;

        public GameObjectEvents(GameObject _target)
        {
            target = _target;
        }

        public bool Execute<T>(UnityEngine.EventSystems.ExecuteEvents.EventFunction<T> functor) where T : IEventSystemHandler
        {
            return UnityEngine.EventSystems.ExecuteEvents.Execute<T>(target, null, functor);
        }
    }
}
