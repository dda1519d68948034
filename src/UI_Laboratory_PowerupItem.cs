using UnityEngine;

/// <summary>
/// One powerup of the laboratory's powerup list.
/// </summary>
public class UI_Laboratory_PowerupItem : MonoBehaviour
{
    public PowerupMetaData myPMD;
}
