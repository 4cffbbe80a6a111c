/*
 * Value type for a road between two location indices, with point, background-id and height arrays.
 */
using UnityEngine;

public struct MapRoad
{
	public int locationIndex1;
	public int locationIndex2;
	public Vector3[] points;
	public int[] backID;
	public float[] heights;
	public RoadState state;
}
