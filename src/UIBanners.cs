/*
 * Every public method fetches its banner string from the TextDatabase singleton and hands it to
 * RunBanner; the wave banners also format the phase number into it. All banners share one object
 * and text, so a new banner replaces whichever one is showing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The banners across the battle screen: ready, stage clear, victory, defeat, boss, fever and
/// waves. Each shows its text for showTime seconds.
/// </summary>
public class UIBanners : MonoBehaviour
{
    public GameObject bannerObject;
    public Text bannerText;
    public float showTime = 2f;

    public void RunReadyBanner()
    {
        RunBanner(Singleton<TextDatabase>.Instance.uielementData.banner_ready);
    }

    public void RunStageClearBanner()
    {
        RunBanner(Singleton<TextDatabase>.Instance.uielementData.banner_stageclear);
    }

    public void RunVictoryBanner()
    {
        RunBanner(Singleton<TextDatabase>.Instance.uielementData.banner_victory);
    }

    public void RunDefeatedBanner()
    {
        RunBanner(Singleton<TextDatabase>.Instance.uielementData.defeated);
    }

    public void RunWaveClearBanner(int phase)
    {
        RunBanner(string.Format(Singleton<TextDatabase>.Instance.uielementData.banner_waveClear, phase));
    }

    public void RunEnterBossBanner()
    {
        RunBanner(Singleton<TextDatabase>.Instance.uielementData.banner_bossstage);
    }

    public void RunEnterPhaseBanner(int phase)
    {
        RunBanner(string.Format(Singleton<TextDatabase>.Instance.uielementData.banner_enterWave, phase));
    }

    public void RunEnterFeverBanner()
    {
        RunBanner(Singleton<TextDatabase>.Instance.uielementData.banner_fever);
    }

    private void RunBanner(string text)
    {
        // Stopping the previous coroutine matters here: its pending SetActive(false) would
        // otherwise hide the new banner before the new banner's showTime ends.
        StopAllCoroutines();
        StartCoroutine(BannerCoroutine(text));
    }

    private IEnumerator BannerCoroutine(string text)
    {
        bannerText.text = text;
        bannerObject.SetActive(true);
        // The realtime wait still hides the banner after showTime seconds while the game's time
        // scale is zero or slowed.
        yield return new WaitForSecondsRealtime(showTime);
        bannerObject.SetActive(false);
    }
}
