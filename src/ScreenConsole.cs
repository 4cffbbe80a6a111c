/*
 * Draws and drives a tabbed console with four tabs: an inventory grid where things are equipped
 * onto heroes, a schematics grid whose order within each column can be rearranged, a skills and
 * cartridge sheet for one hero, and a retreat page. DrawScreen runs every frame. It first clears
 * thingUnderCursor, schUnderCursor and the enabled flags of the retreat and order buttons, then
 * sets them again while it draws the current tab, so input handlers act on whatever the latest
 * drawn frame found. Clicks, keys and arrows mostly move the tab index, the hero-tab index and the
 * two cursors. Changes to heroes' things go through FirePressScreen, and changes to
 * Globals.schematicsOrder go through the two order-button callbacks. OnEnterScreen chooses the tab
 * list and the menu button state from the screen the console was entered from.
 */
using UnityEngine;
using UnityEngine.InputSystem;
public class ScreenConsole : TextScreen
{
	public ScreenConsole() : base(21)
	{
		
		// The constructor builds the screen's controls and sprites once and appends every button
		// to the inherited buttons list.
		backEffect = new BackEffect(3, "-:-:-:*+g&@W");
		// Default list of four tabs, which OnEnterScreen replaces on each entry. A tab's position
		// in this array is the ID used by the TAB_ constants and by the numeric switch cases in
		// DrawScreen and ClickScreen.
		tabRes = new string[]{"btnInventory","btnPrint","lblSkills","btnRetreat"};
		backBtn = new Button(1,"btnBack", 94,29,0, 5,3,1,4, new CallbackPuchButton(PushBack), Key.Escape, 0x10, true, "Esc#202020;(#808080;B#202020;)");buttons.Add(backBtn);
		// The menu button's x is derived from the back button's x and cols, so it sits one column
		// to the left of the back button. OnLNGChangeScreen repeats the same calculation.
		menuBtn = new Button(1,"btnMenu", backBtn.x-backBtn.cols-1,29,0, 5,3,1,4, new CallbackPuchButton(PushMenu), Key.M, 0x40, true, "M#202020;(#808080;☰#202020;)");buttons.Add(menuBtn);
		retreatBtn = new Button(1,"btnRetreat", 48,6,-1, 5,3,3,4, new CallbackPuchButton(PushRetreat), Key.End, 0x20, true, "End#202020;(#808080;A#202020;)");buttons.Add(retreatBtn);
		// Starts disabled. DrawScreen disables it again every frame and enables it only while the
		// retreat tab is being drawn.
		retreatBtn.enabled = false;
		// These positions only hold until DrawScreen moves the order buttons next to the print
		// cursor on the print tab.
		orderUpBtn = new Button(Globals.cSprites.cs["ButtonPgUp1"],63,19,0, new CallbackPuchButton(PushOrderUp), Key.PageUp, 1, true);buttons.Add(orderUpBtn);
		orderDownBtn = new Button(Globals.cSprites.cs["ButtonPgDown1"],63,2,0, new CallbackPuchButton(PushOrderDown), Key.PageDown, 2, true);buttons.Add(orderDownBtn);

		heroSlotSprite = new Sprite(Globals.cSprites.cs["ConsoleHeroSlot1"], 0,0,1);
		invSlotsSprite = new Sprite(Globals.cSprites.cs["InvGrid1_1"], 0,0,1);
		printSlotsSprite = new Sprite(Globals.cSprites.cs["PrintGrid1"], 0,0,1);
		invCursorSprite = new Sprite(Globals.cSprites.cs["InvCursor2"], 0,0,0);
		printCursorSprite = new Sprite(Globals.cSprites.cs["PrintCursor1"], 0,0,0);

		// The colours are static but are assigned in the instance constructor, so each
		// construction reassigns values that every instance shares.
		colorHeroName = Globals.HEX2Color("ff9d00");
		colorHeroTabFrame = Globals.HEX2Color("4a0083");
		colorThingName = Globals.HEX2Color("0427bd")*1.2f;
		colorThingProp = Globals.HEX2Color("707070");
		colorThingPropValue = Globals.HEX2Color("ff8800")*0.6f;
	}
	/// <summary>
	/// These IDs must match the positions in tabRes. Several switches use the raw numbers 0-3 for
	/// the same tabs.
	/// </summary>
	public const int TAB_INVENTORY = 0;

	public const int TAB_PRINT = 1;
	public const int TAB_SKILLS = 2;
	public const int TAB_RETREAT = 3;
	public string[] tabRes;
	public int curTabID;
	public int curHeroTabID; //only for Inventory and Skills tab

	public Sprite heroSlotSprite;
	public Sprite invSlotsSprite;
	public Sprite printSlotsSprite;
	public Sprite invCursorSprite;
	public Sprite printCursorSprite;
	/// <summary>
	/// Inventory grid: invCols by invRows cells of invCellW by invCellH. The top-left cell is at
	/// (invLeft, invTop), and y decreases downward, so row yi sits at invTop-yi*invCellH. For
	/// example, row 3 sits at 24-3*6 = 6.
	/// </summary>
	public int invCellW = 11;
	public int invCellH = 6;
	public float invLeft = 26;
	public float invTop = 24;
	public int invCols = 4;
	public int invRows = 4;
	/// <summary>
	/// ArrowPressScreen clamps these to 0..invCols-1 and 0..invRows-1. A click sets them only after
	/// a cell hit-test within the same ranges.
	/// </summary>
	public int invCursorCol;
	public int invCursorRow;
	/// <summary>
	/// Null unless the most recent inventory draw found a thing in the cursor cell. FirePressScreen
	/// reads it.
	/// </summary>
	public Thing thingUnderCursor;
	/// <summary>
	/// Time of the last fire triggered by a click. ClickScreen uses it as a 0.5 second cooldown
	/// between fires, not as a double-click window.
	/// </summary>
	public float invCellClickTime;

	/// <summary>
	/// Print grid: 3 columns by 5 rows. Cells are printCellW (11) wide and printCellH (5) high, but
	/// columns are printColW (14) apart, which leaves a 3-column gap between columns.
	/// </summary>
	public float printLeft = 6;
	public float printTop = 25;
	public int printCols = 3;
	public int printRows = 5;
	public int printCellW = 11;
	public int printCellH = 5;
	public int printColW = 14;
	/// <summary>
	/// The print cursor can rest on a row that holds no schematic in that column. schUnderCursor
	/// then stays null and both order buttons stay disabled.
	/// </summary>
	public int printCursorCol;
	public int printCursorRow;
	public Schematic schUnderCursor;
	/// <summary>
	/// Set by the order-button callbacks. The next ClickScreen on the print tab sees it, clears it
	/// and ignores that click.
	/// </summary>
	public bool noClickThisFrame;
	public bool canReorder = true;

	/// <summary>
	/// OnEnterScreen sets both flags. hideMenuButton is copied as is into menuBtn.enabled.
	/// </summary>
	public bool hideRetreatTab;
	public bool hideMenuButton;

	public Button backBtn;
	public Button menuBtn;
	public Button retreatBtn;
	public Button orderUpBtn;
	public Button orderDownBtn;

	public static Color colorHeroName;
	public static Color colorHeroTabFrame;
	public static Color colorThingName;
	public static Color colorThingProp;
	public static Color colorThingPropValue;

