/*
 * Keeps a coloured beam at an offset from a pinball each frame, after the ball has moved, and
 * tints every child renderer and light with the colour of the ball's element.
 */
using UnityEngine;

/// <summary>
/// A beam of light that follows a pinball, coloured by the ball's element.
/// </summary>
public class PinballBeamLight : MonoBehaviour
{
    public Vector3 offset;

    PinballPhysicalLogic ball;

    public void SetBall(PinballPhysicalLogic _ball)
    {
        ball = _ball;
        // Called directly so the beam jumps to the ball at once instead of waiting for the next
        // LateUpdate.
        LateUpdate();
    }

    public void SetElement(ElementType element)
    {
        Color color = ElementColor.GetBallBeamLightColor(element);
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            r.material.color = color;
        }
        foreach (Light l in GetComponentsInChildren<Light>(true))
        {
            l.color = color;
        }
    }

    void LateUpdate()
    {
        if (ball != null)
        {
            transform.position = ball.transform.position + offset;
        }
    }
}
