/*
 * Shows the extras screen, with tabs for credits, a scrolling thanks list and a grid of
 * achievement slots, plus buttons for going back and for opening an external store page. The
 * current tab lives in curTabID, and NextTab, ClickScreen and the screen enter/leave hooks all
 * change it. Whenever the thanks tab is entered or left, EnterThanksTab or LeaveThanksTab runs, so
 * a glyph-script interface language is swapped to "en" while the tab is shown and restored
 * afterwards. DrawScreen then draws the branch for the current tab, timing its animations from
 * creditTime or thanksScrollTime.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class ScreenExtras : TextScreen
{
	/// <summary>
	/// Only 0 and 1 index tabRes. NextTab and ClickScreen only ever produce those two values, so
	/// the negative IDs are reached only if curTabID is set some other way.
	/// </summary>
	public const int TAB_ACHIEV = -1;
	public const int TAB_CREDITS = 0;
	public const int TAB_THANKS = 1;
	public const int TAB_GAMES = -2;
	public string[] tabRes;
	public int curTabID;
	public Sprite slotSprite;
	public Color thanksColor;
	/// <summary>
	/// Filled once in the constructor and shuffled in place every time the thanks tab is entered,
	/// so the name order changes on each visit.
	/// </summary>
	public List<string> thanksList = new List<string>();
	public List<Color> thanksColorList = new List<Color>();
	/// <summary>
	/// These two fields hold the language replaced by EnterThanksTab. LeaveThanksTab restores it
	/// only when the flag is set.
	/// </summary>
	public bool wasGlyphLNGFlag;
	public string wasGlyphLNG;
	/// <summary>
	/// Start time of the thanks scroll. The row positions in DrawScreen are computed from the time
	/// elapsed since this value.
	/// </summary>
	public float thanksScrollTime;
	/// <summary>
	/// Set only in OnEnterScreen, so switching tabs does not restart the typing animation of the
	/// credit lines.
	/// </summary>
	public float creditTime;
	public Color propColor;
	public Color valueColor;
	public Color textColor;
	public Button dlcButton;

	public ScreenExtras()
		: base(28)
	{
		backEffect = new BackEffect(3, "-:-:-:*+g&@W");
		tabRes = new string[2] { "btnExtrasCredits", "btnExtrasThanks" };
		buttons.Add(new Button(1, "btnBack", 94f, 29f, 0f, 5, 3, 1, 4, PushBack, Key.Escape, 16, autoW: true, "Esc#202020;(#808080;B#202020;)", noRes: false));
		buttons.Add(new Button(1, "creditsLine13", 54f, 16f, 0f, 5, 3, 2, 4, PushDLC, Key.Space, 4, autoW: true, "Space#202020;(#808080;X#202020;)", noRes: false));
		// The DLC button was just added last, so buttons[Count - 1] refers to it. DrawScreen
		// toggles its enabled state per tab.
		dlcButton = buttons[buttons.Count - 1];
		slotSprite = new Sprite(Globals.cSprites.cs["CartHeroSlot1"], 0f, 0f, 1f);
		thanksColor = Globals.HEX2Color("34edf3");
		// Trimming also strips a trailing '\r' from files with Windows line endings. Blank lines
		// are dropped, so every entry in thanksList is non-empty.
		foreach (string line in Resources.Load<TextAsset>("Data/thanks_list").text.Split('\n'))
		{
			if (line.Trim().Length != 0)
			{
				thanksList.Add(line.Trim());
			}
		}
		propColor = Globals.COLOR_CREY_4;
		valueColor = Globals.HEX2Color("ff8800");
		textColor = Globals.HEX2Color("5522cc");
	}

	public void PushBack(Button btn)
	{
		Globals.ChangeToScreen(2);
	}

	public void PushDLC(Button btn)
	{
		Application.OpenURL("https://store.steampowered.com/app/4093000/Effulgence_RPG_ASCII_Animations_Supporter_Pack/");
	}

	/// <summary>
	/// Cycles 0 → 1 → 0. Leaving runs before curTabID changes and entering runs after, so language
	/// save and restore stay paired.
	/// </summary>
	public void NextTab()
	{
		if (curTabID == TAB_THANKS)
		{
			LeaveThanksTab();
		}
		curTabID++;
		if (curTabID >= tabRes.Length)
		{
			curTabID = 0;
		}
		if (curTabID == TAB_THANKS)
		{
			EnterThanksTab();
		}
		Globals.sounds.Play("counter");
	}

	/// <summary>
	/// Must be paired with LeaveThanksTab. A second call without a Leave in between would see "en",
	/// clear the flag and lose the saved language.
	/// </summary>
	public void EnterThanksTab()
	{
		if (Globals.curLNG == "jp" || Globals.curLNG == "kr" || Globals.curLNG == "zh" || Globals.curLNG == "zhc")
		{
			wasGlyphLNGFlag = true;
			wasGlyphLNG = Globals.curLNG;
			Globals.curLNG = "en";
			Globals.chrRender.ResetPools();
			OnLNGChangeScreenID(28);
		}
		else
		{
			wasGlyphLNGFlag = false;
		}
		// Walks from the last index down to 1, swapping each slot with one picked by
		// Globals.Range(0, i + 1). This is the Fisher–Yates pattern, and lists with 0 or 1 names
		// are left untouched.
		for (int i = thanksList.Count - 1; i > 0; i--)
		{
			int index = Globals.Range(0, i + 1);
			string value = thanksList[index];
			thanksList[index] = thanksList[i];
			thanksList[i] = value;
		}
		thanksScrollTime = Globals.frameStartTime;
	}

	public void LeaveThanksTab()
	{
		if (wasGlyphLNGFlag)
		{
			Globals.curLNG = wasGlyphLNG;
			Globals.chrRender.ResetPools();
			OnLNGChangeScreenID(28);
		}
	}

	public override void OnLNGChangeScreen()
	{
	}

	/// <summary>
	/// Layers are drawn back to front: background effect, sprites, tabs, the tab content, labels,
	/// then frames and buttons.
	/// </summary>
	public override void DrawScreen(float t, float dt)
	{
		DrawBackEffect(t, dt);
		Globals.RenderNextLayer();
		DrawSprites(t, dt);
		Globals.RenderNextLayer();
		Globals.DrawTabs(tabRes, curTabID, t);
		Globals.RenderNextLayer(isBack: false);
		switch (curTabID)
		{
		case TAB_ACHIEV:
		{
			dlcButton.enabled = false;
			// A 4×7 grid of slots with x = 4 + 13·col (4 to 82) and y = 24 − 6·row (24, 18, 12,
			// 6).
			for (int row = 0; row < 4; row++)
			{
				for (int col = 0; col < 7; col++)
				{
					slotSprite.x = 2 + col * 13 + 2;
					slotSprite.y = 24 - row * 6;
					slotSprite.Draw(t);
				}
			}
			break;
		}
		case TAB_CREDITS:
		{
			dlcButton.enabled = true;
			float line2X = 8f;
			float line2Y = 24f;
			float line7X = 35f;
			float line7Y = 24f;
			float line4X = 8f;
			float line4Y = 18f;
			float line9X = 66f;
			float line9Y = 24f;
			float line10X = 5f;
			float line10Y = 2f;
			float line12X = 54f;
			float line12Y = 12f;
			float line6X = 5f;
			float line6Y = 12f;
			// The elapsed time t − creditTime drives the typing reveal. Property lines use
			// propColor, and the value beneath each one is offset by +2 in x and −2 in y.
			Globals.RenderTypeStringCR(Globals.S("creditsLine2"), t - creditTime, line2X, line2Y, -1f, propColor, Globals.COLOR_CREY_F, 28);
			Globals.RenderTypeStringCR(Globals.S("creditsLine3"), t - creditTime, line2X + 2f, line2Y - 2f, -1f, valueColor, Globals.COLOR_CREY_F, 28);
			Globals.RenderTypeStringCR(Globals.S("creditsLine4"), t - creditTime, line4X, line4Y, -1f, propColor, Globals.COLOR_CREY_F, 28);
			Globals.RenderTypeStringCR(Globals.S("creditsLine5"), t - creditTime, line4X + 2f, line4Y - 2f, -1f, valueColor, Globals.COLOR_CREY_F, 28);
			Globals.RenderTypeStringColoredCR(Globals.S("creditsLine6"), t - creditTime, line6X, line6Y, -1f, textColor, Globals.COLOR_CREY_F, valueColor, 45);
			Globals.RenderTypeStringCR(Globals.S("creditsLine7"), t - creditTime, line7X, line7Y, -1f, propColor, Globals.COLOR_CREY_F, 28);
			Globals.RenderTypeStringCR(Globals.S("creditsLine8"), t - creditTime, line7X + 2f, line7Y - 2f, -1f, valueColor, Globals.COLOR_CREY_F, 28);
			Globals.RenderTypeStringCR(Globals.S("creditsLine9"), t - creditTime, line9X, line9Y, -1f, textColor, Globals.COLOR_CREY_F, 28);
			Globals.RenderTypeStringCR(Globals.S("creditsLine10"), t - creditTime, line10X, line10Y, -1f, Globals.COLOR_CREY_2, Globals.COLOR_CREY_F, 90);
			Globals.RenderTypeStringCR(Globals.S("creditsLine11"), t - creditTime, line10X, line10Y - 1f, -1f, Globals.COLOR_CREY_2, Globals.COLOR_CREY_F, 90);
			Globals.RenderTypeStringColoredCR(Globals.S("creditsLine12"), t - creditTime, line12X, line12Y, -1f, textColor, Globals.COLOR_CREY_F, valueColor, 39);
			break;
		}
		case TAB_THANKS:
		{
			dlcButton.enabled = false;
			float scrollT = t - thanksScrollTime;
			int listRow = 0;
			int screenRows = 25;
			float leftX = 17f;
			float centreX = 48f;
			float rightX = 77f;
			float z = -1f;
			for (int screenRow = 0; screenRow < screenRows; screenRow++)
			{
				// With two rows per second and 25 screen rows, at scrollT = 0 the row index is
				// screenRow − 25, so screen row 24 gets −1 (the heading) and every other screen
				// row is negative and skipped.
				listRow = (int)(scrollT * 2f + screenRow - screenRows);
				// The period is about a third of the name count plus 32 rows. With 30 names that
				// is (int)(9.9999 + 32.5) = 42. In C#, % keeps the sign, so negative indices stay
				// negative.
				listRow %= (int)(thanksList.Count * 0.33333f + screenRows * 1.3f);
				// Row −1 draws the heading just above the first name row.
				if (listRow == -1)
				{
					string text = Globals.S("btnExtrasThanks");
					// Fractional part of the scroll gives smooth sub-row motion; % binds before +,
					// so only scrollT * 2 is wrapped.
					float headingY = 25f - screenRow + scrollT * 2f % 1f;
					float headingAlpha = 1f;
					if (headingY < 2f)
					{
						headingAlpha = headingY - 1f;
					}
					if (headingY > 24f)
					{
						headingAlpha = 1f - (headingY - 24f);
					}
					Globals.RenderString(text, centreX - (int)(0.5f * text.Length), headingY, z, Globals.COLOR_CREY_F * headingAlpha);
				}
				if (listRow < 0)
				{
					continue;
				}
				// Names fade in between y = 1 and y = 2 at the bottom, and fade out between y = 24
				// and y = 25 at the top.
				float rowY = 25f - screenRow + scrollT * 2f % 1f;
				float rowAlpha = 1f;
				if (rowY < 2f)
				{
					rowAlpha = rowY - 1f;
				}
				if (rowY > 24f)
				{
					rowAlpha = 1f - (rowY - 24f);
				}
				// Each list row shows up to three consecutive names, at the left, centre and right
				// columns. The checks stop the last row from overrunning the list.
				int nameID = listRow * 3;
				if (nameID < thanksList.Count)
				{
					string text = thanksList[nameID++];
					Globals.RenderString(text, leftX - (int)(0.5f * text.Length), rowY, z, thanksColor * rowAlpha);
				}
				if (nameID < thanksList.Count)
				{
					string text = thanksList[nameID++];
					Globals.RenderString(text, centreX - (int)(0.5f * text.Length), rowY, z, thanksColor * rowAlpha);
				}
				if (nameID < thanksList.Count)
				{
					string text = thanksList[nameID];
					Globals.RenderString(text, rightX - (int)(0.5f * text.Length), rowY, z, thanksColor * rowAlpha);
				}
			}
			break;
		}
		}
		Globals.RenderNextLayer();
		DrawLabels(t, dt);
		Globals.RenderNextLayer();
		DrawFrames(t, dt);
		DrawButtons(t, dt);
	}

	/// <summary>
	/// A click counts only if it hits a tab other than the current one. The leave/enter pairing
	/// matches NextTab.
	/// </summary>
	public override void ClickScreen(float x, float y)
	{
		int tabIDbyXY = Globals.GetTabIDbyXY(tabRes, x, y);
		if (tabIDbyXY >= 0 && tabIDbyXY < tabRes.Length && tabIDbyXY != curTabID)
		{
			if (curTabID == TAB_THANKS)
			{
				LeaveThanksTab();
			}
			curTabID = tabIDbyXY;
			if (curTabID == TAB_THANKS)
			{
				EnterThanksTab();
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
		if (Keyboard.current[Key.Tab].isPressed)
		{
			NextTab();
		}
	}

	public override void MenuPressScreen()
	{
	}

	public override void FirePressScreen()
	{
	}

	public override void EscPressScreen()
	{
	}

	public override void PageNextPressScreen()
	{
	}

	public override void PagePrevPressScreen()
	{
	}

	public override void EastPressScreen()
	{
	}

	public override void NorthPressScreen()
	{
		NextTab();
	}

	public override void CtrlPressScreen(Key key)
	{
	}

	public override void ArrowPressScreen(int dir)
	{
	}

	public override void ArrowStickPressScreen(int dir)
	{
	}

	public override void onCharacterInputScreen(char ch)
	{
	}

	/// <summary>
	/// Restores the saved language before another screen draws, so other screens never run with the
	/// temporary "en".
	/// </summary>
	public override void OnLeaveScreen(int toScreenID)
	{
		if (curTabID == TAB_THANKS)
		{
			LeaveThanksTab();
		}
	}

	/// <summary>
	/// Reapplies the language swap when the screen is re-entered on the thanks tab, and restarts
	/// the credits typing timer.
	/// </summary>
	public override void OnEnterScreen(int fromScreenID)
	{
		if (curTabID == TAB_THANKS)
		{
			EnterThanksTab();
		}
		creditTime = Globals.frameStartTime;
	}
}
