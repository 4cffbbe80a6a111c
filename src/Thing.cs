/*
 * Builds items and draws the hero inventory panel. Thing.CreateThing dispatches on the type to one
 * subclass factory, which sets the subtype and stats and the sprite from cSprites. Blasters,
 * grenades and injectors read their stats from ItemDatabase by a name key, while mechs and pets
 * use fixed values. Most factories also build a PopUpPropPanel listing the item's properties. The
 * inventory is every entry of the global thingList whose ownerHero is null, in list order. The
 * panel shows seven 9-column slots starting at invPanelFirstCol, with the cursor given relative to
 * that window. DrawInvPanel and GetInventoryThingsCount refresh invPanelThingCount, which
 * GetInvSlotByXY then relies on.
 */
using UnityEngine;
using static Globals;
using static Sprite;

using System.Collections.Generic;
using System;

//================================================================================================================================


//================================================================================================================================
// Thing



//================================================================================================================================
// Base class of things



public class Thing
{
    // Types of things
    public const int thngBlaster = 1;
    public const int thngGrenade = 2;
    public const int thngInjector = 3;
    public const int thngMech = 6;
    public const int thngPet = 7;

    /// <summary>
    /// String resource keys; the blaster, grenade and injector factories set descStrRes to their
    /// name key plus "Desc".
    /// </summary>
    public string nameStrRes = "";
    public string descStrRes = "";

    public int type;                // Type of thing

    public int subtype;             // Subtype of the thing

    public Schematic schematic;     // Schematic 

    public Hero ownerHero;          // The owner of the thing

    public Sprite mainSprite;

    /// <summary>
    /// Each factory that sets maxUsesCount also starts curUsesCount and count at that same value.
    /// </summary>
    public int maxUsesCount;        // How many times one can use the thing
    public int curUsesCount;        // How many times left

    public int pingCost;            // How many pings should a hero spend on using this thing

    public bool stackable = false;

    public int count = 0;           // Cartridges count of weapon and count thinges of the type


    /// <summary>
    /// Created when the class is first initialised, so cSprites.cs must already hold these keys by
    /// then.
    /// </summary>
    public static Sprite invPanelSprite = new Sprite(cSprites.cs["InvGridLine1"], 30, 26, -3, true);            // Main sprite of the hero's inventory panel
    public static Sprite cursorSprite = new Sprite(cSprites.cs["InvCursor1"], 39, 26, -3.1f, true);             // Cursor sprite (first col always covers one thing of inventory)
    public static Sprite invPanelLeftSprite = new Sprite(cSprites.cs["ButtonDoubleLeft1"], 39, 26, -3.1f, true); // Page left button sprite
    public static Sprite invPanelRightSprite = new Sprite(cSprites.cs["ButtonDoubleRight1"], 39, 26, -3.1f, true);

    /// <summary>
    /// Cursor slot within the visible window; the thing under it is inventory item invPanelFirstCol
    /// + invPanelCursorCol.
    /// </summary>
    public static int invPanelCursorCol;        // Cursor position in the inventory panel
    public static int invPanelFirstCol;         // Number of cols scrolled out of the panel to the left
    public static int invPanelThingCount;       // Total things in hero inventory

    public PopUpPropPanel popUpPropPanel = null;    // Pop-up proprety panel

    /// <summary>
    /// Filled by the factories: blasters add 0 and 1, grenades 5 and 6, injectors 2 and 3; mechs
    /// and pets add none.
    /// </summary>
    public List<int> actionTypes = new List<int>();


    /// <summary>
    /// Returns null for any type without a case, including the unused values 4 and 5.
    /// </summary>
    public static Thing CreateThing(int tp, int stp)
    {
        switch (tp)
        {
            case thngBlaster:   return ThingBlaster.Create(stp);
            case thngGrenade:   return ThingGrenade.Create(stp);
            case thngInjector:  return ThingInjector.Create(stp);
            case thngMech:      return ThingMech.Create(stp);
            case thngPet :      return ThingPet.Create(stp);
        }

        return null;
    }