	/// <summary>
	/// Swaps the schematic under the cursor with the one above it in the same column, then moves
	/// the cursor up so it stays on the moved schematic. Columns of Globals.schematicsOrder are
	/// indexed from 1, hence printCursorCol+1. For example, with the cursor at column 0, row 2,
	/// entries [1][1] and [1][2] are swapped and the cursor row becomes 1.
	/// </summary>
	public void PushOrderUp(Button btn)
	{
		// DrawScreen enables this button only when printCursorRow > 0, which keeps index row-1
		// valid. The keyboard path passes null but still goes through this check.
		if (!orderUpBtn.enabled) return;
		Schematic sch = Globals.schematicsOrder[printCursorCol+1][printCursorRow-1]; 
		Globals.schematicsOrder[printCursorCol+1][printCursorRow-1] = Globals.schematicsOrder[printCursorCol+1][printCursorRow];
		Globals.schematicsOrder[printCursorCol+1][printCursorRow] = sch;
		printCursorRow--;
		// Lets ClickScreen discard the click that pressed the button, so the same click does not
		// also move the print cursor.
		noClickThisFrame = true;
		Globals.sounds.Play("arkanoid_2");
	}
	
	/// <summary>
	/// Mirror of PushOrderUp. It swaps with the row below, and DrawScreen enables it only while
	/// printCursorRow is below the column's Count-1.
	/// </summary>
	public void PushOrderDown(Button btn)
	{
		if (!orderDownBtn.enabled) return;
		Schematic sch = Globals.schematicsOrder[printCursorCol+1][printCursorRow+1];
		Globals.schematicsOrder[printCursorCol+1][printCursorRow+1] = Globals.schematicsOrder[printCursorCol+1][printCursorRow];
		Globals.schematicsOrder[printCursorCol+1][printCursorRow] = sch;
		printCursorRow++;
		noClickThisFrame = true;
		Globals.sounds.Play("arkanoid_0");
	}

	
	/// <summary>
	/// Works only when consoleFrom holds a screen ID of 0 or more. It switches to that screen
	/// first, then calls Retreat on that screen's battleController.
	/// </summary>
	public void PushRetreat(Button btn)
	{
		if (Globals.consoleFrom >= 0)
		{
			Globals.ChangeToScreen(Globals.consoleFrom);
			Globals.screens[Globals.consoleFrom].battleController.Retreat();
		}
	}

	public void PushMenu(Button btn)
	{
		// Records 21, the same ID this screen passes to its base constructor, as the screen the
		// menu was opened from.
		Globals.menuFrom = 21;
		Globals.TITLE_ESCAPE_FLAG = true;
		Globals.ChangeToScreen(2);
	}
	/// <summary>
	/// Returns to the screen recorded in consoleFrom, if it is 0 or more.
	/// </summary>
	public void PushBack(Button btn)
	{
		if (Globals.consoleFrom >= 0)
		{
			Globals.ChangeToScreen(Globals.consoleFrom);
			Globals.StartZCUT(10);
		}
	}
	
	public void NextTab()
	{
		curTabID++;
		// Wraps at tabRes.Length, so when the retreat tab is hidden the cycle is 0, 1, 2.
		if (curTabID >= tabRes.Length) curTabID = 0;
		Globals.sounds.Play("counter");
	}

	/// <summary>
	/// Matches by reference and stops at the first match. If the hero is not in heroList,
	/// curHeroTabID keeps its value. Unlike clicks and paging, this does not check heroSubList.
	/// </summary>
	public void SetHeroTabByHero(Hero h)
	{
		for (int i=0; i<Globals.heroList.Count; i++)
			if (Globals.heroList[i] == h) {curHeroTabID = i; break;}
	}
	
