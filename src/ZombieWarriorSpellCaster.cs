using UnityEngine;

public class ZombieWarriorSpellCaster : BasicCharacterSpellCaster
{
}
