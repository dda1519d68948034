/*
 * Read-only current Tier and a settable MaxTier, with tier changes made through SetTier.
 */
using UnityEngine.EventSystems;

public interface IEvolvable : IEventSystemHandler
{
    int Tier { get; }

    int MaxTier { get; set; }

    void SetTier(int _tier);
}