    /// <summary>
    /// Sets only the type; each subclass constructor then sets the subtype.
    /// </summary>
    public Thing(int tp)
    {
        type = tp;
    }



    /// <summary>
    /// Accepts y only from the panel sprite's y down to 5 below it, and splits x into 9-wide slots
    /// from the panel's left edge: x = panel x + 20 gives slot 2. A slot is rejected if it is past
    /// the last visible item or beyond the seventh slot. The result depends on the panel position
    /// and invPanelThingCount from the last draw or count.
    /// </summary>
    public static int GetInvSlotByXY(float x, float y) // -1 means "not in a spot"
    {
        if (y > invPanelSprite.y || y < invPanelSprite.y - 5) return -1;

        int slot = Mathf.FloorToInt((x - invPanelSprite.x) / 9);

        if (slot < 0 || slot >= invPanelThingCount - invPanelFirstCol || slot > 6)
        {
            return -1;
        }

        return slot;
    }

    public static int GetInventoryThingsCount()
    {
        // Counts unowned things and stores the result in the shared field as well as returning it.
        invPanelThingCount = 0;
        for (int i = 0; i < thingList.Count; i++)
        {
            if (thingList[i].ownerHero == null)
            {
                invPanelThingCount++;
            }
        }

        return invPanelThingCount;
    }


    /// <summary>
    /// Returns an index into thingList, not an inventory position. With invPanelFirstCol 2 and
    /// invPanelCursorCol 1, it returns the list index of the unowned thing at position 3, counting
    /// from zero.
    /// </summary>
    public static int GetCurrentThingID() // returns -1 if cant find
    {
        int thingsFound = 0;

        for (int i = 0; i < thingList.Count; i++)
        {
            if (thingList[i].ownerHero == null)
            {
                if (thingsFound == invPanelFirstCol + invPanelCursorCol) return i;
                thingsFound++;
            }
        }
        return -1;
    }


