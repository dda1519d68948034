// Stand-in for the engine's AudioSource, AudioClip and AudioDataLoadState: a source keeps its clip and settings and whether play/stop left it playing; nothing sounds.
namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

    public class AudioClip : Object
    {
        float m_Length;
        bool m_PreloadAudioData = true;
        AudioDataLoadState m_LoadState = AudioDataLoadState.Loaded;

        public float length { get { return m_Length; } }

        public bool preloadAudioData { get { return m_PreloadAudioData; } }
        public AudioDataLoadState loadState { get { return m_LoadState; } }
        public bool LoadAudioData() { m_LoadState = AudioDataLoadState.Loaded; return true; }
        public bool UnloadAudioData() { m_LoadState = AudioDataLoadState.Unloaded; return true; }
    }

    public class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        bool m_Loop;
        float m_Pitch = 1f;
        bool m_IsPlaying;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }

        // Playing from Play until Stop (a clip never runs out here); with no clip, or disabled, nothing plays.
        public bool isPlaying { get { return m_IsPlaying; } }

        public void Play() { m_IsPlaying = m_Clip != null && isActiveAndEnabled; }
        public void PlayDelayed(float delay) { Play(); }
        public void PlayScheduled(double time) { Play(); }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
        public void Stop() { m_IsPlaying = false; }
    }
}
