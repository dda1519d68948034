/*
 * Counts zombie deaths and, every minKilledZombie kills, drops heart pickups at the last zombie.
 * Each heart heals a share of the current hero's max HP. A fractional heartCount carries between
 * drops: level-above-3 kills of zombies above tier 2 add to it, each drop spends its whole part
 * and then adds 1. From level 6 a chance-based extra heart is added.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

public class PassiveSkill_GummyHeart : PassiveSkill {
  public GameObject heartPrefab;
  public AudioClip audio_getHeart;
  public AudioClip audio_getHeart2;

  int currentCount;
  /// <summary>
  /// Starts at 1, so the first drop gives at least one heart.
  /// </summary>
  float heartCount = 1;

  private float healToMaxHP {
    get {
      if (level < 10) {
        return 0.05f;
      } else {
        return 0.07f;
      }
    }
  }

  private int minKilledZombie {
    get {
      // Level 1 needs 19 kills per drop; level 10 needs 10.
      return 20 - level;
    }
  }

  private float moreHeartEachMaster {
    get { return 0.02f * level;	}
  }

  private bool activeDropTwo {
    get { return level >= 6; }
  }

  private bool activeHighLevelHealing {
    get { return level >= 10; }
  }

  private float dropTwoChance {
    get {
      switch (level) {
      case 6:
        return 0.4f;
      
      case 7:
        return 0.6f;

      case 8:
        return 0.8f;

      case 9:
      case 10:
        return 1;

      default:
        return 0;
      }
    }
  }
    
  void OnEnable () {
    DamagableLogic.OnDamagableObjectDie += OnDamagableObjectDie;
    StartCoroutine (DelayStart ());
  }

  void OnDisable () {
    DamagableLogic.OnDamagableObjectDie -= OnDamagableObjectDie;
  }

  IEnumerator DelayStart () {
    yield return new WaitUntil (delegate() {
      return SingleInstance<BattleController>.Instance.IsBattleBegan;
    });
  }

  void OnDamagableObjectDie (DamagableLogic sender) {
    if (sender is DamagableZombieLogic) {
      currentCount++;
      // At level 5 each such kill adds 0.1, so ten of them give one extra heart at the next drop.
      if (level > 3 && sender.GetComponent<ZombieLogic> ().Tier > 2) {
        heartCount += moreHeartEachMaster;
      }
      if (currentCount >= minKilledZombie) {
        currentCount = 0;
        // The whole part is at least 1 here, because heartCount starts at 1 and gets +1 after each
        // drop while keeping its fraction.
        int heartAmount = Mathf.FloorToInt (heartCount);
        heartCount -= heartAmount;

        float healAmount = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.CurrentHero.MyHealth.MaxHP * healToMaxHP;

        for (int i = 0; i < heartAmount; i++) {
          GameObject go = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn (heartPrefab, sender.transform.position + Vector3.up * 2f);
          CollectiveHP collectiveHP = go.GetComponent<CollectiveHP> ();
          if (activeHighLevelHealing) {
            collectiveHP.SetHealingLevel (HealingLevel.High);
          }
          // Heal is rounded up: MaxHP 230 at 5% is 11.5, which gives 12.
          collectiveHP.OnDrop ((Mathf.CeilToInt (healAmount)));
        }
        // Extra heart roll: level 6 has a 0.4 chance, and level 9 or above always succeeds.
        if (activeDropTwo && Random.Range (0f, 1f) < dropTwoChance) {
          GameObject go = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn (heartPrefab, sender.transform.position + Vector3.up * 2f);
          CollectiveHP collectiveHP = go.GetComponent<CollectiveHP> ();
          if (activeHighLevelHealing) {
            collectiveHP.SetHealingLevel (HealingLevel.High);
          }
          collectiveHP.OnDrop ((Mathf.CeilToInt (healAmount)));
        }

        AudioManager.PlayAudio (Singleton<AudioManager>.Instance.audioSource_FX, audio_getHeart, false);
        AudioManager.PlayAudio (Singleton<AudioManager>.Instance.audioSource_FX, audio_getHeart2, false);
        // Restores the base of one heart for the next drop, on top of the kept fraction.
        heartCount++;
      }
    }
  }
}
