using System;

[Serializable]
public class EventActivity
{
}
