using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the equipment of a character. UnequipAll takes every piece off but keeps the list, so
/// EquipAll can put them back on.
/// </summary>
public class EquipmentOwner : MonoBehaviour, IEquipmentOwner
{
    protected List<IEquipable> equipments = new List<IEquipable>();

    public List<IEquipable> Equipoments
    {
        get { return equipments; }
    }

    protected virtual void Awake()
    {
    }

    public virtual void OnEnable()
    {
    }

    public virtual void OnDisable()
    {
    }

    public void EquipAll()
    {
        for (int i = 0; i < equipments.Count; i++)
        {
            equipments[i].Equip(this, gameObject);
        }
    }

    public void Equip(IEquipable equipoment)
    {
        if (equipoment == null)
        {
            return;
        }
        if (!equipments.Contains(equipoment))
        {
            equipments.Add(equipoment);
        }
        equipoment.Equip(this, gameObject);
    }

    public void UnequipAll()
    {
        for (int i = 0; i < equipments.Count; i++)
        {
            equipments[i].Unequip();
        }
    }

    public void Unequip(IEquipable equipment)
    {
        if (equipments.Remove(equipment))
        {
            equipment.Unequip();
        }
    }
}
