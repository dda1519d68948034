using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in's world, the backend stand-in and the save folder are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: an empty world (one loaded scene, the clock at zero), an empty backend and
/// an empty save folder. The folder is the same for the whole run, because the save code keeps
/// the paths it made on first use.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected static readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);

    protected GameTest(string scene = GlobalGameController.menuScene)
    {
        EngineLoop.Reset(scene);
        PlayFab.PlayFabBackend.Reset();
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        Directory.CreateDirectory(dataPath);
        Application.persistentDataPath = dataPath;
        // The controller keeps its start state in statics: a start run by an earlier test is undone.
        GlobalGameController.initialized = false;
        typeof(GlobalGameController).GetField("status", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, GlobalGameStatus.initializing);
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
    }

    /// <summary>A child object of a prefab's tree.</summary>
    protected static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    /// <summary>A child object holding one component.</summary>
    protected static T Part<T>(GameObject parent, string name) where T : Component
    {
        return Child(parent, name).AddComponent<T>();
    }
}
