using System;
using UnityEngine;

/// <summary>
/// The gacha ball's opening animation. Its clips call HalfOpened and FullOpened at the frames
/// where loot comes out, which raise the matching events.
/// </summary>
public class UI_OpenGachaAnimation : MonoBehaviour
{
    public static event Action onHalfOpened;
    public static event Action onFullOpened;

    public Animator animator;

    public void Initialize()
    {
        animator.Play("Idle", 0, 0f);
    }

    public void playHalf()
    {
        animator.Play("HalfOpen", 0, 0f);
    }

    public void playFull()
    {
        animator.Play("FullOpen", 0, 0f);
    }

    public void playRarityUp()
    {
        animator.Play("RarityUp", 0, 0f);
    }

    public void setToOpenedFrame()
    {
        animator.Play("FullOpen", 0, 1f);
    }

    public void HalfOpened()
    {
        if (onHalfOpened != null)
        {
            onHalfOpened();
        }
    }

    public void FullOpened()
    {
        if (onFullOpened != null)
        {
            onFullOpened();
        }
    }
}