    public static void DrawInvPanel(float x, float y, float z, float t, Thing hideThing = null, bool drawPopup = false, bool drawCursor = true)
    {
        // Draws one item centred in its 9-wide slot with a "current/maximum uses" label. The item
        // passed as hideThing is not drawn, but its slot stays occupied.
        void draw_one_thing(Thing th, float x1, float y1)
        {
            if (th == hideThing) return;

            // An item sprite 5 columns wide is placed at x1 + 2.
            th.mainSprite.x = x1 + 0.5f * (9f - th.mainSprite.cs.cols);
            // Lifts shorter sprites into the slot: 3 rows gives ceil(0.5) = 1, so y1 - 1, while 4
            // rows gives 0.
            th.mainSprite.y = y1  - Mathf.Ceil(0.5f * (3 - (th.mainSprite.cs.rows - 1)));
            th.mainSprite.z = z - 1.5f;

            th.mainSprite.Draw(t, null);

            int l = GetDigitsCount(th.curUsesCount);
            int l1 = GetDigitsCount(th.maxUsesCount);
            // The label ends at x1 + 7: for 5/10 the current count sits at x1 + 4, the slash at x1
            // + 5 and the maximum at x1 + 6 to x1 + 7.
            RenderString(th.curUsesCount.ToString(), x1 + 8 - l - l1 - 1, y1 - 4, z - 1.6f, COLOR_CREY_6, true, true, false, false);

            RenderChr('/', x1 + 8 - l1 - 1, y1 - 4, z - 1.6f, COLOR_CREY_1, true, true);

            RenderString(th.maxUsesCount.ToString(), x1 + 8 - l1, y1 - 4, z - 1.6f, COLOR_CREY_4, true, true, false, false);
        }

        // Clear and draw frame
        RenderNextLayer(true, true);

        // Clears a rectangle of 68 by 10, slightly wider than the 66-wide frame drawn over it.
        RenderClearRect(x - 1, y + 3, 68, 10);
        RenderFrame('|', '=', '+', x - 1, y + 3, z + 0.01f, 66, 10, Color.green * 0.05f, false, -1);

        string s = S("btnInventory");
        // Centres the caption around x + 26 and shifts it 6 columns right when no cursor or page
        // buttons are drawn.
        RenderString(s, x + 26 - 0.5f * s.Length + (drawCursor ? 0 : 6) , y + 1.5f, z - 0.1f, reses.captionColor, true, true);

        invPanelSprite.x = x;
        invPanelSprite.y = y;
        invPanelSprite.z = z;
        invPanelSprite.Draw(t);

        // Back layer
        RenderNextLayer(false, true);


        // Cursor and page buttons
        if (drawCursor)
        {
            // Cursor follows the slot offset, 9 columns per slot.
            cursorSprite.x = x + invPanelCursorCol * 9;
            cursorSprite.y = y;
            cursorSprite.z = z - 0.1f;
            cursorSprite.Draw(t);

            invPanelLeftSprite.x = x;
            invPanelLeftSprite.y = y + 2;
            invPanelLeftSprite.z = z - 0.1f;
            invPanelLeftSprite.Draw(t);

            // Page buttons sit at the left edge and 62 columns to the right, 2 rows above the
            // slots.
            invPanelRightSprite.x = x + 62;
            invPanelRightSprite.y = y + 2;
            invPanelRightSprite.z = z - 0.1f;
            invPanelRightSprite.Draw(t);
        }

        Thing thCur = null;

        // Things
        RenderNextLayer(true, true);
        // c counts unowned things seen so far; those with c from invPanelFirstCol up to
        // invPanelFirstCol + 6 are drawn in slot c - invPanelFirstCol.
        int c = 0;
        invPanelThingCount = 0;
        for (int i = 0; i < thingList.Count; i++)
        {
            if (thingList[i].ownerHero == null)
            {
                invPanelThingCount++;
                // The count is raised before this skip, so invPanelThingCount still includes
                // things past the visible window.
                if (c >= 7 + invPanelFirstCol)
                {
                    continue;
                }
                if (c >= invPanelFirstCol)
                {
                    draw_one_thing(thingList[i], x + (c - invPanelFirstCol) * 9, y);
                    // Remembers the thing under the cursor so its pop-up can be placed below.
                    if (c - invPanelFirstCol == invPanelCursorCol)
                    {
                        thCur = thingList[i];
                    }
                }
                c++;
            }
        }

        RenderNextLayer(false, true);

        // The pop-up is drawn only when nothing is hidden, a pop-up was requested, the cursor is
        // on an item and that item has a panel.
        if (hideThing == null && drawPopup && thCur != null && thCur.popUpPropPanel != null)
        {
            // Places the pop-up's left edges one column outside the item sprite's edges and its
            // top 7 rows below the slot row.
            thCur.popUpPropPanel.left = Mathf.CeilToInt(thCur.mainSprite.x)-1;
            thCur.popUpPropPanel.left2 = Mathf.FloorToInt(thCur.mainSprite.x)+thCur.mainSprite.cs.cols + 1;
            thCur.popUpPropPanel.top = y - 7; 
            thCur.popUpPropPanel.Draw(t, false);
        }
    }



}



//================================================================================================================================
// Blaster


public class ThingBlaster : Thing
{
    public const int thngBlasterShort       = 1;
    public const int thngBlasterLine        = 2;
    public const int thngBlasterVintage     = 3;
    public const int thngBlasterCyber       = 4;
    public const int thngBlasterAssault     = 5;
    
    public int attackDamage;
    public int accuracy;
    public int critBonus;
    public int aimFactor;

    public Vector3 lastShot;

