/*
 * Runs the planet map screen. The player picks a location from a list on the left, the planet
 * sprite eases its rotation to that location's angles, and the visit button opens the pre-battle
 * screen for it. Selection and rotation state live on the shared Planet object: locAnglesID, the
 * ax1/ax2 start and target angles, and rotateFlag/rotateTime. RotateToID, the mouse handlers and
 * OnEnterScreen write that state, and DrawScreen reads it each frame to interpolate the shown
 * angles. Entering the screen starts a two-second appear animation whose end can open one of two
 * tutorial hints. MakeDemoDone swaps the navigation buttons for end-of-demo link buttons.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System;

/*
	Map screen
*/
public class ScreenMap : TextScreen
{
	/// <summary>
	/// DrawScreen indexes this by list position, so it gives one label character for each of up to
	/// 16 rows.
	/// </summary>
	public string idsStr = "0123456789ABCDEF";

	/// <summary>
	/// The handlers read and write selection and rotation on this object rather than on the screen.
	/// </summary>
	public Planet planet;

	public Sprite leftArrow,rightArrow;
	public Sprite plateSprite;
	public Sprite currancySprite1, currancySprite2, currancySprite3;
	/// <summary>
	/// Start time for the typed location description; resetting it makes the text type out again.
	/// </summary>
	public float typeTime;

	/// <summary>
	/// While set, DrawScreen runs the spin-and-scale intro timed from appearTime, and clears the
	/// flag once it finishes.
	/// </summary>
	public bool appearFlag;
	public float appearTime;

	/// <summary>
	/// Set by ClickScreen, not ClickRightScreen, for clicks right of the list; it gates drag
	/// rotation until MouseUpScreen.
	/// </summary>
	public bool mouseRightPressed;

	// UI
	public Button visitButton,menuButton,invButton;
	public Button feedButton, wishButton, twitterButton, quitButton;

	// Tutorial
	public InfoWindow hintWin1, hintWin2;

	/// <summary>
	/// One-shot requests consumed when the appear animation ends, each opening its hint window.
	/// </summary>
	public bool tutorialShowRetreat,tutorialShowInv;
	/// <summary>
	/// While true, DrawScreen stops recomputing visitButton.enabled, so the button keeps whatever
	/// state the hint code gave it.
	/// </summary>
	public bool tutorialBlockVisit;
	/// <summary>
	/// While true, invButton is drawn a second time after the other buttons.
	/// </summary>
	public bool tutorialShowInvButton;

	/// <summary>
	/// Start time for the end-of-demo typed text, set in MakeDemoDone.
	/// </summary>
	public float demoTime;
	
	public Color curLocColor,onLocColor,locColor,locFightColor,locCompletedColor,locTitleColor;
	public Color descColor;
	public Color demoTextColor;

	public int[] descWS = new int[]{32,33,34,35,37,38,40,42,44,46};

	/// <summary>
	/// Held in a field so the same delegate instance is added in EnablePlanetEdit and removed in
	/// DisablePlanetEdit; a new lambda at removal would not match the subscribed one.
	/// </summary>
	private Action<char> textInputHandler = (character) =>
	{
		Globals.sprtEditor3D.onCharacterInput(character);
	};

