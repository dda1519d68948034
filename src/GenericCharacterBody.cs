using UnityEngine;

/// <summary>
/// Holds the bones of a character model that other scripts attach things to.
/// </summary>
public class GenericCharacterBody : MonoBehaviour
{
    public Transform headTop;
    public Transform headCenter;
    public Transform leftEye;
    public Transform rightEye;
    public Transform hat;
    public Transform spine;
    public Transform leftHand;
    public Transform rightHand;
    /// <summary>
    /// Where seals are put, one for each stack.
    /// </summary>
    public Transform[] sealPivots;
}
