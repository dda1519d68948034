/*
 * Combines ownership by a Character, targeting, death and damage hooks with ammo movement control,
 * reachable through ExecuteEvents.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public interface IAmmo : IHasOwner<Character>, IAttackTarget, IDeath, IOnAppyDamage, IEventSystemHandler
{
    void SetAmmoMode ( AmmoMode _mode );
    void MoveTo ( Vector3 _destination, float _speed, float height = 10f );
    void OnHitTarget ( GameObject other );
}