	/// <summary>
	/// Passes 18 as this screen's id, the same value later written to menuFrom, fromWhatScreenID
	/// and preBattleFrom. menuButton and quitButton both bind Escape, so the four link buttons
	/// start disabled and MakeDemoDone swaps which group is enabled.
	/// </summary>
	public ScreenMap():base(18)
	{
		// Both hint windows call EndHint1 when closed, so either one ends the visit block the same
		// way.
		hintWin1 = new InfoWindow(this,0, 38.0f, 27.0f, -2.0f, 40, 14, "hintRetreat", EndHint1);
		hintWin1.AddArrow(1, 21.0f, 24.0f, -2.0f);
		hintWin2 = new InfoWindow(this,0, 38.0f, 22.0f, -2.0f, 40, 16, "hintInventory", EndHint1);
		hintWin2.AddArrow(2, 81.0f, 8.0f, -2.0f);

		menuButton = new Button(1, "btnMenu", 94.0f, 28.0f, -1.0f, 5, 3, 1, 4, PushMenu, Key.Escape, 4, true, "Esc#202020;(#808080;X#202020;)");
		invButton = new Button(1, "btnInventory", 94.0f, 3.0f, 0.0f, 5, 3, 1, 4, PushInventory, Key.Tab, 8, true, "Tab#202020;(#808080;Y#202020;)");
		visitButton = new Button(1, "btnVisit", 1.0f, 3.0f, 0.0f, 5, 3, 2, 4, PushVisit, Key.Enter, 32, true, "Enter#202020;(#808080;A#202020;)");

		buttons.Add(menuButton);
		buttons.Add(invButton);
		buttons.Add(visitButton);

		feedButton = new Button(0, "lblFeedback", 15.0f, 19.0f, 0.0f, 5, 3, 3, 4, PushFeedback, Key.F, 0, true, "");
		wishButton = new Button(0, "lblWishlist", 15.0f, 7.0f, 0.0f, 5, 3, 3, 4, PushWishlist, Key.W, 0, true, "");
		twitterButton = new Button(0, "lblTwitter", 15.0f, 3.0f, 0.0f, 5, 3, 3, 4, PushTwitter, Key.T, 0, true, "");
		quitButton = new Button(1, "btnQuit", 34.0f, 3.0f, 0.0f, 5, 3, 3, 4, PushQuit, Key.Escape, 0, true, "Esc");
		buttons.Add(feedButton);
		buttons.Add(wishButton);
		buttons.Add(twitterButton);
		buttons.Add(quitButton);

		feedButton.enabled = false;
		wishButton.enabled = false;
		twitterButton.enabled = false;
		quitButton.enabled = false;

		// Both arrows get their x and y reassigned in DrawScreen so they flank the selected row.
		leftArrow = new Sprite(Globals.cSprites.cs["LeftCursor2"], 0.0f, 25.0f, -3.5f, true);
		rightArrow = new Sprite(Globals.cSprites.cs["RightCursor2"], 0.0f, 17.0f, -3.5f, true);

		plateSprite = new Sprite(Globals.cSprites.cs["LocationsPlate"], 0.0f, 29.0f, 0.0f, true);
		currancySprite1 = new Sprite(Globals.cSprites.cs["SciceeBig"], 89.0f, 15.0f, 0.0f, true);
		currancySprite2 = new Sprite(Globals.cSprites.cs["GoldreusBig"], 89.0f, 18.0f, 0.0f, true);
		currancySprite3 = new Sprite(Globals.cSprites.cs["PiastreBig"], 89.0f, 21.0f, 0.0f, true);

		curLocColor = Globals.HEX2Color("ffffff");
		onLocColor =  Globals.HEX2Color("bbbbbb");
		locColor =  Globals.HEX2Color("181818");
		locFightColor =  Globals.HEX2Color("aa00ff");
		locTitleColor =  Globals.HEX2Color("00cfde");
		descColor = Globals.HEX2Color("004c52");
		locCompletedColor = Globals.HEX2Color("380868");

		demoTextColor = Globals.HEX2Color("0085de");

		// Always the first planet; nothing in this class reassigns it.
		planet = Globals.planets[0];
	}

	/// <summary>
	/// Sets the global Sprite3D editor flag and sends typed characters to Globals.sprtEditor3D.
	/// Entering and leaving this screen both call DisablePlanetEdit.
	/// </summary>
	public void EnablePlanetEdit()
	{
		Sprite3D.editor_on = true;
		planet.sprt3D.cursorGOS.Show();

		Keyboard.current.onTextInput += textInputHandler;
	}

	/// <summary>
	/// Removing a handler that was never added leaves the event's handler list unchanged, so the
	/// call in OnEnterScreen does not need a matching enable.
	/// </summary>
	public void DisablePlanetEdit()
	{
		Sprite3D.editor_on = false;
		planet.sprt3D.cursorGOS.Hide();
		
		Keyboard.current.onTextInput -= textInputHandler;
	}

	/// <summary>
	/// Keeps visit disabled for 0.1 s after a hint closes. EndPostHint1 is passed as a name string,
	/// so that method's name must stay in step with this literal.
	/// </summary>
	public void EndHint1(InfoWindow win)
	{
		visitButton.enabled = false;
		Globals.CreateDelayCall(this, "EndPostHint1", 0.1f);
	}

	/// <summary>
	/// Also clears tutorialShowInvButton, which stops the extra invButton draw.
	/// </summary>
	public void EndPostHint1()
	{
		tutorialBlockVisit = false;
		visitButton.enabled = true;
		tutorialShowInvButton = false;
	}

