/*
 * Sets the child Animator's Pose float from poseID once, in Awake.
 */
using UnityEngine;

public class PoseAnimOnStart : MonoBehaviour {
    Animator anim;

    [Range(0, 3)]
    public int poseID;

    void Awake() {
        anim = GetComponentInChildren<Animator>();
        anim.SetFloat("Pose", poseID);
    }
}
