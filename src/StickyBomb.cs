/*
 * Bomb that hides its tomb hole object when installed and shows it again when installing fails.
 */
using UnityEngine;

public class StickyBomb : GenericBomb
{
    public GameObject tombHole;
    public void OnInstalled()
    {
        if(tombHole != null)
        {
            tombHole.SetActive(false);
        }
    }
    public void OnInstallFailed()
    {
        if (tombHole != null)
        {
            tombHole.SetActive(true);
        }
    }
}
