/*
 * Builds a level challenge from its LevelChallengeData and gives every kind of challenge the same
 * surface. GetChallengeInstance picks the concrete class for data.type in Create, then
 * SetCondition copies the level and mode and looks up the challenge's text. Subclasses supply the
 * condition text, the progress text and the start and stop of tracking. The base keeps the shared
 * state, which Succeed and Fail set and GetProgress reads. PopupProgressUI shows the progress text
 * over the battle, and ShowResult puts a result item on a panel and hands it this challenge
 * together with the current level point data.
 */
using UnityEngine;

/// <summary>
/// Base of the level challenges and level mods. A challenge is made from its LevelChallengeData by
/// GetChallengeInstance, tracks the battle between StartTracking and StopTracking and ends in
/// success or failure.
/// </summary>
public abstract class LevelChallenge : ScriptableObject
{
    /// <summary>
    /// Create maps every value here to its own class except battleTime, which yields null.
    /// SetCondition and ChallengeName both use the value's name, so renaming a value changes which
    /// text entry is found and what name shows when no text exists.
    /// </summary>
    public enum Type
    {
        battleTime,
        acceleration,
        antimage,
        attackOfTitan,
        banHero,
        banSkill,
        bloodMagic,
        bouncyBall,
        bullsEyeAmount,
        bullseyeDamageOnly,
        bullseyeToEnergy,
        bullseyeToReloadCooldown,
        butterFinger,
        cloneWars,
        comboDamageAugment,
        comboToEnergy,
        comboToReloadCooldown,
        counterAttack,
        counterAttackAugment,
        deathrattleooze,
        directHitAugment,
        directHitNerf,
        dropBallDamageAugment,
        effectImmunity,
        antiFire,
        antiWater,
        antiElectricity,
        antiNature,
        weakFire,
        weakWater,
        weakElectricity,
        weakNature,
        elementalRelationAugment,
        emptyShell,
        energySucker,
        expensiveFlippers,
        extraCombo,
        giantBall,
        gyroScope,
        heavyZombie,
        heroPowerNum,
        heroSufferDot,
        immortal,
        invertFlipper,
        killBoyWhileJumping,
        killEliteShieldZombieByFlipper,
        killRangedZombieBeforeItAttacks,
        killShieldZombieWithNoShield,
        killTombWithinTime,
        killZombieBySpecificNamedObject,
        killZombieInBattleEffect,
        killZombieWhenFallDown,
        killZombieWhenInAir,
        killZombieWithinTime,
        lowCrit,
        minCombo,
        moreBoy,
        moreRanger,
        noBullsEye,
        noFlipperAimLine,
        noHeal,
        noHumanDie,
        noTroySelfExplode,
        onePunchMan,
        oozeIncubator,
        performElementalStrongAttack,
        propBroke,
        protectAllBells,
        protectedZombie,
        rainyEffectAugmentDot,
        retrieveBallTimes,
        sensitive,
        skillManaCostGrowth,
        spawnBombOnZombieDeath,
        superBallista,
        superRanger,
        tank,
        timeScale,
        truePinball,
        villagerDefense,
        zombieAttackFaster,
        zombieAttackPowerAugment,
        zombieLifeRegenerate,
        zombieMoreDefense,
        zombieMoveFaster,
        zombieNearShip,
        zombieVenomAttack,
    }

    /// <summary>
    /// A new instance starts at notStarted; Succeed and Fail move it to success and failed, and the
    /// base GetProgress treats success alone as a full bar.
    /// </summary>
    public enum State
    {
        notStarted,
        idle,
        inactive,
        running,
        success,
        failed,
        completedOnce,
    }

    /// <summary>
    /// Neither Create nor the base SetCondition assigns this from data.type; its name keys the text
    /// lookup and is the fallback for ChallengeName.
    /// </summary>
    public Type type;
    public State state = State.notStarted;
    /// <summary>
    /// 0 for a normal challenge, 1 for a super (hard) one.
    /// </summary>
    public int level;
    /// <summary>
    /// Stays any until SetCondition copies data.levelMode into it.
    /// </summary>
    public LevelMode levelMode = LevelMode.any;
    /// <summary>
    /// A challenge that counts down to failure shows no progress bar.
    /// </summary>
    public bool negativeProgress;

    /// <summary>
    /// Text entry for this type found in SetCondition; null when the database has no challenge list
    /// or no entry with the type's name.
    /// </summary>
    protected TextDatabase.ChallengeTextData m_textData;

