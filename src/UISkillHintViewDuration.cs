/// <summary>
/// Hint view that adds a bar reference and no behaviour of its own.
/// </summary>
public class UISkillHintViewDuration : UISkillHintView
{
	public UIBar uibar;
}
