/*
 * Runs a battle location at sea, combining a scripted tutorial battle with an animated backdrop.
 * The constructor builds the hint windows, console button, clouds, point sphere, fire and jet
 * effects, and a BattleProg script whose run steps call back into this class. Those callbacks
 * either show a hint window, whose end callback starts the turn, or disable the screen buttons and
 * open a narrative dialog after a delay; the dialog's final callback re-enables the buttons and
 * starts the turn. DrawScreen renders every frame in a fixed layer order, and all input is
 * forwarded to battleController. OnEnterScreen rebuilds the hero list from Globals.heroSubList
 * before battleController.OnEnter runs.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.InputSystem;

public class ScreenSea : TextScreen
{
    /// <summary>
    /// Three cloud sprites, each created at a random position in the constructor.
    /// </summary>
    public List<Sprite> cloudSprites = new List<Sprite>();
    /// <summary>
    /// Rotating point sphere, advanced and drawn through its Update call in DrawScreen.
    /// </summary>
    public Sprite3D sprt3D;
    public float fireTime;
    /// <summary>
    /// Set in the constructor to a base color multiplied by 1.5, and used for the centered location
    /// title.
    /// </summary>
    public Color titleColor;
    public Color namesColor;
    public Color waveColor;
    /// <summary>
    /// Stays null until StartYanaDialog runs; DrawScreen draws it only when it is not null.
    /// </summary>
    public NarrativeDialog dialogYana;
    /// <summary>
    /// Shared by StartJackDialog and StartBossDialog, so whichever runs later replaces the earlier
    /// dialog object.
    /// </summary>
    public NarrativeDialog dialogBubbleBoss;
    /// <summary>
    /// Each window is built with its own end callback. RunByProgHint1, RunByProgHint2 and
    /// RunByProgHint3 show windows 1, 2 and 5 respectively, and RunByProgHint4 shows window 4.
    /// </summary>
    public InfoWindow hintWin1, hintWin2, hintWin3, hintWin4, hintWin5;

    /// <summary>
    /// The value passed to the base constructor is the same one PushConsole stores in
    /// Globals.consoleFrom.
    /// </summary>
    public ScreenSea():base(19)
    {
        hintWin1 = new InfoWindow(this, 0, 51, 21, -2, 40, 14, "hintControl", EndHint1, null, 2, 2);
        hintWin1.AddArrow(1, 24, 10, -2);

        hintWin2 = new InfoWindow(this, 0, 2, 28, -2, 40, 15, "hintTargets", EndHint2, null, 2, 2);

        hintWin3 = new InfoWindow(this, 0, 36, 23, -2, 45, 15, "hintPrint", EndHint3, null, 2, 2);
        hintWin3.AddArrow(0, 65, 26, -2);

        hintWin4 = new InfoWindow(this, 0, 40, 18, -2, 40, 12, "hintProgress", EndHint4, null, 2, 2);
        hintWin4.AddArrow(2, 65, 7, -2);

        hintWin5 = new InfoWindow(this, 0, 13, 28, -2, 70, 24, "hintPing1", EndHint5, null, 2, 2);
        hintWin5.AddArrow(3, 16, 6, -2);

        // The pattern string is passed as given and is not interpreted here.
        backEffect = new BackEffect(4, "-:-:-:*+g&@W");

        var btnConsole = new Button(1, "btnConsole", 94, 29, 0, 5, 3, 1, 4, PushConsole, Key.Y, 8, true, "(#A0A0A0;Y#007000;)");
        buttons.Add(btnConsole);

        // Clouds are placed at a random x from Range(0, 80) and a random y from Range(17, 24).
        for (int i = 0; i < 3; i++)
        {
            cloudSprites.Add(new Sprite(Globals.cSprites.cs["Cloud1"], Globals.Range(0, 80), Globals.Range(17, 24), 3, true));
        }

        // Builds a 400-point sphere. The random cursor IDs below are drawn from Range(0, 400) to
        // match that point count.
        sprt3D = new Sprite3D(26, 22, 10);
        sprt3D.GenerateSphere(400, 5, 5, 5, "*.", Globals.HEX2Color("6969d6"));
        sprt3D.dRotVector = new Vector3(-5, 13, 0);
        sprt3D.lightVector = new Vector3(-5, 9, -3);
        sprt3D.rotFlag = true;

        // The static editor flag is turned on only for the 40 random point edits and switched back
        // off right after the loop. The same point can be picked more than once.
        Sprite3D.editor_on = true;
        for (int i = 0; i < 40; i++)
        {
            sprt3D.cursorPointID = Globals.Range(0, 400);
            sprt3D.ToggleEluminated();
            sprt3D.MakeLevelChange(0.5f, 1.3f);

        }
        Sprite3D.editor_on = false;

        // The six fire colors are a single blue scaled to 0.1, 0.2, 0.4, 0.6, 0.8 and full
        // strength.
        fire = new Fire(96, 30, 0, 29, 5);
        fire.burnCount = 8;
        fire.perlinScale = 0.1f;
        fire.speed = 8;
        fire.speedX = -11;
        fire.fadeSpeed = 3;
        fire.perlinStickness = 40;

        fire.SetColors(new Color[]{ Globals.ColorByHEX("0011ff") * 0.1f,
                Globals.ColorByHEX("0011ff") * 0.2f,
                Globals.ColorByHEX("0011ff") * 0.4f,
                Globals.ColorByHEX("0011ff") * 0.6f,
                Globals.ColorByHEX("0011ff") * 0.8f,
                Globals.ColorByHEX("0011ff"), });
        fire.patternStr = new string[]{ ".o*oXo%=0o",
            ".o*X%o=oo0",
            ".o*o%o0o=o",
            ".oo*oXo=Xo",
            ".o*o*%=o0o",
            ".o*oXoo=o0",
            ".oo*o%0o=o",
            ".o*oXo=o0o",
            ".oo*%oo=o0",
            ".oo*oX%o=0"};

        flyCaption = new FlyCaption(3, 3, 3, new Color[] { Globals.HEX2Color("FF2200"), Globals.HEX2Color("00FF00"), Globals.HEX2Color("FF9900") });

        // The jet is linked to the fire above, and its default colors are cleared so that only the
        // five blues listed here are used.
        fireJet = new FireJet();
        fireJet.LinkFire(fire);
        fireJet.colors.Clear();
        fireJet.colors.Add(Globals.ColorByHEX("88aaff"));
        fireJet.colors.Add(Globals.ColorByHEX("0088ff"));
        fireJet.colors.Add(Globals.ColorByHEX("0044ff"));
        fireJet.colors.Add(Globals.ColorByHEX("0022aa"));
        fireJet.colors.Add(Globals.ColorByHEX("000088"));




        titleColor = Globals.HEX2Color("0427bd") * 1.5f;
        waveColor = Globals.HEX2Color("000088");

        // Battle script, read in order. A boss and the first control hint come first, followed by
        // a pause of 20. RunByProg then brings in the second hero, and more bosses follow. The
        // boss dialog comes next, then the second hint, further boss waves, the third hint and a
        // final boss, and the script ends with RunByProgJack. The numbers are passed to BattleProg
        // as given.
        battleProg = new BattleProg();


        battleProg.ProgBoss(5, new Vector3(42, 20, -1), false, 0);
        battleProg.ProgRun(RunByProgHint1, 0, false);
        battleProg.ProgEmpty(20);
        battleProg.ProgRun(RunByProg, 0, false);
        battleProg.ProgBoss(5, new Vector3(52, 20, -1), true, 0);
        battleProg.ProgBoss(5, new Vector3(66, 11, -1), false, 0);
        battleProg.ProgEmpty(50);

        battleProg.ProgBoss(6, new Vector3(75, 15, -1), true, 0);
        battleProg.ProgBoss(5, new Vector3(48, 18, -1), true, 1);
        battleProg.ProgRun(RunByProgBoss, 0, false);
        battleProg.ProgEmpty(1);
        battleProg.ProgRun(RunByProgHint2, 0, false);
        battleProg.ProgEmpty(100);
        battleProg.ProgBoss(5, new Vector3(52, 20, -1), false, 1);
        battleProg.ProgBoss(5, new Vector3(60, 12, -1), false, 2);
        battleProg.ProgBoss(5, new Vector3(72, 17, -1), false, 0);

        battleProg.ProgRun(RunByProgHint3, 0, false);
        battleProg.ProgEmpty(100);
        battleProg.ProgBoss(7, new Vector3(74, 16, -1), true, 0);

        battleProg.ProgRun(RunByProgJack, 0, false);




        // Built after the script so that battleProg can be attached. It also gets the console
        // button so it can reach it while the battle runs.
        battleController = new BattleController(this, heroes, bosses, -5, 7);
        battleController.screenConsoleButton = btnConsole;
        battleController.battleProg = battleProg;
        battleController.tutorialFirstBoss = true;
    }
    /// <summary>
    /// Scripted step that adds the second demo hero mid-battle. The IndexOf check keeps
    /// heroSubList[1] from being added twice when the step runs again. The code assumes that hero
    /// ends up at index 1.
    /// </summary>
    public void RunByProg(int id)
    {
        Globals.demoGameState = 1;
        Globals.main.CreateHeroesAndThingsForDemo();
        if (heroes.IndexOf(Globals.heroSubList[1]) < 0) heroes.Add(Globals.heroSubList[1]);
        PING.SelectHeroesCurrentPing(battleController);
        PING.RefreshHeroes(battleController);



        // The hero starts at x 116 and moves to (64, 7) over 0.7; the dialog opens 0.8 later.
        heroes[1].x = 116;
        heroes[1].y = 2;
        heroes[1].screen = this;
        heroes[1].fire = fire;
        heroes[1].flyCaption = flyCaption;
        heroes[1].SelectBody(19);
        heroes[1].StartMover(heroes[1].x, heroes[1].y, 64, 7, 0.7f);

        Globals.sounds.Play("vzhuh");

        // The call is made by method name as a string, so renaming StartYanaDialog would break it
        // silently.
        Globals.CreateDelayCall(this, "StartYanaDialog", 0.8f);

        battleController.DisableScreenButtons();


    }

    /// <summary>
    /// Opens a two-sided dialog between heroes[1] and heroes[0]. Hero and boss info is hidden while
    /// the dialog runs.
    /// </summary>
    public void StartYanaDialog()
    {
        dialogYana = new NarrativeDialog(this);
        dialogYana.AddTwoSideBubbles("narrDialog1", true, heroes[1].bodySprite, heroes[0].bodySprite, 3, 0, -4, 0);
        
        dialogYana.SetFinalCallback((dlg) => {
            battleController.EnableScreenButtons();
            battleController.StartTurn();
            // When the dialog ends, the new hero moves on from its current position to (32, 8).
            heroes[1].StartMover(heroes[1].x, heroes[1].y, 32, 8, 0.7f);
            doNotDrawHeroHP = false;
        });
        dialogYana.Start();

        // Set after Start and cleared in the final callback, so hero and boss HP panels stay
        // hidden for as long as the dialog lasts.
        doNotDrawHeroHP = true;

    }

    /// <summary>
    /// Final script step. It waits 1.5 and then opens StartJackDialog. The buttons are disabled at
    /// once, so nothing can be pressed during the wait.
    /// </summary>
    public void RunByProgJack(int id)
    {

        Globals.CreateDelayCall(this, "StartJackDialog", 1.5f);

        battleController.DisableScreenButtons();
    }


    /// <summary>
    /// GetFirstAliveHeroID can return a negative value; in that case hero 0 is used, so the bubble
    /// still has a body sprite. bosses[0] must already exist.
    /// </summary>
    public void StartJackDialog()
    {
        var a = battleController.GetFirstAliveHeroID();
        if (a < 0) a = 0;
        dialogBubbleBoss = new NarrativeDialog(this);
        dialogBubbleBoss.AddTwoSideBubbles("narrDialog5", true, bosses[0].bodySprite, heroes[a].bodySprite, -3, 2, -4, 0);

        dialogBubbleBoss.SetFinalCallback((dlg) => {
            battleController.EnableScreenButtons();
            battleController.StartTurn();
            doNotDrawHeroHP = false;
        });
        dialogBubbleBoss.Start();

        doNotDrawHeroHP = true;
    }

    /// <summary>
    /// Same pattern as RunByProgJack, with the narrDialog2 text and StartBossDialog.
    /// </summary>
    public void RunByProgBoss(int id)
    {

        Globals.CreateDelayCall(this, "StartBossDialog", 1.5f);

        battleController.DisableScreenButtons();
    }


    /// <summary>
    /// Same structure as StartJackDialog: boss 0 talks to the first living hero, or to hero 0 if
    /// none is alive.
    /// </summary>
    public void StartBossDialog()
    {
        var a = battleController.GetFirstAliveHeroID();
        if (a < 0) a = 0;
        dialogBubbleBoss = new NarrativeDialog(this);
        dialogBubbleBoss.AddTwoSideBubbles("narrDialog2", true, bosses[0].bodySprite, heroes[a].bodySprite, -3, 2, -4, 0);

        dialogBubbleBoss.SetFinalCallback((dlg) => {
            battleController.EnableScreenButtons();
            battleController.StartTurn();
            doNotDrawHeroHP = false;
        });
        dialogBubbleBoss.Start();

        doNotDrawHeroHP = true;
    }
    /// <summary>
    /// Shows the control hint, sets the first tutorial flag and selects hero 0. The turn does not
    /// start until EndHint1 runs when the window closes.
    /// </summary>
    public void RunByProgHint1(int id)
    {
        hintWin1.Show();
        Globals.tutorialUnoFlag = true;
        battleController.selHero = battleController.heroes[0];
    }
    /// <summary>
    /// Clears the flag set in RunByProgHint1 and hands control back to the battle.
    /// </summary>
    public void EndHint1(InfoWindow win)
    {
        Globals.tutorialUnoFlag = false;
        battleController.StartTurn();
    }

    /// <summary>
    /// Same as RunByProgHint1, but with hintWin2 and the second tutorial flag.
    /// </summary>
    public void RunByProgHint2(int id)
    {
        hintWin2.Show();
        Globals.tutorialDosFlag = true;
        battleController.selHero = battleController.heroes[0];
    }
    public void EndHint2(InfoWindow win)
    {
        Globals.tutorialDosFlag = false;
        battleController.StartTurn();
    }

    /// <summary>
    /// This step shows hintWin5, whose end callback is EndHint5.
    /// </summary>
    public void RunByProgHint3(int id)
    {
        hintWin5.Show();
        Globals.tutorialTresFlag = true;
        battleController.selHero = battleController.heroes[0];
    }
    public void EndHint3(InfoWindow win)
    {
        Globals.tutorialTresFlag = false;
        battleController.StartTurn();
    }

    /// <summary>
    /// Shows hintWin4; its end callback EndHint4 starts the turn.
    /// </summary>
    public void RunByProgHint4(int id)
    {
        hintWin4.Show();
    }
    public void EndHint4(InfoWindow win)
    {
        battleController.StartTurn();
    }

    public void EndHint5(InfoWindow win)
    {
        battleController.StartTurn();
    }

    /// <summary>
    /// Switches to screen 21 and records this screen's number in Globals.consoleFrom. If a hero is
    /// selected, screen 21 is cast to ScreenConsole and its tab is set to that hero.
    /// </summary>
    public void PushConsole(Button btn)
    {
        Globals.consoleFrom = 19;
        Globals.ChangeToScreen(21);
        Globals.StartZCUT(10);
        if (battleController.selHero != null)
        {
            ((ScreenConsole)Globals.screens[21]).SetHeroTabByHero(battleController.selHero);
        }
    }

    /// <summary>
    /// Left empty.
    /// </summary>
    public override void LightmapScreen(float t, float dt)
    {

    }

    public override void OnLNGChangeScreen()
    {
        battleController.OnLNGChange();
    }

    /// <summary>
    /// Draw order sets the stacking: each RenderNextLayer call starts a new layer, and later layers
    /// draw over earlier ones. The order is background and sprites, then the sphere, lightning,
    /// hero lights, waves, fire, heroes (one layer each), bosses, attacks, info panels, the fire
    /// jet, captions, the title, labels, frames, dialogs and buttons.
    /// </summary>
    public override void DrawScreen(float t, float dt)
    {
        DrawBackEffect(t, dt);
        Globals.RenderNextLayer(true, false);

        DrawSprites(t, dt);
        Globals.RenderNextLayer(true, true);

        Globals.RenderNextLayer(true);

        sprt3D.Update(Globals.frameStartTime, Globals.frameStartDeltaTime);
        Globals.RenderNextLayer(true);


        // Starts a new lightning bolt once the next scheduled time is reached, then schedules the
        // following one 5 to 13 later. Each bolt has three joined segments: from (x1, 30) to (x2,
        // y1), then to (x3, y2), then to (x4, 8). For example, with y1 offset 4 and y2 offset 6,
        // the segments end at heights 26, 20 and 8.
        if (Globals.frameStartTime >= Globals.nextLightTime)
        {
            float x1, x2, x3, x4;
            float y1, y2, y3, y4;

            x1 = Globals.Range(1, 93);
            x2 = x1 + Globals.Range(-9, 9);
            x3 = x2 + Globals.Range(-9, 9);
            x4 = x3 + Globals.Range(-9, 9);

            y1 = 30 - Globals.Range(2, 10);
            y2 = y1 - Globals.Range(2, 10);

            // The four lists are parallel and are indexed together, so they must always be added
            // to and removed from as a set.
            Globals.ligthTimes.Add(Globals.frameStartTime);
            Globals.ligthPos1.Add(new Vector4(x1, 30, x2, y1));
            Globals.ligthPos2.Add(new Vector4(x2, y1, x3, y2));
            Globals.ligthPos3.Add(new Vector4(x3, y2, x4, 8));

            Globals.nextLightTime = Globals.frameStartTime + Globals.Range(5f, 13f);
        }

        // Each bolt lives for 0.6. It is drawn white for its first 0.1, magenta at 0.6 up to 0.2,
        // and dim grey up to 0.4. For the rest of its life it is grey with the last RenderLine
        // argument set to 1.
        for (int i = 0; i < Globals.ligthTimes.Count; i++)
        {

            if ((Globals.frameStartTime - Globals.ligthTimes[i]) >= 0.6f)
            {
                Globals.ligthTimes.RemoveAt(i);
                Globals.ligthPos1.RemoveAt(i);
                Globals.ligthPos2.RemoveAt(i);
                Globals.ligthPos3.RemoveAt(i);

                // RemoveAt shifts the later entries down by one. Stepping i back keeps the bolt
                // that moved into this slot from being skipped.
                i--;
            }
            else if ((Globals.frameStartTime - Globals.ligthTimes[i]) <= 0.1f)
            {

                Globals.RenderLine(
                    (int)Globals.ligthPos1[i].x,
                    (int)Globals.ligthPos1[i].y,
                    (int)Globals.ligthPos1[i].z,
                    (int)Globals.ligthPos1[i].w,
                    13f, 37, Color.white, 0);
                Globals.RenderLine(
                    (int)Globals.ligthPos2[i].x,
                    (int)Globals.ligthPos2[i].y,
                    (int)Globals.ligthPos2[i].z,
                    (int)Globals.ligthPos2[i].w,
                    13f, 37, Color.white, 0);
                Globals.RenderLine(
                    (int)Globals.ligthPos3[i].x,
                    (int)Globals.ligthPos3[i].y,
                    (int)Globals.ligthPos3[i].z,
                    (int)Globals.ligthPos3[i].w,
                    13f, 37, Color.white, 0);

            }
            else if ((Globals.frameStartTime - Globals.ligthTimes[i]) <= 0.2f)
            {

                Globals.RenderLine(
                    (int)Globals.ligthPos1[i].x,
                    (int)Globals.ligthPos1[i].y,
                    (int)Globals.ligthPos1[i].z,
                    (int)Globals.ligthPos1[i].w,
                    13f, 37, Color.magenta * 0.6f, 0);
                Globals.RenderLine(
                    (int)Globals.ligthPos2[i].x,
                    (int)Globals.ligthPos2[i].y,
                    (int)Globals.ligthPos2[i].z,
                    (int)Globals.ligthPos2[i].w,
                    13f, 37, Color.magenta * 0.6f, 0);
                Globals.RenderLine(
                    (int)Globals.ligthPos3[i].x,
                    (int)Globals.ligthPos3[i].y,
                    (int)Globals.ligthPos3[i].z,
                    (int)Globals.ligthPos3[i].w,
                    13f, 37, Color.magenta * 0.6f, 0);

            }
            else if ((Globals.frameStartTime - Globals.ligthTimes[i]) <= 0.4f)
            {

                Globals.RenderLine(
                    (int)Globals.ligthPos1[i].x,
                    (int)Globals.ligthPos1[i].y,
                    (int)Globals.ligthPos1[i].z,
                    (int)Globals.ligthPos1[i].w,
                    13f, 37, Color.grey * 0.05f, 0);
                Globals.RenderLine(
                    (int)Globals.ligthPos2[i].x,
                    (int)Globals.ligthPos2[i].y,
                    (int)Globals.ligthPos2[i].z,
                    (int)Globals.ligthPos2[i].w,
                    13f, 37, Color.grey * 0.05f, 0);
                Globals.RenderLine(
                    (int)Globals.ligthPos3[i].x,
                    (int)Globals.ligthPos3[i].y,
                    (int)Globals.ligthPos3[i].z,
                    (int)Globals.ligthPos3[i].w,
                    13f, 37, Color.grey * 0.05f, 0);

            }
            else
            {

                Globals.RenderLine(
                    (int)Globals.ligthPos1[i].x,
                    (int)Globals.ligthPos1[i].y,
                    (int)Globals.ligthPos1[i].z,
                    (int)Globals.ligthPos1[i].w,
                    13f, 37, Color.grey * 0.05f, 1);
                Globals.RenderLine(
                    (int)Globals.ligthPos2[i].x,
                    (int)Globals.ligthPos2[i].y,
                    (int)Globals.ligthPos2[i].z,
                    (int)Globals.ligthPos2[i].w,
                    13f, 37, Color.grey * 0.05f, 1);
                Globals.RenderLine(
                    (int)Globals.ligthPos3[i].x,
                    (int)Globals.ligthPos3[i].y,
                    (int)Globals.ligthPos3[i].z,
                    (int)Globals.ligthPos3[i].w,
                    13f, 37, Color.grey * 0.05f, 1);

            }
        }

        Globals.RenderNextLayer(false);

        // Hero lights are drawn on their own layer, before the waves.
        for (int i = 0; i < heroes.Count; i++) heroes[i].DrawLight(t, dt);

        

        Globals.RenderNextLayer(true);

        // Wave text is 7 rows by 103 columns. Characters come from this string at index (i + j)
        // modulo its length, so each row is shifted by one.
        var txz = "Sea~Waves~";
          
        for (int i = 0; i < 7; i++)
        {
            for (int j = 0; j < 103; j++)
            {
                float ox, oy, sr, lt, freq1, freq2, speed1, speed2, sina1, sina2, z1, crestPhase;
                // z1 is a depth factor: 2 for row 0, falling to about 0.29 for row 6. It scales
                // the wave height and the brightness, and divides the frequencies, so rear rows
                // (higher i) are smaller, darker and tighter.
                z1 = 2f - 2f * i / 7f;
                freq1 = 0.1f / z1;
                freq2 = 0.4f / z1;
                speed1 = 4.1f;
                speed2 = 5.3f;

                // sina1 is (s + s²)², scaled by z1 × 0.5, so it is never negative. At s = 1 on row
                // 0 it equals 4, and at s = 0 or −1 it is 0. It pulls the character left and down
                // to give the wave its sharper crests.
                sina1 = Mathf.Sin(0.3f * speed1 * Globals.frameStartTime + 0.2f * freq1 * (j) / z1);
                sina1 = sina1 + (sina1) * (sina1);
                sina1 = sina1 * sina1;
                sina1 = sina1 * z1 * 0.5f;

                ox = j + Mathf.Sin(speed1 * Globals.frameStartTime + freq1 * j) * z1 * 0.5f;

                crestPhase = speed1 * Globals.frameStartTime + freq1 * j + 0.4f * Mathf.Sin(speed2 * Globals.frameStartTime + freq2 * j);

                // The row's base height is 13 − 13 / (0.25i + 1): 0 for row 0, 6.5 for row 4 and
                // 7.8 for row 6. The crest phase is added on top, scaled by z1.
                oy = 13 - 13 / (0.25f * i + 1f) + Mathf.Sin(crestPhase) * z1;
                lt = 0;
                // A crest highlight is shown while the phase, taken modulo 2π, lies between 0.7
                // and 1.2. It adds 0.06 of white to that character.
                if ((crestPhase % (Mathf.PI*2)) > (0.7f) && (crestPhase % (Mathf.PI * 2)) < (1.2f))
                {
                    lt = 0.1f; 
                }

                ox -= sina1 * 0.6f;
                oy += sina1;

                oy -= 2;

                // The depth passed to RenderChr is −1 + i, so row 0 sits in front.
                Globals.RenderChr(txz[(i + j) % txz.Length], ox - 2, oy, -1f + i, waveColor * z1 + Color.white * lt * 0.6f, false, true);
                // Only the front row gets two fainter copies, one and two rows above, at 0.15 and
                // 0.07 of its color.
                if (i == 0)
                {
                    Globals.RenderChr(txz[(i + j + 2) % txz.Length], ox - 2, oy - 1, -1f + i, waveColor * z1 * 0.15f, false, true);
                    Globals.RenderChr(txz[(i + j + 5) % txz.Length], ox - 2, oy - 2, -1f + i, waveColor * z1 * 0.07f, false, true);
                }


            }
        }
            
        
        Globals.RenderNextLayer(false);

        fire.Draw(t, dt);

        // Each hero is drawn on a fresh layer, so later heroes overlap earlier ones.
        for(int i = 0; i < heroes.Count; i++)
        {
            Globals.RenderNextLayer(true);
            heroes[i].Draw(t, dt);
        }

        Globals.RenderNextLayer(true);

        // The boss list can hold null entries, which are skipped here and in each boss loop below.
        for (int i = 0; i < bosses.Count; i++)
        {
            if (bosses[i] != null)
            {
                bosses[i].Draw(t, dt);

            }


        }


        for (int i = 0; i < heroes.Count; i++)
        {
            heroes[i].DrawAttack(t, dt);
        }



        Globals.RenderNextLayer(true);


        if (!doNotDrawHeroHP)
        {
            for (int i = 0; i < heroes.Count; i++)
            {
                // The info panel is highlighted only for the selected hero, and only while
                // turnMode is 0.
                heroes[i].DrawInfo(t, dt, (heroes[i] == battleController.selHero) && (battleController.turnMode == 0));
            }
        }



        for (int i = 0; i < bosses.Count; i++)
        {
            if (bosses[i] != null)
            {
                bosses[i].DrawAttack(t, dt);
            }


        }

        fireJet.Draw(t, dt);

        Globals.RenderNextLayer(true);

        if (!doNotDrawHeroHP)
        {
            for (int i = 0; i < bosses.Count; i++)
            {
                if (bosses[i] != null)
                {
                    bosses[i].DrawInfo(t, dt);

                }


            }
        }



        Globals.RenderNextLayer(false);
        flyCaption.Draw(t, dt);

        battleController.Draw(t, dt);

        // The title joins the localized location name with the completion percent. It is centered
        // on x 48 by subtracting half the string length; for example, a 16-character title starts
        // at x 40.
        var t4 = Globals.S("locnameSea") + " (" + battleController.curCompletePercent.ToString() + "%)";
        Globals.RenderStringCR(t4, (int)(48 - (t4.Length * 0.5f)), 29, -4, titleColor, 22, true, true, false);
        Globals.RenderNextLayer(true);


        DrawLabels(t, dt);

        Globals.RenderNextLayer(true);

        DrawFrames(t, dt);


        // Dialogs and buttons are drawn last, on top of every other layer.
        if (dialogYana != null) dialogYana.Draw(t);
        if (dialogBubbleBoss != null) dialogBubbleBoss.Draw(t);
        DrawButtons(t, dt);

    }

    /// <summary>
    /// This and every handler below pass the event on to battleController unchanged; the screen
    /// keeps no input state of its own.
    /// </summary>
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

    /// <summary>
    /// The hero list is rebuilt from Globals.heroSubList on every entry. Only heroes 0 and 1 are
    /// given fixed positions; any others keep the coordinates they already had. Every hero gets
    /// this screen, its fire and caption effects, and body 19.
    /// </summary>
    public override void OnEnterScreen(int fromScreenID)
    {
        heroes.Clear();

        for (int i = 0; i < Globals.heroSubList.Count; i++)
        {
            heroes.Add(Globals.heroSubList[i]);
            switch (i)
            {
                case 0:
                    heroes[i].x = 8;
                    heroes[i].y = 10;

                    break;

                case 1:
                    heroes[i].x = 31;
                    heroes[i].y = 7;
                    break;


            }

            heroes[i].screen = this;
            heroes[i].fire = fire;
            heroes[i].flyCaption = flyCaption;
            heroes[i].SelectBody(19);
        }
        


        // The music restarts only when entering from screen 2 before the battle has started, or
        // from screen 23. Any other entry leaves the current track playing.
        if (((fromScreenID == 2) && (!battleController.battleStartedFlag)) || (fromScreenID == 23)) {
            Globals.music.Stop("");
            Globals.music.Play("03", true);
        }

        // Called after the heroes are rebound, so the controller sees the refreshed list and
        // positions.
        battleController.OnEnter(fromScreenID);

    }

    /// <summary>
    /// Moves the demo state on to 2 and records the sea as complete in the dialog flags.
    /// </summary>
    public override void OnLocationComplete()
    {
        Globals.demoGameState = 2;
        Globals.miniDialogFlags["SEA_COMPLETE"] = true;
        
    }

    /// <summary>
    /// Restores every hero in Globals.heroSubList to full HP. Heroes not in that list are left as
    /// they are.
    /// </summary>
    public override void OnLocationFailed()
    {
        for (int i = 0; i < Globals.heroSubList.Count; i++)
        { Globals.heroSubList[i].curHP = Globals.heroSubList[i].maxHP; }
    }


}
