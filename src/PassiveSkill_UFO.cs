/*
 * Drops meteors in response to combo counts. Each time the combo reaches a multiple of
 * requiredComboNum, one meteor falls on the main ball, and from level 5 a second falls on the
 * first alive zombie. Meteors come from the battle object pool, fly down from above-left to the
 * target, and explode on arrival through IBomb. From endlessMeteor_level, after enough triggers a
 * coroutine rains meteors on random zombies at a fixed interval. Later triggers refill its
 * remaining count rather than starting a second run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_UFO : PassiveSkill {

    public int baseRequiredComboNum = 30;
    public int requiredComboNumReducePerLevel = -3;
    public int minRequiredComboNum = 10;
    public GameObject fx_meteor_prefab;
    public float meteorFlyDuration = 0.25f;
    public float baseDamageMultiplier = 0.5f;
    public float damageMultiplierIncrement = 0.15f;
    public SkillGrowableValue_Float damageMultiplierIncrement_tier2;

    [Header("Endless Meteor")]
    public int endlessMeteor_level = 10;
    public int endlessMeteor_triggerAmountThreshold = 3;
    public float endlessMeteor_interval = 1f;
    public int endlessMeteor_meteorAmount = 10;
    private int endlessMeteor_triggerCount = 0;
    private int endlessMeteor_currentAmount = 0;
    private Coroutine endlessMeteor_coroutine = null;

    #region Properties
    
    /// <summary>
    /// Example at level 5: 0.5 + 4 * 0.15 = 1.1, plus whatever the tier-2 growable value gives for
    /// that level. The result is written to each meteor as its element multiplier.
    /// </summary>
    public float DamageMultiplier
    {
        get
        {
            float multiplier = baseDamageMultiplier + (level - 1) * damageMultiplierIncrement + damageMultiplierIncrement_tier2.finalValue(level);
            return multiplier;
        }
    }

    #endregion
    
    private void OnEnable()
    {
        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
        endlessMeteor_triggerCount = 0;
        endlessMeteor_currentAmount = 0;
        endlessMeteor_coroutine = null;
    }

    private void OnDisable()
    {
        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
    }

    private int meteorBounceAmount = 0;
    private int extraMeteorAmount = 0;

    /// <summary>
    /// The requirement falls by 3 per level, with the level capped at MaxLevel, and never drops
    /// below minRequiredComboNum. With the defaults, level 5 needs 30 - 12 = 18. Level 8 would
    /// compute 9 and is clamped to 10.
    /// </summary>
    public int requiredComboNum
    {
        get
        {
            int requiredComboNum = baseRequiredComboNum + requiredComboNumReducePerLevel * (Mathf.Min(MaxLevel, level) - 1);
            requiredComboNum = Mathf.Max(minRequiredComboNum, requiredComboNum);
            return requiredComboNum;
        }
    }

    public override int Level
    {
		get
		{
            return base.Level;
		}

        set
        {
            base.Level = value;
            // From level 3 meteors bounce once. From level 5 one extra meteor is dropped per
            // trigger.
            if (level >= 3) {
                meteorBounceAmount = 1;
            }
            if (level >= 5) {
                extraMeteorAmount = 1;
            }
        }
    }

    private void SpawnMeteor(Vector3 pos, int maxBounceAmount) {
        // The meteor starts 10 units up and 4 units left of the target so that it visibly falls
        // in. Spawn can return null, so everything after is guarded.
        Vector3 meteorPos = pos + new Vector3(-4f, 10f, 0f);
        GameObject meteor = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_meteor_prefab, meteorPos, fx_meteor_prefab.transform.rotation);
        if (meteor != null) {
            Meteor m = meteor.GetComponent<Meteor>();
            m.maxBounceAmount = maxBounceAmount;
            m.SetActive(true);
            m.damageParam.elementMultiplier = DamageMultiplier;
            ExecuteEvents.Execute<IHasOwner<Character>>(meteor, null, (x, y) => x.SetOwner(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero));
            MoveToAnimation mover = m.GetComponent<MoveToAnimation>();
            if (mover == null) {
                mover = m.gameObject.AddComponent<MoveToAnimation>();
            }
            // On arrival, OnMeterorHitGround detonates the meteor with no delay.
            mover.MoveTo(pos, meteorFlyDuration, EaseType.none, null, OnMeterorHitGround);
        }
    }

    private IEnumerator SpawnSequencedOfMeteorCoroutine() {
        // The trigger count restarts when a run starts. Refilling an active run therefore needs
        // another threshold's worth of triggers. After that, every further trigger refills,
        // because the count keeps growing.
        endlessMeteor_triggerCount = 0;
        BattleController battleController = SingleInstance<BattleController>.Instance;
        WaitForSeconds waitForNextTick = new WaitForSeconds(endlessMeteor_interval);
        WaitForSeconds waitForNextSec = new WaitForSeconds(1f);
        endlessMeteor_currentAmount = endlessMeteor_meteorAmount;
        // The first meteor waits one interval. A tick that finds no valid target, or that is
        // outside the inStage state, waits one second instead and does not use up the count.
        yield return waitForNextTick;
        // The loop ends when the count reaches 0, the controller is gone, or the battle has a
        // result. Clearing the handle then lets the next qualifying trigger start a fresh run.
        while (endlessMeteor_currentAmount > 0 && battleController != null && battleController.CurrentBattleResult == BattleController.Result.none) {
            bool spawnedMeteor = false;
            if (battleController.CurrentBattleState == BattleController.State.inStage) {
                GameObject randomTarget = CustomMethods.GetRandomItemFromList<GameObject>(battleController.CurrentStage.alivedZombies);
                if (randomTarget != null && randomTarget.activeSelf) {
                    SpawnMeteor(randomTarget.transform.position, 0);
                    endlessMeteor_currentAmount--;
                    spawnedMeteor = true;
                    yield return waitForNextTick;
                }
            }
            if (!spawnedMeteor) {
                yield return waitForNextSec;
            }
        }
        endlessMeteor_coroutine = null;
    }

    void ComboManager_OnComboAdded(int curCombo)
    {
        // For example, with a requirement of 18, combos 18, 36 and 54 each trigger.
        if (curCombo % requiredComboNum == 0 && fx_meteor_prefab != null)
        {
            Vector3 pos = SingleInstance<BattleController>.Instance.MainBall.transform.position;
            SpawnMeteor(pos, meteorBounceAmount);
            for (int i = 0; i < extraMeteorAmount; ++i) {
                // The inner loop breaks after its first pass, so each extra meteor lands on the
                // first alive zombie, dropped to ground height. The inner loop does nothing when
                // no zombies are alive.
                for (int b = 0; b < SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count; ++b) {
                    Vector3 zpos = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[b].transform.position;
                    zpos.y = 0;
                    SpawnMeteor(zpos, meteorBounceAmount);
                    break;
                }
            }
            if (level >= endlessMeteor_level) {
                ++endlessMeteor_triggerCount;
                if (endlessMeteor_triggerCount >= endlessMeteor_triggerAmountThreshold) {
                    if (endlessMeteor_coroutine == null) {
                        endlessMeteor_coroutine = StartCoroutine(SpawnSequencedOfMeteorCoroutine());
                    }
                    else {
                        // A run already in progress is extended by resetting its remaining meteors
                        // to the full amount, not by adding to them.
                        endlessMeteor_currentAmount = endlessMeteor_meteorAmount;
                    }
                }
            }
        }
    }

    private void OnMeterorHitGround(GameObject go) {
        ExecuteEvents.Execute<IBomb>(go, null, (x, y) => x.Explode(0f));
    }

}
