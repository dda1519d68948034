// Stand-in for the engine's ads service (UnityEngine.Advertisements): no ad is ever ready, and showing one answers, on the next frame, that it did not finish.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isInitialized { get { return false; } }
        public static void Initialize(string gameId, bool testMode) { }
        public static bool IsReady() { return false; }
        public static bool IsReady(string placementId) { return false; }
        public static void Show(ShowOptions showOptions) { Show(null, showOptions); }
        public static void Show(string placementId, ShowOptions showOptions)
        {
            if (showOptions != null && showOptions.resultCallback != null) EngineLoop.NextFrame(() => showOptions.resultCallback(ShowResult.Failed));
        }
    }
}
