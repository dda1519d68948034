/*
 * Freezes a target for a set time. Start copies the duration into the countdown, plays a pooled
 * burst particle, makes the target faint with the frozen animation and stops its Animator. It also
 * tints the target, lowers its defense when the keyword is on, stores hit damage taken from the
 * sender's attack and unequips the target. Update counts down the freeze and a shorter particle
 * timer, then swaps the burst for a looping particle that follows the target. Die reverses Start's
 * changes, spawns a thaw particle and re-equips a living target. The prefabs sit in static fields
 * that all instances share, and ClearReference drops them.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectFrozen : BattleEffect
{
    /// <summary>
    /// Keyword name looked up in KeywordPool by both Start and Die; the defense modifier is added
    /// or removed only if it reads true at that moment.
    /// </summary>
    public const string kw_reduceDef = "effect_frozen_reduceDef";
    /// <summary>
    /// Found through the target's attribute container in Start and set back to null in Die, so the
    /// next Start looks it up again.
    /// </summary>
    private Character targetCharacter = null;

    #region Prefabs
    /// <summary>
    /// Paths are resolved once, at class initialization; the constructor fills the matching prefab
    /// fields only while they are null.
    /// </summary>
    private static string fx_frozenParticleIceStart_path = GlobalGameAssetManager.GetResourcePath("ZombieFroze_start", PrefabsGenre.Particles);
    private static string fx_frozenParticleIceKeep_path = GlobalGameAssetManager.GetResourcePath("ZombieFrozen_keep_2", PrefabsGenre.Particles);
    private static string fx_unfrozenParticle_path = GlobalGameAssetManager.GetResourcePath("ZombieFroze_explode", PrefabsGenre.Particles);
    private static GameObject fx_frozenParticleIceStart_prefab;
    private static GameObject fx_frozenParticleIceKeep_prefab;
    private static GameObject fx_unfrozenParticle_prefab;
    private GameObject frozenParticleIceStartInstance;
    private GameObject frozenParticleIceKeepInstance;
    /// <summary>
    /// Starts at frozenParticleStartTime; once it is no longer positive, Update replaces the burst
    /// with the looping particle.
    /// </summary>
    private float frozenParticleStartTimer = 0f;
    private GameObject unfrozenParticleInstance;

    #endregion
    #region Attributes
    /// <summary>
    /// Start overwrites this with Duration, so 20 applies only before Start runs.
    /// </summary>
    private float frozenTime = 20f;
    private float frozenParticleStartTime = 1f;
    private AttributeModifier defMod;

    private EffectableObjectColorMod colorMod;
    /// <summary>
    /// 173/255 is about 0.68 on each channel, a grey main tint; colorMod pushes it together with
    /// the additive colour below.
    /// </summary>
    private Color frozenMainColor = new Color(173f/255f, 173f / 255f, 173f / 255f);
    private Color frozenAdditiveColor = new Color(43f/255f, 84f / 255f, 155f/255f);
    #endregion
    #region onHit
    /// <summary>
    /// Public flag; OnBallHit deals the stored damage only while it is true, and Die resets it to
    /// false.
    /// </summary>
    public bool doAppendElementDamageOnHit;
    /// <summary>
    /// With an attack of 40, Start stores (int)(40 * 3) = 120 as both damage and element damage.
    /// </summary>
    public float onHit_damageMultiplier = 3f;
    private CalculatedDamageData onHit_damageData;
    #endregion

    #region animSpeedMod
    private AttributeModifier animSpeedMod;
    #endregion

    public BattleEffectFrozen(Character _sender)
    {
        attribute.name = BattleEffectName.frozen;
        attribute.element = ElementType.Water;
        durationFade = true;
        sender = _sender;
        genes = BattleEffectGenre.faint;
        colorMod = new EffectableObjectColorMod("BattleEffectFrozen", true, frozenMainColor, true, frozenAdditiveColor);
        // Flat -5 defense; this same instance is added in Start and removed in Die.
        defMod = new AttributeModifier(-5f, AttributeModifierAlgorithmType.Addition);
        isStackable = true;

        dieOnTargetDeath = false;

        if (fx_frozenParticleIceKeep_prefab == null)
            fx_frozenParticleIceKeep_prefab = Resources.Load<GameObject>(fx_frozenParticleIceKeep_path);
        if (fx_frozenParticleIceStart_prefab == null)
            fx_frozenParticleIceStart_prefab = Resources.Load<GameObject>(fx_frozenParticleIceStart_path);
        if (fx_unfrozenParticle_prefab == null)
            fx_unfrozenParticle_prefab = Resources.Load<GameObject>(fx_unfrozenParticle_path);

        // Added to the animator speed in Start and removed in Die as the same object, so removal
        // depends on that reference staying unchanged.
        animSpeedMod = new AttributeModifier(0f, AttributeModifierAlgorithmType.Equal);
    }
    public GameObject Target { get { return target; } }
    /// <summary>
    /// Because the prefab fields are static, this affects every instance; the next constructor call
    /// loads them again from Resources.
    /// </summary>
    public override void ClearReference()
    {
        fx_frozenParticleIceKeep_prefab = null;
        fx_frozenParticleIceStart_prefab = null;
        fx_unfrozenParticle_prefab = null;
    }
    public override void Start(GameObject _target)
    {
        base.Start(_target);

        // Raises short durations to 1, so 0.3 becomes 1; frozenTime, timer and the faint length
        // all read the clamped Duration.
        if (param.duration <= 1f) param.duration = 1f;

        frozenTime = Duration;
        timer = frozenTime;
        // The burst plays at once at the target's position; Update pools it after
        // frozenParticleStartTime seconds.
        frozenParticleIceStartInstance = BattleController.Instance.gameObjectPool.Spawn(fx_frozenParticleIceStart_prefab, target.transform.position);
        frozenParticleIceStartInstance.GetComponent<ParticleSystem>().Play();
        frozenParticleStartTimer = frozenParticleStartTime;

        ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.EnterFaint(Duration));
        ExecuteEvents.Execute<CharacterAnim>(target, null, (x, y) => x.OnAnimFaint(FaintAnimWay.frozen));
        ExecuteEvents.Execute<CharacterPhysics>(target, null, (x, y) => x.ToggleCollider(true));

        // The Animator is disabled and the speed modifier added only when an Animator exists; Die
        // re-enables it and removes the modifier under the same check.
        Animator anim = target.GetComponentInChildren<Animator>();
        if (anim != null)
        {
            anim.enabled = false;

            ExecuteEvents.Execute<CharacterAnimLogic>(target, null, (x, y) => x.AddAnimatorSpeedModifier(animSpeedMod));
        }

        if (target_Effectable != null)
            target_ChangeColorMod.PushColorChange(colorMod);

        if(target != null)
        {
            if(Singleton<KeywordPool>.Instance.IsKeywordTrue(kw_reduceDef))
            {
                // The container lookup is skipped when a Character is already cached from an
                // earlier Start.
                if (targetCharacter == null)
                {
                    var container = target.GetComponent<IAttributeContainerReference<Character>>();
                    if (container != null)
                    {
                        targetCharacter = container.GetClassInstance();

                    }
                }
                if (targetCharacter != null)
                {
                    targetCharacter.GetAttribute(CharacterAttributeName.Defense).AddModifier(defMod);
                }
            }
        }
        // Reset to 0 first so that without a sender the damage stays 0 and OnBallHit, which needs
        // damage > 0, deals nothing.
        onHit_damageData.damage = 0;
        if (sender != null)
        {
            onHit_damageData.damage = (int)(sender.GetAttribute(CharacterAttributeName.Attack).CurrentValue * onHit_damageMultiplier);
            onHit_damageData.elementDamage = onHit_damageData.damage;
        }
        // Equipment is removed for the freeze; Die equips it again only if IHealth reports the
        // target alive.
        ExecuteEvents.Execute<IEquipmentOwner>(target, null, (x, y) => x.UnequipAll());
    }
    /// <summary>
    /// Requires the flag and positive damage, and uses the damage fixed in Start, so later changes
    /// to the sender's attack do not count.
    /// </summary>
    public override void OnBallHit(Collider ball, Vector3 position)
    {
        if (doAppendElementDamageOnHit)
        {
            if (onHit_damageData.damage > 0)
            {
                ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(onHit_damageData, true));
            }
        }
    }
    public override void Update()
    {
        if (!isActive) return;

        // The effect ends on the frame after the timer reaches zero or goes below it.
        if (timer > 0)
        {
            timer -= Time.deltaTime;

        }
        else if (timer <= 0)
        {
            timer = 0f;
            Die();
        }
        // After about one second the start burst is returned to the pool and the looping ice
        // particle takes its place, also when the timer lands exactly on 0.
        if (frozenParticleStartTimer > 0f)
        {
            frozenParticleStartTimer -= Time.deltaTime;
        }
        else if (frozenParticleIceStartInstance)
        {
            // Reached only while the burst instance still exists; pooling and nulling it below
            // makes the swap happen once.
            frozenParticleStartTimer = 0f;
            frozenParticleIceKeepInstance = BattleController.Instance.gameObjectPool.Spawn(fx_frozenParticleIceKeep_prefab, target.transform.position);
            if (frozenParticleIceStartInstance)
            {
                BattleController.Instance.gameObjectPool.AddObjectToPool(frozenParticleIceStartInstance);
                frozenParticleIceStartInstance = null;
            }
        }
        // The looping particle is moved to the target every frame so it follows a moving body.
        if(frozenParticleIceKeepInstance != null && target != null)
        {
            frozenParticleIceKeepInstance.transform.position = target.transform.position;
        }
    }
    public override void Die()
    {
        // Clearing the start burst below stops Update from spawning the looping particle after
        // Die.
        frozenParticleStartTimer = 0f;
        if (target != null)
        {
            //fx
            unfrozenParticleInstance = BattleController.Instance.gameObjectPool.Spawn(fx_unfrozenParticle_prefab, target.transform.position);
            //animation
            ExecuteEvents.Execute<CharacterAnim>(target, null, (x, y) => x.OnAnimUnfaint());
            // Mirrors Start: the speed modifier comes off before the Animator is enabled again.
            Animator anim = target.GetComponentInChildren<Animator>();
            if (anim != null)
            {
                ExecuteEvents.Execute<CharacterAnimLogic>(target, null, (x, y) => x.RemoveAnimatorSpeedModifier(animSpeedMod));
                anim.enabled = true;
            }
            // Re-equips only a target that is still alive.
            if(!target.GetComponent<IHealth>().IsDead) ExecuteEvents.Execute<IEquipmentOwner>(target, null, (x, y) => x.EquipAll());
        }
        if (frozenParticleIceStartInstance)
        {
            BattleController.Instance.gameObjectPool.AddObjectToPool(frozenParticleIceStartInstance);
            frozenParticleIceStartInstance = null;
        }
        if (frozenParticleIceKeepInstance)
        {
            BattleController.Instance.gameObjectPool.AddObjectToPool(frozenParticleIceKeepInstance);
            frozenParticleIceKeepInstance = null;
        }

        if (target_Effectable != null)
            target_ChangeColorMod.RemoveColorChange(colorMod.name);


        if(targetCharacter != null)
        {
            if (Singleton<KeywordPool>.Instance.IsKeywordTrue(kw_reduceDef))
            {
                // Removes the same defMod instance that Start added.
                targetCharacter.GetAttribute(CharacterAttributeName.Defense).RemoveModifier(defMod);
            }
        }

        // Clearing the cache and the flag lets a reused instance start fresh.
        targetCharacter = null;
        doAppendElementDamageOnHit = false;
        base.Die();
    }
    /// <summary>
    /// No stack level is tracked; while the timer is still positive, a new stack resets it to
    /// Duration and sends a new faint of that length. Once the timer reaches 0 the call does
    /// nothing.
    /// </summary>
    public override void AddStack(int level = 1)
    {
        if (!isStackable) return;

        if(timer > 0)
        {
            timer = Duration;
            ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.EnterFaint(Duration));
        }
    }
}
