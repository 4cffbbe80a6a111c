using UnityEngine;
using Unity.Mathematics;

public static partial class MapData
{
    /// <summary>
    /// One placed location on the sphere; tangent1 and tangent2 span the local tile grid at center,
    /// with normal pointing outward.
    /// </summary>
    public struct MapLocation
    {
        public Vector3 center;         // world position
        public float rotationAngle;    // rotation on sphere (to match Unity's Y rotation)
        public float gridStep;         // tile size (in world units)
        public string CS_Name;             // original CS_ID
        public string strRes;          // original "StrRes"
        public string tag;             // "none", "enemy", etc.
        public Vector3 normal;         // outward normal on sphere
        public Vector3 tangent1;       // first grid axis (dx)
        public Vector3 tangent2;       // second grid axis (dy)
        public bool isBattle;         // true if battle location
    }

    /// <summary>
    /// A road joins two locations by their index in the location list, not by reference.
    /// </summary>
    public struct MapRoad
    {
        public int locationIndex1;
        public int locationIndex2;
    }
    /// <summary>
    /// One terrain vertex; T, B and N form the local frame used with the horizon profile.
    /// </summary>
    public struct TerrainPoint
    {
        // === Unique positions (for vertex generation & MeshCollider) ===
        public Vector3 position;       // World position on sphere
        public Vector3 normal;         // Outward normal (for lighting)
        public float height;           // Actual height in world units
        public int terrainType;       // 0=normal, 1=river, 2...=planet

        public Vector3 T;   // Tangent
        public Vector3 B;   // Bitangent
        public Vector3 N;   // Normal (same as 'normal')

        // Per-vertex horizon profile (8 values, normalized)
        public float[] horizon; // Precomputed in BakeHorizons()
    }
}
