using System.Collections;
using UnityEngine;
using UnityEngine.Advertisements;

public class UnityAdManager : Singleton<UnityAdManager>
{
    /// <summary>
    /// The type name of the prebattle item that a watched ad makes free for the next battle; empty
    /// when none.
    /// </summary>
    public string freePrebattleItem = string.Empty;

    public bool IsReady
    {
        get { return Advertisement.IsReady(); }
    }

    /// <summary>
    /// Shows an ad; the options' result callback tells how it ended.
    /// </summary>
    public IEnumerator showSimpleAd(ShowOptions options)
    {
        Advertisement.Show(options);
        yield break;
    }
}
