// Not part of the engine's API: the host's handle on the stand-in's frame loop.
//   EngineLoop.Reset(scene)   drops every object without messages, rewinds the clock and starts from one empty loaded scene (default "Start").
//   EngineLoop.RunFrame()     runs one frame; false once Application.Quit has ended the loop.
//   EngineLoop.Run(frames)    runs frames until Application.Quit or the count runs out; returns how many ran.
//   EngineLoop.SetPaused(p)   the app going to the background (true) or back (false): OnApplicationFocus and OnApplicationPause.
//   EngineLoop.NextFrame(a)   for the stand-ins of services that answer later: runs a on the next frame, before Update.
// A frame: scene loads asked for last frame, Start of new scripts, OnApplicationFocus(true) on the first frame, FixedUpdate steps
// (with WaitForFixedUpdate), Invoke, the actions given to NextFrame, Update, coroutines (null, WaitForSeconds, AsyncOperation,
// nested ones), LateUpdate, WaitForEndOfFrame, Destroy.
// Each frame advances Time by 1/Application.targetFrameRate seconds (1/60 when unset), not by the wall clock.
namespace UnityEngine
{
    public static class EngineLoop
    {
        public static void Reset(string sceneName = "Start")
        {
            World.Reset(sceneName);
            Resources.ClearCache();
        }

        public static bool RunFrame() { return World.RunFrame(); }

        public static int Run(int frames)
        {
            int n = 0;
            while (n < frames && !World.s_Quit) { n++; World.RunFrame(); }
            return n;
        }

        public static void NextFrame(System.Action action) { World.NextFrame(action); }

        public static void SetPaused(bool paused)
        {
            if (paused) { World.SendToAll("OnApplicationFocus", false); World.SendToAll("OnApplicationPause", true); }
            else { World.SendToAll("OnApplicationPause", false); World.SendToAll("OnApplicationFocus", true); }
        }
    }
}
