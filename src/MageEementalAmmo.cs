/*
 * A projectile whose look and sound follow an element chosen with SetElement. Awake maps each of
 * four elements to a travel particle object, a hit effect, and travel and impact clips. Each
 * SetActive(true) stops the previous travel effect, plays the one for the current element and
 * plays its travel clip. SpawnHitFx later swaps in that element's hit effect and impact clip.
 * SetElement must therefore be called before activation for a new element to show.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class MageEementalAmmo : GenericAmmo, IElemental
{
    #region SFX

    /// <summary>
    /// These are declared with new, so they hide the inherited fields of the same names. Code in
    /// GenericAmmo keeps using its own sfx_travel and sfx_impact, not the clips chosen here.
    /// </summary>
    [Header("SFX")] private new AudioClip sfx_travel;
    private new AudioClip sfx_impact;
    public AudioClip sfx_fire_travel;
    public AudioClip sfx_water_travel;
    public AudioClip sfx_electricity_travel;
    public AudioClip sfx_nature_travel;

    public AudioClip sfx_fire_impact;
    public AudioClip sfx_water_impact;
    public AudioClip sfx_electricity_impact;
    public AudioClip sfx_nature_impact;

    #endregion

    [Header("elemental fxs")] public GameObject fx_fire;
    public GameObject fx_water;
    public GameObject fx_electricity;
    public GameObject fx_nature;

    public GameObject fx_hit_fire;
    public GameObject fx_hit_water;
    public GameObject fx_hit_electricity;
    public GameObject fx_hit_nature;

    protected Renderer m_Renderer;

    protected GameObject current_fx;

    /// <summary>
    /// Only Fire, Water, Electricity and Nature have entries, so any other ElementType makes these
    /// lookups throw KeyNotFoundException.
    /// </summary>
    protected Dictionary<ElementType, GameObject> elementalHitFxDictionary;
    protected Dictionary<ElementType, GameObject> elementalFxDictionary;
    protected Dictionary<ElementType, AudioClip> elementalTravelSfxDictionary;
    protected Dictionary<ElementType, AudioClip> elementalImpactSfxDictionary;
    private ElementType element;

    protected override void Awake()
    {
        base.Awake();

        elementalHitFxDictionary = new Dictionary<ElementType, GameObject>()
        {
            {ElementType.Fire, fx_hit_fire},
            {ElementType.Water, fx_hit_water},
            {ElementType.Electricity, fx_hit_electricity},
            {ElementType.Nature, fx_hit_nature},
        };
        elementalFxDictionary = new Dictionary<ElementType, GameObject>()
        {
            {ElementType.Fire, fx_fire},
            {ElementType.Water, fx_water},
            {ElementType.Electricity, fx_electricity},
            {ElementType.Nature, fx_nature},
        };
        elementalTravelSfxDictionary = new Dictionary<ElementType, AudioClip>()
        {
            {ElementType.Fire, sfx_fire_travel},
            {ElementType.Water, sfx_water_travel},
            {ElementType.Electricity, sfx_electricity_travel},
            {ElementType.Nature, sfx_nature_travel},
        };
        elementalImpactSfxDictionary = new Dictionary<ElementType, AudioClip>()
        {
            {ElementType.Fire, sfx_fire_impact},
            {ElementType.Water, sfx_water_impact},
            {ElementType.Electricity, sfx_electricity_impact},
            {ElementType.Nature, sfx_nature_impact},
        };
    }

    /// <summary>
    /// Taking fx by ref lets current_fx remember the playing effect, so the next activation can
    /// stop it before switching element. The effect objects are existing inspector references that
    /// are played in place, not spawned.
    /// </summary>
    private void SetAmmoEffect(ref GameObject fx, int _tier, ElementType _element)
    {
        if (fx != null)
        {
            fx.GetComponent<ParticleSystem>().Stop();
        }

        fx = elementalFxDictionary[_element];
        fx.GetComponent<ParticleSystem>().Play();
        sfx_travel = elementalTravelSfxDictionary[_element];
        sfx_impact = elementalImpactSfxDictionary[_element];
    }

    public override void SetActive(bool active)
    {
        base.SetActive(active);
        if (active)
        {
            transform.localRotation = Quaternion.identity;
            SetAmmoEffect(ref current_fx, currentTier, element);

            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, sfx_travel, false);
        }
    }

    protected override void SpawnHitFx(Vector3 position)
    {
        // curHitFx is replaced before calling the base method so that the base spawns this
        // element's hit effect.
        curHitFx = elementalHitFxDictionary[element];
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, sfx_impact, false);
        base.SpawnHitFx(position);
    }

    public ElementType GetElement()
    {
        return element;
    }

    public void SetElement(ElementType _element)
    {
        element = _element;
    }
}