	public override void LightmapScreen(float t, float dt)
	{
	}
	public override void OnLNGChangeScreen()
	{
		// Places menuBtn left of backBtn the same way the constructor does, presumably because
		// backBtn's cols can change. It then reapplies the enabled state from hideMenuButton.
		menuBtn.SetPos(backBtn.x-backBtn.cols-1, backBtn.y, backBtn.z);
		menuBtn.enabled = hideMenuButton;
	}
	/// <summary>
	/// Draws in layers: back effect, sprites, the tab strip, the current tab's content, labels,
	/// frames and finally buttons, with RenderNextLayer between groups. The local helpers below
	/// capture ss, xx, yy, center and top, so they read and move the same cursor as the tab code
	/// that calls them.
	/// </summary>
	public override void DrawScreen(float t, float dt)
	{
		string ss = null;
		int i;
		float xx=0,yy=0,center=0,top=0,step=0;
		float center1;

		// draws a thing icon with its uses counter into a cell
		void DrawThingCell(Thing th, float x1, float y1)
		{
			// Centres the icon in the cell. For an icon 5 columns by 3 rows, x =
			// x1+0.5+0.5*(11-2-5) = x1+2.5 and y = y1-ceil(0.5*(6-1-3)) = y1-1.
			th.mainSprite.x = x1+0.5f+0.5f*(invCellW-2-th.mainSprite.cs.cols);
			th.mainSprite.y = y1-Mathf.Ceil(0.5f*(invCellH-1-th.mainSprite.cs.rows));
			th.mainSprite.z = -4;
			th.mainSprite.Draw(t);
			int curDigits = Globals.GetDigitsCount(th.curUsesCount);
			int maxDigits = Globals.GetDigitsCount(th.maxUsesCount);
			// Right-aligns the "cur/max" counter against the cell edge using the widths
			// GetDigitsCount reports. With widths 1 and 2, cur starts at x1+5, '/' at x1+6 and max
			// at x1+7.
			Globals.RenderString(th.curUsesCount.ToString(), x1+invCellW-curDigits-maxDigits-3, y1-4, -4.6f, Globals.COLOR_CREY_3);
			Globals.RenderChr('/', x1+invCellW-maxDigits-3, y1-4, -4.6f, Globals.COLOR_CREY_1*0.6f);
			Globals.RenderString(th.maxUsesCount.ToString(), x1+invCellW-maxDigits-2, y1-4, -4.6f, Globals.COLOR_CREY_3);
		}

		// Writes an optional star, the label and a colon at (xx, yy) and advances xx past them.
		// For a 5-letter label starting at xx=28: star at 28, label at 30-34, colon at 35, and xx
		// ends at 37, where PropertyWith continues.
		void PropertyBegin(string label, bool drawStar = true)
		{
			if (drawStar)
			{
				Globals.RenderChr('*', xx, yy, -3, colorThingName*0.5f, false);
				xx += 2;
			}
			Globals.RenderString(label, xx, yy, -3, colorThingProp);
			xx += label.Length;
			Globals.RenderChr(':', xx, yy, -3, Globals.COLOR_CREY_1, false);
			xx += 2;
		}

		void PropertyWith(int val, string suffix = "")
		{
			// Writes the number, then an optional suffix, and moves xx past both. An empty suffix
			// draws nothing.
			Globals.RenderString(val.ToString(), xx, yy, -3, colorThingPropValue);
			xx += Globals.GetDigitsCount(val);
			if (suffix != "")
			{
				Globals.RenderString(suffix, xx, yy, -3, Globals.COLOR_CREY_1);
				xx += suffix.Length;
			}
		}

		// left hero tabs
		void DrawHeroTabs()
		{
			// Hero h's tab is drawn at y = 25-6h; for example, h=2 sits at 13. ClickScreen maps
			// clicks back to tabs with floor((27-y)/6).
			center = 6; top = 25; step = 6;
			Globals.RenderNextLayer(true, true);
			for (int h=0; h<Globals.heroList.Count; h++)
			{
				Hero hero = Globals.heroList[h];
				ss = Globals.S(hero.nameResID);
				hero.idleSprite.x = center-1;
				hero.idleSprite.y = top-h*step;
				// Heroes in heroSubList get a cleared slot with cartridge mark, level, item slot
				// and HP bar. The others show only a dimmed sprite and name.
				if (Globals.heroSubList.IndexOf(hero) >= 0)
				{
					Globals.RenderClearRect(1, top-h*step, 22, 5);
					if (hero.cartridge != null) Globals.RenderString("[|", 2, top-h*step, -1, Cartridge.lineColorE, false);
					hero.idleSprite.Draw(t);
					Globals.RenderString(ss, center-ss.Length/2, top-h*step-3, -1, Globals.COLOR_CREY_5);
					Globals.RenderChr('#', center+3, top-h*step, 0, Globals.COLOR_CREY_1, false);
					Globals.RenderString(hero.level.ToString(), center+4, top-h*step, 0, Globals.COLOR_CREY_5, false);
					heroSlotSprite.x = center+7;
					heroSlotSprite.y = top-h*step;
					heroSlotSprite.Draw(t);
					// Only the hero's first thing is shown in the slot.
					if (hero.things.Count > 0)
					{
						Globals.RenderNextLayer(true, true);
						DrawThingCell(hero.things[0], heroSlotSprite.x, heroSlotSprite.y);
					}
					Globals.DrawHP(3, top-h*step-4, 0, hero.curHP, hero.maxHP, true, false, false, 0.4f);
				}
				else
				{
					hero.idleSprite.Draw(t, null, 1f);
					Globals.RenderString(ss, center-ss.Length/2, top-h*step-3, -1, Globals.COLOR_CREY_2);
				}

				// The selected tab gets a closed frame. The other tabs get only a right-edge line.
				if (h == curHeroTabID)
				{
					Globals.RenderChr('+', center+17, top-h*step+1, 0, colorHeroTabFrame*0.9f, false);
					Globals.RenderChr('+', center+17, top-h*step-5, 0, colorHeroTabFrame*0.9f, false);
					Globals.RenderString(".---------------------", 1, top-h*step+1, 0, colorHeroTabFrame*0.9f, false);
					Globals.RenderString("'---------------------", 1, top-h*step-5, 0, colorHeroTabFrame*0.9f, false);
					Globals.RenderString(":::::", 1, top-h*step, 0, colorHeroTabFrame*0.9f, false, true, false, true);
				}
				else
				{
					Globals.RenderString("|||||", center+17, top-h*step, 0, colorHeroTabFrame*0.5f, false, true, false, true);
					// Draws the top segment of the right edge for every unselected tab except the
					// one just below the selected tab (h == curHeroTabID+1). That cell, top-h*6+1,
					// is the same one where the selected tab's lower '+' was drawn at
					// top-(h-1)*6-5.
					if (h == 0 || (Mathf.Abs(h-curHeroTabID) >= 1 && h < curHeroTabID || Mathf.Abs(h-curHeroTabID) >= 2 && h > curHeroTabID))
						Globals.RenderChr('|', center+17, top-h*step+1, 0, colorHeroTabFrame*0.5f, false);
					if (h == Globals.heroList.Count-1)
						Globals.RenderChr('|', center+17, top-h*step-5, 0, colorHeroTabFrame*0.5f, false);
				}
			}
			// Closes the right edge down at row 1.
			Globals.RenderChr('|', center+17, 1, 0, colorHeroTabFrame*0.5f, false);

			// Key hints for paging between hero tabs, drawn on row 1.
			Globals.RenderString("PgUp", 1, 1, 0.05f, Color.green*0.35f);
			Globals.RenderChr(',', 5, 1, 0.05f, Globals.COLOR_CREY_1*0.5f);
			Globals.RenderChr('Q', 6, 1, 0.05f, Color.green*0.35f);
			Globals.RenderChr('|', 7, 1, 0.05f, Globals.COLOR_CREY_1*0.5f);
			Globals.RenderString("PgDn", 8, 1, 0.05f, Color.green*0.35f);
			Globals.RenderChr(',', 12, 1, 0.05f, Globals.COLOR_CREY_1*0.5f);
			Globals.RenderChr('E', 13, 1, 0.05f, Color.green*0.35f);
			Globals.RenderChr('/', 15, 1, 0.05f, Globals.COLOR_CREY_1);
			Globals.RenderString("LB", 17, 1, 0.05f, Globals.COLOR_CREY_5);
			Globals.RenderChr('|', 19, 1, 0.05f, Globals.COLOR_CREY_1*0.5f);
			Globals.RenderString("RB", 20, 1, 0.05f, Globals.COLOR_CREY_5);
		}

		// Per-frame state is cleared here and set again only by the branch of the tab being drawn.
		// Buttons on other tabs therefore stay disabled.
		thingUnderCursor = null;
		schUnderCursor = null;
		retreatBtn.enabled = false;
		orderUpBtn.enabled = false;
		orderDownBtn.enabled = false;

		DrawBackEffect(t, dt);
		
		Globals.RenderNextLayer(true, false);
		
		DrawSprites(t, dt);

		Globals.RenderNextLayer(true, false);
		
		Globals.DrawTabs(tabRes , curTabID, t);

		switch (curTabID)
		{
			case 0: // INVENTORY TAB
			{
				DrawHeroTabs(); // left hero tabs


				//**************************** MIDDLE SLOTS

				for (int xi = 0; xi < invCols; xi++)
				{
					for (int yi = 0; yi < invRows; yi++)
					{
						// Empty slot frames are drawn for all 16 cells whether or not a thing
						// occupies them.
						invSlotsSprite.x = invLeft+xi*invCellW;
						invSlotsSprite.y = invTop-yi*invCellH;
						invSlotsSprite.Draw(t);
					}
				}
				
				Globals.RenderNextLayer(true, true);

				//**************************** HINT OVER SLOTS
				
				float hintX = invLeft;
				// Hint row at y 26. hintX advances by each piece's length so the localized strings
				// can have any width.
				float yyy = 26;
				ss = Globals.S("lblCursor"); Globals.RenderString(ss,hintX,yyy,-1, Globals.COLOR_CREY_A); hintX += ss.Length;
				Globals.RenderChr(':',hintX,yyy,-1, Globals.COLOR_CREY_1); hintX+=2;
				ss = Globals.S("lblArrows"); Globals.RenderString(ss,hintX,yyy,-1, Color.green*0.35f); hintX += ss.Length;
				Globals.RenderChr('/',hintX++,yyy,-1, Globals.COLOR_CREY_1);
				Globals.RenderString("DPad",hintX,yyy,-1, Globals.COLOR_CREY_5); hintX+=4;
				Globals.RenderChr(',',hintX,yyy,-1, Globals.COLOR_CREY_1); hintX+=2;
				
				ss = Globals.S("lblEquip"); Globals.RenderString(ss,hintX,yyy,-1, Globals.COLOR_CREY_A); hintX += ss.Length;
				Globals.RenderChr(':',hintX,yyy,-1, Globals.COLOR_CREY_1); hintX+=2;
				Globals.RenderString("Enter",hintX,yyy,-1, Color.green*0.35f); hintX+=5;
				Globals.RenderChr('/',hintX++,yyy,-1, Globals.COLOR_CREY_1);
				Globals.RenderChr('A',hintX++,yyy,-1, Globals.COLOR_CREY_5);
				Globals.RenderChr('/',hintX++,yyy,-1, Globals.COLOR_CREY_1);
				ss = Globals.S("lblDClick"); Globals.RenderString(ss , hintX,yyy,-1, Globals.COLOR_CREY_5); 

				Globals.RenderNextLayer(true, true);
				
				//**************************** HERO NAMES OVER THING-CELLS 

				int n = 0;
				// Things fill cells column by column: thing n sits in column n/invRows, row
				// n%invRows. For example, thing 5 is in column 1, row 1. Only owned things get the
				// name frame.
				for (int xi = 0; xi < invCols; xi++)
				{
					for (int yi = 0; yi < invRows; yi++)
					{
						if (n >= Globals.thingList.Count || Globals.thingList[n].ownerHero == null)
						{
							n++;
						}
						else
						{

							xx = invLeft+xi*invCellW;
							yy = invTop-yi*invCellH;
							ss = Globals.S(Globals.thingList[n].ownerHero.nameResID);
							// Fills the cell's top edge with dashes after the owner's name,
							// invCellW-len-2 of them. A name of 9 or more characters gets none.
							for (int j=0; j < invCellW-ss.Length-2; j++) Globals.RenderChr('-',xx+ss.Length+j,yy,-4, Globals.COLOR_CREY_3, false);
							Globals.RenderString("||||",xx,yy-1,-4, Globals.COLOR_CREY_3, false, true, false, true);
							Globals.RenderString("||||",xx+invCellW-2,yy-1,-4, Globals.COLOR_CREY_3, false, true, false, true);
							Globals.RenderString("--------",xx+1,yy-invCellH+1,-4, Globals.COLOR_CREY_3, false);
							n++;
						}
					}
				}

				Globals.RenderNextLayer(true, true);
			

				//**************************** INV-CURSOR

				invCursorSprite.x = invLeft+invCursorCol*invCellW;
				invCursorSprite.y = invTop-invCursorRow*invCellH;
				invCursorSprite.Draw(t);
				
				Globals.RenderNextLayer(true, true);

				//**************************** HERO NAMES ON THING-CELLS

				n = 0;
				// Second pass over the same order, writing owner names in a later layer than the
				// cursor.
				for (int xi = 0; xi < invCols; xi++)
				{
					for (int yi = 0; yi < invRows; yi++)
					{
						if (n >= Globals.thingList.Count || Globals.thingList[n].ownerHero == null)
						{
							n++;
						}
						else
						{

							xx = invLeft+xi*invCellW;
							yy = invTop-yi*invCellH;
							ss = Globals.S(Globals.thingList[n].ownerHero.nameResID);
							Globals.RenderString(ss,xx+1,yy,-4, colorHeroName*0.5f);
							n++;
						}
					}
				}

				Globals.RenderNextLayer(true, true);

				//**************************** DRAW THINGS TO SLOTS

				n = 0;
				// Cells past Globals.thingList.Count stay empty. Things beyond the 16th are not
				// drawn and cannot be selected.
				for (int xi = 0; xi < invCols; xi++)
				{
					for (int yi = 0; yi < invRows; yi++)
					{
						if (n < Globals.thingList.Count)
						{
							DrawThingCell(Globals.thingList[n], invLeft+xi*invCellW, invTop-yi*invCellH);
							// This is the only place that assigns thingUnderCursor, so the cursor
							// selects a thing only when that thing is drawn in the cursor cell.
							if (xi == invCursorCol && yi == invCursorRow) thingUnderCursor = Globals.thingList[n];
							n++;
						}
					}
				}

				Globals.RenderNextLayer(true, true);
				
				//**************************** THING INFO PANEL

				if (thingUnderCursor != null)
				{
					DrawThingInfo(thingUnderCursor);
				}
				break;
			}

			case 1: // PRINT SCHEMATICS TAB
			{
				//**************************** SLOTS

				for (int xi = 0; xi < printCols; xi++)
				{
					for (int yi = 0; yi < printRows; yi++)
					{
						// Slots are laid out column by column, printColW apart. Every row is drawn
						// even when a column holds fewer schematics.
						printSlotsSprite.x = printLeft+xi*printColW;
						printSlotsSprite.y = printTop-yi*printCellH;
						printSlotsSprite.Draw(t);
						Globals.RenderChr('#',printSlotsSprite.x-2,printSlotsSprite.y-1,-1, Globals.COLOR_CREY_1, yi != 0);
						// Row labels are '1'+yi, which gives 1 through 5.
						Globals.RenderChr((char)('1'+yi),printSlotsSprite.x-1,printSlotsSprite.y-1,-1, Globals.COLOR_CREY_6, yi != 0);
					}
				}

				// One heading per column, each printColW further right.
				xx = printLeft;
				yy = printTop+1;
				Globals.RenderString(Globals.S("schBlasters"),xx,yy,-1,colorThingName);
				xx=xx+printColW;
				Globals.RenderString(Globals.S("schGrenades"),xx,yy,-1,colorThingName);
				xx=xx+printColW;
				Globals.RenderString(Globals.S("schInjectors"),xx,yy,-1,colorThingName);
				
				Globals.RenderNextLayer(true, true);
				
				//borders for active schematics selected by player
				xx = printLeft+printCols*printColW;
				yy = printTop-printCellH;
				Globals.RenderChr('-', 1, yy,-1.1f, Globals.tabFrameColor*0.15f, Mathf.RoundToInt(xx-1), false);
				Globals.RenderChr('+', xx, yy,-1.1f, Globals.tabFrameColor*0.15f, false);
				for (int h=26; h > yy; h--) Globals.RenderChr('|', xx, h, -1.1f, Globals.tabFrameColor*0.15f, false);
				for (int h=1; h < yy; h++) Globals.RenderChr('|', xx, h, -1.1f, Globals.tabFrameColor*0.15f, false);
				Globals.RenderNextLayer(true, true);

				//**************************** PRINT-CURSOR

				printCursorSprite.x = printLeft+printCursorCol*printColW;
				printCursorSprite.y = printTop-printCursorRow*printCellH;
				printCursorSprite.Draw(t);
				
				Globals.RenderNextLayer(true, true);

				//**************************** DRAW SCHEMATICS

				for (int i2 = 1; i2 <= printCols; i2++)
				{
					// Columns 1..printCols of schematicsOrder are drawn, down to each column's own
					// Count.
					for (int j2 = 0; j2 < Globals.schematicsOrder[i2].Count; j2++)
					{
						float xx2=printLeft+(i2-1)*printColW;
						float yy2 = printTop-j2*printCellH;
						Schematic ssch = Globals.schematicsOrder[i2][j2];
						Sprite thSpr = Globals.schematicsOrder[i2][j2].iconSprite;
						thSpr.x = xx2+0.5f+0.5f*(printCellW-2-thSpr.cs.cols);
						thSpr.y = yy2-Mathf.Ceil(0.5f*(printCellH-1-thSpr.cs.rows));
						thSpr.Draw(t, null, 0.8f);

						// Set only when the cursor cell holds a schematic.
						if (i2-1 == printCursorCol && j2 == printCursorRow) schUnderCursor = ssch;

						// The fill percentage is shown for the first row and for any schematic
						// with resCurCount > 0. For example, 3 of 8 gives floor(37.5) = 37, drawn
						// as "37%".
						if (j2 == 0 || ssch.resCurCount > 0)
						{
							int ii = Mathf.FloorToInt(100.0f * ssch.resCurCount / ssch.resMaxCount);
							Globals.RenderString(ii.ToString(), xx2-1, yy2-4, -2, colorThingPropValue);
							Globals.RenderChr('%', xx2-1+Globals.GetDigitsCount(ii), yy2-4, -1, colorThingPropValue*0.2f);
						}
					}
				}
				Globals.RenderNextLayer(true, true);

				
				//desc for currently selected schematic
				Globals.RenderStringCR(Globals.S("schDesc"), xx+3, 25, -1, Cartridge.lineColorE, Mathf.RoundToInt(90f-xx));
				if (schUnderCursor != null)
				{
					ss =Globals.S("lblSelSchematic"); Globals.RenderString(ss ,xx+3, 17, -1, colorThingName);
					Globals.RenderChr(':',xx+3+ss.Length, 17, -1, Globals.COLOR_CREY_1, false);
					Globals.RenderString(Globals.S(schUnderCursor.nameRes) ,xx+3, 16, -1, colorThingPropValue);
					
					Globals.RenderStringCR(Globals.S(schUnderCursor.internalThing.descStrRes), xx+3, 14, -1, Globals.COLOR_CREY_5, Mathf.RoundToInt(90f-xx));
					
					//cost for currently selected schematic
					Globals.reses.DrawCollectRes(xx+12,11,-1,schUnderCursor,true);
				}
				
				// When canReorder is false, the order buttons are never enabled here, so
				// PushOrderUp and PushOrderDown return at once.
				if (canReorder)
				{
					//order of creating things
					Globals.RenderString("PgUp", xx+3, 1, 0.05f, Color.green*0.35f);
					Globals.RenderChr('|', xx+7, 1, 0.05f, Globals.COLOR_CREY_1*0.5f);
					Globals.RenderString("PgDn", xx+8, 1, 0.05f, Color.green*0.35f);
					Globals.RenderChr('/', xx+13, 1, 0.05f, Globals.COLOR_CREY_1);
					Globals.RenderString("LB", xx+15, 1, 0.05f, Globals.COLOR_CREY_5);
					Globals.RenderChr('|', xx+17, 1, 0.05f, Globals.COLOR_CREY_1*0.5f);
					Globals.RenderString("RB", xx+18, 1, 0.05f, Globals.COLOR_CREY_5);
					
					Globals.RenderChr('-', xx+21, 1, 0.05f, Globals.COLOR_CREY_1);
					ss = Globals.S("schOrderDesc");
					Globals.RenderString(ss ,xx+23, 1, -1, Globals.COLOR_CREY_6);

					if (schUnderCursor != null)
					{
						//button up
						if (printCursorRow > 0) orderUpBtn.enabled = true;

						float newX = printCursorSprite.x+9;
						float newY = printCursorSprite.y;
						// SetPos is called only when the position changed.
						if (orderUpBtn.x != newX || orderUpBtn.y != newY) orderUpBtn.SetPos(newX, newY, -1);

						//button down
						if (printCursorRow < Globals.schematicsOrder[printCursorCol+1].Count-1) orderDownBtn.enabled = true;
						newX = printCursorSprite.x+9;
						newY = printCursorSprite.y-3;
						if (orderDownBtn.x != newX || orderDownBtn.y != newY) orderDownBtn.SetPos(newX, newY, -1);
					}
				}
				break;
			}
			case 2: // SKILLS TAB
			{
				// Horizontal rules that bound the cartridge area.
				Globals.RenderChr('-',24,16,0,Globals.tabFrameColor*0.2f,71,false);
				Globals.RenderChr('-',24,3,0,Globals.tabFrameColor*0.2f,71,false);
				
				DrawHeroTabs(); // left hero tabs
				
				center1 = 28;
				top = 25; xx = center1;yy=top;
				// Reads heroList[curHeroTabID], so curHeroTabID must be a valid index. The frame
				// is plain when the hero has no cartridge and tinted otherwise.
				if (Globals.heroList[curHeroTabID].cartridge == null)
				{
					Globals.RenderFrame('|','-','+', center1-1, top+1, -1, 25, 6, Globals.COLOR_CREY_1, false, -1); 
				}
				else
				{
					Globals.RenderFrame('|','-','+', center1-1, top+1, -1, 25, 6, Cartridge.lineColorE*0.4f, false, t); 
				}
				ss = Globals.S("lblTacticalCartridge");
				Globals.RenderString("[|",xx,yy,-1,Cartridge.lineColorE,false); Globals.RenderString(ss,xx+3,yy,-1,Globals.COLOR_CREY_A); 
				ss = Globals.S("crtDesc");
				Globals.RenderStringCR(ss,xx+27,yy,-1,Cartridge.lineColorE, 40);
				
				Globals.RenderNextLayer(true, true);
				
				if (Globals.heroList[curHeroTabID].cartridge != null)
				{
					//Cartridge
					Cartridge cr = Globals.heroList[curHeroTabID].cartridge;
					cr.Draw(xx,yy-1,-1,t,2);
					ss = Globals.S("crtClass"); Globals.RenderString(ss,xx+12,yy-2,-1,colorThingName*0.5f);
					Globals.RenderChr(':',xx+12+ss.Length,yy-2,-1, Globals.COLOR_CREY_1);
					
					// Only category 0 lists properties. Other categories show the icon and the
					// class label alone.
					if (cr.category == 0) // shielding
					{
						ss = Globals.S("crtClassShielding"); Globals.RenderString(ss,xx+12,yy-3,-1,colorThingPropValue);
						yy-=5;
						xx = center1;
						
						PropertyBegin(Globals.S("propBlock")); PropertyWith(cr.block, "%"); yy--;
						
						xx = center1;PropertyBegin(Globals.S("crtPropAction")); yy--;
						xx = center1;
						// Types 0-3 each show an action name and its wrapped description after a
						// dash. Any other type leaves the row empty after the action label.
						switch (cr.type)
						{
							case 0: 
								ss = Globals.S("crtPowerShieldAct"); Globals.RenderString(ss,xx+4,yy,-3,colorThingPropValue);
								xx += ss.Length+5;
								Globals.RenderChr('-',xx,yy,-3,Globals.COLOR_CREY_2,false); Globals.RenderStringCR(Globals.S("crtPowerShieldDesc"),xx+2,yy,-3,Globals.COLOR_CREY_5,46);
								break;
							case 1: 
								ss = Globals.S("crtInductorAct"); Globals.RenderString(ss,xx+4,yy,-3,colorThingPropValue);
								xx += ss.Length+5;
								Globals.RenderChr('-',xx,yy,-3,Globals.COLOR_CREY_2,false); Globals.RenderStringCR(Globals.S("crtInductorDesc"),xx+2,yy,-3,Globals.COLOR_CREY_5,46);
								break;
							case 2: 
								ss = Globals.S("crtEnergyShieldAct"); Globals.RenderString(ss,xx+4,yy,-3,colorThingPropValue);
								xx += ss.Length+5;
								Globals.RenderChr('-',xx,yy,-3,Globals.COLOR_CREY_2,false); Globals.RenderStringCR(Globals.S("crtEnergyShieldDesc"),xx+2,yy,-3,Globals.COLOR_CREY_5,46);
								break;
							case 3: 
								ss = Globals.S("crtChaosShieldAct"); Globals.RenderString(ss,xx+4,yy,-3,colorThingPropValue);
								xx += ss.Length+5;
								Globals.RenderChr('-',xx,yy,-3,Globals.COLOR_CREY_2,false); Globals.RenderStringCR(Globals.S("crtChaosShieldDesc"),xx+2,yy,-3,Globals.COLOR_CREY_5,46);
								break;
						}

						yy--;
						// The ping line is indented by 4 and drawn without a star.
						xx = center1+4;PropertyBegin(Globals.S("lblPING"), false); PropertyWith(cr.ping);
						
					}
				}
				else
				{
					// Placeholder block where the cartridge icon would be.
					Globals.RenderString("#######",xx,yy-2,-1, Globals.COLOR_CREY_1, false);
					Globals.RenderString("#######",xx,yy-3,-1, Globals.COLOR_CREY_1, false);
				}
				
				Globals.RenderNextLayer(true, true);
				//End of Cartridge
				
				//Hero
				center1 = 28;
				top = 15; xx = center1;yy=top;
				ss = Globals.S(Globals.heroList[curHeroTabID].nameResID); Globals.RenderString(ss,xx,yy,-1,Globals.COLOR_CREY_A);
				// The frame width is the name's length plus 2, so it fits any localized name.
				Globals.RenderFrame('|','-','+', xx-1, top+1, -1, ss.Length+2, 3, Cartridge.lineColorE*0.5f, false, t); 
				xx+=ss.Length+4; 
				Globals.RenderChr('-',xx+1,yy-1,-1, Globals.COLOR_CREY_1, false);
				Globals.RenderStringCR(Globals.S("snExpRich"),xx+3,yy-1,-1,Cartridge.lineColorE,54);
				
				ss = Globals.S("skillTitleLevel"); Globals.RenderString(ss,xx,yy,-1,colorThingName); xx+=ss.Length;
				Globals.RenderChr(':',xx,yy,-1, Globals.COLOR_CREY_1, false); xx+=2;
				int level = Globals.heroList[curHeroTabID].level;
				// xx++ plus digits+2 leaves a gap: a one-digit level starting at column c puts the
				// experience label at c+4.
				Globals.RenderString(level.ToString(),xx++,yy,-1,colorThingPropValue);xx+= Globals.GetDigitsCount(level)+2;
				
				ss = Globals.S("skillTitleExp"); Globals.RenderString(ss,xx,yy,-1,colorThingName); xx+=ss.Length;
				Globals.RenderChr(':',xx,yy,-1, Globals.COLOR_CREY_1, false); xx+=2;
				int exp = Globals.heroList[curHeroTabID].exp;
				Globals.RenderString(exp.ToString(),xx,yy,-1,colorThingPropValue);xx+= Globals.GetDigitsCount(exp);
				Globals.RenderChr('/',xx++,yy,-1, Globals.COLOR_CREY_1, false);
				// The experience shown is the current value over the hero's GetNextExp result.
				int eNext = Globals.heroList[curHeroTabID].GetNextExp();
				Globals.RenderString(eNext.ToString(),xx,yy,-1,colorThingPropValue);
				
				xx = center1; yy = yy-2;
				ss = Globals.S("lblSkills"); Globals.RenderString(ss,xx,yy,-1,colorThingName);
				Globals.RenderChr(':',xx+ss.Length,yy,-1, Globals.COLOR_CREY_1, false);
				yy = yy-1;
				
				//Main list of skills
				for (i=0; i<Skills.SKILLS_COUNT; i++)
				{
					Globals.RenderChr('*',xx,yy-i,-1, colorThingName*0.5f, false);
					// Resource keys are built as "sn"+(i+1) and "snDes"+(i+1), so skill index 0
					// uses "sn1". Skills listed in focusedSkills are drawn in the focus colour.
					ss="sn"; Globals.RenderString(Globals.S(ss+(i+1).ToString()),xx+2,yy-i,-1, (Globals.heroList[curHeroTabID].focusedSkills.IndexOf(i) < 0 ? Globals.COLOR_CREY_8 : Skills.focusColor));
					ss = Globals.heroList[curHeroTabID].skills.levels[i].ToString();
					// The level is right-aligned to end at column xx+13, just before the dash at
					// xx+15.
					Globals.RenderString(ss,xx+14-ss.Length,yy-i,-1,Globals.reses.valueColorHave);
					Globals.RenderChr('-',xx+15,yy-i,-1, Globals.COLOR_CREY_1, false);
					ss="snDes"; Globals.RenderString(Globals.S(ss+(i+1).ToString()),xx+2+15,yy-i,-1, (Globals.heroList[curHeroTabID].focusedSkills.IndexOf(i) < 0 ? Globals.COLOR_CREY_5 : Skills.focusColor*0.7f));
				}
				
				// Placed 7 rows below the first skill row, whatever SKILLS_COUNT is.
				yy=yy - 7;
				Globals.RenderStringCR(Globals.S("snKeySkills"), xx, yy, -1, Cartridge.lineColorE, 68);
				
				//Unique ability of hero
				center1 = 25; top = 2; xx = center1;yy=top;
				Globals.RenderStringCR(Globals.S("lblUniqueAbility"),xx,yy,-1,Globals.COLOR_CREY_A,14);
				xx+=14;
				Globals.RenderString(Globals.S(Globals.heroList[curHeroTabID].uniqueAbilityRes),xx,yy,-1,colorThingPropValue);
				
				Globals.RenderNextLayer(true, true);
				//End of hero
				
				break;
			}	
			case 3: // RETREAT TAB
			{
				// The only place that enables the retreat button.
				retreatBtn.enabled = true;

				top = 24; center1=10;
				xx = center1;yy=top;

				Globals.RenderChr('*',xx-2,yy,-1,colorThingName*0.6f,false);
				// Each paragraph starts i+2 rows below the previous one, where i is
				// RenderStringCR's return value. For example, a return of 3 at row 24 puts the
				// next star at row 19.
				i = Globals.RenderStringCR(Globals.S("lblRetreat1"),xx,yy,-1,Skills.focusColor*0.6f,74);
				yy=yy-(i+2);

				Globals.RenderChr('*',xx-2,yy,-1,colorThingName*0.6f,false);
				i = Globals.RenderStringCR(Globals.S("lblRetreat2"),xx,yy,-1,Globals.COLOR_CREY_8,74);
				yy=yy-(i+2);

				Globals.RenderChr('*',xx-2,yy,-1,colorThingName*0.6f,false);
				i = Globals.RenderStringCR(Globals.S("lblRetreat3"),xx,yy,-1,Globals.COLOR_CREY_8,74);
				yy=yy-(i+2);

				Globals.RenderChr('*',xx-2,yy,-1,colorThingName*0.6f,false);
				i = Globals.RenderStringCR(Globals.S("lblRetreat4"),xx,yy,-1,colorThingPropValue,74);
				yy=yy-(i+2);

				Globals.RenderChr('*',xx-2,yy,-1,colorThingName*0.6f,false);
				i = Globals.RenderStringCR(Globals.S("lblRetreat5"),xx,yy,-1,Globals.COLOR_CREY_8,74);
				yy=yy-(i+2);

				Globals.RenderChr('*',xx-2,yy,-1,colorThingName*0.6f,false);
				i = Globals.RenderStringCR(Globals.S("lblRetreat6"),xx,yy,-1,Globals.COLOR_CREY_8,74);
				yy=yy-(i+2);

				Globals.RenderChr('*',xx-2,yy,-1,colorThingName*0.6f,false);
				i = Globals.RenderStringCR(Globals.S("lblRetreat7"),xx,yy,-1,Globals.COLOR_CREY_8,74);
				yy=yy-(i+2);

				break;
			}
		}
		Globals.RenderNextLayer(true, false);


		DrawLabels(t, dt);

		Globals.RenderNextLayer(true, false);

		//frames
		DrawFrames(t, dt);
		
		// Buttons are drawn last, after this frame's enabled flags have been settled.
		DrawButtons(t, dt);
	}
	
