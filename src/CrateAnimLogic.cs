using UnityEngine;

/// <summary>
/// Animation of a crate or barrel: Shake plays its shake animation.
/// </summary>
public class CrateAnimLogic : MonoBehaviour
{
    Animator anim;

    void Awake()
    {
        anim = GetComponentInChildren<Animator>();
    }

    public void Shake()
    {
        if (anim != null)
        {
            anim.SetTrigger("Shake");
        }
    }
}
