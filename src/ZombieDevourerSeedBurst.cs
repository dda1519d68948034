/*
 * Holds a spell caster, a particle system and a 16-slot collision event buffer, set in Start.
 */
using UnityEngine;

public class ZombieDevourerSeedBurst : MonoBehaviour {
    public ZombieDevourerSpellCaster spellCaster;
    public ParticleSystem part;
    public ParticleCollisionEvent[] collisionEvents;

    private void Start() {
        part = GetComponent<ParticleSystem>();
        collisionEvents = new ParticleCollisionEvent[16];
    }
}
