/*
 * Checks the game's combat rules on live Unity objects: ball and bomb hits, the damage calculator,
 * health and healing, attribute modifiers, battle effects, shields, combos, skills and the zombie
 * pool. The abstract CombatTest builds one battle, stage and fire hero in its constructor. Its
 * helpers build zombies and balls in the order the game's pools use, and report a collision by
 * sending OnTriggerEnter by hand. Each derived class then calls real component methods, advances
 * time with EngineLoop frames, and reads health, combo counts, effect lists and attribute values.
 * Several cases undo static event subscriptions or the frame rate in finally blocks so later cases
 * do not inherit them.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// A battle as the combat rules need it: the battle controller with its combo manager and object
/// pool, one stage, the camera shake the hero's damage uses, and a player whose current hero is
/// built from hero data. Zombies are built from zombie data with the components a zombie prefab
/// carries for taking hits (collider, rigidbody, damage logic, battle effects). Damage numbers
/// are UI and stay off. Ball-hit tests keep a second zombie on the stage, since a ball hit on the
/// last zombie may triple at random.
/// </summary>
public abstract class CombatTest : GameTest
{
    /// <summary>
    /// The battle controller that every helper and assertion reads from. Its combo manager and
    /// object pool are assigned before it wakes.
    /// </summary>
    protected readonly BattleController battle;
    /// <summary>
    /// The only stage the battle holds. MakeZombie registers each zombie it builds with this stage.
    /// </summary>
    protected readonly LevelLogic stage;
    /// <summary>
    /// The player's fire hero. It owns every ball from MakeBall and is the attacker in most damage
    /// calculations below.
    /// </summary>
    protected readonly Hero hero;

    /// <summary>
    /// xUnit runs this constructor once per case, so each case gets its own battle, stage and hero.
    /// The player is reached through GlobalGameController only after Reinitialize's first step has
    /// run, because that step is what makes it.
    /// </summary>
    protected CombatTest()
    {
        // In battle the game is initialized; the battle's object pool waits for that.
        GlobalGameController.initialized = true;
        var battleGo = new GameObject("Battle");
        // Components added to an inactive GameObject do not get Awake or OnEnable until
        // SetActive(true). So comboManager and gameObjectPool are already assigned when
        // BattleController wakes.
        battleGo.SetActive(false);
        battle = battleGo.AddComponent<BattleController>();
        battle.comboManager = battleGo.AddComponent<ComboManager>();
        battle.gameObjectPool = battleGo.AddComponent<GameObjectPool>();
        battleGo.SetActive(true);
        var stageGo = new GameObject("Stage");
        // Same pattern as the battle: the LevelLogicData instance is in place before LevelLogic's
        // Awake and OnEnable run.
        stageGo.SetActive(false);
        stage = stageGo.AddComponent<LevelLogic>();
        stage.data = ScriptableObject.CreateInstance<LevelLogicData>();
        stageGo.SetActive(true);
        // The battle takes its stages from the loaded scenes in Initalize; here the one stage is given.
        typeof(BattleController).GetField("stages", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(battle, new List<LevelLogic> { stage });
        // The battle is put straight into the inStage state, the state every combat case below
        // runs in.
        battle.CurrentBattleState = BattleController.State.inStage;

        var utility = new GameObject("PinballUtility");
        utility.AddComponent<CameraShakeLanvirel>();
        utility.AddComponent<PinballUtility>();

        // The game makes its player in the start-up coroutine's first step.
        Singleton<GlobalGameController>.Instance.Reinitialize().MoveNext();
        // With no other hero in the sequence, this hero is the player's first and current one. The
        // low-crit case later moves the current order to a second hero.
        hero = MakeHero(ElementType.Fire);
        Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.AddHero(hero);
        // One frame passes before any case starts, so the first-frame start-up of the objects
        // built above is already done.
        EngineLoop.RunFrame();
    }

    /// <summary>
    /// A hero of the given element with attack and element attack of 40 each and, so that the hits
    /// are the same every run, no crit chance.
    /// </summary>
    protected static Hero MakeHero(ElementType element)
    {
        var data = new HeroData
        {
            id = 10001, name = "Starter", star = 1, element = element,
            BaseHighLvlHealth = 20, BaseHighLvlAttack = 20, BaseHighLvlMagic = 20,
            HealthGrowth = 2, AttackGrowth = 2, MagicGrowth = 2,
        };
        var hero = new Hero(data.name);
        hero.LoadData(data);
        // An Equal modifier pins crit chance at 0 whatever the data says. The crit case overrides
        // it by adding another Equal modifier at level 1.
        hero.GetAttribute(CharacterAttributeName.CritChance).AddModifier(new AttributeModifier(0f, AttributeModifierAlgorithmType.Equal));
        return hero;
    }

    /// <summary>A second, water hero with no stats of its own, added to the player's sequence.</summary>
    protected static Hero AddSecondHero()
    {
        // Only id, name, star and element are loaded. The cases that use this hero set the values
        // they read with Equal modifiers: crit chance 0.05 in the low-crit case, element attack
        // 100 in the costume case.
        var second = new Hero("Second");
        second.LoadData(new HeroData { id = 10002, name = "Second", star = 1, element = ElementType.Water });
        Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.AddHero(second);
        return second;
    }

    /// <summary>
    /// A bare Zombie character with no GameObject, enough for DamageCalculator and attribute cases.
    /// Health, defense and element are the values a case may change; base attack is 10 and crit
    /// chance 0 in every case.
    /// </summary>
    protected static Zombie MakeZombieCharacter(float health = 500f, float defense = 0f, ElementType element = ElementType.None)
    {
        var data = new ZombieData
        {
            name = "Walker", star = 1, element = element, score = 10,
            Health = health, Attack = 10f, Defense = defense, CritChance = 0f, CritDamageMultiplier = 1.5f,
            ElementAttack = 10f, MovementSpeed = 1f, AttackInterval = 2f, AttackRange = 1f,
        };
        var zombie = new Zombie(data.name);
        zombie.LoadData(data);
        return zombie;
    }

    /// <summary>
    /// A zombie on the enemy layer, set up the way the zombie pool does it (class instance, then a
    /// revive to full health) and activated by its stage.
    /// </summary>
    protected DamagableZombieLogic MakeZombie(float health = 500f, float defense = 0f, ElementType element = ElementType.None)
    {
        // Built inactive so the collider, rigidbody and EffectableObject are present, and the
        // display flags set, before DamagableZombieLogic wakes.
        var go = new GameObject("Walker");
        go.SetActive(false);
        // The Enemy layer matches the mask that the touch-damage case gives DamagableOnTouch.
        go.layer = LayerMask.NameToLayer("Enemy");
        go.AddComponent<CapsuleCollider>();
        go.AddComponent<Rigidbody>();
        go.AddComponent<EffectableObject>();
        var logic = go.AddComponent<DamagableZombieLogic>();
        logic.doShowDamage = false;
        logic.showHPBar = false;
        go.SetActive(true);
        // The class instance is set before Revive(1f), in the pool's order. A zombie asked for
        // with health 500 starts at CurrentHP 500, which the first ball-hit case subtracts from.
        logic.SetClassInstance(MakeZombieCharacter(health, defense, element));
        logic.Revive(1f);
        // The zombie logic and its EffectableObject are each switched on through their own
        // SetActive, apart from the GameObject. The inactive-zombie health case shows that a
        // zombie switched off this way takes no damage.
        logic.SetActive(true);
        go.GetComponent<EffectableObject>().SetActive(true);
        // AddZombie puts the zombie among the stage's zombies, the set the last-zombie rule in the
        // class summary counts.
        stage.AddZombie(go);
        return logic;
    }

    /// <summary>
    /// The battle's global zombie modifiers as Initalize sets them: health times hpMod, the others
    /// plain.
    /// </summary>
    protected void SetGlobalZombieMods(float hpMod = 1f)
    {
        // Each of the five private fields gets a new level 1 LinearMultiplication modifier. Only
        // globalZombieHpMod takes hpMod, so SetGlobalZombieMods(3f) means triple health with
        // attack, element attack, move speed and attack interval left at ×1. The tier-buff and
        // regen cases call this before activating any zombie.
        foreach (string field in new[] { "globalZombieHpMod", "globalZombieAttackMod", "globalZombieElemAttackMod", "globalZombieMovespeedMod", "globalZombieAttackIntervalMod" })
            typeof(BattleController).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(battle, new AttributeModifier(field == "globalZombieHpMod" ? hpMod : 1f, AttributeModifierAlgorithmType.LinearMultiplication) { level = 1 });
    }

    /// <summary>The zombie's ZombieLogic, as its prefab holds it, activated as the pool does.</summary>
    protected static ZombieLogic ActivateZombie(DamagableZombieLogic damagable)
    {
        // The ZombieLogic gets the same Zombie that the damagable part already holds, so both
        // components act on one character.
        var logic = damagable.gameObject.AddComponent<ZombieLogic>();
        // Both tier arrays share one empty array, so tier handling has no objects to show or hide.
        logic.tier_2_objects = logic.tier_3_objects = new GameObject[0];
        logic.SetClassInstance(damagable.GetClassInstance());
        logic.SetActive(true);
        return logic;
    }

    /// <summary>
    /// A main ball on the ground owned by the hero, as the pinball pool hands it out.
    /// </summary>
    protected PinballGameLogic MakeBall()
    {
        var go = new GameObject("Pinball");
        // Built inactive so PinballPhysicalLogic and PinballGameLogic are both present, with
        // damageParam set, before either wakes.
        go.SetActive(false);
        go.layer = LayerMask.NameToLayer("Pinball");
        go.AddComponent<SphereCollider>();
        go.AddComponent<Rigidbody>();
        go.AddComponent<PinballPhysicalLogic>();
        var ball = go.AddComponent<PinballGameLogic>();
        // What a ball prefab sets in the inspector: a plain hit of attack and element attack.
        ball.damageParam = DamageCalculator.Param.None;
        go.SetActive(true);
        // With owner hero, the hero's stats drive every hit from this ball. That is why the hit
        // cases compute expected damage with hero as the attacker.
        ball.Init(new SpawnPinballParam { name = "default", owner = hero });
        return ball;
    }

    /// <summary>
    /// The engine's report of the ball passing through the target's collider.
    /// </summary>
    protected static void Hit(PinballGameLogic ball, Component target)
    {
        // SendMessage calls OnTriggerEnter on each component of the ball's GameObject that has
        // one, passing the target's collider as the physics engine would. RequireReceiver makes
        // Unity report an error if no component handles it, so a hit can't vanish without a trace.
        ball.SendMessage("OnTriggerEnter", target.GetComponent<Collider>(), SendMessageOptions.RequireReceiver);
    }
}


/// <summary>
/// Hits that go through a ball's trigger handler, a zombie's damage and death, the fever trigger
/// and a zombie's item drop.
/// </summary>
public class CombatBallHitTests : CombatTest
{
    [Fact]
    public void BallHitOnZombieTakesTheCalculatedDamageAndCountsACombo()
    {
        var zombie = MakeZombie(health: 500f);
        MakeZombie();
        var ball = MakeBall();
        // Computed before the hit, while the combo is 0 and the zombie is at full health, with the
        // ball's own object and damage parameter. So it should equal what the hit itself
        // calculates.
        int expected = DamageCalculator.Calculate(hero, zombie.GetClassInstance(), 1f, ball.gameObject, ball.damageParam).damage;

        Hit(ball, zombie);

        // With zero damage the health check would pass even if no hit landed; this check rules
        // that out.
        Assert.True(expected > 0);
        Assert.Equal(500 - expected, zombie.CurrentHP);
        // One landed hit counts one combo.
        Assert.Equal(1, battle.comboManager.CurrentCombo);
    }

    [Fact]
    public void HitThatEmptiesHealthKillsTheZombieOnceAndItDisappears()
    {
        // The later asserts expect the first Hit to kill at 60 health. The combo stays at 1, so
        // the second Hit on the dead zombie counts nothing.
        var zombie = MakeZombie(health: 60f);
        MakeZombie();
        var ball = MakeBall();
        var died = new List<DamagableLogic>();
        System.Action<DamagableLogic> onDie = d => died.Add(d);
        // OnDamagableObjectDie is static, so the handler is removed in finally. Left subscribed,
        // it would keep collecting deaths from later cases.
        DamagableLogic.OnDamagableObjectDie += onDie;
        try
        {
            Hit(ball, zombie);
            Hit(ball, zombie);
            // Exactly one entry: hitting the dead zombie again raises no second death.
            Assert.Equal(new DamagableLogic[] { zombie }, died);
        }
        finally
        {
            DamagableLogic.OnDamagableObjectDie -= onDie;
        }

        Assert.True(zombie.IsDead);
        Assert.Equal(0, zombie.CurrentHP);
        // The kill is credited both to the ball's owner and to the battle's total.
        Assert.Equal(1, hero.kills);
        Assert.Equal(1, battle.ZombiesKilledAmount);
        Assert.Equal(1, battle.comboManager.CurrentCombo);
        // The assert expects the zombie's component to be destroyed within 90 frames. Unity's
        // overloaded == reports a destroyed object as null.
        EngineLoop.Run(90);
        Assert.True(zombie == null);
    }

    /// <summary>
    /// The false case uses the modifier as MakeBall leaves it. The true case first switches its
    /// GameObject off and on, so its disable and enable run before fever. Both must reach the same
    /// size.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ABallInFeverTakesTheFeverSizeWhenItLands(bool modifierReenabled)
    {
        // The fever trigger is a prefab; the placeholder gets its component.
        Resources.Load<GameObject>("Prefabs/Items/FeverModBallTrigger").AddComponent<BallModifierFeverModeTrigger>();
        // The battle gets a HeroFeverManager of its own, since the constructor builds none.
        battle.feverManager = battle.gameObject.AddComponent<HeroFeverManager>();
        var ball = MakeBall();
        var modifier = Part<BallModifier>(ball.gameObject, "Modifier");
        if (modifierReenabled)
        {
            modifier.gameObject.SetActive(false);
            modifier.gameObject.SetActive(true);
        }
        var physic = ball.GetComponent<PinballPhysicalLogic>();
        // The ball is raised to 5 before fever starts, and only lowered to 0.5 and landed
        // afterwards. So the fever size must be taken when it lands, not when EnterFever is
        // called.
        ball.transform.position = Vector3.up * 5f;

        modifier.EnterFever();
        ball.transform.position = Vector3.up * 0.5f;
        physic.LandOnGround();
        EngineLoop.Run(60);

        // 1.5 on each axis is the size expected 60 frames after landing.
        Assert.Equal(Vector3.one * 1.5f, ball.transform.localScale);
    }

    [Fact]
    public void AKilledZombiesSpecifiedDropCarriesItsAmountAndAFailedRollWhenItIsReusedDropsNothing()
    {
        // A bare GameObject with a CollectiveItem serves as the prefab that SpawnItemLogic spawns,
        // and its amount is read back at the end.
        var coin = new GameObject("Coin");
        coin.AddComponent<CollectiveItem>();
        var drops = new List<GameObject>();
        var zombie = MakeZombie(health: 60f);
        var loot = zombie.gameObject.AddComponent<SpawnItemLogic>();
        // Random spawning and instant collection are off, so only specifiedItem decides the drop,
        // and each dropped object is reported through OnItemActivated.
        loot.spawnRandomly = false;
        loot.collectSpawnedItemInstantly = false;
        loot.OnItemActivated = (l, go) => drops.Add(go);
        // A ratio of 1 makes the first death's drop certain.
        loot.specifiedItem = new SpawnedItem { ratio = 1f, prefab = coin, amount = 5 };
        // 100 damage against 60 health kills the zombie, and that death makes the first drop.
        zombie.OnApplyDamage(new CalculatedDamageData(100, Relation.none, false));

        // The pool hands the zombie out again, and this time the roll fails.
        loot.specifiedItem.ratio = -1f;
        // Revive and SetActive bring back the same zombie, which keeps this SpawnItemLogic with
        // its lowered ratio.
        zombie.Revive(1f);
        zombie.SetActive(true);
        zombie.OnApplyDamage(new CalculatedDamageData(100, Relation.none, false));
        Assert.True(zombie.IsDead);

        // Assert.Single fails unless exactly one drop was reported across both deaths, and that
        // drop must carry amount 5.
        Assert.Equal(5, Assert.Single(drops).GetComponent<CollectiveItem>().amount);
    }
}

/// <summary>
/// Calculator cases, most on bare characters from MakeZombieCharacter, so no GameObject or hit path
/// takes part.
/// </summary>
public class CombatDamageTests : CombatTest
{
    /// <summary>
    /// Passes null for the hit's GameObject, so the result comes only from the two characters, the
    /// multiplier and param.
    /// </summary>
    static int Damage(Character attacker, Character defender, DamageCalculator.Param param, float multiplier = 1f)
    {
        return DamageCalculator.Calculate(attacker, defender, multiplier, null, param).damage;
    }

    [Fact]
    public void MoreDefenseNeverRaisesDamageAndTheBattlesDefenseReductionRaisesIt()
    {
        var zombie = MakeZombieCharacter();
        // One Addition modifier sets the zombie's defense; SetValue changes it in place for each
        // step of the loop.
        var defense = new AttributeModifier(0f, AttributeModifierAlgorithmType.Addition);
        zombie.GetAttribute(CharacterAttributeName.Defense).AddModifier(defense);
        // Starting at int.MaxValue lets the first step pass the never-rises check.
        int previous = int.MaxValue;
        int undefended = Damage(hero, zombie, DamageCalculator.Param.Physic);
        // Steps of 5 from -40 to 100, 29 in all. The low end goes below the -30 floor shown in the
        // attribute case, where defense stays at -30.
        for (int d = -40; d <= 100; d += 5)
        {
            defense.SetValue(d);
            int damage = Damage(hero, zombie, DamageCalculator.Param.Physic);
            Assert.True(damage <= previous, "defense " + d);
            Assert.True(damage >= 0);
            // Any positive defense must bring damage below the hit at defense 0 measured before
            // the loop.
            if (d > 0) Assert.True(damage < undefended, "defense " + d);
            previous = damage;
        }

        defense.SetValue(20f);
        int before = Damage(hero, zombie, DamageCalculator.Param.Physic);
        // A reduction of 10 against defense 20 leaves the zombie less protected, so the same
        // physical hit must do more.
        battle.zombieDefenseReduction = 10;
        Assert.True(Damage(hero, zombie, DamageCalculator.Param.Physic) > before);
        // Defense holds back the physical share only.
        Assert.Equal(Damage(hero, MakeZombieCharacter(), DamageCalculator.Param.Elemental), Damage(hero, zombie, DamageCalculator.Param.Elemental));
    }

    [Fact]
    public void TheExorcistsTalentLowersZombieDefenseByItsAmountWhileActive()
    {
        // param_1 is given as the string "10". The talent's Start must set the battle's reduction
        // to that number, and End must put it back to 0.
        var radiant = new TalentPassive_ExorcistRadiant(new Talent.SerializedData("Radiant") { param_1 = "10" });
        radiant.Start(hero);
        Assert.Equal(10, battle.zombieDefenseReduction);
        radiant.End(hero);
        Assert.Equal(0, battle.zombieDefenseReduction);
    }

    /// <summary>
    /// Water against fire is strong, fire against water weak, and fire against fire has no
    /// relation.
    /// </summary>
    [Theory]
    [InlineData(ElementType.Water, ElementType.Fire, Relation.strong)]
    [InlineData(ElementType.Fire, ElementType.Water, Relation.weak)]
    [InlineData(ElementType.Fire, ElementType.Fire, Relation.none)]
    public void ElementRelationScalesOnlyTheElementShare(ElementType attackerElement, ElementType zombieElement, Relation relation)
    {
        var attacker = MakeHero(attackerElement);
        var zombie = MakeZombieCharacter(element: zombieElement);
        var neutralZombie = MakeZombieCharacter(element: ElementType.None);

        // Param.None is the plain hit of attack and element attack, so this one calculation
        // reports both the relation and the physical share.
        var data = DamageCalculator.Calculate(attacker, zombie, 1f, null, DamageCalculator.Param.None);
        int element = Damage(attacker, zombie, DamageCalculator.Param.Elemental);
        int neutralElement = Damage(attacker, neutralZombie, DamageCalculator.Param.Elemental);

        Assert.Equal(relation, data.elementEffect);
        // The physical share must equal a physical-only hit on a neutral zombie: the relation
        // leaves that share alone.
        Assert.Equal(Damage(attacker, neutralZombie, DamageCalculator.Param.Physic), data.physicalDamage);
        // CompareTo yields 1, -1 or 0. So strong must raise the element share above the neutral
        // one, weak must lower it, and no relation must leave it equal.
        Assert.Equal(relation == Relation.strong ? 1 : relation == Relation.weak ? -1 : 0, element.CompareTo(neutralElement));

        // A level challenge that augments the relation widens the gap, and never turns damage negative.
        battle.extraElementalRelationEffect = 1f;
        int augmented = Damage(attacker, zombie, DamageCalculator.Param.Elemental);
        Assert.True(augmented >= 0);
        // Once augmented, a strong element share moves further up from the unaugmented one and a
        // weak one further down, while the case with no relation does not move.
        Assert.Equal(relation == Relation.none ? 0 : element.CompareTo(neutralElement), augmented.CompareTo(element));
    }

    [Fact]
    public void CritMultipliesTheHitByCritDamageAndMoreBelowTheFatalThreshold()
    {
        var zombie = MakeZombie(health: 1000f);
        // plain is taken while MakeHero's crit chance of 0 still holds.
        var plain = DamageCalculator.Calculate(hero, zombie.GetClassInstance(), 1f, null, DamageCalculator.Param.None);
        // Level 1 comes after the hero's no-crit modifier.
        hero.GetAttribute(CharacterAttributeName.CritChance).AddModifier(new AttributeModifier(1f, AttributeModifierAlgorithmType.Equal) { level = 1 });
        // Crit damage 2 means a crit hit is twice the plain one, while baseDamage keeps the
        // uncritted number.
        hero.GetAttribute(CharacterAttributeName.CritDamage).AddModifier(new AttributeModifier(2f, AttributeModifierAlgorithmType.Equal));

        var crit = DamageCalculator.Calculate(hero, zombie.GetClassInstance(), 1f, null, DamageCalculator.Param.None);
        Assert.False(plain.isCritical);
        Assert.True(crit.isCritical);
        Assert.Equal(plain.damage * 2, crit.damage);
        Assert.Equal(plain.damage, crit.baseDamage);

        // A talent makes crits on badly hurt zombies hit harder still.
        battle.fatalHealthThreshold = 0.3f;
        battle.fatalDamageMultiplier = 2.5f;
        // At 1000 of 1000 HP the zombie is above the 0.3 threshold, so the fatal multiplier does
        // not apply yet.
        Assert.Equal(crit.damage, DamageCalculator.Calculate(hero, zombie.GetClassInstance(), 1f, null, DamageCalculator.Param.None).damage);
        // 200 of 1000 is 0.2, below 0.3, so the crit's ×2 is joined by ×2.5: plain.damage × 5.
        zombie.CurrentHP = 200;
        Assert.Equal(plain.damage * 5, DamageCalculator.Calculate(hero, zombie.GetClassInstance(), 1f, null, DamageCalculator.Param.None).damage);
    }

    [Fact]
    public void FixedDamageIgnoresTheAttackersStatsButTakesTheHitsMultiplier()
    {
        // The fire totem's charges: a fixed amount, with the last charges multiplied.
        var param = new DamageCalculator.Param { damageMode = DamageMode.fixedValue, baseDamage = 120f, ignoreDefense = true };
        // strong has ten times the attack; fixed mode must ignore that.
        var strong = MakeHero(ElementType.Fire);
        strong.GetAttribute(CharacterAttributeName.Attack).AddModifier(new AttributeModifier(10f, AttributeModifierAlgorithmType.LinearMultiplication));

        // Both calls pass a null defender. 120 is expected from either attacker, and 240 with a
        // hit multiplier of 2.
        Assert.Equal(120, Damage(hero, null, param));
        Assert.Equal(120, Damage(strong, null, param));
        Assert.Equal(240, Damage(hero, null, param, 2f));
    }
}

/// <summary>
/// Health changes applied straight to damagable objects, without a ball or the calculator.
/// </summary>
public class CombatHealthTests : CombatTest
{
    [Fact]
    public void HealingRaisesHealthUpToItsMaximumUnlessDeadOrBlockedByTheBattle()
    {
        var zombie = MakeZombie(health: 500f);
        // 500 − 300 leaves 200.
        zombie.OnApplyDamage(new CalculatedDamageData(300, Relation.none, false));
        Assert.Equal(200, zombie.CurrentHP);

        // 200 + 100 = 300. The next 1000 is capped at the 500 maximum.
        zombie.OnHealed(100);
        Assert.Equal(300, zombie.CurrentHP);
        zombie.OnHealed(1000);
        Assert.Equal(500, zombie.CurrentHP);

        zombie.OnApplyDamage(new CalculatedDamageData(300, Relation.none, false));
        // With prevention at Medium, a Medium heal is blocked and HP stays 200. A High heal
        // passes: 200 + 50 = 250.
        battle.preventEnemyHealingLevel = HealingLevel.Medium;
        zombie.OnHealed(50, HealingLevel.Medium);
        Assert.Equal(200, zombie.CurrentHP);
        zombie.OnHealed(50, HealingLevel.High);
        Assert.Equal(250, zombie.CurrentHP);

        // 1000 damage kills the zombie at 250 HP. HP floors at 0, and a later heal does not bring
        // the zombie back.
        zombie.OnApplyDamage(new CalculatedDamageData(1000, Relation.none, false));
        zombie.OnHealed(50, HealingLevel.High);
        Assert.True(zombie.IsDead);
        Assert.Equal(0, zombie.CurrentHP);
    }

    [Fact]
    public void BattleDamageMultiplierScalesWhatZombiesTakeAndNothingIsTakenWhileInactive()
    {
        var zombie = MakeZombie(health: 500f);
        // A challenge that weakens non-bullseye hits lowers the battle's zombie damage multiplier.
        battle.zombieDamageMultiplier.AddModifier(new AttributeModifier(0.5f, AttributeModifierAlgorithmType.LinearMultiplication));
        zombie.OnApplyDamage(new CalculatedDamageData(100, Relation.none, false));
        Assert.Equal(450, zombie.CurrentHP);

        // Switched off through its own SetActive, the zombie ignores the next 100.
        zombie.SetActive(false);
        zombie.OnApplyDamage(new CalculatedDamageData(100, Relation.none, false));
        Assert.Equal(450, zombie.CurrentHP);
    }

    [Fact]
    public void AStaticPropStartsWithItsMaximumAndOutlastsAHitBelowIt()
    {
        var go = new GameObject("IceWall");
        // maxHP is set while the GameObject is inactive, so the prop wakes knowing its maximum and
        // starts at 100. A hit of 30 leaves 70, and the prop is still alive.
        go.SetActive(false);
        var prop = go.AddComponent<DamagableStaticPropLogic>();
        prop.maxHP = 100;
        go.SetActive(true);

        prop.OnApplyDamage(new CalculatedDamageData(30, Relation.none, false));

        Assert.Equal(70, prop.CurrentHP);
        Assert.False(prop.IsDead);
    }
}

/// <summary>
/// Attribute modifier ordering and removal, and stats derived from other attributes.
/// </summary>
public class CombatAttributeTests : CombatTest
{
    [Fact]
    public void ModifiersApplyByLevelThenOrderAddedAndRemoveToTheFormerValue()
    {
        var zombie = MakeZombieCharacter();
        var attack = zombie.GetAttribute(CharacterAttributeName.Attack);
        // A charm's attack bonus is added at level 2, after the battle's level 1 multipliers.
        var charm = new AttributeModifier(5f, AttributeModifierAlgorithmType.Addition) { level = 2 };
        var global = new AttributeModifier(3f, AttributeModifierAlgorithmType.LinearMultiplication) { level = 1 };
        // rage is given no level.
        var rage = new AttributeModifier(2f, AttributeModifierAlgorithmType.LinearMultiplication);

        // Base attack is 10 from MakeZombieCharacter. The level 1 ×3 comes before the level 2 +5:
        // 10 × 3 + 5 = 35.
        attack.AddModifier(charm);
        attack.AddModifier(global);
        Assert.Equal(10f * 3f + 5f, attack.CurrentValue);
        // rage is added twice but counts once: 10 × 2 × 3 + 5 = 65, not 10 × 2 × 2 × 3 + 5.
        attack.AddModifier(rage);
        attack.AddModifier(rage);
        Assert.Equal(10f * 2f * 3f + 5f, attack.CurrentValue);

        // A shared modifier whose value changes changes every attribute holding it.
        global.SetValue(1f);
        // With global at 1: 10 × 2 × 1 + 5 = 25. Removing rage and charm then leaves 10.
        Assert.Equal(10f * 2f + 5f, attack.CurrentValue);
        attack.RemoveModifier(rage);
        attack.RemoveModifier(charm);
        Assert.Equal(10f, attack.CurrentValue);

        var hp = zombie.GetAttribute(CharacterAttributeName.Health);
        // An Equal modifier sets health outright, so the data's 500 reads as 30.
        hp.AddModifier(new AttributeModifier(30f, AttributeModifierAlgorithmType.Equal));
        Assert.Equal(30, hp.CurrentIntValue);

        // A zombie's defense never goes below -30, however much it is lowered.
        var defense = zombie.GetAttribute(CharacterAttributeName.Defense);
        // Adding -100 to a defense of 0 would give -100; the attribute holds it at -30.
        defense.AddModifier(new AttributeModifier(-100f, AttributeModifierAlgorithmType.Addition));
        Assert.Equal(-30f, defense.CurrentValue);
    }

    /// <summary>
    /// The battle's global zombie bonus (here HP x3), scaled by each zombie's tier buff: 150% gives
    /// x4, 50% gives x2, however many zombies come and whichever order.
    /// </summary>
    [Fact]
    public void EachZombieTakesTheGlobalBonusScaledByItsOwnTierBuffOnce()
    {
        // Zombies activated after this take triple health from the battle.
        SetGlobalZombieMods(3f);
        ZombieLogic Activate(int buff)
        {
            DamagableZombieLogic damagable = MakeZombie(health: 100f);
            ((Zombie)damagable.GetClassInstance()).BaseData.globalBuffMultiplierArrays = new[] { buff };
            return ActivateZombie(damagable);
        }

        var strong = Activate(150);
        var weak = Activate(50);
        // strong is activated a second time after weak. Its health must still read 400, so the
        // bonus is not applied twice.
        strong.SetActive(true);

        // ×3 is a bonus of +200%. At 150% that becomes +300%, so 100 × 4 = 400. At 50% it becomes
        // +100%, so 100 × 2 = 200.
        Assert.Equal(400f, strong.GetClassInstance().GetAttribute(CharacterAttributeName.Health).CurrentValue, 3);
        Assert.Equal(200f, weak.GetClassInstance().GetAttribute(CharacterAttributeName.Health).CurrentValue, 3);
        // The battle's shared modifier still reads 3: scaling it for one zombie must not change
        // the shared value.
        Assert.Equal(3f, battle.GlobalZombieHpMod.value);
    }

    /// <summary>
    /// Regen is a quarter of the max HP the challenge leaves (85% of 400 = 340, so 85), and a
    /// tougher zombie activated after it does not change that.
    /// </summary>
    [Fact]
    public void LifeRegenChallengeKeepsEachZombiesOwnRegen()
    {
        // All global modifiers are ×1, so only the challenge changes a zombie's maximum health.
        SetGlobalZombieMods();
        LevelChallenge challenge = LevelChallenge.GetChallengeInstance(new LevelChallengeData(LevelChallenge.Type.zombieLifeRegenerate));
        challenge.StartTracking();

        ZombieLogic first = ActivateZombie(MakeZombie(health: 400f));
        // A tougher zombie activated after first must leave first's regen at its own value.
        ActivateZombie(MakeZombie(health: 1000f));

        Assert.Equal(85, first.ZombieInstance.GetAttribute(CharacterAttributeName.LifeRegeneration).CurrentIntValue);
        challenge.StopTracking();
    }

    [Fact]
    public void HeroAttributesFollowTheirHighLevelAttributeAndItsModifiers()
    {
        // Attack, health and crit damage are all read before HighLevelAttack gets +30.
        float attack = hero.GetAttribute(CharacterAttributeName.Attack).CurrentValue;
        float health = hero.GetAttribute(CharacterAttributeName.Health).CurrentValue;
        // A card or item that raises the high level attack raises attack, crit damage with it,
        // and leaves health alone.
        float critDamage = hero.GetAttribute(CharacterAttributeName.CritDamage).CurrentValue;
        hero.GetAttribute(CharacterAttributeName.HighLevelAttack).AddModifier(new AttributeModifier(30f, AttributeModifierAlgorithmType.Addition));

        // Attack rises by exactly the 30 added to HighLevelAttack.
        Assert.Equal(attack + 30f, hero.GetAttribute(CharacterAttributeName.Attack).CurrentValue);
        Assert.True(hero.GetAttribute(CharacterAttributeName.CritDamage).CurrentValue > critDamage);
        Assert.Equal(health, hero.GetAttribute(CharacterAttributeName.Health).CurrentValue);
    }

    [Fact]
    public void LowCritChallengeLowersTheCurrentHerosOwnCritChanceEachTickDownToZero()
    {
        var second = AddSecondHero();
        var firstCrit = hero.GetAttribute(CharacterAttributeName.CritChance);
        var secondCrit = second.GetAttribute(CharacterAttributeName.CritChance);
        // Crit chance 0.015 for the current hero and 0.05 for the second one, so the two can be
        // told apart after each tick.
        firstCrit.AddModifier(new AttributeModifier(0.015f, AttributeModifierAlgorithmType.Equal));
        secondCrit.AddModifier(new AttributeModifier(0.05f, AttributeModifierAlgorithmType.Equal));
        // Level 2 in any mode: one tick every 3 seconds.
        LevelChallenge mod = LevelChallenge.GetChallengeInstance(new LevelChallengeData(LevelChallenge.Type.lowCrit) { level = 2 });
        mod.StartTracking();

        // 390 frames is 6.5 s at 60 a second, which is two 3-second ticks. The second hero's
        // numbers show one tick takes 0.01 (0.05 → 0.04). Two ticks from 0.015 would go below
        // zero, so the first hero stops at 0.
        EngineLoop.Run(60 * 6 + 30);
        Assert.Equal(0f, firstCrit.CurrentValue, 4);

        // CurrentOrder 1 makes the second hero, added after the first, the current one.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.CurrentOrder = 1;
        EngineLoop.Run(60 * 3);
        Assert.Equal(0.04f, secondCrit.CurrentValue, 4);
        // The first hero stays at 0 and the second loses only one tick in 180 frames, so each tick
        // lowers only the current hero.
        Assert.Equal(0f, firstCrit.CurrentValue, 4);
    }
}

/// <summary>
/// Battle effects applied to a zombie's EffectableObject, and how they stack, outrank one another
/// and expire.
/// </summary>
public class CombatEffectTests : CombatTest
{
    static BattleEffect Get(BattleEffectName name, float duration, float degree, Character sender = null)
    {
        // The BattleEffectPool singleton hands out an effect with the given duration and degree.
        // The sender may be left null, as the void armor and minimizer cases do.
        return Singleton<BattleEffectPool>.Instance.Get(name, new BattleEffect.BasicParam(duration, degree), sender);
    }

    static void Apply(Component target, BattleEffect effect)
    {
        // ExecuteEvents.Execute calls Add on each IEffectable component of the target's
        // GameObject. The event data argument is null because Add takes none.
        UnityEngine.EventSystems.ExecuteEvents.Execute<IEffectable>(target.gameObject, null, (x, y) => x.Add(effect, false));
    }

    /// <summary>
    /// The frozen effect's start burst is a particle prefab; the placeholder gets its particle system.
    /// </summary>
    static void GiveFrozenItsParticles()
    {
        BattleEffect.GetEffect(BattleEffectName.frozen).ClearReference();
        // The component goes onto the asset that Resources.Load returns for the path
        // GetResourcePath builds.
        Resources.Load<GameObject>(GlobalGameAssetManager.GetResourcePath("ZombieFroze_start", PrefabsGenre.Particles)).AddComponent<ParticleSystem>();
    }

    [Fact]
    public void ChillSlowsAZombieForItsDurationThenLetsGo()
    {
        var zombie = MakeZombie();
        var speed = zombie.GetClassInstance().GetAttribute(CharacterAttributeName.MovementSpeed);
        var interval = zombie.GetClassInstance().GetAttribute(CharacterAttributeName.AttackInterval);
        var effectable = zombie.GetComponent<EffectableObject>();

        // A 2-second chill at degree 0.4 takes speed from 1 to 0.4 and lengthens the attack
        // interval of 2.
        Apply(zombie, Get(BattleEffectName.chill, 2f, 0.4f, hero));
        Assert.True(effectable.ContainsEffect(BattleEffectName.chill));
        Assert.Equal(0.4f, speed.CurrentValue, 3);
        Assert.True(interval.CurrentValue > 2f);

        // 100 frames falls short of the 2 seconds and 130 frames goes past it. After that, speed
        // and interval must be back at 1 and 2.
        EngineLoop.Run(100);
        Assert.True(effectable.ContainsEffect(BattleEffectName.chill));
        EngineLoop.Run(30);
        Assert.False(effectable.ContainsEffect(BattleEffectName.chill));
        Assert.Equal(1f, speed.CurrentValue);
        Assert.Equal(2f, interval.CurrentValue);
    }

    [Fact]
    public void FrozenOutranksChillAndABurnSitsBesideEither()
    {
        GiveFrozenItsParticles();
        var zombie = MakeZombie();
        var speed = zombie.GetClassInstance().GetAttribute(CharacterAttributeName.MovementSpeed);
        var effectable = zombie.GetComponent<EffectableObject>();

        // Chill and oil are both on for 10 seconds before frozen arrives.
        Apply(zombie, Get(BattleEffectName.chill, 10f, 0.4f, hero));
        Apply(zombie, Get(BattleEffectName.oil, 10f, 0.5f, hero));
        Apply(zombie, Get(BattleEffectName.frozen, 5f, 1f, hero));
        Assert.True(effectable.ContainsEffect(BattleEffectName.frozen));
        Assert.False(effectable.ContainsEffect(BattleEffectName.chill));
        Assert.False(effectable.ContainsEffect(BattleEffectName.oil));
        // Frozen removes the chill, so speed reads 1 again.
        Assert.Equal(1f, speed.CurrentValue);

        Apply(zombie, Get(BattleEffectName.chill, 10f, 0.4f, hero));
        // A chill that arrives while the zombie is frozen is refused.
        Assert.False(effectable.ContainsEffect(BattleEffectName.chill));
        Assert.Equal(1f, speed.CurrentValue);

        var burn = (BattleEffectBurn)Get(BattleEffectName.burn, 4f, 1f, hero);
        // The burn gets a particle prefab with ScaleParticles.
        burn.override_fx_burn_prefab = BurnParticles();
        Apply(zombie, burn);
        Assert.True(effectable.ContainsEffect(BattleEffectName.burn));
        // The burn is held alongside frozen rather than replacing it.
        Assert.True(effectable.ContainsEffect(BattleEffectName.frozen));
    }

    [Theory]
    [InlineData(BattleEffectName.frozen)]
    [InlineData(BattleEffectName.accelerate)]
    [InlineData(BattleEffectName.chill)]
    public void AnEffectEndsWhenItsTimerRunsDownToExactlyZero(BattleEffectName name)
    {
        GiveFrozenItsParticles();
        var zombie = MakeZombie();
        var speed = zombie.GetClassInstance().GetAttribute(CharacterAttributeName.MovementSpeed);
        var effectable = zombie.GetComponent<EffectableObject>();
        // Quarter-second frames take a one-second timer to exactly 0.
        Application.targetFrameRate = 4;
        try
        {
            Apply(zombie, Get(name, 1f, 0.5f, hero));
            Assert.True(effectable.ContainsEffect(name));
            // 8 quarter-second frames make 2 seconds, twice the timer, so the effect must be gone
            // by the end.
            EngineLoop.Run(8);
        }
        finally
        {
            // -1 puts Unity back on its default frame rate for the cases that follow.
            Application.targetFrameRate = -1;
        }
        Assert.False(effectable.ContainsEffect(name));
        // For accelerate and chill, speed must be back at 1 once the effect ends.
        Assert.Equal(1f, speed.CurrentValue);
    }

    /// <summary>
    /// A stand-alone particle object for a burn's override_fx_burn_prefab, carrying only
    /// ScaleParticles.
    /// </summary>
    static GameObject BurnParticles()
    {
        var prefab = new GameObject("ParticleZombieOnFire");
        prefab.AddComponent<ScaleParticles>();
        return prefab;
    }

    [Fact]
    public void BurnHurtsEverySecondWhileItLastsAndMoreWithStacks()
    {
        var zombie = MakeZombie(health: 5000f);
        var effectable = zombie.GetComponent<EffectableObject>();
        var burn = (BattleEffectBurn)Get(BattleEffectName.burn, 3f, 1f, hero);
        burn.override_fx_burn_prefab = BurnParticles();
        Apply(zombie, burn);

        // 70 frames passes the first whole second and 130 the second, so the loss must exactly
        // double.
        EngineLoop.Run(70);
        int firstTick = 5000 - zombie.CurrentHP;
        Assert.True(firstTick > 0);
        EngineLoop.Run(60);
        Assert.Equal(2 * firstTick, 5000 - zombie.CurrentHP);

        // Another burn on a burning zombie adds a stack to the one already there.
        var second = (BattleEffectBurn)Get(BattleEffectName.burn, 3f, 1f, hero);
        Apply(zombie, second);
        // The second burn is merged into the first instance, which now has two stacks and deals
        // more per second.
        Assert.Equal(2, burn.StackLevel);
        int before = zombie.CurrentHP;
        EngineLoop.Run(60);
        Assert.True(before - zombie.CurrentHP > firstTick);

        // 300 more frames take the burn well past its 3 seconds.
        EngineLoop.Run(300);
        Assert.False(effectable.ContainsEffect(BattleEffectName.burn));
        int after = zombie.CurrentHP;
        // Once the burn is gone, health stays put for two more seconds.
        EngineLoop.Run(120);
        Assert.Equal(after, zombie.CurrentHP);
    }

    [Fact]
    public void AFireBallRaisedToLevelThreeAfterItWakesBurnsTheZombieItHitsForEightSeconds()
    {
        var zombie = MakeZombie(health: 5000f);
        MakeZombie();
        var ball = MakeBall();
        var ignite = Part<BallModifier_Ignite>(ball.gameObject, "IgniteModifier");
        // The modifier's hitLayer is set to the enemy layer that MakeZombie uses.
        ignite.hitLayer = GlobalSettings.enemyLayer;
        ignite.SetOwner(hero);
        // As the skill pool makes it: the level is set once the modifier is awake.
        ignite.Level = 3;
        // m_Modifier routes the ball's hits through the ignite modifier.
        ball.m_Modifier = ignite;

        Hit(ball, zombie);

        // The 8 seconds in the case name are written as 5 + 2 × 1.5.
        Assert.Equal(5f + 2 * 1.5f, zombie.GetComponent<EffectableObject>().GetEffect(BattleEffectName.burn).Duration);
    }

    [Fact]
    public void AZombieKickedWhileSpinningInCursedFireFallsDownWhenTheSpinEnds()
    {
        var zombie = MakeZombie(health: 5000f);
        // ZombieLogic supplies IsFallDown, the state the case checks.
        var logic = zombie.gameObject.AddComponent<ZombieLogic>();
        // The level 3 fire particle prefab gets ScaleParticles.
        Resources.Load<GameObject>("Prefabs/Particles/ParticleZombieOnFire_Lvl3").AddComponent<ScaleParticles>();
        var cursed = (BattleEffectCursedFire)Get(BattleEffectName.cursedFire, 30f, 1f, hero);
        Apply(zombie, cursed);

        // The effect is first made lost and then kicked.
        cursed.TriggerLost();
        cursed.OnKicked();
        EngineLoop.Run(60);
        Assert.True(cursed.IsLost);
        // After one second the spin is still running and the zombie has not fallen.
        Assert.False(logic.IsFallDown);

        // The kick doubles the two-second spin; the area loop ends on its next quarter-second tick.
        EngineLoop.Run(4 * 60);
        // 300 frames in all is 5 seconds, past the doubled 4-second spin.
        Assert.False(cursed.IsLost);
        Assert.True(logic.IsFallDown);
    }

    [Fact]
    public void OilSlowsAndLetsMoreFireThroughUntilItIsWashedOff()
    {
        var oiled = MakeZombie(health: 5000f);
        var plain = MakeZombie(health: 5000f);
        var ball = MakeBall();
        // 999 seconds outlasts the case, and degree 0.5 halves speed.
        var oil = Get(BattleEffectName.oil, 999f, 0.5f, hero);
        Apply(oiled, oil);
        Assert.Equal(0.5f, oiled.GetClassInstance().GetAttribute(CharacterAttributeName.MovementSpeed).CurrentValue);

        Hit(ball, plain);
        Hit(ball, oiled);
        // The same fire hero's ball must take more from the oiled zombie than from the plain one.
        Assert.True(5000 - oiled.CurrentHP > 5000 - plain.CurrentHP);

        // Die ends the oil at once and lifts its slow.
        oil.Die();
        Assert.False(oiled.GetComponent<EffectableObject>().ContainsEffect(BattleEffectName.oil));
        Assert.Equal(1f, oiled.GetClassInstance().GetAttribute(CharacterAttributeName.MovementSpeed).CurrentValue);
    }

    [Fact]
    public void ExorcisedLowersDefenseByThreePerStackAndGivesItBackStackByStack()
    {
        var zombie = MakeZombie(health: 5000f);
        var defense = zombie.GetClassInstance().GetAttribute(CharacterAttributeName.Defense);
        // One stack at degree -1 takes defense from 0 to -3.
        var exorcised = Get(BattleEffectName.exorcised, 10f, -1f, hero);
        Apply(zombie, exorcised);
        Assert.Equal(-3f, defense.CurrentValue);

        // AddStack(2) makes three stacks, -9. RemoveStack(1) makes -6. RemoveStack(2) leaves none,
        // so the effect is gone and defense is back at 0.
        exorcised.AddStack(2);
        Assert.Equal(-9f, defense.CurrentValue);
        exorcised.RemoveStack(1);
        Assert.Equal(-6f, defense.CurrentValue);
        exorcised.RemoveStack(2);
        Assert.False(zombie.GetComponent<EffectableObject>().ContainsEffect(BattleEffectName.exorcised));
        Assert.Equal(0f, defense.CurrentValue);
    }

    [Fact]
    public void APoisonBallPoisonsTheZombieItHitsAndStacksTheSamePoison()
    {
        var zombie = MakeZombie(health: 5000f);
        var ball = MakeBall();
        var poisonBall = Part<BallModifier_Poison>(ball.gameObject, "PoisonModifier");
        poisonBall.SetOwner(hero);
        var effectable = zombie.GetComponent<EffectableObject>();

        // HitTarget is called directly on the modifier, with no ball collision.
        poisonBall.HitTarget(zombie.gameObject);
        var poison = effectable.GetEffect(BattleEffectName.poisoned);
        Assert.NotNull(poison);
        // The poison comes alone, without blind.
        Assert.False(effectable.ContainsEffect(BattleEffectName.blind));

        poisonBall.HitTarget(zombie.gameObject);
        // A second hit adds a stack to the same instance rather than adding another effect.
        Assert.Same(poison, effectable.GetEffect(BattleEffectName.poisoned));
        Assert.Equal(2, poison.StackLevel);
    }

    [Fact]
    public void EachVoidArmorCutsItsOwnTargetsDamageAndARefreshedWholeOneKeepsItInvulnerable()
    {
        var halfArmored = MakeZombie(health: 5000f);
        var lightlyArmored = MakeZombie(health: 5000f);
        var wholeArmored = MakeZombie(health: 5000f);
        foreach (var z in new[] { halfArmored, lightlyArmored, wholeArmored })
            z.gameObject.AddComponent<ZombieLogic>();
        // No sender is given for any of the armors.
        Apply(halfArmored, Get(BattleEffectName.voidArmor, 10f, 0.5f));
        Apply(lightlyArmored, Get(BattleEffectName.voidArmor, 10f, 0.2f));
        var whole = Get(BattleEffectName.voidArmor, 2f, 1f);
        Apply(wholeArmored, whole);

        halfArmored.OnApplyDamage(new CalculatedDamageData(100, Relation.none, false));
        lightlyArmored.OnApplyDamage(new CalculatedDamageData(100, Relation.none, false));
        // 100 × (1 − 0.5) = 50 leaves 4950; 100 × (1 − 0.2) = 80 leaves 4920.
        Assert.Equal(4950, halfArmored.CurrentHP);
        Assert.Equal(4920, lightlyArmored.CurrentHP);

        // Refreshed after 1.5 s of its 2, the whole armor runs to 3.5 s and keeps the hits out.
        EngineLoop.Run(90);
        whole.AddStack();
        EngineLoop.Run(60);
        wholeArmored.OnApplyDamage(new CalculatedDamageData(100, Relation.none, false));
        // The whole armor is still on, so health stays at the full 5000.
        Assert.Equal(5000, wholeArmored.CurrentHP);
    }

    [Fact]
    public void AMinimizerHalvesATargetWithoutZombieLogicForItsDuration()
    {
        var zombie = MakeZombie();
        // Scale 2 must halve to 1 within half a second of the minimizer.
        zombie.transform.localScale = Vector3.one * 2f;
        Apply(zombie, Get(BattleEffectName.minimizer, 2f, 2f));

        EngineLoop.Run(30);
        Assert.Equal(Vector3.one, zombie.transform.localScale);
    }

    /// <summary>A human whose body has drag set on its prefab, taken off the stage (disabled, as the pool does).</summary>
    [Fact]
    public void AHumanPutAwayKeepsItsBodysDrag()
    {
        var go = new GameObject("Villager");
        // Drag and angular drag are set while the GameObject is inactive, before HumanLogic wakes,
        // the way a prefab carries them.
        go.SetActive(false);
        var body = go.AddComponent<Rigidbody>();
        body.drag = 2f;
        body.angularDrag = 0.5f;
        go.AddComponent<HumanLogic>();
        go.SetActive(true);

        // Switching the human off is the pool putting it away. Both drag values must survive it.
        go.SetActive(false);

        Assert.Equal(2f, body.drag);
        Assert.Equal(0.5f, body.angularDrag);
    }
}

/// <summary>
/// Shields that stand between a hit and health, and a skill that turns a ship hit into healing.
/// </summary>
public class CombatShieldTests : CombatTest
{
    [Fact]
    public void HeroShieldAbsorbsHitsWhileStacksRemainAndTheLastStackLetsTheHitThrough()
    {
        var go = new GameObject("Hero");
        var heroLogic = go.AddComponent<DamagableHeroLogic>();
        heroLogic.SetClassInstance(hero);
        // The shield sits under the hero's GameObject with two stacks and is assigned to
        // heroLogic.
        var shield = new GameObject("Shield").AddComponent<Shield>();
        shield.transform.SetParent(go.transform);
        shield.AddStack(2);
        heroLogic.shield = shield;
        // One frame passes so the hero logic starts before the first hit.
        EngineLoop.RunFrame();
        int full = heroLogic.CurrentHP;
        var attacker = MakeZombieCharacter();
        // A zombie's hit on the hero with the calculator's default parameter.
        var hit = DamageCalculator.Calculate(attacker, hero, 1f, null);

        // ExecuteEvents reaches DamagableHeroLogic through its IOnAppyDamage interface, as a game
        // hit would.
        UnityEngine.EventSystems.ExecuteEvents.Execute<IOnAppyDamage>(go, null, (x, y) => x.OnApplyDamage(hit, true));
        Assert.Equal(full, heroLogic.CurrentHP);
        // The first hit is fully absorbed and one stack is left.
        Assert.Equal(1, shield.StackLevel);

        UnityEngine.EventSystems.ExecuteEvents.Execute<IOnAppyDamage>(go, null, (x, y) => x.OnApplyDamage(hit, true));
        // The last stack lets the whole hit through, and the hero logic drops the used-up shield.
        Assert.Equal(full - hit.damage, heroLogic.CurrentHP);
        Assert.Null(heroLogic.shield);
    }

    [Fact]
    public void WaterOfLifeTurnsAWaterZombiesHitOnTheShipIntoAHealAndStillDoesAfterTheSkillIsReenabled()
    {
        var heroGo = new GameObject("Hero");
        var heroLogic = heroGo.AddComponent<DamagableHeroLogic>();
        heroLogic.SetClassInstance(hero);
        var ship = new GameObject("Ship").AddComponent<DamagableShip>();
        var skill = new GameObject("WaterOfLife").AddComponent<PassiveSkill_WaterOfLife>();
        // Heal percent 0.5 at level 1.
        skill.baseHealPercent = 0.5f;
        skill.Level = 1;
        var water = new GameObject("WaterZombie").AddComponent<ZombieLogic>();
        water.SetClassInstance(MakeZombieCharacter(element: ElementType.Water));
        // One frame passes so the hero, ship, skill and zombie have all started.
        EngineLoop.RunFrame();
        // 100 damage first, so the hero has room to be healed.
        heroLogic.OnApplyDamage(new CalculatedDamageData(100, Relation.none, false));
        // OnBattleBegan is a private static delegate field, read through reflection.
        var battleBegan = typeof(BattleController).GetField("OnBattleBegan", BindingFlags.NonPublic | BindingFlags.Static);

        for (int battleNo = 0; battleNo < 2; battleNo++)
        {
            // The battle's start, as the skill hears it.
            foreach (var handler in ((System.Action)battleBegan.GetValue(null)).GetInvocationList())
                if (ReferenceEquals(handler.Target, skill)) handler.DynamicInvoke();
            int before = heroLogic.CurrentHP;
            // A 40-point hit from the water zombie on the ship must raise the hero by 0.5 × 40 =
            // 20.
            ship.OnApplyDamage(new CalculatedDamageData(40, Relation.none, false) { source = water.gameObject });
            Assert.Equal(before + 20, heroLogic.CurrentHP);
            // Turning the skill off and on runs its disable and enable pass before the second
            // battle.
            skill.enabled = false;
            skill.enabled = true;
        }
    }

    [Fact]
    public void ZombieMaskTakesOneWholeBallHitPerStackThenBreaks()
    {
        var zombie = MakeZombie(health: 5000f);
        MakeZombie();
        // Parented to the zombie with two stacks, the mask must become the zombie's Shield.
        var mask = new GameObject("Particle_IceMageProtectMask").AddComponent<IceMageProtectMaskLogic>();
        mask.transform.SetParent(zombie.transform);
        mask.AddStack(2);
        Assert.Same(mask, zombie.Shield);
        var ball = MakeBall();

        Hit(ball, zombie);
        Hit(ball, zombie);
        // Both hits are absorbed whole and the mask is gone.
        Assert.Equal(5000, zombie.CurrentHP);
        Assert.Null(zombie.Shield);

        Hit(ball, zombie);
        // With no mask left, the third hit hurts.
        Assert.True(zombie.CurrentHP < 5000);
    }
}

/// <summary>
/// Combo counting, combo damage, the combo challenge and combo quests.
/// </summary>
public class CombatComboTests : CombatTest
{
    /// <summary>
    /// The damage is read as the health lost to one Hit.
    /// </summary>
    int HitDamage(PinballGameLogic ball, DamagableZombieLogic zombie)
    {
        int before = zombie.CurrentHP;
        Hit(ball, zombie);
        return before - zombie.CurrentHP;
    }

    [Fact]
    public void ComboRaisesBallDamageUntilARetrievedBallStopsIt()
    {
        // 100000 health so that dozens of hits never kill the zombie.
        var zombie = MakeZombie(health: 100000f);
        MakeZombie();
        var ball = MakeBall();
        var stops = new List<int>();
        System.Action<int> onStop = c => stops.Add(c);
        ComboManager.OnComboStop += onStop;
        try
        {
            int first = HitDamage(ball, zombie);
            int last = first;
            for (int i = 0; i < 40; i++)
            {
                int damage = HitDamage(ball, zombie);
                // Each hit in the combo must do at least as much as the one before.
                Assert.True(damage >= last);
                last = damage;
            }
            Assert.Equal(41, battle.comboManager.CurrentCombo);
            Assert.True(last > first);

            ball.OnRetrieved();
            // Retrieving the ball stops the combo once and reports 41.
            Assert.Equal(new[] { 41 }, stops);
            Assert.Equal(0, battle.comboManager.CurrentCombo);
            Assert.Equal(41, battle.comboManager.HighestCombo);
            // With the combo back at 0, the next hit equals the first one again.
            Assert.Equal(first, HitDamage(ball, zombie));
        }
        finally
        {
            ComboManager.OnComboStop -= onStop;
        }
    }

    [Fact]
    public void ComboDamageChallengeMultipliesTheComboBonus()
    {
        var zombie = MakeZombie(health: 100000f);
        MakeZombie();
        var ball = MakeBall();
        // 49 hits take the combo to 49 before the measured hit.
        for (int i = 0; i < 49; i++) Hit(ball, zombie);
        int plainHit = DamageCalculator.Calculate(hero, zombie.GetClassInstance(), 1f, null, ball.damageParam).damage;
        // The bonus is the 50th hit's damage minus a calculation made with no ball object.
        int bonus = HitDamage(ball, zombie) - plainHit;
        ball.OnRetrieved();

        // The challenge is tracked from here on, so the second run of 50 hits takes its augment.
        ScriptableObject.CreateInstance<LevelChallengeComboDamageAugment>().StartTracking();
        for (int i = 0; i < 49; i++) Hit(ball, zombie);
        int augmented = HitDamage(ball, zombie) - plainHit;

        Assert.True(bonus > 0);
        // The augmented bonus must be double the plain one, with one point of room for rounding.
        Assert.InRange(augmented, 2 * bonus, 2 * bonus + 1);
    }

    [Fact]
    public void AStoppedComboCountsTowardsComboQuests()
    {
        // A combo quest with target 10, counted in a single sitting.
        var quest = new ComboQuest(10, ComboQuest.countType.singleSitting);
        quest.setQuestState(Quest.QuestState.inprogress);
        // What the quest pool holds once the player's quests are loaded.
        Singleton<QuestPool>.Instance.quests = new List<Quest> { quest };
        // The quest is filed in a bucket under the combo classification.
        Singleton<QuestPool>.Instance.questBuckets.Add(new QuestBucket(QuestClassification.combo, quest));
        var zombie = MakeZombie(health: 100000f);
        MakeZombie();
        var ball = MakeBall();

        for (int i = 0; i < 6; i++) Hit(ball, zombie);
        ball.OnRetrieved();
        // A stopped combo of 6 gives progress 6, still short of 10.
        Assert.Equal(6, quest.getProgressInteger());
        Assert.Equal(Quest.QuestState.inprogress, quest.getQuestState());

        for (int i = 0; i < 12; i++) Hit(ball, zombie);
        ball.OnRetrieved();
        // A stopped combo of 12 reaches the target of 10 and completes the quest.
        Assert.Equal(Quest.QuestState.complete, quest.getQuestState());
    }
}

/// <summary>
/// Skill values that grow with level, and skill stacks that feed battle attributes.
/// </summary>
public class CombatSkillValueTests : CombatTest
{
    [Fact]
    public void GrowableValueJoinsASkillsNumbersFromItsLevelOn()
    {
        // Bully low hp enemy: hits on zombies under the health threshold are multiplied, and a
        // growable bonus joins the multiplier from level 3.
        var go = new GameObject("PassiveSkill_BullyLowHpEnemy");
        // The skill's GameObject stays inactive while its fields and owner are set, then wakes.
        go.SetActive(false);
        var skill = go.AddComponent<PassiveSkill_BullyLowHpEnemy>();
        skill.baseDamageMultiplier = 0.5f;
        skill.damageMultiplierIncrement = 0.25f;
        skill.damageMultiplier_v2 = new SkillGrowableValue_Float { baseValue = 1f, growth = 0.5f, level = 3 };
        // Both levels are set far above the levels 1 to 4 used here.
        skill.extraDamage_level = 99;
        skill.antiFury_level = 99;
        skill.SetOwner(hero);
        go.SetActive(true);
        var zombie = MakeZombie(health: 10000f);
        // The zombie is at 2000 of 10000 HP, a fifth of its maximum.
        zombie.CurrentHP = 2000;

        int Taken(int level)
        {
            // Each call sets the level, deals 100 and returns the health lost.
            skill.Level = level;
            int before = zombie.CurrentHP;
            zombie.OnApplyDamage(new CalculatedDamageData(100, Relation.none, false));
            return before - zombie.CurrentHP;
        }

        // The expected numbers match 100 × (1 + m). m is 0.5 plus 0.25 per level above 1. From
        // level 3, the growable value of 1 plus 0.5 per level above 3 is added. So level 3: 1.0 +
        // 1.0 gives 300; level 4: 1.25 + 1.5 gives 375.
        Assert.Equal(150, Taken(1));
        Assert.Equal(175, Taken(2));
        Assert.Equal(300, Taken(3));
        Assert.Equal(375, Taken(4));
    }

    [Fact]
    public void BoostAttackStacksLostWhenItsHeroFallsTakeTheExtraBuffWithThem()
    {
        // Arcane charge from level 6: each stack raises bullseye damage and cuts the reload time;
        // a fallen hero's passive skills are switched off, which clears the stacks.
        hero.MyGameObject = new GameObject("Hero");
        var go = new GameObject("PassiveSkill_BoostAttack_2");
        go.SetActive(false);
        var skill = go.AddComponent<PassiveSkill_BoostAttack_2>();
        skill.magicModValue_v2 = new SkillGrowableValue_Int();
        skill.extraBuff_reloadingReduction = new SkillGrowableValue_Float { baseValue = 1f, level = 6 };
        skill.extraBuff_bullseyeDamage = new SkillGrowableValue_Float { baseValue = 0.5f, level = 6 };
        skill.arcaneExplosion_level = 99;
        // SkillMeta gives a maximum of 10, so Level 6 is within range.
        skill.SkillMeta = new SkillMetaData(new SkillMetaData.SerializedData { id = "PassiveSkill_BoostAttack_2", maxLevel = 10 });
        skill.Level = 6;
        skill.SetOwner(hero);
        go.SetActive(true);
        // Both battle values are read before any stack is added.
        float bullseye = battle.BullsEyeDamageMultiplier.CurrentValue;
        float reload = battle.reloadingCooldownAttribute.CurrentValue;

        skill.AddStack();
        skill.AddStack();
        // Two stacks add 0.5 each to the bullseye multiplier.
        Assert.Equal(bullseye + 1f, battle.BullsEyeDamageMultiplier.CurrentValue, 4);

        // Switching the skill's GameObject off stands for the fallen hero's skills being switched
        // off. The stacks go to 0, and both battle values must return to what they were.
        go.SetActive(false);
        Assert.Equal(0, skill.StackLevel);
        Assert.Equal(bullseye, battle.BullsEyeDamageMultiplier.CurrentValue, 4);
        Assert.Equal(reload, battle.reloadingCooldownAttribute.CurrentValue, 4);
    }
}

/// <summary>
/// Zombie tier objects, elite eye count and timed attribute boosts.
/// </summary>
public class ZombieTierAndBoostTests : CombatTest
{
    /// <summary>A walker with its zombie logic, one elite eye and one object for each high tier.</summary>
    ZombieLogic MakeZombieLogic()
    {
        DamagableZombieLogic damagable = MakeZombie(health: 100f);
        // The zombie also gets an ElementOwner component.
        damagable.gameObject.AddComponent<ElementOwner>();
        var logic = damagable.gameObject.AddComponent<ZombieLogic>();
        logic.fx_elite_eyes = new[] { Child(damagable.gameObject, "Eye") };
        logic.tier_2_objects = new[] { Child(damagable.gameObject, "Tier2") };
        logic.tier_3_objects = new[] { Child(damagable.gameObject, "Tier3") };
        // All three parts start hidden, so only SetTier can show them.
        foreach (GameObject part in new[] { logic.fx_elite_eyes[0], logic.tier_2_objects[0], logic.tier_3_objects[0] })
            part.SetActive(false);
        logic.SetClassInstance(damagable.GetClassInstance());
        return logic;
    }

    /// <summary>
    /// A zombie set to a lower tier shows only that tier's objects, and its elite eyes, lit once
    /// however often it is set, give their count back.
    /// </summary>
    [Fact]
    public void ALowerTierHidesTheHigherTiersObjectsAndEyesCountOnce()
    {
        ZombieLogic zombie = MakeZombieLogic();
        // eliteEyeHaloAmount is static, so the case measures from its value at the start.
        int eyes = ZombieLogic.eliteEyeHaloAmount;

        zombie.SetTier(3);
        zombie.SetTier(2);
        Assert.True(zombie.tier_2_objects[0].activeSelf);
        Assert.False(zombie.tier_3_objects[0].activeSelf);
        // The eye is lit by both SetTier calls but counted once.
        Assert.Equal(eyes + 1, ZombieLogic.eliteEyeHaloAmount);

        zombie.SetTier(1);
        Assert.False(zombie.tier_2_objects[0].activeSelf);
        // Tier 1 hides the tier 2 object and gives the eye's count back.
        Assert.Equal(eyes, ZombieLogic.eliteEyeHaloAmount);
    }

    /// <summary>A timed health boost from a modifier group lifts the zombie's maximum and gives it back when it ends.</summary>
    [Fact]
    public void ATimedHealthBoostEndsOnTheHealthMaximumToo()
    {
        ZombieLogic zombie = MakeZombieLogic();
        var health = zombie.GetComponent<DamagableZombieLogic>();
        var group = new GameObject("Spawner").AddComponent<ZombieAttributeModifierGroup>();
        // Health doubles for 1 second.
        group.mods = new[] { new CharacterAttributeModifier(CharacterAttributeName.Health, 2f, AttributeModifierAlgorithmType.LinearMultiplication) { modDuration = 1f } };

        group.ApplyMod(zombie);
        // A maximum of 100 becomes 200.
        Assert.Equal(200, health.MaxHP);

        EngineLoop.Run(90);
        // 90 frames is past the 1 second, so the maximum is back at 100.
        Assert.Equal(100, health.MaxHP);
    }
}

/// <summary>
/// A summoner's death and the bombs it activated.
/// </summary>
public class ZombieSummonerBombTests : CombatTest
{
    /// <summary>A summoner's death spares a bomb it threw that went back to the pool and was handed out again.</summary>
    [Fact]
    public void ASummonersDeathSparesABombThePoolHandedOutAgain()
    {
        var go = new GameObject("Summoner");
        // The summoner is built inactive so its rigidbody, zombie logic and attackable part are
        // present before it wakes.
        go.SetActive(false);
        go.AddComponent<Rigidbody>();
        go.AddComponent<ZombieLogic>();
        go.AddComponent<SimpleAttackable>();
        var summoner = go.AddComponent<ZombieSummonerSpellCaster>();
        go.SetActive(true);
        // The summoner is given a bare Ship GameObject as its attack target.
        go.GetComponent<SimpleAttackable>().SetAttackTarget(new GameObject("Ship"));
        DamagableZombieLogic bomb = MakeZombie();
        // The bomb is a zombie from MakeZombie that the summoner activates as its own.
        summoner.ActivateZombie(bomb.gameObject.AddComponent<ZombieLogic>());

        // Back to the pool (ZombiePool.Add), then spawned again for another owner (ZombiePool.Spawn).
        bomb.gameObject.SetActive(false);
        EngineLoop.RunFrame();
        bomb.gameObject.SetActive(true);
        // The summoner dies after its old bomb has been handed out again, and the bomb must still
        // be alive.
        summoner.OnDeath();

        Assert.False(bomb.IsDead);
    }
}

/// <summary>
/// The zombie pool's caches across two stages.
/// </summary>
public class ZombiePoolCacheTests : CombatTest
{
    /// <summary>The walkers cached for an earlier stage are still handed out after a later stage adds more.</summary>
    [Fact]
    public void WalkersCachedForTwoStagesAreAllHandedOutBeforeANewOneIsBuilt()
    {
        // One walker row with useObjectPool set, so the pool caches walkers rather than building
        // each one.
        var row = new ZombieData { name = "Walker", star = 1, useObjectPool = true, Health = 60f, MovementSpeed = 1f };
        // The zombie database is given to the configuration as JSON under the "zombie" key.
        Singleton<GlobalGameController>.Instance.m_Configuration = new ConfigurationDataRaw { files = { { "zombie", JsonUtility.ToJson(new ZombieDatabase { pool = { row } }) } } };
        var pool = Singleton<ZombiePool>.Instance;
        pool.StartCoroutine(pool.Init());
        // Init runs as a coroutine, given two frames.
        EngineLoop.Run(2);
        // The first stage asks for one walker and the second for two, each cached in its own
        // coroutine over five frames.
        for (int walkers = 1; walkers <= 2; walkers++)
        {
            var stageGo = new GameObject("Stage");
            for (int i = 0; i < walkers; i++)
                Part<ZombiePlaceholder>(stageGo, "Walker").units = new List<ZombiePlaceHolderUnit> { new ZombiePlaceHolderUnit("Walker") };
            pool.StartCoroutine(pool.CreateZombieCachesOfStage(stageGo.AddComponent<LevelLogic>()));
            EngineLoop.Run(5);
        }
        // Counted once both stages are cached.
        int built = pool.transform.childCount;

        pool.Spawn("Walker");
        pool.Spawn("Walker");

        // Two spawns must leave the pool's child count unchanged, meaning no new walker was built.
        Assert.Equal(built, pool.transform.childCount);
    }
}

/// <summary>
/// A mole zombie surfacing.
/// </summary>
public class ZombieMoleTests : CombatTest
{
    /// <summary>A mole told to crawl onto the ground calls back once its dig-out ends.</summary>
    [Fact]
    public void AMoleCrawlingOntoTheGroundCallsBackWhenItIsOut()
    {
        var go = new GameObject("Mole");
        go.SetActive(false);
        go.AddComponent<CapsuleCollider>();
        go.AddComponent<Rigidbody>();
        go.AddComponent<EffectableObject>();
        // Built like MakeZombie, with a mole logic and a hole object added, but never registered
        // with the stage.
        var damagable = go.AddComponent<DamagableZombieLogic>();
        damagable.doShowDamage = false;
        damagable.showHPBar = false;
        var mole = go.AddComponent<ZombieMoleLogic>();
        mole.hole = Child(go, "Hole");
        go.SetActive(true);
        ZombieLogic surfaced = null;

        // The callback takes a ZombieLogic, and the mole itself is expected in it.
        mole.CrawlOntoGround(z => surfaced = z);
        // The dig-out animation's last event.
        mole.ExitUnderground();

        Assert.Same(mole, surfaced);
    }
}

/// <summary>
/// How the ballista overdrive skill ends.
/// </summary>
public class CombatBallistaOverdriveTests : CombatTest
{
    /// <summary>The last ballista overdrive shot, neither hitting a zombie nor landing, ends the skill once its ball is retrieved.</summary>
    [Fact]
    public void TheLastShotThatNeitherHitsNorLandsEndsTheSkill()
    {
        PinballGameLogic ball = MakeBall();
        // The hero's inactive GameObject carries a HeroLogic whose ball is the one from MakeBall.
        hero.MyGameObject = new GameObject("Hero");
        hero.MyGameObject.SetActive(false);
        hero.MyGameObject.AddComponent<HeroLogic>().MyBall = ball;
        var cannonGo = new GameObject("Cannon");
        cannonGo.SetActive(false);
        var cannon = cannonGo.AddComponent<CannonLogic>();
        // The cannon gets a shoot point and is set into the battle's private cannon field through
        // reflection.
        cannon.shootPoint = Child(cannonGo, "ShootPoint").transform;
        typeof(BattleController).GetField("cannon", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(battle, cannon);
        // The skill's shots go without strategy mode's slow motion, which the combat world lacks.
        battle.slowmotionInStrategyMode = false;
        var ui = new GameObject("BattleUI");
        ui.SetActive(false);
        var battleUI = ui.AddComponent<BattleUILogic>();
        // A minimal battle UI with a result page, a time counter and the skill and reload buttons.
        battleUI.postBattlePanel = Part<UIBattleResultPage>(ui, "PostBattlePanel");
        battleUI.timeCounter = Part<PhaseTimeCounter>(ui, "TimeCounter");
        ui.SetActive(true);
        var buttons = new GameObject("Buttons");
        buttons.SetActive(false);
        battleUI.battleButtonSkill = buttons.AddComponent<BattleButtonSkill>();
        battleUI.battleButtonReload = buttons.AddComponent<BattleButtonReload>();
        var go = new GameObject("UltimateSkill_BallistaOverdrive");
        go.SetActive(false);
        var skill = go.AddComponent<UltimateSkill_BallistaOverdrive>();
        skill.explosion_damageMul_tier2 = new SkillGrowableValue_Float();
        skill.SkillMeta = new SkillMetaData(new SkillMetaData.SerializedData { id = "UltimateSkill_BallistaOverdrive", maxLevel = 10 });
        skill.Level = 1;
        // One shot at most, so the first shot is also the last.
        skill.baseMaxShootAmount = 1;
        skill.SetOwner(hero);
        go.SetActive(true);

        // Casting begins at the origin with no target.
        skill.CastSkillBegan(null, Vector3.zero);
        EngineLoop.RunFrame();
        cannon.RetrieveBall(ball);
        // The ball goes back into the cannon and is released forward, where there is no zombie and
        // nothing for it to land on.
        cannon.ReleaseBall(Vector3.forward);
        // Seven seconds later, the skill, the cannon's overdrive and the hidden skill button must
        // all be off.
        EngineLoop.Run(7 * 60);

        Assert.False(skill.IsActivated);
        Assert.False(battle.Cannon.BallistaOverdriveActive);
        Assert.False(battleUI.battleButtonSkill.forceHidden);
    }
}

/// <summary>
/// The frost wyrm skill's expiry.
/// </summary>
public class CombatFrostWymnShadowTests : CombatTest
{
    /// <summary>The frost wyrm at level 3 (11 bullets) releases 11 soul projectiles when it expires.</summary>
    [Fact]
    public void TheExpiringWyrmFiresItsWholeBulletAmount()
    {
        PinballGameLogic ball = MakeBall();
        hero.MyGameObject = new GameObject("Hero");
        hero.MyGameObject.SetActive(false);
        hero.MyGameObject.AddComponent<HeroLogic>().MyBall = ball;
        var go = new GameObject("UltimateSkill_FrostWymnShadow");
        go.SetActive(false);
        var skill = go.AddComponent<UltimateSkill_FrostWymnShadow>();
        skill.wymn_touchDamageMultiplier = new SkillGrowableValue_Float();
        skill.wymn_touchDamageMultiplier_tier2 = new SkillGrowableValue_Float();
        skill.extraDamageMultiplierIncrement_tier2 = new SkillGrowableValue_Float();
        skill.antiNonFrozen_damageMul = new SkillGrowableValue_Float();
        // Both loaded assets get the components the skill uses: FrostWymn on the wyrm and
        // GenericAmmo on the soul.
        skill.fx_wymn_prefab = Resources.Load<GameObject>("Prefabs/Skills/FrostWymn");
        skill.fx_wymn_prefab.AddComponent<FrostWymn>();
        skill.ammo_wymnSoul = Resources.Load<GameObject>("Prefabs/Skills/WymnSoul");
        skill.ammo_wymnSoul.AddComponent<GenericAmmo>();
        skill.SkillMeta = new SkillMetaData(new SkillMetaData.SerializedData { id = "UltimateSkill_FrostWymnShadow", maxLevel = 10 });
        skill.Level = 3;
        skill.SetOwner(hero);
        go.SetActive(true);
        // FindObjectsOfType with true counts inactive objects too, so the difference below counts
        // pooled souls as well.
        int before = Object.FindObjectsOfType<GenericAmmo>(true).Length;

        skill.CastSkillBegan(null, Vector3.zero);
        // Thirteen seconds take the wyrm through to its expiry.
        EngineLoop.Run(13 * 60);

        Assert.False(skill.IsActivated);
        // The object pool keeps one inactive template of the soul beside the souls it spawned.
        Assert.Equal(11 + 1, Object.FindObjectsOfType<GenericAmmo>(true).Length - before);
    }
}

/// <summary>
/// Bomb area damage, a sword bounce with no owner, and touch damage.
/// </summary>
public class CombatBombAndContactTests : CombatTest
{
    /// <summary>A bomb whose area query finds the given zombie, as the physics engine would.</summary>
    class BombBesideZombie : GenericBomb
    {
        /// <summary>
        /// The collider that the area query reports.
        /// </summary>
        public Collider zombie;

        /// <summary>
        /// Puts the one collider into the inherited heap buffer and reports a count of 1.
        /// </summary>
        public override int CheckAviableTargetsInArea()
        {
            heap[0] = zombie;
            return 1;
        }
    }

    [Fact]
    public void ABombWithoutAnExplosionEffectStillHurtsWhatIsInRange()
    {
        var zombie = MakeZombie(health: 500f);
        var go = new GameObject("Bomb");
        go.SetActive(false);
        var bomb = go.AddComponent<BombBesideZombie>();
        // No object pool and no camera shake. Fixed damage of 100 that ignores defense.
        bomb.useObjectPool = false;
        bomb.hasCameraShake = false;
        bomb.damageParam = new DamageCalculator.Param { damageMode = DamageMode.fixedValue, baseDamage = 100f, ignoreDefense = true };
        bomb.zombie = zombie.GetComponent<Collider>();
        go.SetActive(true);
        bomb.SetOwner(hero);

        // Explode finds the zombie through the overridden area query.
        bomb.Explode(0);

        // 500 − 100 = 400.
        Assert.Equal(400, zombie.CurrentHP);
    }

    [Fact]
    public void ASwordBounceWithNoOwnerLeavesWhenItArrives()
    {
        var zombie = MakeZombie(health: 500f);
        var bounce = new GameObject("MillionSwordBounce").AddComponent<MillionSwordSubmunition>();
        bounce.flyTime = 0.5f;
        // Aimed at the origin against the zombie, with no owner set.
        bounce.SetTarget(Vector3.zero, zombie.transform);

        EngineLoop.Run(60);

        // After one second the bounce has been destroyed and the zombie is unhurt.
        Assert.True(bounce == null);
        Assert.Equal(500, zombie.CurrentHP);
    }

    /// <summary>A target that keeps the last hit it took.</summary>
    class HitTaker : MonoBehaviour, IOnAppyDamage
    {
        /// <summary>
        /// The last damage data passed to OnApplyDamage, read back by the touch case.
        /// </summary>
        public CalculatedDamageData last;

        public void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true)
        {
            last = damageData;
        }
    }

    [Fact]
    public void TouchDamageInMultiplierModeKeepsItsOwnersElement()
    {
        var go = new GameObject("FireWall");
        var touch = go.AddComponent<DamagableOnTouch>();
        // Multiplier mode, touching only the Enemy layer, owned by the fire hero.
        touch.damageMode = DamagableOnTouch.DamageMode.multiplier;
        touch.damagableLayerWhenTouching = LayerMask.GetMask("Enemy");
        touch.SetOwner(hero);
        var target = new GameObject("Target");
        target.layer = LayerMask.NameToLayer("Enemy");
        var collider = target.AddComponent<CapsuleCollider>();
        var taker = target.AddComponent<HitTaker>();

        // The target's collider is sent to the wall's trigger handler as the physics engine would
        // send it.
        go.SendMessage("OnTriggerEnter", collider, SendMessageOptions.RequireReceiver);

        // The damage must equal the hero's attack rounded to an integer, and the element must be
        // the owner's fire.
        Assert.Equal(Mathf.RoundToInt(hero.GetAttribute(CharacterAttributeName.Attack).CurrentValue), taker.last.damage);
        Assert.Equal(ElementType.Fire, taker.last.elementType);
    }
}

/// <summary>
/// A costume buff that moves element attack to attack.
/// </summary>
public class CombatCostumeBuffTests : CombatTest
{
    /// <summary>
    /// Each hero moves 40 percent of its own element attack to attack while the buff runs, and
    /// gets both back when it stops; a second run converts once again.
    /// </summary>
    [Fact]
    public void SteamPunkMovesFortyPercentOfEachHerosElementAttackToAttackUntilItStops()
    {
        var second = AddSecondHero();
        // The second hero's element attack is 100, so its move is exactly 40.
        second.Attribute_ElementDamage.AddModifier(new AttributeModifier(100f, AttributeModifierAlgorithmType.Equal));
        var buff = ScriptableObject.CreateInstance<Buff_SteamPunk>();
        float attack = hero.Attribute_Damage.CurrentValue;
        float element = hero.Attribute_ElementDamage.CurrentValue;
        float secondAttack = second.Attribute_Damage.CurrentValue;

        for (int run = 0; run < 2; run++)
        {
            // A new costume GameObject for each run, with Stop in finally so a failing check still
            // ends the buff.
            buff.Run(new GameObject("SteamPunkCostume"));
            try
            {
                // Hero element attack 40 leaves 24, and attack gains round(16) = 16.
                Assert.Equal(element * 0.6f, hero.Attribute_ElementDamage.CurrentValue, 3);
                Assert.Equal(attack + Mathf.RoundToInt(element * 0.4f), hero.Attribute_Damage.CurrentValue, 3);
                Assert.Equal(60f, second.Attribute_ElementDamage.CurrentValue, 3);
                Assert.Equal(secondAttack + 40f, second.Attribute_Damage.CurrentValue, 3);
            }
            finally
            {
                buff.Stop();
            }
            // After Stop, both heroes are back at their values from before the buff.
            Assert.Equal(element, hero.Attribute_ElementDamage.CurrentValue, 3);
            Assert.Equal(attack, hero.Attribute_Damage.CurrentValue, 3);
            Assert.Equal(100f, second.Attribute_ElementDamage.CurrentValue, 3);
            Assert.Equal(secondAttack, second.Attribute_Damage.CurrentValue, 3);
        }
    }
}

/// <summary>
/// The rehit modifier's backstab strikes.
/// </summary>
public class CombatRehitBackstabTests : CombatTest
{
    /// <summary>
    /// With the marked zombie and one other alive, every backstab strike, which leaves out the
    /// marked one, lands on the other zombie and counts a combo.
    /// </summary>
    [Fact]
    public void EveryBackstabStrikeLandsOnTheOneOtherZombie()
    {
        var marked = MakeZombie(health: 100000f);
        var other = MakeZombie(health: 100000f);
        var ball = MakeBall();
        var rehit = Part<BallModifier_Rehit>(ball.gameObject, "RehitModifier");
        rehit.SkillMeta = new SkillMetaData(new SkillMetaData.SerializedData { id = "BallModifier_Rehit", maxLevel = 10 });
        // Level 10 with 50 backstab strikes, owned by the hero and set as the ball's modifier.
        rehit.Level = 10;
        rehit.backstab_amount = 50;
        rehit.SetOwner(hero);
        ball.m_Modifier = rehit;

        // The first hit marks the zombie; the ninth, with eight hits on the mark counted, starts the backstab.
        for (int i = 0; i < 9; i++)
            Hit(ball, marked);
        int comboBefore = battle.comboManager.CurrentCombo;
        // Eight seconds for the backstab to finish.
        EngineLoop.Run(8 * 60);

        // Each of the 50 strikes adds one combo, and the other zombie has lost health.
        Assert.Equal(comboBefore + 50, battle.comboManager.CurrentCombo);
        Assert.True(other.CurrentHP < 100000);
    }
}
