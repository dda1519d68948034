using UnityEngine;

/// <summary>
/// Plays one of the finger hint's animations, chosen by id.
/// </summary>
public class HintAnimLogic : MonoBehaviour
{
    public void SetTrigAnim(int id)
    {
        GetComponentInChildren<Animator>().SetInteger("trigAnim", id);
    }
}
