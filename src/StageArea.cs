/*
 * Keeps a width-by-length grid of StageCoordinatePoints. The grid is stored both as a serialized
 * list in row order and as a 2D array indexed by coordinate. Start builds the list if it is empty,
 * then Init copies it into the array. The array-based queries need Init to have run. Queries
 * convert world positions to grid cells and collect cells in a square around a center, filtered by
 * mode mask. In edit mode, gizmos draw every cell and highlight the cells that support the mode
 * currently selected.
 */
using UnityEngine;
using System.Collections.Generic;

public class StageArea : MonoBehaviour
{
    /// <summary>
    /// Shared by every StageArea. OnDrawGizmos draws only while inEditorMode is true, and
    /// highlights cells that match curStageModeMaskInEditor.
    /// </summary>
    public static bool inEditorMode = false;
    public static StageModeMask curStageModeMaskInEditor;

    [HideInInspector]
    public int width = 8;
    [HideInInspector]
    public int length = 30;

    /// <summary>
    /// Serialized cells in row order: all of column x = 0 for z from 0 up to length - 1, then x =
    /// 1, and so on. The array copy depends on this order.
    /// </summary>
    public List<StageCoordinatePoint> pointList;
    private StageCoordinatePoint[,] points;

    private static Color defaultEditorColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    private static Color selectedEditorColor = new Color(0.3f, 0.9f, 0.2f, 0.5f);
    private static Vector3 coordinatePointGizmoSize = new Vector3(1f, 0.1f, 1f);
    
    /// <summary>
    /// A list that already holds cells is kept as it is. Only an empty list is rebuilt from width
    /// and length before the array is filled.
    /// </summary>
    void Start()
    {
        if (pointList.Count == 0)
            BuildCoordinatesInRunTime();

        Init();
    }

    /// <summary>
    /// Clears the existing cells first, then adds width × length new points in the same x-outer,
    /// z-inner order that TransferFromListToTwoDimensionArray reads.
    /// </summary>
    public void BuildCoordinatesInRunTime()
    {
        Clear();
        for (int i = 0; i < width; ++i)
        {
            for (int j = 0; j < length; ++j)
            {
                StageCoordinatePoint point = new StageCoordinatePoint();
                IntVector2 coordinate = new IntVector2(i, j);
                point.Initialize(coordinate, this);
                pointList.Add(point);
            }
        }
    }

    public void Init()
    {
        if (pointList.Count == 0)
            return;

        // An empty list returns early, which leaves points unassigned, so the array-based lookups
        // below have nothing to index.
        points = new StageCoordinatePoint[width, length];
        TransferFromListToTwoDimensionArray(pointList, ref points, this);
    }

    public static bool TransferFromListToTwoDimensionArray(
        List<StageCoordinatePoint> list,
        ref StageCoordinatePoint[,] array,
        StageArea stageArea)
    {
        if (list == null || stageArea.width <= 0 ||
            stageArea.length <= 0)
            return false;

        if (array.GetLength(0) != stageArea.width ||
            array.GetLength(1) != stageArea.length)
            return false;

        for (int i = 0; i < stageArea.width; ++i)
        {
            for (int j = 0; j < stageArea.length; ++j)
            {
                // Maps (i, j) to its place in the row-order list. For example, with length 30,
                // cell (2, 5) is list[2 * 30 + 5] = list[65]. The list must hold at least width ×
                // length entries, or this index throws. Each point is then bound to this area
                // again while keeping its stored coordinate.
                int pos = i * stageArea.length + j;
                array[i, j] = list[pos];
                array[i, j].Initialize(list[pos].coordinate, stageArea);
            }
        }
        return true;
    }

    public StageCoordinatePoint GetCoordinatePoint(int x, int z)
    {
        if (IsCoordinateWithinArea(x, z))
            return points[x, z];
        return null;
    }

    /// <summary>
    ///x是横坐标，z是纵坐标
    /// </summary>
    public StageCoordinatePoint GetCoordinatePoint(IntVector2 coordinate)
    {
        return GetCoordinatePoint(coordinate.x, coordinate.z);
    }

    public StageCoordinatePoint GetCoordinatePointFromWorldPosition(Vector3 worldPosition)
    {
        // Grid x runs opposite to world x and is offset by half the width. Grid z counts back from
        // the area's z position. Example: width 8, area at z 10, world point (1.2, y, 7.6) gives x
        // = 4 − 1.2 = 2.8, which rounds to 3, and z = 10 − 7.6 = 2.4, which rounds to 2, so the
        // cell is (3, 2).
        float x = width / 2.0f - worldPosition.x;
        float z = transform.position.z - worldPosition.z;
        IntVector2 coordinate = new IntVector2(Mathf.RoundToInt(x), Mathf.RoundToInt(z));

        if (IsCoordinateWithinArea(coordinate))
        {
            if (Application.isEditor)    //编辑器下遍历列表
            {
                return pointList.Find(p => p.coordinate.Equals(coordinate));
            }
            else    //运行时直接索引数组
            {
                return GetCoordinatePoint(coordinate);
            }
        }
        return null;
    }