	/// <summary>
	/// Setting demoGameState to 3 switches DrawScreen to the end-of-demo layout. The planet sprite
	/// is moved 8 right and 0.5 up, and nothing in this class moves it back.
	/// </summary>
	public void MakeDemoDone()
	{
		Globals.demoGameState = 3;

		menuButton.enabled = false;
		invButton.enabled = false;
		visitButton.enabled = false;

		feedButton.enabled = true;
		wishButton.enabled = true;
		twitterButton.enabled = true;
		quitButton.enabled = true;

		feedButton.selectable = true;
		wishButton.selectable = true;
		twitterButton.selectable = true;
		quitButton.selectable = true;

		EnableCursor(-5.0f);
		AutoSelectCursorButton();

		planet.sprt3D.x += 8.0f;
		planet.sprt3D.y += 0.5f;

		demoTime = Globals.frameStartTime;
	}

	/// <summary>
	/// Ids past the end of locAngles wrap to 0.
	/// </summary>
	public void RotateToID(int id)
	{
		if(id >= planet.locAngles.Count)
			id = 0;

		// Mid-rotation, the new start angles become the current eased pose, so the next rotation
		// starts where the planet is drawn rather than jumping. For example, partway through,
		// easingQuad of the elapsed time blends ax1 toward ax2 the same way DrawScreen does.
		if(planet.rotateFlag)
		{
			float a = Globals.easingQuad(Globals.frameStartTime - planet.rotateTime);
			
			planet.ax1 = planet.ax1*(1.0f - a) + planet.ax2*a;
			planet.ay1 = planet.ay1*(1.0f - a) + planet.ay2*a;
			planet.az1 = planet.az1*(1.0f - a) + planet.az2*a;
		}
		else
		{
			planet.ax1 = planet.ax2;
			planet.ay1 = planet.ay2;
			planet.az1 = planet.az2;
		}

		planet.ax2 = planet.locAngles[id].x;
		planet.ay2 = planet.locAngles[id].y;
		planet.az2 = planet.locAngles[id].z;

		planet.rotateFlag = true;
		planet.rotateTime = Globals.frameStartTime;

		planet.locAnglesID = id;
		// The caption uses locIDs[id], not the list index itself.
		planet.sprt3D.curCaptionID = planet.locIDs[id];
		// Restarts the description typing for the new location.
		typeTime = Globals.frameStartTime;
	}

	/// <summary>
	/// Chooses a feedback form address by Globals.curLNG. zh and zhc share one form, and any
	/// unlisted language uses the en address.
	/// </summary>
	public void PushFeedback(Button btn)
	{
		if(Globals.curLNG == "ru")
			Application.OpenURL("https://docs.google.com/forms/d/e/FEEDBACK_FORM_ID_RU/viewform");
		else if(Globals.curLNG == "en")
			Application.OpenURL("https://docs.google.com/forms/d/e/FEEDBACK_FORM_ID_EN/viewform");
		else if(Globals.curLNG == "zh" || Globals.curLNG == "zhc")
			Application.OpenURL("https://docs.google.com/forms/d/e/FEEDBACK_FORM_ID_ZH/viewform");
		else if(Globals.curLNG == "jp")
			Application.OpenURL("https://docs.google.com/forms/d/e/FEEDBACK_FORM_ID_JP/viewform");
		else if(Globals.curLNG == "kr")
			Application.OpenURL("https://docs.google.com/forms/d/e/FEEDBACK_FORM_ID_KR/viewform");
		else if(Globals.curLNG == "es")
			Application.OpenURL("https://docs.google.com/forms/d/e/FEEDBACK_FORM_ID_ES/viewform");
		else if(Globals.curLNG == "fr")
			Application.OpenURL("https://docs.google.com/forms/d/e/FEEDBACK_FORM_ID_FR/viewform");
		else if(Globals.curLNG == "de")
			Application.OpenURL("https://docs.google.com/forms/d/e/FEEDBACK_FORM_ID_DE/viewform");
		else if(Globals.curLNG == "pt")
			Application.OpenURL("https://docs.google.com/forms/d/e/FEEDBACK_FORM_ID_PT/viewform");
		else if(Globals.curLNG == "pl")
			Application.OpenURL("https://docs.google.com/forms/d/e/FEEDBACK_FORM_ID_PL/viewform");
		else if(Globals.curLNG == "uk")
			Application.OpenURL("https://docs.google.com/forms/d/e/FEEDBACK_FORM_ID_UK/viewform");
		else if(Globals.curLNG == "it")
			Application.OpenURL("https://docs.google.com/forms/d/e/FEEDBACK_FORM_ID_IT/viewform");
		else
			Application.OpenURL("https://docs.google.com/forms/d/e/FEEDBACK_FORM_ID_EN/viewform");
	}

