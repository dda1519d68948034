/*
 * Inspector component pairing a multi-line text field with a serializable login reward bundle.
 */
using UnityEngine;

public class LoginRewardMaker : MonoBehaviour
{
    [TextArea(3, 30)]
    public string jsonGeneration;
    public LoginRewardBundle bundle;
}
