/*
 * Elements, with Unknown at -1 kept apart from None at 0.
 */
using UnityEngine;

public enum ElementType
{
    Unknown = -1,
    None = 0,
    Fire = 1,
    Water = 2,
    Electricity = 3,
    Nature = 4
}
