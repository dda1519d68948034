// Stand-in for the engine's object world: live objects, the lifecycle messages, Instantiate/Destroy, coroutines, Invoke, scenes and the frame phases.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class World
    {
        sealed class InvokeEntry { public MonoBehaviour mb; public string name; public float at, rate; public bool done; }
        sealed class SceneRequest { public string name; public SceneData unload; public LoadSceneMode mode; public AsyncOperation op; }

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Scripts = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<SceneRequest> s_SceneRequests = new List<SceneRequest>();
        static readonly List<KeyValuePair<int, Action>> s_NextFrame = new List<KeyValuePair<int, Action>>();
        internal static readonly List<SceneData> s_Scenes = new List<SceneData>();
        static readonly List<string> s_BuildScenes = new List<string>();
        internal static SceneData s_Active, s_DontDestroy;
        internal static bool s_QuitRequested, s_Quit, s_FocusSent;

        static World() { Reset("Start"); }

        // Disables every script (OnDisable, so static subscriptions are dropped), then drops every object without OnDestroy
        // (which some scripts take as the application quitting) and starts again from one empty scene at time 0.
        internal static void Reset(string sceneName)
        {
            foreach (var mb in s_Scripts.ToArray()) if (!mb.m_Destroyed) { mb.m_Destroying = true; Refresh(mb); }
            foreach (var go in s_Objects) { go.m_Destroyed = true; foreach (var c in go.m_Components) c.m_Destroyed = true; }
            foreach (var c in s_Coroutines) c.m_Done = true;
            s_Objects.Clear(); s_Scripts.Clear(); s_PendingStart.Clear(); s_Coroutines.Clear(); s_Invokes.Clear();
            s_PendingDestroy.Clear(); s_SceneRequests.Clear(); s_Scenes.Clear(); s_BuildScenes.Clear(); s_NextFrame.Clear();
            s_QuitRequested = s_Quit = s_FocusSent = false;
            Time.ResetClock();
            s_DontDestroy = new SceneData("DontDestroyOnLoad", -1);
            s_Active = new SceneData(sceneName, BuildIndex(sceneName));
            s_Scenes.Add(s_Active);
        }

        internal static int BuildIndex(string name)
        {
            int i = s_BuildScenes.IndexOf(name);
            if (i < 0) { s_BuildScenes.Add(name); i = s_BuildScenes.Count - 1; }
            return i;
        }

        internal static string BuildSceneName(int index) { return index >= 0 && index < s_BuildScenes.Count ? s_BuildScenes[index] : "Scene" + index; }

        // ---- registry ----

        internal static void Register(GameObject go)
        {
            if (go.m_IsAsset) return;
            go.m_Scene = s_Active;
            s_Objects.Add(go);
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            foreach (var go in s_Objects.ToArray()) if (!go.m_Destroyed) yield return go;
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (var go in LiveObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (var c in go.m_Components.ToArray()) if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static List<Transform> RootsOf(SceneData scene)
        {
            var r = new List<Transform>();
            foreach (var go in s_Objects) if (!go.m_Destroyed && go.m_Transform.m_Parent == null && go.m_Scene == scene) r.Add(go.m_Transform);
            return r;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (go == null || go.m_IsAsset) return;
            if (go.m_Transform.m_Parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.m_Scene = s_DontDestroy;
        }

        // ---- components and lifecycle ----

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go.m_Destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(go.m_Transform)) return go.m_Transform;
                var nt = (Transform)Activator.CreateInstance(type, true);
                nt.TakeOver(go.m_Transform);
                return nt;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && !req.IsAbstract && go.GetComponent(req) == null) AddComponent(go, req);
            // No [DisallowMultipleComponent] check is made, so a second component of such a type
            // is always added here, while Unity refuses it and logs an error.
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
            Attach(go, c);
            if (c is MonoBehaviour mb)
            {
                SerializedFields.FillDefaults(mb);
                if (go.activeInHierarchy) Awaken(mb);
            }
            return c;
        }

        static void Attach(GameObject go, Component c)
        {
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (c is MonoBehaviour mb && !go.m_IsAsset) s_Scripts.Add(mb);
        }

        static void Awaken(MonoBehaviour mb)
        {
            mb.m_Awoken = true;
            Messages.Call(mb, Messages.For(mb.GetType()).Awake);
            Refresh(mb);
        }

        // Calls OnEnable/OnDisable when a script's enabled-and-active state changes.
        internal static void Refresh(MonoBehaviour mb)
        {
            bool want = mb.m_Enabled && mb.m_Awoken && !mb.m_Destroyed && !mb.m_Destroying && mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy;
            if (want == mb.m_EnabledActive) return;
            mb.m_EnabledActive = want;
            if (want)
            {
                if (!mb.m_Started && !mb.m_StartQueued) { mb.m_StartQueued = true; s_PendingStart.Add(mb); }
                Messages.Call(mb, Messages.For(mb.GetType()).OnEnable);
            }
            else Messages.Call(mb, Messages.For(mb.GetType()).OnDisable);
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            if (now) Activate(go); else Deactivate(go);
        }

        static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_GameObject == go)
                {
                    if (!mb.m_Awoken) Awaken(mb); else Refresh(mb);
                }
            foreach (var ch in go.m_Transform.m_Children.ToArray()) if (ch.m_GameObject.m_ActiveSelf) Activate(ch.m_GameObject);
        }

        static void Deactivate(GameObject go)
        {
            if (go.activeInHierarchy) return;
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                {
                    Refresh(mb);
                    StopCoroutines(mb, x => true);
                }
            foreach (var ch in go.m_Transform.m_Children.ToArray()) if (ch.m_GameObject.m_ActiveSelf) Deactivate(ch.m_GameObject);
        }

        // ---- destroy ----

        internal static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            if (obj is GameObject g && g.m_IsAsset || obj is Component c && c.m_GameObject != null && c.m_GameObject.m_IsAsset)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                CollectTree(go, all);
                foreach (var g in all)
                    foreach (var c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb) { mb.m_Destroying = true; Refresh(mb); }
                foreach (var g in all)
                    foreach (var c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) Messages.Call(mb, Messages.For(mb.GetType()).OnDestroy);
                if (go.m_Transform.m_Parent != null) go.m_Transform.m_Parent.m_Children.Remove(go.m_Transform);
                foreach (var g in all) { g.m_Destroyed = true; foreach (var c in g.m_Components) c.m_Destroyed = true; }
            }
            else if (obj is Transform)
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb)
                {
                    mb.m_Destroying = true;
                    Refresh(mb);
                    if (mb.m_Awoken) Messages.Call(mb, Messages.For(mb.GetType()).OnDestroy);
                }
                comp.m_GameObject?.m_Components.Remove(comp);
                comp.m_Destroyed = true;
            }
            else obj.m_Destroyed = true;
        }

        static void CollectTree(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var ch in go.m_Transform.m_Children.ToArray()) CollectTree(ch.m_GameObject, all);
        }

        static void ProcessDestroys()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                var due = new List<Object>();
                for (int i = 0; i < s_PendingDestroy.Count; i++)
                    if (s_PendingDestroy[i].Value <= Time.time) { due.Add(s_PendingDestroy[i].Key); s_PendingDestroy.RemoveAt(i--); }
                if (due.Count == 0) return;
                foreach (var o in due) DestroyNow(o);
            }
        }

        // ---- Instantiate ----

        internal static Object Instantiate(Object original, Transform parent, bool worldStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject g) return CloneTree(g, parent, worldStays, null, out _);
            if (original is Component c)
            {
                CloneTree(c.m_GameObject, parent, worldStays, null, out var map);
                return map[c];
            }
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            SerializedFields.CopyObject(original, copy, o => o == original ? copy : o);
            copy.m_Name = original.m_Name + "(Clone)";
            return copy;
        }

        // Copies the tree (objects, components and their fields, references inside the tree pointing at the copies), places it and wakes it.
        internal static GameObject CloneTree(GameObject src, Transform parent, bool worldStays, Action<Transform> place, out Dictionary<Object, Object> map)
        {
            var m = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = CloneObject(src, m, pairs);
            root.m_Name = src.m_Name + "(Clone)";
            Func<Object, Object> remap = o => o != null && m.TryGetValue(o, out var r) ? r : o;
            foreach (var p in pairs)
            {
                SerializedFields.CopyObject(p.Key, p.Value, remap);
                if (p.Key is Behaviour b) ((Behaviour)p.Value).m_Enabled = b.m_Enabled;
            }
            var rt = root.m_Transform;
            rt.CopySpace(src.m_Transform, parent == null || worldStays);
            if (parent != null) { rt.Attach(parent, worldStays); root.m_Scene = null; }
            place?.Invoke(rt);
            map = m;
            if (root.activeInHierarchy) Activate(root);
            return root;
        }

        static GameObject CloneObject(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var dst = new GameObject(src.m_Name);
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = dst;
            if (src.m_Transform.GetType() != typeof(Transform)) ((Transform)Activator.CreateInstance(src.m_Transform.GetType(), true)).TakeOver(dst.m_Transform);
            map[src.m_Transform] = dst.m_Transform;
            pairs.Add(new KeyValuePair<Component, Component>(src.m_Transform, dst.m_Transform));
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component copy;
                try { copy = (Component)Activator.CreateInstance(c.GetType(), true); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); continue; }
                Attach(dst, copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (var ch in src.m_Transform.m_Children)
            {
                var cc = CloneObject(ch.m_GameObject, map, pairs);
                cc.m_Transform.CopySpace(ch, false);
                cc.m_Transform.m_Parent = dst.m_Transform;
                cc.m_Scene = null;
                dst.m_Transform.m_Children.Add(cc.m_Transform);
            }
            return dst;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string name)
        {
            if (mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            if (routine == null) return null;
            var c = new Coroutine(mb, routine, name);
            s_Coroutines.Add(c);
            c.Step();
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour mb, Predicate<Coroutine> match)
        {
            foreach (var c in s_Coroutines) if (c.m_Owner == mb && !c.m_Done && match(c)) c.Stop();
        }

        static void ResumeCoroutines(Coroutine.Wait phase)
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (c.m_Owner.m_Destroyed || !c.m_Owner.m_GameObject.activeInHierarchy) { c.Stop(); continue; }
                if (c.Ready(phase)) c.Step();
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float rate)
        {
            s_Invokes.Add(new InvokeEntry { mb = mb, name = name, at = Time.time + time, rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour mb, string name)
        {
            foreach (var e in s_Invokes) if (e.mb == mb && (name == null || e.name == name)) e.done = true;
            s_Invokes.RemoveAll(e => e.done);
        }

        internal static bool IsInvoking(MonoBehaviour mb, string name)
        {
            foreach (var e in s_Invokes) if (!e.done && e.mb == mb && (name == null || e.name == name)) return true;
            return false;
        }

        static void ProcessInvokes()
        {
            foreach (var e in s_Invokes.ToArray())
            {
                if (e.done) continue;
                if (e.mb.m_Destroyed) { e.done = true; continue; }
                if (e.at > Time.time) continue;
                if (e.rate > 0f) e.at += e.rate; else e.done = true;
                var m = Messages.FindByName(e.mb.GetType(), e.name, false);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + e.mb.GetType().Name + "." + e.name + " couldn't be called."); e.done = true; continue; }
                Messages.Call(e.mb, m);
            }
            s_Invokes.RemoveAll(e => e.done);
        }

        // ---- scenes ----

        internal static AsyncOperation RequestLoad(string name, LoadSceneMode mode)
        {
            var r = new SceneRequest { name = name, mode = mode, op = new AsyncOperation() };
            s_SceneRequests.Add(r);
            return r.op;
        }

        internal static AsyncOperation RequestUnload(SceneData scene)
        {
            if (scene == null || !scene.loaded || s_Scenes.Count <= 1) return null;
            var r = new SceneRequest { unload = scene, op = new AsyncOperation() };
            s_SceneRequests.Add(r);
            return r.op;
        }

        static void ProcessSceneRequests()
        {
            foreach (var r in s_SceneRequests.ToArray())
            {
                s_SceneRequests.Remove(r);
                if (r.unload != null) UnloadNow(r.unload);
                else LoadNow(r.name, r.mode);
                // Every request, asynchronous or not, is finished within this one call at the
                // start of a frame; in Unity an asynchronous load or unload can take several
                // frames.
                r.op.Complete();
            }
        }

        static void LoadNow(string name, LoadSceneMode mode)
        {
            // The new scene starts empty in this stub, because no scene content is created from a
            // file; Unity builds the scene's saved objects as it loads.
            var scene = new SceneData(name, BuildIndex(name));
            if (mode == LoadSceneMode.Single)
                foreach (var old in s_Scenes.ToArray()) UnloadNow(old, scene);
            s_Scenes.Add(scene);
            if (mode == LoadSceneMode.Single || s_Active == null || !s_Active.loaded) SetActive(scene);
            Raise(SceneManager.sceneLoadedHandlers, new Scene(scene), mode);
        }

        internal static void SetActive(SceneData scene)
        {
            var old = s_Active;
            s_Active = scene;
            if (old != scene) Raise(SceneManager.activeSceneChangedHandlers, new Scene(old), new Scene(scene));
        }

        internal static void UnloadNow(SceneData scene, SceneData next = null)
        {
            if (!scene.loaded) return;
            foreach (var t in RootsOf(scene)) DestroyNow(t.m_GameObject);
            scene.loaded = false;
            s_Scenes.Remove(scene);
            if (s_Active == scene && next == null && s_Scenes.Count > 0) SetActive(s_Scenes[0]);
            Raise(SceneManager.sceneUnloadedHandlers, new Scene(scene));
        }

        // Calls each handler of an event, logging an exception and going on, as the engine does.
        internal static void Raise(Delegate handlers, params object[] args)
        {
            if (handlers == null) return;
            foreach (var d in handlers.GetInvocationList())
            {
                try { d.DynamicInvoke(args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ---- the frame ----

        // An action asked for in this frame (or between frames) runs in the next frame's run of them.
        internal static void NextFrame(Action action) { s_NextFrame.Add(new KeyValuePair<int, Action>(Time.frameCount, action)); }

        static void RunNextFrameActions()
        {
            var due = s_NextFrame.FindAll(a => a.Key < Time.frameCount);
            s_NextFrame.RemoveAll(a => a.Key < Time.frameCount);
            foreach (var a in due)
            {
                try { a.Value(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void CallAll(Func<Messages.Info, MethodInfo> pick)
        {
            foreach (var mb in s_Scripts.ToArray())
            {
                if (!mb.m_EnabledActive || !mb.m_Started || mb.m_Destroyed) continue;
                var m = pick(Messages.For(mb.GetType()));
                if (m != null) Messages.Call(mb, m, null);
            }
        }

        static void FlushStarts()
        {
            while (s_PendingStart.Count > 0)
            {
                var batch = s_PendingStart.ToArray();
                s_PendingStart.Clear();
                foreach (var mb in batch)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Started || !mb.m_EnabledActive || mb.m_Destroyed) continue;
                    mb.m_Started = true;
                    Messages.Call(mb, Messages.For(mb.GetType()).Start);
                }
            }
        }

        internal static void SendToAll(string message, bool value)
        {
            foreach (var mb in s_Scripts.ToArray())
            {
                if (mb.m_Destroyed || !mb.m_Awoken || !mb.m_GameObject.activeInHierarchy) continue;
                var info = Messages.For(mb.GetType());
                if (message == "OnApplicationFocus") Messages.Call(mb, info.OnApplicationFocus, value);
                else if (message == "OnApplicationPause") Messages.Call(mb, info.OnApplicationPause, value);
                else Messages.Call(mb, info.OnApplicationQuit);
            }
        }

        internal static bool RunFrame()
        {
            if (s_Quit) return false;
            if (!s_QuitRequested)
            {
                Time.BeginFrame();
                ProcessSceneRequests();
                FlushStarts();
                if (!s_FocusSent) { s_FocusSent = true; SendToAll("OnApplicationFocus", true); }
                while (Time.NextFixedStep())
                {
                    FlushStarts();
                    // No physics step follows FixedUpdate here, so WaitForFixedUpdate coroutines
                    // resume straight after it and no trigger or collision messages are sent;
                    // Unity runs the physics simulation in between.
                    CallAll(i => i.FixedUpdate);
                    ResumeCoroutines(Coroutine.Wait.FixedUpdate);
                }
                Time.EndFixed();
                FlushStarts();
                ProcessInvokes();
                RunNextFrameActions();
                CallAll(i => i.Update);
                ResumeCoroutines(Coroutine.Wait.NextFrame);
                CallAll(i => i.LateUpdate);
                ResumeCoroutines(Coroutine.Wait.EndOfFrame);
                ProcessDestroys();
                s_Objects.RemoveAll(g => g.m_Destroyed);
                s_Scripts.RemoveAll(m => m.m_Destroyed);
            }
            if (s_QuitRequested) Quit();
            return !s_Quit;
        }

        static void Quit()
        {
            SendToAll("OnApplicationQuit", false);
            foreach (var go in s_Objects.ToArray()) if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyNow(go);
            s_Objects.Clear(); s_Scripts.Clear(); s_Coroutines.Clear(); s_Invokes.Clear(); s_PendingDestroy.Clear(); s_NextFrame.Clear();
            s_Quit = true;
        }
    }

    // A loaded scene's record; Scene is the handle the scripts hold.
    internal sealed class SceneData
    {
        static int s_NextHandle = 1;
        internal readonly int handle = s_NextHandle++;
        internal readonly string name;
        internal readonly int buildIndex;
        internal bool loaded = true;
        internal SceneData(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }
}
