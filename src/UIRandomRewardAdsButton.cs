using UnityEngine;

/// <summary>
/// The button offering a random reward for watching an ad; shown only while an ad can be watched.
/// </summary>
public class UIRandomRewardAdsButton : MonoBehaviour
{
    public bool CanWatch
    {
        get { return Singleton<UnityAdManager>.Instance.IsReady; }
    }

    public void Init()
    {
        gameObject.SetActive(CanWatch);
    }
}
