/*
 * Shakes the attached transform for a while after doShake is set, then puts back the recorded
 * position and rotation. Update consumes doShake and starts a shake, ignoring the flag while one
 * is running, and LateUpdate runs Swing or SphereShake each frame. Both lower shakeIntensity by
 * shakeDecay per unscaled second and call ResetShake once it drops to zero or below, so intensity
 * 2 with decay 4 lasts about 0.5 s. Swing jumps back and forth along x, while SphereShake lerps
 * between the origin and a target that alternates between a fresh random offset and its mirror.
 */
using System;
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public enum ShakeType
    {
        Swing,
        SphereShake
    }

    public CameraShake.ShakeType shakeType;

    public float shakeSpeed;

    public float setshakeDecay;

    public float setshakeIntensity;

    public bool doShake;

    public bool lockTranslation;

    public bool lockTranslationZ;

    public bool lockRotation;

    public bool lockRotationZ;

    private Quaternion originRotation;

    private Quaternion randomRotation;

    private Vector3 originPosition;

    private Vector3 randomPosition;

    private Vector3 shakeDirection;

    private float shakeDecay;

    private float shakeIntensity;

    private float shakeTimer;

    private bool isShake;

    private bool randomFlag;

    /// <summary>
    /// One sixtieth of a second, used to scale the random offsets.
    /// </summary>
    private float timeInterval = 0.0166666675f;

    private void Start()
    {
        this.isShake = false;
        // The inspector values of the lock flags are overwritten here.
        this.lockTranslation = false;
        this.lockTranslationZ = true;
        this.lockRotation = false;
        this.lockRotationZ = true;
        this.randomFlag = true;
        this.shakeTimer = 0f;
        this.shakeDecay = this.setshakeDecay;
        this.shakeIntensity = this.setshakeIntensity;
        this.shakeDirection = new Vector3(2f, 0f, 0f);
        this.originPosition = base.transform.position;
        this.originRotation = base.transform.rotation;
        // These first targets use an extra factor of 5, but every shake start calls
        // SphereShakeGetRandomValue with randomFlag true, which replaces them.
        Vector3 randomOffset = UnityEngine.Random.insideUnitSphere * this.shakeIntensity * 5f * this.timeInterval;
        this.randomPosition = this.originPosition + randomOffset;
        if (this.lockTranslationZ)
        {
            this.randomPosition = new Vector3(this.randomPosition.x, this.randomPosition.y, this.originPosition.z);
        }
        // Each quaternion component is perturbed directly, with no normalisation.
        this.randomRotation = new Quaternion(this.originRotation.x + UnityEngine.Random.Range(-this.shakeIntensity, this.shakeIntensity) * this.timeInterval, this.originRotation.y + UnityEngine.Random.Range(-this.shakeIntensity, this.shakeIntensity) * this.timeInterval, this.originRotation.z + UnityEngine.Random.Range(-this.shakeIntensity, this.shakeIntensity) * this.timeInterval, this.originRotation.w + UnityEngine.Random.Range(-this.shakeIntensity, this.shakeIntensity) * this.timeInterval);
    }

    private void Update()
    {
        if (this.doShake && !this.isShake)
        {
            this.doShake = false;
            this.isShake = true;
            // Intensity and decay are reloaded from the set values on every start.
            this.shakeDecay = this.setshakeDecay;
            this.shakeIntensity = this.setshakeIntensity;
            this.randomFlag = true;
            this.SphereShakeGetRandomValue();
        }
    }

    private void LateUpdate()
    {
        if (this.isShake)
        {
            CameraShake.ShakeType shakeType = this.shakeType;
            if (shakeType != ShakeType.SphereShake)
            {
                if (shakeType == ShakeType.Swing)
                {
                    this.Swing();
                }
            }
            else
            {
                this.SphereShake();
            }
        }
    }

    private void Swing()
    {
        if (this.shakeIntensity > 0f)
        {
            if (!this.lockTranslation)
            {
                // The direction flips every frame while the intensity shrinks, so intensity 1 then
                // 0.9 moves x by +2 then -1.8; ResetShake later restores the origin.
                base.transform.position += this.shakeIntensity * this.shakeDirection;
                this.shakeDirection *= -1f;
            }
            this.shakeIntensity -= this.shakeDecay * UnityEngine.Time.unscaledDeltaTime;
        }
        else
        {
            this.ResetShake();
        }
    }

    private void SphereShake()
    {
        if (this.shakeIntensity > 0f)
        {
            // Once timer times speed passes 1, a new target is picked and the transform does not
            // move on that frame.
            if (this.shakeTimer * this.shakeSpeed > 1f)
            {
                this.shakeTimer = 0f;
                this.SphereShakeGetRandomValue();
            }
            else
            {
                if (!this.lockTranslation)
                {
                    if (this.lockTranslationZ)
                    {
                        this.randomPosition = new Vector3(this.randomPosition.x, this.randomPosition.y, this.originPosition.z);
                    }
                    // The step is taken as a difference so that the position lands exactly on the
                    // lerp value.
                    Vector3 positionStep = Vector3.Lerp(this.originPosition, this.randomPosition, this.shakeTimer * this.shakeSpeed) - base.transform.position;
                    base.transform.position += positionStep;
                }
                if (!this.lockRotation)
                {
                    if (this.lockRotationZ)
                    {
                        // The target keeps the origin's z euler angle, so the camera does not
                        // roll.
                        this.randomRotation.eulerAngles = new Vector3(this.randomRotation.eulerAngles.x, this.randomRotation.eulerAngles.y, this.originRotation.eulerAngles.z);
                    }
                    base.transform.rotation = Quaternion.Lerp(this.originRotation, this.randomRotation, this.shakeTimer * this.shakeSpeed);
                }
                // The timer grows by twice the squared frame time, about 0.00056 per frame at 60
                // fps, so with shakeSpeed 100 each leg lasts about 18 frames.
                this.shakeTimer += UnityEngine.Time.unscaledDeltaTime * UnityEngine.Time.unscaledDeltaTime * 2f;
            }
            this.shakeIntensity -= this.shakeDecay * UnityEngine.Time.unscaledDeltaTime;
        }
        else
        {
            this.ResetShake();
        }
    }

    private void ResetShake()
    {
        // The pose recorded at the start of the shake, or at the latest fresh pick, is restored.
        base.transform.rotation = this.originRotation;
        base.transform.position = this.originPosition;
        this.isShake = false;
        this.shakeDecay = this.setshakeDecay;
        this.shakeIntensity = this.setshakeIntensity;
    }

    private void SphereShakeGetRandomValue()
    {
        if (this.randomFlag)
        {
            // The current pose is recorded as the origin on every fresh pick, including fresh
            // picks made partway through a shake.
            this.originRotation = base.transform.rotation;
            this.originPosition = base.transform.position;
            Vector3 randomOffset = UnityEngine.Random.insideUnitSphere * this.shakeIntensity * this.timeInterval;
            this.randomPosition = this.originPosition + randomOffset;
            this.randomRotation = new Quaternion(this.originRotation.x + UnityEngine.Random.Range(-this.shakeIntensity, this.shakeIntensity) * 0.5f * this.timeInterval, this.originRotation.y + UnityEngine.Random.Range(-this.shakeIntensity, this.shakeIntensity) * 0.5f * this.timeInterval, this.originRotation.z + UnityEngine.Random.Range(-this.shakeIntensity, this.shakeIntensity) * 0.5f * this.timeInterval, this.originRotation.w + UnityEngine.Random.Range(-this.shakeIntensity, this.shakeIntensity) * 0.5f * this.timeInterval);
        }
        else
        {
            // The target is mirrored through the origin as 2*origin - random, so origin (0,0,0)
            // and target (0.1,0,0) give (-0.1,0,0).
            this.randomPosition = -this.randomPosition + 2f * this.originPosition;
            this.randomRotation = Quaternion.Inverse(this.randomRotation);
        }
        // Toggling the flag makes the picks alternate between fresh and mirrored.
        this.randomFlag = !this.randomFlag;
    }
}
