using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Audio;

/// <summary>
/// Central sound player: routes clips to mixer channels, caps how many copies of one clip can start
/// within a short window, and switches mixer snapshots while a hero's ultimate skill is being cast.
/// </summary>
public class AudioManager : Singleton<AudioManager>
{
    // Audio manager
    //------------------------ FIELDS ------------------------
    public const string snapShotKey_normal = "Normal";
    public const string snapShotKey_castSpell = "CastSpell";
    public const string snapShotKey_muteBgm = "MuteBGM";
    public const string snapShotKey_muteSfx = "MuteSFX";
    public const string snapShotKey_dialogOnly = "DialogOnly";
    public const string snapShotKey_muffle = "Muffle";
    public const string snapShotKey_muteAll = "MuteAll";
    public BGMAudioLogic bgmManager;

    // Limiters
    public const float minimumMultiSoundDelay = 0.2f;
    public const int maximumSoundsPlaying = 3;

    // Variable
    static List<AudioClip> multiSoundLimiterList = new List<AudioClip>();
    static int numClips = 0;
    static int multiSoundCounter = 0;
    public float[] simpleWeight;

    // Mixer
    public AudioMixer mainMixer;

    // Mixer Snapshot
    [Header("AudioMixerSnapshots")]
    public AudioMixerSnapshot[] snapShot_normal;
    public AudioMixerSnapshot[] snapShot_castSpell;
    public AudioMixerSnapshot[] snapShot_muteBGM;
    public AudioMixerSnapshot[] snapShot_muteSfx;
    public AudioMixerSnapshot[] snapShot_dialogOnly;
    public AudioMixerSnapshot[] snapShot_muffle;
    public AudioMixerSnapshot[] snapShot_muteAll;

    // Audio source
    [Header("Audio Sources")]
    public AudioSource audioSource_FX;
    public AudioSource audioSource_Env;
    public AudioSource audioSource_Master;
    public AudioSource audioSource_BGM;
    public AudioSource audioSource_Ship;
    public AudioSource audioSource_UI;
    public AudioSource audioSource_Dialog;

    private Dictionary<string, AudioMixerSnapshot[]> snapShotDictionary;

    protected AudioManager() { }

    //------------------------ UNTIY FUNCTIONS ------------------------
    /// <summary> 
    ///		Called when the object becomes enabled and active. 
    /// </summary> 
    void OnEnable()
    {
        HeroSpellCaster.OnHeroCastSkillBegin += HeroSpellCaster_OnHeroCastSkillBegin;
        HeroSpellCaster.OnHeroCastSkillFinished += HeroSpellCaster_OnHeroCastSkillFinished;
    }

    //------------------------ UNTIY FUNCTIONS ------------------------
    /// <summary> 
    ///		Called when the object becomes disabled or inactive. 
    /// </summary> 
    void OnDisable()
    {
        HeroSpellCaster.OnHeroCastSkillBegin -= HeroSpellCaster_OnHeroCastSkillBegin;
        HeroSpellCaster.OnHeroCastSkillFinished -= HeroSpellCaster_OnHeroCastSkillFinished;
    }

    //------------------------ UNTIY FUNCTIONS ------------------------
    /// <summary> 
    ///		Awake is called when the script instance is being loaded.
    /// </summary> 
    void Awake()
    {
        snapShotDictionary = new Dictionary<string, AudioMixerSnapshot[]>()
    {
        {snapShotKey_normal,snapShot_normal },
        {snapShotKey_castSpell,snapShot_castSpell },
        {snapShotKey_muteBgm,snapShot_muteBGM },
        {snapShotKey_muteSfx,snapShot_muteSfx },
        {snapShotKey_dialogOnly,snapShot_dialogOnly },
        {snapShotKey_muffle,snapShot_muffle },
        {snapShotKey_muteAll,snapShot_muteAll }
    };

        // A single weight of 1 makes each transition land fully on the first snapshot of the array
        // it is used with.
        simpleWeight = new[] { 1f };
    }

    /// <summary>
    /// Transite to normal
    /// </summary>
    void HeroSpellCaster_OnHeroCastSkillFinished(Hero arg1, UltimateSkill arg2)
    {
        mainMixer.TransitionToSnapshots(snapShot_normal, simpleWeight, 0.05f);
    }

    /// <summary>
    /// Transite
    /// </summary>
    void HeroSpellCaster_OnHeroCastSkillBegin(Hero arg1, UltimateSkill arg2)
    {
        mainMixer.TransitionToSnapshots(snapShot_castSpell, simpleWeight, 0.05f);
    }

