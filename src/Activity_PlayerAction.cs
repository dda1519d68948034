using System;

[Serializable]
public abstract class Activity_PlayerAction : EventActivity
{
}
