/// <summary>
/// Serializable login reward table: the bundle constructor fills listCount entries, each a
/// LoginReward whose QuestReward is built from the same days value, with threshold left at zero.
/// </summary>
[System.Serializable]
public class LoginReward
{
    public int threshold;
    public QuestReward loginRewardList;

    public LoginReward(int days) : base()
    {
        this.loginRewardList = new QuestReward(days);
    }
}

[System.Serializable]
public class LoginRewardBundle
{
    public LoginReward[] list;
    public LoginRewardBundle(int listCount, int days)
    {
        this.list = new LoginReward[listCount];
        for (int i = 0; i < listCount; i++)
        {
            this.list[i] = new LoginReward(days);
        }
    }

}
