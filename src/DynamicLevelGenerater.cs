/*
 * Component that only holds a dynamic level generation data reference.
 */
using UnityEngine;

public class DynamicLevelGenerater:MonoBehaviour
{
	public DynamicLevelGenerationData data;

}
