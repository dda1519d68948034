using System;

[Serializable]
public class EventActivityMetaData
{
}
