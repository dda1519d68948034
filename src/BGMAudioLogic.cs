using UnityEngine;
using System.Collections;

/// <summary>
/// Plays the background music of a battle on the audio manager's BGM source, unless the player
/// has muted the music; the settings' music toggle stops or plays it again.
/// </summary>
public class BGMAudioLogic : MonoBehaviour
{
    public AudioClip battleBGM;
    public AudioClip bossBattleBGM;

    void OnEnable()
    {
        UI_SettingsPopupPanel.onBGMToggled += OnBGMToggled;
    }

    void OnDisable()
    {
        UI_SettingsPopupPanel.onBGMToggled -= OnBGMToggled;
    }

    static bool IsMuted
    {
        get { return Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.muteBGM; }
    }

    void OnBGMToggled()
    {
        AudioSource source = Singleton<AudioManager>.Instance.audioSource_BGM;
        if (source == null)
            return;
        if (IsMuted)
            source.Stop();
        else if (source.clip != null)
            source.Play();
    }

    public IEnumerator BattleBGMCoroutine()
    {
        PlayBGM(battleBGM);
        yield break;
    }

    public void PlayBossBattleBGM()
    {
        PlayBGM(bossBattleBGM);
    }

    private void PlayBGM(AudioClip clip)
    {
        AudioSource source = Singleton<AudioManager>.Instance.audioSource_BGM;
        if (source != null && clip != null)
        {
            source.clip = clip;
            source.loop = true;
            if (!IsMuted)
                source.Play();
        }
    }
}
