/*
 * Holds back part of the player's max energy with one additive modifier of negative value, added
 * in OnEnable and removed in OnDisable.
 */
using UnityEngine;

public class PassiveSkill_ReserveMana : PassiveSkill
{
    //At level 1-5, Reduce the player's max mana by a certain level based on level

    [Header("Reserve Mana")]
    public int baseReserveMana = 40;
    public int reserveManaIncrement = -1;
    public int reserveManaMin = 5;

    protected AttributeModifier maxManaModifier;
    public int ReserveMana
    {
        get
        {
            // With the defaults, level 10 reserves 40 - 9 = 31, and the floor of 5 is reached from
            // level 36 on.
            int reserveMana = baseReserveMana + (level - 1) * reserveManaIncrement;
            reserveMana = Mathf.Max(reserveManaMin, reserveMana);
            return reserveMana;
        }
    }

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;
            // The same modifier object is updated in place and passed to AddMaxEnergyModifier
            // again.
            maxManaModifier.value = -ReserveMana;
            Singleton<GlobalGameController>.Instance.CurrentPlayer.AddMaxEnergyModifier(maxManaModifier);
        }
    }

    protected virtual void Awake()
    {
        // Built before OnEnable adds it, using the level as it stands at Awake.
        maxManaModifier = new AttributeModifier(-ReserveMana, AttributeModifierAlgorithmType.Addition);
    }

    protected virtual void OnEnable()
    {
        Singleton<GlobalGameController>.Instance.CurrentPlayer.AddMaxEnergyModifier(maxManaModifier);
    }

    protected virtual void OnDisable()
    {
        Singleton<GlobalGameController>.Instance.CurrentPlayer.RemoveMaxEnergyModifier(maxManaModifier);
    }
}
