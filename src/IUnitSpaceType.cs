/*
 * Reports a [Flags] UnitSpaceType, so ground | air gives 2 | 4 = 6.
 */
using UnityEngine;

public interface IUnitSpaceType
{
    UnitSpaceType GetUnitSpaceType { get; }
}
