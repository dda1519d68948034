using System;

[Serializable]
public class Activity_Progress : Activity_PlayerAction
{
}
