using System;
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

    public void SetTier(int _tier)
    {
        tier = Mathf.Clamp(_tier, 1, maxTier);
    }

    public bool IsActivated => isActivated;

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
