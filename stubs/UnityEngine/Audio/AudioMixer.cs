// Stand-in for the engine's AudioMixer and AudioMixerSnapshot: mixer assets; a transition mixes nothing.
namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach) { }
    }

    public class AudioMixerSnapshot : Object { }
}
