using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in's world, the backend stand-in and the save folder are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: an empty world (one loaded scene, the clock at zero), an empty backend and
/// a save folder of its own.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    protected GameTest(string scene = GlobalGameController.menuScene)
    {
        EngineLoop.Reset(scene);
        PlayFab.PlayFabBackend.Reset();
        Application.persistentDataPath = dataPath;
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
    }
}
