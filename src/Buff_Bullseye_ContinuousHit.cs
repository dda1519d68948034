/*
 * On a player ball's direct hit on an enemy, this buff grants energy and may steer the ball back
 * toward a flipper. A percentage roll can then start a short burst of extra hits on the same
 * target. Run subscribes the hit handler to PinballGameLogic.OnBallHitObject, but only in the
 * battle scene, and Stop removes it. The handler calls RollBallBack and then hands ContinuousHit
 * to the BattleController as a coroutine. Init can override the energy, chance and hit count from
 * a JSON map of strings to strings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PlayFab.Json;

[CreateAssetMenu(fileName = "Buff_studio_BullseyeContinuousHit", menuName = "Custom/Buff/Bullseye Continuous Hit")]
public class Buff_Bullseye_ContinuousHit : Buff
{
    /// <summary>
    /// Energy is granted on the direct hit and again on every extra hit, so a full burst of 5 hits
    /// gives 2 + 5 × 2 = 12 with the defaults.
    /// </summary>
    private int energyToAdd = 2;

    // 觸發連續攻擊的幾率
    private int chance = 30;

    /// <summary>
    /// This is the number of extra hits in a burst, and it also scales the knockback applied after
    /// the burst.
    /// </summary>
    private int extraHitAmount = 5;

    /// <summary>
    /// This is the number of seconds between extra hits, so 5 hits at 0.05 s finish about 0.25 s
    /// after the triggering hit.
    /// </summary>
    private float extraHitInterval = 0.05f;

    private float hitbackForceMul = 2;

    /// <summary>
    /// This field has no initializer and Init does not set it, so it holds 0 and any hit whose
    /// flattened direction points even slightly toward -z passes the roll-back test.
    /// </summary>
    private float rollback_hitDirectionDotThreshold;
    /// <summary>
    /// This distance band, in world units between ship and ball, is mapped linearly onto the two
    /// homing durations below.
    /// </summary>
    private int rollback_minDistance = 8;
    private int rollback_maxDistance = 40;
    private float rollback_duration_min = 1 / 10f;
    private float rollback_duration_max = 1 / 2f;

    /// <summary>
    /// Only the keys energyToAdd, chance and extraHitAmount are read, and any other key is ignored.
    /// The first value that fails to parse returns false; keys handled before it stay applied, and
    /// TryParse leaves the failed field at 0. Malformed JSON is caught and also returns false.
    /// </summary>
    public override bool Init(string data)
    {
        try
        {
            var dictionary = JsonWrapper.DeserializeObject<Dictionary<string, string>>(data);
            foreach (var kvp in dictionary)
            {
                if (kvp.Key == "energyToAdd" && !int.TryParse(kvp.Value, out energyToAdd))
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
                        Debug.LogError("There is some error while initializaing the buff.");
                    return false;
                }
                if (kvp.Key == "chance" && !int.TryParse(kvp.Value, out chance))
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
                        Debug.LogError("There is some error while initializaing the buff.");
                    return false;
                }
                if (kvp.Key == "extraHitAmount" && !int.TryParse(kvp.Value, out extraHitAmount))
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
                        Debug.LogError("There is some error while initializaing the buff.");
                    return false;
                }
            }
        }
        catch(System.Exception e)
        {
            Debug.LogError(e);
            return false;
        }
        return true;
    }

    public override string GetDescription()
    {
        try
        {
            // The base description serves as the format string, with {0} for energy, {1} for
            // chance and {2} for extra hits. If it holds higher placeholders, string.Format throws
            // and the unformatted text is returned.
            return string.Format(base.GetDescription(), this.energyToAdd, this.chance, this.extraHitAmount);
        }
        catch
        {
            return base.GetDescription();
        }
    }

    public override void Run(GameObject buffOwner)
    {
        // This buff only works on stage scene
        if(GlobalGameController.currentScene != "BattleScene")
        {
            return;
        }

        // Subscribing twice would run the handler twice per hit, so each Run must be paired with
        // one Stop.
        PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
    }

    public override void Stop()
    {
        // Removing a handler that was never added, as after Run's early return, has no effect.
        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
    }

    IEnumerator ContinuousHit(PinballGameLogic pinball, GameObject target, EnergyInventory energyInventory)
    {
        if (pinball == null || target == null)
        {
            yield break;
        }

        // A single WaitForSeconds instance is reused for every iteration of the loop.
        var waitForNextHit = new WaitForSeconds(this.extraHitInterval);
        IFaintable faintable = target.GetComponent<IFaintable>();
        int amount = this.extraHitAmount;
        for (int i = 0; i < amount; i++)
        {
            yield return waitForNextHit;
            // The ball or enemy can be destroyed or deactivated during the waits, so each hit
            // rechecks them. A skipped hit still uses up one turn of the loop.
            if (pinball != null && target != null && target.activeSelf)
            {
                pinball.ApplyDamageToTarget(target);
                SingleInstance<BattleController>.Instance.comboManager.AddCombo(1);
                energyInventory.Add(this.energyToAdd);

                if (pinball.m_Modifier != null) pinball.m_Modifier.HitTarget(target);
            }
        }

        if (pinball != null && target != null && target.activeSelf)
        {
            // The knockback grows with burst size: with 5 extra hits the multiplier is 2 × (5 − 1)
            // = 8, and with 1 extra hit it is 0.
            pinball.ApplySmallHitBack(target, faintable, this.hitbackForceMul * (amount - 1));
        }
    }

    void RollBallBack(PinballGameLogic pinball, GameObject target, Vector3 hitPosition)
    {
        Vector3 direction = hitPosition - pinball.transform.position;
        direction.y = 0;

        // Vector3.back is (0,0,-1), so the dot product is the negated z offset of the hit point
        // from the ball. It is positive when the target sits at lower z than the ball.
        float hitDirectionDot = Vector3.Dot(Vector3.back, direction);

        if (hitDirectionDot > this.rollback_hitDirectionDotThreshold)
        {
            var battleController = SingleInstance<BattleController>.Instance;
            // The flipper on the side of x = 0 opposite the ball is chosen, so a ball at positive
            // x homes toward the left flipper.
            var flipper = pinball.transform.position.x > 0 ? battleController.Ship.leftFlipper : battleController.Ship.rightFlipper;
            float distanceToShip = battleController.Ship.transform.position.z - pinball.transform.position.z;

            if (distanceToShip >= this.rollback_minDistance)
            {
                // For example, a ball 24 units in front of the ship gives (24 − 8) / 32 = 0.5 and
                // a homing duration of 0.3 s. At 40 units or more the duration stays 0.5 s, and
                // below 8 units no homing is set.
                float distanceRatio = Mathf.Clamp01((distanceToShip - rollback_minDistance) / (rollback_maxDistance - rollback_minDistance));
                float homingDuration = Mathf.Lerp(rollback_duration_min, rollback_duration_max, distanceRatio);

                pinball.GetComponent<PinballPhysicalLogic>().SetHomingTarget(flipper.gameObject, homingDuration);
            }
        }
    }

    private void PinballGameLogic_OnBallHitObject(PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot)
    {
        if(pinball!=null && target.HasLayer(GlobalSettings.enemyLayer) && pinball.CompareTag(GlobalSettings.tag_player))
        {
            // Only direct shots trigger the buff, so indirect hits grant nothing.
            if (isDirectShoot == false)
            {
                return;
            }

            EnergyInventory energyInventory = Singleton<GlobalGameController>.Instance.CurrentPlayer.energyInventory;
            energyInventory.Add(this.energyToAdd);

            RollBallBack(pinball, target, hitPosition);

            // Integer Random.Range excludes its upper bound, so outcomes run 0..99 and a chance of
            // 30 succeeds on 30 of 100 values. A chance of 0 never triggers, and 100 or more
            // always does.
            int chanceOutcome = Random.Range(0, 100);
            bool reloadAttackChanceSucceed = chanceOutcome < chance;
            if (reloadAttackChanceSucceed)
            {
                SingleInstance<BattleController>.Instance.StartCoroutine(this.ContinuousHit(pinball, target, energyInventory));
                SingleInstance<BattleController>.Instance.ResetRetrieveBallCooldown();
            }
        }
    }

}
