/*
 * Fires explosive water ammo after a number of enemy hits. Every ball hit on an enemy-layer object
 * raises a counter. When it reaches minHit and zombies remain, the counter resets and a coroutine
 * launches ammo from the ship toward a random zombie. At level 10 the target can instead be a
 * tracked oil surface. Oil surfaces are tracked through activation events, and when this skill's
 * own ammo strongly cleans one, the surface is turned off and the ammo damage boost rises, up to a
 * cap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_WaterBall : PassiveSkill {
    public GameObject ammo_prefab;
    private int hitCount = 0;

    // Constants for magic set ammo
    private const float baseDamageMultiplier = 3f;

    // Fields for lv5 gem flavor 3
    private int ammoCount
    {
        get {
            // One shell up to level 3, two from level 4.
            return (level <= 3 ? 1 : 2);
        }
    }

    private List<GroundSurfaceObject> oilSurfaceList = new List<GroundSurfaceObject>();

    private float currentGoodSurfaceBoost = 1f;

    #region Lv5 GF3

    private int minHit
    {
        get {
            // Hits needed fall by 5 per level up to level 5: 50 at level 1, and 30 at level 5 and
            // above.
            return 55 - 5 * Mathf.Min(level, 5);
        }
    }

    private float addDamageMultiplier
    {
        get {
            switch (level)
            {
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                    // The bonus is 3 per level above 4: 3 at level 5 and 18 at level 10. Other
                    // levels add nothing.
                    return (level -4) * 3;
                default :
                    return 0;
            }
        }
    }

    private bool activeAddDamage
    {
        get {
            return level >= 5;
        }
    }

    #endregion


    #region Lv10 Dark Element Clean up part

    /// <summary>
    /// Each oil surface cleaned by this skill's ammo adds 1 to the boost, which starts at 1. The
    /// boost is capped at 6 when applied to damage.
    /// </summary>
    private float eachGoodSurfaceBoost = 1f;

    private float maxGoodSurfaceBoost = 6f;

    private bool activeCleanGoodSurface
    {
        get {
            return level >= 10;
        }
    }

    #endregion

    public float bulletFlySpeed = 30f;

    public float bulletFlyHeight = 8f;
    

    private void OnEnable()
    {
        PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
        GroundSurfaceObject.OnAffected += OnGroundSurfaceAffected;
        GroundSurfaceObject.OnGroundSurfaceActivated += OnGroundSurfaceActivated;
        GroundSurfaceObject.OnGroundSurfaceDeactivated += OnGroundSurfaceDeactivated;
    }

    private void OnDisable()
    {
        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
        GroundSurfaceObject.OnAffected -= OnGroundSurfaceAffected;
        GroundSurfaceObject.OnGroundSurfaceActivated -= OnGroundSurfaceActivated;
        GroundSurfaceObject.OnGroundSurfaceDeactivated -= OnGroundSurfaceDeactivated;
    }

    // If any bullet hit an enemy, then +1 hit.
    private void PinballGameLogic_OnBallHitObject(PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot)
    {
        if (!target.HasLayer(GlobalSettings.enemyLayer))
        {
            //not hit enemy
            return;
        }
        hitCount++;
        LevelLogic nextLevel = SingleInstance<BattleController>.Instance.CurrentStage;
        // The counter resets only when a volley fires, so hits keep accumulating while no zombies
        // are alive.
        if (hitCount >= minHit && nextLevel.alivedZombies.Count > 0)
        {
            hitCount = 0;
            Vector3 zombiePos;
            // At level 10, oil surfaces are preferred as targets, so the strong-cleaning shell can
            // remove them.
            if (activeCleanGoodSurface && oilSurfaceList.Count > 0) {
                zombiePos = oilSurfaceList[Random.Range(0, oilSurfaceList.Count)].transform.position;
            }
            else {
                zombiePos = nextLevel.alivedZombies[Random.Range(0, nextLevel.alivedZombies.Count)].transform.position;
            }
            StartCoroutine(GenerateAmmo(zombiePos));
        }
    }

    private IEnumerator GenerateAmmo(Vector3 targetPos)
    {
        for (int i = 0; i < ammoCount; ++i)
        {
            // Every shell starts 2 units above the ship and aims at the position captured at
            // trigger time, not at a moving zombie.
            var ammo_instance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(ammo_prefab, SingleInstance<BattleController>.Instance.Ship.transform.position + Vector3.up * 2f, ammo_prefab.transform.rotation);
            var ammo = ammo_instance.GetComponent<ExplosiveAmmo>();
            ammo.SetOwner(owner);
            // Example at level 10 after two cleans: (3 + 18) * min(3, 6) = 63.
            ammo.damageParam.elementMultiplier = (baseDamageMultiplier + addDamageMultiplier) * Mathf.Min(currentGoodSurfaceBoost, maxGoodSurfaceBoost);
            if (activeCleanGoodSurface && i == 0) {
                ammo.cleanOozeLevel = CleanOozeLevel.strong;
            }
            ammo.MoveTo(targetPos, bulletFlySpeed, bulletFlyHeight);
            // Shells in one volley are spaced 0.3 seconds apart.
            yield return new WaitForSeconds(0.3f);
        }
    }

    private void OnGroundSurfaceAffected(GameObject source, ElementType sourceElement, GroundSurfaceObject surface, CleanOozeLevel cleanLevel) {
        // Only strong cleans by ExplosiveAmmo owned by this skill's owner count toward the boost.
        if (activeCleanGoodSurface && source != null && cleanLevel == CleanOozeLevel.strong) {
            GroundSurfaceOil oilSurface = surface as GroundSurfaceOil;
            ExplosiveAmmo ammo = source.GetComponent<ExplosiveAmmo>();
            if (oilSurface != null && ammo != null && ammo.GetOwner() == owner) {
                oilSurface.SetActive(false);
                currentGoodSurfaceBoost += eachGoodSurfaceBoost;
            }
        }
    }

    private void OnGroundSurfaceActivated(GroundSurfaceObject surface) {
        // Surfaces are tracked only while the level is 10 or more. An oil surface activated at a
        // lower level is never added.
        if (activeCleanGoodSurface) {
            GroundSurfaceOil oilSurface = surface as GroundSurfaceOil;
            if (oilSurface != null && !oilSurfaceList.Contains(surface)) {
                oilSurfaceList.Add(surface);
            }
        }
    }

    private void OnGroundSurfaceDeactivated(GroundSurfaceObject surface) {
        if (activeCleanGoodSurface) {
            GroundSurfaceOil oilSurface = surface as GroundSurfaceOil;
            if (oilSurface != null) {
                oilSurfaceList.Remove(surface);
            }
        }
    }

}