    public ThingBlaster(int btp) : base(thngBlaster)
    {
        subtype = btp;
        lastShot = new Vector3(0, 0, 0);
    }

    /// <summary>
    /// Reads every stat from ItemDatabase rows under the name key n and takes the sprite by cN.
    /// </summary>
    public static ThingBlaster Create(int tp) // Blaster generator
    {
        string n = "", cN = "";
        ThingBlaster r = new ThingBlaster(tp);

        switch (tp)
        {
            case thngBlasterShort   : n = "thngBlasterShort"; cN = "ShortBlaster"; break;
            case thngBlasterLine    : n = "thngBlasterLine";  cN = "LineBlaster"; break;
            case thngBlasterVintage : n = "thngBlasterVintage"; cN = "VintageBlaster"; break;
            case thngBlasterCyber: n = "thngBlasterCyber"; cN = "CyberBlaster"; break;
            case thngBlasterAssault: n = "thngBlasterAssault"; cN = "AssaultBlaster"; break;
        }

        r.attackDamage = ItemDatabase.GetInt(n, "DMG");
        r.accuracy = ItemDatabase.GetInt(n, "ACC_WPN");
        r.aimFactor = ItemDatabase.GetInt(n, "AIM_F");
        r.maxUsesCount = ItemDatabase.GetInt(n, "USES");
        // Replaces the zero vector set by the constructor with the LS1 to LS3 values.
        r.lastShot = new Vector3(ItemDatabase.GetInt(n, "LS1"), ItemDatabase.GetInt(n, "LS2"), ItemDatabase.GetInt(n, "LS3"));
        r.pingCost = ItemDatabase.GetInt(n, "PING_COST");
        r.critBonus = ItemDatabase.GetInt(n, "CRIT_BONUS");
        r.curUsesCount = r.maxUsesCount;

        r.popUpPropPanel = new PopUpPropPanel(n);

        r.actionTypes.Add(0);
        r.actionTypes.Add(1);

        r.mainSprite = new Sprite(cSprites.cs[cN], 0, 0, 0, true);

        r.popUpPropPanel.AddProp("propShots", r.maxUsesCount.ToString());
        r.popUpPropPanel.AddProp("propPower", r.attackDamage.ToString(), "HP");
        r.popUpPropPanel.AddProp("propAccuracy", r.accuracy.ToString(), "%");
        r.popUpPropPanel.AddProp("propAiming", r.aimFactor.ToString(), "%");


        // count starts equal to the number of uses.
        r.count = r.maxUsesCount;

        r.descStrRes = n + "Desc";
        return r;
    }
}


//================================================================================================================================
// Grenade


public class ThingGrenade : Thing
{
    public const int thngGrenadeSpears      = 1;
    public const int thngGrenadeShurikens   = 2;
    public const int thngGrenadePlasma      = 3;
    public const int thngGrenadeClaster     = 4;
    public const int thngGrenadeBadaboom    = 5;

    public int attackDamage;
    public int accuracy;

    /// <summary>
    /// Read as integers from RADIUS and RADIUS_2, stored as floats and shown rounded in the pop-up.
    /// </summary>
    public float R1;
    public float R2;
    
    public bool ricochet;
    public bool through;

    public ThingGrenade(int btp) : base(thngGrenade)
    {
        subtype = btp;
    }

