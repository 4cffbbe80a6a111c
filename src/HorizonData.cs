/*
 * Value type holding three vectors, a float horizon array and an empty flag.
 */
using UnityEngine;

public struct HorizonData
{
	public Vector3 T;
	public Vector3 B;
	public Vector3 N;

	public float[] horizon;
	public bool empty;
}
