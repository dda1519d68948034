using UnityEngine;

[System.Serializable]
public struct AmmoParameter
{
    public float movementDuration;

    public DamageMode damageMode;  //damage mode dictates how damage will be calculated
    
    /// <summary>
    /// Its meaning depends on damageMode.
    /// </summary>
    public float damage;                   //damage of ammo, negative for healing
}

[System.Serializable]
public struct ExplosionParameter
{
    public bool disableTarget;
    public float disableTime;
    public float radius;
    public bool canClearGroundSurface;
}

public enum DamageMode             //damage mode dictates how damage will be calculated
{
    damageMultiplier = 0,        //damageAfterMitigation * damage
    fixedValue = 1,              //damage
    /// <summary>
    /// Example: damage 0.1 against a maximum health of 500 gives 50.
    /// </summary>
    maxHpMultiplier = 2,         //maximumHealth * damage
    currentHpMultiplier = 3,     //currentHealth * damage
}
