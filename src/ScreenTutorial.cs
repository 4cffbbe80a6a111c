/*
 * Sets up and runs a scripted tutorial battle. The constructor builds the background effect, the
 * fire and fly-caption effects and a boss program, then hands all of it to a BattleController
 * along with a fixed, ordered list of tutorial steps. DrawScreen paints the scene in stacked
 * render layers: background, lantern lights, sprites, heroes, bosses, battle UI, captions, labels,
 * then frames and buttons. OnEnterScreen refills the shared hero list from Globals.heroSubList and
 * wires each hero to this screen's effects before the controller's OnEnter runs. The input
 * overrides pass events on to the controller.
 */
using System;
using System.Runtime;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

public class ScreenTutorial : TextScreen
{
   public Sprite stoolSprite;
   /// <summary>
   /// Tint for the eight moving lantern lights that DrawScreen adds to the lightmap each frame; the
   /// constructor assigns it.
   /// </summary>
   public Color lanternColor;

   public ScreenTutorial()
      : base(30)
   {
      {
         // The lambda reads the battleController field when it runs, not when it is created. It
         // may only be called after battleController is assigned below, or it will dereference
         // null.
         Action<BattleTutorialStep> B = bts => battleController.tutorialSteps.Add(bts);

         backEffect = new BackEffect(3, "%+*+utorial");
         // Multiplying a Unity Color by 0.5f halves every channel, alpha included.
         backEffect.color = Globals.HEX2Color("120810") * 0.5f;

         // This fire instance and the flyCaption below are not only screen effects: OnEnterScreen
         // assigns both to every hero.
         fire = new Fire(96, 30, 0f, 29f, 5f, false, 1);
         fire.burnCount = 8;
         fire.perlinScale = 0.1f;
         fire.speed = 10f;
         fire.speedX = -14f;
         fire.fadeSpeed = 5f;
         fire.perlinStickness = 40f;
         fire.SetColors(
            Globals.ColorByHEX("484848"),
            Globals.ColorByHEX("8e0097"),
            Globals.ColorByHEX("ff0051"),
            Globals.ColorByHEX("f10d0b"),
            Globals.ColorByHEX("ff6e00"),
            Globals.ColorByHEX("ffd401")
            );

         flyCaption = new FlyCaption(3f, 3f, 3, new Color[] { Globals.HEX2Color("FF2200"), Globals.HEX2Color("00FF00"), Globals.HEX2Color("FF9900") }, false);

         // Boss and empty entries are queued in call order, so the order of these calls is the
         // order the program holds them in.
         battleProg = new BattleProg();

         battleProg.ProgBoss(11, new Vector3(78, 16, -1), true, 4);
         battleProg.ProgBoss(11, new Vector3(78, 16, -1), true, 5);
         battleProg.ProgBoss(11, new Vector3(78 , 16, -1), false, 6);

         battleProg.ProgEmpty(20);

         battleProg.ProgBoss(11, new Vector3(72 , 13, -1), false, 8);

         battleProg.ProgEmpty(20);

         battleProg.ProgBoss(11, new Vector3(59, 24, -1), true, 7);
         battleProg.ProgBoss(11, new Vector3(54, 4, -1), true, 7);

         battleProg.ProgBoss(12, new Vector3(71, 14, -1), false, 1);

         // The controller receives the heroes list object itself. OnEnterScreen later clears and
         // refills that same list in place rather than replacing it.
         battleController = new BattleController(this, heroes, bosses, -5, 7);
         battleController.battleProg = battleProg;
         battleController.showPingFlag = false;

         battleController.tutorialFlag = true;
         // -1 places the controller before the first entry of tutorialSteps, which is filled in by
         // the calls that follow.
         battleController.tutorialStep = -1;

         // Steps run in the order they are appended. Each round follows a repeating pattern: block
         // input, wait, show boss talk, show a hint window, unblock, restrict the item or action
         // choice, wait for the action, hide the windows, block, then wait for the next turn.
         // Inserting or moving a step shifts everything after it.
         B(new BattleTutorialStep(TutorialStepType.Pause));

         B(new BattleTutorialStep(TutorialStepType.Block));
         B(new BattleTutorialStep(TutorialStepType.Wait, 2));
         B(new BattleTutorialStep(TutorialStepType.ShowBossTalk, 0, "tutOneBOSS_1", -3, -1));
         B(new BattleTutorialStep(TutorialStepType.Wait, 2));
         B(new BattleTutorialStep(TutorialStepType.ShowWin, this, "tutOneHint_1", 1, 28, -2, 43, 12));
         B(new BattleTutorialStep(TutorialStepType.Unblock));

         B(new BattleTutorialStep(TutorialStepType.SelectItem, 2, 3));

         B(new BattleTutorialStep(TutorialStepType.HideWin));

         B(new BattleTutorialStep(TutorialStepType.Block));
         B(new BattleTutorialStep(TutorialStepType.Wait, 0.5f));
         B(new BattleTutorialStep(TutorialStepType.Unblock));
         B(new BattleTutorialStep(TutorialStepType.ShowWin, this, "tutOneHint_2", 1, 28, -2, 43, 12));

         B(new BattleTutorialStep(TutorialStepType.SelectAction, 0));
         B(new BattleTutorialStep(TutorialStepType.WaitMakeAction));

         B(new BattleTutorialStep(TutorialStepType.HideWin));
         B(new BattleTutorialStep(TutorialStepType.HideBossTalk));
         B(new BattleTutorialStep(TutorialStepType.Block));
         B(new BattleTutorialStep(TutorialStepType.WaitStartTurn));
         B(new BattleTutorialStep(TutorialStepType.Pause));

         B(new BattleTutorialStep(TutorialStepType.Wait, 2));
         B(new BattleTutorialStep(TutorialStepType.ShowBossTalk, 0, "tutOneBOSS_2", 10, 6));
         B(new BattleTutorialStep(TutorialStepType.Wait, 2));
         B(new BattleTutorialStep(TutorialStepType.ShowWin, this, "tutOneHint_3", 1, 28, -2, 43, 12));
         B(new BattleTutorialStep(TutorialStepType.Unblock));

         B(new BattleTutorialStep(TutorialStepType.SelectItem, 1, 1));

         B(new BattleTutorialStep(TutorialStepType.HideWin));

         B(new BattleTutorialStep(TutorialStepType.Block));
         B(new BattleTutorialStep(TutorialStepType.Wait, 0.5f));
         B(new BattleTutorialStep(TutorialStepType.Unblock));

         B(new BattleTutorialStep(TutorialStepType.ShowWin, this, "tutOneHint_4", 1, 28, -2, 43, 12));

         B(new BattleTutorialStep(TutorialStepType.SelectAction, 0));
         B(new BattleTutorialStep(TutorialStepType.WaitMakeAction));

         B(new BattleTutorialStep(TutorialStepType.HideWin));
         B(new BattleTutorialStep(TutorialStepType.HideBossTalk));
         B(new BattleTutorialStep(TutorialStepType.Block));
         B(new BattleTutorialStep(TutorialStepType.WaitStartTurn));
         B(new BattleTutorialStep(TutorialStepType.Pause));

         B(new BattleTutorialStep(TutorialStepType.Wait, 2));
         B(new BattleTutorialStep(TutorialStepType.ShowBossTalk, 1, "tutOneBOSS_3", 10, 3));
         B(new BattleTutorialStep(TutorialStepType.Wait, 2));
         B(new BattleTutorialStep(TutorialStepType.ShowWin, this, "tutOneHint_5", 1, 28, -2, 43, 12));
         B(new BattleTutorialStep(TutorialStepType.Unblock));

         B(new BattleTutorialStep(TutorialStepType.SelectItem, 2, 3));

         B(new BattleTutorialStep(TutorialStepType.HideWin));

         B(new BattleTutorialStep(TutorialStepType.Block));
         B(new BattleTutorialStep(TutorialStepType.Wait, 0.5f));
         B(new BattleTutorialStep(TutorialStepType.Unblock));

         // Unlike the other hints, this one passes 0 and 54 where the rest pass 1 and 43.
         B(new BattleTutorialStep(TutorialStepType.ShowWin, this, "tutOneHint_6", 0, 28, -2, 54, 12));

         // The only SelectAction step here with a second argument; the others pass only 0.
         B(new BattleTutorialStep(TutorialStepType.SelectAction, 0, 2));
         B(new BattleTutorialStep(TutorialStepType.WaitMakeAction));

         B(new BattleTutorialStep(TutorialStepType.HideWin));
         B(new BattleTutorialStep(TutorialStepType.HideBossTalk));
         B(new BattleTutorialStep(TutorialStepType.Block));
         B(new BattleTutorialStep(TutorialStepType.WaitStartTurn));
         B(new BattleTutorialStep(TutorialStepType.Pause));
         B(new BattleTutorialStep(TutorialStepType.Wait, 2));
         // From this round on, no SelectItem step precedes the action. The hint is shown and the
         // action is chosen directly.
         B(new BattleTutorialStep(TutorialStepType.ShowBossTalk, 0, "tutOneBOSS_4", 10, 3));
         B(new BattleTutorialStep(TutorialStepType.Unblock));
         B(new BattleTutorialStep(TutorialStepType.ShowWin, this, "tutOneHint_7", 1, 28, -2, 43, 12));

         B(new BattleTutorialStep(TutorialStepType.SelectAction, 0));
         B(new BattleTutorialStep(TutorialStepType.WaitMakeAction));

         B(new BattleTutorialStep(TutorialStepType.HideWin));
         B(new BattleTutorialStep(TutorialStepType.HideBossTalk));
         B(new BattleTutorialStep(TutorialStepType.Block));
         B(new BattleTutorialStep(TutorialStepType.WaitStartTurn));
         B(new BattleTutorialStep(TutorialStepType.Pause));

         B(new BattleTutorialStep(TutorialStepType.Wait, 1));
         B(new BattleTutorialStep(TutorialStepType.ShowBossTalk, 0, "tutOneBOSS_5", 10, 5));
         B(new BattleTutorialStep(TutorialStepType.Wait, 2));
         B(new BattleTutorialStep(TutorialStepType.Unblock));

         B(new BattleTutorialStep(TutorialStepType.ShowWin, this, "tutOneHint_8", 1, 28, -2, 43, 12));

         B(new BattleTutorialStep(TutorialStepType.SelectAction, 0));
         B(new BattleTutorialStep(TutorialStepType.WaitMakeAction));

         B(new BattleTutorialStep(TutorialStepType.HideWin));
         B(new BattleTutorialStep(TutorialStepType.HideBossTalk));
         B(new BattleTutorialStep(TutorialStepType.Block));
         B(new BattleTutorialStep(TutorialStepType.WaitStartTurn));
         B(new BattleTutorialStep(TutorialStepType.Pause));
         B(new BattleTutorialStep(TutorialStepType.Wait, 1));
         // The final round ends with Pause, Wait and LocComplete and never unblocks, so the player
         // gets no further input in this script.
         B(new BattleTutorialStep(TutorialStepType.ShowBossTalk, 0, "tutOneBOSS_6", 10, 5));
         B(new BattleTutorialStep(TutorialStepType.Pause));
         B(new BattleTutorialStep(TutorialStepType.Wait, 2));
         B(new BattleTutorialStep(TutorialStepType.LocComplete));

         // Static scenery. The dictionary keys must exist in Globals.cSprites.cs; Kol1 is placed
         // at six x positions along the top.
         sprites.Add(new Sprite(Globals.cSprites.cs["Highway2_7_"], 10, 5, 0, true));
         sprites.Add(new Sprite(Globals.cSprites.cs["Kol1"], 33, 2, 0, true));
         sprites.Add(new Sprite(Globals.cSprites.cs["Kol1"], 37, 3, 0, true));
         sprites.Add(new Sprite(Globals.cSprites.cs["Kol1"], 45, 1, 0, true));
         sprites.Add(new Sprite(Globals.cSprites.cs["Kol1"], 53, 2, 0, true));
         sprites.Add(new Sprite(Globals.cSprites.cs["Kol1"], 63, 3, 0, true));
         sprites.Add(new Sprite(Globals.cSprites.cs["Kol1"], 75, 1, 0, true));
         lanternColor = Globals.HEX2Color("006eff");

      }
   }

