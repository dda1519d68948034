using UnityEngine;

/// <summary>
/// The prebattle panel's button offering a free item for watching an ad; shown only while an ad can
/// be watched.
/// </summary>
public class UIPrebattleAdsButton : MonoBehaviour
{
    public void Init()
    {
        gameObject.SetActive(Singleton<UnityAdManager>.Instance.IsReady);
    }
}
