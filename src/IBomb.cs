/*
 * Two Explode overloads, with or without ExplosionParameter data; both delays default to zero.
 */
using UnityEngine.EventSystems;

public interface IBomb : IEventSystemHandler
{
    void Explode(ExplosionParameter data, float delay = 0f);
    void Explode(float delay = 0f);
}
