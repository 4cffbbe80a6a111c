/*
 * Holds the fixed map layout as three static tables: named locations with a position and radius,
 * roads given as start, control and end points, and terrain points that pair a position and radius
 * with a texture. The tables are linked only by equal coordinates, not by references, so road
 * endpoints must match location positions. Nothing here computes anything; each array is built
 * once during type initialization.
 */
using UnityEngine;

public static partial class MapData
{
    /// <summary>
    /// Road endpoints copy these positions exactly; Downtown at (3200,2700) starts three of the
    /// roads, so moving a location without editing the matching road coordinates leaves those roads
    /// detached from it.
    /// </summary>
    public static readonly MapLocation[] locations = new MapLocation[]
    {
        new MapLocation("Downtown", new Vector2(3200, 2700), 130f, LocationType.Downtown),
        new MapLocation("North Beach", new Vector2(4500, 2000), 110f, LocationType.Residential),
        new MapLocation("Sunset Strip", new Vector2(5200, 4200), 110f, LocationType.Residential),
        new MapLocation("Marina District", new Vector2(1500, 1200), 110f, LocationType.Residential),
        new MapLocation("Industrial", new Vector2(1700, 4800), 130f, LocationType.Industrial),
        new MapLocation("Hollywood Hills", new Vector2(4400, 5000), 110f, LocationType.Residential),
        new MapLocation("Red Light District", new Vector2(2800, 2000), 90f, LocationType.RedLight),
        new MapLocation("Chinatown", new Vector2(1800, 2400), 80f,  LocationType.Chinatown),
    };

    /// <summary>
    /// Each entry passes start, control point and end in that order, so the middle Vector2 is the
    /// control point. Entries without a RoadType fall back to Alley, which applies to all five
    /// non-highway segments. Split roads such as the highway meet at a shared point, here
    /// (1700,2600).
    /// </summary>
    public static readonly MapRoad[] roads = new MapRoad[]
    {
        // N-S highway: Marina -> Industrial
        new MapRoad(new Vector2(1500,1200), new Vector2(1700,2400), new Vector2(1700,2600), 18f, RoadType.Highway),
        new MapRoad(new Vector2(1700,2600), new Vector2(1700,4800), new Vector2(1700,4800), 18f, RoadType.Highway),
        // N-S road: Downtown -> Sunset Strip
        new MapRoad(new Vector2(3200,2700), new Vector2(3700,3300), new Vector2(3700,3300), 16f),
        new MapRoad(new Vector2(3700,3300), new Vector2(5200,4200), new Vector2(5200,4200), 16f),
        // Cross: Marina -> downtown
        new MapRoad(new Vector2(1500,1200), new Vector2(3200,2000), new Vector2(3200,2700), 16f),
        // Cross: downtown -> north beach
        new MapRoad(new Vector2(3200,2700), new Vector2(4500,2000), new Vector2(4500,2000), 16f),
        // Cross: downtown -> hollywood hills
        new MapRoad(new Vector2(3200,2700), new Vector2(4400,5000), new Vector2(4400,5000), 16f),
    };

    /// <summary>
    /// Each entry is X, Y, radius and texture; the Tiles64x64 point at (5200,4200) sits exactly on
    /// the Sunset Strip position.
    /// </summary>
    public static readonly TerrainPoint[] terrainPoints = new TerrainPoint[]
    {
        new TerrainPoint(1100, 1500, 480, GameTexture.MarinaBayLoc),
        new TerrainPoint(1250, 3900, 480, GameTexture.MarinaBayLoc),
        new TerrainPoint(1200, 2600, 300, GameTexture.MarinaBayLoc),
        new TerrainPoint(3200, 1900, 140, GameTexture.Dirt01),
        new TerrainPoint(4400, 1950, 140, GameTexture.Dirt01),
        new TerrainPoint(3600, 3000, 200, GameTexture.Dirt01),
        new TerrainPoint(3700, 3400, 200, GameTexture.Dirt01),
        new TerrainPoint(5200, 4200, 170, GameTexture.Tiles64x64),
        new TerrainPoint(4050, 5200, 380, GameTexture.Grass01),
        new TerrainPoint(4000, 5000, 380, GameTexture.DirtCracked64x64),
        new TerrainPoint(1750, 5100, 420, GameTexture.Tiles64x64IND),
        new TerrainPoint(2750, 2050, 70,  GameTexture.Tiles64x64B),
    };

    [System.Serializable]
    public class MapLocation
    {
        public string Name;
        public Vector2 Position;
        public float Radius;
        public LocationType Type;

        public MapLocation(string n, Vector2 p, float rad, LocationType ty)
        {
            Name = n;
            Position = p;
            Radius = rad;
            Type = ty;
        }
    }

    [System.Serializable]
    public class MapRoad
    {
        public Vector2 P1;
        public Vector2 P2;
        /// <summary>
        /// The constructor sets CP1 and CP2 to the same value, so every road built here carries one
        /// control point stored twice.
        /// </summary>
        public Vector2 CP1;
        public Vector2 CP2;
        public float Width;
        public RoadType Type;

        /// <summary>
        /// The control point comes second in the argument list but is stored after P2; swapping the
        /// last two Vector2 arguments changes where the road ends.
        /// </summary>
        public MapRoad(Vector2 p1, Vector2 cp, Vector2 p2, float width, RoadType ty = RoadType.Alley)
        {
            P1 = p1;
            P2 = p2;
            CP1 = cp;
            CP2 = cp;
            Width = width;
            Type = ty;
        }
    }

    [System.Serializable]
    public class TerrainPoint
    {
        public float X;
        public float Y;
        public float Radius;
        public GameTexture Type;

        /// <summary>
        /// Keeps the coordinates as separate floats rather than a Vector2, unlike MapLocation.
        /// </summary>
        public TerrainPoint(float x, float y, float r, GameTexture t)
        {
            X = x;
            Y = y;
            Radius = r;
            Type = t;
        }
    }
}
