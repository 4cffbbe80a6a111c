/*
 * Runs the highway battle location. The constructor builds the console button, a hint window, fire
 * and caption effects, a scripted battle program and a 10×7 grid of road sprites. DrawScreen
 * redraws everything each frame in a fixed layer order: lights, scrolling road, heroes, bosses,
 * info bars, fire, captions, title, frames, dialogs and buttons. The Run* program steps disable
 * the screen buttons and start a two-sided dialog after a delay; the dialog's final callback
 * re-enables the buttons, ends the turn and shows the HP bars again. All input handlers forward
 * straight to battleController, and OnEnterScreen rebuilds the hero list before handing control to
 * it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class ScreenHighway : TextScreen
{
	/// <summary>
	/// Indexed [column][row]: 10 columns of 7 sprites each, where row 0 sits at y=9 and row 6 at
	/// y=3.
	/// </summary>
	public List<List<Sprite>> sprtGrid = new List<List<Sprite>>();
	/// <summary>
	/// Grows by 1.5 per second of frame time in DrawScreen and drives the horizontal scroll of
	/// every road sprite.
	/// </summary>
	public float roadShift;
	public Color titleColor;

	/// <summary>
	/// Both boss dialogs (StartBossDialog and StartBossDialog2) are stored here, so the second one
	/// replaces the first; DrawScreen draws it whenever it is non-null.
	/// </summary>
	public NarrativeDialog dialogUshan;
	public NarrativeDialog dialogPlane;

	//fall
	public List<OneChar> oneCharFall = new List<OneChar>();
	public float charFallTime;
	public bool charFallFlag;

	/// <summary>
	/// Shown by the RunByProgHint1 program step; closing it calls EndHint1, which starts a turn.
	/// </summary>
	public InfoWindow hintWin1;

	/// <summary>
	/// The base value 11 matches the value PushConsole stores in Globals.consoleFrom.
	/// </summary>
	public ScreenHighway() : base(11)
    {
		//console button
		buttons.Add(new Button(1, "btnConsole", 94, 29, 0, 5, 3, 1, 4,
			new CallbackPuchButton(PushConsole), Key.Y, 8, true, "(#A0A0A0;Y#007000;)"));
		//some GUI
		hintWin1=new InfoWindow(this, 0,		23,25,-2 ,40, 16, "hintDrone",new CallbackWindow(EndHint1), null, 2,2);
		hintWin1.AddArrow(2, 66, 26, -2);
		//effects
		backEffect = new BackEffect(3, "-:-:-:*+g&@W");
		fire = new Fire(96, 30, 0, 29, 5, false);
		fire.burnCount = 8.0f;
		fire.perlinScale = 0.1f;
		fire.speed = 10;
		fire.speedX = -14;
		fire.fadeSpeed = 5.0f;
		fire.perlinStickness = 40;
		fire.SetColors(new Color[] { Globals.ColorByHEX("484848"),
			Globals.ColorByHEX("8e0097"), Globals.ColorByHEX("ff0051"), Globals.ColorByHEX("f10d0b"), Globals.ColorByHEX("ff6e00"), Globals.ColorByHEX("ffd401")});
		flyCaption = new FlyCaption(3, 3, 3, new Color[] { Globals.HEX2Color("FF2200") ,
			Globals.HEX2Color("00FF00"), Globals.HEX2Color("FF9900")} ,false);
		//title
		titleColor = Globals.HEX2Color("0427bd") * 1.5f;
		//battle system
		battleProg = new(); //enemies
		// Steps are queued in order: two bosses, a gap, the first boss dialog, the hint, another
		// gap, three more bosses with the plane dialog after the first of them, a gap, then a
		// final boss followed by the second boss dialog.
		battleProg.ProgBoss(1, new Vector3(45, 24, -1f), false,1);
		battleProg.ProgEmpty(50);
		battleProg.ProgBoss(2, new Vector3(68, 19, -1f), true, 0);
		battleProg.ProgRun(RunUshan);
		battleProg.ProgEmpty(2);
		battleProg.ProgRun(RunByProgHint1);
		battleProg.ProgEmpty(150);

		battleProg.ProgBoss(1, new Vector3(53, 21, -1f), true, 1);
		battleProg.ProgRun(RunPlane);
		battleProg.ProgBoss(1, new Vector3(28, 24, -1f), true, 2);
		battleProg.ProgBoss(1, new Vector3(42, 18, -1f), false, 3);
		battleProg.ProgEmpty(150);

		battleProg.ProgBoss(3, new Vector3(68, 19, -1f), true, 0);
		battleProg.ProgRun(RunUshan2);

		// Cast of buttons[0] relies on the console button being the first and only button added
		// above.
		battleController = new(this, heroes, bosses, -5, 7);
		battleController.screenConsoleButton = (Button)buttons[0];
		battleController.battleProg = battleProg;
		//road		
		for (int j = 0; j < 10; j++)
		{
			sprtGrid.Add(new List<Sprite>());
			// Columns are 12 units apart, so the 10 columns span 120 units, which is the wrap
			// width used in DrawScreen.
			sprtGrid[sprtGrid.Count - 1].Add(new Sprite(Globals.cSprites.cs["Highway1_1"], j * 12, 9, 0, true));
			sprtGrid[sprtGrid.Count - 1].Add(new Sprite(Globals.cSprites.cs["Highway1_2"], j * 12, 8, 0, true));
			sprtGrid[sprtGrid.Count - 1].Add(new Sprite(Globals.cSprites.cs["Highway1_3"], j * 12, 7, 0, true));
			sprtGrid[sprtGrid.Count - 1].Add(new Sprite(Globals.cSprites.cs["Highway1_4"], j * 12, 6, 0, true));
			sprtGrid[sprtGrid.Count - 1].Add(new Sprite(Globals.cSprites.cs["Highway1_5"], j * 12, 5, 0, true));
			sprtGrid[sprtGrid.Count - 1].Add(new Sprite(Globals.cSprites.cs["Highway1_6"], j * 12, 4, 0, true));
			sprtGrid[sprtGrid.Count - 1].Add(new Sprite(Globals.cSprites.cs["Highway1_7"], j * 12, 3, 0, true));
			
		}
	}
	public void RunUshan(int id)
	{
		// The target method is passed by its name as a string, so renaming StartBossDialog means
		// changing this string too.
		Globals.CreateDelayCall(this, "StartBossDialog", 1.5f);
		// Buttons stay disabled through the delay and the dialog; only the dialog's final callback
		// re-enables them.
		battleController.DisableScreenButtons();
	}
	public void StartBossDialog()
	{
		int aliveheroid = battleController.GetFirstAliveHeroID();
		// With no living hero the id is negative, so hero 0 is used to keep the speech bubble
		// supplied with a sprite.
		if (aliveheroid < 0) aliveheroid = 0;

		dialogUshan = new(this);
		// Always pairs the boss in slot 0 with the chosen hero.
		dialogUshan.AddTwoSideBubbles("narrDialog3", true, bosses[0].bodySprite,
			heroes[aliveheroid].bodySprite, -3, 2, -4, 0);
		// On dialog end the buttons come back, the turn ends so the battle continues, and the info
		// bars are shown again.
		dialogUshan.SetFinalCallback((NarrativeDialog dlg) => 
		{
			battleController.EnableScreenButtons();
			battleController.EndTurn();
			doNotDrawHeroHP = false;
		});
		dialogUshan.Start();
		// Hides the hero and boss info bars while the dialog is on screen.
		doNotDrawHeroHP= true;
	}
	public void RunUshan2(int id)
	{
		// Same flow as RunUshan, but it leads to the second boss dialog.
		Globals.CreateDelayCall(this, "StartBossDialog2", 1.5f);
		battleController.DisableScreenButtons();
	}
	public void StartBossDialog2()
	{
		int aliveheroid = battleController.GetFirstAliveHeroID();
		if (aliveheroid < 0) aliveheroid = 0;

		dialogUshan = new(this);
		dialogUshan.AddTwoSideBubbles("narrDialog7", 
			 true, bosses[0].bodySprite,
			heroes[aliveheroid].bodySprite, -3, 2, -4, 0);
		dialogUshan.SetFinalCallback((NarrativeDialog dlg) =>
		{
			battleController.EnableScreenButtons();
			battleController.EndTurn();
			doNotDrawHeroHP = false;

		});
		dialogUshan.Start();
		doNotDrawHeroHP = true;

	}
	public void RunPlane(int id)
	{
		// Uses a longer 2.1 s delay than the boss dialogs.
		Globals.CreateDelayCall(this, "StartPlaneDialog", 2.1f);
		battleController.DisableScreenButtons();
	}
	public void StartPlaneDialog() 
	{
		int aliveheroid = battleController.GetFirstAliveHeroID();
		if (aliveheroid < 0) aliveheroid = 0;
		
		dialogPlane = new(this);
		dialogPlane.AddTwoSideBubbles("narrDialog4", true, bosses[0].bodySprite,
			heroes[aliveheroid].bodySprite, -3, 2, -4, 0);
		dialogPlane.SetFinalCallback((NarrativeDialog dlg) =>
		{
			battleController.EnableScreenButtons();
			battleController.EndTurn();
			doNotDrawHeroHP = false;
		});
		dialogPlane.Start();
		doNotDrawHeroHP = true;
	}
	public void RunByProgHint1(int id)
    {
		hintWin1.Show();
    }
	public void EndHint1(InfoWindow win)
	{
		battleController.StartTurn();
	}
	public void PushConsole(Button btn)
	{
		// Records this screen as the console's origin, switches to screen 21, and opens the
		// selected hero's tab if a hero is selected.
		Globals.consoleFrom = 11;
		Globals.ChangeToScreen(21);
		
		Globals.StartZCUT(10);
		if (battleController.selHero != null) ((ScreenConsole)Globals.screens[21]).SetHeroTabByHero(battleController.selHero);
	}
	public void StartMotoThrowSeq()
    {
		
    }
    public void AddToReses(Dictionary<int,int> s)
	{
		// Adds the given set s to Globals.reses.
		Globals.reses.AddSet(s);
	}
    public override void OnLNGChangeScreen()
    {
		battleController.OnLNGChange();
    }
    public override void DrawScreen(float t, float dt)
	{
		//light
		Globals.RenderSetLight(Globals.lightR, Globals.lightG, Globals.lightB, 1);
		// The light's x is 114 − ((5t mod 150) − 27), which sweeps from 141 down toward −9 and
		// wraps every 30 s; the following argument is a sum of two sines that varies within ±30.
		Globals.AddToLightmap(Globals.lightR, Globals.lightG, Globals.lightB, 0+114- ((5*t) % (75*2) - (75 - 48)), 10, 21, (float)Math.Sin(t * 1.5f)*15+ (float)Math.Sin(t *2.0f) * 15,
					17, 0.1f, Globals.HEX2Color("390063"), true, 1.7f);
		// Second light, same path but at 7.5 units per second, so it wraps every 20 s.
		Globals.AddToLightmap(Globals.lightR, Globals.lightG, Globals.lightB, 0 + 114 - ((7.5f * t) % (75 * 2) - (75 - 48)), 10, 15, (float)Math.Sin(t *2.0f) * 15 + (float)Math.Sin(t * 2.5f) * 15,
					17, 0.1f, Globals.HEX2Color("390063"), true, 1.7f);
		//draw back effect
		DrawBackEffect(t, dt);
		Globals.RenderNextLayer(true, false);
		Globals.RenderSetLight(Globals.lightR, Globals.lightG, Globals.lightB, 1);
		for (int i = 0; i < heroes.Count; i++)
		{
			heroes[i].DrawLight(t, dt);
		}
		roadShift += (dt * 1.5f);
		for (int j=0; j<10;j++)
        {
			for (int i = 0; i < 7; i++)
			{
				// x = 120 − ((12j + 300/(17−i)·roadShift) mod 120) − 12, which stays in (−12,
				// 108]. Row 0 moves at 300/17 ≈ 17.6 units per unit of roadShift and row 6 at
				// 300/11 ≈ 27.3, so lower rows scroll faster. At j=0 and roadShift=0, x = 108.
				sprtGrid[j][i ].x = 120 - ((j * 12+300.0f/(17-i)*roadShift) % 120)-12;
				sprtGrid[j][i].Draw(t);
				// Only columns 0, 4 and 8 get the post and arrow markings, drawn at row 0's x.
				if (j%4==0 && i == 0)
				{
					Globals.RenderString("|", sprtGrid[j][i].x, 10, -0.05f, Globals.HEX2Color("111111"), false, true, false, false);
					Globals.RenderString(">>>", sprtGrid[j][i].x-1, 11, -0.05f, Globals.HEX2Color("222222"), false, true, false, false);
				}
			}
		}
		for (int i = 0; i < heroes.Count; i++)
		{
			// Each hero gets its own layer, so later heroes overlap earlier ones.
			Globals.RenderNextLayer(true, false);
			heroes[i].Draw(t, dt);
		}
		Globals.RenderNextLayer(true, false);
		for (int i = 0; i < bosses.Count; i++)
		{
			if (bosses[i] != null) bosses[i].Draw(t, dt);
		}
		for (int i = 0; i < heroes.Count; i++)
			heroes[i].DrawAttack(t, dt);
		
		Globals.RenderNextLayer(true, false);
		if (!doNotDrawHeroHP)
		{
			for (int i = 0; i < heroes.Count; i++)
			{
				// The highlight flag is true only for the selected hero, and only while turnMode
				// is 0.
				heroes[i].DrawInfo(t, dt, heroes[i] == battleController.selHero && battleController.turnMode == 0);
			}
		}
		for (int i = 0; i < bosses.Count; i++)
		{
			if (bosses[i] != null) bosses[i].DrawAttack(t, dt);
		}
		Globals.RenderNextLayer(false, false);
		fire.Draw(t, dt);
		Globals.RenderNextLayer(true, false);
		//top layer
		Globals.RenderNextLayer(true, false);
		if (!doNotDrawHeroHP)
		{
			for (int i = 0; i < bosses.Count; i++)
			{
				if (bosses[i] != null) bosses[i].DrawInfo(t, dt);
			}
		}
		Globals.RenderNextLayer(false, false);
		flyCaption.Draw(t, dt);
		battleController.Draw(t, dt);
		// Centres the title around x=48; for example, a 20-character caption starts at 48 − 10 =
		// 38.
		var ncap = Globals.S("locnameHighway") + " (" + battleController.curCompletePercent.ToString() + "%)";
		Globals.RenderStringCR(ncap, (int)(48 - ncap.Length * 0.5), 29, -4, titleColor, 22, true, true, false);
		Globals.RenderNextLayer(true, false);
		DrawLabels(t, dt);
		Globals.RenderNextLayer(true, false);
		DrawFrames(t, dt);
		// Dialogs are drawn after frames and before buttons.
		if (dialogUshan != null) dialogUshan.Draw(t);
		if (dialogPlane != null) dialogPlane.Draw(t);
		DrawButtons(t, dt);
	}
	public override void ClickScreen(float x, float y)
	{
		battleController.Click(x, y);
	}
	public override void MouseMoveScreen(float x, float y)
	{
		battleController.MouseMove(x, y);
	}
	public override void MouseUpScreen(float x, float y)
	{
		battleController.MouseUp(x, y);
	}
	public override void ClickRightScreen(float x, float y, bool down)
    {
		battleController.ClickRight(x, y, down);
	}
	public override void KeyPressScreen()
	{
		battleController.KeyPress();
	}
	public override void FirePressScreen()
	{
		battleController.FirePress();
	}
	public override void EscPressScreen()
	{
		battleController.EscPress();
	}
	public override void PageNextPressScreen()
	{
		battleController.PageNextPress();
	}
	public override void PagePrevPressScreen()
	{
		battleController.PagePrevPress();
	}
	public override void EastPressScreen()
	{
		battleController.EastPress();
	}
	public override void NorthPressScreen()
	{
		battleController.NorthPress();
	}
	public override void CtrlPressScreen(Key key)
	{
		battleController.CtrlPress(key);
	}
	public override void ArrowPressScreen(int dir)
	{
		battleController.ArrowPress(dir);
	}

    public override void onCharacterInputScreen(char ch)
    {
		battleController.onCharacterInput(ch);
    }

    public override void OnLeaveScreen(int toScreenID)
	{
		battleController.OnLeave(toScreenID);
	}
	public override void OnEnterScreen(int fromScreenID)
	{
		//set heroes
		heroes.Clear();
		// Only the first two heroes get fixed positions; any further hero keeps its existing x and
		// y.
		for (int i = 0; i < Globals.heroSubList.Count; i++)
		{
			heroes.Add((HeroCharacter)Globals.heroSubList[i]);
			switch (i)
			{
				case 0: heroes[i].x = 37; heroes[i].y = 8; break;
				case 1: heroes[i].x = 15; heroes[i].y = 11; break;
			}
			// Each hero is bound to this screen's fire and caption effects and to body 11.
			heroes[i].screen = this;
			heroes[i].fire = fire;
			heroes[i].flyCaption = flyCaption;
			heroes[i].SelectBody(11);
		}
		// Music restarts only on entry from screen 2 before the battle has started, or on any
		// entry from screen 23.
		if ((fromScreenID == 2 && !battleController.battleStartedFlag)||fromScreenID==23)
		{
			//start battle music, only first time enter
			Globals.music.Stop();
			Globals.music.Play("08", true);
		}
		// Called last so the controller sees the rebuilt hero list.
		battleController.OnEnter(fromScreenID);
	}
	public override void OnLocationComplete()
	{
	}
	public override void OnLocationFailed()
	{
	}
}
