using System;

[Serializable]
public struct SpawnZombieSequenceData
{
}
