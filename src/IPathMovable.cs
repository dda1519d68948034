using UnityEngine.EventSystems;

public interface IPathMovable : IEventSystemHandler
{
    CustomPath CurrentPath { get; }

    /// <summary>
    /// CurrentPathPointIndex uses -1 for no point visited yet, so 0 is the first real point.
    /// </summary>
    void SetPath(CustomPath path);

    bool PatrolAlongPath { get; set; }

    /// <summary>
    /// The last index of the path that the zombie has visited ( got close to ), INITIALLY its value should be -1 !!!!
    /// </summary>
    /// <value>The index of the current path point.</value>
    int CurrentPathPointIndex { get; set; }
}
