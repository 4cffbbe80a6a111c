/*
 * A pumpkin boss for the forest screen that reuses the "bossBug" stats and resource set. It draws
 * a turning, deformed 3D sphere with four flat face sprites placed on it. While tag is 0,
 * TakeDamage lets only blockFactor of each hit through. StartTurn picks the next living hero
 * round-robin, and Attack schedules MakeDamageToHero half a second later. Draw slides the body in
 * after Appear, spins and bobs it, and every two seconds switches to a random face preset,
 * recording the change in pumpCurFace.prev and pumpCurFace.t. DrawAttack clears the attack after
 * one second, and DrawInfo draws the cursor and wait timer from the box Draw computes.
 */
using System;
using UnityEngine;

public class BossPumpkin : Boss
{
    public float appearX = 40f;
    /// <summary>
    /// Share of each hit that reaches curHP while tag is 0. Nothing in this class changes tag after
    /// the constructor, so the tg argument decides whether blocking applies here.
    /// </summary>
    public float blockFactor = 0.3f;
    public float rndPhase = 0f;
    /// <summary>
    /// Index of the last hero attacked; StartTurn advances it before each test and wraps it to 0 at
    /// the end of bc.heroes.
    /// </summary>
    public int lastHeroID = 0;

    public float distanceToHero = 0f;
    public Color blockColor;

    /// <summary>
    /// Face parts drawn at z -5 over the 3D body; each frame they are placed at the body position
    /// plus the offsets of pumpCurFace.
    /// </summary>
    public Sprite eyeLeft;
    public Sprite eyeRight;
    public Sprite nose;
    public Sprite mouth;
    /// <summary>
    /// Points at one of the five preset objects, so prev and t written through it change that
    /// preset itself.
    /// </summary>
    public PumpkinFacePos pumpCurFace;
    /// <summary>
    /// Offset of each face part from the body centre for one expression; the constructor fills them
    /// and nothing here changes them afterwards.
    /// </summary>
    public PumpkinFacePos pumpNormFace;
    public PumpkinFacePos pumpRightDownFace;
    public PumpkinFacePos pumpRightFace;
    public PumpkinFacePos pumpLeftFace;
    public PumpkinFacePos pumpWowFace;

    /// <summary>
    /// faceChangeFlag and faceChangeTime drive the 0.5 s transition after a switch.
    /// </summary>
    public bool faceChangeFlag;
    public float faceChangeTime;
    /// <summary>
    /// Time of the next face switch. It starts at 0, so the first Draw switches at once.
    /// </summary>
    public float faceChangeShould;