	/// <summary>
	/// Draws the info panel at column 71: a wrapped title and description, then one stat row per
	/// property for the thing's type. The local helpers share x and thY, and each caller resets x
	/// before a row.
	/// </summary>
	public void DrawThingInfo(Thing thing)
	{
		float center = 71;
		float thY = 24f;
		float x = 0;

		// Same layout as PropertyBegin in DrawScreen, but writing at (x, thY).
		void DrawStatName(string label)
		{
			Globals.RenderChr('*', x, thY, -3, colorThingName*0.5f, false);
			x += 2;
			Globals.RenderString(label, x, thY, -3, colorThingProp);
			x += label.Length;
			Globals.RenderChr(':', x, thY, -3, Globals.COLOR_CREY_1, false);
			x += 2;
		}

		void DrawStatValue(int val, string suffix = "")
		{
			Globals.RenderString(val.ToString(), x, thY, -3, colorThingPropValue);
			x += Globals.GetDigitsCount(val);
			if (suffix != "")
			{
				Globals.RenderString(suffix, x, thY, -3, Globals.COLOR_CREY_1);
				x += suffix.Length;
			}
		}

		// Writes "a/b", for example shots left over maximum.
		void DrawStatPair(int val1, int val2)
		{
			Globals.RenderString(val1.ToString(), x, thY, -3, colorThingPropValue);
			x += Globals.GetDigitsCount(val1);
			Globals.RenderChr('/', x++, thY, -3, Globals.COLOR_CREY_1, false);
			Globals.RenderString(val2.ToString(), x, thY, -3, colorThingPropValue);
			x += Globals.GetDigitsCount(val2);
		}

		// Writes "a|b|c" with the same spacing rules as DrawStatPair.
		void DrawStatTriple(int val1, int val2, int val3)
		{
			Globals.RenderString(val1.ToString(), x, thY, -3, colorThingPropValue);
			x += Globals.GetDigitsCount(val1);
			Globals.RenderChr('|', x++, thY, -3, Globals.COLOR_CREY_1, false);
			Globals.RenderString(val2.ToString(), x, thY, -3, colorThingPropValue);
			x += Globals.GetDigitsCount(val2);
			Globals.RenderChr('|', x++, thY, -3, Globals.COLOR_CREY_1, false);
			Globals.RenderString(val3.ToString(), x, thY, -3, colorThingPropValue);
			x += Globals.GetDigitsCount(val3);
		}

		// Title and description are each wrapped to 23 columns.
		Globals.RenderStringCR(Globals.S(thing.popUpPropPanel.titleRes), center, thY, -3f, colorThingName,23);
		Globals.RenderStringCR(Globals.S(thing.descStrRes), center, thY-3f, -3f, Globals.COLOR_CREY_5, 23);
		
		// Stats start 8 rows below the title, and each row then moves down 2.
		thY = thY - 8f;
		
		switch (thing.type)
		{
			case 1: // blaster
				// Type 1 is cast to ThingBlaster. Types 2 and 3 are cast the same way below, and
				// other types show only title and description.
				ThingBlaster tBl = (ThingBlaster)thing;
				
				//Shots
				x = center+1;
				DrawStatName(Globals.S("propShots"));
				DrawStatPair(tBl.curUsesCount, tBl.maxUsesCount); thY-=2;
				
				//Power/HitPoints
				x = center+1;
				DrawStatName(Globals.S("propPower"));
				DrawStatValue(tBl.attackDamage, Globals.S("propHP")); thY-=2;

				//Accuracy
				x = center+1;
				DrawStatName(Globals.S("propAccuracy"));
				DrawStatValue(tBl.accuracy, "%"); thY-=2;
				
				//Aiming
				x = center+1;
				DrawStatName(Globals.S("propAiming"));
				DrawStatValue(tBl.aimFactor, "%"); thY-=2;

				//Ping
				x = center+1;
				DrawStatName(Globals.S("lblPING"));
				DrawStatValue(tBl.pingCost); thY-=2;

				// Shown only for a positive bonus.
				if (tBl.critBonus > 0)
				{
					x = center+1;
					DrawStatName(Globals.S("propCritFocus"));
					DrawStatValue(tBl.critBonus, "%"); thY-=2;
				}

				// Shown only when lastShot.x rounds above 0. The label takes one row, and the
				// three values go on the next row at center+15 in z, y, x order.
				if (Mathf.RoundToInt(tBl.lastShot.x) > 0)
				{
					x = center+1;
					DrawStatName(Globals.S("propLowAmmoFocus"));
					thY-=1;
					x = center+15;
					DrawStatTriple(Mathf.RoundToInt(tBl.lastShot.z), Mathf.RoundToInt(tBl.lastShot.y), Mathf.RoundToInt(tBl.lastShot.x)); thY-=2;
				}

				break;
			
			case 2: // grenade
				ThingGrenade tGr = (ThingGrenade)thing;

				//Throws
				x = center+1;
				DrawStatName(Globals.S("propThrows"));
				DrawStatPair(tGr.curUsesCount, tGr.maxUsesCount); thY-=2;
				
				//Power/HitPoints
				x = center+1;
				DrawStatName(Globals.S("propPower"));
				DrawStatValue(tGr.attackDamage, Globals.S("propHP")); thY-=2;
				
				//Accuracy
				x = center+1;
				DrawStatName(Globals.S("propAccuracy"));
				DrawStatValue(tGr.accuracy, "%"); thY-=2;
				
				//Radius (for hits)
				x = center+1;
				DrawStatName(Globals.S("propRadius"));
				// Both radii are rounded to whole numbers for display.
				DrawStatPair(Mathf.RoundToInt(tGr.R1), Mathf.RoundToInt(tGr.R2)); thY-=2;

				//Ping
				x = center+1;
				DrawStatName(Globals.S("lblPING"));
				DrawStatValue(tGr.pingCost); thY-=2;
				
				break;

			case 3: // injector
				ThingInjector tIn = (ThingInjector)thing;

				//Uses
				x = center+1;
				DrawStatName(Globals.S("propCount"));
				DrawStatPair(tIn.curUsesCount, tIn.maxUsesCount); thY-=2;
				
				//Restore %/HitPoints
				x = center+1;
				// A full-restore injector is always shown as 100% rather than its restoreHP.
				if (tIn.fullRestoreFlag)
				{
					DrawStatName(Globals.S("propHealing"));
					DrawStatValue(100, "%");
				}
				else
				{
					DrawStatName(Globals.S("propHealing"));
					DrawStatValue(tIn.restoreHP, Globals.S("propHP"));
				}
				thY-=2;
				
				//Ping
				x = center+1;
				DrawStatName(Globals.S("lblPING"));
				DrawStatValue(tIn.pingCost); thY-=2;
				break;
		}
	}
	
