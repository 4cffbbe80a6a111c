/*
 * Shows the inn screen: the heroes and their pets stand in front of an inn sprite, and a check-in
 * restores their HP. OnEnterScreen builds heroPetList from the global hero and pet lists and lays
 * the sprites out in a centred row. PushCheckIn sets innWorkFlag, turns the inn and party sprites
 * into sand, and schedules InnAppear after 2.5 s and InnWorkDone after 5.5 s. While the flag is
 * set, the back, inventory and visit actions do nothing, and DrawScreen hides the HP bars, the inn
 * info box and the left arrow. DrawScreen also draws wavy ground bands and fire, and removes sand
 * grains at fixed time steps.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class ScreenInn : TextScreen
{
	public Sprite innLowSprite;
	public Sprite innMidSprite;
	public Sprite innHighSprite;
	public Sprite skillUpSprite;
	public Sprite arrLeftSprite;
	public Sprite arrRightSprite;
	/// <summary>
	/// Each hero is followed directly by the pets it owns, which is the order OnEnterScreen uses
	/// for layout.
	/// </summary>
	public List<Hero> heroPetList = new List<Hero>();
	public Color colorTitle;
	public Color colorSubTitle;
	public Color colorLabels;
	public Color colorGround;
	public int sandMode = -3;
	public Color mainColor;
	public Sandbox sand;
	public float sandTime;
	public float healTime;
	public Texture2D blackTex;
	public GameObjectSprite fadeBackRect;
	/// <summary>
	/// Set for the whole check-in sequence, from PushCheckIn until InnWorkDone. The delayed calls
	/// are the only thing that clear it.
	/// </summary>
	public bool innWorkFlag;
	public Button innButton;
	public Button skillButton;
	public Button backButton;
	public Button checkButton;

	public ScreenInn()
		: base(16)
	{
		backEffect = new BackEffect(3, "-:-:-:*+g&@W");
		// Back, check-in and visit buttons are stored in fields so their enabled state can be
		// toggled later.
		backButton = new Button(1, "btnBack", 94f, 28f, -1f, 5, 3, 1, 4, PushBack, Key.Escape, 16, autoW: true, "Esc#202020;(#808080;B#202020;)", noRes: false);
		buttons.Add(backButton);
		checkButton = new Button(1, "btnCheckIn", 22f, 15f, 0f, 5, 3, 3, 4, PushCheckIn, Key.C, 32, autoW: true, "C#202020;(#808080;A#202020;)", noRes: false);
		buttons.Add(checkButton);
		// Points at the same Button as checkButton: it was the last one added. OnEnterScreen and
		// the check-in sequence both set its enabled state.
		innButton = buttons[buttons.Count - 1];
		buttons.Add(new Button(1, "btnVisit", 72f, 15f, 0f, 5, 3, 3, 4, PushVisit, Key.V, 4, autoW: true, "V#202020;(#808080;X#202020;)", noRes: false));
		skillButton = buttons[buttons.Count - 1];
		buttons.Add(new Button(1, "btnInventory", 94f, 3f, 0f, 5, 3, 1, 4, PushInventory, Key.Tab, 8, autoW: true, "Tab#202020;(#808080;Y#202020;)", noRes: false));
		innHighSprite = new Sprite(Globals.cSprites.cs["InnHigh"], -0.5f, 29f, 0f);
		innMidSprite = new Sprite(Globals.cSprites.cs["InnMid"], -0.5f, 20f, 0f);
		innLowSprite = new Sprite(Globals.cSprites.cs["InnLow"], -0.5f, 14f, 0f);
		innHighSprite.fadeColor = Color.white;
		innMidSprite.fadeColor = Color.white;
		innLowSprite.fadeColor = Color.white;
		skillUpSprite = new Sprite(Globals.cSprites.cs["SkillUp"], 73f, 25f, 0f);
		skillUpSprite.fadeColor = Color.white;
		colorTitle = Globals.HEX2Color("9721ff");
		colorSubTitle = colorTitle * 0.5f;
		colorLabels = Globals.HEX2Color("666666");
		colorGround = Globals.HEX2Color("030806");
		mainColor = Globals.HEX2Color("5200FF");
		fire = new Fire(96, 30, 0f, 29f, 5f, makeBottomFire: true, 3);
		fire.burnCount = 1f;
		fire.perlinScale = 0.1f;
		fire.speed = 3f;
		fire.fadeSpeed = 1.5f;
		fire.perlinStickness = 50f;
		fire.SetColors(new Color[6]
		{
			Globals.ColorByHEX("308060") * 0.3f,
			Globals.ColorByHEX("308060"),
			Globals.ColorByHEX("308060") * 0.2f,
			Globals.ColorByHEX("308060") * 0.15f,
			Globals.ColorByHEX("308060") * 0.1f,
			Globals.ColorByHEX("308060") * 0.1f
		});
		fire.patternStr = new string[10] { "+++++++.++", "++%+H++%.+", "++++.++%++", "++.+E+++.+", "++%++++%++", "++.+A+++.+", "++%++++%+.", "++++L.++++", "+++%+.+%++", "+++++++.++" };
		arrLeftSprite = new Sprite(Globals.cSprites.cs["DiagonalArrowLeft"], 19f, 12f, 0f);
		arrRightSprite = new Sprite(Globals.cSprites.cs["DiagonalArrowRight"], 71f, 12f, 0f);
		flyCaption = new FlyCaption(4f, 2f, 3, new Color[1] { Globals.HEX2Color("00FF00") }, modeAcceleration: true);
		blackTex = Globals.CreateColorTexture(Color.black);
		fadeBackRect = new GameObjectSprite(Globals.CreatePixelSpriteWH(blackTex, 48f * 48, 27f * 48));
		fadeBackRect.go.transform.position = Globals.UnitVector(48f, 15f, -7f);
		fadeBackRect.SetAlpha(0f);
		fadeBackRect.Hide();
		// Builds a 100×32 map with a '#' border: two wall columns on each side of a 96-cell
		// interior, plus a full top and bottom row. This matches the Sandbox size and its x origin
		// of −2.
		string sandMap = new string('#', 100);
		for (int i = 0; i < 30; i++)
		{
			sandMap += "\n##" + new string(' ', 96) + "##";
		}
		sandMap += "\n" + new string('#', 100);
		sand = new Sandbox(100, 32, -2f, 30f, 0f, false, 1, 0.5f, sandMap, false);
		sand.SetAnchor(50f, 32f, 2.3f);
	}

	public void PushBack(Button btn)
	{
		if (!innWorkFlag)
		{
			Globals.ChangeToScreen(24);
		}
	}

	public void PushInventory(Button btn)
	{
		if (!innWorkFlag)
		{
			((ScreenInventory)Globals.screens[12]).fromWhatScreenID = 16;
			Globals.ChangeToScreen(12);
		}
	}

	/// <summary>
	/// Runs 2.5 s into check-in. The inn fades in over 7 s and each party sprite over 3 s, and
	/// every HP is set to maxHP here, before InnWorkDone shows the "100% HP" captions.
	/// </summary>
	public void InnAppear()
	{
		innHighSprite.SetAppear(Globals.frameStartTime, 7f, new Vector3(8f, 15f, -2f), new Vector3(1f, 1f, 5f));
		innMidSprite.SetAppear(Globals.frameStartTime, 7f, new Vector3(8f, 15f, -2f), new Vector3(1f, 1f, 5f));
		innLowSprite.SetAppear(Globals.frameStartTime, 7f, new Vector3(8f, 15f, -2f), new Vector3(1f, 1f, 5f));
		innHighSprite.Show();
		innMidSprite.Show();
		innLowSprite.Show();
		for (int i = 0; i < heroPetList.Count; i++)
		{
			heroPetList[i].idleSprite.SetAppear(Globals.frameStartTime, 3f, new Vector3(0f, 3f, -2f), new Vector3(1f, 1f, 5f));
			heroPetList[i].idleSprite.Show();
			heroPetList[i].curHP = heroPetList[i].maxHP;
		}
		Globals.CreateDelayCall(this, "InnAppearSound", 0.7f);
	}

	public void InnAppearSound()
	{
		Globals.sounds.Play("appear");
	}

	/// <summary>
	/// Ends the sequence started by PushCheckIn: it unlocks input and adds one caption per party
	/// member.
	/// </summary>
	public void InnWorkDone()
	{
		innWorkFlag = false;
		innButton.enabled = true;
		for (int i = 0; i < heroPetList.Count; i++)
		{
			// The caption's first coordinate is crY − 1, and OnEnterScreen sets crY to the
			// sprite's horizontal centre minus 2.
			flyCaption.Add("100% HP", heroPetList[i].idleSprite.crY - 1f, heroPetList[i].idleSprite.y + 1f, -3f);
		}
		Globals.sounds.Play("arkanoid_0");
	}

	public void PushCheckIn(Button btn)
	{
		if (innWorkFlag)
		{
			return;
		}
		innWorkFlag = true;
		innButton.enabled = false;
		// Each sprite's current frame is copied into the sandbox at its rounded position, shifted
		// by one row and two columns. The live sprites are hidden afterwards, so only the sand
		// copies show while they crumble.
		sand.AddSprite(innHighSprite, Mathf.RoundToInt(innHighSprite.y) + 1, Mathf.RoundToInt(innHighSprite.x) + 2, innHighSprite.curFrame, Globals.frameStartTime, 0.2f, 0.03f);
		sand.AddSprite(innMidSprite, Mathf.RoundToInt(innMidSprite.y) + 1, Mathf.RoundToInt(innMidSprite.x) + 2, innMidSprite.curFrame, Globals.frameStartTime, 0.2f, 0.03f);
		sand.AddSprite(innLowSprite, Mathf.RoundToInt(innLowSprite.y) + 1, Mathf.RoundToInt(innLowSprite.x) + 2, innLowSprite.curFrame, Globals.frameStartTime, 0.2f, 0.03f);
		innHighSprite.Hide();
		innMidSprite.Hide();
		innLowSprite.Hide();
		for (int i = 0; i < heroPetList.Count; i++)
		{
			sand.AddSprite(heroPetList[i].idleSprite, Mathf.RoundToInt(heroPetList[i].idleSprite.y) + 1, Mathf.RoundToInt(heroPetList[i].idleSprite.x) + 2, heroPetList[i].idleSprite.curFrame, Globals.frameStartTime, 0.2f, 0.03f);
			heroPetList[i].idleSprite.Hide();
		}
		// The two delays are measured from this same moment, so the reappearance starts 3 s before
		// input is unlocked again.
		Globals.CreateDelayCall(this, "InnAppear", 2.5f);
		Globals.CreateDelayCall(this, "InnWorkDone", 5.5f);
		Globals.sounds.Play("disappear");
	}

	public void PushVisit(Button btn)
	{
		if (!innWorkFlag)
		{
			Globals.ChangeToScreen(17);
		}
	}

	public override void LightmapScreen(float t, float dt)
	{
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
		// Draws two bands of six rows each, with 96 columns per row. Every row follows a sine wave
		// in y. A character brightens when a time-shifted sine of the same phase exceeds 0.8,
		// which makes highlights run along the row.
		string groundChars = "-+-=-=-*-=";
		int groundRow = 0;
		for (int i = 0; i < 6; i++)
		{
			for (int j = 0; j < 96; j++)
			{
				float y = 6f - groundRow + Mathf.Sin((0.3f + i * 0.0005f) * j + 0.1f * i + 1f) * 0.5f;
				if (Mathf.Sin((0.3f + i * 0.0005f) * j + 0.1f * i + 1f + t * (1f + i * 0.3f)) > 0.8f)
				{
					// The character pattern is fixed per cell. For example, i = 0, j = 1 gives 7 %
					// 10 = 7, which is '*'.
					Globals.RenderChr(groundChars[(i * 777 + j * 7 + i * 77) % 10], j, y, 40f, colorGround * 1.2f, isWide: false);
				}
				else
				{
					Globals.RenderChr(groundChars[(i * 777 + j * 7 + i * 77) % 10], j, y, 40f, colorGround * 0.3f, isWide: false);
				}
			}
			groundRow++;
		}
		Globals.RenderNextLayer(isBack: false);
		fire.Draw(t, dt);
		Globals.RenderNextLayer();
		// The second band starts four rows lower, has a larger wave amplitude (1.1) and brighter
		// colours, and uses k·2·777 so its character pattern differs from the first band.
		groundRow = 4;
		for (int k = 0; k < 6; k++)
		{
			for (int l = 0; l < 96; l++)
			{
				float y = 6f - groundRow + Mathf.Sin((0.1f + k * 0.0005f) * l + 0.1f * k + 2f) * 1.1f;
				if (Mathf.Sin((0.1f + k * 0.0005f) * l + 0.1f * k + 2f + t * (1f + k * 0.3f)) > 0.8f)
				{
					Globals.RenderChr(groundChars[(k * 2 * 777 + l * 7 + k * 77) % 10], l, y, 40f, colorGround * 4f, isWide: false);
				}
				else
				{
					Globals.RenderChr(groundChars[(k * 2 * 777 + l * 7 + k * 77) % 10], l, y, 40f, colorGround, isWide: false);
				}
			}
			groundRow++;
		}
		Globals.RenderNextLayer();
		innLowSprite.Draw(t);
		innMidSprite.Draw(t);
		innHighSprite.Draw(t);
		skillUpSprite.Draw(t);
		Globals.RenderNextLayer();
		// Advances in fixed 0.05 s steps. Each step deletes eight random sand cells, so the
		// dissolved sprites thin out at a rate that does not depend on frame rate.
		if (t >= sandTime)
		{
			sandTime = t + 0.05f;
			sandMode++;
			for (int m = 0; m < 8; m++)
			{
				sand.DeleteRandomSand();
			}
		}
		sand.Draw(t);
		for (int n = 0; n < heroPetList.Count; n++)
		{
			heroPetList[n].idleSprite.Draw(t);
			// HP bars are hidden during check-in because the sprites are either sand or fading in
			// at that time.
			if (!innWorkFlag)
			{
				Globals.DrawHP(heroPetList[n].idleSprite.crX, 1f, -5f, heroPetList[n].curHP, heroPetList[n].maxHP);
			}
		}
		Globals.RenderNextLayer(isBack: false);
		flyCaption.Draw(t, dt, true);
		Globals.RenderNextLayer(isBack: false);
		string caption = Globals.S("locnameInn");
		// Centres the title on column 48. For example, a 5-character caption gives 48 − 2 = 46.
		// Character 45 (a hyphen) then underlines each title column.
		float titleX = 48f - Mathf.Floor(caption.Length * 0.5f);
		Globals.RenderString(caption, titleX, 28f, -5f, colorTitle);
		for (int col = 0; col < caption.Length; col++)
		{
			Globals.RenderChr(45, titleX + col, 27f, -5f, colorSubTitle * 0.3f);
		}
		// The inn description box is hidden during check-in. The skill-up box below it is always
		// drawn.
		if (!innWorkFlag)
		{
			float innBoxX = 10f;
			float innBoxY = 19f;
			Globals.RenderClearRect(innBoxX, innBoxY, 24, 6);
			Globals.RenderFrame('|', '=', '+', innBoxX, innBoxY, 0f, 24, 6, Globals.COLOR_CREY_2 * 0.8f);
			caption = Globals.S("locdesInn1");
			Globals.RenderStringCR(caption, innBoxX + 2f, innBoxY - 1f, -5f, colorLabels, 22);
			caption = Globals.S("innAllBooked");
			Globals.RenderStringCR(caption, innBoxX + 2f, innBoxY - 3f, -5f, colorSubTitle, 26);
		}
		float skillBoxX = 60f;
		float skillBoxY = 19f;
		Globals.RenderClearRect(skillBoxX, skillBoxY, 24, 6);
		Globals.RenderFrame('|', '=', '+', skillBoxX, skillBoxY, 0f, 24, 6, Globals.COLOR_CREY_2 * 0.8f);
		caption = Globals.S("locdesSkillUp1");
		Globals.RenderStringCR(caption, skillBoxX + 2f, skillBoxY - 1f, -5f, colorLabels, 22);
		if (!innWorkFlag)
		{
			arrLeftSprite.Draw(t);
		}
		arrRightSprite.Draw(t);
		Globals.RenderNextLayer();
		DrawLabels(t, dt);
		Globals.RenderNextLayer();
		DrawFrames(t, dt);
		DrawButtons(t, dt);
	}

	public override void ClickScreen(float x, float y)
	{
	}

	public override void MouseMoveScreen(float x, float y)
	{
	}

	public override void ClickRightScreen(float x, float y, bool down)
	{
	}

	public override void KeyPressScreen()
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
	}

	public override void CtrlPressScreen(Key key)
	{
	}

	public override void ArrowPressScreen(int dir)
	{
	}

	public override void onCharacterInputScreen(char ch)
	{
	}

	public override void OnLeaveScreen(int toScreenID)
	{
	}

	/// <summary>
	/// Rebuilds the party on every entry, so changes to heroSubList or the pet list made on other
	/// screens are picked up.
	/// </summary>
	public override void OnEnterScreen(int fromScreenID)
	{
		heroPetList.Clear();
		for (int i = 0; i < Globals.heroSubList.Count; i++)
		{
			heroPetList.Add(Globals.heroSubList[i]);
			for (int j = 0; j < Globals.petsMeshesSubList.Count; j++)
			{
				// Only meshes with type 2 are cast to HeroPet and matched to the current hero by
				// ownerHero.
				if (Globals.petsMeshesSubList[j].type == 2 && ((HeroPet)Globals.petsMeshesSubList[j]).ownerHero == Globals.heroSubList[i])
				{
					heroPetList.Add(Globals.petsMeshesSubList[j]);
				}
			}
		}
		for (int k = 0; k < heroPetList.Count; k++)
		{
			// Sprites are spaced 10 columns apart and centred on x = 48. With three members the
			// centres are 38, 48 and 58, and each x is then shifted left by half the sprite width.
			heroPetList[k].idleSprite.x = (int)(48f - (heroPetList.Count - 1) * 5f + k * 10f - 0.5f * heroPetList[k].idleSprite.cs.cols);
			heroPetList[k].idleSprite.y = 2f + heroPetList[k].idleSprite.cs.rows;
			heroPetList[k].idleSprite.z = -5f;
			// Centres the HP text under the sprite. For maxHP 120 the width is 3·2 + 1 = 7, so crX
			// = floor(centre − 3.5).
			heroPetList[k].idleSprite.crX = Mathf.Floor(heroPetList[k].idleSprite.x + 0.5f * heroPetList[k].idleSprite.cs.cols - 0.5f * (Globals.GetDigitsCount(heroPetList[k].maxHP) * 2 + 1f));
			heroPetList[k].idleSprite.crY = Mathf.Floor(heroPetList[k].idleSprite.x + 0.5f * heroPetList[k].idleSprite.cs.cols - 2f);
			heroPetList[k].idleSprite.fadeColor = Color.white;
		}
		// Check-in is available only when the "HAVE_RES_BAG" dialog flag is set.
		checkButton.enabled = Globals.miniDialogFlags["HAVE_RES_BAG"];
		Globals.StartZCUT(5f);
	}
}
