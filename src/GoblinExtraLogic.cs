using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The goblin's part in the goblin bonus phase: it runs away with its treasure when time is up,
/// shouting through dialogBubble, and escapes (disappears) if the player has not caught it.
/// </summary>
public class GoblinExtraLogic : MonoBehaviour
{
    public UIDialogBubble dialogBubble;

    public bool IsRunningAway { get; set; }

    void OnDisable()
    {
        IsRunningAway = false;
        HideDialogBubble();
    }

    public void Escape()
    {
        HideDialogBubble();
        ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDisappear());
    }

    void HideDialogBubble()
    {
        if (dialogBubble != null)
        {
            Destroy(dialogBubble.gameObject);
            dialogBubble = null;
        }
    }
}