	/// <summary>
	/// A hit on the tab strip only switches the tab and ends the click. Otherwise the click is
	/// handled by the current tab.
	/// </summary>
	public override void ClickScreen(float x, float y)
	{
		int xi=0, yi=0;
		
		int t = Globals.GetTabIDbyXY(tabRes, x, y);
		if (t >= 0 && t < tabRes.Length) {curTabID = t; return;}

		switch (curTabID)
		{
			case 0: // INVENTORY TAB
			{
				//check for hero tabs
				if (x <= 22 && y < 27)
				{
					// Reverses the hero-tab layout. For example, y=20 gives floor(7/6) = 1. Only
					// heroes in heroSubList can be selected. Any click in this strip ends here, so
					// it never reaches the grid.
					t = Mathf.FloorToInt((27-y)/6);
					if (t >= 0 && t < Globals.heroList.Count && Globals.heroSubList.IndexOf(Globals.heroList[t]) >= 0)  curHeroTabID = t;
					break;
				}
				
				// Cell hit-tests use y-1.
				y-=1;
				//check for inventory clicked
				if (x >= invLeft && y <= invTop && x <= invLeft+invCols*invCellW && y >= invTop-invRows*invCellH)
				{
					// For example, x=40 gives column floor(14/11) = 1, and y-1 = 15 gives row
					// floor(9/6) = 1.
					xi = Mathf.FloorToInt((x-invLeft)/invCellW);
					yi = Mathf.FloorToInt((invTop-y)/invCellH);
					
					if (xi >=0 && yi >=0 && xi < invCols && yi < invRows)
					{
						// A click on the cell the cursor already marks fires, but only if more
						// than 0.5s have passed since the last click-fire. Any other cell just
						// moves the cursor.
						if (invCursorCol == xi && invCursorRow == yi && Globals.frameStartTime-invCellClickTime > 0.5f)
						{
							FirePressScreen();
							invCellClickTime = Globals.frameStartTime;
						}
						else
						{
							invCursorCol = xi;
							invCursorRow = yi;
						}
					}
					break;
				}

				// Restores y for clicks outside the grid.
				y+=1;
				break;
			}	
			case 1: // PRINT SCHEMATICS TAB
			{
				// Consumes the click set aside by an order-button press.
				if (noClickThisFrame) {noClickThisFrame = false; break;}

				//check for schematics clicked

				y-=1;
				bool found = false;
				// Cell edges are inclusive and the first match wins. A y on a row boundary
				// therefore goes to the upper row, and x in the 3-column gaps between cells
				// matches nothing.
				for (int i2 = 0; i2 < printCols; i2++)
				{
					for (int j2 = 0; j2 < printRows; j2++)
					{
						if (x >= printLeft+i2*printColW && y <= printTop-j2*printCellH && x <= printLeft+i2*printColW+printCellW && y >= printTop-j2*printCellH-printCellH)
						{
							xi = i2;
							yi = j2;
							found = true;
							break;
						}
					}
					if (found) break;
				}
				y+=1;
				if (!found) break;
				
				// The cursor may land on a row with no schematic in that column.
				printCursorCol = xi;
				printCursorRow = yi;
				
				break;
			}
			case 2: // SKILLS TAB
			{
				// The skills tab reacts only to the hero strip, using the same mapping as the
				// inventory tab.
				if (!(x <= 22 && y < 27)) break;
				
				//check for hero tabs
				t = Mathf.FloorToInt((27-y)/6);
				if (t >= 0 && t < Globals.heroList.Count && Globals.heroSubList.IndexOf(Globals.heroList[t]) >= 0)  curHeroTabID = t; 
				break;
			}	
			case 3: // RETREAT TAB
			{
				break;
			}
		}
	}

