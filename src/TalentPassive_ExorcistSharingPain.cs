/*
 * Only stores the talent data; it adds no Start or End behavior.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TalentPassive_ExorcistSharingPain : TalentPassive
{
    public TalentPassive_ExorcistSharingPain(Talent.SerializedData _data)
    {
        data = _data;
    }
}
