/*
 * Holds one grid cell of a StageArea: its integer coordinate, a bit mask of the modes it supports,
 * its occupancy state and its unlock phase. The world position is computed from the coordinate and
 * the owning area's transform each time it is read. Mode helpers combine and test StageModeMask
 * bits.
 */
using UnityEngine;
using System;

[Serializable]
public class StageCoordinatePoint
{
    public IntVector2 coordinate;

    [HideInInspector]
    public StageModeMask supportedMode;
    public State currentState;

    public int unlockPhase = 1;

    [Serializable]
    public struct ModeAttribute
    {
        public StageModeMask mode;
        public Color normalColor;

        public ModeAttribute(StageModeMask _mode, Color _color)
        {
            mode = _mode;
            normalColor = _color;
        }
    }

    public enum State
    {
        empty,
        occupied,
    }

    [HideInInspector]
    public StageArea m_Area;
    private Vector3 positionOffset;
    public Vector3 position
    {
        get
        {
            // Uses integer division for half the width. Example: width 8, coordinate (3, 2), area
            // at (0, 0, 10) gives offset (1, 0, −2) and position (1, 0, 8). Without an area, the
            // offset alone is returned.
            positionOffset.Set(
                (float)(-coordinate.x + (m_Area != null ? m_Area.width / 2 : 0)),
                0,
                (float)(-coordinate.z));
            if (m_Area == null)
                return positionOffset;
            return m_Area.transform.position + positionOffset;
        }
    }

    public bool isUnlocked { get; set; }

    public void Initialize(IntVector2 _coordinate, StageArea stageArea)
    {
        m_Area = stageArea;
        coordinate = _coordinate;
    }

    public bool ContainsPosition(Vector3 position)
    {
        Vector3 center = this.position;
        // Tests a 1×1 square centred on the cell. The edges count as inside, and y is ignored.
        return (position.x >= center.x - 0.5f &&
            position.x <= center.x + 0.5f &&
            position.z >= center.z - 0.5f &&
            position.z <= center.z + 0.5f);
    }

    public void AddMode(StageModeMask mode)
    {
        supportedMode |= mode;
    }

    public void RemoveMode(StageModeMask mode)
    {
        supportedMode ^= mode;
    }

    public bool HasMode(StageModeMask mode)
    {
        // True when any bit overlaps, and always true for general, whatever bits this cell has.
        return (supportedMode & mode) > 0 || mode == StageModeMask.general;
    }

    public void CopyFrom(StageCoordinatePoint point)
    {
        supportedMode = point.supportedMode;
        // Copies only the mode mask and the unlock phase. The coordinate, area and state stay as
        // they were.
        unlockPhase = point.unlockPhase;
    }
}
