/*
 * Pairs a hit flag with the RaycastHit data describing that hit.
 */
using UnityEngine;


public struct CollisionInfo
{
    public bool doHit;
    public RaycastHit hitInfo;

    public CollisionInfo(bool _doHit, RaycastHit _hinInfo)
    {
        this.doHit = _doHit;
        this.hitInfo = _hinInfo;
    }
}