    public bool GetCoordinatePointOfWorldPosition(Vector3 worldPosition, out IntVector2 coordinate)
    {
        coordinate = new IntVector2();
        // Uses the same conversion as GetCoordinatePointFromWorldPosition. The rounded coordinate
        // is written out even when the method returns false.
        coordinate.x = Mathf.RoundToInt(width / 2.0f - worldPosition.x);
        coordinate.z = Mathf.RoundToInt(transform.position.z - worldPosition.z);

        if (IsCoordinateWithinArea(coordinate))
            return true;

        return false;
    }

    /// <summary>
    /// Scans a (2·radius + 1)-wide square around center and skips cells outside the area. Example:
    /// center (0, 0) with radius 1 checks x and z from −1 to 1, and only the four cells with x, z ≥
    /// 0 remain. Passing the general mode keeps every cell, because HasMode always accepts it.
    /// </summary>
    public List<StageCoordinatePoint> GetNearbyCoordinates(IntVector2 center, int radius, StageModeMask mode = StageModeMask.general)
    {
        List<StageCoordinatePoint> nearbyCoordinates = new List<StageCoordinatePoint>();

        for (int i = 0; i <= 2 * radius; ++i)
        {
            for (int j = 0; j <= 2 * radius; ++j)
            {
                IntVector2 coordinate;
                coordinate.x = i + center.x - radius;
                coordinate.z = j + center.z - radius;

                if (IsCoordinateWithinArea(coordinate))
                {
                    StageCoordinatePoint point = points[coordinate.x, coordinate.z];
                    if (point != null && point.HasMode(mode))
                        nearbyCoordinates.Add(point);
                }
            }
        }
        return nearbyCoordinates;
    }

    /// <summary>
    /// Does the same square scan as GetNearbyCoordinates but refills the caller's list instead of
    /// creating a new one. The returned count always equals tempList.Count.
    /// </summary>
    public int GetNearbyCoordinatesNoAlloc(IntVector2 center, int radius, ref List<StageCoordinatePoint> tempList, StageModeMask mode = StageModeMask.general)
    {
        if (tempList == null)
            return 0;

        int index = 0;
        tempList.Clear();

        for (int i = center.x - radius; i <= center.x + radius; ++i)
        {
            for (int j = center.z - radius; j <= center.z + radius; ++j)
            {
                IntVector2 coordinate;
                coordinate.x = i;
                coordinate.z = j;

                if (IsCoordinateWithinArea(coordinate))
                {
                    StageCoordinatePoint point = points[coordinate.x, coordinate.z];
                    if (point != null && point.HasMode(mode))
                    {
                        tempList.Add(point);
                        index++;
                    }
                }
            }
        }
        return index;
    }

    public bool IsCoordinateWithinArea(IntVector2 point)
    {
        return (point.x >= 0 && point.x < width &&
            point.z >= 0 && point.z < length);
    }

    public bool IsCoordinateWithinArea(int x, int z)
    {
        return (x >= 0 && x < width &&
            z >= 0 && z < length);
    }

    public void Clear()
    {
        if (pointList != null)
            pointList.Clear();

        if (points == null)
            return;

        for (int i = 0; i < points.GetLength(0); ++i)
        {
            for (int j = 0; j < points.GetLength(1); ++j)
            {
                points[i, j] = null;
            }
        }
    }

    private void OnDrawGizmos()
    {
        if (!inEditorMode)
            return;

        if (pointList == null)
            return;

        for (int i = 0; i < pointList.Count; ++i)
        {
            Gizmos.color = defaultEditorColor;
            // HasMode(general) is true for every cell, so the extra check stops every cell from
            // being highlighted when general is the selected mode.
            if (pointList[i].HasMode(curStageModeMaskInEditor)
                && curStageModeMaskInEditor != StageModeMask.general)
                Gizmos.color = selectedEditorColor;

            StageCoordinatePoint point = pointList[i];
            Gizmos.DrawCube(point.position, coordinatePointGizmoSize);
            Gizmos.DrawWireCube(point.position, coordinatePointGizmoSize);
            Gizmos.color = Color.grey;
        }
    }
}
