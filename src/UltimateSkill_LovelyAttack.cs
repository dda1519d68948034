/*
 * Runs a charm ultimate. On cast it pauses zombie behaviour, makes the owner invulnerable and
 * picks a share of the charmable alive zombies. It then sends one heart per chosen zombie along an
 * arc, and each heart that lands charms its target. CastSkillBegan fills the shared effect
 * parameters and the permanent-charm budget, which the heart coroutines read later through
 * CharmTarget, so it must run before any heart lands. Higher levels add, in turn, acceleration,
 * picking the strongest zombie first, exploding corpses and permanent charm. SkillCoroutine ends
 * the QTE after the last heart's scheduled arrival, then calls CastSkillOver after Duration to
 * lift invulnerability and unpause zombies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UltimateSkill_LovelyAttack : UltimateSkill
{
    [Header("Charm")]
    public float charm_percentage_base = 0.2f;
    public float charm_percentage_growth = 0.05f;
    public float charm_percentage_max = 0.4f;
    public int charm_duration_base = 13;
    public int charm_duration_growth = 1;
    public int charm_duration_max = 17;
    /// <summary>
    /// Hard cap on how many zombies one cast can target, applied after the percentage and the
    /// charmable count.
    /// </summary>
    public SkillGrowableValue_Int charm_maxAmount; // grow per level

    public float heart_flytime = 0.5f;
    /// <summary>
    /// Heart number i waits i times this interval, capped by hear_spawnIntervalMax; with 0.3 and 2,
    /// heart 6 waits 1.8s and heart 7 waits 2.0s rather than 2.1s.
    /// </summary>
    public float hear_spawnInterval = 0.3f;
    public float hear_spawnIntervalMax = 2f;
    private List<GameObject> charmableTargetList;
    /// <summary>
    /// These parameters are written in CastSkillBegan and read by every later CharmTarget call, so
    /// a heart landing after a recast uses the newest values.
    /// </summary>
    private BattleEffect.BasicParam charmEffectParam;
    private BattleEffect.BasicParam exorciseEffectParam;
    private BattleEffect.BasicParam accelerate_param;

    [Header("Accelerate")]
    public int accelerate_level = 3;
    public float accelerate_value_base = 1.5f;
    public float accelerate_value_growth = 0.25f;
    public float accelerate_value_max = 2f;

    [Header("Choose Strong Zombies")]
    public int chooseStrong_level = 5;

    [Header("Corpse Explosion")]
    public int corpseExplosion_level = 6;

    // Zombie will randomly explode when being dead.
    public SkillGrowableValue_Int corpseExplosion_chance;
    // Explosion damage = Basic damage * this multiplier.
    public SkillGrowableValue_Float corpseExplosion_explosionDamageMul;
    public GameObject corpseExplosion_prefab;

    [Header("Permanent Charm")]
    public int permanentCharm_level = 10;
    public int permanentCharm_amount = 1;
    public ZombieGroupLeader.OverrideData permanentCharm_data;
    /// <summary>
    /// Remaining permanent charms for the current cast; it is only refilled when the level reaches
    /// permanentCharm_level.
    /// </summary>
    private int permanentCharm_count;

    [Header("VFX")]
    public GameObject heart_prefab;
    public GameObject fx_hit_prefab;

    [Header("Extra attack")]
    public SkillGrowableValue_Float zombieAtkMultiplier;
    public SkillGrowableValue_Float zombieAtkMultiplier_tier2;

    public int charm_duration
    {
        get
        {
            // Level 1 gives 13, level 3 gives 15, and from level 5 the result stays at 17.
            return Mathf.Min(charm_duration_base + (level - 1) * charm_duration_growth, charm_duration_max);
        }
    }

    public float charmPercentage
    {
        get
        {
            // Level 1 gives 0.2 and level 3 gives 0.3; from level 5 the result stays at the 0.4
            // cap.
            return Mathf.Min(charm_percentage_base + (level - 1) * charm_percentage_growth, charm_percentage_max);
        }
    }


    public float accelerate_value
    {
        get
        {
            if (level < accelerate_level)
                return 0;
            // Counts growth from accelerate_level, not from level 1: level 3 gives 1.5, level 4
            // gives 1.75, and level 5 reaches the 2.0 cap.
            return Mathf.Min(accelerate_value_base + (level - accelerate_level) * accelerate_value_growth, accelerate_value_max);
        }
    }

    public float ZombieAttackMultiplier
    {
        get
        {
            // The two growable multipliers are added, so both tiers contribute at every level.
            return zombieAtkMultiplier.finalValue(level) + zombieAtkMultiplier_tier2.finalValue(level);
        }
    }

    private void Awake()
    {
        charmableTargetList = new List<GameObject>(50);
        // Reserves ten pooled charm effects up front for the effects CharmTarget requests.
        Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.charm, 10);
    }

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        base.CastSkillBegan(target, position);
        inQte = true;
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        // Pausing zombies keeps targets close to the positions captured when each heart's flight
        // path is computed.
        SingleInstance<BattleController>.Instance.PauseZombieBehavior = true;

        // Protect owner
        owner.MyGameObject.GetComponent<IInvulnerable>().EnterInvulnerable(6f);

        charmEffectParam.duration = charm_duration;
        // Charm strength scales with the owner's Attack attribute times the summed tier multipliers.
        charmEffectParam.initDegree = ZombieAttackMultiplier * owner.GetAttribute((int)CharacterAttributeName.Attack).CurrentValue;

        exorciseEffectParam.duration = charm_duration;
        exorciseEffectParam.initDegree = 1;

        // Acceleration lasts exactly as long as the charm.
        accelerate_param.duration = charmEffectParam.duration;
        accelerate_param.initDegree = accelerate_value;

        if (level >= permanentCharm_level)
        {
            permanentCharm_count = permanentCharm_amount;
        }

        // The percentage further down is taken from this full alive list, not only from the
        // charmable subset.
        var enemyList = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies;
        charmableTargetList.Clear();
        for (int i = 0; i < enemyList.Count; ++i)
        {
            var enemy = enemyList[i];
            if (BattleEffectCharm.CanCharmTarget(enemy))
                charmableTargetList.Add(enemy);
        }

        // sort by z (distance from ship)
        charmableTargetList.Sort((x, y) => y.transform.position.z.CompareTo(x.transform.position.z));

        // mix the zombies to sort them in a column
        int index = 1;
        // Trace for [A,B,C,D,E]: swapping 1 and 2 gives [A,C,B,D,E], then swapping 2 and 4 gives
        // [A,C,E,D,B], which pulls even positions towards the front.
        for (int a = 2; a < charmableTargetList.Count; a += 2)
        {
            CustomMethods.SwapListIndex(charmableTargetList, index, a);
            ++index;
        }


        // sort zombies by MaxHP on top, so that Strong Zombies can be charmed
        if (level >= chooseStrong_level)
        {
            // count holds the index of the highest MaxHP. Ties keep the earliest entry because the
            // comparison is strict, and entries without IHealth are skipped.
            int max = 0;
            int count = 0;
            for (int n = 0; n < charmableTargetList.Count; ++n)
            {
                var hp = charmableTargetList[n].GetComponent<IHealth>();
                if (hp != null)
                {
                    if (hp.MaxHP > max)
                    {
                        count = n;
                        max = hp.MaxHP;
                    }
                }
            }
            // When index 0 already holds the maximum, or no entry has health, count stays 0 and
            // the order is left unchanged.
            if (count > 0)
                CustomMethods.SwapListIndex(charmableTargetList, 0, count);
        }

        // Example: 12 alive zombies at 0.3 gives ceil(3.6) = 4, which is then limited by the
        // charmable count and by charm_maxAmount.
        int targetAmount = Mathf.CeilToInt(enemyList.Count * charmPercentage);
        targetAmount = Mathf.Clamp(targetAmount, 0, charmableTargetList.Count);
        targetAmount = Mathf.Min(targetAmount, charm_maxAmount.finalValue(level));

        for (int i = 0; i < targetAmount; ++i)
        {
            // Passing the list position staggers the hearts, so the first target's heart leaves
            // immediately.
            StartCoroutine(SpawnCharmHeartToTarget(charmableTargetList[i], i));
        }
    }

    private IEnumerator SpawnCharmHeartToTarget(GameObject target, int index)
    {
        Vector3 startPos = owner.MyGameObject.transform.position;

        Vector3 destination = target.transform.position;

        GenericCharacterBody targetCharacterBody = target.GetComponent<GenericCharacterBody>();
        if (targetCharacterBody != null && targetCharacterBody.headCenter != null)
            destination = targetCharacterBody.headCenter.position;
        else
            destination = ObjectPhysicScale.GetGameObjectPhysicTop(target);

        // The arc's midpoint is lifted 5 units and uses the owner's root position, computed before
        // the start point moves to the left hand.
        Vector3 midPos = (startPos + destination) / 2;
        midPos.y += 5;

        GenericCharacterBody characterBody = owner.MyGameObject.GetComponent<GenericCharacterBody>();
        if (characterBody != null && characterBody.leftHand != null)
            startPos = characterBody.leftHand.position;

        // Uses realtime so the stagger ignores time scale; the flight below still advances with
        // scaled Time.deltaTime.
        yield return new WaitForSecondsRealtime(Mathf.Min(hear_spawnInterval * index, hear_spawnIntervalMax));

        Quaternion heartRotation = Quaternion.Euler(0, Random.Range(0, 360), 0);
        var heartInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(heart_prefab, startPos, heartRotation);
        if (heartInstance != null)
        {
            float timer = heart_flytime;
            // Flight stops early if the skill deactivates or the target is destroyed or disabled.
            // Progress is 1 - timer/flytime, so with flytime 0.5 and timer 0.25 the heart is
            // halfway along the curve.
            while(IsActivated && target != null && target.activeSelf && timer > 0)
            {
                timer -= Time.deltaTime;
                float progress = 1 - timer / heart_flytime;
                heartInstance.transform.position = BezierCurve.GetPoint(startPos, midPos, destination, progress);
                yield return null;
            }

            // Charm applies only if the target is still valid. The heart is returned to the pool
            // and the hit effect spawns at the destination either way.
            if (IsActivated && target != null && target.activeSelf)
            { 
                CharmTarget(target);
            }


            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(heartInstance);
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hit_prefab, destination, fx_hit_prefab.transform.rotation);
        }
    }

    private void CharmTarget(GameObject target)
    {
        IEffectable effectable = target.GetComponent<IEffectable>();
        var effectCharm = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.charm, charmEffectParam, owner);
        effectable.Add(effectCharm);
        // ContainsEffect is checked after Add so that corpse explosion and permanent charm only
        // apply when the target actually holds a charm effect.
        if (level >= corpseExplosion_level && effectable.ContainsEffect(BattleEffectName.charm))
        {
            effectCharm.onEffectDieDelegate += CorpseExplosion;
        }

        if (effectable.ContainsEffect(BattleEffectName.charm) && permanentCharm_count > 0)
        {
            permanentCharm_count--;
            effectCharm.canBePurged = false;
            // Any exception from the cast or from adding the leader component is swallowed, and
            // RemoveZombie below still runs.
            try
            {
                (effectCharm as BattleEffectCharm).isPermanentCharm = true;
                var leader = target.AddComponent<ZombieGroupLeader>();
                leader.overrideData = permanentCharm_data;
            }
            catch { }
            SingleInstance<BattleController>.Instance.CurrentStage.RemoveZombie(target);
        }

        // Exorcise is added whether or not the charm was accepted.
        var effectExorcised = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.exorcised, exorciseEffectParam, owner);
        effectable.Add(effectExorcised);
        if (level >= accelerate_level)
        {
            var effectCommon = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.accelerate, accelerate_param, owner);
            effectable.Add(effectCommon);
        }
    }

    protected override IEnumerator SkillCoroutine()
    {
        // Waits the longest possible spawn delay plus one flight time, which is when the last
        // heart lands at normal time scale.
        yield return new WaitForSecondsRealtime(heart_flytime + hear_spawnIntervalMax);
        FinishQTE();

        yield return new WaitForSeconds(Duration);
        CastSkillOver();
    }

    public override void CastSkillOver()
    {
        base.CastSkillOver();

        // Failures are logged only when the gameplay log setting at high degree allows it.
        try
        {
            owner.MyGameObject.GetComponent<IInvulnerable>().ExitInvulnerable();
            SingleInstance<BattleController>.Instance.PauseZombieBehavior = false;
        }
        catch
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogErrorFormat("Failed to ask owner to exit invulnerable after casting skill: {0}", this.name);
            }
        }
    }

    private void CorpseExplosion(BattleEffect effect, GameObject zombie)
    {
        if (zombie == null)
            return;

        // Range(0, 1000) yields 0 to 999 and the zombie explodes when the roll is at most the
        // chance, so a chance of 100 triggers on 101 of 1000 rolls.
        int chance = UnityEngine.Random.Range(0, 1000);
        int explodeChance = corpseExplosion_chance.finalValue(level);
        if (chance > explodeChance)
            return;

        // Any failure while spawning or configuring the bomb is swallowed, so a missing prefab or
        // GenericBomb simply skips the explosion.
        try
        {
            var bombGO = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(corpseExplosion_prefab, zombie.transform.position);
            GenericBomb bomb = bombGO.GetComponent<GenericBomb>();
            bomb.SetOwner(owner);
            bomb.damageParam.elementMultiplier = corpseExplosion_explosionDamageMul.finalValue(level);
            bomb.Explode();
        }
        catch { }
    }
}
