/*
 * Three read-only damage flags, overall, to player and to zombie; unlike most of these interfaces,
 * it does not extend IEventSystemHandler.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IDamagable
{
    bool IsDamagable { get; }

    bool IsDamagableToPlayer { get; }

    bool IsDamagableToZombie { get; }
}
