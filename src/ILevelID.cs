/// <summary>
/// Lets level-owned objects be matched to a level by ID.
/// </summary>
public interface ILevelID
{
	int LevelID { get; set; }
}