	/// <summary>
	/// Opens a fixed page whatever the language; PushWishlist does the same.
	/// </summary>
	public void PushTwitter(Button btn)
	{
		Application.OpenURL("https://x.com/example_studio");
	}

	public void PushWishlist(Button btn)
	{
		Application.OpenURL("https://store.steampowered.com/app/STEAM_APP_ID/Effulgence_RPG/");
	}

	public void PushQuit(Button btn)
	{
		Globals.main.QuitGame();
	}

	/// <summary>
	/// Only switches to screen 2, which OnEnterScreen labels Menu. PushMenu and PushVisit rely on
	/// that.
	/// </summary>
	public void MakeVisit()
	{
		Globals.ChangeToScreen(2);
	}

	public void PushMenu(Button btn)
	{
		Globals.menuFrom = 18;
		MakeVisit();
	}

	/// <summary>
	/// Sets the inventory's return id to 18 before switching; the cast requires screens[12] to be a
	/// ScreenInventory.
	/// </summary>
	public void PushInventory(Button btn)
	{
		((ScreenInventory)Globals.screens[12]).fromWhatScreenID = 18;
		Globals.ChangeToScreen(12);
	}

	/// <summary>
	/// Locations at 100 completion cannot be visited, and DrawScreen also disables the button for
	/// them. Otherwise it records the selected location's target screen and the return id, then
	/// opens screen 23.
	/// </summary>
	public void PushVisit(Button btn)
	{
		if(planet.locCompleted[planet.locAnglesID] == 100)
			return;

		Globals.preBattleToScreenID = planet.locScreenIDs[planet.locAnglesID];
		Globals.preBattleFrom = 18;
		Globals.ChangeToScreen(23);
		Globals.StartZCUT(10.0f);
	}
	
	public override void LightmapScreen(float t, float dt)
	{
	}

	// Language changed
	public override void OnLNGChangeScreen()
	{
	}

	// CALLBACKS
	// CALLBACKS
	// CALLBACKS