   public override void DrawScreen(float t, float dt)
   {
      // Draw order is also stacking order. Each RenderNextLayer call starts a new layer above the
      // previous ones.
      DrawBackEffect(t, dt);

      Globals.RenderNextLayer(true, false);

      // Eight lanterns spaced 6 apart, so x runs from 30 (i=0) to 72 (i=7). The vertical speed
      // factor cycles 1, 2, 3 with i%3, and i*i*777 offsets each phase. For non-negative time the
      // modulo keeps y within -10 to 40. For example, i=2 drifts at 15 units per second, starting
      // from an offset of 3108.
      for(int i=0;i<8;i++)
      {
         float xx = 30 + i*6;
         float yy = ((Globals.frameStartTime*5 * (1+(i%3)) + i*i*777) % 50) - 10;
         float zz = 0 + Mathf.Sin(Globals.frameStartTime*2 * (1+(i%3)));

         Globals.AddToLightmap(Globals.lightR, Globals.lightG, Globals.lightB, xx, yy, 10f, 0, 0, 0, lanternColor);
      }
      Globals.RenderNextLayer(true, false);
      // Runs after all lantern lights have been added and before the sprites and heroes are drawn.
      Globals.RenderSetLight(Globals.lightR, Globals.lightG, Globals.lightB, 1);

      DrawSprites(t, dt);

      // Every hero's light is drawn before any hero body. Each body then gets its own layer, so
      // later heroes stack over earlier ones.
      for(int i=0;i<heroes.Count;i++) heroes[i].DrawLight(t, dt);

      for(int i=0;i<heroes.Count;i++)
      {
         Globals.RenderNextLayer(true, false);
         heroes[i].Draw(t, dt);
      }

      Globals.RenderNextLayer(true, false);

      // The bosses list can hold null slots, so each draw pass over it checks every entry.
      for(int i=0;i<bosses.Count;i++)
         if(bosses[i] != null) bosses[i].Draw(t, dt);

      for(int i=0;i<heroes.Count;i++) heroes[i].DrawAttack(t, dt);

      Globals.RenderNextLayer(true, false);

      // One flag hides both the hero and the boss info panels. The highlight argument is true only
      // for the selected hero, and only while turnMode is 0.
      if(!doNotDrawHeroHP)
      {
         for(int i=0;i<heroes.Count;i++)
            heroes[i].DrawInfo(t, dt, heroes[i] == battleController.selHero && battleController.turnMode == 0);
      }

      for(int i=0;i<bosses.Count;i++)
         if(bosses[i] != null) bosses[i].DrawAttack(t, dt);

      Globals.RenderNextLayer(true, false);

      if(!doNotDrawHeroHP)
      {
         for(int i=0;i<bosses.Count;i++)
            if(bosses[i] != null) bosses[i].DrawInfo(t, dt);
      }

      if(battleController != null) battleController.Draw(t, dt);

      // The only layer in this method opened with false as its first argument; the captions are
      // drawn on it.
      Globals.RenderNextLayer(false, false);
      flyCaption.Draw(t, dt);

      Globals.RenderNextLayer(true, false);

      DrawLabels(t, dt);

      Globals.RenderNextLayer(true, false);

      // Frames and buttons are drawn last, so they sit above everything else.
      DrawFrames(t, dt);
      DrawButtons(t, dt);
   }

