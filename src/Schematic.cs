/*
 * Defines a blueprint that names the thing type and subtype it builds, its icons and the resources
 * it needs. The resources needed are loaded by name into resSet, and the amounts collected so far
 * are kept in resSetCur. SetupSchematicsOrder must run before AddToOrder, AddSchematicsRes or
 * DrawPanel, because those index the shared schematicsOrder lists directly. Only categories
 * schBlasters through schShields get a list there. Incoming resources go only to the first
 * schematic of each list, and DrawPanel shows that same head schematic with its completion
 * percentage.
 */
using System.Collections.Generic;
using UnityEngine;
using static Sprite;
using static Thing;
using static Globals;

public class Schematic
{
    public const int schBlasters = 1;
    public const int schGrenades = 2;
    public const int schInjectors = 3;
    public const int schShields = 4;
    public const int schMachines = 5;
    public const int schPets = 6;
    
    /// <summary>
    /// Maps each category constant to its string resource key.
    /// </summary>
    public static Dictionary<int, string> categoryNamesRes = new Dictionary<int, string>() {
        { schBlasters,  "schBlasters" },
        { schGrenades,  "schGrenades" },
        { schInjectors, "schInjectors" },
        { schShields,   "schShields" },
        { schMachines,  "schMachines" },
        { schPets,      "schPets" }
    };

    public int category;        // Type of the schematic
    public int type;
    public int subtype;

    public int heroType;

    /// <summary>
    /// resSet holds the required amount per resource key and resSetCur the collected amount for the
    /// same keys; resMaxCount is the sum of resSet and resCurCount the sum of resSetCur.
    /// </summary>
    public Dictionary<int, int> resSet, resSetCur;
    public int resMaxCount, resCurCount;

    public bool cloneLock;

    public Sprite iconSprite, iconBackSprite;

    public string nameRes;

    public Thing internalThing;

    /// <summary>
    /// Shared by every schematic; each constructor call assigns them again with the same values.
    /// </summary>
    public static Color progressColor;
    public static Color resColor;
    public static Color resOnColor;
    public static Color resSides;

    public CS icoCS;
    public CS icoBackCS;

    //--------------------------------------------------------------------------------

    // Constructor
    public Schematic(int ctgry, int tp, int stp, CS iconCS, CS iconBackCS, string nRes, int heroTpId = -1, bool lockClone = false)
    {
        category = ctgry;
        type = tp;
        subtype = stp;
        heroType = heroTpId;

        cloneLock = lockClone;

        icoCS = iconCS;
        icoBackCS = iconBackCS;

        iconSprite = new Sprite(iconCS, 0f, 0f, 0f, true);
        iconSprite.rotated = true;
        iconSprite.stonedColor = HEX2Color("892ca5");

        if (iconBackCS != null)
        {
            iconBackSprite = new Sprite(iconBackCS, 0f, 0f, 0f, true);
        }
        nameRes = nRes;


        // A thing of this schematic's type and subtype, built once at construction through
        // Thing.CreateThing, which returns null for an unhandled type.
        internalThing = CreateThing();

        resCurCount = 0;
        resMaxCount = 0;
        resSet = reses.LoadResSet(nRes);
        resSetCur = new Dictionary<int, int>();
        // Each required key starts at zero collected, and the requirements are summed: for example
        // {A:3, B:2} gives resMaxCount 5.
        foreach (int key in resSet.Keys)
        {
            resSetCur[key] = 0;
            resMaxCount += resSet[key];
        }

        progressColor = HEX2Color("9e758f") * 0.6f;
        resColor = HEX2Color("501a68");
        resOnColor = COLOR_CREY_C;
        resSides = HEX2Color("142d3f");
    }


    /// <summary>
    /// Moves the icon and its optional back sprite together so they stay stacked on the same spot.
    /// </summary>
    public void SetIconPos(float x, float y, float z)
    {
        iconSprite.x = x;
        iconSprite.y = y;
        iconSprite.z = z;
        if (iconBackSprite != null)
        {
            iconBackSprite.x = x;
            iconBackSprite.y = y;
            iconBackSprite.z = z;
        }
    }


    public Thing CreateThing()
    {
        return Thing.CreateThing(type, subtype);
    }


