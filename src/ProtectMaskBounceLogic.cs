/*
 * Runs the base bounce handling for a ball hit, then moves the shield particle to the hit point
 * and plays it there.
 */
using UnityEngine;

public class ProtectMaskBounceLogic : NormalBounceLogic {
    public ParticleSystem shieldParticle;

    public override void OnBallHit(Collider ball, Vector3 position) {
        base.OnBallHit(ball, position);
        shieldParticle.transform.position = position;
        shieldParticle.Play();
    }
}
