/*
 * Plays the keyed audio on the shared UI audio source, looking up a single clip, or a clip array
 * when isArray is set; subclasses may override PlayAudioClips.
 */
using UnityEngine;

public class SimpleUIAudioLogic : MonoBehaviour {

    public AudioDictionary.audioKey key;
    public bool isArray;

    public virtual void PlayAudioClips()
    {
        if (!isArray)
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(key), false);
        }
        else
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioArray(key), false);
        }
    }    
}
