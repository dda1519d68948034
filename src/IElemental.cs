/*
 * Get and set an ElementType; IEquipable, IGroundSurface and IZombieSpawner inherit this
 * interface.
 */
using UnityEngine.EventSystems;

public interface IElemental : IEventSystemHandler
{
    ElementType GetElement();

    void SetElement(ElementType element);
}
