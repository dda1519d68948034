/*
 * Plays the clip array through the sibling AudioSource each time the object is enabled, passing a
 * delay only when delay is above zero; StopAudioClips stops that same source.
 */
using UnityEngine;

public class SimpleAudioSourceLogic : MonoBehaviour {

    AudioSource m_Audio;

    public float delay = 0;

    public AudioClip[] clips;

    void Awake()
    {
        m_Audio = GetComponent<AudioSource>();            
    }

    void OnEnable()
    {
        PlayAudioClips();
    }

    public void PlayAudioClips()
    {
        if (delay <= 0)
        {
            AudioManager.PlayAudio(m_Audio, clips, false);
        }
        else
        {
            AudioManager.PlayAudio(m_Audio, clips,false, delay);
        }

    }

    public void StopAudioClips()
    {
        AudioManager.Stop(m_Audio);
    }
}
