using UnityEngine;

/// <summary>
/// The battle's world-space UI: markers, timers and tutorial fingers are parented under it, the
/// hp and charge bars under UIPanel and the dialog bubbles under dialogPanel.
/// </summary>
public class WorldUILogic : SingleInstance<WorldUILogic>
{
    public Transform UIPanel;
    public Transform dialogPanel;
}