   /// <summary>
   /// consoleFrom is set before the screen change so it is already in place when screen 21 takes
   /// over. The hero tab is chosen only when the controller has a selected hero.
   /// </summary>
   public void PushConsole(Button btn)
   {
      Globals.consoleFrom = 19;
      Globals.ChangeToScreen(21);
      Globals.StartZCUT(10);

      if(battleController.selHero != null)
      {
         ((ScreenConsole)Globals.screens[21]).SetHeroTabByHero(battleController.selHero);
      }
   }

   /// <summary>
   /// Passes the language-change notification on to the battle controller.
   /// </summary>
   public override void OnLNGChangeScreen()
   {
      battleController.OnLNGChange();
   }

   /// <summary>
   /// From here to OnLeaveScreen, every input and leave handler forwards its event to the battle
   /// controller unchanged and does nothing if the controller is null.
   /// </summary>
   public override void ClickScreen(float x, float y)
   {
      if(battleController != null) battleController.Click(x, y);
   }

   public override void MouseMoveScreen(float x, float y)
   {
      if(battleController != null) battleController.MouseMove(x, y);
   }

   public override void MouseUpScreen(float x, float y)
   {
      if(battleController != null) battleController.MouseUp(x, y);
   }

   public override void ClickRightScreen(float x, float y, bool down)
   {
      if(battleController != null) battleController.ClickRight(x, y, down);
   }

