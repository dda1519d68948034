/*
 * Declares only fields: an enable switch, cannon and flipper references, per-flipper press flags,
 * two public ratios, and private press and release durations.
 */
using UnityEngine;
using UnityEngine.Events;


public class AutoTest : MonoBehaviour
{
    public bool enableAutoTest = false;
    bool activated = false;

    WaitForSeconds waitForReleaseTime;
    WaitForSeconds waitForPressTime;

    CannonLogic cannon;
    FlipperPhysicalLogic[] flipperPhysics;

    bool[] isPressingFlipper;

    public float pressFlipperRatio = 1.0f;
    public float hitBackRatio = 0.8f;

    float pressFlipperTime = 0.05f;
    float releaseFlipperTime = 0.2f;
}
