/*
 * Base component for a ship item's visuals. Awake caches the mesh renderers and particle systems
 * under the object, and DisableAllRenderers and EnableAllRenderers switch them all off or on and
 * record the state in IsActivated. The empty virtual lifecycle methods let subclasses add
 * behavior.
 */
using UnityEngine;

public class ShipItemLogic : MonoBehaviour
{
    protected MeshRenderer[] renderers;
    protected ParticleSystem[] particles;
    protected bool isActivated;
    public ShipItemSlot m_slot;
    #region Public Properties
    public bool IsActivated
    {
        get { return isActivated; }
    }

    public MeshRenderer[] Renderers
    {
        get { return renderers; }
    }

    public ParticleSystem[] Particles
    {
        get { return particles; }
    }
    public ShipItemSlot Slot { get => m_slot; set => m_slot = value; }
    #endregion
    protected virtual void OnEnable() { }
    protected virtual void OnDisable() { }
    protected virtual void Awake()
    {
        // GetComponentsInChildren without includeInactive skips components on inactive objects, so
        // only parts active at Awake are cached. Both switch methods need Awake to have run first,
        // because the arrays are null before it.
        renderers = GetComponentsInChildren<MeshRenderer>();
        particles = GetComponentsInChildren<ParticleSystem>();
    }

    protected virtual void Update() { }

    public void DisableAllRenderers()
    {
        isActivated = false;
        for (int i = 0; i < renderers.Length; ++i)
        {
            var renderer = Renderers[i];
            renderer.enabled = false;
        }

        // Emission is stopped before the particle object is deactivated. EnableAllRenderers
        // reverses the order, activating the object before it turns emission back on.
        for (int i = 0; i < particles.Length; ++i)
        {
            var particle = particles[i];
            particle.enableEmission = false;
            particle.gameObject.SetActive(false);
        }
    }

    public void EnableAllRenderers()
    {
        isActivated = true;
        for (int i = 0; i < renderers.Length; ++i)
        {
            var renderer = renderers[i];
            renderer.enabled = true;
        }

        for (int i = 0; i < particles.Length; ++i)
        {
            var particle = particles[i];
            particle.gameObject.SetActive(true);
            particle.enableEmission = true;
        }
    }
}
