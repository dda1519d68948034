/*
 * Attacker contract: attackable layer mask, attacking and attackable flags, a range check,
 * StopAttack, and IAttackTarget membership.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.EventSystems;

public interface IAttackable : IEventSystemHandler, IAttackTarget
{
    LayerMask AttackableLayer { get; }

    bool IsAttacking { get; set; }

    bool IsAttackable { get; set; }

    bool IsTargetWithinAttackRange { get; }

    void StopAttack();
}
