/*
 * Shows the player's survival ticket count out of 3, such as "2/3", and turns the label to face
 * away from the main camera.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_World_SurvivalModeTicketDisplayer : MonoBehaviour
{
    public Text textbox;

    void FixedUpdate()
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer != null)
        {
            textbox.text = Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.survivalTicket] + "/3";
        }
        // Pointing forward from the camera to the label keeps world-space text readable rather
        // than mirrored.
        transform.rotation = Quaternion.LookRotation(transform.position - Camera.main.transform.position);
    }
}
