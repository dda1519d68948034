using System;

/// <summary>
/// How an explosion moves what it hits: with applyPhsics an explosion force (with its radius
/// multiplier and upward modifier), otherwise a flat push.
/// </summary>
[Serializable]
public struct ExplosionPhysicsParameter
{
    public bool applyPhsics;
    public float explosionForce;
    public float explosionImpactRadiusMulitplier;
    public float explosionUpModifier;
    public float explosionPushForce;
}
