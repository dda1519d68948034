using UnityEngine;

// Singleton thread safe
public class SingleInstance<T> : MonoBehaviour where T : MonoBehaviour
{
    /// <summary>
    /// Each closed generic type has its own lock and instance. This variant only looks up an
    /// existing object and never creates one.
    /// </summary>
    private static object _lock = new object();
    private static T _instance;

    protected virtual void OnDestroy()
    {
        // Dropping the cached reference makes the next Instance call search again.
        if (_instance == this)
            _instance = null;
    }

    public static T Instance
    {
        get
        {
            lock (_lock)
            {
                if (_instance == null)
                {
                    // Search for existing instance.
                    _instance = (T)FindObjectOfType(typeof(T));

                    // Check is is more than 1 object
                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
                        // With several in the scene the first one found is returned.
                        return _instance;
                    }
                }

                // Return the instance.
                return _instance;
            }
        }
    }
}

/// <summary>
/// Usage:
/// Anynymous instance: Just use Singleton<SomeClass>.Instance
/// Persistant instance: public class A : Singleton<A> { protected A (){} }
/// Shared instance: public class B : Singleton<A>{  public static new B Instance }
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    /// <summary>
    /// Static per closed generic type, so every T gets its own instance and quitting flag.
    /// </summary>
    private static object _lock = new object();
    private static T _instance;
    private static bool applicationIsQuitting = false;

    public static T Instance
    {
        get
        {
            // Once a T object is destroyed during the quit, Instance returns null for that T for the
            // rest of the run, so callers during shutdown don't create a fresh object.
            if (applicationIsQuitting)
            {
                return null;
            }
            lock (_lock)
            {
                if (_instance == null)
                {
                    // Search for existing instance.
                    _instance = (T)FindObjectOfType(typeof(T));

                    // Check is is more than 1 object
                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
                        // With several in the scene the first one found is returned without being
                        // made persistent.
                        return _instance;
                    }

                    // Create new instance IF one doesn't already exist.
                    if (_instance == null)
                    {
                        // Need to create a new GameObject to attach the singleton to.
                        var singletonObject = new GameObject();
                        // AddComponent runs Awake before the object is renamed.
                        _instance = singletonObject.AddComponent<T>();
                        singletonObject.name = "(singleton) " + typeof(T).ToString();

                        // Make instance persistent.
                        DontDestroyOnLoad(singletonObject);
                    }
                    else
                    {
                        // Applies to the component's GameObject, which must be a root object for
                        // it to persist.
                        DontDestroyOnLoad(_instance);
                    }
                }

                // Return the instance.
                return _instance;
            }
        }
    }
    public void OnDestroy()
    {
        if (_instance == this)
            _instance = null;
        // Set on a destroy once the application quits, not on a scene change or explicit destroy.
        if (SingletonQuit.started)
            applicationIsQuitting = true;
    }

    private void OnApplicationQuit()
    {
        // Shared by every T, so a singleton with its own OnApplicationQuit is covered too, and no
        // Instance turns null while the quit handlers still run.
        SingletonQuit.started = true;
    }
}

static class SingletonQuit { internal static bool started; }