    /// <summary>
    /// Read from the text database on every access rather than stored, so each call returns
    /// whatever the database holds at that moment.
    /// </summary>
    protected string generalText_Running { get { return Singleton<TextDatabase>.Instance.uielementData.ongoing; } }
    protected string generalText_Success { get { return Singleton<TextDatabase>.Instance.uielementData.success; } }
    protected string generalText_Failed { get { return Singleton<TextDatabase>.Instance.uielementData.failed; } }

    public string ChallengeName
    {
        // Example: with no text entry, a challenge whose type is acceleration is named
        // "acceleration".
        get { return m_textData != null ? m_textData.name : type.ToString(); }
    }

    /// <summary>
    /// Makes the challenge of data.type and sets its condition; null for a type with no challenge
    /// or a condition that could not be set.
    /// </summary>
    public static LevelChallenge GetChallengeInstance(LevelChallengeData data)
    {
        // Create returns a fresh object on each call, so no two level challenges share state.
        // SetCondition runs on that object before the caller sees it, and the short-circuit skips
        // it when Create gave null. A false result from SetCondition makes this return null, so
        // the caller gets either a configured challenge or null.
        LevelChallenge instance = Create(data.type);
        if (instance == null || !instance.SetCondition(data))
        {
            return null;
        }
        return instance;
    }

