/*
 * Defines pre-battle boosters that are bought before a fight and act during it. The base
 * PrebattleItem keeps the purchased and selected flags and prices the item with the static
 * vitalityMultiplier; each subclass overrides purchase, runBooster and reset. In most subclasses,
 * purchase sets isPurchased, records a tutorial flag, calls delegateOnItemPurchased and subscribes
 * handlers to static BattleController or zombie events; reset removes those handlers and clears
 * the flags. Because these events are static, each purchase adds a subscription that stays until
 * reset is called, even across battles. The attack buff uses a static damageBonus instead of
 * events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using System.Globalization;

[System.Serializable]
public class PrebattleItem : ConsumableItem {

    /// <summary>
    /// This value is shared by all prebattle items. Price multiplies the item's base price by it.
    /// </summary>
    public static int vitalityMultiplier = 1;

    protected Action<PrebattleItem> _delegateOnItemPurchased;
    public Action<PrebattleItem> delegateOnItemPurchased
    {
        get { return _delegateOnItemPurchased; }
        set { _delegateOnItemPurchased = value; }
    }

    protected bool _isPurchased = false;
    protected bool _wasPurchased = false;

    protected bool _isSelected = false;

    protected Player player
    {
        get
        {
            return Singleton<GlobalGameController>.Instance.CurrentPlayer;
        }
    }

    /// <summary>
    /// The item is free when IsPurchasedOnce is false, so the first buy costs nothing. When the ad
    /// manager marks this type as the free item, one multiple is taken off. With price 100 and
    /// multiplier 3 that gives 200 instead of 300, and with multiplier 1 it gives 0.
    /// </summary>
    public override int Price
    {
        get
        {
            int calculatedPrice = 0;
            if (IsPurchasedOnce == false)
            {
                calculatedPrice = 0;
            }
            else if(Singleton<UnityAdManager>.Instance != null && Singleton<UnityAdManager>.Instance.freePrebattleItem.Equals(this.GetType().ToString()))
            {
                calculatedPrice = price * (vitalityMultiplier - 1);
            }
            else
            {
                calculatedPrice = price * vitalityMultiplier;
            }
            return calculatedPrice;
        }
        set
        {
            base.Price = value;
        }
    }

    public bool isPurchased
    {
        get { return _isPurchased; }
        set { _isPurchased = value; }
    }

    public bool wasPurchased
    {
        get { return _wasPurchased; }
        set { _wasPurchased = value; }
    }

    /// <summary>
    /// The base returns false, so a subclass must override this for isPurchasable to be true.
    /// </summary>
    public virtual bool isUnlocked
    {
        get { return false; }
    }

    public bool isPurchasable
    {
        get
        {
            return isUnlocked && IsAffordable;
        }
    }

    public bool isSelected
    {
        get
        {
            return _isSelected;
        }
        set
        {
            _isSelected = value;
        }
    }

    /// <summary>
    /// The item counts as available only when it is both purchased and unlocked.
    /// </summary>
    public bool IsAvailable
    {
        get
        {
            return (_isPurchased && isUnlocked);
        }
    }

    /// <summary>
    /// The base returns true, so subclasses without an override are always charged at the
    /// multiplied price.
    /// </summary>
    public virtual bool IsPurchasedOnce { get { return true; } }

    public virtual bool runBooster()
    {
        return false;
    }

    public virtual bool purchase()
    {
        return false;
    }

    public virtual bool reset()
    {
        return false;
    }
}

[System.Serializable]
public class PrebattleItemRevive : PrebattleItem
{

    [ExposeProperty(inspectorOnly = true, customName = "..revivePercentage")]
    public float revivePercentage = 0.5f;

    public static bool isRevivePurchased = false;
    public static float critPercentage = 0.3f;
    const string PREFAB_PATH = "Prefabs/Particles/Particle_CritEnhanced";
    GameObject fx_crit = null;

    /// <summary>
    /// The modifier is built from critPercentage when the item is constructed, so changing the
    /// static value later does not change modifiers that already exist.
    /// </summary>
    AttributeModifier critChanceModifier = new AttributeModifier(critPercentage, AttributeModifierAlgorithmType.Addition);

    public PrebattleItemRevive()
    {

    }

    public override bool IsPurchasedOnce
    {
        get
        {
            return Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.purchasedPrebattleRevive; ;
        }
    }

    public override bool isUnlocked
    {
        get
        {
            return true;
        }
    }

    public override void Init()
    {
        base.Init();

        string key = string.Empty;
        // The stored value is a percent, so "50" becomes 0.5. It is parsed with the invariant
        // culture. If the key exists but does not parse, TryParse writes 0, and the revive
        // restores nothing. Without the key, the default of 0.5 stays.
        if (customDataDictionary.TryGetValue("HealthPercentage", out key))
        {
            float.TryParse(key, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out revivePercentage);
            revivePercentage /= 100.0f;
        }

        if (fx_crit == null)
        {
            fx_crit = Resources.Load<GameObject>(PREFAB_PATH);
        }
    }

    /// <summary>
    /// Each hero in the current sequence gets the crit-chance bonus. The damage hook spawns crit
    /// effects for the whole battle, until reset removes it.
    /// </summary>
    void BattleController_OnBattleBegan()
    {
        var heroes = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros;
        foreach (var h in heroes)
        {
            addModifier(h);
        }

        DamagableZombieLogic.BeforeZombieDamaged += DamagableZombieLogic_BeforeZombieDamaged;
    }

    /// <summary>
    /// Only critical hits react: an effect appears at half the zombie's scaled height and the
    /// camera shakes.
    /// </summary>
    void DamagableZombieLogic_BeforeZombieDamaged(DamagableZombieLogic zombie, CalculatedDamageData damageData)
    {
        if (damageData.isCritical)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_crit, zombie.transform.position + Vector3.up * zombie.transform.localScale.y / 2);
            SingleInstance<PinballUtility>.Instance.CameraShake();
        }
    }

    public void addModifier(Hero h)
    {
        h.GetAttribute(CharacterAttributeName.CritChance).AddModifier(critChanceModifier);
    }

    public void removeModifier(Hero h)
    {
        h.GetAttribute(CharacterAttributeName.CritChance).RemoveModifier(critChanceModifier);
    }

    /// <summary>
    /// The text entry ItemId + "_d" is formatted with {0} as the revive percent and {1} as the crit
    /// percent, for example 50 and 30. A bad format string shows the raw text, and a missing entry
    /// falls back to Description.
    /// </summary>
    public override string GetDescription
    {
        get
        {
            string key = string.Empty;
            string result;
            if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(ItemId + "_d", out key))
            {
                try
                {
                    result = string.Format(key, revivePercentage*100f, critPercentage*100f);
                }
                catch (FormatException)
                {
                    result = key;
                }
                return result;
            }
            return Description;
        }

    }

    /// <summary>
    /// Waits one frame, then plays a cinematic with the hero's revive line. The pause uses unscaled
    /// delta time, so it lasts 2 real seconds even in slow motion. Slow motion is stopped before
    /// the hero is revived with revivePercentage. After the ship's blast, the hero is made
    /// invulnerable for the given duration.
    /// </summary>
    IEnumerator InvulnerableCoroutine(Hero hero, float duration)
    {
        yield return null;

        SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal, true);
        SingleDialogData dialogData = new SingleDialogData
        {
            content = Singleton<TextDatabase>.Instance.gameplayData.prebattle_revive_speak,
            speaker = (CharacterAvatar)hero.ID
        };

        Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(dialogData);
        
        float timer = 2.0f;
        yield return new WaitUntil(()=> 
        {
            if(timer > 0.0f) 
            {
                timer -= Time.unscaledDeltaTime;
                return false;
            }

            return true;                
        });
        
        Singleton<UIGlobalCanvas>.Instance.uiMentor.Hide();
        SingleInstance<BattleController>.Instance.ExitCinematic();
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        ExecuteEvents.Execute<IRevive>(hero.MyGameObject, null, (x, y) => x.Revive(revivePercentage));
        SingleInstance<BattleController>.Instance.Ship.SpawnReviveBlast();
        ExecuteEvents.Execute<IInvulnerable>(hero.MyGameObject, null, (x, y) => x.EnterInvulnerable(duration));
    }

    public override bool runBooster()
    {
        wasPurchased = isPurchased;

        Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;

        // The coroutine runs on the current player's component, so it depends on that object
        // staying active. The invulnerability lasts 5 seconds.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.StartCoroutine(InvulnerableCoroutine(hero, 5f));

        return true;
    }

    public override bool purchase()
    {
        // In offline mode this returns true without changing any state or subscribing.
        if (Singleton<GlobalGameController>.Instance.offlineMode) return true;

        isPurchased = true;

        if (Price > 0)
        {
        }

        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.purchasedPrebattleRevive = true;

        if (delegateOnItemPurchased != null)
        {
            delegateOnItemPurchased(this);
        }

        // Subscribes only the crit-chance setup. runBooster is not called from here.
        BattleController.OnBattleBegan += BattleController_OnBattleBegan;

        return true;
    }
    
    /// <summary>
    /// Modifiers are removed from the heroes who are in the sequence at the time of reset.
    /// </summary>
    public override bool reset()
    {
        var heroes = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros;
        foreach (var h in heroes)
        {
            removeModifier(h);
        }

        DamagableZombieLogic.BeforeZombieDamaged -= DamagableZombieLogic_BeforeZombieDamaged;

        BattleController.OnBattleBegan -= BattleController_OnBattleBegan;

        isPurchased = false;
        isSelected = false;
        return true;
    }
}

/// <summary>
/// Spawns an allied ranger on the ship's right slot when the battle begins. Its attack is scaled
/// from the party's attack, and it is activated when stage 0 starts.
/// </summary>
[System.Serializable]
public class PrebattleItemMercenary : PrebattleItem
{
    [ExposeProperty(inspectorOnly = true, customName = "..mercenary")]
    private HumanLogic humanLogic = null;

    /// <summary>
    /// A single modifier instance is shared by Attack and ElementAttack, and its value is
    /// recomputed on each runBooster.
    /// </summary>
    AttributeModifier atkModifier;
    private const float atkBuffMultiplier = 0.3f;
    private const int atkBuffMax = 50;

    public PrebattleItemMercenary()
    {
        atkModifier = new AttributeModifier(0, AttributeModifierAlgorithmType.Addition);
    }

    public override bool IsPurchasedOnce
    {
        get
        {
            return Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.purchasedPrebattleMercenary;
        }
    }

    public override bool isUnlocked
    {
        get
        {
            return true;
        }
    }

    public override bool runBooster()
    {
        wasPurchased = isPurchased;

        int level = 1;
        // Elite and solo difficulties spawn a level 2 ranger. Every other difficulty spawns level
        // 1.
        if (SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.elite || SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.solo)
        {
            level = 2;
        }

        GameObject ranger = Singleton<ZombiePool>.Instance.Spawn("HumanRanger", SingleInstance<BattleController>.Instance.Ship.viceHeroStandPoint.position, Quaternion.Euler(0, 180f, 0), SingleInstance<BattleController>.Instance.Ship.viceHeroStandPoint, 1.0f, level, ElementType.None);
        
        ranger.transform.localScale = Vector3.one * 80f;

        humanLogic = ranger.GetComponent<HumanLogic>();
        // Adds an Equal-type Health modifier with value 30. isOnShip is set on the ranger.
        humanLogic.GetClassInstance().GetAttribute(CharacterAttributeName.Health).AddModifier(new AttributeModifier(30f, AttributeModifierAlgorithmType.Equal));
        humanLogic.isOnShip = true;


        // Marks the ship's right slot as taken by this ranger.
        SingleInstance<BattleController>.Instance.Ship.RightSlotOccupier = ranger;
        SingleInstance<BattleController>.Instance.Ship.IsRightSlotOccupied = true;

        // The bonus is the integer average of the heroes' attack, times 0.3, capped at 50. For
        // attacks of 100 and 141 the sum is 241, which divides to 120, giving 36. Max(1, count)
        // avoids dividing by zero, so an empty party gives 0.
        int sum = 0;
        for (int i = 0; i < player.heroSequence.heros.Count; i++)
        {
            sum += player.heroSequence.heros[i].GetAttribute(CharacterAttributeName.Attack).CurrentIntValue;
        }

        sum /= Mathf.Max(1,player.heroSequence.heros.Count);

        atkModifier.value = Mathf.Min(sum * atkBuffMultiplier , atkBuffMax);

        humanLogic.GetClassInstance().GetAttribute(CharacterAttributeName.Attack).AddModifier(atkModifier);
        humanLogic.GetClassInstance().GetAttribute(CharacterAttributeName.ElementAttack).AddModifier(atkModifier);

        return true;
    }

    /// <summary>
    /// Unlike the revive item, this does not check offline mode.
    /// </summary>
    public override bool purchase()
    {
        isPurchased = true;

        BattleController.OnBattleBegan += BattleController_OnBattleBegan;
        BattleController.OnStageStart += BattleController_OnStageStart;

        if (Price > 0)
        {
        }

        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.purchasedPrebattleMercenary = true;

        if (delegateOnItemPurchased != null)
        {
            delegateOnItemPurchased(this);
        }
        return true;
    }

    /// <summary>
    /// Only stage 0 activates the ranger, and only if OnBattleBegan already spawned it. Any stage
    /// then calls reset, which unsubscribes both handlers, so this runs once per purchase.
    /// </summary>
    public void BattleController_OnStageStart(int stage)
    {
        if (stage == 0 && humanLogic != null)
        {
            humanLogic.ActivateAll();
        }

        reset();
    }

    void BattleController_OnBattleBegan()
    {
        runBooster();
    }

    public override bool reset()
    {
        humanLogic = null;
        isPurchased = false;
        isSelected = false;

        BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
        BattleController.OnStageStart -= BattleController_OnStageStart;

        return true;
    }
}



/// <summary>
/// Grants energy at the start of the battle, then keeps dropping single energy pickups above the
/// main ball every few seconds.
/// </summary>
[System.Serializable]
public class PrebattleItemEnergy : PrebattleItem
{
    [ExposeProperty(inspectorOnly = true, customName = "..amount")]
    public int amount = 50;

    [ExposeProperty(inspectorOnly = true, customName = "..multiplier")]
    public float multiplier = 1.1f;

    /// <summary>
    /// The prefab is loaded in runBooster, before the coroutine starts.
    /// </summary>
    const string energyItem_prefabPath = "Prefabs/Items/collective_energy";
    GameObject energyItem_prefab = null;

    private const int regenEnergyInterval = 2;
    private const int regenEnergyAmount = 1;

    public PrebattleItemEnergy()
    {

    }

    public override bool IsPurchasedOnce
    {
        get
        {
            return Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.purchasedPrebattleEnergy;
        }
    }

    public override void Init()
    {
        base.Init();

        string key = string.Empty;
        if (customDataDictionary.TryGetValue("Amount", out key))
        {
            // This uses the current culture. If the number fails to parse, amount becomes 0.
            int.TryParse(key, out amount);
        }
    }

    /// <summary>
    /// The text is formatted with {0} as amount and {1} as the interval in seconds, and falls back
    /// in the same way as the other descriptions.
    /// </summary>
    public override string GetDescription
    {
        get
        {
            string key = string.Empty;
            string result;
            if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(ItemId + "_d", out key))
            {
                try
                {
                    result = string.Format(key, amount, regenEnergyInterval);
                }
                catch (FormatException)
                {
                    result = key;
                }
                return result;
            }
            return Description;
        }

    }

    public override bool isUnlocked
    {
        get
        {
            return true;
        }
    }

    public override bool runBooster()
    {
        wasPurchased = isPurchased;

        Singleton<GlobalGameController>.Instance.CurrentPlayer.AddEnergy(amount);

        energyItem_prefab = Resources.Load<GameObject>(energyItem_prefabPath);
        // The coroutine runs on BattleController, so it keeps going after reset and ends with the
        // battle or when the controller is destroyed.
        SingleInstance<BattleController>.Instance.StartCoroutine(MainCoroutine(SingleInstance<BattleController>.Instance));

        return true;
    }

    IEnumerator MainCoroutine(BattleController battleController)
    {
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        // Nothing is dropped while the battle is still initializing.
        yield return new WaitUntil(() => { return battleController.CurrentBattleState != BattleController.State.initializing; });
        // WaitForSeconds uses scaled time, so slow motion stretches the two-second gap. The one
        // instance is reused for every tick.
        WaitForSeconds waitForNextTick = new WaitForSeconds(regenEnergyInterval);
        while (battleController != null && battleController.CurrentBattleState != BattleController.State.battleOver)
        {
            yield return waitForNextTick;

            Vector3 spawnPosition = Vector3.zero;

            // A drop needs all of these: energy items not disabled, a main ball that exists and is
            // active and on the ground, and the tutorial energy flag set.
            if (battleController.disableEnergyItem == false && battleController.MainBall != null
                && player.currentSave.tutorialData.energy
                && battleController.MainBall.gameObject.activeSelf && battleController.MainBall.GetComponent<PinballPhysicalLogic>().IsOnGround)
            {
                spawnPosition = battleController.MainBall.transform.position;
                // The pickup appears one unit above the ball and is given regenEnergyAmount, which
                // is 1.
                spawnPosition.y = spawnPosition.y + 1f;

                GameObject itemObject = battleController.gameObjectPool.Spawn(energyItem_prefab, spawnPosition);
                if (itemObject != null)
                {
                    itemObject.GetComponent<IDroppable>().OnDrop(regenEnergyAmount);
                }
            }
        }
    }

    public override bool purchase()
    {
        isPurchased = true;

        if (Price > 0)
        {
        }

        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.purchasedPrebattleEnergy = true;

        BattleController.OnBattleBegan += BattleController_OnBattleBegan;

        if (delegateOnItemPurchased != null)
        {
            delegateOnItemPurchased(this);
        }
        return true;
    }
	
    /// <summary>
    /// Resetting right after running makes the purchase apply to one battle only.
    /// </summary>
    private void BattleController_OnBattleBegan()
    {
        runBooster();
        reset();
    }

    public override bool reset()
    {
        isPurchased = false;
        isSelected = false;
        BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
        return true;
    }
}

/// <summary>
/// Sets every zombie that activates on fire with a burn that does not stack. Non-boss zombies burn
/// for a share of their maximum health.
/// </summary>
[System.Serializable]
public class PrebattleItemFirePotion : PrebattleItem
{

    BattleEffect.BasicParam burnEffectParam;
    const float burnEffectDuration = 6.5f;

    const float damageToHealthPercentage_Min = 0.075f;
    const float damageToHealthPercentage_Max = 0.08f;

    public PrebattleItemFirePotion()
    {
        
    }

    /// <summary>
    /// Every burn created by this item uses these settings: 6.5 seconds, degree 1, infected.
    /// </summary>
    public override void Init()
    {
        base.Init();
        burnEffectParam.duration = burnEffectDuration;
        burnEffectParam.initDegree = 1.0f;
        burnEffectParam.isInfected = true;
    }    

    /// <summary>
    /// OnBattleBegan reaches the base runBooster, which only returns false. The zombie hook does
    /// the work, from purchase until reset, across any number of battles.
    /// </summary>
    public override bool purchase()
    {
        isPurchased = true;
        
        BattleController.OnBattleBegan += BattleController_OnBattleBegan;
        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;

        if (delegateOnItemPurchased != null)
        {
            delegateOnItemPurchased(this);
        }
        return true;
    }

    public override bool isUnlocked
    {
        get
        {
            return true;
        }
    }


    public override bool reset()
    {
        isPurchased = false;
        isSelected = false;

        BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
        return true;
    }

    void BattleController_OnBattleBegan()
    {
        runBooster();
    }

    /// <summary>
    /// Zombies without IEffectable are skipped. The burn is drawn from the effect pool and credited
    /// to the current hero.
    /// </summary>
    void ZombieLogic_OnZombieActivated(ZombieLogic zombie)
    {
        IEffectable effectable = zombie.GetComponent<IEffectable>();
        if (effectable != null)
        {
            BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.burn, burnEffectParam, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);

            // The cast requires that the pool returns a BattleEffectBurn for the burn name.
            BattleEffectBurn burnEffect = (BattleEffectBurn)effect;
            burnEffect.IsStackable = false;
            // We don't want it to kill the boss, though
            IHealth health = zombie.GetComponent<IHealth>();
            if (health != null && zombie.isBoss == false)
            {
                // The damage range is 7.5% to 8% of MaxHP, rounded. With MaxHP 1000 it is 75 to
                // 80. Bosses keep the burn's own range.
                int damageMin = Mathf.RoundToInt(health.MaxHP * damageToHealthPercentage_Min);
                int damageMax = Mathf.RoundToInt(health.MaxHP * damageToHealthPercentage_Max);

                burnEffect.SetDamageRange(damageMin, damageMax);
            }

            

            effectable.Add(effect, true);
        }
    }
}

/// <summary>
/// Sets a static damage bonus of 50 while purchased. Other code reads damageBonus, and spawnFX
/// plays the hit effect.
/// </summary>
[System.Serializable]
public class PrebattleItemAttackBuff : PrebattleItem
{
    public static int damageBonus = 0;
    const int baseDamage = 50;

    const string PREFAB_PATH = "Prefabs/Particles/Particle_HitEnhanced";
    /// <summary>
    /// The effect is static, so it is loaded on the first Init of any instance and shared by all of
    /// them.
    /// </summary>
    public static GameObject fx_crit = null;

    public PrebattleItemAttackBuff()
    {

    }

    public override bool IsPurchasedOnce
    {
        get
        {
            return true; 
        }
    }

    public override bool isUnlocked
    {
        get
        {
            return true;
        }
    }

    public override void Init()
    {
        base.Init();
        if (fx_crit == null)
        {
            fx_crit = Resources.Load<GameObject>(PREFAB_PATH);
        }
    }

    /// <summary>
    /// The effect appears at half the object's scaled height, with no rotation.
    /// </summary>
    public static void spawnFX(GameObject obj)
    {
        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(
            PrebattleItemAttackBuff.fx_crit,
            obj.transform.position + Vector3.up * obj.transform.localScale.y / 2,
            Quaternion.identity);
    }

    /// <summary>
    /// The text is formatted with {0} as the base damage of 50.
    /// </summary>
    public override string GetDescription
    {
        get
        {
            string key = string.Empty;
            string result;
            if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(ItemId + "_d", out key))
            {
                try
                {
                    result = string.Format(key, baseDamage);
                }
                catch (FormatException)
                {
                    result = key;
                }
                return result;
            }
            return Description;
        }

    }

    public override bool runBooster()
    {
        wasPurchased = isPurchased;
        return true;
        
    }
    
    public override bool purchase()
    {
        // In offline mode this returns without setting the damage bonus.
        if (Singleton<GlobalGameController>.Instance.offlineMode) return true;

        isPurchased = true;

        if (delegateOnItemPurchased != null)
        {
            delegateOnItemPurchased(this);
        }

        damageBonus = baseDamage;

        return true;
    }

    /// <summary>
    /// Setting damageBonus back to 0 removes the bonus for everything that reads it.
    /// </summary>
    public override bool reset()
    {
        damageBonus = 0;
        isPurchased = false;
        isSelected = false;
        return true;
    }
}
