/*
 * Reacts to ground surface events by changing surface timers. Ooze surfaces get speedDownFactor,
 * and from level 4 oil and water get speedUpFactor. From level 6, activated oil and water surfaces
 * are tracked in goodSurfaceList, and Update damages zombies standing on them about every half
 * second. At level 10, a pinball leaving an ooze surface deactivates that surface.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class PassiveSkill_GroundCleaner : PassiveSkill {
  public DamageCalculator.Param param;

  /// <summary>
  /// Fixed buffer of 20 colliders, made in Awake and reused by every on-top query to avoid
  /// per-frame allocation.
  /// </summary>
  private Collider[] heap;
  private List<GroundSurfaceObject> goodSurfaceList = new List<GroundSurfaceObject>();
  private float lastDamageTime = -1;
  private const float damageInterval = 0.5f;

  private float speedDownFactor {
    get {
      // Level 1 gives 0.6, and level 5 or above gives 0.2.
      return 0.7f - 0.1f * Mathf.Min (level, 5);
    }
  }

  private float speedUpFactor {
    get {
      switch (level) {
      case 1:
      case 2:
      case 3:
        return 1f;
      
      case 4:
        return 1.5f;
      
      case 5:
      case 6:
      case 7:
      case 8:
      case 9:
      case 10:
        return 2f;

      default:
        return 1f;
      }
    }
  }

  private float surfaceDamageBoostMultiplier {
    get {
      switch (level) {
      case 1:
      case 2:
      case 3:
      case 4:
      case 5:
        return 0f;

      case 6:
      case 7:
      case 8:
      case 9:
      case 10:
        // Level 6 gives 1 and level 10 gives 5, used as the element multiplier for surface damage.
        return level - 5;

      default:
        return 0f;
      }
    }
  }

  private bool activeGoodSurfaceTimeBoost {
    get {
      return level >= 4;
    }
  }

  private bool activeGoodSurfaceDamageBoost {
    get {
      return level >= 6;
    }
  }

  private bool activePinballCleanOoze {
    get {
      return level >= 10;
    }
  }

  void Awake () {
    heap = new Collider[20];
  }

  void OnEnable () {
    GroundSurfaceObject.OnGroundSurfaceActivated += OnGroundSurfaceActivated;
    GroundSurfaceObject.OnGroundSurfaceDeactivated += OnGroundSurfaceDeactivated;
    GroundSurfaceObject.OnGroundSurfaceSetTimer += OnGroundSurfaceSetTimer;
    GroundSurfaceObject.OnPinballExitGroundSurfaceTrigger += OnPinballExitGroundSurfaceTrigger;
  }

  void OnDisable () {
    GroundSurfaceObject.OnGroundSurfaceActivated -= OnGroundSurfaceActivated;
    GroundSurfaceObject.OnGroundSurfaceDeactivated -= OnGroundSurfaceDeactivated;
    GroundSurfaceObject.OnGroundSurfaceSetTimer -= OnGroundSurfaceSetTimer;
    GroundSurfaceObject.OnPinballExitGroundSurfaceTrigger -= OnPinballExitGroundSurfaceTrigger;
  }

  void OnPinballExitGroundSurfaceTrigger (IGroundSurface surface, GameObject pinball) {
    if (activePinballCleanOoze) {
      if (surface is GroundSurfaceOozePoison || surface is GroundSurfaceOozeSlow) {
        surface.SetActive (false);
      }
    }
  }

  void Update () {
    if (activeGoodSurfaceDamageBoost) {
      // lastDamageTime is set only when a zombie is hit, so with no zombies present the check runs
      // every frame.
      if (Time.time - lastDamageTime > damageInterval) {
        foreach (GroundSurfaceObject s in goodSurfaceList) {
          if (s.IsActivated) {
            int amount = s.GetEnemyCollidersOnTop (heap);
            if (amount > 0) {
              for (int i = 0; i < amount; i++) {
                Collider c = heap [i];
                ZombieLogic zombieLogic = c.GetComponent<ZombieLogic> ();
                if (zombieLogic != null) {
                  // Overwrites the shared param's element multiplier before each damage
                  // calculation.
                  param.elementMultiplier = surfaceDamageBoostMultiplier;
                  CalculatedDamageData data = DamageCalculator.Calculate (Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero, zombieLogic.GetClassInstance (), 1f, gameObject, param);
                  ExecuteEvents.Execute<DamagableZombieLogic> (c.gameObject, null, (x, y) => x.OnApplyDamage (data, true));
                  lastDamageTime = Time.time;
                }
              }
            }
          }
        }
      }
    }
  }

  void OnGroundSurfaceActivated (GroundSurfaceObject surface) {
    if (surface is GroundSurfaceOil || surface is GroundSurfaceWater) {
      // A surface is tracked only if level 6 was reached when it activated, and Contains keeps
      // duplicates out.
      if (activeGoodSurfaceDamageBoost && !goodSurfaceList.Contains (surface)) {
        goodSurfaceList.Add (surface);
      }
    }
  }

  void OnGroundSurfaceDeactivated (GroundSurfaceObject surface) {
    if (activeGoodSurfaceDamageBoost) {
      if (surface is GroundSurfaceOil || surface is GroundSurfaceWater) {
        goodSurfaceList.Remove (surface);
      }
    }
  }

  /// <summary>
  /// Handles OnGroundSurfaceSetTimer event.
  /// </summary>
  void OnGroundSurfaceSetTimer (GroundSurfaceObject surface) {
    if (surface is GroundSurfaceOozePoison || surface is GroundSurfaceOozeSlow) {
      // The ooze slowdown applies at every level, unlike the oil and water boost.
      surface.SetTimerByPercentage (speedDownFactor);
    } else if (surface is GroundSurfaceOil || surface is GroundSurfaceWater) {
      if (activeGoodSurfaceTimeBoost) {
        surface.SetTimerByPercentage (speedUpFactor);
      }
    }
  }
}