    public static ThingGrenade Create(int tp) // Grenade generator
    {
        string n = "", cN = "";
        ThingGrenade r = new ThingGrenade(tp);

        switch (tp)
        {
            // The ricochet and through flags are set here per subtype, not read from the database:
            // only spears pass through and only shurikens ricochet.
            case thngGrenadeSpears:     n = "thngGrenadeSpears";    cN = "Spairs"; 
                                        r.ricochet = false; r.through = true; break;
            case thngGrenadeShurikens:  n = "thngGrenadeShurikens"; cN = "Suriken"; 
                                        r.ricochet = true; r.through = false; break;
            case thngGrenadePlasma:     n = "thngGrenadePlasma";    cN = "PlasmaGrenades"; 
                                        r.ricochet = false; r.through = false; break;
            case thngGrenadeClaster:    n = "thngGrenadeClaster";   cN = "CassetteGrenade"; 
                                        r.ricochet = false; r.through = false; break;
            case thngGrenadeBadaboom:   n = "thngGrenadeBadaboom";  cN = "BadaBoom"; 
                                        r.ricochet = false; r.through = false; break;
        }

        r.attackDamage = ItemDatabase.GetInt(n, "DMG");
        r.accuracy = ItemDatabase.GetInt(n, "ACC_WPN");
        r.maxUsesCount = ItemDatabase.GetInt(n, "USES");
        r.R1 = ItemDatabase.GetInt(n, "RADIUS");
        r.R2 = ItemDatabase.GetInt(n, "RADIUS_2");
        r.pingCost = ItemDatabase.GetInt(n, "PING_COST");
        r.curUsesCount = r.maxUsesCount;

        r.mainSprite = new Sprite(cSprites.cs[cN], 0, 0, 0, true);            

        r.popUpPropPanel = new PopUpPropPanel(n);

        r.actionTypes.Add(5);
        r.actionTypes.Add(6);

        r.popUpPropPanel.AddProp("propThrows", r.maxUsesCount.ToString());
        r.popUpPropPanel.AddProp("propPower", r.attackDamage.ToString(), "HP");
        r.popUpPropPanel.AddProp("propAccuracy", r.accuracy.ToString(), "%");
        r.popUpPropPanel.AddProp("propRadius", Mathf.RoundToInt(r.R1).ToString());
        r.popUpPropPanel.AddProp("propRadius2",  Mathf.RoundToInt(r.R2).ToString());

        r.count = r.maxUsesCount;

        r.descStrRes = n + "Desc";
        return r;
    }
}



//================================================================================================================================
// Injector


public class ThingInjector : Thing
{
    public const int thngInjectorTonic      = 1;
    public const int thngInjectorSteroid    = 2;
    public const int thngInjectorAtomic     = 3;
    public const int thngInjectorRevival    = 4;

    public int restoreHP;
    public bool fullRestoreFlag;

    public ThingInjector(int btp) : base(thngInjector)
    {
        subtype = btp;
    }

    public static ThingInjector Create(int tp) // Injector generator
    {
        string n = "", cN = ""; 
        ThingInjector r = new ThingInjector(tp);

        switch (tp)
        {
            case thngInjectorTonic   : n = "thngInjectorTonic"; cN = "TonikInject"; break;
            case thngInjectorSteroid : n = "thngInjectorSteroid"; cN = "SteroidInjector"; break;
            case thngInjectorAtomic : n = "thngInjectorAtomic"; cN = "AtomicInjector"; break;
            case thngInjectorRevival : n = "thngInjectorRevival"; cN = "RevivalInjector"; break;
        }

        r.maxUsesCount = ItemDatabase.GetInt(n, "USES");
        r.restoreHP = ItemDatabase.GetInt(n, "ADD_HP");
        // Any positive FULL_HP value turns on full restore.
        r.fullRestoreFlag = ItemDatabase.GetInt(n, "FULL_HP") > 0;
        r.pingCost = ItemDatabase.GetInt(n, "PING_COST");

        r.curUsesCount = r.maxUsesCount;

        r.mainSprite = new Sprite(cSprites.cs[cN], 0, 0, 0, true);

        r.count = r.maxUsesCount;

        r.actionTypes.Add(2);
        r.actionTypes.Add(3);

        // Revival injectors list healing as 100 % instead of their restoreHP value.
        switch (tp)
        {
            case thngInjectorTonic:
            case thngInjectorSteroid:
            case thngInjectorAtomic:
                {
                    r.popUpPropPanel = new PopUpPropPanel(n);                    
                    r.popUpPropPanel.AddProp("propCount", r.maxUsesCount.ToString());
                    r.popUpPropPanel.AddProp("propHealing", r.restoreHP.ToString(), "HP");
                    break;
                }
            case thngInjectorRevival:
                {
                    r.popUpPropPanel = new PopUpPropPanel(n);
                    r.popUpPropPanel.AddProp("propCount", r.maxUsesCount.ToString());
                    r.popUpPropPanel.AddProp("propHealing", "100", "%");
                    break;
                }
        }

        r.descStrRes = n + "Desc";

        return r;
    }
}




