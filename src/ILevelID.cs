/*
 * Lets a component carry a level number and receive event-system messages.
 */
using UnityEngine.EventSystems;

public interface ILevelID : IEventSystemHandler
{
	int LevelID { get; set; }
}