    public static void SetupSchematicsOrder()
    {
        // Machines and pets get no list, so AddToOrder filters those categories out.
        for (int i = schBlasters; i <= schShields; i++)
        {
            schematicsOrder[i] = new List<Schematic>();
        }
    }

    public static void AddToOrder(Schematic sch)
    {
        // Any other category is skipped silently instead of indexing a list that does not exist.
        if (sch.category >= schBlasters && sch.category <= schShields)
        {
            schematicsOrder[sch.category].Add(sch);
        }
    }


    /// <summary>
    /// For each resource key in s, collects the head schematic of each category list that still
    /// tracks that key. It splits the amount with DistributeNumber into one share per collected
    /// schematic, in category order, and adds each share, capped at that schematic's requirement.
    /// </summary>
    public static void AddSchematicsRes(Dictionary<int, int> s)
    {
        int[] v;
        List<Schematic> l = new List<Schematic>();

        foreach (int key in s.Keys)
        {
            l.Clear();

            for (int i = schBlasters; i <= schShields; i++)
            {
                if (schematicsOrder[i].Count > 0 && schematicsOrder[i][0].resSetCur.ContainsKey(key))
                {
                    l.Add(schematicsOrder[i][0]);
                }
            }

            // No head schematic uses this resource, so its whole amount is dropped.
            if (l.Count == 0) continue;

            v = DistributeNumber(s[key], l.Count);

            for (int i = 0; i < l.Count; i++)
            {
                l[i].resSetCur[key] += v[i];

                // Surplus above the requirement is discarded, not handed to another schematic.
                if (l[i].resSetCur[key] > l[i].resSet[key])
                {
                    l[i].resSetCur[key] = l[i].resSet[key];
                }
            }
            // Totals are rebuilt by summing rather than by adding the shares, because clamping may
            // have thrown part of a share away.
            for (int i = 0; i < l.Count; i++)
            {
                l[i].resCurCount = 0;
                foreach (int key2 in l[i].resSetCur.Keys)
                {
                    l[i].resCurCount += l[i].resSetCur[key2];
                }
            }
        }
    }


    /// <summary>
    /// Draws one 8-column cell per non-empty category, left to right from x; empty categories take
    /// no space.
    /// </summary>
    public static void DrawPanel(float x, float y, float t, bool drawRes = false)
    {
        Sprite s;
        Schematic sch;
        int a;

        float drawX = x;

        for (int i = schBlasters; i <= schShields; i++)
        {
            if (schematicsOrder[i].Count == 0) continue;

            RenderClearRect(drawX, y, 8, 4);

            sch = schematicsOrder[i][0];
            s = schematicsOrder[i][0].iconSprite;

            // Centres the icon in the cell: an icon 5 columns wide gets x = drawX + 3 - 2 = drawX
            // + 1.
            s.x = drawX + 3 - 0.5f * (s.cs.cols - 1);
            s.y = y - 2 + 0.5f * (s.cs.rows - 1);

            s.Draw(t, null, 0.8f);

            // Percentage is floored, so 3 of 8 collected shows 37.
            a = Mathf.FloorToInt(100f * sch.resCurCount / sch.resMaxCount);
            // The number starts at drawX + 4 minus its digit count, so it ends just before the '%'
            // at drawX + 4.
            RenderString(a.ToString(), drawX + 4 - GetDigitsCount(a), y - 4,    -3, progressColor, false, true);

            RenderChr('=', drawX,     y - 4, -3, progressColor * 0.11f, false, true);
            // Fills the columns left of the number with 3 minus the digit count dashes, so the row
            // keeps its width.
            RenderChr('-', drawX + 1, y - 4, -3, progressColor * 0.11f, 3-GetDigitsCount(a), false, true);
            RenderChr('%', drawX + 4, y - 4, -3, progressColor * 0.5f, false, true);
            RenderChr('-', drawX + 5, y - 4, -3, progressColor * 0.11f, false, true);
            RenderChr('=', drawX + 6, y - 4, -3, progressColor * 0.11f, false, true);
            RenderChr('+', drawX + 7, y - 4, -3, progressColor * 0.11f, false, true);

            RenderString(":::", drawX + 7, y - 1,    -3, progressColor * 0.11f, false, true, false, true);

            RenderString("=--=--=+", drawX, y, -3, progressColor * 0.11f, false, true);

            drawX += 8;
        }
    }
}
