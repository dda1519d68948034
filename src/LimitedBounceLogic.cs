/*
 * Measures how far a position lies from the current stage along the z axis alone.
 */
using UnityEngine;

public class LimitedBounceLogic : NormalBounceLogic
{
    public float minBounceDistanceFromLevelAnchor = 8f;

    private float GetDistanceToLevelAnchor(Vector3 pos)
    {
        return Mathf.Abs(pos.z - SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z);
    }
}
