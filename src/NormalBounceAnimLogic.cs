using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Plays the hit animation of a bouncing obstacle when the ball hits it, while playAnimOnDamaged is
/// set.
/// </summary>
public class NormalBounceAnimLogic : MonoBehaviour, IBallHit, IEventSystemHandler
{
    public bool playAnimOnDamaged = true;

    Animator anim;

    void Awake()
    {
        anim = GetComponentInChildren<Animator>();
    }

    public void OnBallHit(Collider ball, Vector3 position)
    {
        if (playAnimOnDamaged)
        {
            playHitAnimation();
        }
    }

    public void playHitAnimation()
    {
        if (anim != null)
        {
            anim.Play("Hit", -1, 0f);
        }
    }
}
