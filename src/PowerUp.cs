using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A power-up a hero carries into battle (a drone that follows the hero's ball), on a prefab that
/// HeroPowerUpManager spawns. Its attributes come from the power-up table; its tier from the
/// player's progress.
/// </summary>
public class PowerUp : MonoBehaviour, IPowerUp
{
    public enum Genre
    {
        none,
        satellite,
        tail,
        harass,
        vampire,
    }

    /// <summary>
    /// One power-up of the power-up table.
    /// </summary>
    [Serializable]
    public class Attributes
    {
        public Genre genre;
        public ElementType elementType;
        /// <summary>
        /// Stones needed to fill one tier.
        /// </summary>
        public int investmentNeeded = 10;
        public bool isAvailableToPlayer = true;
        /// <summary>
        /// The parameters of each tier, tier 1 first.
        /// </summary>
        public List<TierAttribute> tierAttributes = new List<TierAttribute>();
    }

    /// <summary>
    /// The parameters of one tier as the power-up table writes them; each drone reads them in its
    /// own way.
    /// </summary>
    [Serializable]
    public class TierAttribute
    {
        public string param1;
        public string param2;
        public string param3;
        public string param4;
    }

    [SerializeField]
    private Attributes attributes = new Attributes();
    public ElementType element;
    /// <summary>
    /// The fever background shown while this power-up's fever runs.
    /// </summary>
    public GameObject feverBG;

    private int tier = 1;
    private int maxTier = 4;
    private bool isActivated;

    public Attributes MyAttributes
    {
        get { return attributes; }
        set { attributes = value; }
    }

    public int Tier => tier;

    public int MaxTier
    {
        get { return maxTier; }
        set { maxTier = value; }
    }

    /// <summary>
    /// Takes its genre's row of the power-up table and hands the tier to the power-up's drones, which
    /// read its parameters; they are found while the ball they follow is still inactive.
    /// </summary>
    public void SetTier(int _tier)
    {
        attributes = Singleton<PowerupPool>.Instance.getPowerup(attributes.genre);
        tier = Mathf.Clamp(_tier, 1, maxTier);
        foreach (Drone drone in GetComponentsInChildren<Drone>(true))
            drone.SetTier(tier);
    }

    public bool IsActivated => isActivated;

    public TierAttribute GetCurrentTierAttribute => attributes.tierAttributes[tier - 1];

    /// <summary>
    /// Parameter index + 1 of the current tier (0 gives param1), as the table writes it; isDecimal
    /// tells that the caller reads a decimal number from it, the text is the same.
    /// </summary>
    public string getParamAttributeBetween(int index, bool isDecimal)
    {
        TierAttribute t = GetCurrentTierAttribute;
        return new string[] { t.param1, t.param2, t.param3, t.param4 }[index];
    }

    public void SetActive(bool active)
    {
        isActivated = active;
        gameObject.SetActive(active);
    }

    /// <summary>
    /// Joins the ball: the power-up follows it while it is active.
    /// </summary>
    public virtual void OnEnter(PinballGameLogic pinball)
    {
        transform.SetParent(pinball.transform, false);
        transform.localPosition = Vector3.zero;
        SetActive(true);
    }

    public virtual void OnExit(PinballGameLogic pinball)
    {
        SetActive(false);
        transform.SetParent(null, true);
    }
}
