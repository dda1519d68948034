/*
 * SwitchToMoment takes a DayMoment and an instantly flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface ISwitchToMoment : IEventSystemHandler
{
    void SwitchToMoment(DayMoment moment, bool instantly);
}
