/*
 * Cannon prop that fires a burst of bombs when triggered and can turn to aim at a target and then
 * turn back. OnTriggered fires only when a bomb prefab is set, shooting is allowed and the
 * cooldown since lastTriggerTime has passed; each shot spawns a pooled bomb, plays recoil, sound
 * and effects, and pushes the bomb toward shootTarget with random spread. Update turns the
 * activate glow back on whenever the cannon is ready again. aimAtTarget yaws toward a target,
 * holds, then yaws back toward the position captured in Awake, moving shootTarget along and
 * raising an event at each phase; isAiming blocks overlapping aims.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class PropCannonLogic : MonoBehaviour
{
    #region FIELDS
    [Header("Cache")]
    public GameObject bomb_prefab;
    public Transform projectileOrigin;
    public Transform shootTarget;
    /// <summary>
    /// Captured in Awake so the return rotation aims back at the starting target.
    /// </summary>
    Vector3 originalTargetPosition;

    [Header("Shoot")]
    public float delayDuration;
    public float deviation = 0.35f;
    public float minTriggerInterval = 2f;
    public int amount = 5;
    public float shootInterval = 0.2f;
    public ParticleSystem fx_shoot;

    [Header("RecoilAnimation")]
    public Transform meshTransform;
    public Transform forwardPosition;
    public Transform rearPosition;
    public float recoilTime;
    public float returnTime;
    private Coroutine currentAnimation;
    private bool isAiming;

    [Header("Rotation")]
    public float rotateTime = 2f;
    public float delayBeforeReturning = 5f;


    [Header("SFX")]
    public AudioClip sfx_shoot;
    AudioSource m_Audio;

    [Header("Events")]
    public UnityEvent OnAimingStart;
    public UnityEvent OnAimingEnd;
    public UnityEvent OnReturnStart;
    public UnityEvent OnReturnEnd;

    Animator anim;
    PropChangeColorLogic propColorLogic;
    /// <summary>
    /// Starting at -99 leaves the cannon ready at start unless minTriggerInterval exceeds 99
    /// seconds, since Time.time begins near 0.
    /// </summary>
    float lastTriggerTime = -99f;
    bool canShootCannon = true;
    #endregion

    #region PROPERTIES
    /// <summary>
    /// Example with minTriggerInterval 2: fired at t = 10, InCooldown holds until t = 12.
    /// </summary>
    public bool InCooldown { get { return (Time.time - lastTriggerTime) < minTriggerInterval; } }
    #endregion

    #region METHODS
    protected void Awake()
    {
        anim = GetComponentInChildren<Animator>();
        propColorLogic = GetComponentInChildren<PropChangeColorLogic>();
        m_Audio = GetComponent<AudioSource>();
        originalTargetPosition = shootTarget.position;
    }

    private void Update()
    {
        if (InCooldown || !canShootCannon)
        {
            return;
        }
        // Called every ready frame; ShowActivateState ignores calls while its glow loop is already
        // running.
        propColorLogic.ShowActivateState();
    }

    public void SetShootAbility(bool canShoot)
    {
        canShootCannon = canShoot;
        if (canShootCannon)
        {
            // Measures the cooldown from time zero, so it has usually already passed.
            lastTriggerTime = 0;
            propColorLogic.ShowActivateState();
        } else
        {
            propColorLogic.ShowNormalState();
        }
    }

    public void OnTriggered()
    {
        if (bomb_prefab == null)
        {
            return;
        }

        if (InCooldown || !canShootCannon)
        {
            return;
        }
        shootCannon();
    }

    void shootCannon() {
        // The glow turns off on firing and Update restores it once the cooldown ends.
        propColorLogic.ShowNormalState();
        lastTriggerTime = Time.time;
        if (delayDuration <= 0f) {
            StartCoroutine (shootCannonCoroutine ());
        } else {
            StartCoroutine (delayShootCannon ());
        }
    }

    IEnumerator delayShootCannon() {
        yield return new WaitForSeconds (delayDuration);
        StartCoroutine (shootCannonCoroutine());
    }

    IEnumerator shootCannonCoroutine() {
        // Example with amount 5 and shootInterval 0.2: shots at 0, 0.2, 0.4, 0.6 and 0.8 s.
        for (int i = 0; i < amount; i++) {
            ShootBullet();
            yield return new WaitForSeconds (shootInterval);
        }
    }

    /// <summary>
    /// Slides the mesh back over recoilTime, forward over returnTime, then snaps it exactly to the
    /// forward position.
    /// </summary>
    IEnumerator recoilAnimation() {

        float timer = 0f;
        while (timer < recoilTime) {
            meshTransform.position = Vector3.Lerp (forwardPosition.position, rearPosition.position, timer/recoilTime);
            timer += Time.deltaTime;
            yield return null;
        }

        timer = 0f;
        while (timer < returnTime) {
            meshTransform.position = Vector3.Lerp (rearPosition.position, forwardPosition.position, timer/returnTime);
            timer += Time.deltaTime;
            yield return null;
        }

        meshTransform.position = forwardPosition.position;
    }

    public void aimAtTarget(GameObject target)
    {
        // Inactive or null targets are ignored, as is any call while an aim is in progress.
        if (target != null && target.activeSelf && !isAiming)
        {
            StartCoroutine(AimingCoroutine(target));
        }
    }

    IEnumerator AimingCoroutine (GameObject target)
    {
        isAiming = true;
        if (OnAimingStart != null)
        {
            OnAimingStart.Invoke();
        }
        // Waits for the nested rotation to finish before raising the next event.
        yield return StartCoroutine (RotateToTarget(target.transform.position));
        if (OnAimingEnd != null)
        {
            OnAimingEnd.Invoke();
        }

        yield return new WaitForSeconds(delayBeforeReturning);
        if (OnReturnStart != null)
        {
            OnReturnStart.Invoke();
        }
        yield return StartCoroutine(RotateToTarget(originalTargetPosition));
        if (OnReturnEnd != null)
        {
            OnReturnEnd.Invoke();
        }
        isAiming = false;
    }

    IEnumerator RotateToTarget(Vector3 position)
    {
        float timer = 0f;

        // The start rotation is captured once so each step interpolates from the same origin.
        Quaternion startDirection = transform.rotation;

        while (timer < rotateTime)
        {
            Vector3 lookDirection = (position - transform.position);
            // Flattening the direction keeps the turn to yaw only.
            lookDirection.y = 0;
            Quaternion lookRotation = Quaternion.LookRotation(lookDirection, Vector3.up);

            // Ends the rotation once within 1 degree of the look rotation; otherwise waits a frame
            // and advances the timer.
            if (!RotateTo(startDirection, lookRotation, (timer / rotateTime)))
            {
                yield return null;
            }
            else
            {
                yield break;
            }

            timer += Time.deltaTime;
            shootTarget.position = position;
        }
        shootTarget.position = position;
    }


    /// <summary>
    /// Interpolates by fraction of rotateTime, e.g. 0.5 puts the cannon halfway between start and
    /// goal.
    /// </summary>
    bool RotateTo(Quaternion startDirection, Quaternion direction, float timer)
    {
        transform.rotation = Quaternion.Lerp(startDirection, direction, timer);
        return Quaternion.Angle(transform.rotation, direction) < 1;
    }


    void ShootBullet() {
        // play effects
        anim.Play("Launch");
        if (currentAnimation != null) {
            StopCoroutine (currentAnimation);
        }
        // Stopping the previous recoil first keeps two recoils from moving the mesh at once.
        currentAnimation = StartCoroutine ("recoilAnimation");
        AudioManager.PlayAudio(m_Audio, sfx_shoot);
        fx_shoot.Play();

        GameObject bomb = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn (bomb_prefab, projectileOrigin.position, bomb_prefab.transform.rotation);

        // The bomb's spawn height is one input to the force calculation below.
        float y = bomb.transform.position.y;

        // Flattened so the force uses horizontal distance to the target.
        Vector3 forward = (shootTarget.transform.position - projectileOrigin.position);
        forward.y = 0;
        float force = CustomMethods.CalculatgeProjectileForce (Time.fixedDeltaTime, Mathf.Abs(projectileOrigin.transform.rotation.eulerAngles.x), 1, y, forward.magnitude);
        Rigidbody rb = bomb.GetComponent<Rigidbody> ();
        // Clears any constraints left on the pooled bomb so the impulse can move it freely.
        rb.constraints = RigidbodyConstraints.None;
        // Random spread: insideUnitSphere times the default 0.35 shifts the unit forward direction
        // by up to 0.35.
        rb.AddForce ((projectileOrigin.forward + UnityEngine.Random.insideUnitSphere * deviation) * force, ForceMode.Impulse);

        // set the current hero as owner of bomb
        ExecuteEvents.Execute<IHasOwner<Character>>(bomb, null, (x, data) => x.SetOwner(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero));
        ExecuteEvents.Execute<IActive>(bomb, null, (x, data) => x.SetActive(true));

    }
    #endregion
}
