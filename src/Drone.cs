using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Base of the drones of a power-up: each hits what it touches for the current hero, with a hit
/// effect and sound, and adds its normal battle effect. SetTier takes the power-up's tier; the
/// subclasses read their tier's values from the power-up.
/// </summary>
public class Drone : MonoBehaviour
{
    /// <summary>
    /// A battle effect and its settings.
    /// </summary>
    [Serializable]
    public struct Effect
    {
        public BattleEffectName effectName;
        public BattleEffect.BasicParam attributeOptions;
    }

    public GameObject hitEffect;
    public AudioClip sfx_hit;
    public Effect normalEffect;

    protected AudioSource m_Audio;
    protected PowerUp powerup;
    protected int currentTier = 1;

    protected virtual void Awake()
    {
        m_Audio = GetComponent<AudioSource>();
        powerup = GetComponentInParent<PowerUp>();
    }

    public virtual void SetTier(int _tier)
    {
        currentTier = _tier;
    }

    /// <summary>
    /// The hero the drone fights for.
    /// </summary>
    protected Character GetCharacterOwner()
    {
        return Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
    }

    /// <summary>
    /// Adds the normal effect to what the drone touched.
    /// </summary>
    protected void ApplyEffect(Collider other)
    {
        if (normalEffect.effectName == BattleEffectName.none || !ExecuteEvents.CanHandleEvent<IEffectable>(other.gameObject))
        {
            return;
        }
        BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(normalEffect.effectName, normalEffect.attributeOptions, GetCharacterOwner());
        if (effect != null)
        {
            ExecuteEvents.Execute<IEffectable>(other.gameObject, null, (x, y) => x.Add(effect));
        }
    }
}
