// Stand-in for the engine's AnimationClip: an animation asset, named only.
namespace UnityEngine
{
    public class AnimationClip : Object { }
}