    static LevelChallenge Create(Type type)
    {
        // ScriptableObject.CreateInstance builds an in-memory object of the subclass, not a saved
        // asset.
        switch (type)
        {
            case Type.acceleration: return CreateInstance<LevelChallengeAcceleration>();
            case Type.antimage: return CreateInstance<LevelChallengeAntiMage>();
            case Type.attackOfTitan: return CreateInstance<LevelChallengeAttackOfTitan>();
            case Type.banHero: return CreateInstance<LevelChallengeBanHero>();
            case Type.banSkill: return CreateInstance<LevelChallengeBanSkill>();
            case Type.bloodMagic: return CreateInstance<LevelChallengeBloodMagic>();
            case Type.bouncyBall: return CreateInstance<LevelChallengeBouncyBall>();
            case Type.bullsEyeAmount: return CreateInstance<LevelChallengeBullsEyeAmount>();
            case Type.bullseyeDamageOnly: return CreateInstance<LevelChallengeBullseyeDamageOnly>();
            case Type.bullseyeToEnergy: return CreateInstance<LevelChallengeBullseyeToEnergy>();
            case Type.bullseyeToReloadCooldown: return CreateInstance<LevelChallengeBullseyeToReloadCooldown>();
            case Type.butterFinger: return CreateInstance<LevelChallengeButterFinger>();
            case Type.cloneWars: return CreateInstance<LevelChallengeCloneWars>();
            case Type.comboDamageAugment: return CreateInstance<LevelChallengeComboDamageAugment>();
            case Type.comboToEnergy: return CreateInstance<LevelChallengeComboToEnergy>();
            case Type.comboToReloadCooldown: return CreateInstance<LevelChallengeComboToReloadCooldown>();
            case Type.counterAttack: return CreateInstance<LevelChallengeCounterAttack>();
            case Type.counterAttackAugment: return CreateInstance<LevelChallengeCounterAttackAugment>();
            case Type.deathrattleooze: return CreateInstance<LevelChallengeDeathRattleOoze>();
            case Type.directHitAugment: return CreateInstance<LevelChallengeDirectHitAugment>();
            case Type.directHitNerf: return CreateInstance<LevelChallengeDirectHitNerf>();
            case Type.dropBallDamageAugment: return CreateInstance<LevelChallengeDropballDamageAugment>();
            case Type.effectImmunity: return CreateInstance<LevelChallengeEffectImmunity>();
            case Type.antiFire: return CreateInstance<LevelChallengeAntiFire>();
            case Type.antiWater: return CreateInstance<LevelChallengeAntiWater>();
            case Type.antiElectricity: return CreateInstance<LevelChallengeAntiElectricity>();
            case Type.antiNature: return CreateInstance<LevelChallengeAntiNature>();
            case Type.weakFire: return CreateInstance<LevelChallengeWeakFire>();
            case Type.weakWater: return CreateInstance<LevelChallengeWeakWater>();
            case Type.weakElectricity: return CreateInstance<LevelChallengeWeakElectricity>();
            case Type.weakNature: return CreateInstance<LevelChallengeWeakNature>();
            case Type.elementalRelationAugment: return CreateInstance<LevelChallengeElementalRelationAugment>();
            case Type.emptyShell: return CreateInstance<LevelChallengeEmptyShell>();
            case Type.energySucker: return CreateInstance<LevelChallengeEnergySucker>();
            case Type.expensiveFlippers: return CreateInstance<LevelChallengeExpensiveFlippers>();
            case Type.extraCombo: return CreateInstance<LevelChallengeExtraCombo>();
            case Type.giantBall: return CreateInstance<LevelChallengeGiantBall>();
            case Type.gyroScope: return CreateInstance<LevelChallengeGyroScope>();
            case Type.heavyZombie: return CreateInstance<LevelChallengeHeavyZombie>();
            case Type.heroPowerNum: return CreateInstance<LevelChallengeHeroPowerNum>();
            case Type.heroSufferDot: return CreateInstance<LevelChallengeHeroSufferDot>();
            case Type.immortal: return CreateInstance<LevelChallengeImmortal>();
            case Type.invertFlipper: return CreateInstance<LevelChallengeInvertFlipper>();
            case Type.killBoyWhileJumping: return CreateInstance<LevelChallengeKillBoyWhileJumping>();
            case Type.killEliteShieldZombieByFlipper: return CreateInstance<LevelChallengeKillEliteShieldZombieByFlipper>();
            case Type.killRangedZombieBeforeItAttacks: return CreateInstance<LevelChallengeKillRangedZombieBeforeItAttacks>();
            case Type.killShieldZombieWithNoShield: return CreateInstance<LevelChallengeKillShieldZombieWithNoShield>();
            case Type.killTombWithinTime: return CreateInstance<LevelChallengeKillTombWithinTime>();
            case Type.killZombieBySpecificNamedObject: return CreateInstance<LevelChallengeKillZombieBySpecificNamedObject>();
            case Type.killZombieInBattleEffect: return CreateInstance<LevelChallengeKillZombieInBattleEffect>();
            case Type.killZombieWhenFallDown: return CreateInstance<LevelChallengeKillZombieWhenFallDown>();
            case Type.killZombieWhenInAir: return CreateInstance<LevelChallengeKillZombieWhenInAir>();
            case Type.killZombieWithinTime: return CreateInstance<LevelChallengeKillZombieWithinTime>();
            case Type.lowCrit: return CreateInstance<LevelChallengeLowCrit>();
            case Type.minCombo: return CreateInstance<LevelChallengeMinCombo>();
            case Type.moreBoy: return CreateInstance<LevelChallengeMoreBoy>();
            case Type.moreRanger: return CreateInstance<LevelChallengeMoreRanger>();
            case Type.noBullsEye: return CreateInstance<LevelChallengeNoBullseye>();
            case Type.noFlipperAimLine: return CreateInstance<LevelChallengeNoFlipperAimLine>();
            case Type.noHeal: return CreateInstance<LevelChallengeNoHeal>();
            case Type.noHumanDie: return CreateInstance<LevelChallengeNoHumanDie>();
            case Type.noTroySelfExplode: return CreateInstance<LevelChallengeNoTroySelfExplode>();
            case Type.onePunchMan: return CreateInstance<LevelChallengeOnePunchMan>();
            case Type.oozeIncubator: return CreateInstance<LevelChallengeOozeIncubator>();
            case Type.performElementalStrongAttack: return CreateInstance<LevelChallengePerformElementalStrongAttack>();
            case Type.propBroke: return CreateInstance<LevelChallengePropBroke>();
            case Type.protectAllBells: return CreateInstance<LevelChallengeProtectAllBells>();
            case Type.protectedZombie: return CreateInstance<LevelChallengeProtectedZombie>();
            case Type.rainyEffectAugmentDot: return CreateInstance<LevelChallengeRainyEffectAugmentDot>();
            case Type.retrieveBallTimes: return CreateInstance<LevelChallengeRetrieveBallTimes>();
            case Type.sensitive: return CreateInstance<LevelChallengeSensitive>();
            case Type.skillManaCostGrowth: return CreateInstance<LevelChallengeSkillManaCostGrowth>();
            case Type.spawnBombOnZombieDeath: return CreateInstance<LevelChallengeSpawnBombOnZombieDeath>();
            case Type.superBallista: return CreateInstance<LevelChallengeSuperBallista>();
            case Type.superRanger: return CreateInstance<LevelChallengeSuperRanger>();
            case Type.tank: return CreateInstance<LevelChallengeTank>();
            case Type.timeScale: return CreateInstance<LevelChallengeTimeScale>();
            case Type.truePinball: return CreateInstance<LevelChallengeTruePinball>();
            case Type.villagerDefense: return CreateInstance<LevelChallengeVillagerDefense>();
            case Type.zombieAttackFaster: return CreateInstance<LevelChallengeZombieAttackFaster>();
            case Type.zombieAttackPowerAugment: return CreateInstance<LevelChallengeZombieAttackPowerAugment>();
            case Type.zombieLifeRegenerate: return CreateInstance<LevelChallengeZombieLifeRegenerate>();
            case Type.zombieMoreDefense: return CreateInstance<LevelChallengeZombieMoreDefense>();
            case Type.zombieMoveFaster: return CreateInstance<LevelChallengeZombieMoveFaster>();
            case Type.zombieNearShip: return CreateInstance<LevelChallengeZombieNearShip>();
            case Type.zombieVenomAttack: return CreateInstance<LevelChallengeZombieVenomAttack>();
        }
        // Reached for battleTime and for any integer cast to Type that names no value;
        // GetChallengeInstance then returns null without calling SetCondition.
        return null;
    }