    /// <summary>
    /// Keeps a Fly2 sprite that Draw never draws; traceVec and traceShotVec are registered on it.
    /// The 3D body and the face presets are built afterwards, and the face starts on the wow
    /// preset.
    /// </summary>
    public BossPumpkin(TextScreen scr, float xx, float yy, float zz, Fire f, FireJet fj, FlyCaption fc, int tg = 0)
        : base(scr, 0, 9)
    {
        x = xx;
        y = yy;
        z = zz;
        tag = tg;

        string itemKey = "bossBug";
        SetHP(ItemDatabase.GetInt(itemKey, "HP"));
        attackDamage = ItemDatabase.GetInt(itemKey, "DMG");
        attackDamage2 = ItemDatabase.GetInt(itemKey, "DMG_2");
        stepsToDamage2 = ItemDatabase.GetInt(itemKey, "STEPS_2");
        vulnFactor = ItemDatabase.GetInt(itemKey, "VULN_F");
        healHP = ItemDatabase.GetInt(itemKey, "HEAL");
        ping = ItemDatabase.GetInt(itemKey, "PING");
        pingCost = ItemDatabase.GetInt(itemKey, "PING_COST");
        aimPower = ItemDatabase.GetInt(itemKey, "AIM_PWR");

        currentPing = ping;

        bodySprite = new Sprite(Globals.cSprites.cs["Fly2"], xx, yy, zz, true);
        bodySprite.rotated = true;
        fire = f;
        fireJet = fj;
        flyCaption = fc;

        traceVec = new Vec2(0f, 0f);
        traceShotVec = new Vec2(0f, 0f);
        bodySprite.SetTracePosition(3, 3, traceVec);
        bodySprite.SetTracePosition2(3, 3, traceShotVec);

        orderIconStr = "(P)";

        resSet = Globals.reses.LoadResSet("bossBug");

        blockColor = Globals.HEX2Color("66FFE3") * 0.2f;

        // Light and colour settings are set first, then the mesh is built with GenerateSphere
        // (640, radii 7) and DeformAsPumpkin. CalcNormals comes after the deform, so it works on
        // the deformed shape.
        bodySprite3D = new Sprite3D(20f, 14f, 10f);
        bodySprite3D.scaleVector = new Vector3(7f, 7f, 7f);
        bodySprite3D.lightMode = 10;
        bodySprite3D.pointColor = Globals.HEX2Color("ffffff");
        bodySprite3D.havePointLight = true;
        bodySprite3D.pointLightPos = new Vector3(-10f, 5f, 20f);
        bodySprite3D.minColorK = 0.4f;
        bodySprite3D.aninOneFrameDur = 0.2f;
        bodySprite3D.lightFlag = true;
        bodySprite3D.lightVector = new Vector3(7.5f, 5f, -10f);

        bodySprite3D.GenerateSphere(640, 7f, 7f, 7f, "Pumpkin:", Globals.HEX2Color("ff7518") * 0.4f);
        bodySprite3D.DeformAsPumpkin(0.9f, 4f);
        bodySprite3D.CalcNormals();
        bodySprite3D.corruptFlag = true;
        bodySprite3D.corruptColor = Globals.HEX2Color("0088ff");


        eyeLeft = new Sprite(Globals.cSprites.cs["PumpEyeLeft1"], 0f, 0f, -5f);
        eyeRight = new Sprite(Globals.cSprites.cs["PumpEyeRight1"], 0f, 0f, -5f);
        nose = new Sprite(Globals.cSprites.cs["PumpNose1"], 0f, 0f, -5f);
        mouth = new Sprite(Globals.cSprites.cs["PumpMouth1"], 0f, 0f, -5f);

        pumpNormFace = new PumpkinFacePos();
        pumpRightDownFace = new PumpkinFacePos();
        pumpRightFace = new PumpkinFacePos();
        pumpLeftFace = new PumpkinFacePos();
        pumpWowFace = new PumpkinFacePos();

        // For the normal face the eyes sit at (-5,3) and (3,3), 8 units apart, above the nose at
        // (-1,2) and the mouth at (-1,-1).
        pumpNormFace.eyeLeftX = -5f;
        pumpNormFace.eyeLeftY = 3f;
        pumpNormFace.eyeRightX = 3f;
        pumpNormFace.eyeRightY = 3f;
        pumpNormFace.noseX = -1f;
        pumpNormFace.noseY = 2f;
        pumpNormFace.mouthX = -1f;
        pumpNormFace.mouthY = -1f;

        pumpRightDownFace.eyeLeftX = -1f;
        pumpRightDownFace.eyeLeftY = 1f;
        pumpRightDownFace.eyeRightX = 7f;
        pumpRightDownFace.eyeRightY = 1f;
        pumpRightDownFace.noseX = 2.5f;
        pumpRightDownFace.noseY = 0.5f;
        pumpRightDownFace.mouthX = 1f;
        pumpRightDownFace.mouthY = -2f;

        pumpRightFace.eyeLeftX = -1f;
        pumpRightFace.eyeLeftY = 3f;
        pumpRightFace.eyeRightX = 7f;
        pumpRightFace.eyeRightY = 3f;
        pumpRightFace.noseX = 1.5f;
        pumpRightFace.noseY = 0.5f;
        pumpRightFace.mouthX = -3f;
        pumpRightFace.mouthY = -3f;

        pumpLeftFace.eyeLeftX = -9f;
        pumpLeftFace.eyeLeftY = 3f;
        pumpLeftFace.eyeRightX = -1f;
        pumpLeftFace.eyeRightY = 3f;
        pumpLeftFace.noseX = -3.5f;
        pumpLeftFace.noseY = 0.5f;
        pumpLeftFace.mouthX = 1f;
        pumpLeftFace.mouthY = -3f;

        pumpWowFace.eyeLeftX = -4f;
        pumpWowFace.eyeLeftY = 5f;
        pumpWowFace.eyeRightX = 2f;
        pumpWowFace.eyeRightY = 5f;
        pumpWowFace.noseX = -1f;
        pumpWowFace.noseY = 3f;
        pumpWowFace.mouthX = -2f;
        pumpWowFace.mouthY = 1f;

        pumpCurFace = pumpWowFace;
    }

    /// <summary>
    /// Records the slide-in start and starts the forest road moving if it is not already; the cast
    /// requires screen to be a ScreenForest.
    /// </summary>
    public override void Appear()
    {
        appearTime = Globals.frameStartTime;
        appearX = 40f;
        appearFlag = true;

        if (!(screen as ScreenForest).roadMoveFlag)
        {
            (screen as ScreenForest).StartRoadMove();
        }
    }

