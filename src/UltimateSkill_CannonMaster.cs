/*
 * Runs a timed ultimate in which two cannons drop onto the ship's flipper positions, replace the
 * flippers and fire alternating pooled shots while the player aims each cannon. SkillCoroutine
 * drops the cannon wraps, lowers the physics fixed step and runs the firing loop, calling Fire for
 * each shot. Update turns each cannon by drags on its half of the screen: touches on devices, the
 * mouse in the editor. CastSkillOver is reached from the end of the loop or from a stage-finished
 * event. It brings back the flippers, fixed step, camera shake and slow motion, then starts
 * SkillOverCoroutine to lift the wraps away and park them under this object.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class UltimateSkill_CannonMaster : UltimateSkill
{
    public float ammoSpeed;

    public UISkillHintPic skillHint;

    public AudioClip sfx_shoot;

    public Animator leftAni;

    public Animator rightAni;

    /// <summary>
    /// Yaw limits in degrees about the Y axis, turned into quaternions in Awake; each pair bounds
    /// one cannon's local rotation.
    /// </summary>
    public float leftCannonLeftMax;

    public float leftCannonRightMax;

    public float rightCannonLeftMax;

    public float rightCannonRightMax;

    private const float degreePerFrame = 1.2f;

    private Quaternion leftLeftMax;

    private Quaternion leftRightMax;

    private Quaternion rightLeftMax;

    private Quaternion rightRightMax;

    /// <summary>
    /// Id of the touch steering each cannon; -1 means no finger is assigned, and CastSkillBegan
    /// resets both to -1.
    /// </summary>
    private int leftFingerID = -1;

    private int rightFingerID = -1;

    /// <summary>
    /// Screen position from the previous frame of the finger or mouse steering each cannon, so a
    /// drag is measured frame to frame; Vector2.zero marks "no cannon selected" in the editor mouse
    /// path.
    /// </summary>
    private Vector2 lastLeftPress;

    private Vector2 lastRightPress;

    /// <summary>
    /// Frame count of the drop and lift animations; the lerp factor is frame / droptime, so with 20
    /// the wraps land on frame 20.
    /// </summary>
    private float droptime = 20f;

    private const int totalRound = 250;

    public GameObject leftWrap;

    public GameObject rightWrap;

    public GameObject leftCannon;

    public GameObject rightCannon;

    public ParticleSystem leftFire;

    public ParticleSystem rightFire;

    public GameObject bulletPrefab;

    private Vector3 leftEnd;

    private Vector3 rightEnd;

    private Vector3 leftStart;

    private Vector3 rightStart;

    /// <summary>
    /// Fixed physics step used while the cannons fire, in place of the project's normal
    /// Time.fixedDeltaTime.
    /// </summary>
    [Header("Fixed Time Step")]
    public float overrideFixedTimeStep = 0.002f;

    /// <summary>
    /// Makes the original fixed step be captured only once, so later casts restore the same stored
    /// value.
    /// </summary>
    private bool setPreviousFixedTimeStep;

    private float previousFixedTimeStep = 0.015f;

    /// <summary>
    /// Written into each bullet's damageParam.elementMultiplier: 1 up to level 5, then rising to
    /// 5.2 at level 10; any other level also gives 1.
    /// </summary>
    private float damagePerRoundMultiplier
    {
        get
        {
            switch (level)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                    return 1f;
                case 6:
                    return 1.8f;
                case 7:
                    return 2.5f;
                case 8:
                    return 3.3f;
                case 9:
                    return 4.2f;
                case 10:
                    return 5.2f;
                default:
                    return 1f;
            }
        }
    }

    /// <summary>
    /// Max hit count given to each bullet: 1 for levels 1 to 3, 2 at level 4, 3 from level 5; other
    /// levels give 1.
    /// </summary>
    private int maxHitAmount
    {
        get
        {
            switch (level)
            {
                case 1:
                case 2:
                case 3:
                    return 1;
                case 4:
                    return 2;
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                    return 3;
                default:
                    return 1;
            }
        }
    }

    /// <summary>
    /// From level 10, bullets carry the reduce-elemental-resistance effect.
    /// </summary>
    private bool activeReduceElementDefense => level >= 10;

    public override float Duration => duration;

    /// <summary>
    /// Time between rounds. Each round fires two shots, so totalRound 250 means 125 rounds, which
    /// together take about Duration. E.g. Duration 10 gives 10 * 2 / 250 = 0.08 s.
    /// </summary>
    private float intervalBetweenRound => Duration * 2f / 250;

    private void Awake()
    {
        leftLeftMax = Quaternion.Euler(0f, leftCannonLeftMax, 0f);
        leftRightMax = Quaternion.Euler(0f, leftCannonRightMax, 0f);
        rightLeftMax = Quaternion.Euler(0f, rightCannonLeftMax, 0f);
        rightRightMax = Quaternion.Euler(0f, rightCannonRightMax, 0f);
    }

    /// <summary>
    /// Subscribing in OnEnable and removing in OnDisable ties the stage-finished handler to the
    /// object's enabled lifetime, whether or not a cast is running.
    /// </summary>
    private void OnEnable()
    {
        BattleController.OnStageFinished += BattleController_OnStageFinished;
    }

    private void OnDisable()
    {
        BattleController.OnStageFinished -= BattleController_OnStageFinished;
    }

    private void BattleController_OnStageFinished(int id)
    {
        CastSkillOver();
    }

    /// <summary>
    /// Aiming runs only while the skill is active. A cannon moves at most 1.2 degrees per frame,
    /// whatever the drag speed.
    /// </summary>
    private void Update()
    {
        if (!isActive)
        {
            return;
        }
        // Touch path. A release clears that side's finger. On a press frame, the last touch on
        // that half of the screen, above the YTouchBlack fraction of screen height, becomes the
        // steering finger. On other frames, assigned fingers turn their cannons.
        if (!Application.isEditor)
        {
            if (SingleInstance<InputController>.Instance.IsPressingLeftUp)
            {
                leftFingerID = -1;
            }
            if (SingleInstance<InputController>.Instance.IsPressingRightUp)
            {
                rightFingerID = -1;
            }
            if (SingleInstance<InputController>.Instance.IsPressingLeftDown || SingleInstance<InputController>.Instance.IsPressingRightDown)
            {
                if (SingleInstance<InputController>.Instance.IsPressingLeftDown)
                {
                    for (int i = 0; i < Input.touchCount; i++)
                    {
                        Touch touch = Input.GetTouch(i);
                        if (touch.position.x < Screen.width / 2 && touch.position.y > Screen.height * SingleInstance<InputController>.Instance.YTouchBlack)
                        {
                            lastLeftPress = touch.position;
                            leftFingerID = touch.fingerId;
                        }
                    }
                }
                // A press frame only records fingers; it returns here, or after the right-side
                // loop, without rotating either cannon.
                if (!SingleInstance<InputController>.Instance.IsPressingRightDown)
                {
                    return;
                }
                for (int j = 0; j < Input.touchCount; j++)
                {
                    Touch touch = Input.GetTouch(j);
                    if (touch.position.x >= Screen.width / 2 && touch.position.y > Screen.height * SingleInstance<InputController>.Instance.YTouchBlack)
                    {
                        lastRightPress = touch.position;
                        rightFingerID = touch.fingerId;
                    }
                }
            }
            else
            {
                if (Input.touchCount <= 0)
                {
                    return;
                }
                for (int k = 0; k < Input.touchCount; k++)
                {
                    Touch touch = Input.GetTouch(k);
                    if (touch.fingerId == leftFingerID)
                    {
                        // Drag direction is judged by the x change since the last frame. E.g. a
                        // finger moving from x 300 to x 310 gives +10, above 0.05, so the cannon
                        // turns -1.2 degrees toward its leftMax rotation. A move of -10 turns it
                        // +1.2 degrees toward rightMax.
                        if ((touch.position - lastLeftPress).x > 0.05f)
                        {
                            // The limit check stops the cannon once it is within one 1.2 degree
                            // step of the limit, so a step never carries it past.
                            if (Quaternion.Angle(leftLeftMax, leftCannon.transform.localRotation) > 1.2f)
                            {
                                leftCannon.transform.Rotate(Vector3.up, -1.2f);
                            }
                        }
                        else if ((touch.position - lastLeftPress).x < -0.05f && Quaternion.Angle(leftCannon.transform.localRotation, leftRightMax) > 1.2f)
                        {
                            leftCannon.transform.Rotate(Vector3.up, 1.2f);
                        }
                        // Storing the current position makes the next frame compare against this
                        // one rather than the first press.
                        lastLeftPress = touch.position;
                    }
                    else if (touch.fingerId == rightFingerID)
                    {
                        if ((touch.position - lastRightPress).x > 0.05f)
                        {
                            if (Quaternion.Angle(rightLeftMax, rightCannon.transform.localRotation) > 1.2f)
                            {
                                rightCannon.transform.Rotate(Vector3.up, -1.2f);
                            }
                        }
                        else if ((touch.position - lastRightPress).x < -0.05f && Quaternion.Angle(rightCannon.transform.localRotation, rightRightMax) > 1.2f)
                        {
                            rightCannon.transform.Rotate(Vector3.up, 1.2f);
                        }
                        lastRightPress = touch.position;
                    }
                }
            }
        }
        else
        {
            // Editor mouse path: one cannon follows the mouse at a time, chosen by which half of
            // the screen the last press landed on.
            if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1))
            {
                return;
            }
            if (SingleInstance<InputController>.Instance.IsPressingLeftDown)
            {
                Vector3 mousePosition = Input.mousePosition;
                if (mousePosition.x < Screen.width / 2 && Input.mousePosition.y > Screen.height * SingleInstance<InputController>.Instance.YTouchBlack)
                {
                    lastLeftPress = Input.mousePosition;
                    // Zeroing the other side's last press deselects that cannon, because the
                    // branches below pick the cannon by which last press is non-zero.
                    lastRightPress = Vector2.zero;
                }
            }
            else if (SingleInstance<InputController>.Instance.IsPressingRightDown)
            {
                Vector3 mousePosition = Input.mousePosition;
                if (mousePosition.x >= Screen.width / 2 && Input.mousePosition.y > Screen.height * SingleInstance<InputController>.Instance.YTouchBlack)
                {
                    lastRightPress = Input.mousePosition;
                    lastLeftPress = Vector2.zero;
                }
            }
            else if (lastLeftPress != Vector2.zero)
            {
                if (((Vector2)Input.mousePosition - lastLeftPress).x > 0.05f)
                {
                    if (Quaternion.Angle(leftLeftMax, leftCannon.transform.localRotation) > 1.2f)
                    {
                        leftCannon.transform.Rotate(Vector3.up, -1.2f);
                    }
                }
                else if (((Vector2)Input.mousePosition - lastLeftPress).x < -0.05f && Quaternion.Angle(leftCannon.transform.localRotation, leftRightMax) > 1.2f)
                {
                    leftCannon.transform.Rotate(Vector3.up, 1.2f);
                }
                lastLeftPress = Input.mousePosition;
            }
            else if (lastRightPress != Vector2.zero)
            {
                if (((Vector2)Input.mousePosition - lastRightPress).x > 0.05f)
                {
                    if (Quaternion.Angle(rightLeftMax, rightCannon.transform.localRotation) > 1.2f)
                    {
                        rightCannon.transform.Rotate(Vector3.up, -1.2f);
                    }
                }
                else if (((Vector2)Input.mousePosition - lastRightPress).x < -0.05f && Quaternion.Angle(rightCannon.transform.localRotation, rightRightMax) > 1.2f)
                {
                    rightCannon.transform.Rotate(Vector3.up, 1.2f);
                }
                lastRightPress = Input.mousePosition;
            }
        }
    }

    /// <summary>
    /// Clears finger ids and last presses so nothing from an earlier cast steers the cannons before
    /// base.CastSkillBegan starts the skill.
    /// </summary>
    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        leftFingerID = -1;
        rightFingerID = -1;
        lastLeftPress = Vector2.zero;
        lastRightPress = Vector2.zero;
        base.CastSkillBegan(target, position);
    }

    protected override IEnumerator SkillCoroutine()
    {
        // Wraps go under the ship's "Flippers" child. With worldPositionStays false they keep
        // their local offsets, then are moved to each flipper's world position, which becomes the
        // drop target.
        leftWrap.transform.SetParent(SingleInstance<BattleController>.Instance.Ship.transform.Find("Flippers"), worldPositionStays: false);
        rightWrap.transform.SetParent(SingleInstance<BattleController>.Instance.Ship.transform.Find("Flippers"), worldPositionStays: false);
        leftWrap.transform.position = SingleInstance<BattleController>.Instance.Ship.leftFlipper.transform.position;
        rightWrap.transform.position = SingleInstance<BattleController>.Instance.Ship.rightFlipper.transform.position;
        leftEnd = leftWrap.transform.position;
        rightEnd = rightWrap.transform.position;
        // Raising the wraps 10 units puts them more than 0.1 from their end points, so the drop
        // loop below runs; its first pass moves them to leftStart and rightStart.
        leftWrap.transform.position = leftEnd + Vector3.up * 10f;
        rightWrap.transform.position = rightEnd + Vector3.up * 10f;
        leftStart = Vector3.forward * 5f;
        rightStart = Vector3.forward * 5f;
        leftCannon.transform.localRotation = Quaternion.identity;
        rightCannon.transform.localRotation = Quaternion.identity;
        leftWrap.SetActive(value: true);
        rightWrap.SetActive(value: true);
        float i = 0f;
        // Only the left wrap's distance is checked. Both wraps use the same lerp factor i /
        // droptime, which the lerp clamps at 1, so both reach their ends on the same frame. E.g.
        // at i = 10 with droptime 20, each wrap is halfway.
        while ((leftWrap.transform.position - leftEnd).magnitude > 0.1f)
        {
            leftWrap.transform.position = Vector3.Lerp(leftStart, leftEnd, i / droptime);
            rightWrap.transform.position = Vector3.Lerp(rightStart, rightEnd, i / droptime);
            i += 1f;
            SingleInstance<PinballUtility>.Instance.SlowMotionInstant();
            yield return null;
        }
        skillHint.ShowUIHint();
        // The real flippers stay disabled while the cannons fire; CastSkillOver enables them
        // again.
        SingleInstance<BattleController>.Instance.Ship.leftFlipper.SetActive(active: false);
        SingleInstance<BattleController>.Instance.Ship.rightFlipper.SetActive(active: false);
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant();
        // The shake started here is stopped by CameraShakeStopPrevious in CastSkillOver.
        SingleInstance<PinballUtility>.Instance.CameraShake(99999f, 0.3f, 30f, 0);
        if (!setPreviousFixedTimeStep)
        {
            previousFixedTimeStep = Time.fixedDeltaTime;
            setPreviousFixedTimeStep = true;
        }
        // The override stays in place for the whole firing loop and is replaced with
        // previousFixedTimeStep when the skill ends.
        Time.fixedDeltaTime = overrideFixedTimeStep;
        timer = Duration;
        // 125 rounds of one left and one right shot give the 250 shots of totalRound. The right
        // shot trails the left by a random 0 to 0.12 s.
        for (int round = 0; round < 125; round++)
        {
            float deltaLR = UnityEngine.Random.Range(0f, 0.12f);
            leftFire.Play();
            rightFire.Play();
            Fire(leftCannon.transform);
            leftAni.Play("Shoot", -1, 0f);
            // Realtime waits keep the firing rate in real seconds, so slow motion from
            // SlowMotionInstant does not stretch it.
            yield return new WaitForSecondsRealtime(deltaLR);
            Fire(rightCannon.transform);
            rightAni.Play("Shoot", -1, 0f);
            // Counts down in step with the rounds. E.g. Duration 10 at round 62 gives 10 * (1 - 62
            // / 125) = 5.04.
            timer = Duration * (1f - (float)round / 125f);
            yield return new WaitForSecondsRealtime(intervalBetweenRound - deltaLR);
            // Holds the loop while the game is paused, since the realtime waits above keep running
            // during a pause.
            yield return new WaitUntil(() => !SingleInstance<BattleController>.Instance.GamePaused);
            SingleInstance<PinballUtility>.Instance.SlowMotionInstant();
        }
        timer = 0f;
        CastSkillOver();
    }

    /// <summary>
    /// The isActive check skips all restore steps when no cast is running, such as a stage
    /// finishing between casts.
    /// </summary>
    public override void CastSkillOver()
    {
        if (isActive)
        {
            base.CastSkillOver();
            SingleInstance<BattleController>.Instance.Ship.leftFlipper.SetActive(active: true);
            SingleInstance<BattleController>.Instance.Ship.rightFlipper.SetActive(active: true);
            Time.fixedDeltaTime = previousFixedTimeStep;
            SingleInstance<PinballUtility>.Instance.CameraShakeStopPrevious();
            SingleInstance<PinballUtility>.Instance.StopSlowMotion();
            skillHint.Close();
            StartCoroutine(SkillOverCoroutine());
        }
    }

    /// <summary>
    /// Lifts the wraps from their end points back to leftStart and rightStart over droptime frames.
    /// It then puts them back under this object, moves them to the last end points and hides them
    /// until the next cast.
    /// </summary>
    private IEnumerator SkillOverCoroutine()
    {
        float num = 0f;
        while ((leftWrap.transform.position - leftStart).magnitude > 0.1f)
        {
            leftWrap.transform.position = Vector3.Lerp(leftEnd, leftStart, num / droptime);
            rightWrap.transform.position = Vector3.Lerp(rightEnd, rightStart, num / droptime);
            num += 1f;
            yield return null;
        }
        leftWrap.transform.SetParent(base.transform, worldPositionStays: false);
        rightWrap.transform.SetParent(base.transform, worldPositionStays: false);
        leftWrap.transform.position = leftEnd;
        rightWrap.transform.position = rightEnd;
        leftWrap.SetActive(value: false);
        rightWrap.SetActive(value: false);
    }

    /// <summary>
    /// Fires one bullet from the pool at the given cannon. If the pool returns null, nothing plays
    /// and no shot is made.
    /// </summary>
    private void Fire(Transform parent)
    {
        GameObject bullet = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(bulletPrefab, parent.position);
        if (bullet != null)
        {
            AudioManager.PlayAudio(parent.GetComponent<AudioSource>(), sfx_shoot);
            GenericAmmo ammo = bullet.GetComponent<GenericAmmo>();
            ammo.SetOwner(owner);
            ammo.damageParam.elementMultiplier = damagePerRoundMultiplier;
            ammo.maxHitAmount = maxHitAmount;
            // Both branches assign additionalEffect, so a bullet the pool hands out again never
            // keeps an effect set by an earlier shot.
            if (activeReduceElementDefense)
            {
                ammo.additionalEffect = BattleEffectName.reduceElementalResistance;
            }
            else
            {
                ammo.additionalEffect = BattleEffectName.none;
            }
            // The bullet heads for a point 35 units along the cannon's forward direction, so
            // aiming the cannon in Update aims the shot.
            ammo.MoveTo(parent.transform.position + parent.transform.forward * 35f, ammoSpeed, 10f);
            // Activation through IActive comes last, after owner, damage, hit count and effect are
            // set.
            ExecuteEvents.Execute(bullet, null, (IActive x, BaseEventData y) => x.SetActive(active: true));
        }
    }
}
