/*
 * Tracks a hero's hit points in battle. Incoming damage passes through battle-state gates, a
 * health lock threshold, shield stacks and a priority-sorted list of fatal-damage callbacks before
 * hit points drop, and reaching zero triggers death through the IDeath components on the same
 * object. Healing, revival and level-up read the Health attribute and raise static events that
 * other code subscribes to. SetClassInstance should run first so that the hero field passed to
 * events and callbacks is set. Invulnerability is a flag plus a coroutine that pulses a rim color
 * until its timer runs out or ExitInvulnerable clears the flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(InfoQueue))]
public class DamagableHeroLogic : DamagableLogic, IAttributeContainerReference<Character>, IInvulnerable
{
    public static event System.Action<Hero, CalculatedDamageData> OnHeroDamaged;
    public static event System.Action<Hero, int> OnHeroHealed;
    public static event System.Action<Hero> OnHeroDead;
    public static event System.Action<Hero> OnHeroRevive;
    /// <summary>
    /// A hit must reach this fraction of maxHitPoint to shake the camera and play the hit
    /// animation; with maxHitPoint 2000 that is 10 damage.
    /// </summary>
    public static float minHitAnimationThresholdMultiplier = 0.005F;


    /// <summary>
    /// Entry in the static list consulted when a hit would be fatal; higher priority runs earlier.
    /// </summary>
    public class BeforeSufferFatalDamageCallback
    {
        public int priority;
        public BeforeSufferFatalDamageDelegate callback;
    }
    /// <summary>
    /// Returning true stops the remaining callbacks from running; it does not by itself cancel the
    /// damage.
    /// </summary>
    public delegate bool BeforeSufferFatalDamageDelegate(Hero hero, GameObject damageSource);
    /// <summary>
    /// Static, so it is shared by every hero instance rather than owned by one.
    /// </summary>
    public static List<BeforeSufferFatalDamageCallback> BeforeHeroSufferFatalDamageCallbackList = new List<BeforeSufferFatalDamageCallback>();

    public Shield shield;
    protected Hero hero;
    protected InfoQueue infoQueue;

    protected EffectableObjectColorMod invulnerable_colorMod;

    public string[] dialog_Dead = new string[]
    {
        "Ugggghhhhhhllhlhlhlhl",
        "Oh nooooooo!!!!",
        "Ahhhhhhhh!!!"
    };

    /// <summary>
    /// Priority values for the fatal-damage list; larger numbers are called first after sorting.
    /// </summary>
    public const int FatalDamagePriority_SuperHigh = 15;

    public const int FatalDamagePriority_High = 10;
    public const int FatalDamagePriority_Mid = 5;
    public const int FatalDamagePriority_Low = 1;

    /// <summary>
    /// Re-enabling makes the hero damageable again and drops any leftover invulnerability along
    /// with its color mod.
    /// </summary>
    protected override void OnEnable()
    {
        Hero.OnHeroLevelup += Hero_OnHeroLevelup;
        isDamagable = true;
        if (isInvulnerable)
        {
            ExitInvulnerable();

        }

    }
    protected override void OnDisable()
    {
        Hero.OnHeroLevelup -= Hero_OnHeroLevelup;
    }

    /// <summary>
    /// OnHeroLevelup is static, so level-ups of other heroes must be ignored here.
    /// </summary>
    private void Hero_OnHeroLevelup(Hero hero, int level)
    {
        if (hero != this.hero)
        {
            return;
        }
        // Level-up resets max to the new Health value and heals by that full amount.
        maxHitPoint = (int)hero.GetAttribute(CharacterAttributeName.Health).CurrentValue;
        OnHealed(maxHitPoint);
    }



    protected override void Start()
    {
        base.Start();
        infoQueue = GetComponentInChildren<InfoQueue>();
        invulnerable_colorMod = new EffectableObjectColorMod()
        {
            name = "hero_invulnerable_colorMod",
            changeMain = false,
            changeAdditive = true,
            rim = new RimProperty(true, new Color(1F, 0.8F, 0.1F), 3F)
        };
    }
    /// <summary>
    /// The cast throws if data is not a Hero; hit points start full at the current Health value.
    /// </summary>
    public void SetClassInstance(Character data)
    {
        hero = (Hero)data;
        hero.MyGameObject = gameObject;
        maxHitPoint = hero.GetAttribute(CharacterAttributeName.Health).CurrentIntValue;
        hitPoint = maxHitPoint;
    }
    public virtual Character GetClassInstance()
    {
        return hero;
    }
    public override void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true)
    {
        BattleController battle = SingleInstance<BattleController>.Instance;
        // Damage is ignored while the hero is dead, undamageable or invulnerable, while the battle
        // is immortal or a hero spell is being cast, and outside the inStage state.
        if (isDead || !isDamagable || isInvulnerable || battle.isImmortal || battle.IsHeroCastingSpell || battle.CurrentBattleState != BattleController.State.inStage)
        {
            return;
        }
        // The lock keeps health at the threshold fraction. With max 1000, threshold 0.2, hitPoint
        // 500 and damage 400, the damage is cut to 300, leaving 200; if hitPoint is already at or
        // below 200, the hit is dropped before any shield stack is spent.
        if (lockHealthThreshold > 0.0F && hitPoint - damageData.damage <= maxHitPoint * lockHealthThreshold)
        {
            if (hitPoint > maxHitPoint * lockHealthThreshold)
            {
                damageData.damage = (int)(hitPoint - lockHealthThreshold * maxHitPoint);
            }
            else
            {
                return;
            }

        }
        // Each stack absorbs a whole hit, but the hit that removes the last stack still lands:
        // with three stacks, two hits are absorbed and the third deals damage.
        if (shield != null && shield.StackLevel > 0)
        {
            shield.RemoveStack();
            if (shield.StackLevel > 0)
            {
                return;
            }
            else
            {
                shield = null;
            }
        }

        if (damageData.damage >= hitPoint)
        {
            // Sorted on every fatal hit so callbacks added later still run in descending priority
            // order.
            BeforeHeroSufferFatalDamageCallbackList.Sort((c1, c2) => c2.priority.CompareTo(c1.priority));
            for (int i = 0; i < BeforeHeroSufferFatalDamageCallbackList.Count; i++)
            {
                bool isCanceled = BeforeHeroSufferFatalDamageCallbackList[i].callback(hero,damageData.source);
                if (isCanceled)
                {
                    break;
                }
            }
        }


        // Checked again because a fatal-damage callback may have made the hero invulnerable, which
        // cancels this hit.
        if (isInvulnerable)
        {
            return;
        }

        // Negative damage becomes zero, and a zero hit ends here without a number popup or event.
        damageData.damage = Mathf.Clamp(damageData.damage, 0, int.MaxValue);
        if (damageData.damage <= 0)
        {
            return;
        }
        hitPoint = hitPoint - damageData.damage;

        // The remaining steps still run after death so the killing blow shows its number and
        // raises OnHeroDamaged.
        if ((hitPoint) <= 0)
        {
            hitPoint = 0;
            base.gameObject.Execute<IDeath>(x => x.OnDeath(0, true));
        }

        Color tempColor = ElementRelation.damgeColorNormal;
        tempColor = ElementRelation.GetElementRelationColor(damageData.elementEffect);

        infoQueue.Enqueue(new BattleInfo(damageData.damage.ToString(), tempColor, 1F));

        if (damageData.damage >= maxHitPoint * minHitAnimationThresholdMultiplier)
        {
            SingleInstance<PinballUtility>.Instance.CameraShake(0.3F, 0.4F, 30F, 0, false);
            base.gameObject.Execute<CharacterAnim>(x => x.OnAnimHit(HitAnimWay.normal, false, false));
        }

        OnHeroDamaged?.Invoke(hero, damageData);
    }

    /// <summary>
    /// Death is refused while a hero spell is being cast, leaving hitPoint untouched.
    /// </summary>
    public override void OnDeath(int _deadWay = 0, bool random = true)
    {
        BattleController battle = SingleInstance<BattleController>.Instance;
        if (battle != null && battle.IsHeroCastingSpell)
        {
            return;
        }
        base.OnDeath(_deadWay, random);
        hitPoint = 0;
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0.001F, 1e13F);
        base.gameObject.Execute<IEffectable>(x => x.KillAll());
        base.gameObject.Execute<CharacterAnim>(x => x.OnAnimDeath(0, true));
        hero.deaths++;
        Singleton<QuestPool>.Instance.advanceHeroDeathQuests(1);

        // The death line is only shown when another hero can take over.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.HasAvailableHero())
        {
            int randomIndex = UnityEngine.Random.Range(0, Singleton<TextDatabase>.Instance.dialogData.hero_general_death.Length);

            Singleton<DialogManager>.Instance.HeroIconFastDialog(Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.CurrentOrder, Singleton<TextDatabase>.Instance.dialogData.hero_general_death[randomIndex], 2F, 3F);

        }

        OnHeroDead?.Invoke(hero);
    }

    public override void OnDisappear()
    {
    }
    /// <summary>
    /// A healing request is blocked when the battle's prevention level is at or above its level.
    /// </summary>
    public override void OnHealed(int amount, HealingLevel healingLevel = HealingLevel.Low)
    {
        if (isDead)
        {
            return;
        }
        BattleController battle = SingleInstance<BattleController>.Instance;
        if (battle != null && battle.preventHeroHealingLevel >= healingLevel)
        {
            return;
        }
        // Applied healing is measured from the change in hitPoint, so the event reports only the
        // real gain and fires only when health actually rose.
        int before = hitPoint;
        base.OnHealed(amount);
        int after = hitPoint;
        int applied = after - before;
        if (applied > 0)
        {
            OnHeroHealed?.Invoke(hero, applied);
        }
    }


    /// <summary>
    /// Revives to at least the given fraction of the current Health attribute, rounded up: max 1000
    /// at 0.25 gives 250, and any higher value left by the base revive is kept.
    /// </summary>
    public override void Revive(float revivehitPointMultiplier)
    {
        base.Revive(revivehitPointMultiplier);
        base.gameObject.Execute<CharacterAnim>(x => x.OnAnimIdle(IdleAnimWay.normal));
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();

        maxHitPoint = (int)hero.GetAttribute(CharacterAttributeName.Health).CurrentValue;
        int reviveHitPoint = Mathf.CeilToInt(maxHitPoint * revivehitPointMultiplier);
        hitPoint = Mathf.Max(hitPoint, reviveHitPoint);
        if (!isActivated)
        {
            base.gameObject.Execute<IActive>(x => x.SetActive(true));
        }
        OnHeroRevive?.Invoke(hero);
    }


    /// <summary>
    /// Shared between OnApplyDamage, the coroutine and ExitInvulnerable; clearing it ends the
    /// coroutine on its next check.
    /// </summary>
    bool isInvulnerable;

    float currentInvulnerableTimer;
    public bool Invulnerable => isInvulnerable;

    /// <summary>
    /// A second call while already invulnerable neither extends the timer nor starts another
    /// coroutine.
    /// </summary>
    public void EnterInvulnerable(float time = 1e8F)
    {
        if (isInvulnerable)
        {
            return;
        }
        else
        {
            isInvulnerable = true;
            currentInvulnerableTimer = time;
            StartCoroutine(InvulnerableCoroutine());

        }

    }
    /// <summary>
    /// The additive color fades from max to black and back again, and each half-pulse gets shorter
    /// as time runs out: with initTime 2 and 1 second left, it lasts Lerp(0.05, 0.4, 0.5) = 0.225
    /// seconds.
    /// </summary>
    IEnumerator InvulnerableCoroutine()
    {
        float initTime = currentInvulnerableTimer;
        IChangeColorMod changeColorMod = GetComponent<IChangeColorMod>();
        changeColorMod.PushColorChange(invulnerable_colorMod);


        var colorModAdditiveMax = new Color(0.75F, 0.7F, 0F, 1f);
        var colorModAdditiveMin = new Color(0f, 0f, 0f, 1f);




        invulnerable_colorMod.additive = colorModAdditiveMax;

        float colorChangeTimeMax = 0.4F;
        float colorChangeTimeMin = 0.05F;
        float colorChangeTime = colorChangeTimeMax;

        float colorChangeTimer = colorChangeTime;

        bool isFading = true;

        yield return new WaitUntil(() =>
        {
            // WaitUntil evaluates this every frame, so the timer is counted down here, and the
            // loop stops once the timer goes negative or the flag is cleared elsewhere.
            if (currentInvulnerableTimer < 0 || isInvulnerable == false)
            {
                return true;
            }
            else
            {
                if (isFading)
                {
                    if (colorChangeTimer > 0)
                    {
                        colorChangeTimer -= Time.deltaTime;
                    }
                    else
                    {
                        isFading = false;
                        colorChangeTime = Mathf.Lerp(colorChangeTimeMin, colorChangeTimeMax, currentInvulnerableTimer / initTime);
                        colorChangeTimer = 0;
                    }
                }
                else
                {
                    if (colorChangeTimer < colorChangeTime)
                    {
                        colorChangeTimer += Time.deltaTime;
                    }
                    else
                    {
                        isFading = true;
                        colorChangeTime = Mathf.Lerp(colorChangeTimeMin, colorChangeTimeMax, currentInvulnerableTimer / initTime);
                        colorChangeTimer = colorChangeTime;
                    }
                }


                // The mod is pushed again each frame so that the new additive value takes effect.
                invulnerable_colorMod.additive = Color.Lerp(colorModAdditiveMin, colorModAdditiveMax, colorChangeTimer / colorChangeTime);
                changeColorMod.PushColorChange(invulnerable_colorMod);
                currentInvulnerableTimer -= Time.deltaTime;
                return false;
            }

        });
        ExitInvulnerable();
    }

    public void ExitInvulnerable()
    {
        isInvulnerable = false;

        // Removal is by the mod's name on every IChangeColorMod component of the object.
        base.gameObject.Execute<IChangeColorMod>(x => x.RemoveColorChange(invulnerable_colorMod.name));
    }

}