   public override void KeyPressScreen()
   {
      if(battleController != null) battleController.KeyPress();
   }

   public override void FirePressScreen()
   {
      if(battleController != null) battleController.FirePress();
   }

   public override void EscPressScreen()
   {
      if(battleController != null) battleController.EscPress();
   }

   public override void PageNextPressScreen()
   {
      if(battleController != null) battleController.PageNextPress();
   }

   public override void PagePrevPressScreen()
   {
      if(battleController != null) battleController.PagePrevPress();
   }

   public override void EastPressScreen()
   {
      if(battleController != null) battleController.EastPress();
   }

   public override void NorthPressScreen()
   {
      if(battleController != null) battleController.NorthPress();
   }

   public override void CtrlPressScreen(Key key)
   {
      if(battleController != null) battleController.CtrlPress(key);
   }

   public override void ArrowPressScreen(int dir)
   {
      if(battleController != null) battleController.ArrowPress(dir);
   }

   public override void onCharacterInputScreen(char ch)
   {
      if(battleController != null) battleController.onCharacterInput(ch);
   }

   public override void OnLeaveScreen(int toScreenID)
   {
      if(battleController != null) battleController.OnLeave(toScreenID);
   }

   public override void OnEnterScreen(int fromScreenID)
   {
      // The hero list is rebuilt on every entry from Globals.heroSubList, so the hero order here
      // follows that list.
      heroes.Clear();

      for(int i=0;i<Globals.heroSubList.Count;i++)
      {
         heroes.Add(Globals.heroSubList[i]);
         // Only the first hero is moved to (14, 9); the others keep whatever coordinates they
         // already had.
         if(i == 0)
         {
            heroes[i].x = 14;
            heroes[i].y = 9;
         }
         // Every hero is attached to this screen and to its shared fire and flyCaption, and gets
         // body 26 for this battle.
         heroes[i].screen = this;
         heroes[i].fire = fire;
         heroes[i].flyCaption = flyCaption;
         heroes[i].SelectBody(26);
      }

      // Music restarts only when entering from screen 2 before the battle has started, or from
      // screen 23. On any other entry the current track keeps playing.
      if((fromScreenID == 2 && !battleController.battleStartedFlag) || fromScreenID == 23)
      {
         Globals.music.Stop("");
         Globals.music.Play("01");
      }

      // Runs after the hero list is filled, so the controller sees the current heroes when it
      // handles the entry.
      if(battleController != null) battleController.OnEnter(fromScreenID);
   }

   /// <summary>
   /// Restores every hero in Globals.heroSubList to full HP by setting curHP to maxHP.
   /// </summary>
   public override void OnLocationComplete()
   {
      for(int i=0;i<Globals.heroSubList.Count;i++)
      {
         Globals.heroSubList[i].curHP = Globals.heroSubList[i].maxHP;
      }
   }

   /// <summary>
   /// Failing this location changes nothing on this screen.
   /// </summary>
   public override void OnLocationFailed()
   {
   }
}
