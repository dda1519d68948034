using System;

[Serializable]
public class SurvivalModeSpawnerAttribute
{
}
