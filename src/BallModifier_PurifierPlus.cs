/*
 * Extends the purifier so that a purify draws on every living hero, not one chosen in turn.
 * purifyAllStacks rebuilds aliveHeroList, splits each sealed zombie's damage across those heroes'
 * elements, and for each hero plays a colored FX and adds that hero's effect. At Level 10, each
 * hero also rolls for a projectile through spawnRigidbodyAmmo. L10_projectileChance rises after
 * misses and resets after a hit or in OnEnable. HitTarget seals direct shots with 4 stacks. The
 * hidden Level 6 members add a second multiplier on top of the one inside
 * CalculatedDamagePerStack.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_PurifierPlus : BallModifier_Purifier
{
    public DamageCalculator.Param damageParam;
    public GameObject L10_fireProjectilePrefab;
    public GameObject L10_waterProjectilePrefab;
    public GameObject L10_electricProjectilePrefab;
    public GameObject L10_natureProjectilePrefab;

    public AudioClip L10_sfx_shootFire;
    public AudioClip L10_sfx_shootWater;
    public AudioClip L10_sfx_shootElectric;
    public AudioClip L10_sfx_shootNature;

    /// <summary>
    /// Running projectile chance, reset to L10_baseProjectileChance in OnEnable and after each
    /// projectile. Every failed roll adds 0.01, giving 0.15, 0.16, 0.17 and so on until a roll
    /// succeeds.
    /// </summary>
    private float L10_projectileChance = 0f;
    
    [Header("Level 6-10")]
    public new float L6_BaseDamageMultiplier = 1f;
    public new float L6_damageMultiplierPerlevel = 1f;

    [Header("Level 10")]
    public float L10_baseProjectileChance = 0.15f;
    public float L10_bulletFlySpeed = 6f;
    public float L10_bulletFlyHeight = 20f;

    private List<Hero> aliveHeroList = new List<Hero>();

    /// <summary>
    /// Same formula as the base, but over this class's fields. Damage here multiplies by it on top
    /// of CalculatedDamagePerStack, which already includes the base multiplier. At Level 6 with all
    /// defaults, that gives 2 * 2 = 4 times the unscaled per-stack damage.
    /// </summary>
    protected new float calculatedL6DamageMultiplier
    {
        get
        {
            if (Level >= 6)
            {
                return 1 + L6_BaseDamageMultiplier + L6_damageMultiplierPerlevel * (Level - 6);
            }
            return 1f;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        L10_projectileChance = L10_baseProjectileChance;
    }

    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);
        // On top of the base hit handling, a direct shot on hitLayer adds 4 seal stacks.
        if (CustomMethods.HasLayer(target, hitLayer.value) && pinballGameLogic.IsDirectShoot)
        {
            applySeal(target, 4);
        }
    }

    /// <summary>
    /// Splits the damage into one hit per living hero, each in that hero's element. For example, 3
    /// heroes and 1000 total give three hits of 333 after int truncation. An empty list deals no
    /// damage, and the division happens only inside the loop.
    /// </summary>
    public void dealDamage(List<Hero> alivedHeroes, GameObject target, int stacks)
    {
        for (int h = 0; h < alivedHeroes.Count; h++)
        {
            CalculatedDamageData damageData = new CalculatedDamageData((int)(stacks * CalculatedDamagePerStack * calculatedL6DamageMultiplier / alivedHeroes.Count), Relation.none, false);
            damageData.elementDamage = damageData.damage;
            damageData.elementType = alivedHeroes[h].Element;

            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => { x.OnApplyDamage(damageData, true); });
        }
    }

    /// <summary>
    /// Single-element version used by the inherited applySeal for instant damage, with this class's
    /// extra multiplier applied.
    /// </summary>
    public override void dealDamage(GameObject target, int stacks, ElementType elementType)
    {
        CalculatedDamageData damageData = new CalculatedDamageData((int)(stacks * CalculatedDamagePerStack * calculatedL6DamageMultiplier), Relation.none, false);
        damageData.elementDamage = damageData.damage;
        damageData.elementType = elementType;

        ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => { x.OnApplyDamage(damageData, true); });
    }

    /// <summary>
    /// No hero is picked in turn and there is no Level 10 seal jump. Each living hero adds damage,
    /// FX, an effect and a projectile roll to every sealed zombie.
    /// </summary>
    public override void purifyAllStacks()
    {
        BattleController battleController = BattleController.Instance;
        if (battleController == null || battleController.CurrentBattleState != BattleController.State.inStage)
        {
            return;
        }

        purify_lastFrame = Time.frameCount;

        //Gather the alived heroes.
        aliveHeroList.Clear();
        // Rebuilt on each purify so that heroes who have died since the last one are left out.
        for (int a = 0; a < GlobalGameController.Instance.CurrentPlayer.heroSequence.heros.Count; a++)
        {
            if (!GlobalGameController.Instance.CurrentPlayer.heroSequence.heros[a].MyHealth.IsDead)
            {
                aliveHeroList.Add(GlobalGameController.Instance.CurrentPlayer.heroSequence.heros[a]);
            }
        }

        List<GameObject> alivedZombies = BattleController.Instance.CurrentStage.alivedZombies;
        for (int z = 0; z < alivedZombies.Count; z++)
        {
            GameObject target = alivedZombies[z];
            if (!target.activeSelf)
                continue;
            IEffectable effectable = target.GetComponent<IEffectable>();
            if (effectable != null)
            {
                List<BattleEffect> effectList = effectable.List;
                for (int i = 0; i < effectList.Count; i++)
                {
                    BattleEffect effect = effectList[i];
                    if (effect.EffectName == BattleEffectName.exorcised)
                    {
                        dealDamage(aliveHeroList, target, effect.StackLevel);
                        //Play fx.
                        for (int h = 0; h < aliveHeroList.Count; h++)
                        {
                            createPurifyFX(target, purifyColor(aliveHeroList[h].Element));
                            addEffect(target, aliveHeroList[h].Element, aliveHeroList[h], effect.StackLevel);
                            // One projectile chance is shared by all heroes and zombies, so misses
                            // build up across the whole purify and between purifies.
                            if (Level >= 10)
                            {
                                if (Random.Range(0, 1f) <= L10_projectileChance)
                                {
                                    L10_projectileChance = L10_baseProjectileChance;
                                    spawnRigidbodyAmmo(target, aliveHeroList[h].Element);
                                }
                                else
                                {
                                    L10_projectileChance += 0.01f;
                                }
                            }
                        }
                        // Same stack rule as the base: from Level 5, a nonRemovalChance roll keeps
                        // the stack, and the break below limits handling to the first exorcised
                        // effect.
                        if (Level >= 5 && Random.Range(0, 1f) <= nonRemovalChance)
                        {
                            //Not removing exorcised effect, do nothing.
                        }
                        else
                        {
                            effect.RemoveStack(1);
                        }
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same as the base version, except that failures are logged at LOW degree.
    /// </summary>
    public override void addEffect(GameObject target, ElementType Element, Character source, int StackLevel)
    {
        for (int elementIndex = 0; elementIndex < elementDataArray.Length; elementIndex++)
        {
            if (elementDataArray[elementIndex].element == Element)
            {
                try
                {
                    var effect = BattleEffectPool.Instance.Get(elementDataArray[elementIndex].effectName, elementDataArray[elementIndex].effectParam, source);
                    effect.param.duration *= StackLevel;
                    if (effect is BattleEffectChill)
                    {
                        ((BattleEffectChill)effect).canUpgradeToFreeze = true;
                        ((BattleEffectChill)effect).currentFrozenEffectDurationMultiplier = 0.5f;
                    }
                    ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => { x.Add(effect, false); });
                }
                catch
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
                    {
                        Debug.LogErrorFormat("Failed to append element {0} to target.", Element);
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// Spawns the purify FX from the shared pool at the target and sets its particle start color. A
    /// missing ParticleSystem is caught and logged.
    /// </summary>
    protected void createPurifyFX(GameObject target, Color fxPurifyColor)
    {
        GameObject fxPurifyGameObject = BattleController.Instance.gameObjectPool.Spawn(fxPurify, target.transform.position, fxPurify.transform.rotation);
        try
        {
            ParticleSystem fxPurifyParticle = fxPurifyGameObject.GetComponent<ParticleSystem>();
            var fxPurifyMainModule = fxPurifyParticle.main;
            fxPurifyMainModule.startColor = fxPurifyColor;
        }
        catch
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
            {
                Debug.LogErrorFormat("Failed to set the color for purify fx instance.");
            }
        }
    }

    /// <summary>
    /// Returns the color of the first matching row, or white when the element has no row.
    /// </summary>
    protected Color purifyColor(ElementType elementType)
    {
        for (int elementIndex = 0; elementIndex < elementDataArray.Length; elementIndex++)
        {
            if (elementDataArray[elementIndex].element == elementType)
            {
                return elementDataArray[elementIndex].color;
            }
        }
        return Color.white;
    }

    /// <summary>
    /// Maps each of four elements to its own prefab, sound and status effect, each with duration 5.
    /// Any other element fires nothing.
    /// </summary>
    private void spawnRigidbodyAmmo(GameObject target, ElementType projectileElement)
    {
        if (projectileElement == ElementType.Fire)
        {
            spawnRigidbodyAmmo(target, L10_fireProjectilePrefab, L10_bulletFlyHeight, L10_sfx_shootFire, BattleEffectName.burn, 5f);
        }
        if (projectileElement == ElementType.Water)
        {
            spawnRigidbodyAmmo(target, L10_waterProjectilePrefab, L10_bulletFlyHeight, L10_sfx_shootWater, BattleEffectName.frozen, 5f);
        }
        if (projectileElement == ElementType.Electricity)
        {
            spawnRigidbodyAmmo(target, L10_electricProjectilePrefab, L10_bulletFlyHeight, L10_sfx_shootElectric, BattleEffectName.shock, 5f);
        }
        if (projectileElement == ElementType.Nature)
        {
            spawnRigidbodyAmmo(target, L10_natureProjectilePrefab, L10_bulletFlyHeight, L10_sfx_shootNature, BattleEffectName.poisoned, 5f);
        }
    }

    /// <summary>
    /// Fires from the ShipStim position toward the target, or toward a random point in the stage's
    /// main zone when target is null. The ammo gets this owner and damageParam, with
    /// elementMultiplier scaled by calculatedL6DamageMultiplier. It also gets the extra effect at
    /// initial degree 1.
    /// </summary>
    private void spawnRigidbodyAmmo(GameObject target, GameObject prefab, float height, AudioClip sfx, BattleEffectName additionalEffect, float duration)
    {
        Vector3 location = BattleController.Instance.ShipStim.transform.position;
        AudioManager.PlayAudio(m_Audio, sfx, false);
        GameObject fx_Ammo = BattleController.Instance.gameObjectPool.Spawn(prefab, location, Quaternion.identity);
        Rect2D mainZone = BattleController.Instance.CurrentStage.MainZone;

        ExplosiveAmmo ammo = fx_Ammo.GetComponent<ExplosiveAmmo>();
        Vector3 moveToLocation = target != null ? target.transform.position : Rect2D.GetRandomLocation(BattleController.Instance.CurrentStage.MainZone, 3);
        ammo.SetOwner(owner);
        ammo.MoveTo(moveToLocation, L10_bulletFlySpeed, height);
        ammo.damageParam = damageParam;
        ammo.damageParam.elementMultiplier *= calculatedL6DamageMultiplier;
        ammo.additionalEffect = additionalEffect;
        ammo.effectParam.initDegree = 1f;
        ammo.effectParam.duration = duration;
    }
}
