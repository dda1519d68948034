/*
 * Fires explosive shells from a well prop at targets around it when a ball hits it, then refills
 * over a cooldown. OnBallHit ignores hits during InCooldown. OnTriggered collects up to eight
 * colliders on targetLayer within radius, shuffles them, restarts the cooldown clock and starts
 * fireCoroutine. fireCoroutine spawns one pooled ExplosiveAmmo per valid target, up to ammo_num
 * plus the researched bonus. Update raises the water between two anchors as the cooldown runs and
 * restarts the water effect once it ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(InfoQueue))]
/// <summary>
/// Game prop which shoot a [number] bombs to a random direction in its attacking radius
/// </summary>
public class WellLogic : MonoBehaviour, IBallHit
{
    /// <summary>
    /// The ballistic damage the well will be dealing to its victims
    /// </summary>
    public float baseDamage = 80;
    /// <summary>
    /// Hero stat scalings added to baseDamage: base 80, hero damage 100 and element damage 50 give
    /// 80 + 10 + 20 = 110.
    /// </summary>
    public float elementScaling = .4f;
    public float physicalScaling = .1f;
    /// <summary>
    /// The rate in which the well will be dealing its damage
    /// </summary>
    public float triggerRate = .3f;
    /// <summary>
    /// The minimal interval which we need to be waited until next triggering
    /// </summary>
    public float minTriggerInterval = 2;
    /// <summary>
    /// The ammunition fired by the well
    /// </summary>
    public GameObject ammo_prefab;
    /// <summary>
    /// Base shell count per volley, and Awake adds the research bonus to it.
    /// </summary>
    public int ammo_num = 2;
    /// <summary>
    /// The attacking radius of the well
    /// </summary>
    public float radius = 4f;
    public Vector3 spawnPositionOffset;
    /// <summary>
    /// Speed and arc height passed to each shell's MoveTo.
    /// </summary>
    public float bulletFlySpeed = 5;
    public float bulletFlyHeight = 15;
    public float wellShootInterval = .25f;

    public Transform water;
    public ParticleSystem fx_water;
    public Transform waterLowestPositionAnchor;
    public Transform waterHighestPositionAnchor;

    protected AudioSource m_Audio;
    public LayerMask targetLayer;

    public AudioClip sfx_Shoot;

    /// <summary>
    /// Fixed buffer, so one trigger sees at most 8 colliders.
    /// </summary>
    private Collider[] heap;
    private float lastTriggerTime = -99;

    private int bonusAmmo;
    private PropChangeColorLogic propColorLogic;

    /// <summary>
    /// With a 2 s interval and a trigger at 10 s, this is true until 12 s.
    /// </summary>
    public bool InCooldown
    {
        get
        {
            return Time.time - lastTriggerTime < minTriggerInterval;
        }
    }

    private void Awake()
    {
        heap = new Collider[8];
        // Starting the clock at creation makes a new well begin on cooldown, with t = 0 putting
        // the water at its lowest anchor.
        lastTriggerTime = Time.time;
        m_Audio = GetComponent<AudioSource>();

        propColorLogic = GetComponentInChildren<PropChangeColorLogic>();
        //the first time the well is created, we fill the water up
        FillWater();

        bonusAmmo = Singleton<ResearchPool>.Instance.getInteger(researchType.prop_well, upgradeType.well_proj);

        if (GlobalGameController.currentScene.Equals("BattleScene"))
        {
            // The pooled chill effect is only prepared inside the battle scene.
            Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.chill, 10);
        }

    }

    private void Update()
    {
        if (lastTriggerTime < 0)
        {
            return;
        }
        //fill up the water
        FillWater();
    }

    private void FillWater()
    {
        // Fraction of the cooldown elapsed, clamped to 0–1: 1 s into a 2 s interval puts the water
        // halfway.
        float t = (Time.time - lastTriggerTime) / minTriggerInterval;
        t = Mathf.Clamp(t, 0, 1);
        if (water != null)
        {
            water.transform.position = Vector3.Lerp(waterLowestPositionAnchor.position, waterHighestPositionAnchor.position, t);
        }
        // The ready state is shown and the effect played only while the effect is not already
        // playing.
        if (Time.time - lastTriggerTime > minTriggerInterval && fx_water != null && !fx_water.isPlaying)
        {
            if (propColorLogic != null)
            {
                propColorLogic.ShowActivateState();
            }
            fx_water.Play();
        }
    }

    public void OnTriggered()
    {
        if (ammo_prefab == null)
            return;

        int ballsInArea;
        ballsInArea = Physics.OverlapSphereNonAlloc(transform.position, radius, heap, targetLayer);

        // With no targets the cooldown is not restarted, so the next hit can trigger again.
        if (ballsInArea == 0)
            return;

        // Only the filled part is shuffled, so which targets get shells is random when there are
        // more targets than shells.
        heap.ShuffleArray<Collider>(0, ballsInArea);

        lastTriggerTime = Time.time;

        if (propColorLogic != null)
        {
            propColorLogic.ShowNormalState();
        }

        if (fx_water != null)
        {
            fx_water.Stop();
        }

        StartCoroutine(fireCoroutine(ballsInArea, ammo_num + bonusAmmo));
    }

    private IEnumerator fireCoroutine(int targetsNumInRange, int count)
    {
        AudioManager.PlayAudio(m_Audio, sfx_Shoot);

        // Adds one to the well's research progress on each volley.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(
            rdata => rdata.rType == researchType.prop_well).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_well));
        int clusters = Singleton<ResearchPool>.Instance.getInteger(researchType.prop_well, upgradeType.well_cluster);

        Vector3 spawnPosition = transform.position + spawnPositionOffset;
        int bulletAmount = 0;
        for (int i = 0; i < targetsNumInRange; i++)
        {
            var target = heap[i];
            // Skips ground-surface colliders unless they are tagged as zombies.
            if (target == null || (CustomMethods.HasLayer(target.gameObject, GlobalSettings.groundSurfaceLayer)
                    && !target.CompareTag(GlobalSettings.tag_zombie)))
            {
                continue;
            }

            GameObject ammo_instance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(ammo_prefab, spawnPosition, ammo_prefab.transform.rotation);
            ExplosiveAmmo explosiveAmmo = ammo_instance.GetComponent<ExplosiveAmmo>();
            Vector3 destination = target.transform.position;
            // Shells aim at ground level under the target.
            destination.y = 0;

            // Damage is worked out from current hero stats when each shell spawns.
            explosiveAmmo.damageParam.baseDamage = baseDamage
                + physicalScaling * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_Damage.CurrentValue
                + elementScaling * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_ElementDamage.CurrentValue;

            explosiveAmmo.MoveTo(destination, bulletFlySpeed, bulletFlyHeight);

            if (clusters > 0)
            {
                explosiveAmmo.spawnSubmunitionsOnDeath = true;
                explosiveAmmo.submunitionCount = clusters;
            }

            bulletAmount++;
            // Stops at count shells: with 5 targets and count 3, only the first 3 valid ones are
            // hit, and 1 target gets just one shell.
            if (bulletAmount >= count)
            {
                yield break;
            }
            yield return new WaitForSeconds(wellShootInterval);
        }
        yield return null;
    }

    public void OnBallHit(Collider ball, Vector3 position)
    {
        if (InCooldown)
        {
            return;
        }
        OnTriggered();
    }
}
