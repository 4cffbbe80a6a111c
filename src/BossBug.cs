/*
 * A shielded flying boss for the forest screen whose combat stats come from the "bossBug" entry of
 * ItemDatabase. While tag is 0, TakeDamage lets only blockFactor of each hit through, and Draw
 * shows a turning ring whenever the boss is not lunging. StartTurn sets tag to 1 once two or more
 * living heroes took a heal since the previous turn. Each turn it picks the next hero round-robin,
 * skipping dead and just-healed ones, and Attack schedules MakeDamageToHero half a second later
 * while Draw lunges the sprite to the target and back. DrawAttack ends the lunge after one second,
 * and DrawInfo draws the cursor, timer and HP bar from the frameCursorPos box that Draw computes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BossBug : Boss
{
    /// <summary>
    /// Horizontal offset the boss slides in from; Appear resets it to 40 and Draw eases it to 0.
    /// </summary>
    public float appearX = 40f;
    /// <summary>
    /// Share of each hit that reaches curHP while tag is 0: a 10-point hit removes 3 and the other
    /// 7 are shown as blocked.
    /// </summary>
    public float blockFactor = 0.3f;
    public float rndPhase = 0f;
    /// <summary>
    /// Index into bc.heroes of the last hero attacked; StartTurn advances it before testing, so the
    /// search starts one past the previous target and wraps at the end of the list.
    /// </summary>
    public int lastHeroID = 0;

    public float distanceToHero = 0f;
    public Color blockColor;

    /// <summary>
    /// Every combat stat is read from the "bossBug" item entry. traceVec and traceShotVec are
    /// handed to the body sprite through the SetTracePosition calls, and the captions, timer,
    /// cursor box and the lunge all read them.
    /// </summary>
    public BossBug(TextScreen scr, float xx, float yy, float zz, Fire f, FireJet fj, FlyCaption fc, int tg = 0)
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

        orderIconStr = ":@:";

        resSet = Globals.reses.LoadResSet("bossBug");

        blockColor = Globals.HEX2Color("66FFE3") * 0.2f;
    }

    /// <summary>
    /// Records the start time that Draw's slide-in reads, and starts the forest road moving if it
    /// is not already; the cast requires screen to be a ScreenForest.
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
    /// The same index is used to hand the boss to flyToResesManager and to remove it from
    /// screen.bosses, so the boss must be in that list when this runs.
    /// </summary>
    public override void MakeDead()
    {
        iAmDead = true;
        int bossInd = screen.bosses.IndexOf(this);
        screen.flyToResesManager.StartByBoss(screen.bosses[bossInd]);
        screen.bosses.RemoveAt(bossInd);

        PING.RemoveBoss(screen.battleController, this);

        // Every entry of bosses whose type is 8 gets tag 1 when this boss dies.
        for (int i = 0; i < bosses.Count; i++)
        {
            if (bosses[i].type == 8)
            {
                bosses[i].tag = 1;
            }
        }

        if (!(screen as ScreenForest).roadMoveFlag)
        {
            (screen as ScreenForest).StartRoadMove();
        }

        Globals.sounds.Play("bubble_killed");
    }

    /// <summary>
    /// Shows the captions, subtracts the possibly blocked amount, and then either kills the boss or
    /// starts the hit wobble. A crit only adds a caption; it does not change the amount.
    /// </summary>
    public override void TakeDamage(int HP, bool crit = false, Hero shotHero = null)
    {
        if (crit)
        {
            screen.flyCaption.Add(Globals.S("lblCritical"), traceVec.x, traceVec.y + 1f, -3f, -1f, -1f);
        }

        int blockedHP = HP;
        // With tag 0 the shield keeps the rounded remainder: HP 7 gives Mathf.RoundToInt(2.1) = 2
        // taken and "-2 [+5]" shown. With any other tag the full hit lands.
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

        // At 0 or below the boss is removed at once; otherwise the white blink and the damageFlag
        // wobble in Draw start from damageTime.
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
    /// Starts the one-second lunge that Draw animates and DrawAttack ends. MakeDamageToHero is
    /// scheduled by name 0.5 s later, when the lunge reaches the hero, so renaming that method
    /// breaks the delayed call.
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
    /// Turn length is 1 s when nobody can be attacked and 1.7 s after an attack, which outlasts the
    /// one-second lunge.
    /// </summary>
    public override void StartTurn(BattleController bc)
    {
        if (bc.heroes.Count == 0)
        {
            bc.EndTurn(1f);
            return;
        }

        List<int> healedHeroes = new List<int>();
        int i;

        // Collects indexes of living heroes whose heal flag is set, and clears the flag on every
        // hero, dead ones included, so each heal counts in one turn only.
        for (i = 0; i < bc.heroes.Count; i++)
        {
            if (bc.heroes[i].aliveFlag && bc.heroes[i].boolHealTaked)
            {
                healedHeroes.Add(i);
            }
            bc.heroes[i].boolHealTaked = false;
        }

        // Two heals in one round drop the shield: tag becomes 1, and nothing in this class sets it
        // back to 0.
        if (healedHeroes.Count >= 2)
        {
            tag = 1;
        }

        Debug.Log("healedHeroes.Count = " + healedHeroes.Count.ToString());

        bool attackMade = false;

        // Tries each index at most once, starting after lastHeroID; with three heroes and
        // lastHeroID 2 the order is 0, 1, 2. The first living hero who was not just healed stays
        // in lastHeroID as the target.
        for (i = 0; i < bc.heroes.Count; i++)
        {
            if (++lastHeroID >= bc.heroes.Count)
            {
                lastHeroID = 0;
            }

            if (bc.heroes[lastHeroID].aliveFlag && healedHeroes.IndexOf(lastHeroID) < 0)
            {
                attackMade = true;
                break;
            }

        }

        // Every hero is dead or freshly healed, so the boss shows a skip caption instead of
        // attacking.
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
        float diy = 0f;
        float xofs = 0f;
        float colorK = 1f;

        tagInt = -1;




        bodySprite.x = x;
        bodySprite.y = y;

        // The slide-in lasts 2.5 s (factor 0.4) with a squared ease-out: at 1.25 s dt2 is 0.5 and
        // dxx is 40 × 0.25 = 10.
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

        // The hit reaction runs 1.33 s. The sprite's ax and ay oscillate with decaying amplitude,
        // and colorK dips to 0.3 and bounces back to 1, shrinking the shield ring meanwhile.
        if (damageFlag)
        {
            dt2 = (t - damageTime) * 0.75f;
            if (dt2 >= 1f)
            {
                damageFlag = false;
                dt2 = 1f;
            }
            bodySprite.ax = 30f * Mathf.Sin(dt2 * Mathf.PI * 8f) * (1f - dt2);
            bodySprite.ay = 30f * Mathf.Sin(dt2 * Mathf.PI * 4f) * (1f - dt2);
            colorK = 0.3f + 0.7f * Globals.easingBounce(dt2);
        }

        // Idle drift mixes fast small swings with slow wide ones (13 units horizontally over about
        // 31 s). All of it is computed from t, so it needs no stored state.
        float dxMain = Mathf.Sin(1.5f * t);
        float dyMain = Mathf.Cos(2.5f * t);
        xofs = 13f * Mathf.Sin(0.2f * t);
        diy = 4f * Mathf.Sin(0.1f * t);

        Globals.RenderNextLayer(true);

        if (attackFlag)
        {
            // Attack time is doubled. The first 0.5 s move the sprite from its hover point to the
            // target's traceVec with quadratic easing, and the next 0.5 s bring it back. The
            // slide-in offset dxx is not applied during the lunge.
            dt2 = (t - attackTime) * 2f;

            if (dt2 < 1f)
            {
                dt2 = Globals.easingQuad(dt2);
                bodySprite.x = dt2 * targetHero.traceVec.x + (1f - dt2) * (x + dxMain + xofs);
                bodySprite.y = dt2 * targetHero.traceVec.y + (1f - dt2) * (y + dyMain * 0.5f + diy);

            }
            else
            {
                dt2 = Globals.easingQuad(dt2 - 1f);
                bodySprite.x = (1f - dt2) * targetHero.traceVec.x + dt2 * (x + dxMain + xofs);
                bodySprite.y = (1f - dt2) * targetHero.traceVec.y + dt2 * (y + dyMain * 0.5f + diy);
            }
        }
        else
        {
            bodySprite.x = x + dxMain + dxx + xofs;
            bodySprite.y = y + dyMain * 0.5f + diy;
        }

        bodySprite.Draw(t);
        int j, n;
        float dx2, dy2;
        n = 33;

        // The ring has 33 dots on two ellipses of radius 11×6 and 13×7 around the body, turning at
        // 0.3 rad/s. Each dot's brightness follows its sine or cosine around the ring.
        if (!attackFlag && tag == 0)
        {
            for (j = 0; j < n; j++)
            {
                dx2 = Mathf.Sin(Mathf.PI * 2f * j / n + t * 0.3f);
                dy2 = Mathf.Cos(Mathf.PI * 2f * j / n + t * 0.3f);


                Globals.RenderChr(89, bodySprite.x + dx2 * 11f * colorK + 4f, bodySprite.y + dy2 * 6f * colorK - 2.5f, -1f, blockColor * (0.5f + 0.5f * dx2), false, true);
                Globals.RenderChr(89, bodySprite.x + dx2 * 13f * colorK + 4f, bodySprite.y + dy2 * 7f * colorK - 2.5f, -1f, blockColor * (0.5f + 0.5f * dy2), false, true);

            }
        }

        {
            // frameCursorPos is a 9×5 box placed from traceShotVec: x and y are the left and top
            // edges, z and w the right and bottom.
            frameCursorPos.x = traceShotVec.x - 4f;
            frameCursorPos.y = traceShotVec.y + 3f;
            frameCursorPos.z = frameCursorPos.x + 9f;
            frameCursorPos.w = frameCursorPos.y - 5f;
        }
    }

    /// <summary>
    /// Runs through the delayed call from Attack; the amount comes from Calc.CalcBossToHeroDamage
    /// for this boss and target.
    /// </summary>
    public void MakeDamageToHero()
    {
        targetHero.TakeDamage(Calc.CalcBossToHeroDamage(this, targetHero));
        Globals.sounds.Play("shot_plazma");
    }

    /// <summary>
    /// Only ends the attack: one second after attackTime it clears attackFlag, and Draw returns to
    /// hovering.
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
    /// Draws the overlay. The timer gets half the remaining wait and half the duration, and the HP
    /// bar is centred just under the cursor box.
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
        float xCenter = (frameCursorPos.x + frameCursorPos.z) * 0.5f;
        float yy = frameCursorPos.w - 1f;
        Globals.DrawHP(xCenter - 3f, yy, -3f, curHP, maxHP);
    }
}
