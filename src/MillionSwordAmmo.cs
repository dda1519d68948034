/*
 * A sword projectile that, after the base hit handling, can bounce once into a second target, can
 * stick into the ground before returning to the pool, and plays sounds by chance. A bounce hands
 * the damage settings and owner to a pooled MillionSwordSubmunition, then returns this sword to
 * the pool. MoveTo also starts a watcher that spawns a ground-stab effect and shakes the camera
 * once the sword has come down to height 5.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class MillionSwordAmmo : GenericAmmo
{
    /// <summary>
    /// This buffer is shared by all instances for reuse, so a bounce considers at most ten
    /// colliders.
    /// </summary>
    static protected Collider[] colList = new Collider[10];
    protected static List<Collider> colliderList;

    public Transform hitFxAnchor;
    public ParticleSystem stuckInGround_fx;

    #region Camera Shake

    [Header("Camera Shake")] public float cameraShake_duration = .5f;
    public float cameraShake_intensity = .5f;
    public float cameraShake_frequency = 30f;

    #endregion

    #region SFX

    [Header("SFX")] public AudioClip sfx_hit;
    public AudioClip sfx_travel;
    public int sfx_chance = 40;

    #endregion

    [Header("Bounce")] public GameObject bouncePrefab;
    public float bounceRadius;
    public bool didBounce;
    public float bounceDamageMultiplier = 1f;


    [Header("Million Sword")] public int disappearDelay = 3;
    public int stuckInGroundChance = 50;
    public float stuckInGround_posOffset_min = -.2f;
    public float stuckInGround_posOffset_max = .2f;

    public override void MoveTo(Vector3 _destination, float _speed, float height = 10)
    {
        base.MoveTo(_destination, _speed, height);

        // Random.Range(0, 100) returns 0 to 99, so an sfx_chance of 40 plays the sound 40 percent
        // of the time.
        if (Random.Range(0, 100) < sfx_chance)
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, sfx_travel, false);
        }

        StartCoroutine(DelaySpawnVFXForStabbingIntoGround());
    }

    protected override void OnTriggerEnter(Collider other)
    {
        base.OnTriggerEnter(other);
        if (IsActivated && !didBounce && bounceRadius > 0 && !name.Equals(other.name) &&
            !other.gameObject.HasLayer(GlobalSettings.groundLayer))
        {
            // Clearing first keeps slots left over from an earlier query from counting as hits
            // when fewer colliders are found now.
            System.Array.Clear(colList, 0, colList.Length);
            Physics.OverlapSphereNonAlloc(transform.position, bounceRadius, colList, damagableLayer);
            colliderList = new List<Collider>(colList);
            // Empty slots and the collider just hit are removed, so a bounce never goes back to
            // the same target.
            colliderList.RemoveAll((col) => (!col || col == other));
            if (colliderList.Count > 0)
            {
                Collider target = colliderList[UnityEngine.Random.Range(0, colliderList.Count)];
                if (target && target != other)
                {
                    didBounce = true;

                    var bounce = SingleInstance<BattleController>.Instance.gameObjectPool
                        .Spawn(bouncePrefab, transform.position);
                    var sub = bounce.GetComponent<MillionSwordSubmunition>();

                    sub.damageParam = damageParam;
                    sub.SetOwner(owner);
                    // Example: damageMultiplier 1.2 and bounceDamageMultiplier 0.5 give the
                    // submunition 0.6.
                    sub.damageMultiplier = damageMultiplier * bounceDamageMultiplier;
                    sub.SetTarget(transform.position, target.transform);

                    SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
                }
            }
        }

        if (IsActivated && other.gameObject.HasLayer(GlobalSettings.groundLayer) &&
            Random.Range(0, 100) < stuckInGroundChance)
        {
            SetActive(false);
            // The stuck sword is shifted vertically by a random offset between the min and max
            // settings, inclusive.
            float posOffset = Random.Range(stuckInGround_posOffset_min, stuckInGround_posOffset_max);
            var aPos = transform.position;
            aPos.y += posOffset;
            transform.position = aPos;

            // The delayed return only starts if the GameObject is still active, since Unity cannot
            // start a coroutine on an inactive object.
            if (gameObject.activeSelf)
            {
                StartCoroutine(DelayedDeath());
            }
        }
    }

    protected override void SpawnHitFx(Vector3 position)
    {
        position = hitFxAnchor.position;
        base.SpawnHitFx(position);

        if (Random.Range(0, 100) < sfx_chance)
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, sfx_hit, false);
        }
    }

    private IEnumerator DelayedDeath()
    {
        yield return new WaitForSeconds(disappearDelay);
        SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
    }

    private IEnumerator DelaySpawnVFXForStabbingIntoGround()
    {
        // This runs on every MoveTo, whether or not the sword later sticks. The effect keeps the
        // fx object's x, forces y to -0.1 and nudges z by 0.1.
        while (transform.position.y > 5)
        {
            yield return null;
        }

        {
            var fxPos = stuckInGround_fx.transform.position;
            fxPos.y = -.1f;
            fxPos.z += .1f;

            var vfx = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(stuckInGround_fx.gameObject, fxPos);
            vfx.gameObject.SetActive(true);

            SingleInstance<PinballUtility>.Instance.CameraShake(cameraShake_duration, cameraShake_intensity,
                cameraShake_frequency);
        }
    }
}
