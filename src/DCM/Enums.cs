using System;

//同一文件夹下	Zombie.cs		使用

/// <summary>
/// none is a set bit (1), so zero means no flag at all; ground|air is 6.
/// </summary>
[Flags]
public enum UnitSpaceType 
{
	none = 1 << 0, ground = 1 << 1, air = 1 << 2
}

public enum ConditionLogicType
{
	OR, AND
}

/// <summary>
/// Unity stores enums by integer value, so reordering or inserting members changes saved tutorials.
/// </summary>
[Serializable]
public enum TutorialType 
{ 
    none,
    HeroLevelUp,
    DrinkXPPotion,
    HeroStone,
    UnlockDailyMission,
    UnlockWeeklyMode,
    HeroUpgrade1,
    UnlockZombieGallery,
    PowerupEquip,
    UnlockDailyEvents,
    EliteMode,
    HeroUpgrade2,
    PowerupStone,
    PowerupUpgrade,
    RecruitBear,
    RecruitClown,
    UnlockLabPanel,
    UnlockQuestPanel,
    ThirdFailure,
    UnlockChapter,
    Social1,
    Social2,
    LMTshop,
	SoloMode,
    FirstGatcha,
    SecondGatcha,
    ThirdGatcha,
};

public enum QuestClassification
{
    unknown,

    levelComplete,
    questComplete,

    collect,
    kill,
    fever,
    combo,
    heroDeath,
    research,
    heroSkill,
    battleEffect,

    simpleCounter,

    specialUnique
};

public enum Relation
{
    /// <summary>
    /// weak is -1, none 0 and strong 1, so they order numerically.
    /// </summary>
    none = 0,
    weak = -1,
    strong = 1
}

public enum IdleAnimWay
{
    normal,
    normal_2,
    stupid,
    map
}

public enum WalkAnimWay
{
	/// <summary>
	/// Value 2 is unused; exorcised follows onfire and is 4.
	/// </summary>
	normal = 1,
    onfire = 3,
	exorcised
}

/// <summary>
/// Bits 0-5 are stage kinds; enemyCanAttack is bit 10 (1024) and killEnemy bit 20 (1048576),
/// leaving bits 6-9 and 11-19 unused.
/// </summary>
[Flags]
public enum StageModeMask
{
    general = 1 << 0,
    prop = 1 << 1,
    enemy = 1 << 2,
    mole = 1 << 3,
    tomb = 1 << 4,
    troy = 1 << 5,

    enemyCanAttack = 1 << 10,

    killEnemy = 1 << 20
}

public enum Avatar 
{
    day,
    night,
}

public enum MovieMaskStyle
{
    normal,
    large
}

public enum LevelPointType 
{
	Regular, Hero, Boss, Puzzle ,Special
}

public enum LevelDifficulty
{
	normal, elite, solo
}

public enum LevelEventType
{
    OnLevelStart,
    OnLevelFinished,
    OnPlayerLoseBattle,
    OnPlayerWinBattle,
    OnEnterPhase_2,
    OnStart
}

/// <summary>
/// to show how rough a level is
/// </summary>
public enum LevelRatingDegree
{
	easy, normal, hard, insane
}

public enum LevelChallengeTheme
{
	/// <summary>
	/// Explicit values group themes by tens: tank is 2, combo 12, physic 22; implicit ones follow
	/// the previous value.
	/// </summary>
	none = 0, dps = 1, tank, bullseye = 11, combo , magic = 21, physic, truepinball = 51
}

public enum StarRatingType
{
    DeadTimes,
    Duration,
    DamageTaken,
    Combo,
    BallDrop,
    ZombieKill,
    EliteKill,
    PropBreak
}

public enum StimulationType
{
    None,
    MoveTo,
    Attack,
    Scare
}

public enum LevelMode
{
    adventure,
    survival,
    weekly,
    any
}

public enum SurvivalModeSpecialMode
{
    none,
    barrels,
    plinkoAisles,
    plinkoRandom,
    goblin,
    goldenStatues
}

