/*
 * Pushes an EffectableObjectColorMod, removes a mod by name, or resets every color change.
 */
using UnityEngine.EventSystems;

public interface IChangeColorMod : IEventSystemHandler
{
    void PushColorChange(EffectableObjectColorMod colroMod);
    void RemoveColorChange(string name);
    void ResetColorChange();
}