	public override void MouseMoveScreen(float x, float y)
	{		
	}

	public override void MouseUpScreen(float x, float y)
	{
	}
	
	public override void ClickRightScreen(float x, float y, bool down)
	{
	}

	public override void KeyPressScreen()
	{
		// W, A, S, D map to arrow directions 0 (up), 2 (left), 1 (down) and 3 (right).
		if (Keyboard.current[Key.W].isPressed) ArrowPressScreen(0);
		if (Keyboard.current[Key.A].isPressed) ArrowPressScreen(2);
		if (Keyboard.current[Key.S].isPressed) ArrowPressScreen(1);
		if (Keyboard.current[Key.D].isPressed) ArrowPressScreen(3);

		// Q and E both page hero tabs and trigger reordering. Paging does something only on tabs 0
		// and 2, and reordering only on the print tab.
		if (Keyboard.current[Key.PageUp].isPressed || Keyboard.current[Key.Q].isPressed) PageNextPressScreen();
		if (Keyboard.current[Key.PageDown].isPressed || Keyboard.current[Key.E].isPressed) PagePrevPressScreen();
		if (Keyboard.current[Key.Tab].isPressed) NextTab();
		if (Keyboard.current[Key.Enter].isPressed) FirePressScreen();

		if (curTabID == TAB_PRINT)
		{
			if (Keyboard.current[Key.Q].isPressed) PushOrderUp(null);
			if (Keyboard.current[Key.E].isPressed) PushOrderDown(null);
		}
	}

