/*
 * Value type describing one map location: its placement and orientation vectors, sprite, resource
 * strings, background id lists, battle flag, progress counters and linked ids. Its list and array
 * fields start as null until they are assigned.
 */
using System.Collections.Generic;
using UnityEngine;

public struct MapLocation
{
	public Vector3 center;
	public float rotationAngle;
	public float gridStep;
	public CS sprite;
	public string tag;
	public string strRes;
	public Vector3 normal;
	public Vector3 tangent1;
	public Vector3 tangent2;
	public List<int> backSpriteID;
	public List<int> backFrameID;
	public List<int> backFrameIDCodes;
	public bool isBattle;
	public string titleRes;
	public int state;
	public int completed;
	public int screenID;
	public int[] connectID;
}
