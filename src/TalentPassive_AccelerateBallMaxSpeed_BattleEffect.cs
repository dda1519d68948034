/*
 * Parses the talent's two serialized parameters into a battle effect name and a speed change
 * amount, falling back to none and 1 when a parameter does not parse; no other behavior is defined
 * here.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Globalization;

public class TalentPassive_AccelerateBallMaxSpeed_BattleEffect : TalentPassive
{
    public BattleEffectName battleEffectName;

    public float speedChangeAmount = 1f;

    public TalentPassive_AccelerateBallMaxSpeed_BattleEffect(Talent.SerializedData _data)
    {
        data = _data;
        if (!battleEffectName.TryParseEnum(data.param_1, out battleEffectName))
        {
            battleEffectName = BattleEffectName.none;
        }
        if (!float.TryParse(data.param_2, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out speedChangeAmount))
        {
            speedChangeAmount = 1f;
        }

    }



}
