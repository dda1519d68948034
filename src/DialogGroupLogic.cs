/*
 * Plays a short scripted dialog by sliding message boxes into a stack. Start reads a fixed child
 * layout: child 0 is the fade panel, children 1-4 are the dialog boxes, children 5-8 are the slot
 * positions and child 9 is the exit position. Each NextDialog call moves the newest box into the
 * bottom slot and shifts older boxes up one slot. The call after the last box sends every box to
 * the exit position and fades the panel out.
 */
using UnityEngine;

public class DialogGroupLogic : MonoBehaviour {

    Transform dialogPanel;

    /// <summary>
    /// The child layout depends on this value, so changing it requires rearranging the prefab's
    /// children.
    /// </summary>
    int maxDialogCount = 4;

    /// <summary>
    /// Number of boxes actually shown. Values above maxDialogCount are clamped in Start.
    /// </summary>
    public int dialogCount = 4;

    Transform[] dialog;
    Transform[] dialogBack;
    Transform[] dialogText;
    Transform[] dialogAvatar;

    Transform[] dialogPosition;
    Transform dialogFinalPosition;

    float dialogTouchCooldownTime = 0.5f;
    int currentDialogIndex = 0;


	// Use this for initialization
	void Start () {
        dialogPanel = transform.GetChild(0);

        dialog = new Transform[maxDialogCount];
        dialogBack = new Transform[maxDialogCount];
        dialogText = new Transform[maxDialogCount];
        dialogAvatar = new Transform[maxDialogCount];

        dialogPosition = new Transform[maxDialogCount];

        if(dialogCount > maxDialogCount)
        {
            dialogCount = maxDialogCount;
        }

        for(int i = 0; i < maxDialogCount; i++)
        {
            dialogPosition[i] = transform.GetChild(maxDialogCount + i + 1);
        }
        dialogFinalPosition = transform.GetChild(2*maxDialogCount + 1);
        for(int i = 0; i < maxDialogCount; i++)
        {
            dialog[i] = transform.GetChild(i + 1);
            dialogBack[i] = dialog[i].GetChild(0);
            dialogText[i] = dialog[i].GetChild(1);
            dialogAvatar[i] = dialog[i].GetChild(2);

            // Boxes beyond dialogCount are hidden but still take their place in the child layout.
            if(i+1 > dialogCount)
            {
                dialog[i].gameObject.SetActive(false);
            }
        }
        // Shows the first box right away, so the dialog opens without waiting for input.
        NextDialog();
    }

    // Update is called once per frame
    void Update () {
	
	}

    public void NextDialog()
    {
        // Calls after the exit step only advance the index and have no visible effect.
        if (currentDialogIndex >= 0 && currentDialogIndex < dialogCount) {
            if (currentDialogIndex == 0)
            {
                dialogPanelAppear();
            }
            // Slot 3 is the last of the four slots and always holds the newest box.
            iTween.MoveTo(dialog[currentDialogIndex].gameObject, iTween.Hash(
                "position", dialogPosition[3].transform.position,
                "time", 0.5
            ));

            for (int i = 0; i < currentDialogIndex; i++)
            {
                iTween.MoveTo(dialog[i].gameObject, iTween.Hash(
                    "position", dialogPosition[i + (maxDialogCount - 1 - currentDialogIndex)].transform.position,
                    "time", 0.5f
                ));
            }
        } 
        else if(currentDialogIndex == dialogCount)
        {
            for (int i = 0; i < currentDialogIndex; i++)
            {
                // iTween sends oncomplete to each moved box, so DestroyItself is called on the box
                // objects, not on this group.
                iTween.MoveTo(dialog[i].gameObject, iTween.Hash(
                    "position", dialogFinalPosition.transform.position,
                    "time", 1.0f,
                    "oncomplete", "DestroyItself"
                ));
            }
            dialogPanelDisappear();
        }

        currentDialogIndex++;
    }

    void dialogPanelAppear()
    {
        dialogPanel.GetComponent<Animator>().SetTrigger("trigFadeIn");
    }

    void dialogPanelDisappear()
    {
        dialogPanel.GetComponent<Animator>().SetTrigger("trigFadeOut");
    }

    void DestroyItself()
    {
        Destroy(gameObject);
    }
}
