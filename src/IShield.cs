/*
 * BeforeDamaged receives the damage data by ref, so a shield can change it in place; stacking
 * comes from IStackable.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IShield : IEventSystemHandler, IStackable
{
    void BeforeDamaged(ref CalculatedDamageData damageData, GameObject owner);
}
