/*
 * Polls the current hero's HP every half second. While the HP ratio is at or below HealthThreshold
 * it applies or deepens the fury effect, and above the threshold it removes it. From level 3 the
 * effect stacks deeper as HP falls, and from level 5 a hero fighting alone after the others are
 * defeated gets a stronger start. From energy_level, very low HP also drops energy pickups at a
 * set interval.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

public class PassiveSkill_Fury : PassiveSkill {
  public float baseHealthThreshold = 0.3f;
  public float healthThresholdIncrement = 0.05f;
  public float maxHealthThreshold = 0.5f;
  public BattleEffect.BasicParam furyEffect_param;
  public SkillGrowableValue_Float buffMultiplier;
  public SkillGrowableValue_Float buffMultiplier_tier2;
  public float effectMultiplier = 3f;
  [Header("Lvl3+ Stackable")]
  public bool canStackFuryEffect;
  public int maxStackLevel = 5;
  [Header ("Lvl5+ Last Hero Stand")]
  public bool enableLastHeroStand;
  [Header ("Energy")]
  public int energy_level = 10;
  public GameObject energy_prefab;
  public float energy_dropInterval = 2;
  public int energy_dropAmount = 2;
  public float energy_hpThreshold = 0.3f;

  private float HealthThreshold {
    get {
      // Grows linearly with level: level 3 gives 0.3 + 2*0.05 = 0.4.
      return baseHealthThreshold + (level - 1) * healthThresholdIncrement;
    }
  }

  public override int Level {
    get {
      return base.Level;
    }
    set {
      base.Level = value;
      // These flags are only turned on here, never back off.
      if (level >= 3) {
        canStackFuryEffect = true;
      }
      if (level >= 5) {
        enableLastHeroStand = true;
      }
    }
  }

  public float ExtraBuffMultiplier {
    get {
      // Sum of both growable values at the current level, passed to each new fury effect.
      return buffMultiplier.finalValue(level) + buffMultiplier_tier2.finalValue(level);
    }
  }

  void OnEnable () {
    StartCoroutine (CheckHeroStateForFury ());
  }

  IEnumerator CheckHeroStateForFury () {
    // The hero and its components are cached and fetched again whenever the player's current hero
    // changes.
    Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
    IHealth health = hero.MyGameObject.GetComponent<IHealth> ();
    IEffectable effectable = hero.MyGameObject.GetComponent<IEffectable> ();
    float lastDropEnergyTime = Time.time;
    WaitForSeconds waitForNextTick = new WaitForSeconds (0.5f);
    // The loop ends once the component is disabled, and each OnEnable starts a new one.
    while (enabled) {
      if (hero != Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero) {
        hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
        health = hero.MyGameObject.GetComponent<IHealth> ();
        effectable = hero.MyGameObject.GetComponent<IEffectable> ();
      }
      float hpRatio = (float)health.CurrentHP / (float)health.MaxHP;
      if (hpRatio <= HealthThreshold) {
        AddFuryEffect (effectable, hpRatio, hero);
        // lastDropEnergyTime starts when the coroutine starts, so the first drop waits at least
        // one full energy_dropInterval.
        if (level >= energy_level && hpRatio <= energy_hpThreshold && Time.time - lastDropEnergyTime >= energy_dropInterval) {
          lastDropEnergyTime = Time.time;
          try {
            Vector3 heroPos = hero.MyGameObject.transform.position;
            heroPos.y += 1.5f;
            GameObject energyGo = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn (energy_prefab, heroPos);
            energyGo.GetComponent<IDroppable> ().OnDrop (energy_dropAmount);
          } catch {
          }
        }
      } else {
        KillFuryEffect (effectable);
      }
      yield return waitForNextTick;
    }
  }

  private void AddFuryEffect (IEffectable effectable, float hpRatio, Hero hero) {
    BattleEffect effect = effectable.GetEffect (BattleEffectName.fury);
    if (effect == null) {
      HeroSequence heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
      // Needs more than one hero with all but the current one defeated. With 3 heroes and 2
      // defeated, the start degree is effectMultiplier (3 by default). The shared furyEffect_param
      // field is changed in place.
      if (enableLastHeroStand && heroSequence.heros.Count > 1) {
        if(heroSequence.GetDefeatedHeroAmount() == heroSequence.heros.Count-1){
          furyEffect_param.initDegree = effectMultiplier;
        }else{
          furyEffect_param.initDegree = 1;
        }
      } else {
        furyEffect_param.initDegree = 1;
      }

      effect = Singleton<BattleEffectPool>.Instance.Get (BattleEffectName.fury, furyEffect_param, hero);

      ((BattleEffectFury)effect).furyExtraAttackMultiplier = ExtraBuffMultiplier;

      if (canStackFuryEffect) {
        effect.IsStackable = true;
        effect.MaxStackLevel = maxStackLevel;
      }

      ExecuteEvents.Execute<IEffectable> (hero.MyGameObject, null, (x, y) => x.Add (effect, false));
    } else if (canStackFuryEffect){
      // The wanted stack level rises as HP sinks below the threshold. With maxStackLevel 5,
      // threshold 0.4 and ratio 0.1: (1 - 0.25) / 0.2 = 3.75, which rounds up to 4. Stacks are
      // only added here, never taken away.
      float levelIncrement = 1f / (float)maxStackLevel;
      int assumedEffectLevel = Mathf.CeilToInt ((1 - hpRatio / HealthThreshold) / levelIncrement);
      if (assumedEffectLevel > effect.StackLevel) {
        effect.AddStack(assumedEffectLevel - effect.StackLevel);
      }
    }
  }

  /// <summary>
  /// Removes the whole effect, all stacks, once HP is above the threshold.
  /// </summary>
  private void KillFuryEffect (IEffectable effectable) {
    BattleEffect effect = effectable.GetEffect(BattleEffectName.fury);
    if (effect != null) {
      effect.Die ();
    }
  }
}