	// Update frame
	public override void DrawScreen(float t, float dt)
	{
		// Sways the arrow by sin(4t), up to ±1 cell, in step with the hint label's sway.
		void draw_arrow(float xx, float yy)
		{
			Globals.RenderString("<=", xx + Mathf.Sin(t*4.0f), yy, -4.0f, locTitleColor, false, true);
		}

		DrawBackEffect(t, dt);
		
		Globals.RenderNextLayer();
		
		DrawSprites(t, dt);
		
		Globals.RenderNextLayer(true, true);

		float a;

		// Eases from ax1 to ax2 over one second. Once elapsed time reaches 1, the flag clears and
		// later frames use ax2 directly. For example, 0.25 s in, each angle is easingQuad(0.25) of
		// the way to its target.
		if(planet.rotateFlag)// rotate to position
		{
			a = t - planet.rotateTime;

			if(a >= 1.0f)
			{
				a = 1.0f;
				planet.rotateFlag = false;
			}

			a = Globals.easingQuad(a);
			
			planet.ax = planet.ax1*(1.0f - a) + planet.ax2*a;
			planet.ay = planet.ay1*(1.0f - a) + planet.ay2*a;
			planet.az = planet.az1*(1.0f - a) + planet.az2*a;
		}
		else
		{
			planet.ax = planet.ax2;
			planet.ay = planet.ay2;
			planet.az = planet.az2;
		}

		// A slow ±5 wobble on two axes; the appear animation adds to it below.
		planet.sprt3D.rotVector.x = 5.0f*Mathf.Sin(0.5f*t);
		planet.sprt3D.rotVector.y = 5.0f*Mathf.Cos(0.5f*t);

		if(appearFlag)
		{
			// Elapsed time is halved, so the intro lasts two seconds. When it ends, any pending
			// hint opens; if both flags are set, both windows open in the same frame.
			a = (t - appearTime)*0.5f;
			
			if(a >= 1.0f)
			{
				a = 1.0f;
				appearFlag = false;

				if(tutorialShowRetreat)
				{
					tutorialShowRetreat = false;
					
					tutorialBlockVisit = true;
					hintWin1.Show();
				}

				if(tutorialShowInv)
				{							
					tutorialShowInvButton = true;
					tutorialShowInv = false;

					tutorialBlockVisit = true;
					hintWin2.Show();
				}
			}

			// Ease-out curve: halfway, 0.5 becomes 0.75. That leaves 7.5 of the extra 30 spin and
			// gives a scale of 0.9 on the way from 0.6 to 1.0.
			a = 1.0f - (1.0f - a)*(1.0f - a);
			
			planet.sprt3D.rotVector.x += (1.0f - a)*30.0f;
			planet.sprt3D.rotVector.y += (1.0f - a)*120.0f;

			planet.sprt3D.scaleVector.x = 0.6f + a*0.4f;
			planet.sprt3D.scaleVector.y = 0.6f + a*0.4f;
			planet.sprt3D.scaleVector.y = 0.6f + a*0.4f;
		}

		planet.Draw(t, dt);

		// State 3 replaces the location list with the demo text and the link buttons.
		if(Globals.demoGameState == 3)
		{
			Globals.RenderTypeStringCR(Globals.S("lblPlayTest2"), t - demoTime, 2.0f, 28.0f, -3.0f, demoTextColor, Globals.COLOR_CREY_F, 30, true, true);
			Globals.RenderTypeStringCR(Globals.S("lblPlayTest"), t - demoTime, 2.0f, 14.0f, -3.0f, demoTextColor, Globals.COLOR_CREY_F, 30, true, true);

			Globals.RenderString("Effulgence RPG", 80.0f, 28.0f, -3.0f, Globals.COLOR_CREY_8, true);
			Globals.RenderString("Playtest #1", 83.0f, 27.0f, -3.0f, Globals.COLOR_CREY_3, true);

			Globals.RenderNextLayer();
			DrawLabels(t, dt);

			Globals.RenderNextLayer();
			DrawFrames(t, dt);
			
			DrawButtons(t, dt);
		}
		else
		{
			plateSprite.Draw(t);

			string s = Globals.S("planetNameBasic");

			// Centres the name on x = 56; a 10-character name starts at 51.
			Globals.RenderString(s, (int)(56.0f - 0.5f*s.Length), 28.0f, -4.0f, Globals.COLOR_CREY_F, Globals.curLNG != "en", true);

			Globals.RenderString(Globals.S("lblLocations"), 2.0f, 28.0f, -4.0f, locTitleColor, true, true);

			// The description key is the location's resource name with "Desc" appended.
			Globals.RenderTypeStringCR(Globals.S(planet.locRes[planet.locAnglesID] + "Desc"), t - typeTime, 1.0f, 10.0f, 9.0f, descColor, Globals.COLOR_CREY_F, descWS, true);

			// Negative completion values hide the progress block.
			if(planet.locCompleted[planet.locAnglesID] >= 0)
			{
				s = Globals.S("lblCompleted");

				Globals.RenderString(s, 29.0f - (int)(0.5f*s.Length), 2.0f, -4.0f, locTitleColor, true);

				s = planet.locCompleted[planet.locAnglesID].ToString();

				// The number starts at x = 28 and the glyph follows its last digit, so a value of
				// 75 puts the glyph at x = 30.
				Globals.RenderString(s, 28.0f, 1.0f, -4.0f, Globals.COLOR_CREY_F, true);
				Globals.RenderChr(37, 28.0f + s.Length, 1.0f, -4.0f, Globals.COLOR_CREY_F*0.4f, true);
			}

			// Row i is drawn at y = 26 - i, and ClickScreen inverts this mapping. Colour follows
			// locState: state 1 is one colour, state 2 uses the fight colour (or the completed
			// colour at 100), and any other state uses the locked colour.
			for (int i=0;i<planet.locRes.Count;i++)
			{
				Color c;

				if(planet.locState[i] == 1)
					c = onLocColor;
				else if(planet.locState[i] == 2)
				{
					if(planet.locCompleted[i] == 100)
						c = locCompletedColor;
					else
						c = locFightColor;
				}
				else
					c = locColor;

				s = Globals.S(planet.locRes[i]);

				Globals.RenderString(s, 5.0f, 26 - i, -4.0f, c, i != planet.locAnglesID || Globals.curLNG != "en", true);

				// Current locations
				if(i == planet.locAnglesID)
				{
					leftArrow.x = 1.0f;
					leftArrow.y = 26 - planet.locAnglesID;
					leftArrow.Draw(t);

					rightArrow.x = 6.0f + s.Length;
					rightArrow.y = 26 - planet.locAnglesID;
					rightArrow.Draw(t);
				}
				else
				{
					// Unselected rows show their idsStr character between two glyphs, dimmed to
					// 40% when locState is 0.
					Globals.RenderChr(91, 1.0f, 26.0f - i, -1.0f, planet.locState[i] > 0 ? Globals.COLOR_CREY_1 : Globals.COLOR_CREY_1*0.4f, false, true);
					Globals.RenderChr(idsStr[i], 2.0f, 26.0f - i, -2.0f, planet.locState[i] > 0 ? locTitleColor : Globals.COLOR_CREY_1, false, true);
					Globals.RenderChr(93, 3.0f, 26.0f - i, -1.0f, planet.locState[i] > 0 ? Globals.COLOR_CREY_1 : Globals.COLOR_CREY_1*0.4f, false, true);
				}

				if(planet.locCompleted[i] == 100)
				{
					Globals.RenderChr(61, 4.0f, 26 - i, -1.0f, Globals.COLOR_CREY_2, false, true);
				}

				// locHint 1 and 2 choose the label. On the selected row, the label and arrow shift
				// 4 cells right, because without the shift the arrow would land at 6 + length,
				// where the right arrow sprite is.
				if(planet.locHint[i] == 1)
				{
					Globals.RenderString(Globals.S("lblHintHeal"), 9.0f + s.Length + Mathf.Sin(t*4.0f) +
						((i == planet.locAnglesID) ? 4.0f : 0.0f), 26 - i, -4.0f, descColor, i != planet.locAnglesID || Globals.curLNG != "en", true);

					draw_arrow(6.0f + s.Length + ((i == planet.locAnglesID) ? 4.0f : 0.0f), 26 - i);
				}
				else if(planet.locHint[i] == 2)
				{
					Globals.RenderString(Globals.S("lblUnlocked"), 9.0f + s.Length + Mathf.Sin(t*4.0f) +
						((i == planet.locAnglesID) ? 4.0f : 0.0f), 26 - i, -4.0f, descColor, i != planet.locAnglesID || Globals.curLNG != "en", true);

					draw_arrow(6.0f + s.Length + ((i == planet.locAnglesID) ? 4.0f : 0.0f), 26 - i);
				}
			}

			// Puts a "+" at x = 0 beside every row that locConnect links to the selected location.
			for (int i=0;i<planet.locConnect[planet.locAnglesID].Length;i++)
				Globals.RenderString("+", 0.0f, 26 - planet.locConnect[planet.locAnglesID][i], -4.0f, Globals.COLOR_CREY_3, false, true);

			// Recomputed every frame unless a tutorial hint holds the visit block.
			if(!tutorialBlockVisit)
				visitButton.enabled = planet.locCompleted[planet.locAnglesID] != 100;

			Globals.RenderNextLayer();
			DrawLabels(t, dt);

			Globals.RenderNextLayer();
			DrawFrames(t, dt);

			DrawButtons(t, dt);

			if(tutorialShowInvButton)
				invButton.Draw(t, true);
		}
	}