    /// <summary>
    /// The boss must be in screen.bosses, because its index there is used both for the reward
    /// flight and for removal.
    /// </summary>
    public override void MakeDead()
    {
        iAmDead = true;
        int bossInd = screen.bosses.IndexOf(this);
        screen.flyToResesManager.StartByBoss(screen.bosses[bossInd]);
        screen.bosses.RemoveAt(bossInd);

        PING.RemoveBoss(screen.battleController, this);

        if (!(screen as ScreenForest).roadMoveFlag)
        {
            (screen as ScreenForest).StartRoadMove();
        }

        Globals.sounds.Play("bubble_killed");
    }

    public override void TakeDamage(int HP, bool crit = false, Hero shotHero = null)
    {
        if (crit)
        {
            screen.flyCaption.Add(Globals.S("lblCritical"), traceVec.x, traceVec.y + 1f, -3f, -1f, -1f);
        }

        int blockedHP = HP;
        // With tag 0 a 10-point hit removes Mathf.RoundToInt(3.0) = 3 and shows "-3 [+7]"; with
        // any other tag the full hit lands.
        if (tag == 0)
        {
            blockedHP = Mathf.RoundToInt(blockFactor * HP);
        }

        if (blockedHP == HP)
        {
            screen.flyCaption.Add("-" + HP.ToString(), traceVec.x, traceVec.y, -3f, -1f, -1f, 0, false);
        }
        else
        {
            screen.flyCaption.Add(String.Format("-{0} [+{1}]", blockedHP, HP - blockedHP), traceVec.x, traceVec.y);
        }

        curHP -= blockedHP;

        // At 0 or below the boss is removed; otherwise the blink starts and damageFlag and
        // damageTime are recorded.
        if (curHP <= 0)
        {
            MakeDead();
        }
        else
        {
            bodySprite.SetBlink(Color.white, 0.3f);
            damageFlag = true;
            damageTime = Globals.frameStartTime;
            Globals.sounds.Play("bubble_damaged");
        }
    }

    /// <summary>
    /// No lunge is drawn for this boss. The attack is a sound, the damage call scheduled by name
    /// after 0.5 s, and attackFlag, which stays set until DrawAttack clears it after one second.
    /// </summary>
    public override void Attack(int aType, Hero tHero, int aDamage)
    {
        targetHero = tHero;
        attackDamageAct = aDamage;
        attackType = aType;

        attackTime = Globals.frameStartTime;
        attackFlag = true;
        isShotMade = false;

        Globals.CreateDelayCall(this, "MakeDamageToHero", 0.5f);
        Globals.sounds.Play("vzhuh");

    }

    /// <summary>
    /// The turn ends after 1 s with no heroes or no living hero, and after 1.7 s following an
    /// attack.
    /// </summary>
    public override void StartTurn(BattleController bc)
    {
        if (bc.heroes.Count == 0)
        {
            bc.EndTurn(1f);
            return;
        }

        bool attackMade = false;

        // Round-robin over living heroes: with three heroes, lastHeroID 0 and the second hero
        // dead, the loop tests index 1, then 2, and attacks the third. If all are dead, the turn
        // is skipped with a caption.
        for (int i = 0; i < bc.heroes.Count; i++)
        {
            if (++lastHeroID >= bc.heroes.Count)
            {
                lastHeroID = 0;
            }

            if (bc.heroes[lastHeroID].aliveFlag)
            {
                attackMade = true;
                break;
            }

        }

        if (!attackMade)
        {
            screen.flyCaption.Add((string)Globals.S("lblSkipTurn"), traceVec.x, traceVec.y, -3f, -1f, -1f, 1);
            Globals.sounds.Play("tell1");
            bc.EndTurn(1f);
            return;
        }

        Attack(0, bc.heroes[lastHeroID], 15);
        bc.EndTurn(1.7f);
    }

