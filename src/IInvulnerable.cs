/*
 * Read-only invulnerability flag; EnterInvulnerable defaults to a time of 100000000f and
 * ExitInvulnerable ends it.
 */
using UnityEngine.EventSystems;

public interface IInvulnerable : IEventSystemHandler
{
    bool Invulnerable { get; }

    void EnterInvulnerable(float time = 100000000f);

    void ExitInvulnerable();
}
