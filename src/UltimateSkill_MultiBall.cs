/*
 * Spawns several clone balls over enemies for a timed period and, at higher levels, ends with
 * lightning strikes. SkillCoroutine waits for the main ball to be on the ground, then clones it
 * CloneBallCount times. Each clone gets a lower max speed and its own damage multiplier, the
 * clones are spread over living enemies, and the coroutine counts down Duration. CastSkillOver
 * then strikes with lightning per clone once thunder_level is reached, and removes the clones. At
 * endlessCombo_level the combo manager is told not to stop the combo while the skill runs;
 * CastSkillOver and OnDisable both turn that off again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

//Free Pinball
public class UltimateSkill_MultiBall : UltimateSkill
{
    [Header("Clone Ball Physics")]
    public float cloneBall_maxSpeedMultiplier = 0.5f;

    public SkillGrowableValue_Float cloneBallDamageMultiplier;
    [Header("Clone Ball Damage Buff")]
    public SkillGrowableValue_Float extraCloneBallDamageMultiplier;

    /// <summary>
    /// Sum of the base and buff growable values at the current level, applied to each clone.
    /// </summary>
    public float CloneBallDamageMultiplier { get { return cloneBallDamageMultiplier.finalValue(level) + extraCloneBallDamageMultiplier.finalValue(level); } }

    /// <summary>
    /// Clones made in the current cast; CastSkillOver strikes from and removes each one.
    /// </summary>
    List<PinballGameLogic> cloneBallList = new List<PinballGameLogic>();

    AttributeModifier cloneBall_maxSpeedModifier;

    public GameObject lightningPrefab;
    [Header("Thunder")]
    public int thunder_level = 2;
    public DamageCalculator.Param dcparam;
    public BattleEffect.BasicParam beparam;
    /// <summary>
    /// Reused hit buffer for the lightning's overlap query, so at most 50 enemies are hit per
    /// strike.
    /// </summary>
    Collider[] zombies = new Collider[50];

    public SkillGrowableValue_Float thunder_damageMul_tier1;
    public SkillGrowableValue_Float thunder_damageMul_tier2;

    public SkillGrowableValue_Float thunder_radius;

    public float LightningDamageMultiplier { get { return thunder_damageMul_tier1.finalValue(level) + thunder_damageMul_tier2.finalValue(level); } }
    float lightingRadius { get { return thunder_radius.finalValue(level); } }

    [Header("Prevent Combo Stop")]
    public int endlessCombo_level = 10;



    /// <summary>
    /// Gives four clones at levels 1-2, then one more every two levels: level 3 gives 3 + 2 = 5,
    /// and level 10 gives 3 + 5 = 8.
    /// </summary>
    public int CloneBallCount
    {
        get
        {
            return 3 + Mathf.CeilToInt((float)level / 2);
        }
    }

    public override float Duration
    {
        get
        {
            // Extra time stops growing at level 5: level 1 adds 0, level 3 adds 1, and level 5 and
            // above add 2 seconds.
            int lv = Mathf.Min(5, level);
            return base.Duration + (lv - 1) * 0.5f;
        }
    }

    private void Awake()
    {
        // Built once from the inspector value and shared by all clones; with the default 0.5 under
        // linear multiplication, it halves their max speed.
        cloneBall_maxSpeedModifier = new AttributeModifier(cloneBall_maxSpeedMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);
    }

    private void OnDisable()
    {
        // Turns off combo prevention if the object is disabled in the middle of the skill; any
        // exception is swallowed, and it is logged only when high-degree gameplay logs are on.
        try
        {
            if (level >= endlessCombo_level)
            {
                SingleInstance<BattleController>.Instance.comboManager.DoPreventComboStop = false;
            }
        }
        catch
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogErrorFormat("Failed to stop endless combo mechanic in the skill {0}.", name);
            }
        }
    }

    protected override IEnumerator SkillCoroutine()
    {
        // Clones are made only once the main ball reports that it is on the ground.
        yield return new WaitUntil(() =>
        {
            if (SingleInstance<BattleController>.Instance.MainBall.GetComponent<PinballPhysicalLogic>().IsOnGround)
            {
                return true;
            }
            else
            {
                return false;
            }
        });

        timer = Duration;
        {
            // The enemy count is read once, before the clones are placed.
            int aliveZombieCount = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count;

            cloneBallList.Clear();
            for (int i = 0; i < CloneBallCount; i++)
            {
                PinballGameLogic pbGameLogic = SingleInstance<BattleController>.Instance.MainBall.CloneBall(false, false, false, false);
                pbGameLogic.DamageMultiplier = CloneBallDamageMultiplier;
                PinballPhysicalLogic pbPhysicalLogic = pbGameLogic.GetComponent<PinballPhysicalLogic>();
                pbPhysicalLogic.MaxSpeedAttribute.AddModifier(cloneBall_maxSpeedModifier);
                cloneBallList.Add(pbGameLogic);

                Vector3 pos = SingleInstance<BattleController>.Instance.MainBall.transform.position;

                // With at least as many enemies as clones, clone i goes to enemy i. With fewer,
                // clones are grouped: 5 clones over 2 enemies gives groups of ceil(2.5) = 3, so
                // clones 0-2 go to enemy 0 and 3-4 to enemy 1. With no enemies, clones start at
                // the main ball.
                if (aliveZombieCount >= CloneBallCount)
                {
                    pos = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i].transform.position;
                }
                else if (aliveZombieCount != 0)
                {
                    pos = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[Mathf.FloorToInt(i / Mathf.Ceil((float)CloneBallCount / aliveZombieCount))].transform.position;
                }

                // Clones start 10 units up and drop in.
                pos.y = 10;
                pbGameLogic.transform.position = pos;
            }
        }
        if (level >= endlessCombo_level)
        {
            SingleInstance<BattleController>.Instance.comboManager.DoPreventComboStop = true;
        }

        // Counts down with scaled time, so slowed or paused time lengthens the skill.
        yield return new WaitUntil(() =>
        {
            if (timer < 0)
            {
                return true;
            }
            timer -= Time.deltaTime;
            return false;
        });
        CastSkillOver();
    }

    public override void CastSkillOver()
    {
        base.CastSkillOver();
        // Each surviving clone causes one lightning strike, on a random living enemy when one can
        // be picked, otherwise at the clone's own position.
        if (level >= thunder_level)
        {
            for (int i = 0; i < cloneBallList.Count; i++)
            {
                if (cloneBallList[i] == null)
                {
                    continue;
                }
                Vector3 pos = cloneBallList[i].transform.position;
                {
                    GameObject target;
                    // Any exception from picking a target is ignored, and the clone's position is
                    // used.
                    try
                    {
                        target = CustomMethods.GetRandomItemFromList(SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies);
                        if (target != null)
                        {
                            pos = target.transform.position;
                            pos.y = 0;
                        }
                    }
                    catch
                    {
                    }
                }
                GameObject bom = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(lightningPrefab, pos, Quaternion.identity);

                if (level > 1)
                {
                    // Damage is computed once per strike from the current hero and applied to
                    // every enemy in the radius; each enemy that accepts effects also gets its own
                    // shock effect.
                    int count = Physics.OverlapSphereNonAlloc(pos, lightingRadius, zombies, GlobalSettings.enemyLayer);
                    CalculatedDamageData ddata = DamageCalculator.Calculate(Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.CurrentHero, null, LightningDamageMultiplier, gameObject, dcparam);
                    for (int j = 0; j < count; j++)
                    {
                        if (ExecuteEvents.CanHandleEvent<IEffectable>(zombies[j].gameObject))
                        {
                            BattleEffectShock bef = (BattleEffectShock)Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.shock, beparam, Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.CurrentHero);
                            if (bef != null)
                            {
                                ExecuteEvents.Execute<IEffectable>(zombies[j].gameObject, null, (x, y) => x.Add(bef, false));
                            }
                        }
                        ExecuteEvents.Execute<DamagableZombieLogic>(zombies[j].gameObject, null, (x, y) => x.OnApplyDamage(ddata, true));
                    }
                }
                // Clones vanish here once their strike is done.
                cloneBallList[i].OnDisappear();
            }
        }
        else
        {
            // Below thunder_level the clones just disappear.
            for (int i = 0; i < cloneBallList.Count; i++)
            {
                if (cloneBallList[i] != null)
                {
                    cloneBallList[i].OnDisappear();
                }
            }
        }
        // Mirrors OnDisable, so combo prevention ends with the skill.
        try
        {
            if (level >= endlessCombo_level)
            {
                SingleInstance<BattleController>.Instance.comboManager.DoPreventComboStop = false;
            }
        }
        catch
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogErrorFormat("Failed to stop endless combo mechanic in the skill {0}.", name);
            }
        }
    }
}
