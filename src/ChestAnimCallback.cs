/*
 * Animation callback that hides the chest lock, but only while the chest sits above y 0.5.
 */
using UnityEngine;

public class ChestAnimCallback : MonoBehaviour
{
    public GameObject chestLock;

    public void AfterTreasureOpen()
    {
        if(chestLock != null)
        {
            if(transform.position.y > 0.5f)
            {
                chestLock.SetActive(false);
            }
        }
    }
}