	/// <summary>
	/// Only the inventory tab reacts. The action works on thingUnderCursor as the last draw left
	/// it.
	/// </summary>
	public override void FirePressScreen()
	{
		switch (curTabID)
		{
			case 0: // INVENTORY TAB
			{
				if (thingUnderCursor == null) break;
				if (thingUnderCursor.ownerHero == null)
				{
					// An unowned thing replaces the selected hero's first thing, which is removed
					// before the new one is added.
					if (Globals.heroList[curHeroTabID].things.Count > 0)
					{
						Globals.heroList[curHeroTabID].DeleteThing(Globals.heroList[curHeroTabID].things[0]);
					}
					Globals.heroList[curHeroTabID].AddThing(thingUnderCursor);
					thingUnderCursor.mainSprite.SetBlink(Color.white, 0.4f);
					Globals.sounds.Play("arkanoid_2");
				}
				else
				{
					// An owned thing is removed from its owner, whichever hero tab is selected.
					thingUnderCursor.ownerHero.DeleteThing(thingUnderCursor);
					Globals.sounds.Play("arkanoid_0");
				}
				break;
			}
		}
	}
				
	public override void EscPressScreen()
	{
	}

	public override void PageNextPressScreen()
	{
		switch(curTabID)
		{
			case 0: //INV
			case TAB_SKILLS:
			{
				// Moves one hero tab up and stops at 0. Unlike PagePrevPressScreen, it does not
				// check heroSubList.
				if(curHeroTabID > 0)
				{
					curHeroTabID--;
					Globals.sounds.Play("counter");
				}
				break;

			}
		}
	}

