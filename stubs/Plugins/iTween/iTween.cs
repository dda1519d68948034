// Stand-in for the iTween tweening library: a tween is a component on its target that moves or scales it over the given time, then calls its "oncomplete" message.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear,
        easeInOutSine
    }

    private bool scaling;
    private Vector3 from;
    private Vector3 to;
    private float duration;
    private float elapsed;
    private bool ignoreTimeScale;
    /// <summary>
    /// This stub starts with easeInOutSine as the default ease and has only two ease types, whereas
    /// iTween's default ease is easeOutExpo.
    /// </summary>
    private EaseType easeType = EaseType.easeInOutSine;
    private string onComplete;
    private GameObject onCompleteTarget;
    private bool stopped;

    // Keys are read whatever their case, as the callers write both "easetype" and "easeType".
    public static Hashtable Hash(params object[] args)
    {
        Hashtable hash = new Hashtable(StringComparer.OrdinalIgnoreCase);
        // An odd number of arguments silently drops the last one here, while iTween logs an error
        // and returns null.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            hash[args[i]] = args[i + 1];
        }
        return hash;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, args, false, (Vector3)args["position"]);
    }

    public static void MoveBy(GameObject target, Hashtable args)
    {
        Vector3 amount = new Vector3(ToFloat(args["x"]), ToFloat(args["y"]), ToFloat(args["z"]));
        Launch(target, args, false, target.transform.position + target.transform.rotation * amount);
    }

    public static void MoveAdd(GameObject target, Vector3 amount, float time)
    {
        Launch(target, Hash("time", time), false, target.transform.position + amount);
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, args, true, (Vector3)args["scale"]);
    }

    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.Halt();
        }
    }

    private static void Launch(GameObject target, Hashtable args, bool scaling, Vector3 to)
    {
        // A new tween of the same kind replaces the one already running on the target.
        foreach (iTween running in target.GetComponents<iTween>())
        {
            if (running.scaling == scaling)
            {
                running.Halt();
            }
        }
        iTween tween = target.AddComponent<iTween>();
        tween.scaling = scaling;
        tween.from = scaling ? target.transform.localScale : target.transform.position;
        tween.to = to;
        // The "delay", "speed" and "oncompleteparams" keys are not read here, unlike in iTween, so
        // each tween starts at once, runs for its time, and sends its oncomplete message with no
        // argument.
        tween.duration = args.ContainsKey("time") ? ToFloat(args["time"]) : 1f;
        tween.ignoreTimeScale = args.ContainsKey("ignoretimescale") && (bool)args["ignoretimescale"];
        if (args.ContainsKey("easetype"))
        {
            tween.easeType = (EaseType)args["easetype"];
        }
        tween.onComplete = args["oncomplete"] as string;
        tween.onCompleteTarget = args["oncompletetarget"] as GameObject;
    }

    private static float ToFloat(object value)
    {
        return value == null ? 0f : Convert.ToSingle(value);
    }

    private void Halt()
    {
        stopped = true;
        Destroy(this);
    }

    private void Update()
    {
        if (stopped)
        {
            return;
        }
        elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
        float eased = easeType == EaseType.linear ? t : -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
        Vector3 value = Vector3.LerpUnclamped(from, to, eased);
        if (scaling)
        {
            transform.localScale = value;
        }
        else
        {
            transform.position = value;
        }
        if (t >= 1f)
        {
            Halt();
            if (!string.IsNullOrEmpty(onComplete))
            {
                (onCompleteTarget != null ? onCompleteTarget : gameObject).SendMessage(onComplete, null, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
