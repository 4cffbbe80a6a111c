/*
 * Value type for one terrain sample: position, height, type, normal and horizon data.
 */
using UnityEngine;

public struct TerrainPoint
{
	public Vector3 position;

	public float height;

	public TerrainType terrainType;

	public Vector3 normal;

	public HorizonData horizont;
}