//================================================================================================================================
// Mech

public class ThingMech : Thing
{
    public const int thngMechFlamethrower   = 1;
    public const int thngMechChatteringHead = 2;
    public const int thngMechColossusHeart  = 3;
    public const int thngMechInductionBoost = 4;

    public int maxHP;
    public int curHP;

    public int attackDamage;

    public ThingMech(int btp) : base(thngMech)
    {
        subtype = btp;
    }

    /// <summary>
    /// Stats are fixed here rather than read from ItemDatabase. Colossus heart, induction boost and
    /// unknown subtypes come back with only type and subtype set, with no sprite and no pop-up.
    /// </summary>
    public static ThingMech Create(int tp) 
    {
        ThingMech r = new ThingMech(tp);

        switch (tp)
        {
            case thngMechFlamethrower:
                {
                    r.maxHP = 100;
                    r.curHP = r.maxHP;
                    r.attackDamage = 30;

                    r.mainSprite = new Sprite(cSprites.cs["Copter1"], 0, 0, 0, true);

                    r.popUpPropPanel = new PopUpPropPanel("thngMechFlamethrower");

                    r.popUpPropPanel.AddProp("propHP", r.maxHP.ToString());
                    r.popUpPropPanel.AddProp("propPower", r.attackDamage.ToString(), "HP");
                    r.popUpPropPanel.AddProp("propSkill", "skillMultiAim", "", true);

                    break;
                }
            case thngMechChatteringHead:
                {
                    r.maxHP = 80;
                    r.curHP = r.maxHP;
                    r.attackDamage = 0;

                    r.mainSprite = new Sprite(cSprites.cs["RobotTalk1"], 0, 0, 0, true);

                    r.popUpPropPanel = new PopUpPropPanel("thngMechChatteringHead");

                    r.popUpPropPanel.AddProp("propHP", r.maxHP.ToString());
                    r.popUpPropPanel.AddProp("propSkill", "skillChatter", "", true);

                    break;
                }
            case thngMechColossusHeart:
                {
                    break;
                }
            case thngMechInductionBoost:
                {
                    break;
                }
        }

        return r;
    }
}


//================================================================================================================================
// Pet

public class ThingPet : Thing
{
    public const int thngPetSparrow = 1;

    public int maxHP;
    public int curHP;

    public int attackDamage;

    public ThingPet(int btp) : base(thngPet)
    {
        subtype = btp;
    }

    /// <summary>
    /// Stats are fixed here; any subtype other than sparrow comes back with only type and subtype
    /// set.
    /// </summary>
    public static ThingPet Create(int tp)
    {
        ThingPet r = new ThingPet(tp);

        switch (tp)
        {
            case thngPetSparrow:
                {
                    r.maxHP = 50;
                    r.curHP = r.maxHP;
                    r.attackDamage = 30;

                    r.mainSprite = new Sprite(cSprites.cs["SparrowFly"], 0, 0, 0, true);

                    r.popUpPropPanel = new PopUpPropPanel("thngPetSparrow");

                    r.popUpPropPanel.AddProp("propHP", r.maxHP.ToString());
                    r.popUpPropPanel.AddProp("propSkill", "skillSaveMaster", "", true);

                    break;
                }
        }

        return r;
    }
}
