using UnityEngine.EventSystems;

// Use this interface to indicate whether an object has an owner

public interface IHasOwner<T> : IEventSystemHandler
{
    /// <summary>
    /// T is unconstrained, so owners may be value types too.
    /// </summary>
    void SetOwner(T _owner);

    T GetOwner();
}
