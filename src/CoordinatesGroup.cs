/*
 * Holds a list of stage coordinate points and exposes the same list through Coordinates.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoordinatesGroup : MonoBehaviour
{
	public List<StageCoordinatePoint> coordinates;

	public List<StageCoordinatePoint> Coordinates
	{
		get { return coordinates; }
	}
}
