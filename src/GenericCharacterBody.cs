using UnityEngine;

/// <summary>
/// Holds the bones of a character model that other scripts attach things to.
/// </summary>
public class GenericCharacterBody : MonoBehaviour
{
    public Transform headTop;
    public Transform spine;
    public Transform leftHand;
    public Transform rightHand;
}
