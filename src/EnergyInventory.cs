/*
 * Tracks an energy count kept between zero and a maximum read from a modifiable attribute that
 * starts at 99.
 */
using UnityEngine;

public class EnergyInventory
{
    public const int maxEnergy = 99;

    public int currentEnergy;
    private CustomAttribute maxEnergyAttribute;

    public EnergyInventory()
    {
        currentEnergy = 0;
        maxEnergyAttribute = new CustomAttribute(maxEnergy);
    }

    public int MaxEnergy => maxEnergyAttribute.CurrentIntValue;
    public CustomAttribute MaxEnergyAttribute => maxEnergyAttribute;

    public void Add(int amount)
    {
        currentEnergy += amount;
        // Clamps to the attribute's current value, not the constant: with 95 energy, a max of 99
        // and an add of 10, the result is 99.
        if (currentEnergy > MaxEnergy)
        {
            currentEnergy = MaxEnergy;
        }
    }

    public void Lose(int amount)
    {
        currentEnergy -= amount;
        if (currentEnergy < 0)
        {
            currentEnergy = 0;
        }
    }

    public void Clear()
    {
        currentEnergy = 0;
        maxEnergyAttribute.ClearModifier();
    }

    public bool CanAfford(int amount)
    {
        // Only checks the amount; nothing is deducted until Lose is called.
        return amount <= currentEnergy;
    }
}
