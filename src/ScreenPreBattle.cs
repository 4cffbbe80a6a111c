/*
 * Runs the pre-battle loadout screen, where cartridges from Globals.cartridgeList are assigned to
 * the heroes of Globals.heroSubList before switching to the battle screen. DrawScreen renders hero
 * tabs on the left, a cartCols by cartRows cartridge grid, and a detail panel, and refreshes
 * cartUnderCursor as it goes. Mouse clicks, keys and arrow handlers move cursorX/cursorY inside
 * the grid and curHeroTabID across heroes. FirePressScreen then equips or removes the cartridge
 * under the cursor, so it depends on cartUnderCursor set by an earlier DrawScreen. OnEnterScreen
 * and PushPlay fill empty cartridge and item slots with the first unowned entries.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.InputSystem;
using Unity.Mathematics;


public class ScreenPreBattle : TextScreen
{
    /// <summary>
    /// Grid origin in screen cells: column j sits at cartLeft + j*cartStepX and row i at cartTop -
    /// i*cartStepY, so rows go downward; for example column 2, row 1 lands at x 54, y 18.
    /// </summary>
    public float cartLeft = 30f;
    public float cartTop = 23f;
    public float cartStepX = 12f;
    public float cartStepY = 5f;

    public Sprite heroSlotSprite;
    public Sprite cartSlotSprite;
    public Sprite cursorSprite;

    /// <summary>
    /// Globals.frameStartTime of the last click-fire on the selected cell; another click on that
    /// cell fires only once more than 0.5 passes since then.
    /// </summary>
    public float invCellClickTime;

    /// <summary>
    /// Grid size; with 5 by 3 only the first 15 entries of Globals.cartridgeList are drawn or
    /// selectable.
    /// </summary>
    public int cartCols = 5;
    public int cartRows = 3;

    /// <summary>
    /// Column and row of the grid cursor, held within 0..cartCols-1 and 0..cartRows-1 by
    /// ArrowPressScreen and ClickScreen.
    /// </summary>
    public int cursorX;
    public int cursorY;

    /// <summary>
    /// Index into Globals.heroList (not heroSubList) of the hero that FirePressScreen equips;
    /// ClickScreen and PagePrevPressScreen move it only onto heroes that are also in heroSubList.
    /// </summary>
    public int curHeroTabID;

	/// <summary>
	/// Reset to null at the start of each DrawScreen and set when the cursor cell holds a
	/// cartridge, so it stays null when the cell lies past the end of the list.
	/// </summary>
	public Cartridge cartUnderCursor;
	/// <summary>
	/// Static colours shared with the static property helpers at the bottom; they are assigned in
	/// the constructor.
	/// </summary>
	public static Color colorHeroTabFrame;
	public static Color colorHeroName;
	public static Color colorThingName;
	public static Color colorThingProp;
	public static Color colorThingPropValue;


	public Button playButton;
	/// <summary>
	/// Direction codes passed to ArrowPressScreen; N lowers cursorY because row 0 is the top row.
	/// </summary>
	public const int Dir_N = 0, Dir_S = 1, Dir_W = 2, Dir_E = 3;

	public ScreenPreBattle() : base (23)
    {
        backEffect = new BackEffect(3, "-:-:-:*+g&@W");
		
		// Escape calls PushBack, and the play button, bound to Space and calling PushPlay, is kept
		// in a field so DrawScreen can frame it by its left, top, cols and rows.
		buttons.Add(new Button(1,
        "btnBack", 90, 29, 0, 5, 3, 1, 4, PushBack, Key.Escape, 16, true, "Esc#202020;(#808080;B#202020;)", false, true));
		

		playButton = new Button(1,
        "btnPlay", 74, 3, 0, 5, 3, 3, 4, PushPlay, Key.Space, 4, true, "Space#202020;(#808080;X#202020;)", false, true);

		buttons.Add(playButton);



		heroSlotSprite = new Sprite(Globals.cSprites.cs["CartHeroSlot1"], 0, 0, 1, true);
		cartSlotSprite = new Sprite(Globals.cSprites.cs["CartHeroSlot2"], 0, 0, 1, true);
		cursorSprite = new Sprite(Globals.cSprites.cs["CartCursor1"], 0, 0, 0, true);

		colorHeroTabFrame = Globals.HEX2Color("4a0083");
		colorHeroName = Globals.HEX2Color("ff9d00");
		// Scaling a colour by 1.2 brightens it and by 0.6 darkens it before storing.
		colorThingName = (Globals.HEX2Color("0427bd") * 1.2f);
		colorThingProp = Globals.HEX2Color("707070");
		colorThingPropValue = (Globals.HEX2Color("ff8800") * 0.6f);

	}

    /// <summary>
    /// Returns to the screen recorded in Globals.preBattleFrom; a negative value makes the button
    /// do nothing.
    /// </summary>
    public void PushBack(Button btn)
	{
		if (Globals.preBattleFrom >= 0)
		{
			Globals.ChangeToScreen(Globals.preBattleFrom);
		}
	}
    /// <summary>
    /// Does nothing unless Globals.preBattleToScreenID is non-negative.
    /// </summary>
    public void PushPlay(Button btn)
    {
		if (Globals.preBattleToScreenID >= 0)
		{
			// For each squad hero without items, the first unowned thing of type 1 or 2 is
			// preferred; failing that, the first unowned thing of any type; if neither exists the
			// hero is left empty.
			for (int i = 0; i < Globals.heroSubList.Count; i++)
			{
				if (Globals.heroSubList[i].things.Count <= 0)
				{
					bool set = false;
					for (int j = 0; j < Globals.thingList.Count; j++)
					{
						if (Globals.thingList[j].ownerHero == null)
						{
							if (Globals.thingList[j].type == 1 || Globals.thingList[j].type == 2)
							{
								Globals.heroSubList[i].AddThing(Globals.thingList[j]);
								set = true;
								break;
							}
						}
					}

					if (!set)
					{
						for (int j = 0; j < Globals.thingList.Count; j++)
						{
							if (Globals.thingList[j].ownerHero == null)
							{
								Globals.heroSubList[i].AddThing(Globals.thingList[j]);
								break;
							}
						}
					}
				}
			}

			Globals.ChangeToScreen(Globals.preBattleToScreenID);
			Globals.StartZCUT(10f);

		}
	}

    public override void LightmapScreen(float t, float dt)
    {
        
    }

    public override void OnLNGChangeScreen()
    {
        
    }

    /// <summary>
    /// Each RenderNextLayer call separates passes, so later passes overlay earlier ones:
    /// background, outer frames, hero tabs, hints, empty slots, owner frames, cursor, owner names,
    /// cartridges, the detail panel, then labels, frames and buttons.
    /// </summary>
    public override void DrawScreen(float t, float dt)
    {
		cartUnderCursor = null;

		DrawBackEffect(t, dt);
		Globals.RenderNextLayer(true, false);
		DrawSprites(t, dt);
		Globals.RenderNextLayer(true, false);

		Globals.RenderFrame('|', '-', '+', 2, 28, 1, 92, 28, Cartridge.lineColorE * 0.25f, false, t);
		Globals.RenderFrame('|', '-', '+', 4, 27, 1, 88, 26, Cartridge.lineColorE * 0.5f, false, t);


		float x = 0;
		float y = 0;

		float xx = 10;
		float yy = 25;
		float step = 6;

		string ss;

		Globals.RenderNextLayer(true, true);
		// Hero i is drawn at y = 25 - 6i, so hero 2 sits at y 13; squad members appear in bright
		// grey with a slot, any cartridge and an HP bar, others in dim grey.
		for (int i = 0; i < Globals.heroList.Count; i++)
		{
			ss = Globals.S(Globals.heroList[i].nameResID);
			Globals.heroList[i].idleSprite.x = xx - 1;
			Globals.heroList[i].idleSprite.y = yy - (i * step);
			
			// IndexOf on heroSubList tests squad membership by reference.
			if (Globals.heroSubList.IndexOf(Globals.heroList[i]) >= 0)
			{
				Globals.RenderClearRect(5, yy - (i * step), 22, 5);
				Globals.heroList[i].idleSprite.Draw(t);
				Globals.RenderString(ss, xx - (ss.Length / 2), yy - (i * step) - 3, -1, Globals.COLOR_CREY_5, true, true, false, false);
				
				heroSlotSprite.x = xx + 7;
				heroSlotSprite.y = yy - (i * step);
				heroSlotSprite.Draw(t);
			
				if (Globals.heroList[i].cartridge != null)
                {
					Globals.RenderNextLayer(true, true);
					Globals.heroList[i].cartridge.Draw(xx + 11, yy - (i * step) - 1, -1, t, 3);

				}

				Globals.DrawHP(7, yy - (i * step) - 4, 0, Globals.heroList[i].curHP, Globals.heroList[i].maxHP, true, false, false, 0.4f);


			}
			else
			{
				Globals.heroList[i].idleSprite.Draw(t, null, 1);

				Globals.RenderString(ss, xx - (ss.Length / 2), yy - (i * step) - 3, -1, Globals.COLOR_CREY_2, true, true, false, false);
			}
			// The selected tab is drawn open with a full outline, and other tabs show a closed
			// edge of "|||||".
			if (i == curHeroTabID)
			{
				Globals.RenderChr('|', xx + 17, yy - (i * step) + 1, 0, colorHeroTabFrame * 0.9f, false, true, false);
				Globals.RenderChr('|', xx + 17, yy - (i * step) - 5, 0, colorHeroTabFrame * 0.9f, false, true, false);

				Globals.RenderString(".---------------------", 5, yy - (i * step) + 1, 0, colorHeroTabFrame * 0.9f, false, true, false, false);
				Globals.RenderString("'---------------------", 5, yy - (i * step) - 5, 0, colorHeroTabFrame * 0.9f, false, true, false, false);
				Globals.RenderString(":::::", 5, yy - (i * step), 0, colorHeroTabFrame * 0.9f, false, true, false, true);
			}
			else
			{
				Globals.RenderString("|||||", xx + 17, yy - (i * step), 0, colorHeroTabFrame * 0.5f, false, true, false, true);

				// The extra top '|' is skipped only for the tab just below the selected one: the
				// selected tab's bottom mark at 25 - 6i - 5 is the same cell as the next tab's top
				// at 25 - 6(i+1) + 1.
				if (i == 0 ||
					(Mathf.Abs(i - curHeroTabID) >= 1 && i < curHeroTabID) ||
					(Mathf.Abs(i - curHeroTabID) >= 2 && i > curHeroTabID)
					)
				{
					Globals.RenderChr('|', xx + 17, yy - (i * step) + 1, 0, colorHeroTabFrame * 0.5f, false, true, false);
				}
			}
		}

		Globals.RenderNextLayer(true, true);

		// The rule starts at x 28 and spans 96 - 10 - 18 - 6 = 62 cells, ending at 89, just before
		// the '+' corners at column 90.
		Globals.RenderChr('-', xx + 18, 26, 0, colorHeroTabFrame * 0.9f, Mathf.RoundToInt(96 - xx - 18 - 6), false, true, false);
		Globals.RenderChr('-', xx + 18, 3, 0, colorHeroTabFrame * 0.9f, Mathf.RoundToInt(96 - xx - 18 - 6), false, true, false);
		Globals.RenderChr('+', 90, 26, 0, colorHeroTabFrame * 0.9f, false, true, false);
		Globals.RenderChr('+', 90, 3, 0, colorHeroTabFrame * 0.9f, false, true, false);
		for (int i = 4; i < 26; i++)
		{
			Globals.RenderChr(':', 90, i, 0, colorHeroTabFrame * 0.9f, false, true, false);
		}

		Globals.RenderString("PgUp", 6, 1, 0.05f, Color.green * 0.35f, true, true, false, false);
		Globals.RenderChr('|', 10, 1, 0.05f, Globals.COLOR_CREY_1 * 0.5f, true, true, false);
		Globals.RenderString("PgDn", 11, 1, 0.05f, Color.green * 0.35f, true, true, false, false);
		Globals.RenderChr('/', 16, 1, 0.05f, Globals.COLOR_CREY_1, true, true, false);
		Globals.RenderString("LB", 18, 1, 0.05f, Globals.COLOR_CREY_5, true, true, false, false);
		Globals.RenderChr('|', 20, 1, 0.05f, Globals.COLOR_CREY_1 * 0.5f, true, true, false);
		Globals.RenderString("RB", 21, 1, 0.05f, Globals.COLOR_CREY_5, true, true, false, false);

		

		// Two hint lines at rows 2 and 1 start at cartLeft - 1; x moves by each piece's length so
		// the localized pieces run on in sequence.
		x = cartLeft - 1;
		y = 2;
		ss = Globals.S("lblCursor");
		Globals.RenderString(ss, x, y, -1, Globals.COLOR_CREY_A, true, true, false, false);
		x += ss.Length;
		Globals.RenderChr(':', x, y, -1, Globals.COLOR_CREY_1, true, true, false);
		x += 2;
		ss = Globals.S("lblArrows");
		Globals.RenderString(ss, x, y, -1, Color.green * 0.35f, true, true, false, false);
		x += ss.Length;
		Globals.RenderChr('/', x++, y, -1, Globals.COLOR_CREY_1, true, true, false);
		Globals.RenderString("DPad", x, y, -1, Globals.COLOR_CREY_5, true, true, false, false);

		x = cartLeft - 1;
		y--;
		ss = Globals.S("lblEquip");
		Globals.RenderString(ss, x, y, -1, Globals.COLOR_CREY_A, true, true, false, false);
		x += ss.Length;
		Globals.RenderChr(':', x, y, -1, Globals.COLOR_CREY_1, true, true, false);
		x += 2;
		Globals.RenderString("Enter", x, y, -1, Color.green * 0.35f, true, true, false, false);
		x += 5;
		Globals.RenderChr('/', x++, y, -1, Globals.COLOR_CREY_1, true, true, false);
		Globals.RenderChr('A', x++, y, -1, Globals.COLOR_CREY_5, true, true, false);
		Globals.RenderChr('/', x++, y, -1, Globals.COLOR_CREY_1, true, true, false);
		ss = Globals.S("lblDClick");
		Globals.RenderString(ss, x, y, -1, Globals.COLOR_CREY_5, true, true, false, false);



		Globals.RenderNextLayer(true, true);


		// Empty slot sprites fill every grid cell whatever the list length.
		for (int i = 0; i < cartRows; i++)
		{
			for (int j = 0; j < cartCols; j++)
			{
				cartSlotSprite.x = cartLeft + (j * cartStepX);
				cartSlotSprite.y = cartTop - (i * cartStepY);
				cartSlotSprite.Draw(t);

			}
		}





		// The three grid passes walk cartridgeList in row-major order, with c equal to i*cartCols
		// + j, and stop when c reaches the list end; lbr carries the inner break out to the row
		// loop. This pass frames owned cartridges, and skipped unowned entries still advance c so
		// cells stay aligned with the list.
		int c = 0;
		bool lbr = false;
		Globals.RenderNextLayer(true, true);
		for (int i = 0; i < cartRows; i++)
		{
			for (int j = 0; j < cartCols; j++)
			{
				if (c >= Globals.cartridgeList.Count)
				{
					lbr = true;
					break;
                }

				if (Globals.cartridgeList[c].ownerHero == null)
				{
					c++;
					continue;
				}

				xx = cartLeft + (j * cartStepX) - 2;
				yy = cartTop - (i * cartStepY) + 2;


				ss = Globals.S(Globals.cartridgeList[c].ownerHero.nameResID);

				// Dashes after the owner name pad the top edge to 11 cells: a 5-letter name gives
				// 13 - 5 - 2 = 6 dashes starting at xx + 5.
				for (int k = 0; k < 13 - ss.Length - 2; k++)
                {
					Globals.RenderChr('-', xx + ss.Length + k, yy, -4, Globals.COLOR_CREY_3, false, true, false);
				}

				Globals.RenderString("|||", xx, yy - 1, -4, Globals.COLOR_CREY_3, false, true, false, true);
				Globals.RenderString("|||", xx + 13 - 2, yy - 1, -4, Globals.COLOR_CREY_3, false, true, false, true);
				Globals.RenderString("----------", xx + 1, yy - 5 + 1, -4, Globals.COLOR_CREY_3, false, true, false, false);


				c++;
			}
			if (lbr)
				break;
		}



		Globals.RenderNextLayer(true, true);

		// Uses the same -2/+2 offset as the owner frame, so the cursor outlines the same area.
		cursorSprite.x = cartLeft + (cursorX * cartStepX) - 2;
		cursorSprite.y = cartTop - (cursorY * cartStepY) + 2;
		cursorSprite.Draw(t);


		Globals.RenderNextLayer(true, true);


		// Second pass: owner names drawn on a later layer than the cursor.
		c = 0;
		lbr = false;
		for (int i = 0; i < cartRows; i++)
		{
			for (int j = 0; j < cartCols; j++)
			{
				if (c >= Globals.cartridgeList.Count)
				{
					lbr = true;
					break;
				}
				if (Globals.cartridgeList[c].ownerHero == null)
				{
					c++;
					continue;
				}

				xx = cartLeft + (j * cartStepX) - 2;
				yy = cartTop - (i * cartStepY) + 2;

				ss = Globals.S(Globals.cartridgeList[c].ownerHero.nameResID);


				Globals.RenderString(ss, xx + 1, yy, -4, colorHeroName * 0.5f, true, true, false, false);


				c++;
			}
			if (lbr)
				break;
		}



		Globals.RenderNextLayer(true, true);


		c = 0;
		lbr = false;
		for (int i = 0; i < cartRows; i++)
		{
			for (int j = 0; j < cartCols; j++)
			{
				if (c >= Globals.cartridgeList.Count)
				{
					lbr = true;
					break;
				}

				// Third pass draws every cartridge, owned or not, and records the one in the
				// cursor cell as cartUnderCursor.
				Globals.cartridgeList[c].Draw(cartLeft + (j * cartStepX) + 4, cartTop - (i * cartStepY) + 1, -1, t, 3);


				if (j == cursorX && i == cursorY)
				{
					cartUnderCursor = Globals.cartridgeList[c];
				}

				c++;

			}
			if (lbr)
				break;
		}







		Globals.RenderNextLayer(true, true);












		// The detail panel is anchored at x 30, y 12; the short description wraps at 37 columns.
		x = 30;
		xx = x;
		yy = 12;


		ss = Globals.S("crtDescShort");
		Globals.RenderStringCR(ss, xx + 23, yy - 3, -1, Cartridge.lineColorE, 37, true, true, false);




		if (cartUnderCursor != null)
		{




			ss = Globals.S("crtClass");
			Globals.RenderString(ss, xx, yy - 3, -1, colorThingName * 0.5f, true, true, false, false);
			xx += ss.Length;
			Globals.RenderChr(':', xx, yy - 3, -1, Globals.COLOR_CREY_1, true, true, false);
			xx += 2;
			// Only category 0 lists block, action and ping; other categories show just the class
			// label.
			if (cartUnderCursor.category == 0)
			{
				ss = Globals.S("crtClassShielding");
				Globals.RenderString(ss, xx, yy - 3, -1, colorThingPropValue, true, true, false, false);

				yy -= 5;
				xx = x;

				_render_thingProp(Globals.S("propBlock"), true, ref xx, ref yy);
				_render_thingPropValue(cartUnderCursor.block, "%", ref xx, ref yy);

				yy -= 1;
				xx = x;

				_render_thingProp(Globals.S("crtPropAction"), true, ref xx, ref yy);
				yy -= 1;
				xx = x;

				// Types 0 to 3 each choose an action name and description; any other type value
				// leaves the action line blank. Descriptions wrap at 96 - 8 - xx columns.
				switch (cartUnderCursor.type)
				{
					case 0:
						ss = Globals.S("crtPowerShieldAct");
						Globals.RenderString(ss, xx + 4, yy, -3, colorThingPropValue, true, true, false, false);
						xx += ss.Length + 5;
						Globals.RenderChr('-', xx, yy, -3, Globals.COLOR_CREY_2, false, true, false);
						Globals.RenderStringCR(Globals.S("crtPowerShieldDesc"), xx + 2, yy, -3, Globals.COLOR_CREY_5, Mathf.RoundToInt(96-8 - xx), true, true, false);

						break;

					case 1:
						ss = Globals.S("crtInductorAct");
						Globals.RenderString(ss, xx + 4, yy, -3, colorThingPropValue, true, true, false, false);
						xx += ss.Length + 5;
						Globals.RenderChr('-', xx, yy, -3, Globals.COLOR_CREY_2, false, true, false);
						Globals.RenderStringCR(Globals.S("crtInductorDesc"), xx + 2, yy, -3, Globals.COLOR_CREY_5, Mathf.RoundToInt(96 - 8 - xx), true, true, false);

						break;

					case 2:
						ss = Globals.S("crtEnergyShieldAct");
						Globals.RenderString(ss, xx + 4, yy, -3, colorThingPropValue, true, true, false, false);
						xx += ss.Length + 5;
						Globals.RenderChr('-', xx, yy, -3, Globals.COLOR_CREY_2, false, true, false);
						Globals.RenderStringCR(Globals.S("crtEnergyShieldDesc"), xx + 2, yy, -3, Globals.COLOR_CREY_5, Mathf.RoundToInt(96 - 8 - xx), true, true, false);

						break;

					case 3:
						ss = Globals.S("crtChaosShieldAct");
						Globals.RenderString(ss, xx + 4, yy, -3, colorThingPropValue, true, true, false, false);
						xx += ss.Length + 5;
						Globals.RenderChr('-', xx, yy, -3, Globals.COLOR_CREY_2, false, true, false);
						Globals.RenderStringCR(Globals.S("crtChaosShieldDesc"), xx + 2, yy, -3, Globals.COLOR_CREY_5, Mathf.RoundToInt(96 - 8 - xx), true, true, false);

						break;

				}

				// The ping line is indented 4 cells and drawn without the star marker.
				yy -= 1;
				xx = x + 4;
				_render_thingProp(Globals.S("lblPING"), false, ref xx, ref yy);
				_render_thingPropValue(cartUnderCursor.ping, "", ref xx, ref yy);
			}


		}




		xx = 5;
		Globals.RenderChr('[', xx++, 28, -1, Globals.COLOR_CREY_2, false, true, false);
		ss = Globals.S("crtAssignTitle2");
		Globals.RenderString(ss, xx, 28, -1, Cartridge.lineColorE * 2, true, true, false, false);
		xx += ss.Length;
		Globals.RenderChr(']', xx, 28, -1, Globals.COLOR_CREY_2, false, true, false);
		xx += 2;
		ss = Globals.S("crtAssignTitle");
		Globals.RenderString(ss, xx, 28, -1, Globals.COLOR_CREY_A, true, true, false, false);






		// The frame is one cell larger than the play button on every side.
		Globals.RenderFrame('|', '-', '+', 
			playButton.left - 1, playButton.top + 1, 1, playButton.cols+2, playButton.rows +2, Cartridge.lineColorE * 0.2f, false, t);


		Globals.RenderNextLayer(true, false);

		DrawLabels(t, dt);

		Globals.RenderNextLayer(true, false);

		DrawFrames(t, dt);
		DrawButtons(t, dt);


    }

    /// <summary>
    /// Left of x 27 a click picks a tab: index floor((27 - y)/6), so y 20 gives tab 1, and only
    /// squad heroes can be chosen. Elsewhere the point is shifted by (+2, -3) to match the grid's
    /// drawn offset; for example (52, 21) becomes (54, 18), which is column floor(24/12) = 2 and
    /// row floor(5/5) = 1.
    /// </summary>
    public override void ClickScreen(float x, float y)
    {
		if (x <= 27 && y < 27)
		{
			int tabI = Mathf.FloorToInt((27 - y) / 6);
			if (tabI >= 0 && tabI < Globals.heroList.Count)
			{
				if (Globals.heroSubList.IndexOf(Globals.heroList[tabI]) >= 0)
				{
					curHeroTabID = tabI;
				}
			}

		}
		else
		{
			x += 2;
			y -= 3;

			if (x >= cartLeft && y <= cartTop &&
				x <= cartLeft + (cartCols * cartStepX) &&
				y >= cartTop - (cartRows * cartStepY))
			{
				int xx = Mathf.FloorToInt((x - cartLeft) / cartStepX);
				int yy = Mathf.FloorToInt((cartTop - y) / cartStepY);

				// The bounds test above includes the right and bottom edges, so this check rejects
				// a column of cartCols or a row of cartRows.
				if (xx >= 0 && yy >= 0 && xx < cartCols && yy < cartRows)
				{
					// Clicking the already selected cell acts as a double click and toggles its
					// cartridge; clicking another cell only moves the cursor.
					if (cursorX == xx && cursorY == yy)
					{
						if (Globals.frameStartTime - invCellClickTime > 0.5f)
						{
							FirePressScreen();
							invCellClickTime = Globals.frameStartTime;
						}
					}
					else
					{
						cursorX = xx;
						cursorY = yy;
					}
				}


				

			}
			else
			{
				x -= 2;
				y += 3;
			}
		}

    }

    public override void MouseMoveScreen(float x, float y) { }
    public override void MouseUpScreen(float x, float y) { }

    public override void ClickRightScreen(float x, float y, bool down) { }

    /// <summary>
    /// WASD feed ArrowPressScreen; PageUp or Q moves to the tab above and PageDown or E to the tab
    /// below; Enter toggles the cartridge under the cursor.
    /// </summary>
    public override void KeyPressScreen()
    {

		if (Keyboard.current[Key.W].isPressed) ArrowPressScreen(Dir_N);
		if (Keyboard.current[Key.A].isPressed) ArrowPressScreen(Dir_W);

		if (Keyboard.current[Key.S].isPressed) ArrowPressScreen(Dir_S);
		if (Keyboard.current[Key.D].isPressed) ArrowPressScreen(Dir_E);


		if (Keyboard.current[Key.PageUp].isPressed || Keyboard.current[Key.Q].isPressed) PageNextPressScreen();
		if (Keyboard.current[Key.PageDown].isPressed || Keyboard.current[Key.E].isPressed) PagePrevPressScreen();

		if (Keyboard.current[Key.Enter].isPressed) FirePressScreen();

	}

    /// <summary>
    /// An unowned cartridge replaces whatever the current tab's hero holds; a cartridge owned by
    /// any hero is taken off that owner instead, and each outcome plays its own sound.
    /// </summary>
    public override void FirePressScreen()
    {
        if (cartUnderCursor == null)
            return;

		Hero h = cartUnderCursor.ownerHero;

		if (cartUnderCursor.ownerHero == null)
        {
			if (Globals.heroList[curHeroTabID].cartridge != null)
            {
				Globals.heroList[curHeroTabID].DeleteCartridge(Globals.heroList[curHeroTabID].cartridge);


			}

			Globals.heroList[curHeroTabID].AddCartridge(cartUnderCursor);
			Globals.sounds.Play("arkanoid_2");
		}
		else
        {
			h.DeleteCartridge(cartUnderCursor);
			Globals.sounds.Play("arkanoid_0");
		}

    }

    public override void EscPressScreen()
    {
	}

    /// <summary>
    /// Moves the tab selection up one index and stops at 0; unlike PagePrevPressScreen it does not
    /// check squad membership.
    /// </summary>
    public override void PageNextPressScreen()
    {
        if ((curHeroTabID <= 0))
            return;

        curHeroTabID--;
		Globals.sounds.Play("counter");
	}

    /// <summary>
    /// Moves down one tab only when the next hero in heroList is in the squad, so the selection
    /// cannot move onto a non-squad hero this way.
    /// </summary>
    public override void PagePrevPressScreen()
    {
		if ((curHeroTabID >= Globals.heroList.Count-1))
			return;

		if (Globals.heroSubList.IndexOf(Globals.heroList[curHeroTabID+1]) < 0)
			return;

		curHeroTabID++;
		Globals.sounds.Play("counter");

	}

    public override void EastPressScreen()
    {
        
    }
    public override void NorthPressScreen()
    {
        
    }

    public override void CtrlPressScreen(Key key)
    {
        
    }

    /// <summary>
    /// Each direction steps the cursor one cell and clamps it back onto the edge row or column when
    /// it would leave the grid.
    /// </summary>
    public override void ArrowPressScreen(int dir)
    {
		switch (dir)
		{
			case Dir_E:

				cursorX++;
                if (cursorX >= cartCols)
                {
					cursorX = cartCols - 1;
					return;
                }
				break;

			case Dir_W:

				cursorX--;
				if (cursorX < 0)
				{
					cursorX = 0;
					return;
				}

				break;

			case Dir_N:

				cursorY--;
				if (cursorY < 0)
				{
					cursorY = 0;
					return;
				}

				break;

			case Dir_S:

				cursorY++;
				if (cursorY >= cartRows)
				{
					cursorY = cartRows - 1;
					return;
				}

				break;

		}





	}

    public override void ArrowStickPressScreen(int dir)
    {
        
    }

    public override void onCharacterInputScreen(char ch)
    {
        
    }

    public override void OnLeaveScreen(int toScreenID)
    {
    }

    /// <summary>
    /// Gives each squad hero that has no cartridge the first unowned one, in list order.
    /// </summary>
    public override void OnEnterScreen(int fromScreenID)
    {
        for (int i = 0; i < Globals.heroSubList.Count; i++)
        {
            if (Globals.heroSubList[i].cartridge == null)
			{
                for (int j = 0; j < Globals.cartridgeList.Count; j++)
                {
                    if (Globals.cartridgeList[j].ownerHero == null)
                    {
						Globals.heroSubList[i].AddCartridge(Globals.cartridgeList[j]);
                        break;
                    }

				}

            }


        }

    }

	public override void OnLocationComplete()
	{
	}

	public override void OnLocationFailed()
	{
	}

	/// <summary>
	/// Draws an optional star plus a space, then the label and a colon, leaving x two cells past
	/// the colon; y is only read.
	/// </summary>
	private static void _render_thingProp(string ss, bool drawStar, ref float x, ref float y)
	{
		if (drawStar)
		{
			Globals.RenderChr('*', x, y, -3, colorThingName * 0.5f, false, true, false);
			x += 2;
		}
		Globals.RenderString(ss, x, y, -3, colorThingProp, true, true, false, false);
		x += ss.Length;
		Globals.RenderChr(':', x, y, -3, Globals.COLOR_CREY_1, false, true, false);
		x += 2;
	}

	/// <summary>
	/// Draws the number, moves x by its digit count from Globals.GetDigitsCount, then appends the
	/// suffix unless it is empty.
	/// </summary>
	private static void _render_thingPropValue(int val, string ss, ref float x, ref float y)
	{
		Globals.RenderString(val.ToString(), x, y, -3, colorThingPropValue, true, true, false, false);
		x += Globals.GetDigitsCount(val);

		if (ss != "")
		{
			Globals.RenderString(ss, x, y, -3, Globals.COLOR_CREY_1, true, true, false, false);
			x += ss.Length;
		}
	}
}
