/*
 * Equip receives both the owner interface and the owner's GameObject, State and Owner are
 * read-only, and element get/set comes from IElemental.
 */
using UnityEngine.EventSystems;
using UnityEngine;

/// <summary>
/// 特指shield（多栖尸和武器不在此方案内）
/// 只作用于具有IEquipmentOwner属性的zombie
/// </summary>
public interface IEquipable : IEventSystemHandler, IElemental
{
    EquipmentState State { get; }

    IEquipmentOwner Owner { get; }

    void Equip(IEquipmentOwner owner, GameObject ownerGameObject);

    void Unequip();

    void Reset();
}
