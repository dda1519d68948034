using UnityEngine.EventSystems;

public interface ILevelID : IEventSystemHandler
{
    /// <summary>
    /// Settable, so an event target can have its level id assigned through ExecuteEvents.
    /// </summary>
    int LevelID { get; set; }
}
