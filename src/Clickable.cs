using UnityEngine;

/// <summary>
/// An object on the stage that the player taps; taps count only while canClick is set.
/// </summary>
public class Clickable : MonoBehaviour
{
    public bool canClick = true;

    void OnMouseUpAsButton()
    {
        if (canClick)
        {
            OnClick();
        }
    }

    protected virtual void OnClick()
    {
    }
}
