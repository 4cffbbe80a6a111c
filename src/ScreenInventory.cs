/*
 * Draws and drives an inventory screen with two cursor zones. Zone 0 is a schematic print-order
 * grid of up to 5 columns by 4 rows, read from Globals.schematicsOrder. Zone 1 is a scrollable
 * 3-by-4 window into Globals.thingList. DrawScreen runs each frame: it records which schematic or
 * thing is under the cursor, and it enables and places the two reorder buttons. It also shows a
 * property pop-up once propPopTime is more than a second old. Clicks, arrows, keys and buttons
 * move the cursor, scroll the window or swap schematics, and every one of them resets propPopTime
 * so any pop-up waits again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class ScreenInventory : TextScreen
{
    public Sprite invGridSprite;
    public Sprite schGridSprite;
    public Sprite cursorInvSprite;
    public Sprite cursorSchSprite;

    public Color colorHeroFrame;
    public Color colorCategories;
    public Color colorTitle;

    /// <summary>
    /// Slot pitch is 9 columns by 5 rows; ClickScreen also uses this pitch to map clicks on the
    /// schematic grid, so the two grids must keep the same cell size.
    /// </summary>
    public float invSlotsLeft = 22;
    public float invSlotsTop = 19;
    public float invSlotsW = 9;
    public float invSlotsH = 5;

    public int invHeroSlotCount = 0;
    public int invSlotCols = 3;
    public int invSlotRows = 4;
    /// <summary>
    /// Index in Globals.thingList of the item drawn in the top-left slot; it moves in steps of one
    /// row (3 items) and never goes below 0.
    /// </summary>
    public int invStartThingID = 0;
    /// <summary>
    /// Recounted on every draw as the number of slots actually filled, so it is at most 12.
    /// </summary>
    public int invMainCount = 0;

    public float invHeroSlotsLeft = 68;
    public float invHeroSlotsTop = 14;

    public int cursorCol = 0;
    public int cursorRow = 0;
    /// <summary>
    /// 0 selects the schematic grid and 1 selects the inventory grid; cursorCol and cursorRow are
    /// read against whichever zone is active.
    /// </summary>
    public int cursorZone = 0;

    /// <summary>
    /// Cleared and refilled on every DrawScreen pass, so it only reflects the cursor as of the last
    /// frame drawn.
    /// </summary>
    public Thing thungUnderCursor = null;
    public Schematic schUnderCursor = null;
    /// <summary>
    /// Time of the last input; pop-ups appear only when the frame time is at least 1 second past
    /// it.
    /// </summary>
    public float propPopTime = 0;

    public int fromWhatScreenID = 2;

	public Button schLeftButton;
    public Button schRightButton;
    /// <summary>
    /// The cursor cell for which the reorder buttons were last placed; -1 forces DrawScreen to
    /// enable and place them again.
    /// </summary>
    public int schButtonCol = -1;
    public int schButtonRow = -1;
    public int schButtonZone = -1;
    /// <summary>
    /// Cleared at the start of the schematic part of each draw and set by the order handlers, so
    /// ClickScreen can tell that a click went to an order button.
    /// </summary>
    public bool orderButtonPressed = false;

    /// <summary>
    /// These keep the hint sound to one play each time a pop-up or its resource list appears; they
    /// are cleared when it goes away.
    /// </summary>
    public bool hintShown1 = false;
    public bool hintShown2 = false;

    public ScreenInventory() : base(12)
    {
        backEffect = new BackEffect(3, "-:-:-:*+g&@W");
        colorHeroFrame = Globals.HEX2Color("000512");
        colorCategories = Globals.HEX2Color("ff3300");
        colorTitle = Globals.HEX2Color("0427bd") * 1.1f;

        buttons.Add(new Button(1, "btnBack", 2, 28, 0, 5, 3, 2, 4, PushBack, Key.Escape, 0, true, "Esc#202020;(#808080;X#202020;)", false, true));
        buttons.Add(new Button(1, "btnPrint", 2, 2, 0, 5, 3, 2, 4, PushPrint, Key.P, 0, true, "P", false, true));

        buttons.Add(new Button(Globals.cSprites.cs["ButtonDoubleLeft1"], 25, 26, 0, PushPetsLeft, Key.Home));
        buttons.Add(new Button(Globals.cSprites.cs["ButtonDoubleRight1"], 91, 26, 0, PushPetsRight, Key.End));
        buttons.Add(new Button(Globals.cSprites.cs["ButtonPgUp1"], 63, 19, 0, PushInvUp, Key.Insert));
        buttons.Add(new Button(Globals.cSprites.cs["ButtonPgDown1"], 63, 2, 0, PushInvDown, Key.Delete));

        // Kept in fields as well as in buttons so DrawScreen can toggle them and move them next to
        // the schematic cursor.
        schLeftButton = new Button(Globals.cSprites.cs["InvOrderLeft"], 63, 19, 0, PushOrderLeft, Key.PageUp);
        schRightButton = new Button(Globals.cSprites.cs["InvOrderRight"], 63, 2, 0, PushOrderRight, Key.PageDown);

        buttons.Add(schLeftButton);
        buttons.Add(schRightButton);


        schLeftButton.enabled = false;
        schRightButton.enabled = false;

        schGridSprite = new Sprite(Globals.cSprites.cs["SchGridLines1"], 14, 20, 5, true);
        invGridSprite = new Sprite(Globals.cSprites.cs["InvGrid1"], 66, 20, 5, true);
        cursorInvSprite = new Sprite(Globals.cSprites.cs["InvCursor2"], 30, 15, 5, true);
        cursorSchSprite = new Sprite(Globals.cSprites.cs["InvCursor3"], 30, 15, 5, true);

        // The grid sprite's position replaces the field defaults, so the inventory slots line up
        // with the drawn grid.
        invSlotsLeft = invGridSprite.x;
        invSlotsTop = invGridSprite.y;

        fromWhatScreenID = 2;
    }

    public void PushBack(Button btn)
    {
        propPopTime = Globals.frameStartTime;
        Globals.ChangeToScreen(fromWhatScreenID);
    }

    public void PushPrint(Button btn)
    {
        propPopTime = Globals.frameStartTime;
		Globals.ChangeToScreen(13);
	}

    public void PushPetsLeft(Button btn)
    {
        Debug.Log("PushPetsLeft!");
        propPopTime = Globals.frameStartTime;
    }

    public void PushPetsRight(Button btn)
    {
        Debug.Log("PushPetsRight!");
        propPopTime = Globals.frameStartTime;
    }

    public void PushInvUp(Button btn)
    {
        // Scrolling back one row moves the cursor down one row (up to row 3), so it stays on the
        // same item; when the start is clamped at 0 the cursor stays put.
        invStartThingID -= invSlotCols;
        if (invStartThingID < 0)
        {
            invStartThingID = 0;
        }
        else
        {
            if (cursorRow < 3) cursorRow++;
        }

        propPopTime = Globals.frameStartTime;
    }

    public void PushInvDown(Button btn)
    {
        // Scrolling happens only while items remain past the last slot shown. With 3 by 4 and 16
        // items, start 0 gives 12 < 16, so it scrolls to 3. If there were only 10 items, 12 < 10
        // fails, so it does not scroll.
        if (invStartThingID + (invSlotCols * invSlotRows) < Globals.thingList.Count)
        {
            invStartThingID += invSlotCols;
            // The cursor moves up a row to follow the item it was on, stopping at row 0.
            if (cursorRow > 0) cursorRow--;
        }

        propPopTime = Globals.frameStartTime;
    }

    public void PushOrderLeft(Button btn)
    {
        // Rows map to dictionary keys 1 to 4, so cursor row 0 is key 1. This swap needs cursorCol
        // >= 1, which DrawScreen ensures by disabling the left button at column 0.
        List<Schematic> lsh = Globals.schematicsOrder[cursorRow + 1];

        Schematic sh = lsh[cursorCol];
        lsh[cursorCol] = lsh[cursorCol - 1];
        lsh[cursorCol - 1] = sh;
        // The cursor moves with the schematic, so repeated presses keep carrying the same one
        // leftward.
        cursorCol--;

        orderButtonPressed = true;

        Globals.sounds.Play("order_change");
    }

    public void PushOrderRight(Button btn)
    {
        // Needs cursorCol below the row's last index; DrawScreen disables the right button on the
        // last column, and PageNextPressScreen checks that flag.
        List<Schematic> lsh = Globals.schematicsOrder[cursorRow + 1];

        Schematic sh = lsh[cursorCol];
        lsh[cursorCol] = lsh[cursorCol + 1];
        lsh[cursorCol + 1] = sh;
        cursorCol++;

        orderButtonPressed = true;

        Globals.sounds.Play("order_change");
    }

    public void SetupCursorByHero()
    {
    }

    public override void DrawScreen(float t, float dt)
    {
        DrawBackEffect(t, dt);

        // Draws one item in a 9-by-5 slot: the sprite is centred across the slot, and the uses
        // text "cur/max" is right-aligned to x1+9. For example, with digit counts of 1 and 2, the
        // current count starts at x1+5, the slash sits at x1+6 and the maximum at x1+7.
        void draw_one_thing(Thing th, float x1, float y1)
        {
            // A sprite 5 columns wide is placed at x1+0.5+0.5*(9-5) = x1+2.5.
            th.mainSprite.x = x1 + 0.5f + 0.5f * (invSlotsW - th.mainSprite.cs.cols);
            th.mainSprite.y = y1 - Mathf.Ceil(0.5f * (invSlotsH - 1 - th.mainSprite.cs.rows));
            th.mainSprite.z = -4;

            th.mainSprite.Draw(t);

            int cused = Globals.GetDigitsCount(th.curUsesCount);
            int cmax = Globals.GetDigitsCount(th.maxUsesCount);
            Globals.RenderString(th.curUsesCount.ToString(), x1 + 9 - cused - cmax - 1, y1 - 4, -4.6f, Globals.COLOR_CREY_3);
            Globals.RenderChr(Globals.CHR_SLASH, x1 + 9 - cmax - 1, y1 - 4, -4.6f, Globals.COLOR_CREY_1 * 0.6f);
            Globals.RenderString(th.maxUsesCount.ToString(), x1 + 9 - cmax, y1 - 4, -4.6f, Globals.COLOR_CREY_3);

        }

        Globals.RenderNextLayer(true);

        invGridSprite.Draw(t);
        schGridSprite.Draw(t);

        string s;

        // Row for the pet strip; the HP line sits 5 rows below it.
        int top = 28;

        s = Globals.S("btnInventory");
        Globals.RenderString(s, 94 - s.Length, 21, 0, Globals.reses.captionColor);

        s = Globals.S("lblMeshPet");
        Globals.RenderString(s, 29, top + 1, 0, Globals.reses.captionColor);

        s = Globals.S("lblSchematics");
        Globals.RenderString(s, 60 - s.Length, 21, 0, Globals.reses.captionColor);

        s = Globals.S("lblPrintOrder");
        Globals.RenderStringCR(s, 1, 24, 0, colorTitle, 24);


        s = Globals.S("schBlasters");
        Globals.RenderString(s, 13 - s.Length, 19, 0, colorCategories);
        s = Globals.S("schGrenades");
        Globals.RenderString(s, 13 - s.Length, 14, 0, colorCategories);
        s = Globals.S("schInjectors");
        Globals.RenderString(s, 13 - s.Length, 9, 0, colorCategories);
        s = Globals.S("schShields");
        Globals.RenderString(s, 13 - s.Length, 4, 0, colorCategories);

        float x1, y1;
        float xx = 30;

        Sprite sp;

        // Pets are laid out left to right, and each one advances xx by its icon width plus 8. A
        // separator is drawn after every pet except the last.
        for (int i = 0; i < Globals.petsMeshesSubList.Count; i++)
        {
            // Type 2 pets get a hard-coded label pair above their icon.
            if (Globals.petsMeshesSubList[i].type == 2)
            {
                Globals.RenderString("Master", xx - 3, top, 0, colorHeroFrame * 3);
                Globals.RenderString(":", xx + 3, top, 0, colorHeroFrame * 1.1f);
                Globals.RenderString("Rowan", xx + 4, top, 0, Globals.COLOR_CREY_3);
            }

            sp = Globals.petsMeshesSubList[i].iconSprite;
            sp.x = xx;
            sp.y = Mathf.Floor(top - 2 + 0.5f * sp.cs.rows) + Globals.petsMeshesSubList[i].iconDY;
            sp.Draw(t);
            xx += sp.cs.cols + 8;

            if (i < Globals.petsMeshesSubList.Count - 1)
            {
                Globals.RenderString("||||||||", xx - 4, top + 1, 0, colorHeroFrame * 0.5f, false, true, false, true);
            }

            Globals.RenderString("HP", xx - 6, top - 5, 0, Globals.COLOR_CREY_2);
            float dx = 0;
            // The HP readout shifts left by 2 per extra digit of maxHP; for maxHP 250, dx is 4 and
            // DrawHP starts at xx-11.
            if (Globals.petsMeshesSubList[i].maxHP < 10) dx = 0;
            else if (Globals.petsMeshesSubList[i].maxHP < 100) dx = 2;
            else if (Globals.petsMeshesSubList[i].maxHP < 1000) dx = 4;
            else dx = 6;
            Globals.DrawHP(xx - 7 - dx, top - 6, 0, Globals.petsMeshesSubList[i].curHP, Globals.petsMeshesSubList[i].maxHP);
        }

        // With no pets, three empty placeholder frames are drawn 20 columns apart.
        if (Globals.petsMeshesSubList.Count == 0)
        {
            for (int i = 0; i < 3; i++)
            {
                Globals.RenderFrame('#', '#', 'X', 33 + i * 20, top - 1, -5, 13, 5, Globals.COLOR_CREY_1 * 0.3f, false);

            }
        }

        Schematic schl;

        schUnderCursor = null;
        orderButtonPressed = false;


        Globals.RenderNextLayer(true);
        int yi = 0;

        // Rows are drawn in the dictionary's enumeration order, with yi counting rows from 0. The
        // cursor test compares against key k, so the match assumes keys 1 to 4 line up with that
        // order.
        foreach (int k in Globals.schematicsOrder.Keys)
        {
            for (int i = 0; i < Globals.schematicsOrder[k].Count; i++)
            {
                sp = Globals.schematicsOrder[k][i].iconSprite;
                sp.x = schGridSprite.x + 4.5f + i * 9 - 0.5f * (sp.cs.cols - 1);
                sp.y = schGridSprite.y - 2 - yi * 5 + 0.5f * (sp.cs.rows - 1);
                sp.Draw(t, null, 0.8f);

                if (cursorRow + 1 == k && cursorCol == i)
                {
                    schUnderCursor = Globals.schematicsOrder[k][i];
                }
            }

            yi++;
        }

        // The reorder buttons are rebuilt only when the cursor cell changes. On an empty cell
        // (column past the row's length) or in zone 1, both buttons are disabled and the cache is
        // reset.
        if (cursorZone == 0)
        {
            cursorSchSprite.x = schGridSprite.x + cursorCol * 9;
            cursorSchSprite.y = schGridSprite.y - cursorRow * 5;
            cursorSchSprite.Draw(t);

            if (cursorCol < Globals.schematicsOrder[cursorRow + 1].Count)
            {
                if (schButtonCol != cursorCol || schButtonRow != cursorRow || schButtonZone != cursorZone)
                {
                    schButtonCol = cursorCol; schButtonRow = cursorRow; schButtonZone = cursorZone;
                    schLeftButton.enabled = cursorCol != 0;
                    // Right is disabled on the row's last schematic; with a single schematic, both
                    // buttons end up disabled.
                    schRightButton.enabled = (cursorCol == (Globals.schematicsOrder[cursorRow + 1].Count - 1)) ? false : true;
                    schLeftButton.SetPos(cursorSchSprite.x - 5, cursorSchSprite.y - 3, -5);
                    schRightButton.SetPos(cursorSchSprite.x + 4 + 5, cursorSchSprite.y - 3, -5);
                }
            }
            else
            {
                schLeftButton.enabled = false;
                schRightButton.enabled = false;
                schButtonCol = schButtonRow = schButtonZone = -1;
            }
        }
        else
        {
            schLeftButton.enabled = false;
            schRightButton.enabled = false;
            schButtonCol = schButtonRow = schButtonZone = -1;
        }

        Globals.RenderNextLayer(true);
        yi = 0;

        foreach (int k in Globals.schematicsOrder.Keys)
        {
            for (int i = 0; i < Globals.schematicsOrder[k].Count; i++)
            {
                schl = Globals.schematicsOrder[k][i];
                // Fill ratio shown as a whole percentage. For example, 3 of 6 gives xs 0.5, which
                // draws "50" with brightness 0.2+0.4 = 0.6 of colorCategories, followed by a dim
                // percent sign.
                float xs = schl.resCurCount / (float)schl.resMaxCount;
                Color col = colorCategories * (0.2f + xs * 0.8f);
                s = Mathf.FloorToInt(xs * 100).ToString();
                Globals.RenderString(s, schGridSprite.x + 1 + i * 9, schGridSprite.y - yi * 5, -5, col);
                Globals.RenderChr(Globals.CHR_PERCENT, schGridSprite.x + 1 + i * 9 + s.Length, schGridSprite.y - yi * 5, -5, colorCategories * 0.2f);
            }

            yi++;
        }

        Globals.RenderNextLayer(true);
        // This loop leaves j at the smaller of invStartThingID and the item count, so the slot
        // loop starts at the first visible item or draws nothing.
        int j = 0;
        for (j = 0; j < Globals.thingList.Count; j++)
        {
            if (j >= invStartThingID) break;
        }

        thungUnderCursor = null;
        invMainCount = 0;
        for (int i = 0; i < invSlotRows; i++)
        {
            for (int m = 0; m < invSlotCols; m++)
            {
                // Slots past the end of the list stay empty, so near the end of the list the
                // cursor can sit on a slot with no item and thungUnderCursor stays null.
                if (j < Globals.thingList.Count)
                {
                    xx = invSlotsLeft + m * invSlotsW;
                    y1 = invSlotsTop - i * invSlotsH;
                    draw_one_thing(Globals.thingList[j], xx, y1);
                    if (cursorZone == 1 && i == cursorRow && m == cursorCol) thungUnderCursor = Globals.thingList[j];
                    invMainCount++;
                    j++;
                }
            }
        }

        Globals.RenderNextLayer(true);

        if (cursorZone == 1)
        {
            cursorInvSprite.x = invGridSprite.x + cursorCol * 9;
            cursorInvSprite.y = invGridSprite.y - cursorRow * 5;
            cursorInvSprite.Draw(t);
        }

        Globals.RenderNextLayer(true);
        // This second pass walks the same visible items again to draw owner labels and their frame
        // marks over the items and the cursor.
        j = 0;
        for (j = 0; j < Globals.thingList.Count; j++)
        {
            if (j >= invStartThingID) break;
        }

        for (int i = 0; i < invSlotRows; i++)
        {
            for (int m = 0; m < invSlotCols; m++)
            {
                if (j < Globals.thingList.Count)
                {
                    xx = invSlotsLeft + m * invSlotsW;
                    y1 = invSlotsTop - i * invSlotsH;
                    if (Globals.thingList[j].ownerHero != null)
                    {
                        s = Globals.S(Globals.thingList[j].ownerHero.nameResID);
                        Globals.RenderString(s, xx + 1, y1, -4, colorCategories * 0.45f);
                        Globals.RenderString("::::", xx, y1 - 1, -4, colorCategories * 0.35f, false, true, false, true);
                        Globals.RenderString("::::", xx + 9, y1 - 1, -4, colorCategories * 0.35f, false, true, false, true);
                        Globals.RenderString("........", xx + 1, y1 - 5, -4, colorCategories * 0.35f, false, true, false, false);
                    }

                    j++;
                }
            }
        }

        Globals.RenderNextLayer(true);
        Globals.RenderNextLayer(true, false);

        DrawLabels(t, dt);

        Globals.RenderNextLayer(true, false);

        DrawFrames(t, dt);
        DrawButtons(t, dt);

        // The pop-up waits 1 second after the last input. For a schematic, the resource list
        // follows at 1.2 seconds, with one line per key of resSetCur showing the current amount
        // over the amount in resSet.
        if (cursorZone == 0)
        {
            if (schUnderCursor != null && schUnderCursor.internalThing.popUpPropPanel != null && t >= propPopTime + 1)
            {
                PopUpPropPanel p = schUnderCursor.internalThing.popUpPropPanel;

                // left and left2 give the panel a column just right of the icon and one just left
                // of it.
                p.left = Mathf.CeilToInt(schUnderCursor.iconSprite.x) + schUnderCursor.iconSprite.cs.cols + 1;
                p.left2 = Mathf.FloorToInt(schUnderCursor.iconSprite.x) - 1;
                p.top = schUnderCursor.iconSprite.y + 6;

                p.Draw(t, false);

                if (!hintShown1)
                {
                    Globals.sounds.Play("hint_on");
                    hintShown1 = true;
                }

                if (t >= propPopTime + 1.2f)
                {
                    x1 = p.x + p.ww + 1;
                    y1 = p.top - 2;
                    Globals.RenderString("==========.", x1 - 1, y1 + 1, -4.5f, PopUpPropPanel.frameColor, false, true, false, false);

                    j = 0;

                    if (!hintShown2)
                    {
                        Globals.sounds.Play("hint_on");
                        hintShown2 = true;
                    }

                    foreach (int sh in schUnderCursor.resSetCur.Keys)
                    {
                        // Each resource line is cleared first, so it draws on top of whatever lies
                        // under it.
                        Globals.RenderClearRect(x1 - 1, y1 - j, 10, 1);
                        Globals.RenderString(Globals.reses.resesIconStr[sh], x1, y1 - j, -5, Schematic.resColor);
                        Globals.RenderFormatInt(schUnderCursor.resSetCur[sh], 3, '-', x1 + 3, y1 - j, -5, Globals.COLOR_CREY_1 * 0.5f, Globals.COLOR_CREY_3);
                        Globals.RenderChr(Globals.CHR_SLASH, x1 + 6, y1 - j, -5, Globals.COLOR_CREY_1);
                        Globals.RenderString(schUnderCursor.resSet[sh].ToString(), x1 + 7, y1 - j, -5, Globals.COLOR_CREY_8);
                        Globals.RenderChr('|', x1 + 9, y1 - j, -5, PopUpPropPanel.frameColor);

                        j++;
                    }

                    Globals.RenderString("=========='", x1 - 1, y1 - j, -4.5f, PopUpPropPanel.frameColor, false, true, false, false);
                }
                else
                {
                    hintShown2 = false;
                }
            }
            else
            {
                hintShown1 = false;
            }
        }
        else if (cursorZone == 1)
        {
            // The inventory zone shows only the item's own panel, anchored to its sprite's
            // position.
            if (thungUnderCursor != null && thungUnderCursor.popUpPropPanel != null && t >= propPopTime + 1)
            {
                if (!hintShown1)
                {
                    Globals.sounds.Play("hint_on");
                    hintShown1 = true;
                }

                PopUpPropPanel p = thungUnderCursor.popUpPropPanel;

                p.left = Mathf.CeilToInt(thungUnderCursor.mainSprite.x) + thungUnderCursor.mainSprite.cs.cols + 1;
                p.left2 = Mathf.FloorToInt(thungUnderCursor.mainSprite.x) - 1;
                p.top = thungUnderCursor.mainSprite.y + 2;

                p.Draw(t, false);
            }
            else
            {
                hintShown1 = false;
            }
        }

    }

    public override void ClickScreen(float x, float y)
    {
        // Every click resets the pop-up delay and clears the button cache, so the order buttons
        // are placed again on the next draw.
        propPopTime = Globals.frameStartTime;
        Globals.sounds.Play("counter");
        schButtonCol = schButtonRow = schButtonZone = -1;
        // Maps the click onto the schematic grid using the slot pitch. For example, a click 20
        // columns right of the grid and 6 rows below its top gives xi = floor(20/9) = 2 and yi =
        // floor(7/5) = 1.
        int xi = Mathf.FloorToInt((x - schGridSprite.x) / invSlotsW);
        int yi = Mathf.FloorToInt((schGridSprite.y - y + 1) / invSlotsH);

        // When an order button press has set orderButtonPressed since the last draw, a click on
        // the schematic grid leaves the cursor alone. The click then falls through to the
        // inventory test.
        if (xi >= 0 && yi >= 0 && xi < 5 && yi < 4 /* because of cols count and rows count */ && !orderButtonPressed)
        {
            cursorZone = 0;
            cursorCol = xi;
            cursorRow = yi;
        }
        else
        {
            xi = Mathf.FloorToInt((x - invSlotsLeft) / invSlotsW);
            yi = Mathf.FloorToInt((invSlotsTop - y + 1) / invSlotsH);
            if (xi >= 0 && yi >= 0 && xi < 3 && yi < 4)
            {
                cursorZone = 1;
                cursorCol = xi;
                cursorRow = yi;
            }
        }
    }

    public override void MouseMoveScreen(float x, float y)
    {
    }

    public override void ClickRightScreen(float x, float y, bool down)
    {
        propPopTime = Globals.frameStartTime;
    }

    public override void KeyPressScreen()
    {
        propPopTime = Globals.frameStartTime;

        // W, A, S and D act as arrows only when the screen's button cursor is not active.
        if (!hasButtonsCursor)
        {
            if (Keyboard.current[Key.W].isPressed) ArrowPressScreen(Globals.ARROW_UP);
            if (Keyboard.current[Key.A].isPressed) ArrowPressScreen(Globals.ARROW_LEFT);
            if (Keyboard.current[Key.S].isPressed) ArrowPressScreen(Globals.ARROW_DOWN);
            if (Keyboard.current[Key.D].isPressed) ArrowPressScreen(Globals.ARROW_RIGHT);
        }
    }

    public override void CtrlPressScreen(Key key)
    {
    }

    public override void FirePressScreen()
    {
        propPopTime = Globals.frameStartTime;
    }

    public override void EscPressScreen()
    {
        PushBack(null);
    }

    public override void PageNextPressScreen()
    {
        // This checks the enabled flag because PushOrderRight does no bounds check of its own.
        if (schRightButton.enabled) PushOrderRight(null);
    }

    public override void PagePrevPressScreen()
    {
        if (schLeftButton.enabled) PushOrderLeft(null);
    }

    public override void EastPressScreen()
    {
    }

    public override void NorthPressScreen()
    {
    }

    public override void ArrowPressScreen(int dir)
    {
        propPopTime = Globals.frameStartTime;
        Globals.sounds.Play("counter");

        // In zone 0, moving right past column 4 crosses into inventory column 0 on the same row;
        // the other edges of the grid clamp.
        if (cursorZone == 0)
        {
            switch (dir)
            {
                case Globals.ARROW_RIGHT:
                    cursorCol++;
                    if (cursorCol >= 5)
                    {
                        cursorZone = 1;
                        cursorCol = 0;
                    }
                    break;
                case Globals.ARROW_LEFT:
                    cursorCol--;
                    if (cursorCol < 0)
                    {
                        cursorCol = 0;
                    }
                    break;
                case Globals.ARROW_UP:
                    cursorRow--;
                    if (cursorRow < 0)
                    {
                        cursorRow = 0;
                    }
                    break;
                case Globals.ARROW_DOWN:
                    cursorRow++;
                    if (cursorRow >= 4)
                    {
                        cursorRow = 3;
                    }
                    break;
            }
        }
        else if (cursorZone == 1)
        {
            switch (dir)
            {
                case Globals.ARROW_RIGHT:
                    cursorCol++;
                    if (cursorCol >= 3)
                    {
                        cursorCol = 2;
                    }
                    break;
                // Moving left past column 0 in the inventory returns to schematic column 4,
                // matching the crossing in the other direction.
                case Globals.ARROW_LEFT:
                    cursorCol--;
                    if (cursorCol < 0)
                    {
                        cursorZone = 0;
                        cursorCol = 4;
                    }
                    break;
                case Globals.ARROW_UP:
                    // Moving up past row 0 scrolls the inventory back one row of 3 items instead
                    // of moving the cursor, stopping at the start of the list.
                    cursorRow--;
                    if (cursorRow < 0)
                    {
                        cursorRow = 0;
                        invStartThingID -= 3;
                        if (invStartThingID < 0)
                        {
                            invStartThingID = 0;
                        }
                    }
                    break;
                case Globals.ARROW_DOWN:
                    cursorRow++;
                    // At the bottom row, the list scrolls one row only while items remain beyond
                    // the 12 slots shown.
                    if (cursorRow >= 4)
                    {
                        cursorRow = 3;
                        if (invStartThingID + 3 * 4 < Globals.thingList.Count)
                        {
                            invStartThingID += 3;
                        }
                    }
                    break;
            }
        }
    }

    public override void onCharacterInputScreen(char ch)
    {
    }

    public override void OnLeaveScreen(int toScreenID)
    {
    }

    public override void OnEnterScreen(int fromScreenID)
    {
        SetupCursorByHero();
        propPopTime = Globals.frameStartTime;
    }

}
