/*
 * Receives CalculatedDamageData; showDamageFx defaults to true.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IOnAppyDamage : IEventSystemHandler
{
    void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true);
}
