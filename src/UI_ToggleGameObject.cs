/*
 * Shows, hides or flips the active flag of one assigned object from UI events. A separate helper
 * empties the current player's hero inventory and the saved hero data.
 */
using UnityEngine;

public class UI_ToggleGameObject : MonoBehaviour
{
    public GameObject obj;

    public void OnPressed()
    {
        if(obj.activeSelf)
        {
            obj.SetActive(false);
        }else{
            obj.SetActive(true);
        }    
    }

    public void Activate()
    {
        obj.SetActive(true);
    }

    public void Deactivate()
    {
        obj.SetActive(false);
    }

    public void debugClearHeroInventory()
    {
        Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.ClearHeros();
        Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence = new HeroSequence(3);
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.heros = new System.Collections.Generic.List<HeroMetaData>();
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.heroSequenceIDs = new int[] { };
    }
}
