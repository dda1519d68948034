using System;
using System.Collections.Generic;

/// <summary>
/// The player's friend messages as the server keeps them under "messageList".
/// </summary>
[Serializable]
public struct FriendMessageData
{
    public List<MessageDataItem> messageList;
}
