using UnityEngine;
using System.Collections;

/// <summary>
/// Plays the background music of a battle on the audio manager's BGM source.
/// </summary>
public class BGMAudioLogic : MonoBehaviour
{
    public AudioClip battleBGM;
    public AudioClip bossBattleBGM;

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
            source.Play();
        }
    }
}