/// <summary>
/// Items that we allow player to choose to use from pre-battle panel
/// </summary>
public enum PreBattleItems
{
    None,
    EnergyDrink,
    Mercenary,
    AngelsFeather,
    FirePotion,
    StrenghPotion
}

/// <summary>
/// Values follow declaration order from none 0; inserting a member renumbers every later item type.
/// </summary>
public enum ItemType
{
	none,
    gold,   //这里定义的gold要和WebData里的BuffType.Currency对应

    gems,   
    realMoney,  // == money
    questScore,
    dailyScore,         // 对应 Daily mission
    vitality,           // 对应 Energy
    soulStone,          // 对应 CardEXP
    powerupStone,       // 对应 Powerup Exp
    xpPotion,

    survivalTicket,
    weeklyTicket,

    randomHeroStone,    // 对应 wheelEXPType

    randomHeroStone_Owned,
    randomHeroStone_Upgradeable,

    randomPUStone_1_1,      // Basic Common
    randomPUStone_2_2,      // Super Uncommon
    randomPUStone_3_3,      // Mega Rare
    randomPUStone_4_4,      // Ultra Legendary
    randomPUStone_1_2,      // Basic Common || Super Uncommon
    randomPUStone_2_3,      // Super Uncommon || Mega Rare
    randomPUStone_3_4,      // Mega Rare || Ultra Legendary
    randomPUStone_1_3,      // Basic Common || Mega Rare
    randomPUStone_2_4,      // Super Uncommon || Ultra Legendary 
    randomPUStone_1_4,      // Basic Common || Ultra Legendary 

    randomHeroPUStone_1_1,      // Hero && (Basic Common)
    randomHeroPUStone_2_2,      // Hero && (Super Uncommon)
    randomHeroPUStone_3_3,      // Hero && (Mega Rare)
    randomHeroPUStone_4_4,      // Hero && (Ultra Legendary)
    randomHeroPUStone_1_2,      // Hero && (Basic Common || Super Uncommon)
    randomHeroPUStone_2_3,      // Hero && (Super Uncommon || Mega Rare)
    randomHeroPUStone_3_4,      // Hero && (Mega Rare || Ultra Legendary)
    randomHeroPUStone_1_3,      // Hero && (Basic Common || Mega Rare)
    randomHeroPUStone_2_4,      // Hero && (Super Uncommon || Ultra Legendary)
    randomHeroPUStone_1_4,      // Hero && (Basic Common || Ultra Logendary)

    randomOwnedPUStone_1_1,      // Hero && (Basic Common)
    randomOwnedPUStone_2_2,      // Hero && (Super Uncommon)
    randomOwnedPUStone_3_3,      // Hero && (Mega Rare)
    randomOwnedPUStone_4_4,      // Hero && (Ultra Legendary)
    randomOwnedPUStone_1_2,      // Hero && (Basic Common || Super Uncommon)
    randomOwnedPUStone_2_3,      // Hero && (Super Uncommon || Mega Rare)
    randomOwnedPUStone_3_4,      // Hero && (Mega Rare || Ultra Legendary)
    randomOwnedPUStone_1_3,      // Hero && (Basic Common || Mega Rare)
    randomOwnedPUStone_2_4,      // Hero && (Super Uncommon || Ultra Legendary)
    randomOwnedPUStone_1_4,      // Hero && (Basic Common || Ultra Logendary)

    randomUpgradeablePUStone_1_1,      // Hero && (Basic Common)
    randomUpgradeablePUStone_2_2,      // Hero && (Super Uncommon)
    randomUpgradeablePUStone_3_3,      // Hero && (Mega Rare)
    randomUpgradeablePUStone_4_4,      // Hero && (Ultra Legendary)
    randomUpgradeablePUStone_1_2,      // Hero && (Basic Common || Super Uncommon)
    randomUpgradeablePUStone_2_3,      // Hero && (Super Uncommon || Mega Rare)
    randomUpgradeablePUStone_3_4,      // Hero && (Mega Rare || Ultra Legendary)
    randomUpgradeablePUStone_1_3,      // Hero && (Basic Common || Mega Rare)
    randomUpgradeablePUStone_2_4,      // Hero && (Super Uncommon || Ultra Legendary)
    randomUpgradeablePUStone_1_4,      // Hero && (Basic Common || Ultra Logendary)

