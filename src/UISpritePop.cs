using UnityEngine;

/// <summary>
/// Plays a pop animation on a UI element.
/// </summary>
[RequireComponent(typeof(Animator))]
public class UISpritePop : MonoBehaviour
{
    public void Pop(string stateName = "Popup")
    {
        GetComponent<Animator>().Play(stateName, 0, 0f);
    }
}
