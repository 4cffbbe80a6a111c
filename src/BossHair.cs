/*
 * Drives one hairy boss in the turn-based battle, with stats from the "bossHair" row of
 * ItemDatabase and five hair strands that Draw re-anchors on the body each frame. Appear and
 * TakeDamage raise flags with timestamps, and Draw turns them into an entrance slide or a shake.
 * The attack is a lunge: Attack records the time and schedules MakeDamageToHero 0.5 s later, Draw
 * flies the body to the target hero and back, and DrawAttack lowers attackFlag after one second.
 * The tag given at construction selects one of nine idle paths in Draw.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossHair : Boss
{
    /// <summary>
    /// Strands 0 and 2 use ":beard" with −90, and 1, 3 and 4 use ":selkcah" with 90, as passed to
    /// Hair. Draw anchors each strand by its index.
    /// </summary>
    public List<Hair> hairs = new List<Hair>();

    /// <summary>
    /// tg selects the idle path in Draw. Values 0 to 8 have their own motion, and any other value
    /// leaves only the small bob.
    /// </summary>
    public BossHair(TextScreen scr, float xx, float yy, float zz, Fire f, FireJet fj, FlyCaption fc, int tg = 0) : base(scr, 0, 11)
    {
        float x0 = xx;
        float y0 = yy;
        float z0 = zz;
        x = x0;
        y = y0;
        z = z0;
        tag = tg;

        // GetInt returns 0 for a missing or unparsable entry, so every stat falls back to 0 if the
        // row or a column is absent.
        string itemName = "bossHair";
        SetHP(ItemDatabase.GetInt(itemName, "HP"));
        attackDamage = ItemDatabase.GetInt(itemName, "DMG");
        attackDamage2 = ItemDatabase.GetInt(itemName, "DMG_2");
        stepsToDamage2 = ItemDatabase.GetInt(itemName, "STEPS_2");
        vulnFactor = ItemDatabase.GetInt(itemName, "VULN_F");
        healHP = ItemDatabase.GetInt(itemName, "HEAL");
        ping = ItemDatabase.GetInt(itemName, "PING");
        pingCost = ItemDatabase.GetInt(itemName, "PING_COST");
        aimPower = ItemDatabase.GetInt(itemName, "AIM_PWR");
        currentPing = ping;

        hairs.Add(new Hair(x + 40, y, 0, -90, 1.2f, ":beard", Globals.COLOR_CREY_F, 3.3f, 30));
        hairs.Add(new Hair(x + 40, y, 0, 90, 1.2f, ":selkcah", Globals.COLOR_CREY_F, 3.3f, -30));
        hairs.Add(new Hair(x + 40, y, 0, -90, 1.2f, ":beard", Globals.COLOR_CREY_F, 3.3f, 30));
        hairs.Add(new Hair(x + 40, y, 0, 90, 1, ":selkcah", Globals.COLOR_CREY_2, 3.3f, -20));
        hairs.Add(new Hair(x + 40, y, 0, 90, 1, ":selkcah", Globals.COLOR_CREY_2, 3.3f, -10));

        // Only the two ":beard" strands get horizontal gravity, and they pull in opposite
        // directions.
        hairs[0].gravityStrengthH = -10;
        hairs[2].gravityStrengthH = 10;

        bodySprite = new Sprite(Globals.cSprites.cs["HairBoss1"], xx, yy, zz, true);
        bodySprite.rotated = true;

        fire = f;
        fireJet = fj;
        flyCaption = fc;

        // Handed to the body sprite as trace targets. traceVec places captions and the wait timer,
        // and traceShotVec places the selection frame.
        traceVec = new Vec2(0, 0);
        traceShotVec = new Vec2(0, 0);

        bodySprite.SetTracePosition(3, 0, traceVec);
        bodySprite.SetTracePosition2(3, 0, traceShotVec);

        orderIconStr = "\\%/";
        
        resSet = Globals.reses.LoadResSet("bossHair");
    }

    public override void Appear()
    {
        appearTime = Globals.frameStartTime;
        appearFlag = true;
    }

    /// <summary>
    /// The boss must still be in screen.bosses, and the resource fly-out starts before it is
    /// removed from the list and from PING.
    /// </summary>
    public override void MakeDead()
    {
        iAmDead = true;

        int index = screen.bosses.IndexOf(this);
        screen.flyToResesManager.StartByBoss(screen.bosses[index]);

        screen.bosses.RemoveAt(index);
        PING.RemoveBoss(screen.battleController, this);

        Globals.sounds.Play("bubble_killed", false);
    }

    /// <summary>
    /// HP is the incoming damage. At 0 or below the boss dies; otherwise the blink and damageFlag
    /// start Draw's 1.33 s shake.
    /// </summary>
    public override void TakeDamage(int HP, bool crit = false, Hero shotHero = null)
    {
        if (crit)
        {
            screen.flyCaption.Add(Globals.S("lblCritical"), traceVec.x, traceVec.y + 1, -3, -1, -1, 0, true);
        }

        int actualDamage = HP;
        if (actualDamage == HP)
            screen.flyCaption.Add("-" + HP, traceVec.x, traceVec.y);
        else
            screen.flyCaption.Add($"-{actualDamage} [+{HP - actualDamage}]", traceVec.x, traceVec.y);
        curHP -= actualDamage;

        if (curHP <= 0)
        {
            MakeDead();
        }
        else
        {
            bodySprite.SetBlink(Color.white, 0.3f);

            damageFlag = true;
            damageTime = Globals.frameStartTime;
            Globals.sounds.Play("bubble_damaged", false);
        }
    }

    /// <summary>
    /// No damage is dealt here. CreateDelayCall runs MakeDamageToHero after 0.5 s, which is when
    /// Draw's lunge reaches the hero (k = 2 · 0.5 = 1).
    /// </summary>
    public override void Attack(int aType, Hero tHero, int aDamage)
    {
        targetHero = tHero;
        attackDamageAct = aDamage;
        attackType = aType;
        attackTime = Globals.frameStartTime;
        attackFlag = true;
        isShotMade = false;
        Globals.CreateDelayCall(this, nameof(MakeDamageToHero), 0.5f);
        Globals.sounds.Play("vzhuh");
    }

    /// <summary>
    /// Always targets the first hero. The 1.7 s EndTurn delay is longer than both the 1 s lunge and
    /// the 0.5 s delayed hit.
    /// </summary>
    public override void StartTurn(BattleController bc)
    {
        if (bc.heroes.Count == 0)
        {
            bc.EndTurn(1f);
        }
        else
        {
            Attack(0, bc.heroes[0], 15);
            bc.EndTurn(1.7f);
        }
    }

    /// <summary>
    /// Tan is the hyperbolic tangent. With 5·sin inside it stays near ±1 most of the time, so tags
    /// 0 and 8 sway between about ±13 units and dwell at the ends.
    /// </summary>
    public override void Draw(float t, float dt)
    {
        float Tan(float xxx)
        {
            float ex = Mathf.Exp(2 * xxx);
            return (ex - 1) / (ex + 1);
        }

        float k, delX = 0, dx = 0, dy = 0;

        tagInt = -1;

        bodySprite.x = x;
        bodySprite.y = y;

        if (appearFlag)
        {
            // The entrance lasts 2.5 s. delX = (x + 40)(1 − k)² slides the body in from x + 40
            // further along +x, and it is not added while attacking.
            k = (t - appearTime) * 0.4f;
            if (k >= 1)
            {
                appearFlag = false;
                k = 1;
            }

            delX = (x + 40) * (1 - k) * (1 - k);
        }

        if (damageFlag)
        {
            // The shake lasts 1.33 s: ax runs 4 cycles and ay 2, with amplitude 30 decaying
            // linearly to 0.
            k = (t - damageTime) * 0.75f;
            if (k >= 1)
            {
                damageFlag = false;
                k = 1;
            }

            bodySprite.ax = 30 * Mathf.Sin(k * Mathf.PI * 8) * (1 - k);
            bodySprite.ay = 30 * Mathf.Sin(k * Mathf.PI * 4) * (1 - k);

            Globals.easingBounce(k);
        }

        float x0 = Mathf.Sin(t * 1.5f);
        float y0 = Mathf.Cos(t * 2.5f);
        if (tag == 0)
        {
            dx = 13 * Tan(5 * Mathf.Sin(t * 0.5f));
            dy = 5 * Tan(4 * Mathf.Sin(t * 1f));
        }
        else
        if (tag == 1)
        {
            // Tags 1 to 3 trace the same 17 by 7 loop, and tags 4 to 6 a circle of radius 7.
            // Within each group the tags differ only by a constant added to the phase, which puts
            // them at separate points on the path. The 2·sin(0.6t) term makes travel along the
            // loop speed up and slow down.
            dx = 17 * Mathf.Sin(t * 1f + 2 * Mathf.Sin(t * 0.6f));
            dy = 7 * Mathf.Cos(t * 1f + 2 * Mathf.Sin(t * 0.6f));
        }
        else
        if (tag == 2)
        {
            dx = 17 * Mathf.Sin(t * 1f + 2.0941856f + 2 * Mathf.Sin(t * 0.6f));
            dy = 7 * Mathf.Cos(t * 1f + 2.0941856f + 2 * Mathf.Sin(t * 0.6f));
        }
        else
        if (tag == 3)
        {
            dx = 17 * Mathf.Sin(t * 1f + 4.1886854f + 2 * Mathf.Sin(t * 0.6f));
            dy = 7 * Mathf.Cos(t * 1f + 4.1886854f + 2 * Mathf.Sin(t * 0.6f));
        }
        else
        if (tag == 4)
        {
            dx = 7 * Mathf.Sin(t * 1f + 2 * Mathf.Sin(t * 0.6f));
            dy = 7 * Mathf.Cos(t * 1f + 2 * Mathf.Sin(t * 0.6f));
        }
        else
        if (tag == 5)
        {
            dx = 7 * Mathf.Sin(t * 1f + 2.0941856f + 2 * Mathf.Sin(t * 0.6f));
            dy = 7 * Mathf.Cos(t * 1f + 2.0941856f + 2 * Mathf.Sin(t * 0.6f));
        }
        else
        if (tag == 6)
        {
            dx = 7 * Mathf.Sin(t * 1f + 4.1886854f + 2 * Mathf.Sin(t * 0.6f));
            dy = 7 * Mathf.Cos(t * 1f + 4.1886854f + 2 * Mathf.Sin(t * 0.6f));
        }
        else
        if (tag == 7)
        {
            // Tag 7 stays at its base point apart from the bob, and tag 8 sways only on x.
            dx = 0;
            dy = 0;
        }
        else
        if (tag == 8)
        {
            dx = 13 * Tan(5 * Mathf.Sin(t * 0.5f));
            dy = 0;
        }

        Globals.RenderNextLayer();

        if (attackFlag)
        {
            // k is twice the elapsed seconds. For k < 1 the body eases from its rest point to the
            // target's traceVec, and from k = 1 to 2 it eases back. The rest point includes the
            // bob and tag offset but not delX; at 0.25 s, k = 0.5 goes through easingQuad before
            // the blend.
            k = (t - attackTime) * 2f;

            if (k < 1)
            {
                k = Globals.easingQuad(k);
                bodySprite.x = k * targetHero.traceVec.x + (1 - k) * (x + x0 + dx);
                bodySprite.y = k * targetHero.traceVec.y + (1 - k) * (y + y0 * 0.5f + dy);
            }
            else
            {
                // Subtracting 1 restarts the easing at 0, so the way back begins exactly at the
                // hero's position.
                k = Globals.easingQuad(k - 1);
                bodySprite.x = (1 - k) * targetHero.traceVec.x + k * (x + x0 + dx);
                bodySprite.y = (1 - k) * targetHero.traceVec.y + k * (y + y0 * 0.5f + dy);
            }
        }
        else
        {
            bodySprite.x = x + x0 + delX + dx;
            bodySprite.y = y + y0 * 0.5f + dy;
        }

        // The strands hang from fixed offsets on the moving body, so they follow the lunge.
        // Strands 3 and 4 use z 0 instead of −1.
        hairs[0].SetPos(bodySprite.x + 0, bodySprite.y + 0, -1);
        hairs[1].SetPos(bodySprite.x + 4, bodySprite.y + 1, -1);
        hairs[2].SetPos(bodySprite.x + 8, bodySprite.y + 0, -1);
        hairs[3].SetPos(bodySprite.x + 2, bodySprite.y + 1, 0);
        hairs[4].SetPos(bodySprite.x + 6, bodySprite.y + 1, 0);
        for (int i = 0; i < hairs.Count; i++)
            hairs[i].Draw(t, dt);

        Globals.RenderNextLayer();
        bodySprite.Draw(t);

        // The selection frame is 9 units wide starting 4 left of the shot point, with w 3 less
        // than y. DrawInfo centers the HP bar on it.
        frameCursorPos.x = traceShotVec.x - 4;
        frameCursorPos.y = traceShotVec.y + 1;

        frameCursorPos.z = frameCursorPos.x + 9;
        frameCursorPos.w = frameCursorPos.y - 3;
    }

    /// <summary>
    /// Reached through the delayed call that Attack schedules by name via nameof. The hero held in
    /// targetHero at that moment takes the hit.
    /// </summary>
    public void MakeDamageToHero()
    {
        targetHero.TakeDamage(Calc.CalcBossToHeroDamage(this, targetHero));
        Globals.sounds.Play("shot_plazma", false);
    }

    /// <summary>
    /// Only ends the attack after one second; the lunge itself is drawn in Draw.
    /// </summary>
    public override void DrawAttack(float t, float dt)
    {
        if (attackFlag)
        {
            if ((t - attackTime) * 1f >= 1)
            {
                attackFlag = false;
                attackTime = t;
            }
        }
    }

    public override void DrawInfo(float t, float dt)
    {
        if (showSelectCursor)
        {
            Globals.DrawCreatureCursor(frameCursorPos, 1f);
        }

        Globals.RenderNextLayer(false, false);
        // The remaining wait time and its duration are both halved for display. The HP bar is
        // centered on the selection frame at w − 1.
        if (waitTimerFlag)
            Globals.DrawTimerInfo(traceVec.x + 7, traceVec.y + 4, -3, (waitTimerDuration - Globals.frameStartTime + waitTimerStartTime) / 2, waitTimerDuration / 2);
        float mx = (frameCursorPos.x + frameCursorPos.z) * 0.5f;
        float my = frameCursorPos.w - 1;
        Globals.DrawHP(mx - 3, my, -3, curHP, maxHP);
    }
}
