/// <summary>
/// Reply to a skill upgrade: result code, skill id, new level, balances and message.
/// </summary>
[System.Serializable]
public class UpgradeSkillResponse{
    public int code;
    public string id;
    public int level;
    public int balance;
    public string msg;

    /* instance */
    public string superdustInstanceID;
    public int superdustBalance;
}