	public override void ClickScreen(float x, float y)
	{
		// Clicks at x <= 28 select a row; clicks further right start a drag. The row is round(26.5
		// - y), clamped to the list: y = 24.2 gives round(2.3) = 2. Rows with locState 0 are
		// ignored.
		if(x <= 28.0f)
		{
			int id = Mathf.RoundToInt(26.5f - y);

			if(id < 0)
				id = 0;
			
			if(id >= planet.locAngles.Count)
				id = planet.locAngles.Count - 1;
			
			if(planet.locState[id] > 0)
			{
				planet.locAnglesID = id;
				RotateToID(planet.locAnglesID);
				Globals.sounds.Play("counter");
			}
		}
		else // rotate
		{
			// Stores the press point; MouseMoveScreen measures drag offsets from it.
			mouseRightPressed = true;
			planet.mx = x;
			planet.my = y;
		}
	}
	
	/// <summary>
	/// Starts a one-second eased return from the dragged pose (target plus offsets) back to the
	/// selected location's angles, then zeroes the offsets.
	/// </summary>
	public override void MouseUpScreen(float x, float y)
	{
		if(!mouseRightPressed)
			return;
		
		mouseRightPressed = false;

		planet.ax1 = planet.ax2 + planet.amx;
		planet.ay1 = planet.ay2 + planet.amy;
		planet.az1 = planet.az2;
		
		planet.ax2 = planet.locAngles[planet.locAnglesID].x;
		planet.ay2 = planet.locAngles[planet.locAnglesID].y;
		planet.az2 = planet.locAngles[planet.locAnglesID].z;
		
		planet.rotateFlag = true;
		planet.rotateTime = Globals.frameStartTime;

		planet.amx = 0.0f;
		planet.amy = 0.0f;
	}
	
