using System;

[Serializable]
public class SpawnZombieSequence
{
}
