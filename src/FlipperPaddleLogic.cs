/*
 * Ship item logic that only adds a flipper type to its base.
 */
using UnityEngine;

public class FlipperPaddleLogic : ShipItemLogic
{
    public FlipperTypes m_type;
}
