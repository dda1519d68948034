using UnityEngine;

/// <summary>
/// Has no behaviour; the empty Unity callbacks still get called each frame.
/// </summary>
public class PathGroup : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
