/*
 * Turns the ball into a sealing tool: enemies it hits build up exorcised stacks, and pressing both
 * flippers at almost the same moment sets those stacks off. OnTriggerEnter feeds applySeal. Update
 * watches flipper input and calls purifyAllStacks, which runs dealDamage and addEffect on each
 * sealed zombie and may then remove a stack. getRandomHero rotates through living heroes to choose
 * the element used for damage, effects and FX color. purify_lastFrame is shared by Update and
 * purifyAllStacks and limits how often a purify can fire.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_Purifier : BallModifier
{
    /// <summary>
    /// One row per element. Lookups take the first row whose element matches a hero's, giving the
    /// purify FX color and the status effect that addEffect applies.
    /// </summary>
    [System.Serializable]
    public struct ElementData
    {
        public ElementType element;
        public Color color;
        public BattleEffectName effectName;
        public BattleEffect.BasicParam effectParam;
    }

    [Header("Level 1-5")]
    public BattleEffect.BasicParam exorcisedEffectParam;
    public GameObject fxPurify;
    public GameObject vfx_aura;
    public ElementData[] elementDataArray;

    [Header("Trigger Purify")]
    public int purify_intervalInFrame = 2;
    protected int purify_lastLeftFlipperFrame;
    protected int purify_lastRightFlipperFrame;
    protected int purify_lastFrame;
    /// <summary>
    /// Starts at -1 so that the range check in getRandomHero resets it to 0 on the first call.
    /// After that it points one past the last hero tried.
    /// </summary>
    protected int purify_lastHeroIndex = -1;

    public float baseDamagePerStack = 25;
    public float baseDamagePerStackScaling = 25;

    public float baseElementalScaling = 0.2f;
    public float elementalScalingPerLevel = 0.1f;

    [Header("Level 3-5")]
    public int baseInstantStackCap = 1;
    public int instantStackCapPerLevel = 1;
    
    [Header("Level 5")]
    public float nonRemovalChance = 0.5f;

    [Header("Level 6-10")]
    public float L6_BaseDamageMultiplier = 1f;
    public float L6_damageMultiplierPerlevel = 1f;

    public float L6_baseTriggerSealChance = 0.3f;
    public float L6_triggerSealChancePerLevel = 0.05f;
    
    [Header("Level 10")]
    public float L10_SealJumpChance = 0.1f;

    /// <summary>
    /// The flat part grows with level, and the elemental part scales the owner's current
    /// ElementAttack. The sum is then multiplied by calculatedL6DamageMultiplier. With level and
    /// Level both 1 and ElementAttack 100: (25 + 0 + 0.2 * 100) * 1 = 45 per stack.
    /// </summary>
    protected float CalculatedDamagePerStack
    {
        get
        {
            return (baseDamagePerStack + (level - 1) * baseDamagePerStackScaling + (baseElementalScaling + (Level - 1) * elementalScalingPerLevel) * owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue) * calculatedL6DamageMultiplier;
        }
    }

    /// <summary>
    /// Cap on the stacks that applySeal turns into instant damage. It is 0 below Level 3; with the
    /// defaults it is 1 at Level 3 and 3 at Level 5.
    /// </summary>
    protected int CalculatedInstantStacks
    {
        get
        {
            if (Level >= 3)
                return baseInstantStackCap + instantStackCapPerLevel * (Level - 3);
            return 0;
        }
    }

    /// <summary>
    /// With the defaults this is 0.3 at Level 6, rising to 0.5 at Level 10.
    /// </summary>
    protected float CalculatedTriggerSealChance
    {
        get
        {
            if (Level >= 6)
                return L6_baseTriggerSealChance + (Level - 6) * L6_triggerSealChancePerLevel;
            return 0;
        }
    }

    /// <summary>
    /// Neutral below Level 6. With the defaults it is 1 + 1 + 0 = 2 at Level 6 and 1 + 1 + 4 = 6 at
    /// Level 10.
    /// </summary>
    protected float calculatedL6DamageMultiplier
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
        // The aura is unparented so it stops inheriting the ball's rotation. Update copies only
        // the ball's position onto it each frame.
        if (vfx_aura != null)
        {
            if (vfx_aura.transform.parent == transform)
            {
                vfx_aura.transform.SetParent(null);
                vfx_aura.transform.localRotation = Quaternion.identity;
            }
            vfx_aura.gameObject.SetActive(true);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (vfx_aura != null)
        {
            vfx_aura.gameObject.SetActive(false);
        }
    }

    protected override void Update()
    {
        base.Update();

        if (vfx_aura != null)
        {
            vfx_aura.transform.position = transform.position;
        }

        // Input is sampled only after purify_intervalInFrame frames have passed since the last
        // purify, and not while the ball sits at the centre of both flippers.
        if (!pinballPhysicLogic.IsAtCenterOfBothFlippers && Time.frameCount - purify_lastFrame >= purify_intervalInFrame)
        {
            InputController inputController = InputController.Instance;
            if (inputController.IsPressingLeftDown)
            {
                purify_lastLeftFlipperFrame = Time.frameCount;
            }
            if (inputController.IsPressingRightDown)
            {
                purify_lastRightFlipperFrame = Time.frameCount;
            }

            // The two frame gaps add up to at most 2 only when both flippers were pressed within a
            // couple of frames of now. Example: left pressed at frame 100, right at 101, checked
            // at 101 gives 1 + 0 = 1, so a purify fires. A lone press leaves the other gap large,
            // so nothing happens.
            if (Time.frameCount - purify_lastLeftFlipperFrame + Time.frameCount - purify_lastRightFlipperFrame <= 2)
            {
                purifyAllStacks();
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (CustomMethods.HasLayer(other.gameObject, hitLayer.value))
        {
            applySeal(other.gameObject, 1);
        }
    }

    /// <summary>
    /// An already sealed target at Level 3+ first takes instant Water damage for its stacks,
    /// clamped between 1 and CalculatedInstantStacks; for example, Level 4 (cap 2) with 5 stacks
    /// deals 2 stacks' worth. It then gains amount stacks. An unsealed target instead gets a fresh
    /// exorcised effect built from exorcisedEffectParam, and amount is not added.
    /// </summary>
    protected void applySeal(GameObject target, int amount)
    {
        if (!ExecuteEvents.CanHandleEvent<IEffectable>(target))
        {
            return;
        }

        BattleEffect effect = target.GetComponent<IEffectable>().GetEffect(BattleEffectName.exorcised);
        if (effect != null)
        {
            if (Level >= 3)
            {
                dealDamage(target, Mathf.Clamp(effect.StackLevel, 1, CalculatedInstantStacks), ElementType.Water);
            }
            effect.AddStack(amount);
        }
        else
        {
            BattleEffect newEffect = BattleEffectPool.Instance.Get(BattleEffectName.exorcised, exorcisedEffectParam, owner);
            if (newEffect != null)
                ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => { x.Add(newEffect, false); });
        }

        // On a successful Level 6+ roll, each exorcised effect on the target also applies the next
        // living hero's elemental effect, scaled by that effect's stack count.
        if (Level >= 6 && Random.Range(0, 1f) < CalculatedTriggerSealChance)
        {
            var effectable = target.GetComponent<IEffectable>();
            if (effectable != null)
            {
                List<BattleEffect> effectList = effectable.List;
                for (int e = 0; e < effectList.Count; e++)
                {
                    BattleEffect effectableEffect = effectList[e];
                    if (effectableEffect.EffectName == BattleEffectName.exorcised)
                    {
                        Hero randomHero = getRandomHero();
                        if (randomHero != null)
                        {
                            addEffect(target, randomHero.Element, randomHero, effectableEffect.StackLevel);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks heroes in turn rather than at random. It resumes at purify_lastHeroIndex, wraps to 0
    /// when the index is out of range, skips dead heroes, and advances after each try. After 100
    /// tries without finding a living hero it returns null.
    /// </summary>
    public Hero getRandomHero()
    {
        Hero result = null;
        var heroSequence = GlobalGameController.Instance.CurrentPlayer.heroSequence;
        for (int tryAmount = 100; result == null && tryAmount > 0; tryAmount--)
        {
            int heroListCount = heroSequence.heros.Count;
            if (purify_lastHeroIndex >= heroListCount || purify_lastHeroIndex < 0)
            {
                purify_lastHeroIndex = 0;
            }
            Hero hero = heroSequence.heros[purify_lastHeroIndex];
            if (!hero.MyHealth.IsDead)
            {
                result = hero;
            }
            purify_lastHeroIndex++;
        }
        return result;
    }

    /// <summary>
    /// Runs only in the inStage state. Stamping purify_lastFrame here is what makes Update wait
    /// purify_intervalInFrame frames before the next purify.
    /// </summary>
    public virtual void purifyAllStacks()
    {
        BattleController battleController = BattleController.Instance;
        if (battleController == null || battleController.CurrentBattleState != BattleController.State.inStage)
        {
            return;
        }
        
        purify_lastFrame = Time.frameCount;
        
        //Setup FX color.
        Hero randomHero = getRandomHero();
        // Stays yellow when no row matches the hero's element.
        Color fxPurifyColor = Color.yellow;
        int elementIndex;
        for (elementIndex = 0; elementIndex < elementDataArray.Length; elementIndex++)
        {
            if (elementDataArray[elementIndex].element == randomHero.Element)
            {
                fxPurifyColor = elementDataArray[elementIndex].color;
                break;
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
                        // Each zombie takes all of its stacks times CalculatedDamagePerStack, in
                        // the chosen hero's element. The break below means only its first
                        // exorcised effect is handled.
                        dealDamage(target, effect.StackLevel, randomHero.Element);
                        //Play fx.
                        GameObject fxPurifyGameObject = BattleController.Instance.gameObjectPool.Spawn(fxPurify, target.transform.position, fxPurify.transform.rotation);
                        try
                        {
                            ParticleSystem fxPurifyParticle = fxPurifyGameObject.GetComponent<ParticleSystem>();
                            var fxPurifyMainModule = fxPurifyParticle.main;
                            fxPurifyMainModule.startColor = fxPurifyColor;
                        }
                        catch
                        {
                            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
                            {
                                Debug.LogErrorFormat("Failed to set the color for purify fx instance.");
                            }
                        }
                        addEffect(target, randomHero.Element, randomHero, effect.StackLevel);
                        // From Level 5, the stack survives with probability nonRemovalChance.
                        // Otherwise one stack is removed. At Level 10, an L10_SealJumpChance roll
                        // also seals a random alive zombie, which may be the same one.
                        if (Level >= 5 && Random.Range(0, 1f) <= nonRemovalChance)
                        {
                            //Not removing exorcised effect, do nothing.
                        }
                        else
                        {
                            if (Level >= 10 && Random.Range(0, 1f) < L10_SealJumpChance)
                            {
                                if (BattleController.Instance.CurrentStage.alivedZombies.Count > 0)
                                    applySeal(BattleController.Instance.CurrentStage.alivedZombies[Random.Range(0, BattleController.Instance.CurrentStage.alivedZombies.Count)], 1);
                            }
                            effect.RemoveStack(1);
                        }
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The float product is truncated to int (2 stacks at 45 gives 90). The full amount also counts
    /// as element damage.
    /// </summary>
    public virtual void dealDamage(GameObject target, int stacks, ElementType elementType)
    {
        CalculatedDamageData damageData = new CalculatedDamageData((int)(stacks * CalculatedDamagePerStack), Relation.none, false);
        damageData.elementDamage = damageData.damage;
        damageData.elementType = elementType;

        ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => { x.OnApplyDamage(damageData, true); });
    }

    /// <summary>
    /// Uses the first row matching Element and adds nothing if no row matches. Duration is
    /// multiplied by StackLevel, so 3 stacks triple it. A Chill effect may upgrade to freeze at
    /// half the frozen duration multiplier. Exceptions are logged rather than propagated.
    /// </summary>
    public virtual void addEffect(GameObject target, ElementType Element, Character source, int StackLevel)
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
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
                    {
                        Debug.LogErrorFormat("Failed to append element {0} to target.", Element);
                    }
                }
                break;
            }
        }
    }
}
