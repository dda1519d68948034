/*
 * Exposes an IShield that can be read and replaced.
 */
using UnityEngine;

public interface IShieldOwner
{
    IShield Shield 
    { 
        get;
        set;
    }
}
