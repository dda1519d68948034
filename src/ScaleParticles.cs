/*
 * Records each child particle system's start size, and its renderer's length and velocity scale,
 * once in Awake, then multiplies those stored values by particleSize on request, or every frame
 * while updateSize is set. UpdateScale does nothing until Awake has filled the particle array.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScaleParticles : MonoBehaviour {
    public float particleSize = 1;
    public bool updateSize;
    /// <summary>
    /// A flat list that is read back in the same order it is written: for each system, the start
    /// size, then length and velocity scale only if it has a renderer.
    /// </summary>
    List<float> initialSizes = new List<float>();
    ParticleSystem[] particles;

    void Awake() {
        particles = gameObject.GetComponentsInChildren<ParticleSystem>();

        // Store the initial sizes
        for(int i = 0; i < particles.Length; ++i) {
            ParticleSystem sys = particles[i];
            initialSizes.Add(sys.startSize);

            ParticleSystemRenderer renderer = sys.GetComponent<ParticleSystemRenderer>();
            if(renderer) {
                initialSizes.Add(renderer.lengthScale);
                initialSizes.Add(renderer.velocityScale);
            }
        }
    }

    void Update() {
        if(updateSize)
            UpdateScale();
    }


    /// <summary>
    /// Updates the scale without replaying
    /// </summary>
    public void UpdateScale() {
        UpdateScale(false);
    }


    /// <summary>
    /// Updates the scale and possibly replays
    /// </summary>
    /// <param name="replay"></param>
    public void UpdateScale(bool replay) {
        if(particles == null)
            return;

        // One index walks the flat list, so renderer presence must match what Awake saw; for
        // example, two systems with a renderer only on the first give entries size, length,
        // velocity, size.
        int index = 0;
        for(int i = 0; i < particles.Length; ++i) {
            ParticleSystem sys = particles[i];
            sys.startSize = initialSizes[index++] * particleSize;

            ParticleSystemRenderer renderer = sys.GetComponent<ParticleSystemRenderer>();
            if(renderer) {
                renderer.lengthScale = initialSizes[index++] * particleSize;
                renderer.velocityScale 			= initialSizes[index++] * particleSize;
            }

            if(replay) {
                sys.Stop();
                sys.Play();
            }
        }
    }
}