    /// <summary>
    /// Takes the level, the mode and the text of the challenge from its data; subclasses read their
    /// parameters and return false when the data is unusable.
    /// </summary>
    public virtual bool SetCondition(LevelChallengeData data)
    {
        // Taken as given, with no range check against the 0 or 1 the level field documents.
        level = data.level;
        levelMode = data.levelMode;
        // Cleared first so that calling SetCondition again on the same object, when the database
        // has no list, does not keep the previous entry.
        m_textData = null;
        var texts = Singleton<TextDatabase>.Instance.uielementData.challenges;
        if (texts != null)
        {
            // Compares each entry's type string with this object's type name, for example
            // "antiFire"; Find yields the first entry that matches, or null if none does.
            m_textData = texts.Find(x => x.type == type.ToString());
        }
        // The base accepts any data; returning false to reject it is left to overrides.
        return true;
    }

    public abstract string GetCondition();

    public abstract void StartTracking();

    public abstract void StopTracking();

    public abstract string GetProgressInfo();

    protected abstract bool CheckResult();

    /// <summary>
    /// Fill of the progress bar, from 0 to 1.
    /// </summary>
    public virtual float GetProgress()
    {
        // The base gives 1 for success and 0 for every other state, failed included: a failed
        // challenge shows an empty bar and a succeeded one a full bar. Subclasses that track
        // partial progress override this.
        return state == State.success ? 1f : 0f;
    }

    public void Succeed()
    {
        // The current state is not checked, so a later Fail overwrites an earlier success, and the
        // reverse.
        state = State.success;
    }

    public void Fail()
    {
        state = State.failed;
    }

    /// <summary>
    /// Pops the progress text up on the battle screen in the given colour.
    /// </summary>
    protected void PopupProgressUI(Color color)
    {
        // An override of GetProgressInfo that returns null or empty text suppresses the popup
        // entirely.
        string info = GetProgressInfo();
        if (string.IsNullOrEmpty(info))
        {
            return;
        }
        PinballUtility utility = SingleInstance<PinballUtility>.Instance;
        // Places the text at the fixed screen ratio (0.5, 0.7), in the utility's default font size
        // and the colour the caller passed.
        utility.PopupIndicatorByScreenRatio(0.5f, 0.7f, info, utility.defaultFontSize, false, color, 0f);
    }

    /// <summary>
    /// Puts the result item under the panel of the result page and shows this challenge on it.
    /// </summary>
    public void ShowResult(GameObject item, Transform panel)
    {
        // Passing false to SetParent keeps the item's local position, rotation and scale relative
        // to the new parent instead of preserving its world pose. localScale is then forced to one
        // in case the item arrived scaled.
        item.transform.SetParent(panel, false);
        item.transform.localScale = Vector3.one;
        // GetComponent returns null when the item lacks UI_PreAndPostBattleChallengeItem, and the
        // call then throws. The objective is set with whatever level point data
        // GlobalGameController holds at this moment.
        item.GetComponent<UI_PreAndPostBattleChallengeItem>().SetObjective(this, Singleton<GlobalGameController>.Instance.currentLevelPointData);
    }
}
