/*
 * Exercises battle flow, star rating, challenges, waves, survival schedules, map progress and hero
 * skills through xUnit tests built on live Unity objects. BattleTest sets up the global
 * controller, a player fighting level 4 with level 5 pending, and a battle scene. Each test then
 * adds stages and waves, calls BeginBattle, spawns, hits or kills objects, and advances time with
 * RunSeconds or EngineLoop. It then asserts on battle state, challenge state or saved level
 * progress. Time passes only when a test runs the engine loop, which RunSeconds counts at 60
 * frames per second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// A battle in progress, as the map and the battle scene leave it. The global controller makes its
/// player (its private LoadPlayer, the step start-up takes); what start-up and the map's
/// EnterBattle would have set (the level meta list, the level's generation data, the title data,
/// the level point and its pending unlocks) is set directly. The battle scene's objects are built
/// with the game's components: the battle controller with its star rating logic and combo manager,
/// the battle UI with its result page and counters, the pinball utility, and the stages. The
/// battle controller takes its stages from the loaded level scenes in Initalize, which needs the
/// scene's ship, cannon, camera and screen fader; here the stages are handed to it, and
/// BeginBattle leaves it where StartBattle and StartStage do.
/// </summary>
public abstract class BattleTest : GameTest
{
    /// <summary>
    /// The level being fought; its progress entry becomes the current level point in the
    /// constructor, and assertions read it back through Level(levelId).
    /// </summary>
    protected const int levelId = 4;
    /// <summary>
    /// The only pending unlock; a won battle is expected to make it justUnlocked, and a lost one to
    /// leave it locked.
    /// </summary>
    protected const int nextLevelId = 5;

    protected readonly GlobalGameController game;
    protected readonly Player player;
    protected readonly DynamicLevelGenerationData levelData;
    protected readonly BattleController battle;
    protected readonly LevelStarRatingLogic rating;
    protected readonly List<LevelLogic> stages = new List<LevelLogic>();

    protected BattleTest()
    {
        game = Singleton<GlobalGameController>.Instance;
        game.m_initData = new GlobalGameInitData();
        game.m_Configuration = new ConfigurationDataRaw();
        // LoadPlayer is private, so it is called by reflection; CurrentPlayer is read only after
        // it, and every coin, progress and meta-info assertion goes through this player.
        Invoke(game, "LoadPlayer");
        player = game.CurrentPlayer;
        // Start-up reads these from the configuration and the title data.
        SetField(game, "levelMetaInfoList", new LevelMetaInfoList(game.m_Configuration));
        // Title data starts as an empty dictionary for every test.
        Singleton<PlayFabManager>.Instance.playfabTitleData = new Dictionary<string, string>();

        // The map enters the battle of level 4 with level 5 waiting behind it.
        levelData = ScriptableObject.CreateInstance<DynamicLevelGenerationData>();
        levelData.starRatingParameters.Init();
        // The private field is set directly, and later tests add thresholds and rewards through
        // levelData.starRatingParameters, the value also handed to the rating logic below.
        SetField(game, "dynamicLevelGenerationData", levelData);
        // Level 4's progress entry, requested with unFinished as its status if it has to be added,
        // becomes the level point the battle settles.
        game.currentLevelPointData = player.currentSave.mapData.GetOrAddLevelProgressData(levelId, LevelStatus.unFinished);
        game.pendingUnlockList = new List<int> { nextLevelId };

        var ui = new GameObject("BattleUI");
        // The UI object stays inactive while its fields are assigned, so BattleUILogic's Awake and
        // OnEnable run only on activation, with the result page and counters already in place.
        ui.SetActive(false);
        var battleUI = ui.AddComponent<BattleUILogic>();
        var resultPage = new GameObject("PostBattlePanel");
        // The result page object is never activated, so its components do not wake in these tests.
        resultPage.SetActive(false);
        battleUI.postBattlePanel = resultPage.AddComponent<UIBattleResultPage>();
        battleUI.timeCounter = new GameObject("TimeCounter").AddComponent<PhaseTimeCounter>();
        battleUI.coinsInBattle = new GameObject("CoinsInBattle").AddComponent<UIDynamicNumber>();
        battleUI.diamondsInBattle = new GameObject("DiamondsInBattle").AddComponent<UIDynamicNumber>();
        ui.SetActive(true);

        var utility = new GameObject("PinballUtility");
        utility.AddComponent<CameraShakeLanvirel>();
        utility.AddComponent<SlowMotion>();
        // Added last on an active object, so its Awake runs with the camera shake and slow motion
        // components already on the same object.
        utility.AddComponent<PinballUtility>();

        var battleObject = new GameObject("BattleController");
        // Inactive while the three components go on, so the battle controller wakes with its
        // rating logic and combo manager both present.
        battleObject.SetActive(false);
        rating = battleObject.AddComponent<LevelStarRatingLogic>();
        battle = battleObject.AddComponent<BattleController>();
        battle.comboManager = battleObject.AddComponent<ComboManager>();
        battleObject.SetActive(true);
        rating.parameters = levelData.starRatingParameters;
        // Both lists start empty; TrackChallenge appends to challenges, and one test appends a
        // combo mod to levelMods.
        battle.challenges = new List<LevelChallenge>();
        battle.levelMods = new List<LevelChallenge>();
    }

    /// <summary>
    /// Calls a non-public instance method with no arguments, looked up on the runtime type.
    /// GetMethod returns null for a wrong name, so a misspelling fails with a
    /// NullReferenceException rather than an assertion.
    /// </summary>
    static void Invoke(object target, string method)
    {
        target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, null);
    }

    /// <summary>
    /// Writes a non-public instance field of the runtime type. A wrong name makes GetField return
    /// null and the call throw, and a value of the wrong type makes SetValue throw an
    /// ArgumentException.
    /// </summary>
    static void SetField(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    /// <summary>A stage of the level with the given phase lengths and low-enemy thresholds.</summary>
    protected LevelLogic AddStage(int[] phaseDuration = null, int[] phaseLowEnemyThreshold = null)
    {
        var go = new GameObject("Stage " + stages.Count);
        // Built inactive with its Actor Group child in place, so LevelLogic wakes with its data
        // assigned and its children present.
        go.SetActive(false);
        new GameObject("Actor Group").transform.SetParent(go.transform);
        var stage = go.AddComponent<LevelLogic>();
        stage.data = ScriptableObject.CreateInstance<LevelLogicData>();
        // A stage added with no arguments gets zero-length arrays rather than nulls.
        stage.data.phaseDuration = phaseDuration ?? new int[0];
        stage.data.phaseLowEnemyThreshold = phaseLowEnemyThreshold ?? new int[0];
        // Elite and normal data are one object, so a battle set to elite difficulty sees the same
        // phase lengths and thresholds.
        stage.elite_data = stage.data;
        go.SetActive(true);
        // ScenesGroup numbers the stages in their order.
        stage.LevelID = stages.Count;
        // The count is read before the add, so the first stage gets LevelID 0 and the second 1;
        // this list order is the order BeginBattle hands to the controller.
        stages.Add(stage);
        return stage;
    }

    protected static ZombieWave AddWave(LevelLogic stage, int phase)
    {
        // The wave tests show that after AddWave on this wave, its stage does not clear until
        // CompleteWave is called.
        var wave = new GameObject("Wave").AddComponent<ZombieWave>();
        wave.transform.SetParent(stage.transform);
        wave.phase = phase;
        return wave;
    }

    /// <summary>
    /// What Initalize, StartBattle and StartStage leave: the stages initialised, the player's and the
    /// battle's counters cleared, the battle in its stage and the first stage started.
    /// </summary>
    protected void BeginBattle()
    {
        // A battle with no stages gets one default stage, so CurrentStage below has something to
        // start.
        if (stages.Count == 0)
            AddStage();
        // The controller's private stage list is replaced by this same list object, so the stages
        // keep the order AddStage created them in.
        SetField(battle, "stages", stages);
        foreach (LevelLogic stage in stages)
            stage.Initialize();
        // Cleared here so coin assertions, such as the 20 gold reward, count only what this battle
        // pays.
        player.collectedCoins = 0;
        player.collectedDiamonds = 0;
        battle.LevelBank = new Dictionary<ItemType, int> { { ItemType.gold, 0 }, { ItemType.gems, 0 } };
        // The state is set before StartStage, so the stage starts with the battle already inStage.
        battle.CurrentBattleState = BattleController.State.inStage;
        battle.CurrentStage.StartStage();
    }

    /// <summary>A challenge of the level, tracked from the battle's start.</summary>
    protected LevelChallenge TrackChallenge(LevelChallenge.Type type, string param1 = "", string param2 = "")
    {
        // The factory builds the challenge from its data, so its concrete class depends on the
        // type; empty params are passed when a test gives none.
        LevelChallenge challenge = LevelChallenge.GetChallengeInstance(new LevelChallengeData(type) { param1 = param1, param2 = param2 });
        // Tracking starts before the battle lists the challenge, so events from here on count
        // toward it.
        challenge.StartTracking();
        battle.challenges.Add(challenge);
        return challenge;
    }

    /// <summary>A zombie spawned on the current stage.</summary>
    protected GameObject SpawnZombie(int score = 0)
    {
        // Placed on the Enemy layer, with a rigidbody, a box collider and an effect receiver added
        // before the damage logic.
        var go = new GameObject("Male") { layer = LayerMask.NameToLayer("Enemy") };
        go.AddComponent<Rigidbody>();
        go.AddComponent<BoxCollider>();
        go.AddComponent<EffectableObject>();
        var zombie = new Zombie("Male");
        // The star tests kill a zombie with score 250 and expect the total to rise by exactly 250.
        zombie.LoadData(new ZombieData { name = "Male", score = score });
        go.AddComponent<DamagableZombieLogic>().SetClassInstance(zombie);
        // The current stage counts this zombie among its living ones, which keeps the stage from
        // clearing until the zombie is killed.
        battle.CurrentStage.AddZombie(go);
        return go;
    }

    protected static GameObject Damagable(string layer)
    {
        // A bare damageable unit on the named layer, not added to the stage. Tests use Character
        // for a human that dies and Enemy for a kill that challenges count.
        var go = new GameObject(layer + " unit") { layer = LayerMask.NameToLayer(layer) };
        go.AddComponent<DamagableLogic>();
        return go;
    }

    /// <summary>A hit of the given damage.</summary>
    protected static void Hit(GameObject target, int damage)
    {
        // Damage goes straight to OnApplyDamage with Relation.none; tests pass 1000 to kill the
        // unit outright.
        target.GetComponent<DamagableLogic>().OnApplyDamage(new CalculatedDamageData(damage, Relation.none, false));
    }

    /// <summary>Kills the object through its IDeath handlers, as the game does.</summary>
    protected static void Kill(GameObject target)
    {
        // ExecuteEvents calls OnDeath on every component of the target that implements IDeath,
        // with no event data; unlike Hit, no damage step is involved.
        ExecuteEvents.Execute<IDeath>(target, null, (x, y) => x.OnDeath());
    }

    protected static void RunSeconds(float seconds)
    {
        // Seconds become frames at 60 per second, rounded up: 1.5 seconds runs 90 frames, and 0.01
        // seconds still runs one.
        EngineLoop.Run(Mathf.CeilToInt(seconds * 60f));
    }

    protected LevelPointProgressData Level(int id)
    {
        // The progress entry of any level, added if missing; status and star assertions read st,
        // n, e and c from it.
        return player.currentSave.mapData.GetOrAddLevelProgressData(id);
    }

    /// <summary>The level meta configuration file as start-up loads it.</summary>
    protected void LoadLevelMeta(string json)
    {
        // Replaces the level meta file in the configuration and rebuilds the list from it, as the
        // constructor did with the empty configuration.
        game.m_Configuration.files["levelMeta"] = json;
        SetField(game, "levelMetaInfoList", new LevelMetaInfoList(game.m_Configuration));
    }
}

public class BattleResultTests : BattleTest
{
    [Fact]
    public void ClearingTheLastStageWinsTheBattleFinishesTheLevelAndUnlocksTheNext()
    {
        BeginBattle();
        Kill(SpawnZombie());
        // Two seconds give the stage clear, the battle end and the level settlement time to run
        // before the asserts.
        RunSeconds(2f);

        Assert.Equal(BattleController.State.battleOver, battle.CurrentBattleState);
        Assert.Equal(BattleController.Result.win, battle.CurrentBattleResult);
        Assert.Equal(LevelStatus.hasFinished, Level(levelId).st);
        Assert.Equal(LevelStatus.justUnlocked, Level(nextLevelId).st);
    }

    [Fact]
    public void ClearingAStageBeforeTheLastPassesItWithoutEndingTheBattle()
    {
        // Two stages, so killing the only zombie of the first clears a stage that is not the last.
        AddStage();
        AddStage();
        BeginBattle();
        Kill(SpawnZombie());
        RunSeconds(1.5f);

        // The state is clearStage rather than battleOver, and level 4 keeps its unFinished status.
        Assert.Equal(BattleController.State.clearStage, battle.CurrentBattleState);
        Assert.Equal(LevelStatus.unFinished, Level(levelId).st);
    }

    [Fact]
    public void LosingTheBattleFailsItsChallengesAndLeavesTheLevelUnfinished()
    {
        BeginBattle();
        // Tracked after BeginBattle, so the loss is what fails it.
        LevelChallenge challenge = TrackChallenge(LevelChallenge.Type.noHumanDie);

        battle.LoseBattle();
        RunSeconds(1f);

        Assert.Equal(BattleController.Result.lose, battle.CurrentBattleResult);
        Assert.Equal(LevelChallenge.State.failed, challenge.state);
        Assert.Equal(LevelStatus.unFinished, Level(levelId).st);
        // Level 5, pending at the start, stays locked when the battle is lost.
        Assert.Equal(LevelStatus.locked, Level(nextLevelId).st);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ALossReportedAfterTheBattleIsSettledCountsNothingMore(bool won)
    {
        BeginBattle();
        LevelChallenge challenge = TrackChallenge(LevelChallenge.Type.noHumanDie);
        if (won)
            Kill(SpawnZombie());
        else
            battle.LoseBattle();
        RunSeconds(2f);
        // The result, challenge state and loss counter are captured after the first outcome
        // settles, for comparison after a second LoseBattle.
        BattleController.Result result = battle.CurrentBattleResult;
        LevelChallenge.State state = challenge.state;
        int losses = player.metaInfo.promotion_playerLoseAmount;

        // A loss reported again, after either a win or a loss, must leave all three captured
        // values unchanged, including the loss counter.
        battle.LoseBattle();
        RunSeconds(1f);

        Assert.Equal(won ? BattleController.Result.win : BattleController.Result.lose, result);
        Assert.Equal(result, battle.CurrentBattleResult);
        Assert.Equal(state, challenge.state);
        Assert.Equal(losses, player.metaInfo.promotion_playerLoseAmount);
    }

    [Fact]
    public void AnOfflineWinFinishesTheLevelButSettlesNoStars()
    {
        game.offlineMode = true;
        // One threshold of 1, which a win's score reaches in the star tests, so a star count left
        // at 0 comes from offline mode and not from a low score.
        levelData.starRatingParameters.thresholds.Add(1);
        BeginBattle();
        Kill(SpawnZombie());
        RunSeconds(2f);

        Assert.Equal(LevelStatus.hasFinished, Level(levelId).st);
        Assert.Equal(0, Level(levelId).n);
    }

    /// <summary>Two tutorials of one stage: one runs, the other waits, and the stage ends.</summary>
    [Fact]
    public void AStageEndingMidTutorialCompletesTheRunningTutorialOnly()
    {
        BeginBattle();
        var idle = new GameObject("Idle").AddComponent<TutorialComponent>();
        var running = new GameObject("Running").AddComponent<TutorialComponent>();
        // Only this tutorial is entered; the idle one never is.
        running.EnterTutorial();
        var completed = new List<TutorialComponent>();
        Action<TutorialComponent> record = t => completed.Add(t);
        // OnTutorialCompleted is static, so the handler is removed in finally even if the call
        // throws, keeping it out of later tests.
        TutorialComponent.OnTutorialCompleted += record;
        // OnStageFinished is a private static delegate field of BattleController, read and invoked
        // by reflection with the argument 0; a missing field or a null value throws.
        try
        {
            ((Action<int>)typeof(BattleController).GetField("OnStageFinished", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))(0);
        }
        finally
        {
            TutorialComponent.OnTutorialCompleted -= record;
        }

        // Only the running tutorial completes, the idle one stays enabled, and the battle's
        // tutorial flag ends cleared.
        Assert.Equal(new[] { running }, completed);
        Assert.True(idle.enabled);
        Assert.False(battle.inTutorial);
    }
}

public class BattleStarRatingTests : BattleTest
{
    /// <summary>
    /// Settles a win of level 4 on the spot and returns the total. Called before any kill or
    /// mistake, it gives a clean battle's score, which the thresholds are then placed around.
    /// </summary>
    int SettleNow()
    {
        rating.SettleScore(battle, levelId, 1, 1, BattleController.Result.win);
        return rating.totalScore;
    }

    [Fact]
    public void AWinEarnsAStarForEachThresholdItsScoreReaches()
    {
        int clean = SettleNow();
        // With a clean score C, the thresholds are C-1, C+200 and C+1000. A kill worth 250 gives
        // C+250, which passes the first two but not the third, so 2 stars.
        levelData.starRatingParameters.thresholds.AddRange(new float[] { clean - 1, clean + 200, clean + 1000 });
        BeginBattle();

        Kill(SpawnZombie(score: 250));
        RunSeconds(2f);

        Assert.Equal(clean + 250, rating.totalScore);
        Assert.Equal(2, rating.curNormalStar);
        Assert.Equal(2, Level(levelId).n);
    }

    [Fact]
    public void OnlyStarsNotEarnedBeforePayTheirReward()
    {
        StarRatingDynamicParameters parameters = levelData.starRatingParameters;
        // A win reaches thresholds 1 and 2 but never float.MaxValue, so the battle earns stars one
        // and two.
        parameters.thresholds.AddRange(new float[] { 1, 2, float.MaxValue });
        int[] gold = { 100, 20, 3 };
        for (int i = 0; i < gold.Length; i++)
            parameters.rewards[i].rewardList.Add(new Reward(ItemType.gold, gold[i]));
        // The first star already counts as earned, so of the two reached only the second pays: 20
        // gold, not 120.
        Level(levelId).n = 1;
        BeginBattle();

        Kill(SpawnZombie());
        RunSeconds(2f);

        Assert.Equal(2, Level(levelId).n);
        Assert.Equal(20, player.collectedCoins);
        Assert.Equal(LevelStatus.hasFinished, Level(levelId).st);
    }

    [Theory]
    [InlineData(nameof(BattleController.currentHeroDeaths))]
    [InlineData(nameof(BattleController.totalDamageCountReceived))]
    [InlineData(nameof(BattleController.ballLossRetrieve))]
    public void EachRatedMistakeLowersTheScore(string counter)
    {
        int clean = SettleNow();

        // The public counter named by the theory row is set to 50 by reflection, so each row
        // checks one counter alone against the same clean baseline.
        typeof(BattleController).GetField(counter).SetValue(battle, 50);

        Assert.True(SettleNow() < clean);
    }

    [Theory]
    [InlineData(false, 1)]
    [InlineData(true, 0)]
    public void AnEliteWinEarnsTheChallengeStarOnlyWhenEveryChallengeSucceeded(bool humanDies, int challengeStar)
    {
        // Set before BeginBattle so the whole battle is fought at elite difficulty.
        battle.CurrentDifficulty = LevelDifficulty.elite;
        BeginBattle();
        LevelChallenge challenge = TrackChallenge(LevelChallenge.Type.noHumanDie);

        if (humanDies)
            Hit(Damagable("Character"), 1000);
        Kill(SpawnZombie());
        RunSeconds(2f);

        Assert.Equal(humanDies ? LevelChallenge.State.failed : LevelChallenge.State.success, challenge.state);
        Assert.Equal(1, Level(levelId).e);
        // The elite result goes into e either way, but c gets the challenge star only when no
        // human died.
        Assert.Equal(challengeStar, Level(levelId).c);
    }
}

public class BattleChallengeTests : BattleTest
{
    public BattleChallengeTests()
    {
        // Every challenge test begins in a running battle.
        BeginBattle();
        // A zombie still standing keeps the stage from being cleared by the kills below.
        SpawnZombie();
    }

    [Fact]
    public void KillStreakChallengeSucceedsWhenEnoughZombiesFallWithinTheWindow()
    {
        LevelChallenge challenge = TrackChallenge(LevelChallenge.Type.killZombieWithinTime, "3", "5");
        // Checks that the factory returns the kill-within-time class for this type.
        Assert.IsType<LevelChallengeKillZombieWithinTime>(challenge);

        RunSeconds(6f);
        // Three kills one second apart, each of a new Enemy-layer unit, all fall within a
        // two-second span.
        for (int i = 0; i < 3; i++)
        {
            Hit(Damagable("Enemy"), 1000);
            RunSeconds(1f);
        }

        Assert.Equal(LevelChallenge.State.success, challenge.state);
    }

    [Fact]
    public void KillStreakStartsOverWhenAKillComesLate()
    {
        LevelChallenge challenge = TrackChallenge(LevelChallenge.Type.killZombieWithinTime, "3", "5");

        RunSeconds(6f);
        Hit(Damagable("Enemy"), 1000);
        RunSeconds(2f);
        Hit(Damagable("Enemy"), 1000);
        // The kills come two and then four seconds apart, so the third lands six seconds after the
        // first and the challenge stays running.
        RunSeconds(4f);
        Hit(Damagable("Enemy"), 1000);
        Assert.Equal(LevelChallenge.State.running, challenge.state);

        // Stopping tracking while the challenge is still running settles it as failed.
        challenge.StopTracking();
        Assert.Equal(LevelChallenge.State.failed, challenge.state);
    }

    [Fact]
    public void PropChallengeCountsOnlyDestroyedProps()
    {
        LevelChallenge challenge = TrackChallenge(LevelChallenge.Type.propBroke, "2");

        // An Enemy-layer kill is not a prop, so it counts nothing toward the two props.
        Hit(Damagable("Enemy"), 1000);
        // A prop destroyed through its IDeath handler counts; after one prop the challenge is
        // still running.
        Kill(new GameObject("Barrel").AddComponent<DamagablePropLogic>().gameObject);
        Assert.Equal(LevelChallenge.State.running, challenge.state);

        Kill(new GameObject("Crate").AddComponent<DamagablePropLogic>().gameObject);
        Assert.Equal(LevelChallenge.State.success, challenge.state);
    }

    [Fact]
    public void ComboLevelModKeepsZombiesUnhurtUntilTheComboReachesItsThreshold()
    {
        LevelChallenge mod = LevelChallenge.GetChallengeInstance(new LevelChallengeData(LevelChallenge.Type.minCombo));
        mod.StartTracking();
        // The minCombo mod goes into levelMods with default params, not into challenges.
        battle.levelMods.Add(mod);
        GameObject zombie = SpawnZombie();
        var health = zombie.GetComponent<DamagableZombieLogic>();
        health.showHPBar = false;
        // The zombie is activated through its IActive handlers before it is hit.
        ExecuteEvents.Execute<IActive>(zombie, null, (x, y) => x.SetActive(true));

        Hit(zombie, 30);
        // 30 damage before any combo leaves the zombie at its full 100 HP.
        Assert.Equal(100, health.CurrentHP);

        for (int i = 0; i < 10; i++)
            ExecuteEvents.Execute<IBallHit>(zombie, null, (x, y) => x.OnBallHit(null, zombie.transform.position));
        Hit(zombie, 30);
        Assert.Equal(70, health.CurrentHP);
    }

    [Fact]
    public void EveryKindOfChallengeIsBuiltAsThatKind()
    {
        var built = new List<LevelChallenge>();
        foreach (LevelChallenge.Type type in Enum.GetValues(typeof(LevelChallenge.Type)))
        {
            // Every enum value is tried with both params set to 1. Types the factory returns null
            // for are skipped, and every instance built must report its own type.
            LevelChallenge challenge = LevelChallenge.GetChallengeInstance(new LevelChallengeData(type) { param1 = "1", param2 = "1" });
            if (challenge != null)
            {
                Assert.Equal(type, challenge.type);
                built.Add(challenge);
            }
        }
        // Fails if the factory returned null for every type.
        Assert.NotEmpty(built);
    }
}

public class BattleWaveTests : BattleTest
{
    /// <summary>
    /// Phases in the order LevelLogic.OnEnterPhase reports them, for this test instance only.
    /// </summary>
    readonly List<int> enteredPhases = new List<int>();

    void RecordPhase(LevelLogic level, int phase)
    {
        enteredPhases.Add(phase);
    }

    public BattleWaveTests()
    {
        // OnEnterPhase is static, so the handler is added per test and removed in Dispose;
        // otherwise other tests' phases would land in a finished test's list.
        LevelLogic.OnEnterPhase += RecordPhase;
    }

    public override void Dispose()
    {
        // Unsubscribed before base.Dispose runs.
        LevelLogic.OnEnterPhase -= RecordPhase;
        base.Dispose();
    }

    [Fact]
    public void AWaveStillToComeKeepsTheBattleGoingUntilItIsOut()
    {
        ZombieWave wave = AddWave(AddStage(), 1);
        BeginBattle();
        // A phase-1 wave on a stage of its own, marked with AddWave after the battle begins.
        wave.AddWave();

        Kill(SpawnZombie());
        RunSeconds(2f);
        // The only zombie is dead but the wave is not completed, so the battle is still in its
        // stage after two seconds.
        Assert.Equal(BattleController.State.inStage, battle.CurrentBattleState);

        wave.CompleteWave();
        // Completing the wave is enough: half a second later the battle is won.
        RunSeconds(0.5f);
        Assert.Equal(BattleController.Result.win, battle.CurrentBattleResult);
    }

    [Fact]
    public void ATombsWaveLastsUntilItHasReleasedItsWholeSequence()
    {
        LevelLogic stage = AddStage();
        var go = new GameObject("Tomb");
        // The tomb is built inactive, so its ZombieWave and TombSpawnLogic wake with the interval
        // and sequence already set.
        go.SetActive(false);
        go.transform.SetParent(stage.transform);
        go.AddComponent<ZombieWave>();
        var tomb = go.AddComponent<TombSpawnLogic>();
        // A fixed spawn interval of 2 seconds, since min and max are equal.
        tomb.intervalMin = tomb.intervalMax = 2f;
        tomb.spawnZombieSequenceList.Add(new SpawnZombieSequence
        {
            list = new List<SpawnZombieSequenceData> { new SpawnZombieSequenceData("Male", 2, 1) },
        });
        var spawnedAll = new List<IZombieSpawner>();
        // Records each spawner that reports it has spawned its whole sequence.
        tomb.delegateOnAllZombieSpawned = spawnedAll.Add;
        go.SetActive(true);
        BeginBattle();

        tomb.StartSpawn();
        RunSeconds(1f);
        Assert.False(stage.AllZombieWavesAppeared);
        // After one second the tomb has not finished its sequence, so the stage does not count all
        // waves as appeared and no callback has come.
        Assert.Empty(spawnedAll);

        RunSeconds(4f);
        Assert.True(stage.AllZombieWavesAppeared);
        Assert.Equal(new IZombieSpawner[] { tomb }, spawnedAll);
        // Five seconds in, the tomb has released everything, reported itself exactly once, and the
        // battle is won.
        Assert.Equal(BattleController.Result.win, battle.CurrentBattleResult);
    }

    [Fact]
    public void StageEntersItsNextPhaseOnceThePhasesWaveIsOutAndItsZombiesAreGone()
    {
        // No phase durations are given, so the step to phase 2 in this test comes from the wave
        // and the kill, with low-enemy thresholds of 0 for both phases.
        LevelLogic stage = AddStage(null, new[] { 0, 0 });
        ZombieWave first = AddWave(stage, 1);
        ZombieWave second = AddWave(stage, 2);
        BeginBattle();
        first.AddWave();
        second.AddWave();

        GameObject zombie = SpawnZombie();
        first.CompleteWave();
        // The first wave is out but its zombie still stands, so the stage stays in phase 1.
        Assert.Equal(1, stage.CurrentPhase);

        Kill(zombie);
        RunSeconds(1.5f);

        Assert.Equal(2, stage.CurrentPhase);
        // Phase 1, entered at the start, is recorded too, and the pending second wave keeps the
        // battle inStage.
        Assert.Equal(new[] { 1, 2 }, enteredPhases);
        Assert.Equal(BattleController.State.inStage, battle.CurrentBattleState);
    }

    [Fact]
    public void WhenThePhasesTimeRunsOutTheNextPhaseBeginsWithZombiesStillStanding()
    {
        // Phase lengths of 10 and 10, with a zombie left standing throughout.
        LevelLogic stage = AddStage(new[] { 10, 10 });
        AddWave(stage, 2).AddWave();
        BeginBattle();
        SpawnZombie();

        RunSeconds(9f);
        Assert.Equal(1, stage.CurrentPhase);
        // At nine seconds the stage is still in phase 1; by eleven it has moved on, though the
        // zombie is alive.
        RunSeconds(2f);

        Assert.Equal(2, stage.CurrentPhase);
    }

    [Fact]
    public void TombSpawnsTheSequenceOfTheBattlesDifficulty()
    {
        var go = new GameObject("Tomb");
        go.SetActive(false);
        var tomb = go.AddComponent<TombSpawnLogic>();
        // Only a normal-difficulty sequence is defined.
        tomb.spawnZombieSequenceList.Add(new SpawnZombieSequence
        {
            difficulty = LevelDifficulty.normal,
            list = new List<SpawnZombieSequenceData> { new SpawnZombieSequenceData("Male", 4, 1) },
        });
        go.SetActive(true);

        SpawnZombieSequence elite = tomb.GetFirstZombieSequence(LevelDifficulty.elite);
        Assert.Equal(1, tomb.GetFirstZombieSequence(LevelDifficulty.normal).list[0].tier);
        Assert.Equal(2, elite.list[0].tier);
        // An elite request gets a first entry one tier higher, 2 against 1, and a solo request
        // returns that very elite object, as Assert.Same shows.
        Assert.Same(elite, tomb.GetFirstZombieSequence(LevelDifficulty.solo));

        var empty = new GameObject("Empty tomb").AddComponent<TombSpawnLogic>();
        // A tomb with no sequences still returns one, holding a single entry of Male, amount 10,
        // tier 1.
        SpawnZombieSequenceData fallback = empty.GetFirstZombieSequence(LevelDifficulty.normal).list.Single();
        Assert.Equal(("Male", 10, 1), (fallback.zombieName, fallback.amount, fallback.tier));
    }
}

/// <summary>
/// Runs on GameTest alone, without the battle scene: only the survival manager and the server time
/// are set up.
/// </summary>
public class BattleSurvivalTests : GameTest
{
    /// <summary>
    /// The fixed moment every survival test treats as now.
    /// </summary>
    static readonly DateTime today = new DateTime(2024, 4, 10, 15, 0, 0);
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets a fresh manager and no schedule
    /// carries over.
    /// </summary>
    readonly SurvivalLevelManager survival = new SurvivalLevelManager();

    public BattleSurvivalTests()
    {
        // Server time is this moment expressed as time since the Unix epoch.
        Singleton<PlayFabManager>.Instance.currentServerTime = today - new DateTime(1970, 1, 1);
    }

    static string Schedule(DateTime week, params string[] challenges)
    {
        // The week string is the year and the week number of the given date, joined by a comma;
        // the theme, open delay and deadline are passed exactly as written.
        var data = new SurvivalChallengeData
        {
            week = week.Year + "," + CustomMethods.GetWeekOfTheYear(week),
            theme = "none",
            openDelay = "1,12",
            deadline = "23,0",
            challenges = challenges.ToList(),
        };
        return JsonUtility.ToJson(data);
    }

    [Fact]
    public void ThisWeeksScheduleGivesTheChallengesOfTheSurvivalBattle()
    {
        // An unknown challenge name sits between two known ones.
        survival.Init(Schedule(today, "killZombieWithinTime", "noSuchChallenge", "propBroke"), null);

        List<LevelChallengeData> challenges = survival.GetChallenges().ToList();

        // The unknown name is dropped, the known ones keep their order, and the factory can build
        // each of them.
        Assert.Equal(new[] { LevelChallenge.Type.killZombieWithinTime, LevelChallenge.Type.propBroke }, challenges.Select(x => x.type));
        Assert.All(challenges, x => Assert.NotNull(LevelChallenge.GetChallengeInstance(x)));
    }

    [Fact]
    public void AScheduleThatFailedToReadIsReadAgainByTheNextPull()
    {
        survival.Init("not a schedule", null);
        // A string that is not a schedule comes first; the valid schedule after it is still read
        // and marks the data updated.
        survival.Init(Schedule(today, "propBroke"), null);

        Assert.True(survival.serverDataUpdated);
        Assert.Equal(new[] { LevelChallenge.Type.propBroke }, survival.GetChallenges().Select(x => x.type));
    }

    [Fact]
    public void ScheduleIsPulledAgainWhenMissingFromAnotherWeekOrOlderThanAMinute()
    {
        // With nothing pulled yet, a refresh is forced.
        Assert.True(survival.CheckForceRefresh());

        survival.Init(Schedule(today.AddDays(-7)), null);
        Assert.True(survival.serverDataUpdated);
        // A schedule for the previous week is read, yet a refresh is still forced.
        Assert.True(survival.CheckForceRefresh());

        survival.Init(Schedule(today), null);
        // This week's schedule stops the forced refresh.
        Assert.False(survival.CheckForceRefresh());

        // 61 seconds at 60 frames each takes the schedule past one minute old, forcing a refresh
        // again.
        EngineLoop.Run(61 * 60);
        Assert.True(survival.CheckForceRefresh());
    }

    [Fact]
    public void SurvivalIsUnavailableUntilTheScheduleAndTheHighestTierAreKnown()
    {
        int hours;
        // hours is only an out argument here; its value is not checked.
        Assert.Equal(SurvivalLevelManager.Availablity_Code.serverDataNotPulled, survival.CheckAvailablity(out hours));

        survival.Init(Schedule(today), null);
        // Once a schedule is pulled, availability moves on to the highest tier not being synced.
        Assert.Equal(SurvivalLevelManager.Availablity_Code.highestTierNotSynced, survival.CheckAvailablity(out hours));
    }

    [Theory]
    [InlineData(10, 18)]
    [InlineData(11, 27)]
    public void SurvivalStageEndsAfterTwoPeriodsUpToTierTenAndThreeAbove(int tier, int lastPhase)
    {
        // The tier is set on the global controller before the stage wakes.
        Singleton<GlobalGameController>.Instance.currentSurvivalModeTier = tier;
        var go = new GameObject("Survival stage");
        // The stage is built inactive, with an empty stage area and no special modes, so
        // activation finds both lists set.
        go.SetActive(false);
        var area = new GameObject("Stage area").AddComponent<StageArea>();
        area.pointList = new List<StageCoordinatePoint>();
        area.transform.SetParent(go.transform);
        var stage = go.AddComponent<SurvivalModeStageController>();
        stage.specialModeList = new List<SurvivalModeSpecialModeController>();
        go.SetActive(true);

        // 18 and 27 are two and three times nine, the last phases for tier 10 and tier 11.
        Assert.Equal(lastPhase, stage.LastPhase);
    }
}

public class BattleMapProgressTests : BattleTest
{
    [Fact]
    public void TheFarthestLevelIsTheHighestFinishedLevelOnTheMainPath()
    {
        // Level 9 is listed as off the main path; level 3 is not listed and still counts as on it,
        // as the second assert shows.
        LoadLevelMeta("{\"levels\":[{\"id\":9,\"onMainPath\":false}]}");
        Level(3).st = LevelStatus.hasFinished;
        Level(7).st = LevelStatus.unFinished;
        Level(9).st = LevelStatus.hasFinished;

        // Level 9 is finished but off the main path, and 7 is unfinished, so the farthest is 3.
        Assert.Equal(3, player.currentSave.mapData.farthestLevelPointId);
        Assert.True(game.LevelMetaInfo.IsLevelOnMainPath(3));
    }
}

/// <summary>A hero's battle power and the skills and talents that work on heroes in battle.</summary>
public class BattleHeroTests : CombatTest
{
    /// <summary>Each of the three high-level stats (health, attack, magic) counts once in the battle power.</summary>
    [Theory]
    [InlineData(CharacterAttributeName.HighLevelHealth)]
    [InlineData(CharacterAttributeName.HighLevelAttack)]
    [InlineData(CharacterAttributeName.HighLevelMagic)]
    public void EachHighLevelStatCountsOnceInTheBattlePower(CharacterAttributeName stat)
    {
        int before = hero.Rating;

        hero.GetAttribute(stat).AddModifier(new AttributeModifier(100f, AttributeModifierAlgorithmType.Addition));

        // Adding 100 to any one of the three stats raises Rating by 70, the same for each, so none
        // is counted twice.
        Assert.Equal(before + 70, hero.Rating);
    }

    /// <summary>A shoryuken without a QTE runs the skill at the punch frame and then plays on at normal speed.</summary>
    [Fact]
    public void AShoryukenWithoutAQteLeavesTheAnimationAtNormalSpeedAfterThePunch()
    {
        // The utility's slow motion is set before the caster wakes.
        SingleInstance<PinballUtility>.Instance.slowMotion = new GameObject("SlowMotion").AddComponent<SlowMotion>();
        var go = new GameObject("FireKnight");
        go.SetActive(false);
        go.AddComponent<GenericCharacterBody>();
        var anim = Part<Animator>(go, "Model");
        var caster = go.AddComponent<HeroFireKnightSpellCaster>();
        go.SetActive(true);
        var skill = new GameObject("Shoryuken").AddComponent<UltimateSkill>();
        skill.SkillMeta = new SkillMetaData(new SkillMetaData.SerializedData { id = "UltimateSkill_Meteor", maxLevel = 10 });
        caster.SetSkill(skill);

        caster.OnPunchStart();
        EngineLoop.Run(30);

        // After OnPunchStart with no QTE and 30 frames, half a second at 60 per second, the
        // animator is back at speed 1.
        Assert.Equal(1f, anim.speed);
    }

    /// <summary>
    /// Boost attack at level 5 gives every hero 5 + 4 * 5 = 25 attack and the equipped (current)
    /// hero 10 more, and takes it all back when the skill goes.
    /// </summary>
    [Fact]
    public void BoostAttacksExtraForTheEquippedHeroStaysOffTheOtherHeroes()
    {
        var second = AddSecondHero();
        CustomAttribute equipped = hero.GetAttribute(CharacterAttributeName.Attack);
        CustomAttribute other = second.GetAttribute(CharacterAttributeName.Attack);
        int equippedBefore = equipped.CurrentIntValue, otherBefore = other.CurrentIntValue;
        var go = new GameObject("PassiveSkill_BoostAttack");
        go.SetActive(false);
        var skill = go.AddComponent<PassiveSkill_BoostAttack>();
        skill.attributeModifierData = new CharacterAttributeModifier(CharacterAttributeName.Attack, 0f, AttributeModifierAlgorithmType.Addition);
        skill.attackBoost_v2 = new SkillGrowableValue_Float();
        skill.extraEffectOnEquippedHero = new SkillGrowableValue_Float { baseValue = 10f };
        skill.Level = 5;
        go.SetActive(true);

        battle.IsBattleBegan = true;
        EngineLoop.RunFrame();
        // The boost applies once the battle has begun and a frame has run: the equipped hero gains
        // 35, the 25 every hero gets plus its own 10.
        Assert.Equal(equippedBefore + 35, equipped.CurrentIntValue);
        Assert.Equal(otherBefore + 25, other.CurrentIntValue);

        go.SetActive(false);
        // Deactivating the skill object removes both boosts, so both attributes return exactly to
        // their starting values.
        Assert.Equal(equippedBefore, equipped.CurrentIntValue);
        Assert.Equal(otherBefore, other.CurrentIntValue);
    }

    /// <summary>Burning heart at level 3 gives every hero 0.5 energy refill per burning zombie, refreshed each second.</summary>
    [Fact]
    public void BurningHeartGivesManaRegenForEachBurningZombie()
    {
        // The hero gets a DamagableHeroLogic before the skill object is activated.
        new GameObject("Hero").AddComponent<DamagableHeroLogic>().SetClassInstance(hero);
        CustomAttribute refill = hero.GetAttribute(CharacterAttributeName.EnergyRefillSpeed);
        float before = refill.CurrentValue;
        var go = new GameObject("PassiveSkill_BurningHeart");
        go.SetActive(false);
        var skill = go.AddComponent<PassiveSkill_BurningHeart>();
        skill.attributeModifierData = new CharacterAttributeModifier(CharacterAttributeName.EnergyRefillSpeed, 0f, AttributeModifierAlgorithmType.Addition);
        skill.baseManaRegenPerBurningZombie = 0.5f;
        skill.calculateManaRegenEveryXSeconds = 1f;
        skill.Level = 3;
        go.SetActive(true);
        DamagableZombieLogic zombie = MakeZombie();
        var burn = (BattleEffectBurn)Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.burn, new BattleEffect.BasicParam(10f, 1f), hero);
        burn.override_fx_burn_prefab = new GameObject("ParticleZombieOnFire");
        burn.override_fx_burn_prefab.AddComponent<ScaleParticles>();
        // The burn is added to the zombie through its IEffectable handlers, leaving one burning
        // zombie.
        UnityEngine.EventSystems.ExecuteEvents.Execute<IEffectable>(zombie.gameObject, null, (x, y) => x.Add(burn, false));

        battle.IsBattleBegan = true;
        EngineLoop.Run(90);

        // 90 frames is one and a half seconds, past the one-second refresh, so one burning zombie
        // adds 0.5 energy refill; the comparison is to three decimal places.
        Assert.Equal(before + 0.5f, refill.CurrentValue, 3);
    }

    /// <summary>The ice block talent, once started, makes a hero invulnerable against a fatal hit.</summary>
    [Fact]
    public void TheIceBlockTalentSavesAHeroFromAFatalHit()
    {
        SingleInstance<PinballUtility>.Instance.slowMotion = new GameObject("SlowMotion").AddComponent<SlowMotion>();
        var ui = new GameObject("BattleUI");
        // The battle UI is built inactive, with its hero sequence and time counter wired before it
        // wakes.
        ui.SetActive(false);
        var sequence = Part<HeroSequenceUI>(ui, "HeroSequence");
        sequence.waitingHeroPanel = Child(ui, "WaitingHeroes").transform;
        sequence.heroDialogAnchors = new List<RectTransform>();
        var battleUI = ui.AddComponent<BattleUILogic>();
        battleUI.heroSequenceUI = sequence;
        battleUI.timeCounter = Part<PhaseTimeCounter>(ui, "TimeCounter");
        ui.SetActive(true);
        var heroGo = new GameObject("Hero");
        heroGo.AddComponent<ChangeColorLogic>();
        var heroLogic = heroGo.AddComponent<DamagableHeroLogic>();
        heroLogic.SetClassInstance(hero);
        // One frame runs so the hero logic and the UI finish waking before the talent starts.
        EngineLoop.RunFrame();
        var talent = new TalentPassive_IceBlock(new Talent.SerializedData("IceBlock") { className = "TalentPassive_IceBlock", param_1 = "8", param_2 = "600" });
        talent.Start(hero);
        // Full HP is read after the talent starts and becomes the damage dealt next.
        int full = heroLogic.CurrentHP;

        heroLogic.OnApplyDamage(new CalculatedDamageData(full, Relation.none, false));

        // A hit equal to full HP would kill; with the talent running, the hero keeps full HP and
        // stays alive.
        Assert.Equal(full, heroLogic.CurrentHP);
        Assert.False(heroLogic.IsDead);
        talent.End(hero);
    }
}