    /// <summary>
    /// Transites to snap shots.
    /// </summary>
    public void TransiteToSnapShots(string snapShotKey, float[] weights, float time = 0)
    {
        // Unknown keys are ignored without a log; weights should have one entry per snapshot in
        // the array mapped to the key.
        if (string.IsNullOrEmpty(snapShotKey) || weights == null) return;

        if (snapShotDictionary.ContainsKey(snapShotKey))
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.AUDIO, DebugLogUtility.Degree.LOW))
                Debug.Log("Transition to:" + snapShotKey);
            mainMixer.TransitionToSnapshots(snapShotDictionary[snapShotKey], weights, time);
        }
    }

    // Audio settings
    // ===========================================================
    // * Load up Audio Resources

    //------------------------ METHODS ------------------------
    /// <summary>
    ///		Loads clip;
    /// </summary>
    public static void LoadClip(AudioClip clip)
    {
        if (clip.loadState == AudioDataLoadState.Unloaded) clip.LoadAudioData();
    }
    //------------------------ METHODS ------------------------
    /// <summary>
    ///		Unloads the clip.
    /// </summary>
    /// <param name="clip">Clip.</param>
    public static void UnloadClip(AudioClip clip)
    {
        // Clips marked to preload are kept in memory so they stay ready for their next play.
        if (clip.loadState == AudioDataLoadState.Loaded && !clip.preloadAudioData) clip.UnloadAudioData();
    }

    // Play
    //------------------------ METHODS ------------------------
    /// <summary>
    ///		Plays the audio.
    /// </summary>
    /// <returns>The audio.</returns>
    /// <param name="source">Source.</param>
    /// <param name="clip">Clip.</param>
    /// <param name="loop">If set to <c>true</c> loop.</param>
    /// <param name="delay">Delay.</param>
    /// <param name="volume">Volume scale of a one-shot played at once.</param>
    public static AudioClip PlayAudio(AudioSource source, AudioClip clip, bool loop, float delay, float volume = 1f)
    {
        if (source == null) return null;
        if (clip == null) return null;
        if (GlobalGameController.initialized && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.muteSFX) return null;

        // Limiter
        // ================================================
        numClips = 0;
        multiSoundCounter = 0;
        while (multiSoundCounter < multiSoundLimiterList.Count)
        {
            if (multiSoundLimiterList[multiSoundCounter] == clip) numClips++;
            multiSoundCounter++;
        }
        // With maximumSoundsPlaying at 3, a fourth request for the same clip inside the window is
        // dropped and returns null, so callers must accept a null result.
        if (numClips >= maximumSoundsPlaying) return null;

        multiSoundLimiterList.Add(clip);
        // Each entry expires after 0.2 s scaled by 0.8 to 1.2, so between 0.16 and 0.24 s; the
        // jitter keeps copies of one clip from all expiring on the same frame. The coroutine runs
        // on GlobalGameController, so that object must exist here even when the mute check above
        // was skipped.
        Singleton<GlobalGameController>.Instance.StartCoroutine(LimitAudio(clip, minimumMultiSoundDelay * Random.Range(0.8f, 1.2f)));
        // =================================================

        source.loop = loop;
        if (loop)
        {
            source.clip = clip;
            if (delay > 0) source.PlayDelayed(delay);
            else source.Play();
        }
        else
        {
            // Clearing the clip means a later Play() or Stop() on this source does not restart or
            // unload a one-shot clip.
            source.clip = null;
            // A delayed one-shot goes back through PlayAudio when it fires, so it is checked
            // against the limiter a second time at that moment.
            if (delay > 0) delayedAudio(source, clip, delay);
            else source.PlayOneShot(clip, volume);
        }
        return clip;
    }

    //------------------------ METHODS ------------------------
    /// <summary>
    ///		Plays the audio.
    /// </summary>
    /// <param name="source">Source.</param>
    /// <param name="clips">Clips.</param>
    /// <param name="loop">If set to <c>true</c> loop.</param>
    /// <param name="delay">Delay.</param>
    public static void PlayAudio(AudioSource source, AudioClip[] clips, bool loop, float delay)
    {
        if (source == null) return;
        // This overload skips the limiter, so repeated random picks here are never capped.
        if (clips == null || clips.Length == 0) return;
        if (GlobalGameController.initialized && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.muteSFX) return;

        // Loop is set before choosing the clip so a one-shot call also clears any looping left on
        // the source.
        source.loop = loop;
        int totalNumClips = clips.Length;
        int selectedClipIndex = Random.Range(0, totalNumClips);

        if (loop)
        {
            source.clip = clips[selectedClipIndex];
            if (delay > 0) source.PlayDelayed(delay);
            else source.Play();
        }
        else
        {
            source.clip = null;
            if (delay > 0) delayedAudio(source, clips[selectedClipIndex], delay);
            else source.PlayOneShot(clips[selectedClipIndex]);
        }
    }

    //------------------------ METHODS ------------------------
    /// <summary>
    ///		Plays the audio.
    /// </summary>
    /// <returns>The audio.</returns>
    /// <param name="source">Source.</param>
    /// <param name="clips">Clips.</param>
    /// <param name="loop">If set to <c>true</c> loop.</param>
    public static AudioClip PlayAudio(AudioSource source, AudioClip[] clips, bool loop = false)
    {
        if (source == null || clips == null || clips.Length == 0) return null;
        int totalNumClips = clips.Length;
        // Repeats the length check above; either way an empty array returns null.
        if (totalNumClips == 0) return null;

        if (totalNumClips == 1)
        {
            PlayAudio(source, clips[0], loop, 0);
            return clips[0];
        }

        int selectedClipIndex = Random.Range(0, totalNumClips);
        PlayAudio(source, clips[selectedClipIndex], loop, 0);
        return clips[selectedClipIndex];
    }

    //------------------------ METHODS ------------------------
    /// <summary>
    ///		Plays the audio.
    /// </summary>
    /// <returns>The audio.</returns>
    /// <param name="source">Source.</param>
    /// <param name="clip">Clip.</param>
    /// <param name="loop">If set to <c>true</c> loop.</param>
    public static AudioClip PlayAudio(AudioSource source, AudioClip clip, bool loop = false)
    {
        return PlayAudio(source, clip, loop, 0);
    }

    //------------------------ METHODS ------------------------
    /// <summary>
    ///		Plays the audio.
    /// </summary>
    /// <returns>The audio.</returns>
    /// <param name="source">Source.</param>
    public static AudioClip PlayAudio(AudioSource source)
    {
        if (source != null)
        {
            // A source whose clip is null returns null from the inner call, and this method
            // returns that result.
            return PlayAudio(source, source.clip, false, 0);
        }

        return null;
    }

    //------------------------ METHODS ------------------------
    /// <summary> 
    ///		Play Scheduled Audio inside an audio source. You put in the clip and the time it will start schedule to play. 
    /// </summary> 
    public static void PlayScheduledAudio(AudioSource source, AudioClip clip, bool loop, float schedule)
    {
        if (source == null) return;
        if (clip == null) return;
        // Stopping first keeps the newly scheduled clip from starting while the previous one is
        // still playing on this source.
        source.Stop();
        source.loop = loop;
        source.clip = clip;
        // schedule is an absolute time on the audio DSP clock, not a delay from now.
        source.PlayScheduled(schedule);
    }

    //------------------------ METHODS ------------------------
    /// <summary>
    ///		Stop the specified audio source.
    /// </summary>
    public static void Stop(AudioSource source)
    {
        if (source == null) return;
        // A source that is not playing keeps its clip and does not unload it.
        if (source.isPlaying)
        {
            source.Stop();
            AudioClip clip = source.clip;
            if (clip != null && !clip.preloadAudioData)
                UnloadClip(clip);
            source.clip = null;
        }
    }

    //------------------------ METHODS ------------------------
    /// <summary>
    ///		Delayed the audio.
    /// </summary>
    static void delayedAudio(AudioSource source, AudioClip clip, float delay)
    {
        // Delayed sounds run on BattleController, so it must exist when this is called, and the
        // sound is lost if that object is disabled before the delay ends.
        SingleInstance<BattleController>.Instance.StartCoroutine(playDelayedAudio(source, clip, delay));
    }
    //------------------------ METHODS ------------------------
    /// <summary>
    ///		Delayed the audio.
    /// </summary>
    static void delayedAudio(AudioSource source, AudioClip[] clips, float delay)
    {
        int selectedClipIndex = Random.Range(0, clips.Length);
        SingleInstance<BattleController>.Instance.StartCoroutine(playDelayedAudio(source, clips[selectedClipIndex], delay));
    }

    //------------------------ METHODS ------------------------
    /// <summary>
    ///		Plays the delayed audio.
    /// </summary>
    /// <returns>The delayed audio.</returns>
    static IEnumerator playDelayedAudio(AudioSource source, AudioClip clip, float delay)
    {
        while (delay > 0)
        {
            // Unscaled time keeps delays and limiter windows running while the game is paused or
            // slowed through timeScale.
            delay -= Time.unscaledDeltaTime;
            yield return null;
        }

        PlayAudio(source, clip, false);
    }

    //------------------------ METHODS ------------------------
    /// <summary>
    ///     Keep tracking the amount of sound.
    /// </summary>
    static IEnumerator LimitAudio(AudioClip clip, float timer)
    {
        while (timer > 0)
        {
            timer -= Time.unscaledDeltaTime;
            yield return null;
        }
        multiSoundLimiterList.Remove(clip);
    }
}
