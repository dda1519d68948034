using UnityEngine.EventSystems;

// Use this interface to indicate the class holds attributes for other classes
public interface IAttributeContainerReference<T> : IEventSystemHandler
{
    /// <summary>
    /// T has no constraint, so value types can be stored as well as classes.
    /// </summary>
    void SetClassInstance(T data);

    T GetClassInstance();
}
