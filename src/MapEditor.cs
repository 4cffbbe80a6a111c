/*
 * Models a map on a unit sphere holding terrain points, location sprites stamped on tangent planes
 * and roads between locations, and flattens it into Sprite3D lists. RegenerateBackground, run
 * after most edits, keeps as backgroundPoints only the terrain points lying clear of locations and
 * roads. CalcNormalsAndBake rebuilds roads, fits normals, then bakes the per-point horizon data
 * read by IsLit and SoftVisibility. ApplyTo3D stores where each cell lands in the Sprite3D lists,
 * and the lit and unlit methods reuse those indices, so ApplyTo3D must run first. Road-derived
 * connectID arrays drive unlocking and stick navigation; SaveToFile emits C# source that
 * LoadFromData reads back through MapData.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;
using System;
using System.Text;

[System.Serializable]
public class MapEditor
{
    /// <summary>
    /// Sample points of the sphere surface. As generated, position is unit length and height scales
    /// it radially; a list index here is what PickTerrainPointByMouseClick returns.
    /// </summary>
    public List<TerrainPoint> terrainPoints;
    /// <summary>
    /// Placed locations. Roads and connectID refer to them by list index, so removing one shifts
    /// the indices of every later location.
    /// </summary>
    public List<MapLocation> locations;
    /// <summary>
    /// Roads keyed by the two location indices they join. FindRoadByLocID ignores direction, and
    /// the list order changes whenever UpdateRoadsForLocation re-adds roads at the end.
    /// </summary>
    public List<MapRoad> roads;
    /// <summary>
    /// Derived list rebuilt from scratch by RegenerateBackground; ApplyTo3D draws one background
    /// character per entry.
    /// </summary>
    public List<BackgroundPoint> backgroundPoints;

    /// <summary>
    /// Copy of a terrain point kept for drawing: its position is already multiplied by height, and
    /// nearLocID links it to a nearby location.
    /// </summary>
    public struct BackgroundPoint
    {
        public Vector3 position;
        public Vector3 normal;
        public float height;
        public TerrainType terrainType;

        /// <summary>
        /// Horizon shading data copied as is from the source terrain point, holding whatever Bake
        /// or LoadFromData last stored there.
        /// </summary>
        public HorizonData horizont;                  // --- для затенения
        /// <summary>
        /// Index of a location with a visible cell within 2.5 × minDistanceToLocationsAndRoads, or
        /// -1; when several qualify, the last one checked wins.
        /// </summary>
        public int nearLocID;
    }

    /// <summary>
    /// Number of points GenerateTerrainPoints places; every other method uses terrainPoints.Count,
    /// so changing this only matters before generating.
    /// </summary>
    public int terrainPointsCount = 2400;
    /// <summary>
    /// Chord distance on the unit sphere: terrain points closer than this to a location cell or a
    /// road point are dropped from the background, and those within 2.5 times it set nearLocID.
    /// </summary>
    public float minDistanceToLocationsAndRoads = 0.05f;
    /// <summary>
    /// Angular step in radians between road samples; AddRoad uses ceil(arc / roadDensity) samples,
    /// so a smaller value gives more points.
    /// </summary>
    public float roadDensity = 0.05f;                     // Increased for finer roads
    /// <summary>
    /// A road sample closer than this to a visible cell of any location other than its two ends is
    /// dropped from the road.
    /// </summary>
    public float roadDistanceThreshold = 0.08f;           // Reduced for more roads
    /// <summary>
    /// Neighbour search radius for the normal fit in ComputeTerrainNormals; Bake searches 15 times
    /// this distance.
    /// </summary>
    public float neighborRadius = 0.15f;

    /// <summary>
    /// Scales a sprite cell's height into a radial offset when AddRoad and ApplyTo3D place the
    /// cell.
    /// </summary>
    public float spriteHeightF = 0.2f;                    // --- Максимальная высота рисунка над землей

    /// <summary>
    /// Character drawn for every road point and restored by MakeRoadUnLit.
    /// </summary>
    public char roadChar = '*';

    public Color BACK_COLOR = Globals.HEX2Color("301070");
    /// <summary>
    /// Set in the constructor to twice BACK_COLOR; Unity multiplies all four channels, alpha
    /// included, without clamping.
    /// </summary>
    public Color BACK_COLOR_HIGH;
    public Color BACK_COLOR_LOW = Globals.HEX2Color("701030");
    public Color BACK_COLOR_FRAME= Globals.HEX2Color("505050");
    public Color BACK_COLOR_ROAD;
    public Color BACK_COLOR_ROAD_ON = Globals.HEX2Color("808080");
    public Color BACK_COLOR_ROAD_ON2 = Globals.COLOR_CREY_F;
    public Color LOC_DISABLE_COLOR = Globals.HEX2Color("301070");

    /// <summary>
    /// Field initializers run before this body, so BACK_COLOR already holds its value when the high
    /// and road colours are derived from it.
    /// </summary>
    public MapEditor()
    {
        terrainPoints = new List<TerrainPoint>();
        locations = new List<MapLocation>();
        roads = new List<MapRoad>();
        backgroundPoints = new List<BackgroundPoint>();

        BACK_COLOR_HIGH = BACK_COLOR * 2f;

        BACK_COLOR_ROAD = BACK_COLOR * 1.6f;
    }

    // Generate terrain points using Fibonacci sphere
    public void GenerateTerrainPoints()
    {
        // Replaces every terrain point. Locations, roads and backgroundPoints are left untouched,
        // and the background is not regenerated here.
        terrainPoints.Clear();

        Vector3[] pts = GenerateFibonacciSphere(terrainPointsCount);

        // создаём

        for (int i = 0; i < terrainPointsCount; i++)
        {
            // Heights start at 1, so scaled positions equal unit positions; horizont keeps its
            // default until Bake fills it.
            terrainPoints.Add(new TerrainPoint
            {
                position = pts[i],
                height = 1f,
                terrainType = TerrainType.Plain,
                normal = pts[i]     // ВАЖНО: начальная нормаль = позиция
            });
        }

        Debug.Log($"Generated {terrainPointsCount} terrain points");
    }

    // Edit terrain height
    public void EditTerrainHeight(Vector3 center, float deltaHeight, float radius)
    {

        // Raises or lowers every terrain point within chord distance radius of the normalized
        // center, scaled by a linear falloff. Normals and horizon data are not refit; only the
        // background is regenerated.
        center = center.normalized; // Normalize to ensure point is on sphere
        for (int i = 0; i < terrainPoints.Count; i++)
        {
            TerrainPoint point = terrainPoints[i];
            float dist = Vector3.Distance(center, point.position);
            if (dist < radius)
            {
                // Example: with radius 0.2, a point at distance 0.05 gets factor 0.75, so
                // deltaHeight 0.1 adds 0.075; a point right at the centre gets the full delta.
                float factor = Mathf.Clamp01(1f - dist / radius); // Smooth falloff
                // Heights never drop below 0.5, so repeated negative edits bottom out there
                // instead of inverting the surface.
                point.height = Mathf.Max(0.5f, point.height + deltaHeight * factor); // Prevent negative/low heights
                terrainPoints[i] = point;
            }
        }

        RegenerateBackground();
    }

    // Reset terrain height
    public void FlattenTerrain(Vector3 center, float radius)
    {
        center = center.normalized; // Normalize to ensure point is on sphere
        for (int i = 0; i < terrainPoints.Count; i++)
        {
            TerrainPoint point = terrainPoints[i];
            if (Vector3.Distance(center, point.position) < radius)
            {
                // Every point inside radius goes back to exactly 1 with no falloff, so the rim of
                // the region can show a step.
                point.height = 1f;
                terrainPoints[i] = point;
            }
        }

        RegenerateBackground();
    }

    /// <summary>
    /// The order matters. Roads are rebuilt first so their heights sample the current terrain.
    /// Normals are fitted before Bake because Bake builds its tangent basis from each point's
    /// normal. The background is regenerated last so it copies the fresh normals and horizon data.
    /// </summary>
    public void CalcNormalsAndBake()
    {
        ReCalcAllRoads();

        ComputeTerrainNormals();

        Bake(24);

        RegenerateBackground();
    }

    // Recalculate roads
    public void ReCalcAllRoads()
    {
        // Each road is removed and re-added once per end, so it is rebuilt twice and the roads
        // list ends up reordered; each re-add also regenerates the background and the connections.
        for (int i = 0; i < locations.Count; i++)
        {
            UpdateRoadsForLocation(i);
        }
    }

    public int FindRoadByLocID(int l1, int l2)
    {
        // Logs an error and returns -1 for out-of-range indices. Otherwise returns the index of
        // the first road joining the pair in either direction, or -1 if there is none.
        if (l1 < 0 || l1 >= locations.Count || l2 < 0 || l2 >= locations.Count)
        {
            Debug.LogError($"Invalid location indices: l1={l1}, l2={l2}");
            return -1;
        }

        for (int i = 0; i < roads.Count; i++)
        {
            MapRoad r = roads[i];
            // Both orientations are checked because AddRoad stores the indices in whatever order
            // the caller passed them.
            if (r.locationIndex1 == l1 && r.locationIndex2 == l2 ||
                r.locationIndex1 == l2 && r.locationIndex2 == l1)
            {
                return i;
            }
        }

        return -1;
    }

    public bool IsLocationConnected(int lid1, int lid2)
    {
        // True when FindRoadByLocID finds a road; invalid indices also log an error and give
        // false.
        return (FindRoadByLocID(lid1, lid2) >= 0);
    }


    // Set terrain type
    public void SetTerrainType(Vector3 center, TerrainType type, float radius)
    {
        center = center.normalized; // Normalize to ensure point is on sphere
        for (int i = 0; i < terrainPoints.Count; i++)
        {
            TerrainPoint point = terrainPoints[i];
            if (Vector3.Distance(center, point.position) < radius)
            {
                // Only the type changes; heights and normals are kept, and the regenerated
                // background copies the new type.
                point.terrainType = type;
                terrainPoints[i] = point;
            }
        }

        RegenerateBackground();
        Debug.Log($"Set terrain type {type} around {center}");
    }

    // Add location
    public void AddLocation(Vector3 center, CS cs, float gridStep)
    {
        center = center.normalized; // Normalize to ensure point is on sphere
        TerrainPoint nearestPoint = FindNearestTerrainPoint(center);

        // A new location starts at state 0, with empty per-draw index lists and no connections.
        // Its tag uses the count before adding, so the first location is "New 0".
        var loc = new MapLocation
        {
            center = center,
            rotationAngle = 0f,
            gridStep = gridStep,
            sprite = cs,                               // --- Sprite is determed by 1'st digit of Location Tag -----
            tag = "New " + locations.Count,
            strRes = "",
            backSpriteID = new List<int>(),
            backFrameID = new List<int>(),
            backFrameIDCodes = new List<int>(),
            connectID = new int[0],
            normal = center,
            tangent1 = Vector3.zero,
            tangent2 = Vector3.zero,
            state = 0            // not playable
        };

        // Builds the default tangent frame from the normal; rotationAngle 0 means no extra turn is
        // applied.
        ComputeTangentPlane(loc.normal, out loc.tangent1, out loc.tangent2);
        locations.Add(loc);

        RegenerateBackground();

        Debug.Log($"Added location at {center}");
    }

    // Move location
    public void MoveLocation(int index, float deltaTheta, float deltaPhi)
    {
        if (index < 0 || index >= locations.Count)
        {
            Debug.LogError($"Invalid location index: {index}");
            return;
        }

        var loc = locations[index];
        // Get current spherical coordinates
        Vector3 currentPos = loc.center.normalized;
        // Spherical angles use z as the polar axis: theta comes from acos(z), and phi from
        // atan2(y, x), forced to 0 at the poles where it has no meaning.
        float currentTheta = Mathf.Acos(currentPos.z); // Polar angle [0, π]
        float currentPhi = Mathf.Sin(currentTheta) > 0.000001f ?
                          Mathf.Atan2(currentPos.y, currentPos.x) : 0f; // Azimuthal angle [-π, π]

        // Update spherical coordinates
        float newPhi = currentPhi + deltaTheta; // deltaTheta is azimuthal change
        // Example: a location at (1, 0, 0) has theta π/2 and phi 0; deltaTheta 0.1 gives phi 0.1
        // and a new centre of (cos 0.1, sin 0.1, 0).
        float newTheta = currentTheta + deltaPhi; // deltaPhi is polar change

        // Clamp polar angle to [0, π] (south to north)
        newTheta = Mathf.Clamp(newTheta, 0f, Mathf.PI);

        // Convert back to Cartesian coordinates
        float sinTheta = Mathf.Sin(newTheta);
        // Because theta was clamped to [0, π], dragging past a pole stops at the pole instead of
        // wrapping over it.
        Vector3 newPos = new Vector3(
            sinTheta * Mathf.Cos(newPhi),
            sinTheta * Mathf.Sin(newPhi),
            Mathf.Cos(newTheta)
        ).normalized; // Ensure on unit sphere

        TerrainPoint nearestPoint = FindNearestTerrainPoint(newPos);
        loc.center = newPos;
        loc.normal = newPos;

        // The tangent frame is rebuilt from scratch for the new normal, then turned by the stored
        // rotationAngle so the location keeps its accumulated rotation relative to the default
        // frame.
        ComputeTangentPlane(loc.normal, out loc.tangent1, out loc.tangent2);

        // Update rotation
        if (loc.rotationAngle != 0f)
        {
            Quaternion rotation = Quaternion.AngleAxis(loc.rotationAngle, loc.normal);

            loc.tangent1 = rotation * loc.tangent1;
            loc.tangent1 = loc.tangent1.normalized;

            loc.tangent2 = rotation * loc.tangent2;
            loc.tangent2 = loc.tangent2.normalized;
        }

        locations[index] = loc;

        // The moved location's roads are regenerated before the background is rebuilt, so the
        // background excludes the new road points.
        UpdateRoadsForLocation(index);

        RegenerateBackground();

        Debug.Log($"Moved location {index} by deltaTheta={deltaTheta}, deltaPhi={deltaPhi}, new center={newPos}, height={nearestPoint.height}");
    }

    // Rotate location
    public void RotateLocation(int index, float angleDegrees)
    {
        if (index < 0 || index >= locations.Count)
        {
            Debug.LogError($"Invalid location index: {index}");
            return;
        }

        var loc = locations[index];
        // The angle is accumulated into rotationAngle, which MoveLocation replays, and is also
        // applied now as an incremental turn of the current tangents about the normal.
        loc.rotationAngle += angleDegrees;
        Quaternion rotation = Quaternion.AngleAxis(angleDegrees, loc.normal);

        loc.tangent1 = rotation * loc.tangent1;
        loc.tangent1 = loc.tangent1.normalized;

        loc.tangent2 = rotation * loc.tangent2;
        loc.tangent2 = loc.tangent2.normalized;
            
        locations[index] = loc;

        RegenerateBackground();

        Debug.Log($"Rotated location {index} by {angleDegrees} degrees");
    }

    // Remove location
    public void RemoveLocation(int index)
    {
        if (index < 0 || index >= locations.Count)
        {
            Debug.LogError($"Invalid location index: {index}");
            return;
        }

        // Roads touching the removed location are deleted first. Indices above it are then
        // decremented so the remaining roads still name the same locations; for example, removing
        // 2 turns road (1, 4) into (1, 3).
        locations.RemoveAt(index);
        roads.RemoveAll(road => road.locationIndex1 == index || road.locationIndex2 == index);

        for (int i = 0; i < roads.Count; i++)
        {
            MapRoad road = roads[i];
            if (road.locationIndex1 > index) road.locationIndex1--;
            if (road.locationIndex2 > index) road.locationIndex2--;
            roads[i] = road;
        }

        RegenerateBackground();

        Debug.Log($"Removed location {index}");
    }


    // Add or update road between locations
    public void AddRoad(int locationIndex1, int locationIndex2)
    {
        // Both indices must be valid. There is no duplicate check, so adding the same pair again
        // appends a second road for it.
        if (locationIndex1 < 0 || locationIndex1 >= locations.Count ||
            locationIndex2 < 0 || locationIndex2 >= locations.Count)
        {
            Debug.LogError($"Invalid location indices: {locationIndex1}, {locationIndex2}");
            return;
        }

        MapLocation loc1 = locations[locationIndex1];
        MapLocation loc2 = locations[locationIndex2];

        Vector3 start = Vector3.zero;
        Vector3 end = Vector3.zero;
        float minDist = float.MaxValue;

        // Сетка loc1 и loc2
        int rows1 = loc1.sprite.rows;
        int cols1 = loc1.sprite.cols;
        int rows2 = loc2.sprite.rows;
        int cols2 = loc2.sprite.cols;

        // Half the grid extent in each direction, subtracted so the cell grid is offset from the
        // location centre toward the negative tangents.
        float offX1 = loc1.gridStep * (cols1 - 1) / 2f;
        float offY1 = loc1.gridStep * (rows1 - 1) / 2f;
        float offX2 = loc2.gridStep * (cols2 - 1) / 2f;
        float offY2 = loc2.gridStep * (rows2 - 1) / 2f;

        // Brute-force search over every pair of visible first-layer cells of both locations for
        // the closest pair. The cost grows with cells1 × cells2, and the winning pair becomes the
        // arc's end points.
        for (int i = 0; i < rows1; i++)
        {
            for (int j = 0; j < cols1; j++)
            {
                // Codes above 32 (the space character) are visible cells; spaces and control codes
                // never anchor a road.
                if (loc1.sprite.codes[0, i, j] > 32)    // First char is showed
                {
                    // On the flat tangent plane at the centre, rows step along tangent2 by
                    // gridStep and columns step along tangent1 by gridStep × 0.56.
                    Vector3 p1 = loc1.center
                               + (i * loc1.gridStep - offY1) * loc1.tangent2
                               + (j * loc1.gridStep * 0.56f - offX1) * loc1.tangent1;
                    // The flat point is pushed back onto the sphere and lifted to radius 1 +
                    // height × spriteHeightF, so raised cells sit above the surface.
                    p1 = p1.normalized * (1f + loc1.sprite.heights[0, i, j] * spriteHeightF);

                    for (int k = 0; k < rows2; k++)
                    {
                        for (int l = 0; l < cols2; l++)
                        {
                            if (loc2.sprite.codes[0, k, l] > 32)   // First char is showed
                            {
                                Vector3 p2 = loc2.center
                                           + (k * loc2.gridStep - offY2) * loc2.tangent2
                                           + (l * loc2.gridStep * 0.56f - offX2) * loc2.tangent1;
                                p2 = p2.normalized * (1f + loc2.sprite.heights[0, k, l] * spriteHeightF);

                                float d = Vector3.Distance(p1, p2);
                                if (d < minDist)
                                {
                                    minDist = d;
                                    start = p1;
                                    end = p2;
                                }
                            }
                        }
                    }
                }
            }
        }

        // minDist keeps its initial value only when one of the two locations has no visible
        // first-layer cell, and then no road is added.
        if (minDist == float.MaxValue)
        {
            Debug.LogWarning($"No valid points found for road between locations {locationIndex1} and {locationIndex2}");
            return;
        }

        // Сгенерировать точки вдоль дуги
        float arcAngle = Vector3.Angle(start, end) * Mathf.Deg2Rad;
        // Example: an arc of 0.5 rad with roadDensity 0.05 gives 10 samples. At least 2 are used,
        // so the divisor below is never zero.
        int numPoints = Mathf.Max(2, Mathf.CeilToInt(arcAngle / roadDensity));

        List<Vector3> points = new List<Vector3>();
        List<int> backID = new List<int>();
        List<float> height = new List<float>();

        // Only interior samples are kept: with 10 samples t runs 1/9…8/9, so the end points
        // themselves are not stored. With 2 samples the road gets no points at all.
        for (int i = 1; i < numPoints - 1; i++)
        {
            float t = (float)i / (numPoints - 1);
            Vector3 candidate = Vector3.Slerp(start, end, t);
            candidate = candidate.normalized;

            // Проверка мин. дистанции до других локаций
            bool valid = true;
            foreach (var loc in locations)
            {
                // Locations sharing a centre with either end are skipped, so a road is never
                // blocked by the cells it connects.
                if (loc.center == loc1.center || loc.center == loc2.center) continue;

                int rowsL = loc.sprite.rows;
                int colsL = loc.sprite.cols;
                float OffXL = (loc.gridStep * (colsL - 1)) / 2;
                float OffYL = (loc.gridStep * (rowsL - 1)) / 2;

                for (int i1 = 0; i1 < colsL; i1++)
                {
                    for (int j1 = 0; j1 < rowsL; j1++)
                    {
                        if (loc.sprite.codes[0, j1, i1] > 32)   // First char is showed
                        {
                            //точка на поверхности сферы
                            Vector3 point = loc.center
                                         + (i1 * loc.gridStep * 0.56f - OffXL) * loc.tangent1
                                         + (j1 * loc.gridStep - OffYL) * loc.tangent2;
                            // Each candidate lies on the unit sphere, while these cell points are
                            // lifted by their heights. A candidate within roadDistanceThreshold of
                            // any such cell is discarded, which leaves a gap in the road.
                            point = point.normalized * (1f + loc.sprite.heights[0, j1, i1] * spriteHeightF);

                            // Пересечение дорогой и локацией
                            if (Vector3.Distance(candidate, point) < roadDistanceThreshold)
                            {
                                valid = false;
                                break;
                            }
                        }
                    }
                    if (!valid) break;
                }
                if (!valid) break;
            }
            if (valid)
            {
                points.Add(candidate);
                backID.Add(-1);
                // The road height comes from the nearest terrain sample, and ApplyTo3D later draws
                // the point at that radius.
                height.Add(FindNearestTerrainPoint(candidate).height);



            }
        }

        // backID entries start at -1 and are filled by ApplyTo3D with the Sprite3D slot of each
        // point; the lit and unlit road methods rely on those slots.
        var road = new MapRoad
        {
            locationIndex1 = locationIndex1,
            locationIndex2 = locationIndex2,
            points = points.ToArray(),
            heights = height.ToArray(),
            backID = backID.ToArray(),
            state = RoadState.Normal
        };

        roads.Add(road);

        RegenerateBackground();

        // Connections are recalculated after every added road, so every location's connectID
        // includes this road.
        CalcLocConnetions();
    }


    // Remove road
    public void RemoveRoad(int id)
    {
        // List.RemoveAt throws for an out-of-range id; every later road shifts down one index.
        roads.RemoveAt(id);

        RegenerateBackground();
    }

    // Generate background
    public void RegenerateBackground()
    {
        // Build background points
        backgroundPoints.Clear();
        // Every terrain point is tested against all location cells and all road points, so the
        // cost is terrain × (cells + road points), and the list is rebuilt in full on each call.
        for (int i = 0; i < terrainPoints.Count; i++)
        {
            bool valid = true;

            int LocID = -1;
            // Check locations
            for(int k = 0; k < locations.Count; k++)
            {
                var loc = locations[k];

                int rows = loc.sprite.rows;
                float OffX = (loc.gridStep * (rows - 1)) / 2;

                // Walks a rows × rows block of first-layer cells of the location, placed on the
                // unit sphere without a height lift.
                for (int j = 0; j < rows; j++)
                {
                    for (int i1 = 0; i1 < rows; i1++)
                    {
                        if (loc.sprite.codes[0, i1, j] > 32)    // First char is showed
                        {
                            Vector3 HP = loc.center
                                         + (j * loc.gridStep*0.56f - OffX) * loc.tangent1
                                         + (i1 * loc.gridStep - OffX) * loc.tangent2;
                            HP = HP.normalized;

                            // Inside minDistanceToLocationsAndRoads the point is dropped; between
                            // 1 and 2.5 times that distance it is kept and tagged with this
                            // location. Example with 0.05: a distance of 0.04 drops the point, 0.1
                            // tags it, and 0.13 leaves it untagged.
                            if (Vector3.Distance(terrainPoints[i].position, HP) < minDistanceToLocationsAndRoads)
                            {
                                valid = false;
                                break;
                            }else{
                                if (Vector3.Distance(terrainPoints[i].position, HP) < minDistanceToLocationsAndRoads*2.5f)
                                {
                                    LocID = k;
                                }
                            }
                        }
                    }
                     if (!valid) break;
                }
                if (!valid) break;
            }
            
            // Check roads
            if (valid)
            {
                // Road points are stored on the unit sphere, so this test compares unit positions
                // on both sides.
                foreach (var road in roads)
                {
                    foreach (var mersPoint in road.points)
                    {
                        if (Vector3.Distance(terrainPoints[i].position, mersPoint) < minDistanceToLocationsAndRoads)
                        {
                            valid = false;
                            break;
                        }
                    }
                    if (!valid) break;
                }
            }

            if (valid)
            {
                // Position is multiplied by height here, so background points carry their terrain
                // elevation even though the tests above used unit positions.
                backgroundPoints.Add(new BackgroundPoint
                {
                    position = terrainPoints[i].position * terrainPoints[i].height,
                    terrainType = terrainPoints[i].terrainType,
                    normal = terrainPoints[i].normal,
                    height = terrainPoints[i].height,
                    horizont = terrainPoints[i].horizont,
                    nearLocID = LocID
                });
            }
        }

    }

    // Save map data to file
    public void SaveToFile(string filePath)
    {

        // Formats a vector as a C# constructor call. FormattableString.Invariant keeps '.' as the
        // decimal separator whatever the current culture is, so the generated source parses
        // everywhere.
        string V(Vector3 v) => FormattableString.Invariant($"new Vector3({v.x}f, {v.y}f, {v.z}f)");
        // Formats a float array as a C# initializer. It reads p.Length, so every terrain point
        // needs a horizon array, as Bake or LoadFromData provide, before saving.
        string A(float[] p)
        {
            string r = "new float[] {";
            for (int i = 0; i < p.Length; i++) r += FormattableString.Invariant($"{p[i]}f") + (i < p.Length - 1 ? ", " : "");
            return r + "}";
        }

        // The output is a complete C# source declaring a static MapData class with its own struct
        // definitions, whose arrays LoadFromData reads.
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("// Autogenerated " + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        sb.AppendLine("using UnityEngine;");
        sb.AppendLine();
        sb.AppendLine("public static class MapData");
        sb.AppendLine("{");
        sb.AppendLine("    public struct TerrainPoint {");
        sb.AppendLine("        public Vector3 position;");
        sb.AppendLine("        public Vector3 normal;");
        sb.AppendLine("        public float height;");
        sb.AppendLine("        public int terrainType;");
        sb.AppendLine("        public Vector3 T, B, N;");
        sb.AppendLine("        public float[] horizon;");
        sb.AppendLine("    }");
        sb.AppendLine();
        sb.AppendLine("    public struct MapLocation {");
        sb.AppendLine("        public Vector3 center;");
        sb.AppendLine("        public float rotationAngle;");
        sb.AppendLine("        public float gridStep;");
        sb.AppendLine("        public string CS_Name;");
        sb.AppendLine("        public string strRes;");
        sb.AppendLine("        public string tag;");
        sb.AppendLine("        public Vector3 normal;");
        sb.AppendLine("        public Vector3 tangent1, tangent2;");
        sb.AppendLine("        public bool isBattle;");
        sb.AppendLine("    }");
        sb.AppendLine();
        sb.AppendLine("    public struct MapRoad {");
        sb.AppendLine("        public int locationIndex1, locationIndex2;");
        sb.AppendLine("    }");
        sb.AppendLine();

        // --- appends a block header (" //  Title ")
        StringBuilder AddSectionHeader(string title)
        {
            // Writes a small banner of comment lines before each section and returns the same
            // builder, so assigning the result back to sb leaves it unchanged.
            sb.AppendLine("        //");
            sb.AppendLine("       //" + new string('-', title.Length + 1));
            sb.AppendLine("      // " + title);
            sb.AppendLine("     //" + new string('-', title.Length + 1));
            sb.AppendLine("    //\\");
            return sb;
        }

        // --- LOCATIONS
        sb = AddSectionHeader("LOCATIONS");
        sb.AppendLine("    public static readonly MapLocation[] locations = new MapLocation[] {");
        for (int i = 0; i < locations.Count; i++)
        {
            var loc = locations[i];
            string spritName = "";
            // The sprite name is found by searching Globals.cSprites.cs for an entry whose value
            // is this sprite; if none matches, CS_Name is written as an empty string.
            foreach (var cs in Globals.cSprites.cs)
            {
                if (cs.Value == loc.sprite)
                {
                    spritName = cs.Key;
                    break;
                }
            }

            sb.AppendLine();
            sb.AppendLine("        // --- " + loc.tag + " ---");
            sb.AppendLine($"        new MapLocation {{");
            sb.AppendLine($"            center = {V(loc.center)},");
            // Floats go through FormattableString.Invariant for the same reason as V, and the f
            // suffix makes them float literals.
            sb.AppendLine(FormattableString.Invariant($"            rotationAngle = {loc.rotationAngle}f,"));
            sb.AppendLine(FormattableString.Invariant($"            gridStep = {loc.gridStep}f,"));
            sb.AppendLine($"            CS_Name = \"{spritName}\",");
            sb.AppendLine($"            tag = \"{loc.tag}\",");
            sb.AppendLine($"            strRes = \"{loc.strRes}\",");
            sb.AppendLine($"            isBattle = " + (loc.isBattle ? "true" : "false") + ",");
            sb.AppendLine($"            normal = {V(loc.normal)},");
            sb.AppendLine($"            tangent1 = {V(loc.tangent1)},");
            sb.AppendLine($"            tangent2 = {V(loc.tangent2)}");
            sb.AppendLine($"        }}{(i < locations.Count - 1 ? "," : "")}");
        }
        sb.AppendLine("    };");
        sb.AppendLine();

        // --- ROADS
        sb = AddSectionHeader("ROADS");
        sb.AppendLine("    public static readonly MapRoad[] roads = new MapRoad[] {");
        for (int i = 0; i < roads.Count; i++)
        {
            var road = roads[i];
            // Each road line ends with a comment naming the two location tags, which needs both
            // indices to be valid.
            sb.AppendLine($"        new MapRoad {{locationIndex1 = {road.locationIndex1}, locationIndex2 = {road.locationIndex2}}}" + 
                                         $"{(i < roads.Count - 1 ? "," : "")}" +  $"  // {locations[road.locationIndex1].tag} --- {locations[road.locationIndex2].tag}");
        }
        sb.AppendLine("    };");
        sb.AppendLine();

        // --- TERRAIN POINTS с горизонтами
        sb = AddSectionHeader("TERRAIN POINTS");
        sb.AppendLine("    public static readonly TerrainPoint[] terrainPoints = new TerrainPoint[] {");

        // Each terrain point goes on one line with its horizon basis and bins; terrainType is
        // saved as its integer value and cast back on load.
        for (int i = 0; i < terrainPoints.Count; i++)
        {
            var tp = terrainPoints[i];

            // нормаль N храним в normal, height — float с суффиксом 'f'
            sb.AppendLine($"        new TerrainPoint {{" +
                          $"position = {V(tp.position)}, " +
                          $"normal = {V(tp.normal)}, " +
                          FormattableString.Invariant($"height = {tp.height}f, ") +
                          $"terrainType = {(int)tp.terrainType}, " +
                          // горизонт-данные:
                          $"T = {V(tp.horizont.T)}, " +
                          $"B = {V(tp.horizont.B)}, " +
                          $"N = {V(tp.horizont.N)}, " +
                          $"horizon = {A(tp.horizont.horizon)}" +
                          $"}}{(i < terrainPoints.Count - 1 ? "," : "")}");
        }

        sb.AppendLine("    };");
        sb.AppendLine();
        sb.AppendLine("}");

        // Запись файла
        try
        {
            // Only the file write is guarded: I/O errors are logged, not thrown, while an error
            // during formatting still propagates.
            File.WriteAllText(filePath, sb.ToString());
            Debug.Log($"Data saved to {filePath}");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Failed to save data to {filePath}: {e.Message}");
        }
    }

    // Load map data from generated file
    public void LoadFromData()
    {
        // Replaces the whole model with the MapData contents. Locations are loaded before roads
        // because AddRoad checks indices against locations.
        terrainPoints.Clear();
        locations.Clear();
        roads.Clear();
        backgroundPoints.Clear();

        // Terrain points
        if (MapData.terrainPoints != null)
        {
            // Each stored horizon is marked as filled (empty = false), the same flag Bake sets.
            foreach (var tp in MapData.terrainPoints)
            {
                HorizonData horizonData = new HorizonData
                {
                    T = tp.T,
                    B = tp.B,
                    N = tp.N,
                    horizon = tp.horizon,
                    empty = false
                };
                terrainPoints.Add(new TerrainPoint
                {
                    position = tp.position,
                    height = tp.height,
                    terrainType = (TerrainType)tp.terrainType,
                    horizont = horizonData,
                    normal = tp.normal

                });
            }
        }

        // Locations
        if (MapData.locations != null)
        {
            foreach (var loc in MapData.locations)
            {

                // Locations start at state 0 with fresh index lists; completed is not part of
                // MapData, so it keeps its default.
                locations.Add(new MapLocation
                {
                    center = loc.center,
                    rotationAngle = loc.rotationAngle,
                    gridStep = loc.gridStep,
                    sprite = Globals.cSprites.cs[loc.CS_Name],
                    backFrameID = new List<int>(),
                    backFrameIDCodes = new List<int>(),
                    backSpriteID = new List<int>(),
                    tag = loc.tag,
                    strRes = loc.strRes,
                    isBattle = loc.isBattle,

                    normal = loc.normal,
                    tangent1 = loc.tangent1,
                    tangent2 = loc.tangent2,

                    state = 0                    // Current state ( 0 - locked, > 0 - accessible, 1 - first point, 10 - final point)
                });
            }
        }

        // Roads (generate points)
        if (MapData.roads != null)
        {
            // Roads are saved only as index pairs, so AddRoad regenerates their points against the
            // loaded terrain and locations.
            foreach (var r in MapData.roads)
            {
                AddRoad(r.locationIndex1, r.locationIndex2);
            }
        }

        RegenerateBackground();

        // Run once more after the roads, so connectID is set even when MapData holds no roads.
        CalcLocConnetions();

    }

    public void ComputeTerrainNormals()
    {
        // Fits a plane to each point's neighbourhood (weighted PCA) and takes the plane's normal.
        // Every point scans every other point, so the cost is n²: about 5.8 million distance
        // checks at 2400 points.
        for (int pointIdx = 0; pointIdx < terrainPoints.Count; pointIdx++)
        {
            TerrainPoint tp = terrainPoints[pointIdx];
            Vector3 unit = tp.position.normalized;

            // 1) Соседи
            List<(TerrainPoint p, float d)> near = new List<(TerrainPoint, float)>();
            foreach (var other in terrainPoints)
            {
                // Skips the point itself by position; any other point at exactly the same position
                // is skipped as well.
                if (other.position == tp.position) continue;
                // Distances use height-scaled positions, so raised terrain tilts the fitted plane
                // and with it the normal.
                float d = Vector3.Distance(tp.position * tp.height, other.position * other.height);
                if (d < neighborRadius)
                    near.Add((other, d));
            }
            near.Sort((a, b) => a.d.CompareTo(b.d));
            // At most the 8 closest neighbours are used. With none, centroid and covariance are
            // zero and the result is the x axis, turned outward.
            near = near.GetRange(0, Mathf.Min(8, near.Count)); // K=8 — минимум для стабильного МНК

            // 2) Центроид (взвешенный)
            Vector3 centroid = Vector3.zero;
            float wsum = 0f;
            for (int i = 0; i < near.Count; i++)
            {
                // Gaussian weights favour closer neighbours; the point itself does not enter the
                // centroid.
                float w = WeightGaussian(near[i].d);
                centroid += near[i].p.position * near[i].p.height * w;
                wsum += w;
            }
            // The 1e-8 floor prevents division by zero when there are no neighbours or every
            // weight underflows.
            centroid /= Mathf.Max(wsum, 1e-8f);

            // 3) Ковариация (взвешенная)
            float c00 = 0, c01 = 0, c02 = 0, c11 = 0, c12 = 0, c22 = 0;
            // Only the six distinct entries of the symmetric 3×3 covariance are accumulated.
            for (int i = 0; i < near.Count; i++)
            {
                float w = WeightGaussian(near[i].d);
                Vector3 dpos = near[i].p.position * near[i].p.height - centroid;
                float x = dpos.x, y = dpos.y, z = dpos.z;

                c00 += w * x * x;
                c01 += w * x * y;
                c02 += w * x * z;
                c11 += w * y * y;
                c12 += w * y * z;
                c22 += w * z * z;
            }

            // 4) Собственный вектор с наименьшим λ (вращения Якоби)
            Vector3 n = SmallestEigenVectorSymmetric(c00, c01, c02, c11, c12, c22, maxIters: 24);

            // 5) Ориентация наружу (по направлению позиции точки)
            if (Vector3.Dot(n, unit) < 0f) n = -n;

            // For a flat patch the direction of least spread is perpendicular to it, which is why
            // the eigenvector with the smallest eigenvalue serves as the normal.
            tp.normal = n.normalized;
            terrainPoints[pointIdx] = tp;
        }
    }

    // --- ВЕСА/ЯДРА
    // гладкое гауссово затухание по расстоянию. Можно заменить на любое.
    static float WeightGaussian(float d, float sigma = 0.1f)
    {
        // Example with sigma 0.1: d = 0.1 gives e^−0.5 ≈ 0.61, and d = 0.15 (the default neighbour
        // radius) gives e^−1.125 ≈ 0.32. Sigma is floored at 1e-6.
        float t = d / Mathf.Max(sigma, 1e-6f);
        return Mathf.Exp(-0.5f * t * t);
    }

    // --- НАИМЕНЬШИЙ СОБСТВЕННЫЙ ВЕКТОР СИММЕТРИЧНОЙ 3x3 МАТРИЦЫ
    // Вращения Якоби по позициям (0,1),(0,2),(1,2) в цикле.
    // eps — порог малости вне-диагоналей.
    static Vector3 SmallestEigenVectorSymmetric(
        float c00, float c01, float c02,
        float c11, float c12, float c22,
        int maxIters = 24, float eps = 1e-12f)
    {
        // A = [c00 c01 c02; c01 c11 c12; c02 c12 c22]
        float[,] A = {
            { c00, c01, c02 },
            { c01, c11, c12 },
            { c02, c12, c22 }
        };
        // V = I (накопление поворотов → столбцы V — собственные векторы)
        float[,] V = {
            { 1f, 0f, 0f },
            { 0f, 1f, 0f },
            { 0f, 0f, 1f }
        };

        // Each step zeroes the largest off-diagonal entry with a plane rotation and accumulates
        // that rotation into V. After convergence or maxIters steps, A's diagonal holds the
        // eigenvalues and V's columns hold the matching eigenvectors.
        for (int iter = 0; iter < maxIters; iter++)
        {
            // выбираем максимум по |A_ij| вне диагонали
            int p = 0, q = 1;
            float maxAbs = Mathf.Abs(A[0, 1]);
            if (Mathf.Abs(A[0, 2]) > maxAbs) { p = 0; q = 2; maxAbs = Mathf.Abs(A[0, 2]); }
            if (Mathf.Abs(A[1, 2]) > maxAbs) { p = 1; q = 2; maxAbs = Mathf.Abs(A[1, 2]); }
            // Stops early when every off-diagonal magnitude is below eps, meaning A is already
            // diagonal to working precision.
            if (maxAbs < eps) break;

            // Якоби-угол: tan(2θ) = 2*A_pq / (A_qq - A_pp)
            float app = A[p, p], aqq = A[q, q], apq = A[p, q];
            // Atan2 also covers app == aqq, where tan 2θ would be infinite, giving θ = ±π/4.
            float theta = 0.5f * Mathf.Atan2(2f * apq, (aqq - app)); // устойчиво
            float c = Mathf.Cos(theta);
            float s = Mathf.Sin(theta);

            // обновляем только затронутые строки/столбцы:
            // сначала аккуратно сохраняем прежние A_pj/A_qj
            // A = J^T A J, где J меняет строки/столбцы p и q
            for (int i = 0; i < 3; i++)
            {
                // The entries in the remaining row and column are rotated here; the p,q block is
                // rewritten below from the saved app, aqq and apq.
                if (i == p || i == q) continue;
                float Aip = A[i, p];
                float Aiq = A[i, q];
                A[i, p] = c * Aip - s * Aiq;
                A[p, i] = A[i, p];
                A[i, q] = s * Aip + c * Aiq;
                A[q, i] = A[i, q];
            }
            // диагональные элементы p,q и зануление A_pq
            float new_pp = c * c * app - 2 * s * c * apq + s * s * aqq;
            float new_qq = s * s * app + 2 * s * c * apq + c * c * aqq;
            A[p, p] = new_pp;
            A[q, q] = new_qq;
            A[p, q] = 0f;
            A[q, p] = 0f;

            // V = V J — обновляем столбцы p и q
            for (int i = 0; i < 3; i++)
            {
                // V's columns p and q receive the same rotation, so V stays orthonormal.
                float Vip = V[i, p];
                float Viq = V[i, q];
                V[i, p] = c * Vip - s * Viq;
                V[i, q] = s * Vip + c * Viq;
            }
        }

        // находим индекс минимального диагонального элемента A
        float l0 = A[0, 0], l1 = A[1, 1], l2 = A[2, 2];
        // The smallest diagonal value picks the eigenvector column; on a tie the lower index is
        // kept.
        int argmin = 0;
        float lmin = l0;
        if (l1 < lmin) { lmin = l1; argmin = 1; }
        if (l2 < lmin) { lmin = l2; argmin = 2; }

        // соответствующий столбец V
        Vector3 n = new Vector3(V[0, argmin], V[1, argmin], V[2, argmin]);
        // нормировка и защита
        float len = n.magnitude;
        if (len < 1e-8f) return Vector3.up; // на всякий случай
        return n / len;
    }

    // Find nearest terrain point
    private TerrainPoint FindNearestTerrainPoint(Vector3 point)
    {
        // Linear scan comparing unit positions, so height is ignored; the List indexer throws if
        // terrainPoints is empty.
        TerrainPoint nearest = terrainPoints[0];
        float minDist = float.MaxValue;
        foreach (var tp in terrainPoints)
        {
            float dist = Vector3.Distance(point, tp.position);
            if (dist < minDist)
            {
                minDist = dist;
                nearest = tp;
            }
        }
        return nearest;
    }

    // Compute tangent plane
    private void ComputeTangentPlane(Vector3 normal, out Vector3 tangent1, out Vector3 tangent2)
    {
        // The helper axis is up unless the normal lies within about 8° of it. Example: normal (0,
        // 0, 1) gives tangent1 (−1, 0, 0) and tangent2 (0, −1, 0).
        Vector3 arbitrary = Mathf.Abs(Vector3.Dot(normal, Vector3.up)) < 0.99f ? Vector3.up : Vector3.right;
        tangent1 = Vector3.Cross(normal, arbitrary).normalized;
        tangent2 = Vector3.Cross(normal, tangent1).normalized;
    }

    // Generate Fibonacci sphere points
    private Vector3[] GenerateFibonacciSphere(int count)
    {
        Vector3[] points = new Vector3[count];
        // π(3 − √5) is the golden angle, about 2.4 rad, which spreads successive points evenly in
        // longitude.
        float offset = Mathf.PI * (3f - Mathf.Sqrt(5f)); 

        for (int i = 0; i < count; i++)
        {
            // The vertical coordinate falls linearly from 1 to −1, giving bands of equal area.
            float y = 1f - 2f * (i) / (float)(count - 1);
            float radius = Mathf.Sqrt(1f - y * y);
            // Rounding can make 1 − y² slightly negative at the poles, and Sqrt then returns NaN.
            if (float.IsNaN(radius)) radius = 0f;
            float phi = offset*i;
            float x = Mathf.Cos(phi) * radius;
            float z = Mathf.Sin(phi) * radius;

            // y goes into the z component, so the spiral runs from (0, 0, 1) to (0, 0, −1),
            // matching the z polar axis used by MoveLocation.
            points[i] = new Vector3(x, z, y).normalized;
        }

        return points;
    }

    // Update roads for a location
    private void UpdateRoadsForLocation(int locationIndex)
    {
        // Roads touching the location are taken out and rebuilt by AddRoad with the same index
        // pairs, so their geometry follows the location's new position; they are appended at the
        // end of roads.
        List<MapRoad> connectedRoads = roads.FindAll(road => road.locationIndex1 == locationIndex || road.locationIndex2 == locationIndex);
        roads.RemoveAll(road => road.locationIndex1 == locationIndex || road.locationIndex2 == locationIndex);
        foreach (var road in connectedRoads)
        {
            AddRoad(road.locationIndex1, road.locationIndex2);
        }
    }

    public void MakeFrameLit(int locID, Sprite3D sprt3D, char changeCode= ' ', bool black=false)
    {
        // backFrameID holds Sprite3D slots recorded by ApplyTo3D for background points near this
        // location. The default changeCode ' ' means keep the current character, so a space cannot
        // be set through this parameter.
        Color color = black?Color.black:BACK_COLOR_FRAME; 
        for (int j=0; j< locations[locID].backFrameID.Count; j++)
        {
            int i = locations[locID].backFrameID[j];
            sprt3D.flags[i] |= Sprite3D.FLAG_ELUMINATED;
            sprt3D.colors[i] = color;
            if (changeCode != ' ')
            {
                sprt3D.codes[i] = changeCode; 
            }
        }
    }

    public void MakeFrameUnLit(int locID, Sprite3D sprt3D)
    {
        // Restores each frame slot to BACK_COLOR and to the character recorded by ApplyTo3D.
        // IndexOf finds the matching position because each slot appears only once in backFrameID.
        foreach (var i in locations[locID].backFrameID )
        {
            sprt3D.flags[i] &= ~Sprite3D.FLAG_ELUMINATED;
            sprt3D.colors[i] = BACK_COLOR;
            sprt3D.codes[i] = locations[locID].backFrameIDCodes[locations[locID].backFrameID.IndexOf(i)];
        }
    }

    public void MakeAllFramesUnLit(Sprite3D sprt3D)
    {
        for (int i = 0; i < locations.Count; i++)
        {
            MakeFrameUnLit(i, sprt3D);
        }
    }

    public void MakeRoadLit(int roadID, Sprite3D sprt3D, char changeCode = ' ', bool light2 = false)
    {
        // backID must hold the slots written by ApplyTo3D; light2 picks between the two "on"
        // colours.
        for (int j = 0; j < roads[roadID].backID.Length; j++)
        {
            int i = roads[roadID].backID[j];
            sprt3D.flags[i] |= Sprite3D.FLAG_ELUMINATED;
            sprt3D.colors[i] = !light2? BACK_COLOR_ROAD_ON: BACK_COLOR_ROAD_ON2;
            if (changeCode != ' ')
            {
                sprt3D.codes[i] = changeCode;
            }
        }
    }

    public void MakeRoadUnLit(int roadID, Sprite3D sprt3D)
    {
        for (int j = 0; j < roads[roadID].backID.Length; j++)
        {
            int i = roads[roadID].backID[j];

            Color colr;
            // Roads with an end at state 0 are drawn black, the same rule ApplyTo3D uses.
            if(locations[roads[roadID].locationIndex1].state == 0 || locations[roads[roadID].locationIndex2].state == 0)
            {
                colr = Color.black;
            }
            else
            {
                colr = BACK_COLOR_ROAD;
            }
            sprt3D.flags[i] &= ~Sprite3D.FLAG_ELUMINATED;
            sprt3D.colors[i] = colr;
            sprt3D.codes[i] = roadChar;
        }
    }

    public void MakeAllRoadsUnLit(Sprite3D sprt3D)
    {
        for(int i=0; i< roads.Count; i++)
        {
            MakeRoadUnLit(i, sprt3D);
        }
    }

    public void MakeRoadsFromLocLit(int locID, Sprite3D sprt3D, char changeCode = ' ')
    {
        for (int i = 0; i < roads.Count; i++)
        {
            MapRoad r = roads[i];
            // Lights only roads from locID whose other end has state above 0.
            if ((r.locationIndex1 == locID && locations[r.locationIndex2].state > 0) || (r.locationIndex2 == locID && locations[r.locationIndex1].state > 0))
            {
                MakeRoadLit(i, sprt3D, changeCode);
            }
        }
    }


    // Apply data to Sprite3D
    public void ApplyTo3D(Sprite3D sprt3D)
    {
        // All parallel lists are cleared and refilled in a fixed order: background points, then
        // road points, then location cells. A slot index therefore names the same item in points,
        // colours, codes, flags, normals, horizons and anims.
        sprt3D.points.Clear();
        sprt3D.pointsView.Clear();
        sprt3D.colors.Clear();
        sprt3D.codes.Clear();
        sprt3D.flags.Clear();
        sprt3D.normals.Clear();
        sprt3D.horizonts.Clear();
        sprt3D.anims.Clear();

        // Character pools: ss for mid-height ground, ts and hs for raised ground, ls for low
        // ground.
        string ss = "+:";
        string hs = "=";
        string ts = "*";
        string ls = "~s";

        // -- разметка фонов (цвет/символ/анти-лед)

        foreach (var loc in locations)
        {
            // backFrameID and backFrameIDCodes are refilled below, so slots from an earlier
            // ApplyTo3D are dropped.
            loc.backFrameID.Clear();
            loc.backFrameIDCodes.Clear();
        }

            string costr;
        Color col;
        char cod;

        for (int i = 0; i < backgroundPoints.Count; i++)
        {
            // Height bands: above 1.2 takes ts characters and from 1.08 to 1.2 takes hs, both in
            // the high colour. Below 0.93 gets an animated low pattern, and the rest gets a
            // randomly scaled BACK_COLOR.
            if (backgroundPoints[i].height > 1.08f)
            {
                col = BACK_COLOR_HIGH;
                if (backgroundPoints[i].height > 1.2f)
                {
                    cod = ts[Globals.Range(0, hs.Length)];
                }
                else
                {
                    cod = hs[Globals.Range(0, ts.Length)];
                }
                sprt3D.anims.Add(null);
                sprt3D.flags.Add(0);
            }
            else
            {
                if (backgroundPoints[i].height < 0.93f)
                {
                    col = BACK_COLOR_LOW;
                    cod = ls[Globals.Range(0, ls.Length)];

                    costr = "";
                    // Builds a four-frame CharAnim string of code and colour pairs. Each colour is
                    // the low colour scaled randomly between 0.5 and 1.3, and about 30% of frames
                    // get a "+" before the colour. The static slot shows the last character drawn
                    // in this loop.
                    for (int k = 0; k < 4; k++)
                    {
                        cod = ls[Globals.Range(0, ls.Length)];
                        if (Globals.Range(0, 1.0f) < 0.3f)
                        {
                            costr = costr + (int)cod + ",+" + Globals.Color2HEX(col * Globals.Range(0.5f, 1.3f));
                        }
                        else
                        {
                            costr = costr + (int)cod + "," + Globals.Color2HEX(col * Globals.Range(0.5f, 1.3f));
                        }
                        if (k < 3)
                        {
                            costr = costr + ",";
                        }
                    }
                    sprt3D.anims.Add(new CharAnim(costr));
                    sprt3D.flags.Add(Sprite3D.FLAG_ANIM);
                }
                else
                {
                    // Mid-height points get BACK_COLOR scaled by a random factor between 0.7 and
                    // 1.2, so repeated calls produce different shading.
                    col = BACK_COLOR * Globals.Range(0.7f, 1.2f);
                    cod = ss[Globals.Range(0, ss.Length)];
                    sprt3D.anims.Add(null);
                    sprt3D.flags.Add(0);
                }
            }
            sprt3D.points.Add(backgroundPoints[i].position);
            sprt3D.pointsView.Add(backgroundPoints[i].position);
            sprt3D.normals.Add(backgroundPoints[i].normal);
            sprt3D.horizonts.Add(backgroundPoints[i].horizont);
            sprt3D.colors.Add(col);
            sprt3D.codes.Add(cod);

            // Background points tagged by RegenerateBackground are remembered per location,
            // together with their original character, which MakeFrameUnLit restores.
            if (backgroundPoints[i].nearLocID >= 0)
            {
                locations[backgroundPoints[i].nearLocID].backFrameID.Add(sprt3D.codes.Count - 1);
                locations[backgroundPoints[i].nearLocID].backFrameIDCodes.Add(cod);
            }
        }

        // - дороги
        foreach (var r in roads)
        {
            // A road with an end at state 0 is drawn black until both ends have a nonzero state.
            if(locations[r.locationIndex1].state == 0 || locations[r.locationIndex2].state == 0)
            {
                col = Color.black;
            }
            else
            {
                col = BACK_COLOR_ROAD;
            }
            for(int i=0; i< r.points.Length; i++)
            {
                // Road points are stored on the unit sphere and lifted here by their sampled
                // heights; the lifted position also serves as the normal.
                sprt3D.points.Add(r.points[i]*r.heights[i]);
                sprt3D.pointsView.Add(r.points[i] * r.heights[i]);
                sprt3D.normals.Add(r.points[i] * r.heights[i]);
                sprt3D.horizonts.Add(new HorizonData { empty = true }); // Normal not marked HorizonData is empty=true
                sprt3D.colors.Add(col);
                sprt3D.codes.Add(roadChar);
                sprt3D.flags.Add(Sprite3D.FLAG_ELUMINATED); //- Не бликует
                sprt3D.anims.Add(null);
                // backID is an array referenced by the stored road, so this write reaches the road
                // in the list even though r is the loop variable.
                r.backID[i] = sprt3D.codes.Count-1;   // Need for animatin
            }
        }

        // - локации
        foreach (var loc in locations)
        {
            int rows = loc.sprite.rows;
            // Here cols is sprite.t.Length; it indexes the first dimension of codes and colors,
            // which the animation loop below walks for each cell.
            int cols = loc.sprite.t.Length;
            float OffX = (loc.gridStep * (rows - 1)) / 2;

            loc.backSpriteID.Clear();

            bool txtNeeded = false;
            // - можно расставить реперные точки для путешествий по сектору по локациям, можно собрать состав сектора при генерации
            for (int j = 0; j < rows; j++)
            {
                for (int i1 = 0; i1 < rows; i1++)
                {
                    if (loc.sprite.codes[0, i1, j] > 32)
                    {
                        //точка на поверхности сферы
                        Vector3 point = loc.center
                                     + (j * loc.gridStep*0.56f - OffX) * loc.tangent1
                                     + (i1 * loc.gridStep - OffX) * loc.tangent2;
                        // Location cells are placed at radius 1 − height × spriteHeightF.
                        point = point.normalized * (1f - loc.sprite.heights[0, i1, j] * spriteHeightF);

                        //точки добавляются в список 
                        sprt3D.points.Add(point);
                        sprt3D.pointsView.Add(point);
                        sprt3D.normals.Add(point);
                        sprt3D.horizonts.Add(new HorizonData { empty = true });
                        sprt3D.codes.Add(loc.sprite.codes[0, i1, j]);
                        // Locations with state above 0 animate through every layer of the cell;
                        // the others show a single dimmed colour.
                        if (loc.state > 0)
                        {
                            sprt3D.colors.Add(loc.sprite.colors[0, i1, j]);
                            sprt3D.flags.Add(Sprite3D.FLAG_ANIM);            // работа с анимацией осуществляется только в ed.Update()
                            costr = "";
                            for (int k = 0; k < cols; k++)
                            {
                                costr = costr + loc.sprite.codes[k, i1, j] + ",+" + Globals.Color2HEX(loc.sprite.colors[k, i1, j]);
                                if (k < cols - 1)
                                {
                                    costr = costr + ",";
                                }
                            }
                            sprt3D.anims.Add(new CharAnim(costr));          // add CharAnim class of LOC
                        }
                        else
                        {
                            col = loc.sprite.colors[0, i1, j];
                            // The weights 0.3, 0.5 and 0.2 turn the cell colour into a brightness
                            // that scales LOC_DISABLE_COLOR. Example: pure red (1, 0, 0) gives 0.3
                            // × LOC_DISABLE_COLOR.
                            col = LOC_DISABLE_COLOR * (col.r * 0.3f + col.g * 0.5f + col.b * 0.2f);
                            sprt3D.colors.Add(col);
                            sprt3D.flags.Add(0);
                            sprt3D.anims.Add(null);
                        }
                        // backSpriteID collects every slot of this location's cells.
                        loc.backSpriteID.Add(sprt3D.codes.Count-1);         // anim, normal, display

                        // Only the first visible cell of a location with a non-empty strRes gets
                        // the caption and FLAG_CAPTION.
                        if (!txtNeeded)
                        {
                            if (loc.strRes != "")
                            {
                                sprt3D.AddCaption(sprt3D.codes.Count - 1, loc.strRes);
                                sprt3D.flags[sprt3D.codes.Count - 1] |= Sprite3D.FLAG_CAPTION;
                                txtNeeded = true;
                            }
                        }
                    }
                }
            }
        }
    }

    //  - определяет точку на сфере (или NaN), к которой указывает мышь 
    //  - находит ближайший центр локации к этой точке
    //  - возвращает ID локации или -1, если локация не выбрана
    public int PickZoneByMouseClick(float mouseX, float mouseY, float centerX, float centerY, 
                                    Vector3 scaleVector, Quaternion rotation)
    {
        // Returns -1 when there are no locations, when the click falls outside the sphere's disk,
        // or when no location is close enough.
        if (locations == null || locations.Count == 0) return -1;

        // --- превратим наши координаты в нормализованные Sphere координаты (x,y,z относительно сферы радиуса 1
        // --- Предполагаем, что окно UnityEngine равно размеру сферы (радиус = 1).
        //   Если нужно, нормализуем координаты в диапазоне [-1..1].
        float sphereX = (mouseX - centerX) / scaleVector.x;
        // Offsets from the sphere centre are divided by the per-axis scale, and x further by 1.8,
        // turning the click into a point in the unit disk. The negative z root then picks the
        // hemisphere facing −z, and the inverse rotation carries that point back into the sphere's
        // own frame.
        float sphereY = (mouseY - centerY) / scaleVector.y;

        // --- HACK: - корректируем коэффициент
        sphereX /= 1.8f;

        // --- Построим 3D-точку в пространстве сферы (относительно центра сферы).
        Vector3 localPoint = new Vector3(sphereX, sphereY, 0f);

        // --- Если точка выходит за пределы единичного шара, значит мышь «не на сфере»
        if (localPoint.magnitude > 1f)
        {
            return -1;
        }
        
        // --- Восстановим z из уравнения x^2 + y^2 + z^2 = 1 (только для передней половины сферы)
        float zSphere = -Mathf.Sqrt(1f - (sphereX * sphereX) - (sphereY * sphereY));

        // --- Точка на поверхности сферы (в её локальной системе):
        Vector3 hitPointLocal = new Vector3(localPoint.x, localPoint.y, zSphere).normalized;

        // --- Переводим hitPointLocal из локальной системы координат сферы в МИРОВУЮ с учётом вращения
        //     То есть сначала вращаем обратно, чтобы получить вектор относительно «нормального шара»
        Vector3 hitPointWorld = Quaternion.Inverse(rotation) * hitPointLocal;

        // --- Теперь ищем ближайший центр локации к этой точке (по евклидову расстоянию)
        int bestIndex = -1;
        float bestDist = float.MaxValue;

        for (int i = 0; i < locations.Count; i++)
        {
            var loc = locations[i];

            // The distance is the smaller of the distance to the centre and to the nearest visible
            // cell; here the cells are laid out on the flat tangent plane with gridStep spacing in
            // both directions.
            float DIST1 = Vector3.Distance(hitPointWorld, loc.center);
            float DIST2 = float.MaxValue;
            int rows = loc.sprite.rows;       // Размер площадки для центра локации
            float Offs = (loc.gridStep * (rows - 1)) / 2;

            for (int j=0;j< loc.sprite.rows;j++)
            {
                for (int k = 0; k < loc.sprite.rows; k++)
                {
                    if (loc.sprite.codes[0, k, j] > 32)    // проход только по 1'му слою и по видимым символам
                    {
                        Vector3 HP = loc.center
                                     + (j * loc.gridStep - Offs) * loc.tangent1
                                     + (k * loc.gridStep - Offs) * loc.tangent2;
                        float d = Vector3.Distance(hitPointWorld, HP);
                        if (d < DIST2)
                        {
                            DIST2 = d;
                        }
                    }
                }
            }

            float actDis = Mathf.Min(DIST1, DIST2);

            // The acceptance radius is 1.2 × half the grid extent. Example: gridStep 0.02 with 9
            // rows gives 1.2 × 0.08 = 0.096. Among accepted locations the closest one wins.
            if (actDis <= ( 1.2f *  loc.gridStep * (loc.sprite.rows - 1) / 2))                // В случае чего увеличивать, если выбор не срабатывает
            {
                if (actDis < bestDist)
                {
                    bestDist = actDis;
                    bestIndex = i;
                }
            }
        }

        // --- Если не нашли никакого подходящего центра, вернём -1
        //     (это значит «клик по фону», возможно)
        return bestIndex;
    }

    public int PickTerrainPointByMouseClick(float mouseX, float mouseY, float centerX, float centerY, Vector3 scaleVector, Quaternion rotation)
    {
        // Uses the same click-to-sphere projection as PickZoneByMouseClick but returns the nearest
        // terrain point with no distance limit, so any click inside the disk picks a point.
        if (terrainPoints == null || terrainPoints.Count == 0) return -1;

        // --- Convert screen coordinates to normalized sphere coordinates
        float sphereX = (mouseX - centerX) / scaleVector.x;
        float sphereY = (mouseY - centerY) / scaleVector.y;
        sphereX /= 1.8f; // Adjust sensitivity if needed

        // --- Construct 3D point on sphere
        Vector3 localPoint = new Vector3(sphereX, sphereY, 0f);

        if (localPoint.magnitude > 1f) return -1; // Outside sphere

        // --- Calculate z for sphere surface
        float zSphere = -Mathf.Sqrt(1f - (sphereX * sphereX) - (sphereY * sphereY));
        Vector3 hitPointLocal = new Vector3(localPoint.x, localPoint.y, zSphere).normalized;

        // --- Transform to world space (inverse rotation)
        Vector3 hitPointWorld = Quaternion.Inverse(rotation) * hitPointLocal;

        // --- Find nearest terrain point
        int bestIndex = -1;
        float bestDist = float.MaxValue;
        for (int i = 0; i < terrainPoints.Count; i++)
        {
            var tp = terrainPoints[i];
            float dist = Vector3.Distance(hitPointWorld, tp.position);
            if (dist < bestDist)
            {
                bestDist = dist;
                bestIndex = i;
            }
        }
        return bestIndex;
    }


    // Compute rotation quaternion for a zone's tangent1 to align with Vector3.right in UnityEngine coordinates
    // Returns rotation that rotates tangent1 to Vector3.right while preserving normal alignment
    // zoneIndex: Index of the zone in the locations collection
    // Returns: Quaternion to apply: valueRotation = GetRotationQuaternionForZone(zoneIndex)
    public Quaternion GetRotationQuaternionForZone(int zoneIndex)
    {
        // Builds the rotation that brings the zone centre to −z, then rolls about that axis so
        // that tangent1 points along +x.
        if (locations == null || zoneIndex < 0 || zoneIndex >= locations.Count)
        {
            Debug.LogError("Invalid zone index or locations not initialized!");
            return Quaternion.identity;
        }

        // Get zone data
        MapLocation zone = locations[zoneIndex];
        // The centre is used as the normal; AddLocation and MoveLocation set normal equal to
        // center.
        Vector3 normal = zone.center;
        Vector3 tangent1 = zone.tangent1;

        // Map target vector
        Vector3 targetTangent = new Vector3(0f, 0f, -1f); // -z is center of screen

        // Alignment of normal to targetNormal
        Quaternion normalToTarget = Quaternion.FromToRotation(normal, targetTangent);

        // Alignment of tangent1 to targetTangent
        Vector3 t1 = normalToTarget * tangent1;
        Vector3 targetNormal = targetTangent;
        // After the first rotation, tangent1 is projected onto the screen plane and normalized
        // before its angle to +x is measured.
        Vector3 t1Projected = Vector3.ProjectOnPlane(t1, targetNormal).normalized;
        Vector3 targetVector = Vector3.right;
        // The dot product is clamped to [-1, 1] before Acos.
        float angle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(t1Projected, targetVector), -1f, 1f)) * Mathf.Rad2Deg;

        // Determine rotation direction
        Vector3 crossProduct = Vector3.Cross(t1Projected, targetVector);
        // Acos only gives 0–180°, so the sign comes from whether the cross product points along or
        // against −z.
        if (Vector3.Dot(crossProduct, targetNormal) < 0) angle = -angle;

        // Select required rotation angle
        Quaternion rollCorrection = Quaternion.AngleAxis(angle, targetTangent);

        // Summary rotation
        return rollCorrection * normalToTarget;
    }

    public Quaternion GetRotationQuaternionForTerrainPoint(int ptIndex)
    {
        if (terrainPoints == null || ptIndex < 0 || ptIndex >= terrainPoints.Count)
        {
            Debug.LogError("Invalid zone index or terrainPoints not initialized!");
            return Quaternion.identity;
        }

        // Only brings the point to −z. There is no roll correction, so the turn about the view
        // axis is whatever FromToRotation produces.
        Vector3 targetNormal = terrainPoints[ptIndex].position;
        Vector3 targetTangent = new Vector3(0f, 0f, -1f); // -z is center of screen

        return Quaternion.FromToRotation(targetNormal, targetTangent);
    }


    /// <summary>
    /// Builds a horizon map for each terrain point: for each azimuth sector around its normal, the
    /// highest elevation angle at which nearby terrain rises. IsLit and SoftVisibility compare
    /// light elevation against it. The normals from ComputeTerrainNormals must already be in place.
    /// </summary>
    public void Bake(int bins = 24, float extraBiasRad = 0.02617994f, int smoothPasses = 1)
    {
        int pointsCount = terrainPoints.Count;
        for (int pi = 0; pi < pointsCount; pi++)
        {
            TerrainPoint tp = terrainPoints[pi];
            Vector3 curPos = terrainPoints[pi].position;
            Vector3 N = tp.normal.normalized;


            BuildTangentBasis(in N, out var T, out var B);

            var h = new float[bins];
            // −π/2 means nothing blocks that direction, so every light direction except straight
            // below passes.
            for (int i = 0; i < bins; i++) h[i] = -Mathf.PI * 0.5f; // пусто

            // --- точки-соперники для данного тайла
            List<(TerrainPoint p, float d)> near = new List<(TerrainPoint, float)>();
            foreach (var other in terrainPoints)
            {
                if (other.position == curPos) continue;
                // The radius is 15 × neighborRadius (2.25 by default). For heights near 1 this
                // covers almost every point, so the nearest-138 cut below is what limits the set.
                float d = Vector3.Distance(curPos * terrainPoints[pi].height, other.position * other.height);
                if (d < neighborRadius * 15)
                    near.Add((other, d));
            }
            near.Sort((a, b) => a.d.CompareTo(b.d));
            near = near.GetRange(0, Mathf.Min(138, near.Count));

            for (int j = 0; j < near.Count; j++)
            {
                if (near[j].p.position == curPos) continue;

                // Vector from this point to the neighbour, with both positions scaled by height.
                Vector3 v = (near[j].p.position * near[j].p.height - curPos * terrainPoints[pi].height);

                // --- проекция в локальный базис нормали точки
                float vx = Vector3.Dot(v, T);
                float vy = Vector3.Dot(v, B);
                float vz = Vector3.Dot(v, N);

                float m = Mathf.Sqrt(vx * vx + vy * vy);
                // Neighbours lying almost along the normal have no usable azimuth and are skipped.
                if (m < 1e-5f) continue;

                float phi = Mathf.Atan2(vy, vx); // [-π, π]
                // Example: vz = 0.1 and m = 0.1 give an elevation of π/4. When all heights are 1,
                // neighbours lie below the tangent plane, so their elevations are negative.
                float elev = Mathf.Atan2(vz, m);  // [-π/2, π/2]

                int bin = PhiToBin(phi, bins);
                // Each sample raises its own bin and the two adjacent ones, so a single blocker
                // covers three sectors.
                AccumulateMaxWithSpread(h, bin, elev, 1);
            }

            // Гигиена: сгладить по азимуту (циклический MaxFilter)
            for (int s = 0; s < smoothPasses; s++) CircularMaxBlur(h);

            // Бюджет на сглаживание нормали/мелкий контакт
            for (int i = 0; i < bins; i++) h[i] = Mathf.Min(Mathf.PI * 0.5f, h[i] + extraBiasRad);

            // Storing T, B and N with the bins lets the lookups express a light direction in the
            // same frame.
            tp.horizont = new HorizonData
            {
                T = T,
                B = B,
                N = N,
                horizon = h,
                empty = false
            };

            terrainPoints[pi] = tp;

        }
    }


    public static bool IsLit(in HorizonData hd, Vector3 lightDir, float biasRad = 0.3f*Mathf.Deg2Rad)
    {
        // The light direction is expressed in the T, B, N frame. Its azimuth picks the
        // interpolated horizon, and the point is lit when the light's elevation clears that by
        // more than biasRad (0.3° by default).
        Vector3 L = lightDir.normalized;

        float lx = Vector3.Dot(L, hd.T);
        float ly = Vector3.Dot(L, hd.B);
        float lz = Vector3.Dot(L, hd.N);

        float phi = Mathf.Atan2(ly, lx);                       // азимут света в tangent-space
        float elevL = Mathf.Atan2(lz, Mathf.Sqrt(lx * lx + ly * ly));

        float ehor = SampleHorizon(hd.horizon, phi);
        return elevL > ehor + biasRad; // освещён, если выше порога
    }

    // Мягкая оценка: 1 — полностью освещён, 0 — полностью во тьме (как PCF по азимуту)
    public static float SoftVisibility(in HorizonData hd, Vector3 lightDir, int pcfRadius = 1)
    {
        // Returns the fraction of 2 × pcfRadius + 1 horizon samples around the light azimuth that
        // the light clears; with radius 1 the result is 0, 1/3, 2/3 or 1. No bias is added, unlike
        // IsLit.
        Vector3 L = lightDir.normalized;

        float lx = Vector3.Dot(L, hd.T);
        float ly = Vector3.Dot(L, hd.B);
        float lz = Vector3.Dot(L, hd.N);

        float phi = Mathf.Atan2(ly, lx);
        float elevL = Mathf.Atan2(lz, Mathf.Sqrt(lx * lx + ly * ly));

        // азимут → дробный индекс бина
        int n = hd.horizon.Length;
        // Azimuth −π maps to 0 and π maps to n; Mod wraps n back to bin 0.
        float t = (phi + Mathf.PI) / (2f * Mathf.PI) * n; // [0..n)
        int i0 = Mathf.FloorToInt(t);
        float frac = t - i0;

        float lit = 0f;
        int cnt = 0;
        for (int k = -pcfRadius; k <= pcfRadius; k++)
        {
            // Every sample uses the same frac, so the window slides by whole bins around the light
            // azimuth.
            int a = Mod(i0 + k, n);
            int b = Mod(a + 1, n);
            float e = Mathf.Lerp(hd.horizon[a], hd.horizon[b], frac);
            lit += (elevL > e) ? 1f : 0f;
            cnt++;
        }
        return lit / Mathf.Max(1, cnt);
    }

    // Строит правый ортобазис в плоскости нормали: T ⟂ B, T,N,B — ортонормированы.
    private static void BuildTangentBasis(in Vector3 n, out Vector3 t, out Vector3 b)
    {
        // опорный вектор, не параллельный n
        Vector3 up = Mathf.Abs(n.y) < 0.9f ? Vector3.up : Vector3.right;
        // Same idea as ComputeTangentPlane, but the helper axis switches when |n.y| ≥ 0.9. For a
        // unit n, n × t is already unit length, so b needs no normalizing.
        t = Vector3.Normalize(Vector3.Cross(n, up));
        b = Vector3.Cross(n, t);
    }

    // Угол азимута [-π..π] → индекс бина [0..bins)
    private static int PhiToBin(float phi, int bins)
    {
        // Example with 24 bins: phi 0 gives u = 12 and bin 12; phi π gives 24, which wraps to 0.
        // Each bin spans 15°.
        float u = (phi + Mathf.PI) / (2f * Mathf.PI) * bins;
        return Mod(Mathf.FloorToInt(u), bins);
    }

    private static float SampleHorizon(float[] h, float phi)
    {
        // Bin i is taken as the value at t = i, interpolating toward bin i + 1, with both indices
        // wrapped.
        int n = h.Length;
        float t = (phi + Mathf.PI) / (2f * Mathf.PI) * n; // [0..n)
        int i0 = Mathf.FloorToInt(t);
        float frac = t - i0;
        int i1 = Mod(i0 + 1, n);
        // линейная интерполяция
        return Mathf.Lerp(h[Mod(i0, n)], h[i1], frac);
    }

    // Циклический MaxFilter (сглаживание «по горизонту»)
    private static void CircularMaxBlur(float[] h)
    {
        int n = h.Length;
        // A temporary array keeps reads from seeing values already widened in this pass; each bin
        // becomes the max of itself and its two neighbours, wrapping around.
        var tmp = new float[n];
        for (int i = 0; i < n; i++)
        {
            float m = h[i];
            m = Mathf.Max(m, h[Mod(i - 1, n)]);
            m = Mathf.Max(m, h[Mod(i + 1, n)]);
            tmp[i] = m;
        }
        System.Array.Copy(tmp, h, n);
    }

    private static void AccumulateMaxWithSpread(float[] h, int centerBin, float value, int spread)
    {
        int n = h.Length;
        // Values are only ever raised, so the order in which samples arrive does not change the
        // result.
        for (int d = -spread; d <= spread; d++)
        {
            int i = Mod(centerBin + d, n);
            h[i] = Mathf.Max(h[i], value);
        }
    }

    private static int Mod(int x, int m)
    {
        // C# % keeps the sign of x, so a negative remainder is shifted up; for example, Mod(−1,
        // 24) = 23.
        int r = x % m;
        return r < 0 ? r + m : r;
    }
    

    // Вычисляет направления по точкам.
    // Вычиляет соответствие между локациями и дорогами
    public void CalcLocConnetions()
    {
        // Refills every location's connectID from the current roads, sorted by direction; a later
        // road change needs another call for connectID to reflect it.
        List<int> connectID = new List<int>();
        // --- вычисляем направления по точкам
        for (int i = 0; i < locations.Count; i++)
        {
            MapLocation loc = locations[i];

            connectID.Clear();

            loc.connectID = GetSortedNeighborLocations(i);

            locations[i] = loc;
        }
    }

    public void SetLocState(int id, int s)
    {
        // Both setters read, change and store back the list item; an out-of-range id makes the
        // List indexer throw.
        MapLocation loc = locations[id];
        loc.state = s;
        locations[id] = loc;
    }

    public void SetLocCompleted(int id, int v)
    {
        MapLocation loc = locations[id];
        loc.completed = v;
        locations[id] = loc;
    }

    // Returns neighbors sorted by direction (directly from existing roads)
    public int[] GetSortedNeighborLocations(int locationIndex)
    {
        // 1. Собираем индексы соседних локаций из существующих дорог
        List<int> neighborIndices = new List<int>();
        // Neighbours come from roads, so a duplicated road lists the same neighbour twice.
        foreach (var road in roads)
        {
            if (road.locationIndex1 == locationIndex)
                neighborIndices.Add(road.locationIndex2);
            else if (road.locationIndex2 == locationIndex)
                neighborIndices.Add(road.locationIndex1);
        }

        if (neighborIndices.Count == 0)
            return new int[0];

        // 2. Берём текущую «базу» — нормаль и касательные плоскости в центре локации
        var baseLoc = this.locations[locationIndex];
        // The location's tangent frame sets the 2D axes: angle 0 lies along tangent1 and π/2 along
        // tangent2.
        Vector3 centerN   = baseLoc.center.normalized;
        Vector3 tangentX  = baseLoc.tangent1.normalized;
        Vector3 tangentY  = baseLoc.tangent2.normalized;
        // (tangentZ = centerN)

        // 3. «Проецируем» соседние центры на тангенциальную плоскость locationIndex,
        //    считаем их локальные углы (phi) и сортируем по возрастанию.
        var sortedList = new List<(int neighborIndex, float angle)>();

        foreach (int nbIndex in neighborIndices)
        {
            if (nbIndex < 0 || nbIndex >= this.locations.Count)
            {
                UnityEngine.Debug.LogWarning($"Invalid neighbor index: {nbIndex}");
                continue;
            }

            var nb = this.locations[nbIndex];
            Vector3 nbCenter = nb.center.normalized;

            // «Проекция» вектора (nbCenter - centerN) на плоскость, перпендикулярную centerN
            Vector3 rawVec = (nbCenter - centerN).normalized;
            // The chord from this centre to the neighbour is flattened onto the tangent plane;
            // only its direction matters, because atan2 ignores length.
            Vector3 localDir = Vector3.ProjectOnPlane(rawVec, centerN);

            // Задаём систему координат относительно tangentX/tangentY/centerN
            // x = dot(localDir, tangentX), y = dot(localDir, tangentY)
            // angle = atan2(y, x)
            float dotX = Vector3.Dot(localDir, tangentX);
            float dotY = Vector3.Dot(localDir, tangentY);
            float phi = Mathf.Atan2(dotY, dotX);

            // Angles are moved into [0, 2π), so sorting starts at tangent1 and runs toward
            // tangent2; for example, a neighbour along −tangent1 gets π.
            if (phi < 0f) phi += 2f * Mathf.PI; // [0, 2π)

            sortedList.Add((nbIndex, phi));
        }

        // Сортируем по углу
        sortedList.Sort((a, b) => a.angle.CompareTo(b.angle));

        // Получаем окончательный массив
        int[] result = new int[sortedList.Count];
        for (int j = 0; j < sortedList.Count; j++)
        {
            result[j] = sortedList[j].neighborIndex;
        }
        return result;
    }


    public void EnableBattleLocation()
    {
        bool anychanges;

        // Spreads access outward. A location with nonzero state that is not a battle, or is a
        // battle with completed ≥ 100, sets every neighbour in its connectID that is at state 0
        // and has a road to state 1. Passes repeat until one changes nothing; each change moves a
        // state from 0 to 1, so the loop ends. It reads connectID, so CalcLocConnetions must have
        // run first.
        do
        {
            anychanges = false;
            for (int i = 0; i < locations.Count; i++)
            {
                if (locations[i].state != 0)
                {
                    if (!locations[i].isBattle || locations[i].completed >= 100)
                    {
                        for (int j = 0; j < locations[i].connectID.Length; j++)
                        {
                            if (locations[locations[i].connectID[j]].state == 0)
                            {
                                // A neighbour listed in connectID but without a road is only
                                // logged and stays at state 0.
                                if (FindRoadByLocID(i, locations[i].connectID[j]) < 0)
                                {
                                    Debug.Log("ERROR: No road between Locations: " + i.ToString() + " and " + locations[i].connectID[j].ToString());
                                }
                                else
                                {
                                    SetLocState(locations[i].connectID[j], 1);
                                    anychanges = true;
                                }
                            }
                        }
                    }
                }
            }
        }
        while (anychanges);
    }

    
    public int SelectNeighborByStickInput(int locationIndex, Vector2 v)
    {
        if (locationIndex < 0 || locationIndex >= locations.Count)
        {
            Debug.LogError($"Invalid location index: {locationIndex}");
            return -1;
        }

        // инверсия input.y для стика!
        Vector2 stickInput = new Vector2(v.x, -v.y);
        int[] neighbors = locations[locationIndex].connectID;

        // A stick shorter than 0.1 (squared length below 0.01) falls in the dead zone and returns
        // -1, as does a location with no connections.
        if (neighbors.Length == 0 || stickInput.sqrMagnitude < 0.01f)
            return -1;

        var baseLoc = locations[locationIndex];
        Vector3 centerN = baseLoc.center.normalized;
        Vector3 tangentX = baseLoc.tangent1.normalized;
        Vector3 tangentY = baseLoc.tangent2.normalized;

        Vector2 stickDir = stickInput.normalized;

        int bestIndex = -1;
        float bestDot = -1f; // максимальный косинус

        for (int i = 0; i < neighbors.Length; i++)
        {
            int neighborIndex = neighbors[i];
            if (neighborIndex < 0 || neighborIndex >= locations.Count)
            {
                Debug.LogWarning($"Invalid neighbor index: {neighborIndex}");
                continue;
            }
            var nb = locations[neighborIndex];
            Vector3 rawVec = (nb.center.normalized - centerN).normalized;
            Vector3 localDir = Vector3.ProjectOnPlane(rawVec, centerN);

            float dotX = Vector3.Dot(localDir, tangentX);
            float dotY = Vector3.Dot(localDir, tangentY);

            float mag = Mathf.Sqrt(dotX * dotX + dotY * dotY);
            if (mag < 1e-6f) continue; // не нормализуем, если вектор почти нулевой

            // Each neighbour's direction in the tangent plane is normalized, so the comparison
            // below is a pure cosine against the stick direction.
            Vector2 neighborDir = new Vector2(dotX / mag, dotY / mag);

            float cosine = Vector2.Dot(neighborDir, stickDir);

            // The highest cosine wins. Since the start value is −1 and the test is strict, a
            // neighbour pointing exactly opposite the stick is never chosen.
            if (cosine > bestDot)
            {
                bestDot = cosine;
                bestIndex = neighborIndex;
            }
        }

        return bestIndex; // -1 если нет валидных
    }

    public Quaternion GetRotationCorrection(int currentIndex, int neighborIndex, Quaternion curQuat, float turnFactor = 0.2f)
    {
        // Получаем позицию текущей локации
        var baseLoc = this.locations[currentIndex];
        // Returns only the incremental rotation, not curQuat combined with it. Example: a forward
        // axis 50° away from the neighbour direction with turnFactor 0.2 gives a 10° turn.
        Vector3 centerN = baseLoc.center.normalized;

        // Локация, куда хотим попасть
        var nb = this.locations[neighborIndex];
        Vector3 nbCenter = nb.center.normalized;

        // Локальная ось «вперёд» для текущей ориентации
        Vector3 i = curQuat * Vector3.forward;

        // Проецируем на текущую «касательную» плоскость:
        Vector3 rawVec = (nbCenter - centerN).normalized;     // Вектор в направлении соседней локации
        // Projecting the target direction off the forward axis leaves its perpendicular part;
        // crossing forward with that part gives an axis that turns forward toward the target.
        Vector3 localDir = Vector3.ProjectOnPlane(rawVec, i)
            .normalized;  // «X-Y-подобное» выравнивание в локальных осях

        // Угол, на который нужно довернуть i, с учётом turnFactor
        float angleRad = Vector3.Angle(i, rawVec) * Mathf.Deg2Rad * turnFactor;

        // Ось, вокруг которой поворачиваемся (перпендикулярная плоскости i и localDir)
        Vector3 rotAxis = Vector3.Cross(i, localDir).normalized;

        // Корректирующий поворот
        Quaternion delta = Quaternion.AngleAxis(angleRad * Mathf.Rad2Deg, rotAxis);

        return delta;
    }

}
