/*
 * Holds a list of IEquipable items in Equipoments and equips or unequips one item or all of them.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;

public interface IEquipmentOwner : IEventSystemHandler
{
    List<IEquipable> Equipoments { get; }

    void EquipAll();

    void Equip(IEquipable equipoment);

    void UnequipAll();

    void Unequip(IEquipable equipment);
}
