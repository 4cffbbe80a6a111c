using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class ScreenExtras : TextScreen
{
	public const int TAB_ACHIEV = -1;
	public const int TAB_CREDITS = 0;
	public const int TAB_THANKS = 1;
	public const int TAB_GAMES = -2;
	public string[] tabRes;
	public int curTabID;
	public Sprite slotSprite;
	public Color thanksColor;
	public List<string> thanksList = new List<string>();
	public List<Color> thanksColorList = new List<Color>();
	public bool wasGlyphLNGFlag;
	public string wasGlyphLNG;
	public float thanksScrollTime;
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
		dlcButton = buttons[buttons.Count - 1];
		slotSprite = new Sprite(Globals.cSprites.cs["CartHeroSlot1"], 0f, 0f, 1f);
		thanksColor = Globals.HEX2Color("34edf3");
		string[] array = Resources.Load<TextAsset>("Data/thanks_list").text.Split('\n');
		foreach (string text in array)
		{
			if (text.Trim().Length != 0)
			{
				thanksList.Add(text.Trim());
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

	public void NextTab()
	{
		// Leaving and entering are paired so the stored language is restored before any re-entry
		// overwrites it.
		if (curTabID == 1)
		{
			LeaveThanksTab();
		}
		curTabID++;
		if (curTabID >= tabRes.Length)
		{
			curTabID = 0;
		}
		if (curTabID == 1)
		{
			EnterThanksTab();
		}
		Globals.sounds.Play("counter");
	}

	public void EnterThanksTab()
	{
		// Supporter names are rendered with the Latin glyph set, so these languages switch to
		// English while the tab is open; the old language is stored for LeaveThanksTab.
		if (Globals.curLNG == "jp" || Globals.curLNG == "kr" || Globals.curLNG == "zh" || Globals.curLNG == "zhc")
		{
			wasGlyphLNGFlag = true;
			wasGlyphLNG = Globals.curLNG;
			Globals.curLNG = "en";
			// Glyph pools are rebuilt because the character set changes with the language.
			Globals.chrRender.ResetPools();
			OnLNGChangeScreenID(28);
		}
		else
		{
			wasGlyphLNGFlag = false;
		}
		// Fisher-Yates shuffle, run on every entry to the thanks tab so supporters appear in a new
		// order each visit. Empty or single-entry lists skip the loop.
		for (int num = thanksList.Count - 1; num > 0; num--)
		{
			int index = Globals.Range(0, num + 1);
			string value = thanksList[index];
			thanksList[index] = thanksList[num];
			thanksList[num] = value;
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
		case -1:
		{
			// Disabled on every non-credits tab so Space cannot open the store page from there.
			dlcButton.enabled = false;
			for (int num13 = 0; num13 < 4; num13++)
			{
				for (int num14 = 0; num14 < 7; num14++)
				{
					slotSprite.x = 2 + num14 * 13 + 2;
					slotSprite.y = 24 - num13 * 6;
					slotSprite.Draw(t);
				}
			}
			break;
		}
		case 0:
		{
			dlcButton.enabled = true;
			float num = 8f;
			float num2 = 24f;
			float num3 = 35f;
			float num4 = 24f;
			float num5 = 8f;
			float num6 = 18f;
			float num7 = 66f;
			float num8 = 24f;
			float num9 = 5f;
			float num10 = 2f;
			float num11 = 54f;
			float num12 = 12f;
			float num13 = 5f;
			float num14 = 12f;
			Globals.RenderTypeStringCR(Globals.S("creditsLine2"), t - creditTime, num, num2, -1f, propColor, Globals.COLOR_CREY_F, 28);
			Globals.RenderTypeStringCR(Globals.S("creditsLine3"), t - creditTime, num + 2f, num2 - 2f, -1f, valueColor, Globals.COLOR_CREY_F, 28);
			Globals.RenderTypeStringCR(Globals.S("creditsLine4"), t - creditTime, num5, num6, -1f, propColor, Globals.COLOR_CREY_F, 28);
			Globals.RenderTypeStringCR(Globals.S("creditsLine5"), t - creditTime, num5 + 2f, num6 - 2f, -1f, valueColor, Globals.COLOR_CREY_F, 28);
			Globals.RenderTypeStringColoredCR(Globals.S("creditsLine6"), t - creditTime, num13, num14, -1f, textColor, Globals.COLOR_CREY_F, valueColor, 45);
			Globals.RenderTypeStringCR(Globals.S("creditsLine7"), t - creditTime, num3, num4, -1f, propColor, Globals.COLOR_CREY_F, 28);
			Globals.RenderTypeStringCR(Globals.S("creditsLine8"), t - creditTime, num3 + 2f, num4 - 2f, -1f, valueColor, Globals.COLOR_CREY_F, 28);
			Globals.RenderTypeStringCR(Globals.S("creditsLine9"), t - creditTime, num7, num8, -1f, textColor, Globals.COLOR_CREY_F, 28);
			Globals.RenderTypeStringCR(Globals.S("creditsLine10"), t - creditTime, num9, num10, -1f, Globals.COLOR_CREY_2, Globals.COLOR_CREY_F, 90);
			Globals.RenderTypeStringCR(Globals.S("creditsLine11"), t - creditTime, num9, num10 - 1f, -1f, Globals.COLOR_CREY_2, Globals.COLOR_CREY_F, 90);
			Globals.RenderTypeStringColoredCR(Globals.S("creditsLine12"), t - creditTime, num11, num12, -1f, textColor, Globals.COLOR_CREY_F, valueColor, 39);
			break;
		}
		case 1:
		{
			dlcButton.enabled = false;
			float num19 = t - thanksScrollTime;
			int num17 = 0;
			int num18 = 25;
			float num13 = 17f;
			float num14 = 48f;
			float num20 = 77f;
			float num15 = -1f;
			for (int num16 = 0; num16 < num18; num16++)
			{
				// Row index scrolls at two rows per second; subtracting the row count starts every
				// row negative, so the list enters from below.
				num17 = (int)(num19 * 2f + (float)num16 - (float)num18);
				// Wrap length is one row per three names plus 1.3 screens of blank rows, e.g. 90
				// names gives 30 + 32.5 = 62. A negative value keeps its sign under %, so it stays
				// below 1 until time catches up.
				num17 %= (int)((float)thanksList.Count * 0.33333f + (float)num18 * 1.3f);
				// Row value -1 is the one row just before the first name row, so the heading
				// scrolls in ahead of the list.
				if (num17 == -1)
				{
					string text = Globals.S("btnExtrasThanks");
					// Fractional part of the scroll gives smooth sub-row motion; % binds before +,
					// so only num19 * 2 is wrapped.
					float num24 = 25f - (float)num16 + num19 * 2f % 1f;
					float num25 = 1f;
					// Fades text over the bottom and top rows: alpha goes 0 to 1 between y 1 and 2
					// and 1 to 0 between y 24 and 25.
					if ((double)num24 < 2.0)
					{
						num25 = num24 - 1f;
					}
					if ((double)num24 > 24.0)
					{
						num25 = 1f - (num24 - 24f);
					}
					Globals.RenderString(text, num14 - (int)(0.5f * (float)text.Length), num24, num15, Globals.COLOR_CREY_F * num25);
				}
				if (num17 < 0)
				{
					continue;
				}
				float num21 = 25f - (float)num16 + num19 * 2f % 1f;
				float num22 = 1f;
				if ((double)num21 < 2.0)
				{
					num22 = num21 - 1f;
				}
				if ((double)num21 > 24.0)
				{
					num22 = 1f - (num21 - 24f);
				}
				// Each row shows up to three names in columns centred at x 17, 48 and 77; the
				// bounds checks let the last row hold fewer.
				int num23 = num17 * 3;
				if (num23 < thanksList.Count)
				{
					string text = thanksList[num23++];
					Globals.RenderString(text, num13 - (int)(0.5f * (float)text.Length), num21, num15, thanksColor * num22);
				}
				if (num23 < thanksList.Count)
				{
					string text = thanksList[num23++];
					Globals.RenderString(text, num14 - (int)(0.5f * (float)text.Length), num21, num15, thanksColor * num22);
				}
				if (num23 < thanksList.Count)
				{
					string text = thanksList[num23];
					Globals.RenderString(text, num20 - (int)(0.5f * (float)text.Length), num21, num15, thanksColor * num22);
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

	public override void ClickScreen(float x, float y)
	{
		int tabIDbyXY = Globals.GetTabIDbyXY(tabRes, x, y);
		// Only real tab indices that differ from the current one switch tabs, so clicking the
		// active tab neither reshuffles nor swaps language.
		if (tabIDbyXY >= 0 && tabIDbyXY < tabRes.Length && tabIDbyXY != curTabID)
		{
			if (curTabID == 1)
			{
				LeaveThanksTab();
			}
			curTabID = tabIDbyXY;
			if (curTabID == 1)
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
	/// Restores the language when leaving mid-thanks; OnEnterScreen re-applies it if the screen
	/// reopens on that tab.
	/// </summary>
	public override void OnLeaveScreen(int toScreenID)
	{
		if (curTabID == 1)
		{
			LeaveThanksTab();
		}
	}

	public override void OnEnterScreen(int fromScreenID)
	{
		if (curTabID == 1)
		{
			EnterThanksTab();
		}
		// Credit text types out again from the start each time the screen is shown.
		creditTime = Globals.frameStartTime;
	}
}
