/*
 * Extends zombie logic with inspector fields for a thrown weapon, its throw height and its throw
 * speed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RangedZombieLogic : ZombieLogic
{
    public GameObject weapon;
    public float throwHeight = 15;
    public float throwSpeed = 20;

}