	public override void PagePrevPressScreen()
	{
		switch(curTabID)
		{
			case 0: //INV
			case TAB_SKILLS:
			{
				// Moves down only within heroList and only onto a hero that is in heroSubList.
				if (curHeroTabID < Globals.heroList.Count-1 && Globals.heroSubList.IndexOf(Globals.heroList[curHeroTabID+1]) >= 0)
				{
					curHeroTabID++;
					Globals.sounds.Play("counter");
				}
				break;
			}
		}
	}
	
	public override void EastPressScreen()
	{
	}
	
	public override void NorthPressScreen()
	{
		// The gamepad north button cycles tabs, as Tab does.
		NextTab();
	}

	public override void CtrlPressScreen(Key key)
	{
	}

	/// <summary>
	/// Directions are 0 up, 1 down, 2 left and 3 right. The cursor is clamped at the grid edges and
	/// does not wrap.
	/// </summary>
	public override void ArrowPressScreen(int dir)
	{
		switch (curTabID)
		{
			case TAB_INVENTORY:
			{
				switch(dir)
				{
					case 3: if (++invCursorCol >= invCols) invCursorCol = invCols-1; break;
					case 2: if (--invCursorCol < 0) invCursorCol = 0; break;
					case 0: if (--invCursorRow < 0) invCursorRow = 0; break;
					case 1: if (++invCursorRow >= invRows) invCursorRow = invRows-1; break;
				}
				break;
			}
			case TAB_PRINT:
			{
				switch(dir)
				{
					case 3: if (++printCursorCol >= printCols) printCursorCol = printCols-1; 
						break;
					case 2: if (--printCursorCol < 0) printCursorCol = 0; 
						break;
					case 0: if (--printCursorRow < 0) printCursorRow = 0; 
						break;
					// Rows clamp to printRows, not to how many schematics the column holds.
					case 1: if (++printCursorRow >= printRows) printCursorRow = printRows-1; 
						break;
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
	
	/// <summary>
	/// Entering from screen 24 hides the retreat tab and sets hideMenuButton false. Any other
	/// source shows both.
	/// </summary>
	public override void OnEnterScreen(int fromScreenID)
	{
		if (fromScreenID == 24)
		{
			hideRetreatTab = true;
			hideMenuButton = false;
		}
		else
		{
			hideRetreatTab = false;
			hideMenuButton = true;
		}
		// The tab resets to 0, so an index from the longer four-tab list cannot stay past the end
		// of the shorter one.
		curTabID = 0;

		tabRes = hideRetreatTab
			? new string[] { "btnInventory", "btnPrint", "lblSkills" }
			: new string[] { "btnInventory", "btnPrint", "lblSkills", "btnRetreat" };
		// The menu button's enabled state takes hideMenuButton exactly as OnEnterScreen set it.
		menuBtn.enabled = hideMenuButton;
	}

	public override void OnLocationComplete()
	{
	}
	public override void OnLocationFailed()
	{
	}


}
