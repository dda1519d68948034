/*
 * Turns the cannon into a first-person ballista for a set number of shots. CastSkillBegan fills
 * the shot count, sets battle UI and cannon flags and subscribes to cannon release; a recast adds
 * more shots. Each release subscribes to the impact events, uses up a shot and starts a 6-second
 * fallback retrieve. Whichever comes first wins: an impact calls Explode, which damages and knocks
 * down enemies in a radius and reloads after reloadTime, while the fallback just retrieves the
 * ball. When no shots are left after a shot resolves, CastSkillOver restores the flags and removes
 * the handlers. From randomBallistaSkill_level a higher energy cost adds a rotating passive
 * ballista skill to each cast.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class UltimateSkill_BallistaOverdrive : UltimateSkill
{
    [Header("Ballista Overdrive")]
    public GameObject fx_explosion_Prefab;
    public SkillGrowableValue_Float explosion_damageMul_tier2;

    public float reloadTime = 1f;
    public float explosion_knockDown_time = 5f;

    public float explosion_baseDamageMultiplier = 3f;
    public float explosion_damageIncrement = 0.4f;

    public float explosion_Radius = 2f;

    private int shootCount = 0;
    public int baseMaxShootAmount = 3;
    [Header("Extra Shooting Amount I")]
    public int extraShootingI_level = 5;
    public int extraShootingI_amount = 2;
    [Header("Extra Shooting Amount II")]
    public int extraShootingII_level = 7;
    public int extraShootingII_amount = 1;

    private Vector3 explosionPosition;
    private Collider[] explosionHeap;
    private CalculatedDamageData damageData;

    public GameObject ui_num_counter_prefab;
    private UISkillHintNumCounterView ui_num_counter_instance = null;

    Coroutine delayReloadBallCoroutine = null;

    /// <summary>
    /// Level 3 with default fields gives 3 + 2 * 0.4 = 3.8, plus the tier-2 value at that level.
    /// </summary>
    public float Explosion_DamageMultiplier
    {
        get
        {
            return explosion_baseDamageMultiplier + (level - 1) * explosion_damageIncrement + explosion_damageMul_tier2.finalValue(this.level);
        }
    }

    /// <summary>
    /// Defaults give 3 shots below level 5, 5 from level 5, and 6 from level 7.
    /// </summary>
    public int MaxShootAmount
    {
        get
        {
            int result = this.baseMaxShootAmount;
            if (level >= this.extraShootingI_level)
            {
                result += this.extraShootingI_amount;
            }
            if (level >= this.extraShootingII_level)
            {
                result += this.extraShootingII_amount;
            }
            return result;
        }
        
    }
    

    private void Awake()
    {
        // OverlapSphereNonAlloc fills at most this many colliders per explosion, so at most 5
        // enemy colliders are hit by one blast.
        explosionHeap = new Collider[5];
    }

    private int randomBallistaSkill_index = 0;
    private bool randomBallistaSkill_initialized = false;
    [Header("Random Ballista Skill")]
    public int randomBallistaSkill_level = 10;
    public int randomBallistaSkill_energyCost = 6;
    public int randomBallistaSkill_maxTypeAmount = 3;
    private PassiveSkill randomBallistaSkill_skillInstance = null;
    private List<PassiveSkill> randomBallistaSkill_skillInstanceList = null;

    private void OnEnable()
    {
        // Runs on every enable; once initialization has succeeded the flag makes later runs exit
        // at once. If the level check fails, the flag stays false and the next enable checks
        // again.
        this.StartCoroutine(InitializeRandomBallistaSkill());
    }

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        if (!this.isActive)
        {
            shootCount = this.MaxShootAmount;

            base.CastSkillBegan(target, position);
            SingleInstance<BattleUILogic>.Instance.battleButtonSkill.forceHidden = true;
            SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = true;
            SingleInstance<BattleController>.Instance.Cannon.FpsMode = true;
            SingleInstance<BattleController>.Instance.canUseFlipperOnCannonActivated = true;
            SingleInstance<BattleController>.Instance.forceHideGenericUI = true;
            SingleInstance<BattleController>.Instance.ignoreRainyEffectOnBall = true;
            SingleInstance<BattleController>.Instance.Cannon.BallistaOverdriveActive = true;

            // Subscribed only on the first cast, so a recast does not add a second handler.
            CannonLogic.OnCannonReleased += CannonLogic_OnCannonReleased;
        }
        else
        {
            // A recast adds a full set of shots: 2 left plus 5 gives 7.
            shootCount += this.MaxShootAmount;
        } 
    }

    protected override IEnumerator SkillCoroutine()
    {
        yield return null;

        // The hint coroutine is started on the BattleController and its handle is kept in
        // spellHintCoroutine.
        this.spellHintCoroutine = BattleController.Instance.StartCoroutine(SkillHintCoroutine());
        SingleInstance<BattleController>.Instance.RetrieveBall(owner.MyGameObject.GetComponent<HeroLogic>().MyBall, true, true);

        // The random passive is equipped per cast, and only at or above randomBallistaSkill_level.
        if(level >= this.randomBallistaSkill_level)
        {
            this.EquipRandomBallistaSkill();
        }
    }


    /// <summary>
    /// Creates the shot counter showing the full shot amount. Unless hints are disabled, it waits
    /// until no cinematic is running, waits 2.5 more real-time seconds when learnedSkill is set,
    /// and then shows the hint. The instance is checked again because CastSkillOver can close and
    /// null it during those waits.
    /// </summary>
    protected override IEnumerator SkillHintCoroutine()
    {
        if (ui_num_counter_prefab != null)
        {
            ui_num_counter_instance = Instantiate(ui_num_counter_prefab).GetComponent<UISkillHintNumCounterView>();
            if(ui_num_counter_instance != null)
            {
                ui_num_counter_instance.MySkill = this;
                ui_num_counter_instance.ShowUI(this.MaxShootAmount);
                if(!BattleController.Instance.isDisableSkillHint)
                {
                    yield return new WaitUntil(() =>
                    {
                        return !SingleInstance<BattleController>.Instance.InCinematic;
                    });
                    if (learnedSkill)
                    {
                        yield return new WaitForSecondsRealtime(2.5f);
                    }
                    if (ui_num_counter_instance != null)
                    {
                        ui_num_counter_instance.ShowUIHint();
                    }
                }
            }
        }

    }

    public override void CastSkillOver()
    {
        // Cleanup runs only while active, so calls from Explode and DelayedRetrieveBall cannot
        // undo the flags twice.
        if(this.isActive)
        {
            this.delayReloadBallCoroutine = null;
            base.CastSkillOver();

            if (ui_num_counter_instance != null)
            {
                ui_num_counter_instance.Close();
                ui_num_counter_instance = null;
            }

            SingleInstance<BattleController>.Instance.forceHideGenericUI = false;
            SingleInstance<BattleUILogic>.Instance.battleButtonSkill.forceHidden = false;
            SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = false;
            SingleInstance<BattleController>.Instance.Cannon.FpsMode = false;
            SingleInstance<BattleController>.Instance.ignoreRainyEffectOnBall = false;
            SingleInstance<BattleController>.Instance.canUseFlipperOnCannonActivated = false;
            SingleInstance<BattleController>.Instance.Cannon.BallistaOverdriveActive = false;

            // All three handlers are removed here; removing a delegate that is not subscribed has
            // no effect, so this is harmless whichever state the last shot was in.
            CannonLogic.OnCannonReleased -= CannonLogic_OnCannonReleased;
            PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= PinballPhysicalLogic_OnKnockDownZombie;
            PinballPhysicalLogic.OnLandOnground -= PinballPhysicalLogic_OnLandOnground;
            
            this.UnequipRandomBallistaSkill();
        }
    }

    private void CannonLogic_OnCannonReleased(GameObject ball)
    {
        // The impact handlers are subscribed per shot; Explode and DelayedRetrieveBall remove
        // them, so only the first impact of a shot explodes.
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot += PinballPhysicalLogic_OnKnockDownZombie;
        PinballPhysicalLogic.OnLandOnground += PinballPhysicalLogic_OnLandOnground;

        if(ui_num_counter_instance != null)
        {
            // The counter gets the count from before this shot is used up.
            ui_num_counter_instance.UpdateProgress(this.shootCount);
        }

        shootCount--;
        if (shootCount <= 0)
        {
            // First-person mode is turned off as soon as the last shot leaves, while the skill
            // itself ends only after that shot resolves.
            SingleInstance<BattleController>.Instance.Cannon.FpsMode = false;
        }

        if(delayReloadBallCoroutine != null)
        {
            SingleInstance<BattleController>.Instance.StopCoroutine(delayReloadBallCoroutine);
        }
        // Fallback for a shot that never hits: any earlier delayed retrieve is stopped and
        // replaced by one 6 seconds from now.
        delayReloadBallCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(DelayedRetrieveBall(6f));
    }

    void Explode(PinballPhysicalLogic pinball)
    {
        // An impact cancels the fallback retrieve started on release.
        if (delayReloadBallCoroutine != null)
        {
            SingleInstance<BattleController>.Instance.StopCoroutine(delayReloadBallCoroutine);
            delayReloadBallCoroutine = null;
        }

        Vector3 exploPos = pinball.transform.position;
        // The height is fixed so the effect and the overlap sphere sit at ground level, wherever
        // the ball was.
        exploPos.y = 0.1f;

        // Attack is multiplied and truncated to an int, e.g. Attack 50 * 3.8 = 190; the same
        // amount is used as physical damage.
        damageData.damage = (int)(owner.GetAttribute(CharacterAttributeName.Attack).CurrentValue * Explosion_DamageMultiplier);
        damageData.physicalDamage = damageData.damage;

        if (fx_explosion_Prefab != null)
        {
            BattleController.Instance.gameObjectPool.Spawn(fx_explosion_Prefab, exploPos, fx_explosion_Prefab.transform.rotation, null);
        }


        {
            // Only colliders on the enemy layer are gathered. ExecuteEvents calls each interface
            // on components of the collider's GameObject, so an object without a damage or faint
            // handler is skipped without error.
            int count = Physics.OverlapSphereNonAlloc(exploPos, explosion_Radius, explosionHeap, GlobalSettings.enemyLayer);
            GameObject target;
            for (int i = 0; i < count; i++)
            {
                target = explosionHeap[i].gameObject;
                ExecuteEvents.Execute<IOnAppyDamage>(
                    target: target,
                    eventData: null,
                    functor: (reciever, eventData) => reciever.OnApplyDamage(damageData, true));

                ExecuteEvents.Execute<IFaintable>(
                    target: target,
                    eventData: null,
                    functor: (reciever, eventData) => reciever.FallDown(explosion_knockDown_time, false, true));
            }
        }


        // Removed so later contacts of the same ball do not explode again.
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= PinballPhysicalLogic_OnKnockDownZombie;
        PinballPhysicalLogic.OnLandOnground -= PinballPhysicalLogic_OnLandOnground;

        // If the last shot has resolved the skill ends; otherwise the ball is reloaded after
        // reloadTime.
        if (shootCount <= 0)
        {
            this.CastSkillOver();
        }
        else
        {
            if (delayReloadBallCoroutine != null)
            {
                SingleInstance<BattleController>.Instance.StopCoroutine(delayReloadBallCoroutine);
            }
            delayReloadBallCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(DelayedRetrieveBall(reloadTime));
        }
    }


    /// <summary>
    /// Counts the delay down with Time.deltaTime once per frame, then retrieves the current
    /// player's current hero's ball. It also removes the impact handlers, so a shot that lands
    /// after the delay no longer explodes, and ends the skill if no shots remain.
    /// </summary>
    IEnumerator DelayedRetrieveBall(float delay)
    {
        float timer = delay;

        yield return new WaitUntil(() =>
        {
            if (timer > 0)
            {
                timer -= Time.deltaTime;
                return false;
            }
            return true;
        });

        PinballGameLogic ball = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<HeroLogic>().MyBall;
        SingleInstance<BattleController>.Instance.RetrieveBall(ball, false, true);
        delayReloadBallCoroutine = null;

        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= PinballPhysicalLogic_OnKnockDownZombie;
        PinballPhysicalLogic.OnLandOnground -= PinballPhysicalLogic_OnLandOnground;
        if (shootCount <= 0)
        {
            this.CastSkillOver();
        }
    }

    IEnumerator InitializeRandomBallistaSkill()
    {
        if (this.randomBallistaSkill_initialized)
        {
            yield break;
        }

        // Waits until a BattleController exists and the battle has begun, since both the level
        // check and the UI update below use battle state.
        yield return new WaitUntil(()=>
        {
            return SingleInstance<BattleController>.Instance != null && SingleInstance<BattleController>.Instance.IsBattleBegan;
        });

        if (level < this.randomBallistaSkill_level)
        {
            yield break;
        }
        this.randomBallistaSkill_initialized = true;
        // Raises this skill's energy cost by randomBallistaSkill_energyCost once per battle; the
        // skill button is refreshed only when the owner is the current hero.
        EnergyCostAttribute.AddModifier(new AttributeModifier(this.randomBallistaSkill_energyCost, AttributeModifierAlgorithmType.Addition));
        if(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero == this.owner)
        {
            SingleInstance<BattleUILogic>.Instance.battleButtonSkill.SetEnergy(this.EnergyCost);
        }


        List<string> randomBallistaSkill_skillIds = new List<string>()
        {
            typeof(PassiveSkill_StrongBallista).ToString(),
            typeof(PassiveSkill_ToxicBallista).ToString(),            
            typeof(PassiveSkill_SolidProjectile).ToString(),
            typeof(PassiveSkill_NapalmBallista).ToString(),
            typeof(PassiveSkill_LightningBallista).ToString(),
        };

        // The five types are shuffled; the loop then keeps up to randomBallistaSkill_maxTypeAmount
        // of them, 3 by default, taking only those the player has a level above 0 in.
        CustomMethods.ShuffleList(randomBallistaSkill_skillIds);

        this.randomBallistaSkill_skillInstanceList = new List<PassiveSkill>(this.randomBallistaSkill_maxTypeAmount);

        int index = 0;
        while (index < randomBallistaSkill_skillIds.Count && this.randomBallistaSkill_skillInstanceList.Count < this.randomBallistaSkill_maxTypeAmount)
        {
            try
            {
                string skillId = randomBallistaSkill_skillIds[index];
                int skillLevel = Singleton<GlobalGameController>.Instance.CurrentPlayer.GetSkillLevel(skillId);
                index++;
                // Each kept skill is created under this skill's parent at the player's level for
                // it, given the same owner and left inactive until a cast equips it.
                if (skillLevel > 0)
                {
                    SkillMetaData skillMetaData = Singleton<SkillPool>.Instance.GetSkill(skillId);
                    PassiveSkill skillInstance = (PassiveSkill)Singleton<SkillPool>.Instance.GetSkillLogicInstance(skillId, base.transform.parent, skillLevel);
                    skillInstance.SetOwner(base.owner);
                    skillInstance.gameObject.SetActive(false);
                    this.randomBallistaSkill_skillInstanceList.Add(skillInstance);
                }
            } catch
            {
                // Any exception stops the filling and keeps the instances already built.
                break;
            }
        }
    }

    private void EquipRandomBallistaSkill()
    {
        // Rotates through the prepared skills one per cast: with 3 instances the casts use 0, 1,
        // 2, 0 and so on. With an empty list nothing is equipped.
        if (this.randomBallistaSkill_skillInstanceList.Count > this.randomBallistaSkill_index)
        {
            this.randomBallistaSkill_skillInstance = this.randomBallistaSkill_skillInstanceList[this.randomBallistaSkill_index];
            this.randomBallistaSkill_skillInstance.gameObject.SetActive(true);
            this.randomBallistaSkill_index++;
            if(this.randomBallistaSkill_index >= this.randomBallistaSkill_skillInstanceList.Count)
            {
                this.randomBallistaSkill_index = 0;
            }
        }
    }

    /// <summary>
    /// Deactivates the passive equipped for this cast and clears it, so the next cast equips the
    /// next one in the rotation.
    /// </summary>
    private void UnequipRandomBallistaSkill()
    {
        if (this.randomBallistaSkill_skillInstance != null)
        {
            this.randomBallistaSkill_skillInstance.gameObject.SetActive(false);
            this.randomBallistaSkill_skillInstance = null;
        }
    }

    /// <summary>
    /// Landing on the ground and hitting a zombie during a ballista shot both explode the same way;
    /// keepDefaultLogic is left unchanged.
    /// </summary>
    private void PinballPhysicalLogic_OnLandOnground(PinballPhysicalLogic pinball)
    {
        this.Explode(pinball);
    }

    private void PinballPhysicalLogic_OnKnockDownZombie(PinballPhysicalLogic pinball, GameObject zombie, ref bool keepDefaultLogic)
    {
        this.Explode(pinball);
    }
}
