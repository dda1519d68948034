using UnityEngine;

public class ZombieAnimLogic : CharacterAnimLogic
{
}
