// The host's part of the first scene: the engine would load the menu scene with its start object
// (GlobalGameControllerCreater beside the DynamicLevelGenerater whose data it reads) and run frames.
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
        EngineLoop.Reset(GlobalGameController.menuScene);

        var start = new GameObject("GlobalGameControllerCreater");
        start.SetActive(false);
        start.AddComponent<DynamicLevelGenerater>().data = ScriptableObject.CreateInstance<DynamicLevelGenerationData>();
        start.AddComponent<GlobalGameControllerCreater>().initData = new GlobalGameInitData();
        start.SetActive(true);

        int ran = EngineLoop.Run(frames);
        Console.WriteLine(ran < frames ? $"[start] the game quit after {ran} frames" : $"[start] {ran} frames run");
        return 0;
    }
}
