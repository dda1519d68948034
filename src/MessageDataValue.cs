using System;

/// <summary>
/// One friend message's content: its kind, its text (or JSON for gifts) and who sent it.
/// </summary>
[Serializable]
public struct MessageDataValue
{
    public FriendMessageType type;
    public string content;
    public string senderID;
}
