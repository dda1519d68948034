/// <summary>
/// Phase numbers that LevelLogic.OnEnterPhase reports. StartStage enters phase 1 first, before
/// the first shot, so that is the pre-battle phase the tutorials start in.
/// </summary>
public enum LogicPhase
{
    PRE_BATTLE = 1
}
