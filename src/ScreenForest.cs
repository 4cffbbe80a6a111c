/*
 * A forest battle screen. The constructor builds the backdrop (moon, three parallax trees with
 * trunks, fire), queues the boss waves in a BattleProg and hands the same heroes and bosses lists
 * to a BattleController, which does the fighting. DrawScreen runs each frame: it advances the road
 * scroll, then draws layer by layer from the background to the buttons. All input handlers forward
 * to the controller. The road scroll is state shared between the bosses and this screen: they call
 * StartRoadMove, and UpdateRoadMove eases roadDX toward its target. After the last wave, the
 * program opens the pumpkin dialogue, and the battle's turns resume only when that dialogue ends.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.InputSystem;

public class ScreenForest : TextScreen
{
    public Color titleColor;
    public Color driftColor;
    /// <summary>
    /// Road glyphs; DrawScreen indexes them modulo 10, so only the first ten characters ever
    /// appear.
    /// </summary>
    public string driftStr = "+f=o-r.e:s+t,";
    public Sprite3D moon3d;
    public List<Sprite3D> trees3d = new List<Sprite3D>();
    public List<Sprite3D> stvols3d = new List<Sprite3D>();
    /// <summary>
    /// Base x of each tree and its parallax divisor; AddTree fills these in step with trees3d and
    /// stvols3d, so index i means the same tree in all four lists.
    /// </summary>
    public List<float> treesX = new List<float>();
    public List<float> treesDiv = new List<float>();
    public NarrativeDialog dialogPumpkin;

    // Road movement: the party walks on while the bosses slide in (and after a kill). roadDX
    // moves from fromRoadDX to toRoadDX over roadMoveDur with the same ease-out as the bosses'
    // appear slide, so the near trees (roadDX/2) pass by the bosses' 40 columns.
    public float roadDX;
    public float fromRoadDX, toRoadDX;
    public bool roadMoveFlag;
    public float roadMoveTime;
    public float roadMoveDur = 2.5f;
    /// <summary>
    /// Distance each StartRoadMove adds to the road target.
    /// </summary>
    public float roadMoveStep = 80f;

    /// <summary>
    /// 26 is SCREEN_BATTLEFOREST, the id PushConsole stores as consoleFrom.
    /// </summary>
    public ScreenForest() : base(26)
    {
        backEffect = new BackEffect(2, "-~-+*^Forest");
        backEffect.color = Globals.HEX2Color("001a08");
        backEffect.horizonY = 7;

        // The console button answers Key.Y and gamepad flag 8, which is Y in NwnConst; PushConsole
        // does the switch.
        var btnConsole = new Button(1, "btnConsole", 94, 29, 0, 5, 3, 1, 4, PushConsole, Key.Y, 8, true, "(#A0A0A0;Y#007000;)");
        buttons.Add(btnConsole);

        moon3d = new Sprite3D(9f, 23f, 10f);
        moon3d.dRotVector = new Vector3(-12f, -40f, 0f);
        moon3d.rotFlag = true;
        moon3d.lightFlag = true;
        moon3d.lightVector = new Vector3(10f, 5f, -3f);
        moon3d.GenerateSphere(300, 3f, 3f, 3f, "-=.:'Mon*", Globals.HEX2Color("21addd"), false, 2);
        moon3d.MakeLevelChange(3f, -0.8f);

        // Far trees first: they are drawn in list order and scroll at roadDX divided by their
        // divisor, so the far ones (3) move slower than the near one (2).
        AddTree(30f, 24f, 18, 6f, 3f, Globals.HEX2Color("0a102a"), new int[] { 4, 7, 10, 13, 16, 18 }, new Color(0.0625f, 0.125f, 0f), 3f);
        AddTree(180f, 22f, 16, 5f, 3f, Globals.HEX2Color("0f1325"), new int[] { 4, 7, 10, 13, 16 }, new Color(0.03125f, 0.0625f, 0f), 3f);
        AddTree(68f, 28f, 23, 7f, 2f, Globals.HEX2Color("0f1325"), new int[] { 6, 10, 14, 18, 23 }, new Color(0.4f, 1f, 0.2f), 2f);

        // A 96 x 30 fire matching the text grid; OnEnterScreen hands it to every hero.
        fire = new Fire(96, 30, 0f, 29f, 5f, false, 1);
        fire.burnCount = 8f;
        fire.perlinScale = 0.2f;
        fire.speed = 2.5f;
        fire.fadeSpeed = 2.5f;
        fire.SetColors(new Color[] {Globals.ColorByHEX("181818"), Globals.ColorByHEX("00972e")*0.5f, Globals.ColorByHEX("518f00")*0.30f,
            Globals.ColorByHEX("f10d0b")*0.4f, Globals.ColorByHEX("ff6e00")*0.5f, Globals.ColorByHEX("ffd401")});

        // The jet draws into the fire it is linked to, so it must be created after the fire.
        fireJet = new FireJet();
        fireJet.LinkFire(fire);

        flyCaption = new FlyCaption(3, 3, 3, new Color[] { Globals.HEX2Color("FF2200"), Globals.HEX2Color("00FF00"), Globals.HEX2Color("FF9900") });

        titleColor = Globals.HEX2Color("0427bd") * 1.5f;
        driftColor = new Color(0.0078f, 0.05f, 0.02f) * 2f;

        battleProg = new BattleProg();

        // A swarm of small bugs first, then a shielded bug with its swarm, more small bugs, and
        // the pumpkin with the last swarm circling it.
        battleProg.ProgBoss(8, new Vector3(60, 18, -1), true, 0);
        battleProg.ProgBoss(8, new Vector3(66, 13, -1), true, 0);
        battleProg.ProgBoss(8, new Vector3(72, 19, -1), false, 0);
        battleProg.ProgEmpty(50);

        battleProg.ProgBoss(9, new Vector3(64, 15, -1), true, 0);
        battleProg.ProgBoss(8, new Vector3(58, 19, -1), true, 0);
        battleProg.ProgBoss(8, new Vector3(70, 12, -1), false, 0);
        battleProg.ProgEmpty(100);

        battleProg.ProgBoss(8, new Vector3(62, 17, -1), true, 0);
        battleProg.ProgBoss(8, new Vector3(70, 13, -1), false, 0);
        battleProg.ProgEmpty(100);

        // The pumpkin wave; ProgRun afterwards calls RunByProgPumpkin once the program reaches it.
        battleProg.ProgBoss(10, new Vector3(72, 15, -1), true, 1);
        battleProg.ProgBoss(8, new Vector3(60, 20, -1), true, 0);
        battleProg.ProgBoss(8, new Vector3(66, 10, -1), false, 0);
        battleProg.ProgRun(RunByProgPumpkin, 0, false);

        // The controller gets the same heroes and bosses lists as this screen.
        battleController = new BattleController(this, heroes, bosses, -5, 7);
        battleController.screenConsoleButton = btnConsole;
        battleController.battleProg = battleProg;
    }

    /// <summary>
    /// Builds one tree as two sprites, a crown at (xx, yy) and a trunk height rows lower. Both get
    /// the same spin and periodic sway so they move together, and the same four lists are appended
    /// in one step.
    /// </summary>
    public void AddTree(float xx, float yy, int height, float r2, float branchFactor, Color color, int[] levels, Color pointColor, float div)
    {
        var tree = new Sprite3D(xx, yy, 10f);
        tree.rotFlag = true;
        tree.dRotVector = new Vector3(0f, -26f, 0f);
        tree.usePeriodic = true;
        tree.periodicT.cx = 0f;
        tree.periodicT.cy = height - 1;
        tree.periodicT.cz = 0f;
        tree.periodicT.SetPeriodicAngleX(4f, 3f, 0f);
        tree.periodicT.SetPeriodicAngleZ(4f, 2f, 0f);
        tree.lightVector = new Vector3(-5f, -5f, 0f);
        tree.lightMode = 1;
        tree.havePointLight = true;
        tree.pointColor = pointColor;
        tree.minColorK = 0.6f;
        tree.GenerateTree(height, 0.5f, r2, "!+=&#&+!", "*", color, levels, 5f, 7, branchFactor, false, new float[] { 1f, 1f, 0.4f, 0.7f, 2f }, 2, 1.6f);

        // The trunk has no point light, unlike the crown; it only shares the crown's spin, sway
        // and directional light.
        var stvol = new Sprite3D(xx, yy - height, 10f);
        stvol.rotFlag = true;
        stvol.dRotVector = new Vector3(0f, -26f, 0f);
        stvol.usePeriodic = true;
        stvol.periodicT.cx = 0f;
        stvol.periodicT.cy = 2f;
        stvol.periodicT.cz = 0f;
        stvol.periodicT.SetPeriodicAngleX(4f, 3f, 0f);
        stvol.periodicT.SetPeriodicAngleZ(4f, 2f, 0f);
        stvol.lightVector = new Vector3(-5f, -5f, 0f);
        stvol.lightMode = 1;
        stvol.GenerateTree(3, 1.5f, 2f, "|:iI", "", Globals.HEX2Color("321d19"), new int[] { 3 }, 3f, 4, 0f, false, new float[] { 0.4f, 0.7f, 0.4f, 0.7f, 1f }, 2, 1.3f);

        trees3d.Add(tree);
        stvols3d.Add(stvol);
        treesX.Add(xx);
        treesDiv.Add(div);
    }

    /// <summary>
    /// Called by the forest bosses on Appear and MakeDead when the road is not moving yet.
    /// </summary>
    public void StartRoadMove()
    {
        // Starts from the current roadDX, so a call made while a move is running restarts the ease
        // from wherever the road is.
        roadMoveFlag = true;
        roadMoveTime = Globals.frameStartTime;
        fromRoadDX = roadDX;
        toRoadDX = roadDX + roadMoveStep;
    }

    public void UpdateRoadMove(float t)
    {
        if (!roadMoveFlag) return;
        // Ease-out: roadDX = to - (to - from)(1 - s)². With from 0, to 80 and s = 0.5 this gives
        // 80 - 80·0.25 = 60. At s = 1 it lands exactly on 80 and clears the flag, so later calls
        // return at once.
        float tVal = (t - roadMoveTime) / roadMoveDur;
        if (tVal >= 1f)
        {
            tVal = 1f;
            roadMoveFlag = false;
        }
        roadDX = toRoadDX - (toRoadDX - fromRoadDX) * (1f - tVal) * (1f - tVal);
    }

    public void RunByProgPumpkin(int id)
    {
        // The delayed call is looked up by method name, so StartPumpkinDialog must stay public.
        // The buttons are disabled at once so nothing can be pushed during the 1.5 s gap; the
        // dialogue's final callback enables them again.
        Globals.CreateDelayCall(this, "StartPumpkinDialog", 1.5f);

        battleController.DisableScreenButtons();
    }

    public void StartPumpkinDialog()
    {
        // With no hero alive, hero 0 still speaks, so heroes must not be empty here.
        var a = battleController.GetFirstAliveHeroID();
        if (a < 0) a = 0;
        // The pumpkin may not be first in the list when bugs of the earlier waves are still alive.
        Boss pumpkin = bosses[0];
        // Keeps the last BossPumpkin found; if none is found, bosses[0] speaks, which requires
        // bosses to be non-empty.
        for (int i = 0; i < bosses.Count; i++)
        {
            if (bosses[i] is BossPumpkin) pumpkin = bosses[i];
        }
        dialogPumpkin = new NarrativeDialog(this);
        dialogPumpkin.AddTwoSideBubbles("narrDialog6", true, pumpkin.bodySprite, heroes[a].bodySprite, -3, 2, -4, 0);

        dialogPumpkin.SetFinalCallback((dlg) => {
            battleController.EnableScreenButtons();
            battleController.StartTurn();
            doNotDrawHeroHP = false;
        });
        dialogPumpkin.Start();

        // Hides both hero and boss info bars while the dialogue is up.
        doNotDrawHeroHP = true;
    }

    public void PushConsole(Button btn)
    {
        // The console returns here. 21 is the console; the hero tab is chosen after the switch,
        // once the console screen is current.
        Globals.consoleFrom = 26;
        Globals.ChangeToScreen(21);
        Globals.StartZCUT(10);
        if (battleController.selHero != null)
        {
            ((ScreenConsole)Globals.screens[21]).SetHeroTabByHero(battleController.selHero);
        }
    }

    public override void LightmapScreen(float t, float dt)
    {

    }

    public override void OnLNGChangeScreen()
    {
        battleController.OnLNGChange();
    }

    public override void DrawScreen(float t, float dt)
    {
        float tDX, tDY;
        Color cb;
        int lw = 0;

        // The road moves first, so the road bands and the trees in this frame use the same roadDX.
        UpdateRoadMove(t);

        DrawBackEffect(t, dt);
        Globals.RenderNextLayer(true, false);

        DrawSprites(t, dt);
        Globals.RenderNextLayer(true, false);

        moon3d.Update(t, dt);
        Globals.RenderNextLayer(true, false);

        // The road: two bands of drifting letters, the far one at roadDX/3 and the near one at
        // roadDX/2, like the trees.
        for (int rep = 0; rep < 2; rep++)
        {
            // The far band has 3 rows and the near band 4. lw runs across both bands and is
            // stepped back once after each band, so the rows sit at y = 7, 6, 5 and then 5, 4, 3,
            // 2; the two bands share row 5.
            for (int lw1 = 0; lw1 < 3 + rep; lw1++)
            {
                for (int x = 0; x < 96; x++)
                {
                    // Parallax: the far band moves at roadDX/3 and the near band at roadDX/2,
                    // matching the trees' divisors.
                    tDX = (float)x - roadDX / (3 - rep);
                    tDY = 7f - lw + Mathf.Sin((0.5f - rep * 0.1f + lw1 * 0.005f) * x + 0.1f * lw1 + rep) * (0.5f + rep * 0.3f);
                    cb = driftColor * (1f + rep * rep * 0.5f) * 0.1f;
                    // The same wave with a time term added; where it tops 0.8 a letter flashes
                    // four times brighter.
                    if (Mathf.Sin((0.5f - rep * 0.1f + lw1 * 0.005f) * x + 0.1f * lw1 + rep + t * (1f + lw1 * 0.3f)) > 0.8f)
                    {
                        cb *= 4f;
                    }
                    // C# % keeps the sign, so negative positions wrap by adding 96 (for example
                    // -50 becomes 46). Only -1..0 stays, half off the left edge.
                    tDX %= 96;
                    if (tDX < -1f)
                    {
                        tDX += 96;
                    }
                    // Every term is non-negative, so the index is always 0..9.
                    Globals.RenderChr(driftStr[(lw1 * rep * 777 + x * 7 + lw1 * 77) % 10], tDX, tDY, 40f, cb);
                }
                lw++;
            }
            lw--;
            Globals.RenderNextLayer(true, false);
            Globals.RenderSetLight(Globals.lightR, Globals.lightG, Globals.lightB, rep == 0 ? 0.1f : 1f);
        }

        // Each tree wraps over the screen width plus 20 columns, so it leaves one side fully
        // before it comes back on the other.
        for (int i = 0; i < trees3d.Count; i++)
        {
            // Positions wrap over 116 columns and anything below -10 is moved right by 116, so x
            // stays within -10..106. Example: a tree at 30 with divisor 3 and roadDX 160 gives
            // -43.3, which becomes 72.7.
            tDX = (treesX[i] - roadDX) / treesDiv[i];
            tDX %= (96 + 20f);
            if (tDX < -10f)
            {
                tDX += 96 + 20f;
            }
            trees3d[i].x = tDX;
            stvols3d[i].x = tDX;
            trees3d[i].Update(t, dt);
            stvols3d[i].Update(t, dt);
            Globals.RenderNextLayer(true, false);
        }

        // Hero lights go before the fire and before any hero body, so they sit under them.
        for (int i = 0; i < heroes.Count; i++) heroes[i].DrawLight(t, dt);

        fire.Draw(t, dt);

        for (int i = 0; i < heroes.Count; i++)
        {
            Globals.RenderNextLayer(true, false);
            heroes[i].Draw(t, dt);
        }

        Globals.RenderNextLayer(true, false);

        // The swarm's shared cursor frame is the box around all small bugs; DrawPre widens these
        // bounds, so they are reset before it and read in Draw.
        Globals.minX_ = 1000f;
        Globals.minY_ = 1000f;
        Globals.maxX_ = -1000f;
        Globals.maxY_ = -1000f;
        for (int i = 0; i < bosses.Count; i++)
        {
            if (bosses[i] != null) bosses[i].DrawPre(t, dt);
        }
        for (int i = 0; i < bosses.Count; i++)
        {
            if (bosses[i] != null) bosses[i].Draw(t, dt);
        }

        for (int i = 0; i < heroes.Count; i++)
        {
            heroes[i].DrawAttack(t, dt);
        }

        Globals.RenderNextLayer(true, false);

        // Set by the pumpkin dialogue; the boss info further down is hidden by the same flag.
        if (!doNotDrawHeroHP)
        {
            for (int i = 0; i < heroes.Count; i++)
            {
                heroes[i].DrawInfo(t, dt, (heroes[i] == battleController.selHero) && (battleController.turnMode == 0));
            }
        }

        for (int i = 0; i < bosses.Count; i++)
        {
            if (bosses[i] != null) bosses[i].DrawAttack(t, dt);
        }

        fireJet.Draw(t, dt);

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

        // Centred on column 48 in the top row, with the controller's completion percentage.
        var ncap = Globals.S("locnameForest") + " (" + battleController.curCompletePercent.ToString() + "%)";
        Globals.RenderStringCR(ncap, (int)(48 - ncap.Length * 0.5f), 29, -4, titleColor, 22, true, true, false);
        Globals.RenderNextLayer(true, false);

        DrawLabels(t, dt);

        Globals.RenderNextLayer(true, false);

        DrawFrames(t, dt);

        // The dialogue is drawn above the frames but below the buttons.
        if (dialogPumpkin != null) dialogPumpkin.Draw(t);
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

    /// <summary>
    /// The heroes are rebuilt from heroSubList on every entry. Only the first two get road
    /// positions; any further hero keeps its old x and y.
    /// </summary>
    public override void OnEnterScreen(int fromScreenID)
    {
        // The heroes are rebuilt from heroSubList on every entry, standing on the road.
        heroes.Clear();

        for (int i = 0; i < Globals.heroSubList.Count; i++)
        {
            heroes.Add(Globals.heroSubList[i]);
            switch (i)
            {
                case 0:
                    heroes[i].x = 14;
                    heroes[i].y = 9;
                    break;

                case 1:
                    heroes[i].x = 30;
                    heroes[i].y = 8;
                    break;
            }

            // Each hero is bound to this screen's fire and captions, and SelectBody gets this
            // screen's id.
            heroes[i].screen = this;
            heroes[i].fire = fire;
            heroes[i].flyCaption = flyCaption;
            heroes[i].SelectBody(26);
        }

        // Music restarts only when coming from the menu before the battle has begun, or from hero
        // select; returning from the console keeps the track playing.
        if (((fromScreenID == 2) && (!battleController.battleStartedFlag)) || (fromScreenID == 23))
        {
            Globals.music.Stop("");
            Globals.music.Play("08", true);
        }

        // The controller's OnEnter runs after the heroes list is filled, so it sees this entry's
        // party.
        battleController.OnEnter(fromScreenID);
    }

    public override void OnLocationComplete()
    {
    }

    /// <summary>
    /// heroSubList is where OnEnterScreen rebuilds heroes from, so the next try starts at full
    /// health.
    /// </summary>
    public override void OnLocationFailed()
    {
        // As in the sea: a lost forest battle gives the heroes back their health for the next try.
        for (int i = 0; i < Globals.heroSubList.Count; i++)
        { Globals.heroSubList[i].curHP = Globals.heroSubList[i].maxHP; }
    }
}
