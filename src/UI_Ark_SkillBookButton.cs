/*
 * Shows the new-skill count on a notice dot, refreshed on every enable, and opens the skill
 * inventory when pressed.
 */
using UnityEngine;

public class UI_Ark_SkillBookButton : MonoBehaviour
{
    public UI_NoticeDot noticeDot;

    private void OnEnable()
    {
        updateNoticeDot();
    }

    public void updateNoticeDot()
    {
        noticeDot.setDot(true, Singleton<GlobalGameController>.Instance.CurrentPlayer.GetNewSkillCount());
    }

    public void OnPressed()
    {
        SingleInstance<MapCanvas>.Instance.SkillInventory.showPanel();
    }
}
