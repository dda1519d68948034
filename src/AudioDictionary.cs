using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The user interface sounds by key, set up on the scene's audio dictionary object.
/// </summary>
public class AudioDictionary : SingleInstance<AudioDictionary>
{
    public enum audioKey
    {
        ui_windowOpen,
        ui_buttonSmash,
        ui_itemPop,
        ui_rewardBallOpen,
        ui_heroGainXP,
        ui_heroLevelUp,
        ui_talentChange_01,
        ui_talentChange_02,
        ui_arkOpen,
        ui_arkClose,
        ui_arkSlide,
    }

    /// <summary>
    /// The sound of one key: a single clip, and clips played as a set.
    /// </summary>
    [Serializable]
    public class AudioEntry
    {
        public audioKey key;
        public AudioClip clip;
        public AudioClip[] clips = new AudioClip[0];
    }

    public List<AudioEntry> entries = new List<AudioEntry>();

    /// <summary>
    /// The key's clip (its first set clip when it has no single one), or null.
    /// </summary>
    public AudioClip getAudioClip(audioKey key)
    {
        AudioEntry entry = entries.Find(e => e.key == key);
        if (entry == null)
            return null;
        if (entry.clip == null && entry.clips != null && entry.clips.Length > 0)
            return entry.clips[0];
        return entry.clip;
    }

    /// <summary>
    /// The key's set of clips, or null.
    /// </summary>
    public AudioClip[] getAudioArray(audioKey key)
    {
        AudioEntry entry = entries.Find(e => e.key == key);
        return entry != null ? entry.clips : null;
    }
}
