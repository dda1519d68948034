/*
 * Lets a hero survive one fatal blow for a timed struggle and then die. A callback registered with
 * DamagableHeroLogic intercepts the fatal hit, records the hero so it is rescued only once, sets
 * its HP to 0, makes it invulnerable and starts counterCoroutine. From level 3 it also blows up
 * the killer or a random zombie. The coroutine runs slow motion, icon shake and the timer UI, then
 * fires extra explosions at level 5+, restores controls, applies maximum damage to the hero and
 * grants team stat modifiers at level 6+. exitDesperateStruggle undoes this state early when a
 * stage finishes, and OnEnable strips the modifiers kept in attributeModifierList.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class PassiveSkill_DesperateStruggle : PassiveSkill {
    //Add dieing color mod
    [Header("Level 1-5")]
    public EffectableObjectColorMod dieingColorMod;
    //Counter Lasting Time
    public float baseDuration;
    /// <summary>
    /// Struggle length is baseDuration plus this amount per level, but the Level setter counts
    /// levels only up to 5.
    /// </summary>
    public float durationPerLevel;
    //L3+ Explosion
    [Header("Level 3-5")]
    public float baseExplosionDamageScale;
    /// <summary>
    /// Added once per level above 3; see calculatedExplosionDamage.
    /// </summary>
    public float explosionDamageScalePerLevel;
    public GameObject explosionPrefab;
    public LayerMask effectableLayer;
    public ExplosionParameter explosionData;
    public ExplosionPhysicsParameter explosionPhysicData;
    public BattleEffectName elementalEffect;
    public BattleEffect.BasicParam elementalEffectParam;
    /// <summary>
    /// Copied into each spawned bomb, whose baseDamage is then overwritten with the calculated
    /// explosion damage.
    /// </summary>
    public DamageCalculator.Param damageParam;
    //L5+ Explode
    [Header("Level 5")]
    public int additionalExplosionCount;
    /// <summary>
    /// Fraction of extra damage for the level 5 explosions: 0.5 makes each one 1.5 times
    /// calculatedExplosionDamage.
    /// </summary>
    public float additionalDamage;

    //FX
    [Header("FX")]
    public GameObject deathmarkPrefab;
    public GameObject deathmarkTimerPrefab;
    public Vector3 deathmarkOffset;
    public Vector3 deathmarkTimerOffset;
    public Vector3 smiteOffset;
    /// <summary>
    /// Largest offset, in the icon's local units, for the random shake of the dying hero's icon
    /// during the countdown.
    /// </summary>
    public float shakeMagnitude;


    /// <summary>
    /// Written only by the Level setter, so it holds the value for the last level assigned.
    /// </summary>
    protected float calculatedDuration;
    /// <summary>
    /// Zero below level 3. Otherwise the scale grows per level above 3 and is multiplied by the
    /// owner's current ElementAttack and the level 6 multiplier. At level 4 with ElementAttack 100,
    /// base 2 and per-level 0.5, this is (2 + 0.5) × 100 × 1 = 250.
    /// </summary>
    protected float calculatedExplosionDamage {
        get {
            if (Level >= 3) {
                return (baseExplosionDamageScale + explosionDamageScalePerLevel * (Level - 3)) * owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue * calculatedL6DamageMultiplier;
            } else {
                return 0;
            }
        }
    }
    /// <summary>
    /// 1 below level 6. From level 6 it is 1 + base + per-level × (Level − 6), so with the defaults
    /// level 8 gives 1 + 1 + 2 = 4.
    /// </summary>
    protected float calculatedL6DamageMultiplier {
        get {
            if (Level >= 6) {
                return (1f + L6_BaseDamageMultiplier + L6_damageMultiplierPerlevel * (Level - 6));
            } else {
                return 1f;
            }
        }
    }
    [Header("Level 6-10")]
    public float L6_BaseDamageMultiplier = 1f;
    public float L6_damageMultiplierPerlevel = 1f;
    /// <summary>
    /// Earned per zombie killed during a struggle; the per-kill amounts are summed into one
    /// multiplier applied to every hero afterwards.
    /// </summary>
    public float L6_BaseBonusStatPerZombieKilled = 0.01f;
    public float L6_bonusStatPerZombieKilledPerLevel = 0.0025f;
    protected float calculatedL6BonusStatPerZombieKilled;

    //L10+ Final Test
    [Header("Level 10")]
    public float L10_bonusStatsWhenOneHeroLeft = 1f;
    /// <summary>
    /// When only one hero is alive at level 10, this fraction of the timer is added to it, so the
    /// default of 1 doubles the countdown.
    /// </summary>
    public float L10_bonusDurationWhenOneHeroLeft = 1f;

    public override int Level {
        get {
            return base.Level;
        }
        set {
            base.Level = value;
            // Levels above 5 add no more duration. Level 7 clamps to 5 and gives baseDuration + 4
            // × durationPerLevel; level 1 gives baseDuration alone.
            calculatedDuration = baseDuration + durationPerLevel * (Mathf.Clamp(value, 0, 5) - 1);
            if (value >= 6) {
                // With the defaults, level 8 gives 0.01 + 0.0025 × 2 = 0.015 per kill.
                calculatedL6BonusStatPerZombieKilled = L6_BaseBonusStatPerZombieKilled + L6_bonusStatPerZombieKilledPerLevel * (value - 6);
            } else {
                calculatedL6BonusStatPerZombieKilled = 0f;
            }
        }
    }

    /// <summary>
    /// Heroes already rescued. A hero in this list is not rescued again, and the callback returns
    /// false for it.
    /// </summary>
    protected List<Hero> heroesDeathPrevented = new List<Hero>();
    protected Hero dieingHero;
    protected UIHeroIconInBattle dieingHIcon;
    /// <summary>
    /// Built in Awake, then added to and removed from the shared static callback list in OnEnable
    /// and OnDisable.
    /// </summary>
    private DamagableHeroLogic.BeforeSufferFatalDamageCallback beforeHeroSufferFatalDamageCallback;

    private GameObject deathMarkInstance;
    private GameObject deathMarkTimerInstance;
    private Image deathmarkTimerImage;
    private Vector3 dieingHeroIconPosition;

    /// <summary>
    /// Every modifier this skill adds, so removeAllModifiers can take them off the Attack and
    /// ElementAttack of every hero.
    /// </summary>
    private List<AttributeModifier> attributeModifierList = new List<AttributeModifier>();

    /// <summary>
    /// Reset when a level 6+ struggle starts, and raised by the enemy-death handler while it is
    /// subscribed.
    /// </summary>
    private int zombiesKilledDuringStruggle;
    /// <summary>
    /// Shows the timer marker, reusing the existing instance or else creating one under the world
    /// UI at half scale. Child 0's Image is the fill that counterCoroutine drains. The marker is
    /// placed once at the hero's position plus the offset and does not follow the hero.
    /// </summary>
    protected void createUIObject() {
        if (deathMarkTimerInstance != null) {
            deathMarkTimerInstance.SetActive(true);
        } else {
            deathMarkTimerInstance = Instantiate(deathmarkTimerPrefab, SingleInstance<WorldUILogic>.Instance.transform, true);
            deathMarkTimerInstance.transform.localScale = Vector3.one * 0.5f;
        }
        deathmarkTimerImage = deathMarkTimerInstance.transform.GetChild(0).GetComponent<Image>();
        deathMarkTimerInstance.transform.position = dieingHero.MyGameObject.transform.position + deathmarkTimerOffset;
    }
    /// <summary>
    /// Spawns a pooled explosion above the target and copies this skill's blast, physics, element
    /// and damage settings onto its GenericBomb. It then detonates at once, with
    /// calculatedExplosionDamage as the base damage.
    /// </summary>
    private void smite(GameObject target) {
        GameObject gO = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(explosionPrefab, target.transform.position + smiteOffset, Quaternion.identity);
        GenericBomb gb = gO.GetComponent<GenericBomb>();
        gb.effectableLayer = effectableLayer;
        gb.explosionData = explosionData;
        gb.explosionPhysicData = explosionPhysicData;
        gb.elementalEffect = elementalEffect;
        gb.elementalEffectParam = elementalEffectParam;
        gb.SetOwner(owner);
        gb.damageParam = damageParam;
        gb.damageParam.baseDamage = calculatedExplosionDamage;
        gb.Explode(0);
    }
    private void vengeance(GameObject target) {
        GameObject gO = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(explosionPrefab, target.transform.position + smiteOffset, Quaternion.identity);
        GenericBomb gb = gO.GetComponent<GenericBomb>();
        gb.effectableLayer = effectableLayer;
        gb.explosionData = explosionData;
        gb.explosionPhysicData = explosionPhysicData;
        gb.elementalEffect = elementalEffect;
        gb.elementalEffectParam = elementalEffectParam;
        gb.SetOwner(owner);
        gb.damageParam = damageParam;
        // Same bomb as smite, but the base damage is raised by additionalDamage: 200 with
        // additionalDamage 0.5 becomes 200 + 100 = 300.
        gb.damageParam.baseDamage = calculatedExplosionDamage + calculatedExplosionDamage * additionalDamage;
        gb.Explode(0);
    }

    /// <summary>
    /// The callback object is created once, so the same instance that is added to the static list
    /// can later be removed from it.
    /// </summary>
    private void Awake() {
        beforeHeroSufferFatalDamageCallback = new DamagableHeroLogic.BeforeSufferFatalDamageCallback();
        beforeHeroSufferFatalDamageCallback.priority = 5;
        beforeHeroSufferFatalDamageCallback.callback = beforeHeroSufferFatalDamage;
    }
    private void OnEnable() {
        DamagableHeroLogic.BeforeHeroSufferFatalDamageCallbackList.Add(beforeHeroSufferFatalDamageCallback);
        BattleController.OnStageFinished += OnStageFinished;
        // On each enable this clears modifiers left from an earlier struggle; on the first enable
        // the list is empty and nothing changes.
        removeAllModifiers();
    }

    private void OnDisable() {
        DamagableHeroLogic.BeforeHeroSufferFatalDamageCallbackList.Remove(beforeHeroSufferFatalDamageCallback);
        BattleController.OnStageFinished -= OnStageFinished;
        // Also drops the kill counter, in case the component is disabled during a struggle.
        DamagableLogic.OnDamagableObjectDie -= DamagableZombieLogic_OnDamagableObjectDie;
    }

    private void removeAllModifiers() {
        for (int a = 0; a < attributeModifierList.Count; a++) {
            // Each tracked modifier is removed from both attributes of every hero in the sequence,
            // whether it was given to one hero or to all.
            for (int b = 0; b < Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count; b++) {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[b].GetAttribute(CharacterAttributeName.Attack).RemoveModifier(attributeModifierList[a]);
                Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[b].GetAttribute(CharacterAttributeName.ElementAttack).RemoveModifier(attributeModifierList[a]);
            }
        }
        attributeModifierList.Clear();
    }

    private void attachDeathMark(Hero h) {
        if (deathMarkTimerInstance != null) {
            deathMarkTimerInstance.SetActive(true);
        } else {
            deathMarkTimerInstance = GameObject.Instantiate(deathmarkTimerPrefab);
        }
        deathMarkTimerInstance.transform.SetParent(h.MyGameObject.transform);
        deathMarkTimerInstance.transform.localPosition = deathmarkTimerOffset;
        var particle = deathMarkTimerInstance.GetComponentInChildren<ParticleSystem>();
        var main = particle.main;
        main.startLifetime = calculatedDuration;
        main.startSpeed = 5f / calculatedDuration;
    }
    /// <summary>
    /// Runs before a hero takes fatal damage. For a hero already rescued it returns false.
    /// Otherwise it records the hero, makes it the dying hero, sets its HP to 0, grants
    /// invulnerability for four times the struggle duration, starts the struggle coroutine and
    /// returns true.
    /// </summary>
    private bool beforeHeroSufferFatalDamage(Hero hero, GameObject killer) {
        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW)) {
            Debug.LogFormat("{0} enters Desperate Struggle", hero.Name);
        }
        if(heroesDeathPrevented.Contains(hero)) {
            return false;
        } else {
            heroesDeathPrevented.Add(hero);
        }
        dieingHero = hero;
        DamagableHeroLogic damagableHeroLogic = hero.MyGameObject.GetComponent<DamagableHeroLogic>();
        hero.MyHealth.CurrentHP = 0;
        // counterCoroutine and exitDesperateStruggle both call ExitInvulnerable, ending this when
        // they run.
        damagableHeroLogic.EnterInvulnerable(calculatedDuration * 4);
        StartCoroutine(counterCoroutine());
        if (Level >= 3) {
            if (killer != null) {
                smite(killer);
            } else {
                // With no killer, a random alive zombie is hit instead; if no zombies are alive,
                // no explosion happens.
                LevelLogic stage = SingleInstance<BattleController>.Instance.CurrentStage;
                if (stage.alivedZombies.Count > 0) {
                    GameObject possibleVictim = stage.alivedZombies[UnityEngine.Random.Range(0, stage.alivedZombies.Count)];
                    smite(possibleVictim);
                }
            }
            
        }
        // Audio stays muffled until counterCoroutine or exitDesperateStruggle switches back to the
        // Normal snapshot.
        Singleton<AudioManager>.Instance.TransiteToSnapShots("Muffle", new float[] { 1f });
        return true;
    }

    /// <summary>
    /// Drives one struggle in phases. Setup and a three-second slow-motion intro come first, then a
    /// countdown of calculatedDuration (possibly extended) with a shaking icon and a draining
    /// timer. Level 5 explosions follow, then a wait until the stage is in play with no cinematic,
    /// and finally cleanup, the final damage and the level 6 reward.
    /// </summary>
    private IEnumerator counterCoroutine() {
        int herosRemaining = 0;
        if (Level >= 6) {
            zombiesKilledDuringStruggle = 0;
            // Counts enemy deaths for this struggle only; the handler is unsubscribed at the end
            // of this coroutine, in exitDesperateStruggle and in OnDisable.
            DamagableLogic.OnDamagableObjectDie += DamagableZombieLogic_OnDamagableObjectDie;
        }
        if(Level >= 10) {
            // Counts the heroes in the sequence that are not dead; the bonus applies only when
            // exactly one is counted.
            for(int a = 0; a < Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count; a++) {
                if(!Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[a].MyHealth.IsDead) {
                    herosRemaining++;
                }
            }
            if (herosRemaining == 1) {
                // With the default of 1, this multiplies the dying hero's Attack and ElementAttack
                // by 2.
                AttributeModifier modifier = new AttributeModifier(1 + L10_bonusStatsWhenOneHeroLeft, AttributeModifierAlgorithmType.LinearMultiplication);
                attributeModifierList.Add(modifier);
                dieingHero.GetAttribute(CharacterAttributeName.Attack).AddModifier(modifier);
                dieingHero.GetAttribute(CharacterAttributeName.ElementAttack).AddModifier(modifier);
            }
        }
        dieingHero.MyGameObject.GetComponent<EffectableObject>().PushColorChange(dieingColorMod);
        // Hero switching and skill casting stay blocked until the stage is back in play after the
        // countdown.
        SingleInstance<BattleController>.Instance.canSwitchHero = false;
        SingleInstance<BattleController>.Instance.canCastSkill = false;
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0.15f, 3f);
        for(int a=0; a < Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count; a++) {
            Hero gatherHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[a];
            // Only the current hero's icon gets the dialog and the greying. Its index a is the
            // slot passed to the dialog, and that icon becomes dieingHIcon.
            if (gatherHero.ID == Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.ID) {
                Singleton<DialogManager>.Instance.HeroIconFastDialog(a, Singleton<TextDatabase>.Instance.gameplayData.TalentPassive_DesperateStruggle_speaking, 0.2f, 999);
                dieingHIcon = SingleInstance<BattleUILogic>.Instance.heroSequenceUI.GetHeroIconPair(gatherHero.ID).icon;
                dieingHIcon.icon.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0.4f);
            }
        }
        yield return new WaitForSeconds(3f);
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        createUIObject();
        dieingHIcon.icon.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0.7f);

        // Saved so the shake can jitter around it and the icon can be put back afterwards.
        dieingHeroIconPosition = dieingHIcon.icon.transform.localPosition;
        float timer = calculatedDuration;
        if (Level >= 10 && herosRemaining == 1) {
            timer += timer * L10_bonusDurationWhenOneHeroLeft;
        }
        float timerMax = timer;
        int shakeFrequency = 0;
        // Counts down by frame time and stops early once the battle is over.
        while (timer > 0 && SingleInstance<BattleController>.Instance.CurrentBattleState != BattleController.State.battleOver) {
            timer -= Time.deltaTime;
            // The icon jumps only every second frame, to a random point within ±shakeMagnitude on
            // x and y of the saved position.
            if(shakeFrequency % 2 == 0) {
                dieingHIcon.icon.transform.localPosition = new Vector3(dieingHeroIconPosition.x - shakeMagnitude + UnityEngine.Random.Range(0f, shakeMagnitude * 2), dieingHeroIconPosition.y - shakeMagnitude + UnityEngine.Random.Range(0f, shakeMagnitude *2), 0);
            }
            shakeFrequency++;
            if(deathmarkTimerImage != null) {
                // The fill shows the remaining fraction: 3 s left of a 6 s timer shows half.
                deathmarkTimerImage.fillAmount = timer / timerMax;
            }
            yield return null;
        }
        dieingHIcon.icon.transform.localPosition = dieingHeroIconPosition;
        LevelLogic currentStage = SingleInstance<BattleController>.Instance.CurrentStage;
        if (Level >= 5) {
            GameObject possibleVictim = null;
            // Each of the additionalExplosionCount explosions picks a random alive zombie. If none
            // is alive, the previous pick is reused; if there was no previous pick, no explosion
            // fires.
            for (int a = 0; a < additionalExplosionCount; a++) {
                if(currentStage.alivedZombies.Count > 0) {
                    possibleVictim = currentStage.alivedZombies[UnityEngine.Random.Range(0, currentStage.alivedZombies.Count)];
                }
                if (possibleVictim != null) {
                    vengeance(possibleVictim);
                }
            }
        }
        // Cleanup waits until no cinematic is running and the battle state is inStage.
        yield return new WaitWhile(() => SingleInstance<BattleController>.Instance.InCinematic || SingleInstance<BattleController>.Instance.CurrentBattleState != BattleController.State.inStage);
        SingleInstance<BattleController>.Instance.canSwitchHero = true;
        SingleInstance<BattleController>.Instance.canCastSkill = true;
        dieingHero.MyGameObject.GetComponent<EffectableObject>().RemoveColorChange(dieingColorMod.name);
        dieingHero.MyGameObject.GetComponent<DamagableHeroLogic>().ExitInvulnerable();
        var damageData = CalculatedDamageData.Max;
        // Sends maximum damage to the hero whose HP was set to 0, right after its invulnerability
        // ends.
        ExecuteEvents.Execute<IOnAppyDamage>(dieingHero.MyGameObject, null, (x, y) => x.OnApplyDamage(damageData, true));
        deathMarkTimerInstance.SetActive(false);
        Singleton<AudioManager>.Instance.TransiteToSnapShots("Normal", new float[] { 1f });

        if (Level >= 6 && zombiesKilledDuringStruggle > 0) {
            // For example, 10 kills at 0.015 per kill give a multiplier of 1.15 on the Attack and
            // ElementAttack of every hero. The modifier is kept in attributeModifierList so it can
            // be removed later.
            float statMultiplier = 1 + calculatedL6BonusStatPerZombieKilled * zombiesKilledDuringStruggle;
            AttributeModifier modifier = new AttributeModifier(statMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);
            attributeModifierList.Add(modifier);
            for (int a = 0; a < Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count; a++) {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[a].GetAttribute(CharacterAttributeName.Attack).AddModifier(modifier);
                Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[a].GetAttribute(CharacterAttributeName.ElementAttack).AddModifier(modifier);
            }

        }
        DamagableLogic.OnDamagableObjectDie -= DamagableZombieLogic_OnDamagableObjectDie;
    }
    /// <summary>
    /// Ends a running struggle early: it stops the coroutine and reverts the icon, controls,
    /// colour, invulnerability and timer marker. Unlike the normal ending, it applies no final
    /// damage and no level 6 reward. Audio is reset even when no hero was dying.
    /// </summary>
    public void exitDesperateStruggle() {
        if (dieingHero != null) {
            StopAllCoroutines();
            DamagableLogic.OnDamagableObjectDie -= DamagableZombieLogic_OnDamagableObjectDie;
            dieingHIcon.icon.transform.localPosition = dieingHeroIconPosition;
            dieingHIcon.icon.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0f);
            SingleInstance<BattleController>.Instance.canSwitchHero = true;
            SingleInstance<BattleController>.Instance.canCastSkill = true;
            dieingHero.MyGameObject.GetComponent<EffectableObject>().RemoveColorChange(dieingColorMod.name);
            dieingHero.MyGameObject.GetComponent<DamagableHeroLogic>().ExitInvulnerable();
            if (deathMarkTimerInstance != null) {
                deathMarkTimerInstance.SetActive(false);
            }
        }
        Singleton<AudioManager>.Instance.TransiteToSnapShots("Normal", new float[] { 1f });
    }
    public void OnStageFinished(int stage) {
        exitDesperateStruggle();
    }

    /// <summary>
    /// Counts a death only when the object that died is on the enemy layer.
    /// </summary>
    private void DamagableZombieLogic_OnDamagableObjectDie(DamagableLogic sender) {
        if (CustomMethods.HasLayer(sender.gameObject, GlobalSettings.enemyLayer)) {
            zombiesKilledDuringStruggle++;
        }
    }
}