    public override void Draw(float t, float dt)
    {
        float dt2;
        float dxx = 0f;

        // The slide-in takes 2.5 s with a squared ease-out: at 1.25 s the body is 40 × 0.25 = 10
        // units right of x.
        if (appearFlag)
        {
            dt2 = (t - appearTime) * 0.4f;
            if (dt2 >= 1f)
            {
                appearFlag = false;
                dt2 = 1f;
            }
            dxx = appearX * (1f - dt2) * (1f - dt2);
        }

        Globals.RenderNextLayer(true);

        // The body turns 30° per second about the vertical axis (a full turn every 12 s) with a
        // fixed 10° tilt, slides in by dxx and bobs by sin(t).
        Quaternion sphereRot = Quaternion.Euler(10f, t * 30, 0);
        bodySprite3D.x = x + dxx;
        bodySprite3D.y = y + Mathf.Sin(t);
        bodySprite3D.Update(t, dt, 0f, 0f, 0f, 0f, 0f, 0f, null, 0, false, sphereRot);


        Globals.RenderNextLayer(true);

        // Every 2 s a random preset becomes current; the old one is stored in its prev and its t
        // restarts at 0. If the same preset is picked again, prev refers to itself.
        if (t >= faceChangeShould)
        {
            faceChangeShould = t + 2f;
            faceChangeFlag = true;
            faceChangeTime = t;
            PumpkinFacePos prev = pumpCurFace;
            switch (Globals.Range(0, 4))
            {
                case 0:
                    pumpCurFace = pumpNormFace;
                    break;
                case 1:
                    pumpCurFace = pumpRightDownFace;
                    break;
                case 2:
                    pumpCurFace = pumpRightFace;
                    break;
                case 3:
                    pumpCurFace = pumpLeftFace;
                    break;
                case 4:
                    pumpCurFace = pumpWowFace;
                    break;
            }
            pumpCurFace.prev = prev;
            pumpCurFace.t = 0f;
        }

        // t runs from 0 to 1, eased, over 0.5 s after a switch, and is then set to -1 to mark the
        // transition finished.
        if (faceChangeFlag)
        {
            dt2 = (t - faceChangeTime) * 2f;

            if (dt2 >= 1f)
            {
                faceChangeFlag = false;
                pumpCurFace.t = -1f;
            }
            else
            {
                pumpCurFace.t = Globals.easingQuad(dt2);
            }

        }

        // Each part is placed at the 3D body position plus the preset offset, so the face bobs and
        // slides with the body.
        eyeLeft.x = bodySprite3D.x + pumpCurFace.eyeLeftX;
        eyeLeft.y = bodySprite3D.y + pumpCurFace.eyeLeftY;
        eyeRight.x = bodySprite3D.x + pumpCurFace.eyeRightX;
        eyeRight.y = bodySprite3D.y + pumpCurFace.eyeRightY;
        nose.x = bodySprite3D.x + pumpCurFace.noseX;
        nose.y = bodySprite3D.y + pumpCurFace.noseY;
        mouth.x = bodySprite3D.x + pumpCurFace.mouthX;
        mouth.y = bodySprite3D.y + pumpCurFace.mouthY;

        eyeLeft.Draw(t);
        eyeRight.Draw(t);
        nose.Draw(t);
        mouth.Draw(t);

        {
            // A 9×5 box from traceShotVec: x and y are the left and top edges, z and w the right
            // and bottom.
            frameCursorPos.x = traceShotVec.x - 4f;
            frameCursorPos.y = traceShotVec.y + 3f;
            frameCursorPos.z = frameCursorPos.x + 9f;
            frameCursorPos.w = frameCursorPos.y - 5f;
        }
    }

    /// <summary>
    /// Runs through the delayed call half a second after Attack; the amount comes from
    /// Calc.CalcBossToHeroDamage.
    /// </summary>
    public void MakeDamageToHero()
    {
        targetHero.TakeDamage(Calc.CalcBossToHeroDamage(this, targetHero));
        Globals.sounds.Play("shot_plazma");
    }

    /// <summary>
    /// Clears attackFlag one second after attackTime.
    /// </summary>
    public override void DrawAttack(float t, float dt)
    {
        if (attackFlag && (t - attackTime) * 1f >= 1f)
        {
            attackFlag = false;
            attackTime = t;
        }
    }

    /// <summary>
    /// Draws the selection cursor and the wait timer with half the remaining time and half the
    /// duration; this boss draws no HP bar.
    /// </summary>
    public override void DrawInfo(float t, float dt)
    {
        if (showSelectCursor)
        {
            Globals.DrawCreatureCursor(frameCursorPos);
        }
        Globals.RenderNextLayer(false);
        if (waitTimerFlag)
        {
            Globals.DrawTimerInfo(traceVec.x + 7f, traceVec.y + 4f, -3f, 0.5f * (-Globals.frameStartTime + waitTimerStartTime + waitTimerDuration), (int)(0.5f * waitTimerDuration), true);
        }
    }
}
