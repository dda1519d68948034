/*
 * Zombie logic subclass that adds nothing of its own.
 */
using UnityEngine;

public class ZombiePoisonCannoneerLogic : ZombieLogic 
{
}