    randomHeroCharacter_1_1,
    randomHeroCharacter_1_2, 
    randomHeroCharacter_1_3,
    randomHeroCharacter_2_2,
    randomHeroCharacter_2_3,
    randomHeroCharacter_3_3,

    HeroCharacter,
    Powerup,

	badge,
	costume,
	gacha,

	skillDust,
	SuperDust,
    GachaTicket,
}

[Serializable]
public enum XGActivity
{        
    bindphone,
    redeemcode
}

public enum Weather
{
	sunny,
    rainy
}

[Serializable]
public enum VTOption
{
	leg,
	cake,
	bao,
	pizza
}

public enum researchType { 
    prop_well,
    prop_axe,
    prop_crate,
    ship_flipper_default,
    ship_flipper_tentacle,
    ship_flipper_steam,
    ship_launcher_default,
    ship_launcher_cannon,
	prop_crate_explosive,
    prop_poisoncloud,
    prop_bell,
    prop_statue_shield,
    prop_statue_sword,
    prop_teleportbox,
    prop_circustent,
    prop_barrel,
    prop_crate_ice,
    prop_crate_shock,
    prop_surface_oil,
    prop_surface_water,
    prop_elementalobelisk,
    prop_smithfurnace,
	prop_swordtrap,
    prop_zombietower,
    prop_ooze_slow,
    prop_ooze_poison,
    /// <summary>
    /// none is 10000, apart from the other members, which run 0 to 25.
    /// </summary>
    none = 10000
};
public enum researchGroupType {
	prop,
	ship
};
public enum upgradeType
{
	well_chill,
    well_knockdown,
    well_cooldown,
    well_defense,
    well_cluster,
    axe_recharge,
    axe_snare,
    axe_knockdown,
    axe_spin,
    axe_damage,
    crate_gold,
    crate_zombieResist,
    crate_reflectDamage,
    crate_absorbElement,
    crate_splinters,
    ship_flipper_default_none,
    ship_flipper_reinforced,
    ship_flipper_spiked,
    well_proj,
    axe_speed,
    crate_drop,
    ship_flipper_execution,
    ship_fipper_damage,
    ship_ballista_impact,
    ship_ballista_retrieval,
    crate_explosive_fire,
	crate_explosive_damage,
    poisoncloud_movementspeed,
    poisoncloud_durationdamage,
    bell_giantbell,
    bell_health,
    statue_shield_freeze,
    statue_shield_duration,
    statue_sword_instantkill,
    statue_sword_damage,
    teleportbox_shock,
    teleportbox_energycoins,
    circustent_ballamount,
    circustent_energy,
    barrel_gold,
    barrel_explosion,
    crate_ice_duration,
    crate_ice_damage,
    crate_shock_defensereduction,
    crate_shock_damage,
    surface_oil_damage,
    surface_oil_slow,
    surface_water_slippercentdamage,
    surface_water_defensereduction,
    elementalobelisk_cd,
    elementalobelisk_projectile,
    smithfurnace_impactdamage,
    smithfurnace_burnduration,
    swordtrap_damage,
    swordtrap_knockdown,
    zombietower_decreasehp,
    zombietower_poisonduration,
    ooze_slow_effect,
    ooze_slow_duration,
    ooze_poison_duration,
    axe_count
};
public enum globalMultiplier { 
	/// <summary>
	/// Starts at 0 explicitly; members run 0 to 6 in order.
	/// </summary>
	CoinDropRate = 0,
	GemDropRate,
	HeroUpgradeBonus,
	XPGainBonus,
	ItemDropChance,
	ItemDropAmount,
	XPPotionDropAmount
};
public enum LevelStatus
{
	locked,
	/// <summary>
	/// locked is 0, so a default LevelStatus reads as locked.
	/// </summary>
	justUnlocked,
	hasFinished,
	unFinished
}

