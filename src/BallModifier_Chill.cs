/*
 * Applies a chill slow to enemies hit by the ball and stacks it on repeat hits, while from Level 3
 * a sphere trigger shell around the ball chills enemies it touches. The Level setter derives the
 * chill duration and slow from the level, and both HitTarget and OnTriggerEnter hand that shared
 * parameter to effects drawn from the pool. From Level 5, hitting an already frozen enemy arms
 * extra element damage, and at Level 10 the shell itself damages frozen enemies. Enabling tints
 * the ball through a color mod that disabling removes.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_Chill : BallModifier
{
    [Header("Chill")]
    public bool canClearNegativeGroundSurface;
    public GameObject fx_frozen_Instance;
    public bool canFreeze;

    SphereCollider shellCollider;
    public static AudioClip sfx_oozeRemoval;
    BattleEffect.BasicParam chillEffectParam;
    public float chillEffect_baseDuration = 6;
    public float chillEffect_durationIncrementPerLevel = 2;
    public float chillEffect_baseSlow = 0.5f;
    public float chillEffect_slowIncrementPerLevel = -.05f;
    public int chillEffect_maxStackLevel = 2;

    EffectableObjectColorMod colorMod;
    Color iceBallTintColor = new Color(40f / 255f, 186f / 255f, 219f / 255f);

    [Header("Lvl 3+ Large shell")]
    public float baseShellRadius = 1.5f;
    public float shellRadiusGrowth = 0.5f;

    Vector3 fx_frozen_initScale;

    public bool hasShell
    {
        get
        {
            return level >= 3;
        }
    }

    /// <summary>
    /// Shell radius is 1 below Level 3, then baseShellRadius plus shellRadiusGrowth for each level
    /// up to 5, so the defaults give 1.5, 2.0 and 2.5.
    /// </summary>
    private float ShellRadius
    {
        get
        {
            if (level < 3)
                return 1f;
            return baseShellRadius + (Mathf.Min(5, level) - 3) * shellRadiusGrowth;
        }
    }

    public bool canAppendElementDamage
    {
        get
        {
            return level >= 5;
        }
    }

    /// <summary>
    /// Grows by 10 per level, from 10 at Level 5 to 60 at Level 10, and is 0 otherwise.
    /// </summary>
    float damageMultiplier
    {
        get
        {
            switch (level)
            {
                case 5: return 10;
                case 6: return 20;
                case 7: return 30;
                case 8: return 40;
                case 9: return 50;
                case 10: return 60;
                default: return 0;
            }
        }
    }

    bool activeDamageOnShell
    {
        get
        {
            return level >= 10;
        }
    }

    #region Variables

    public override int Level
    {
        get
        {
            return base.Level;
        }
        // Recomputes the chill parameters whenever the level changes. With the defaults, Level 3
        // gives a 10 s duration and 0.4 slow. Level 7 gives 18 s, with the slow held at its Level
        // 5 value of 0.3.
        set
        {
            base.Level = value;
            chillEffectParam.duration = chillEffect_baseDuration + (level - 1) * chillEffect_durationIncrementPerLevel;
            chillEffectParam.initDegree = chillEffect_baseSlow + (Mathf.Min(5, level) - 1) * chillEffect_slowIncrementPerLevel;
        }
    }

    #endregion Variables

    protected override void Awake()
    {
        base.Awake();

        colorMod = new EffectableObjectColorMod("BallModFreeze", false, Color.white, true, iceBallTintColor);
        // Holds the base values until the Level setter overwrites them.
        chillEffectParam = new BattleEffect.BasicParam(chillEffect_baseDuration, chillEffect_baseSlow, false);

        // Registers pooled lists of 30 for both the chill and the frozen effects.
        Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.chill, 30);
        Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.frozen, 30);

        shellCollider = GetComponent<SphereCollider>();
        // The frozen effect's original scale is saved so that OnEnable scales from it instead of
        // compounding.
        if (fx_frozen_Instance != null)
            fx_frozen_initScale = fx_frozen_Instance.transform.localScale;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (sfx_oozeRemoval == null)
        {
            sfx_oozeRemoval = Resources.Load<AudioClip>("Audio/sfx_oozeRemoval");
        }

        if (fx_frozen_Instance != null)
            fx_frozen_Instance.transform.localScale = fx_frozen_initScale * ShellRadius * 1.5f;
        shellCollider.radius = ShellRadius;

        if (hasShell)
            shellCollider.enabled = true;

        // Pushes the ice tint onto the ball; OnDisable removes it again by name.
        ExecuteEvents.Execute<IChangeColorMod>(pinballGameLogic.gameObject, null, (x, y) => { x.PushColorChange(colorMod); });
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // pinballGameLogic can be gone during teardown, and the removal is skipped in that case.
        if (pinballGameLogic != null)
        {
            ExecuteEvents.Execute<IChangeColorMod>(pinballGameLogic.gameObject, null,
            (x, y) =>
            {
                x.RemoveColorChange(colorMod.name);
            });
        }
    }

	public override void HitTarget(GameObject target)
	{
		base.HitTarget (target);

        if (CustomMethods.HasLayer(target, hitLayer.value))
        {
            // When clearing is allowed, ground-surface zombies are deactivated instead of chilled,
            // and a removal sound plays.
            if (canClearNegativeGroundSurface && CustomMethods.HasLayer(target, GlobalSettings.groundSurfaceLayer) && target.CompareTag(GlobalSettings.tag_zombie))
            {
                ExecuteEvents.Execute<IActive>(target, null, 
                    (x, y) => {
                    x.SetActive(false);
                    });
                AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, sfx_oozeRemoval);
            }

            if (!ExecuteEvents.CanHandleEvent<IEffectable>(target))
                return;

            bool validHit = true;

            // A bouncer target only counts if its NormalBounceLogic accepts the ball's collider
            // and position.
            if (!ignoreNormalBounceBallHitModifier && ExecuteEvents.CanHandleEvent<IBallHit>(target))
            {
                NormalBounceLogic normalBounceLogic = target.GetComponent<NormalBounceLogic>();

                if (normalBounceLogic == null || !normalBounceLogic.CheckBallHitModifier(pinballGameLogic.GetComponent<Collider>(), pinballGameLogic.transform.position))
                {
                    validHit = false;
                }
            }

            if (validHit)
            {
                IEffectable effectable = target.GetComponent<IEffectable>();

                //Check if there's already the chill and add value
                if (effectable.ContainsEffect(BattleEffectName.frozen))
                {
                    if (canAppendElementDamage)
                    {
                        BattleEffectFrozen frozen = (BattleEffectFrozen)effectable.GetEffect(BattleEffectName.frozen);
                        frozen.doAppendElementDamageOnHit = true;
                        frozen.onHit_damageMultiplier = damageMultiplier;
                    }
                }
                else if (effectable.ContainsEffect(BattleEffectName.chill))
                {
                    //stacking chill effect
                    BattleEffectChill chill = (BattleEffectChill)effectable.GetEffect(BattleEffectName.chill);
                    chill.AddStack(1);
                }
                else
                {
                    //spawn new Chill
                    BattleEffectChill item = (BattleEffectChill)Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.chill, owner);
                    // If the pool returns null, no chill is added for this hit.
                    if (item != null)
                    {
                        item.param = chillEffectParam;
                        item.MaxStackLevel = chillEffect_maxStackLevel;

                        if (canFreeze)
                            item.canUpgradeToFreeze = true;

                        effectable.Add(item);
                    }
                }
            }
        }
	}

    /// <summary>
    /// Shell contact from Level 3 gives a new chill only to enemies with neither chill nor frozen,
    /// so touching never stacks.
    /// </summary>
    void OnTriggerEnter(Collider col)
    {
        if (hasShell)
        {
            if (!CustomMethods.HasLayer(col.gameObject, GlobalSettings.enemyLayer))
                return;

            IEffectable effectable = col.GetComponent<IEffectable>();
            if (effectable == null)
                return;

            //Chill applying
            if (!effectable.ContainsEffect(BattleEffectName.frozen) && !effectable.ContainsEffect(BattleEffectName.chill))
            {
                //spawn new Chill
                BattleEffectChill item = (BattleEffectChill)Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.chill, owner);
                if (item != null)
                {
                    item.param = chillEffectParam;
                    item.MaxStackLevel = chillEffect_maxStackLevel;

                    if (canFreeze)
                        item.canUpgradeToFreeze = true;

                    effectable.Add(item);
                }
            }

            if (activeDamageOnShell)
            {
                if (effectable.ContainsEffect(BattleEffectName.frozen))
                {
                    CalculatedDamageData onHit_damageData = new CalculatedDamageData();
                    // Damage is the owner's Attack times damageMultiplier, all counted as element
                    // damage; Attack 25 at Level 10 gives 1500.
                    onHit_damageData.damage = (int)(owner.GetAttribute(CharacterAttributeName.Attack).CurrentValue * damageMultiplier);
                    onHit_damageData.source = gameObject;
                    onHit_damageData.elementDamage = onHit_damageData.damage;

                    ExecuteEvents.Execute<IOnAppyDamage>(col.gameObject, null, (x, y) => { x.OnApplyDamage(onHit_damageData, true); });
                }
            }
        }
    }
}
