/*
 * Algorithms an attribute modifier can use, with None as zero.
 */
using UnityEngine;

public enum AttributeModifierAlgorithmType
{
    None = 0,
    LinearMultiplication = 1,
    Addition = 2,
    Equal = 3,
}
