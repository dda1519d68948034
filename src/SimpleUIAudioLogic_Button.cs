/*
 * Hooks UI sound playback to a Button click and can block repeats: with
 * restrictAudioIfAlreadyPlaying set, each played click starts a coroutine that holds a flag for
 * the cached audio length, and clicks during that window play nothing. Start caches that length
 * from the dictionary entry for the key.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SimpleUIAudioLogic_Button : SimpleUIAudioLogic {
    
    public static bool suppressButtonSoundIfPlaysAnotherSound = true;

    public bool doesPlayAnotherSound = false;

    //section to allow this to restrict audio from playing if it's already playing
    public bool restrictAudioIfAlreadyPlaying = false;


    public bool muteAudio = false;


    private bool restrictAudio = false;

    private float audioLength;

    void Start()
    {
        // The click listener is skipped only when both the static suppression switch and
        // doesPlayAnotherSound are true.
        if (!suppressButtonSoundIfPlaysAnotherSound || !doesPlayAnotherSound)
        {
            if (GetComponent<Button>() != null)
            {
                GetComponent<Button>().onClick.AddListener(PlayAudioClips);
            }
        }

        if (isArray)
        {
            if (SingleInstance<AudioDictionary>.Instance.getAudioArray(key) != null)
            {
                // For an array, only the first clip's length sets the restriction window.
                audioLength = SingleInstance<AudioDictionary>.Instance.getAudioArray(key)[0].length;
            }
            else
            {
                // With no audio found for the key, the window falls back to 10000 seconds.
                audioLength = 10000f;
            }
        }
        else
        {
            if (SingleInstance<AudioDictionary>.Instance.getAudioClip(key) != null)
            {
                audioLength = SingleInstance<AudioDictionary>.Instance.getAudioClip(key).length;
            }
            else
            {
                audioLength = 10000f;
            }
        }
        
    }

    public override void PlayAudioClips(){
        if (restrictAudio || muteAudio)
        {//escape if should not play due to restriction or mute
            return;
        }
        if (restrictAudioIfAlreadyPlaying)
        {
            StartCoroutine(restrictCoroutine());//won't be played again for A while
        }            
        if (!isArray)
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(key), false);
        }
        else
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioArray(key), false);
        }
    }

    public IEnumerator restrictCoroutine()
    {
        restrictAudio = true;
        float timer = audioLength;
        while (timer > 0)
        {
            // Unscaled time keeps the countdown running even when the time scale is zero, such as
            // while paused.
            timer -= Time.unscaledDeltaTime;
            yield return null;
        }
        restrictAudio = false;
    }
}
