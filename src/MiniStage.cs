using UnityEngine;

/// <summary>
/// A small side stage that a teleport portal sends the ball to; the camera moves to its position
/// while the battle is in it.
/// </summary>
public class MiniStage : MonoBehaviour
{
}