	public override void MouseMoveScreen(float x, float y)
	{
		if(mouseRightPressed)
		{
			// Horizontal drag turns the y angle at 3 per cell and vertical drag turns the x angle
			// at 6. Moving 2 right while y grows by 1 gives amy = -6 and amx = 6.
			planet.amy = -(x - planet.mx)*3.0f;
			planet.amx = (y - planet.my)*6.0f;
		}
	}
	
	public override void ClickRightScreen(float x, float y, bool down)
	{
	}
	
	// Key pressed
	public override void KeyPressScreen()
	{
		// WASD is read only when no button cursor is active. A and D send directions 2 and 3,
		// which ArrowPressScreen does not handle.
		if(!hasButtonsCursor)
		{
			if(Keyboard.current[Key.W].isPressed)
				ArrowPressScreen(0);
			
			if(Keyboard.current[Key.A].isPressed)
				ArrowPressScreen(2);
			
			if(Keyboard.current[Key.S].isPressed)
				ArrowPressScreen(1);
			
			if(Keyboard.current[Key.D].isPressed)
				ArrowPressScreen(3);
		}

		if(Keyboard.current[Key.PageUp].isPressed)
			ArrowPressScreen(0);
		
		if(Keyboard.current[Key.PageDown].isPressed)
			ArrowPressScreen(1);
	}
	public override void FirePressScreen()
	{
	}

	public override void EscPressScreen()
	{
	}
	
	// Generic press
	public override void PageNextPressScreen()
	{
		ArrowPressScreen(1);
	}
	public override void PagePrevPressScreen()
	{
		ArrowPressScreen(0);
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
	/// Moves the selection to the nearest row above (0) or below (1) whose locState is above 0. If
	/// there is none, the selection stays but the sound still plays.
	/// </summary>
	public override void ArrowPressScreen(int dir)
	{
		switch(dir)
		{
		case 0:
			for(int i=planet.locAnglesID - 1;i>=0;i--)
			{
				if(planet.locState[i] > 0)
				{
					planet.locAnglesID = i;
					RotateToID(planet.locAnglesID);
					break;
				}			
			}

			Globals.sounds.Play("counter");
			break;
			
		case 1:
			for(int i=planet.locAnglesID + 1;i<planet.locState.Count;i++)
			{
				if(planet.locState[i] > 0)
				{
					planet.locAnglesID = i;
					RotateToID(planet.locAnglesID);
					break;
				}			
			}

			Globals.sounds.Play("counter");
			break;
		}
	}
	public override void onCharacterInputScreen(char ch)
	{

	}

	public override void OnLeaveScreen(int toScreenID)
	{
		planet.ClearHint();

		DisablePlanetEdit();
	}

	/// <summary>
	/// Resets the target angles to the selected location without touching ax1 or rotateFlag, then
	/// restarts the intro and the description typing.
	/// </summary>
	public override void OnEnterScreen(int fromScreenID)
	{
		backEffect = planet.backEffect;

		DisablePlanetEdit();

		Globals.StartZCUT(5.0f);

		planet.ax2 = planet.locAngles[planet.locAnglesID].x;
		planet.ay2 = planet.locAngles[planet.locAnglesID].y;
		planet.az2 = planet.locAngles[planet.locAnglesID].z;
			
		planet.sprt3D.curCaptionID = planet.locIDs[planet.locAnglesID];

		appearFlag = true;
		appearTime = Globals.frameStartTime;

		typeTime = Globals.frameStartTime;

		// Music restarts only when arriving from a screen not listed here, so coming back from the
		// menu, the inventory or screens 14 and 16 keeps the current track.
		switch(fromScreenID)
		{
		case 2://Menu
		case 12://Inventory
		case 16:
		case 14:
			break;

		default:
			Globals.music.Stop();
			Globals.music.Play("02", true);
			break;
		}
	}
}
