using UnityEngine;

// With editor patch free version can't start coroutines from editor objects.
// This static class can start coroutines so that functionality is not lost :)
public class JobManager : MonoBehaviour {
    private static JobManager _instance;
    /// <summary>
    /// Lazily finds a JobManager in the scene, or creates a GameObject carrying one if none exists.
    /// </summary>
    public static JobManager instance {
        get {
            if (!_instance) {
                _instance = FindObjectOfType(typeof(JobManager)) as JobManager;
                // It's not in the scene yet, let's create it
                if (!_instance) {
                    GameObject go = new GameObject("JobManager");
                    _instance = go.AddComponent<JobManager>();
                }
            }
            return _instance;
        }
    }
    /// <summary>
    /// Cleared on quit so later accesses look the instance up again.
    /// </summary>
    void OnApplicationQuit() {
        _instance = null;
    }
}
