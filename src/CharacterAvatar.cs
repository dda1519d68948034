/*
 * Avatar identifiers with explicit values. Twins, Hunter and Alien follow Bomber's 10005 and so
 * take 10006 to 10008.
 */
using UnityEngine;

[System.Serializable]
public enum CharacterAvatar
{
    none = 0,

    Whoever = 3,

    Mentor = 1,

    Peds = 2,             //Pigeon man

    Pigeon = 4,

    Princess = 5,

    Doorman = 6,

    Doorman2 = 7,

    FireKnight = 10001,
    IceBear = 10002,
    Clown = 10003,
    Blacksmith = 10004,
    Bomber = 10005,
    Twins,
    Hunter,
    Alien
}
