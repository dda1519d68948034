/// <summary>
/// Reads a swap ratio from param_1, parsed with invariant culture and thousands separators and set
/// to 0.3 if parsing fails. The description fills the localized template keyed className + "_d"
/// with ratio × 100 (0.3 shows 30). Only a FormatException falls back to the base description.
/// </summary>
public class TalentSkill_Blackhole_Wormhole: TalentSkill
{
	public float swapZombieRatio = 0.3f;
	public TalentSkill_Blackhole_Wormhole(Talent.SerializedData _data)
	{
		data =_data;
		// If param_1 does not parse, swapZombieRatio falls back to the 0.3 default.
		if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out swapZombieRatio)) {
			swapZombieRatio = 0.3f;
		}
	}
	public override string GetDescription(){
		try{
			return string.Format(
			Singleton<TextDatabase>.Instance.uielementDict[data.className+"_d"],
			swapZombieRatio*100);
		}catch(System.FormatException){
			return base.GetDescription();
		}
	}
}