public enum UseHeroMode
{
    canUseAllUnlockedHeros,
    canUseUnlockedHeroGradually,
    canUseAllHeros
}
/// <summary>
/// None is 0; GlobalData preloads the UI genre before static initialisation.
/// </summary>
public enum PrefabsGenre 
{
	None,
	Zombies,
	Prop,
	General,
	Items,
    Particles,
	UI,
	Hero,
	BASE
};

public enum Language
{
	enUS,
	zhCN ,
	ptPT,
	th,
	de,
	zhTW,
	ru,
	fr,
    ja,
	es,
    /// <summary>
    /// jaJPMachine is 100 and deMachine 101; StressTest is 1000 and TemplateTest 1001, apart from
    /// the first ten members, 0 to 9.
    /// </summary>
    jaJPMachine = 100,
    deMachine,

    StressTest = 1000,
    TemplateTest
}

public enum ShipItemSlot
{
    /// <summary>
    /// none is -1 so left and right are 0 and 1.
    /// </summary>
    none = -1,
    left,
    right
}

/// <summary>
/// whichever is 0, so an unset LeftRight means whichever.
/// </summary>
[Serializable]
public enum LeftRight
{
    whichever, left, right
}

public enum VitalityMultiplierStatus
{
    /// <summary>
    /// unknown is -1 and available 0, so default(VitalityMultiplierStatus) is available, not
    /// unknown.
    /// </summary>
    unknown = -1,

    available = 0, 
    notVIP = 1,
    notCollectAllStarsAndWings = 2,
    notAdventureMode = 3,
    notEliteDifficulty = 4
}

public enum UIMappingMode
{
    None,
    HeroIcon,
    Engergy
}

public enum FlipperState
{
    ACTIVE,
	INACTIVE
};

public enum StaffTypes
{
	normal,
	fire,
	ice
}

public enum BlackBarStatus
{
    up, down
}

public enum PinballAttributeName 
{ 
    Radius, Density, MaxSpeed
};


/// <summary>
/// none is 0, so a fresh RequestStatus field starts at none.
/// </summary>
internal enum RequestStatus
{
    none, trying, success, fail, noRequest
}

namespace DCM
{
    /// <summary>
    /// ToString() yields the member name, for example "_MainTex", so renaming a member changes that
    /// string.
    /// </summary>
    [Serializable]
    public enum CommonShaderProperties
    {
        _MainTex,
        _BumpMap,
        _Cube,
        _DecalTex,
        _Detail,
        _ParallaxMap,
        Other
    }
}

namespace DigitalOpus.MB.Core
{
    public enum MB2_OutputOptions
    {         
        bakeIntoSceneObject,
        bakeMeshAssetsInPlace,
        /// <summary>
        /// Bake into a single new asset containing all meshes.  Valid only when baking a single mesh (not for multiple materials)
        /// </summary>
        bakeIntoPrefab,     
    }

    public enum MB2_PackingAlgorithmEnum
    {
        UnitysPackTextures,
        MeshBakerTexturePacker,
        MeshBakerTexturePacker_Fast,
    }

    /// <summary>
    /// Values run from none 0 to trace 5 in declaration order, so levels compare numerically.
    /// </summary>
    public enum MB2_LogLevel
    {
        none,
        error,
        warn,
        info,
        debug,
        trace
    }

    public enum MB2_ValidationLevel
    {
        none,
        quick,     //doesn't check meshes convex for runtime bakes because that is slow
        robust,    //checks meshes come from asset database...      
    }

    public enum MB2_LightmapOptions
    {
        preserve_current_lightmapping,
        ignore_UV2,
        copy_UV2_unchanged,
        generate_new_UV2_layout,    //not really possible without some form of UV unwrapper
    }
}
