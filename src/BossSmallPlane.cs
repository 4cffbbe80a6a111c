/*
 * A bomber boss whose stats come from the "bossSmallPlane" entry. It flies in, then on each turn
 * drops a bomb on a random living hero when there is one. Attack only shows the bomb sprite;
 * DrawAttack moves it along a curve for 1.25 s and, on landing, applies the damage, spawns fire
 * dots and schedules two wider bursts by name. Draw handles the fly-in, the hit wobble and a sway
 * whose speed and phase depend on tag, and fills the frameCursorPos box that DrawInfo uses.
 * DrawInfo shows nothing during the fly-in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BossSmallPlane : Boss
{
    /// <summary>
    /// Visible only between Attack and landing; DrawAttack sets its position each frame.
    /// </summary>
    public Sprite bombSprite;
    public bool hasBomb;

    /// <summary>
    /// Trace points sit at (18,0) and (20,1) on the plane sprite, and the bomb sprite starts
    /// hidden.
    /// </summary>
    public BossSmallPlane(TextScreen scr, float xx, float yy, float zz, Fire f, FlyCaption fc, int tg = 0)
        : base(scr, 1, 1)
    {
        x = xx;
        y = yy;
        z = zz;
        tag = tg;

        string itemKey = "bossSmallPlane";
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
        appearDur = 2.1f;

        bodySprite = new Sprite(Globals.cSprites.cs["BossSmallPlane1"], xx, yy, zz, true);
        bodySprite.rotated = true;
        fire = f;
        flyCaption = fc;

        traceVec = new Vec2(0f, 0f);
        traceShotVec = new Vec2(0f, 0f);
        bodySprite.SetTracePosition(18, 0, traceVec);
        bodySprite.SetTracePosition2(20, 1, traceShotVec);

        hasBomb = true;
        bombSprite = new Sprite(Globals.cSprites.cs["PlaneBomb1"], 0f, 0f, 0f, true);
        bombSprite.enabled = false;

        orderIconStr = "=o>";

        resSet = Globals.reses.LoadResSet("bossSmallPlane");
    }

    public override void Appear()
    {
        appearTime = Globals.frameStartTime;
        appearFlag = true;
        Globals.sounds.Play("appear2");
    }

    /// <summary>
    /// Same removal steps as the other bosses, without any road movement.
    /// </summary>
    public override void MakeDead()
    {
        iAmDead = true;
        int bossInd = screen.bosses.IndexOf(this);
        screen.flyToResesManager.StartByBoss(screen.bosses[bossInd]);
        screen.bosses.RemoveAt(bossInd);
        PING.RemoveBoss(screen.battleController, this);
        Globals.sounds.Play("crash");
    }

    /// <summary>
    /// There is no shield: the whole hit is shown and subtracted.
    /// </summary>
    public override void TakeDamage(int HP, bool crit = false, Hero shotHero = null)
    {
        if (crit)
        {
            screen.flyCaption.Add(Globals.S("lblCritical"), traceVec.x, traceVec.y + 1f, -3f, -1f, -1f);
        }
        screen.flyCaption.Add("-" + HP.ToString(), traceVec.x, traceVec.y, -3f, -1f, -1f, 0, false);
        curHP -= HP;
        if (curHP <= 0)
        {
            MakeDead();
        }
        else
        {
            bodySprite.SetBlink(Color.white, 0.3f);
            damageFlag = true;
            damageTime = Globals.frameStartTime;
        }
    }

    /// <summary>
    /// No delayed call is made here; the damage waits for the bomb to land in DrawAttack, 1.25 s
    /// after attackTime.
    /// </summary>
    public override void Attack(int aType, Hero tHero, int aDamage)
    {
        targetHero = tHero;
        attackDamageAct = aDamage;
        attackType = aType;

        attackTime = Globals.frameStartTime;
        attackFlag = true;
        isShotMade = false;

        bombSprite.enabled = true;
        bombSprite.ResetFrames();

        Globals.sounds.Play("bomb_start");
    }

    /// <summary>
    /// Picks a living hero with Globals.Range(0, count), used as a list index. The 2 s turn end
    /// outlasts the 1.25 s bomb flight.
    /// </summary>
    public override void StartTurn(BattleController bc)
    {
        if (bc.heroes.Count == 0)
        {
            bc.EndTurn(1f);
            return;
        }

        List<Hero> validHeroes = new List<Hero>();
        int j;
        for (j = 0; j < bc.heroes.Count; j++)
        {
            if (bc.heroes[j].aliveFlag)
            {
                validHeroes.Add(bc.heroes[j]);
            }
        }

        if (validHeroes.Count == 0)
        {
            bc.EndTurn(1f);
            return;
        }

        int r = Globals.Range(0, validHeroes.Count);

        Attack(0, validHeroes[r], 15);
        bc.EndTurn(2f);
    }

    public override void Draw(float t, float dt)
    {
        float dt2;
        float dxx = 0f;
        float diy = 0f;

        bodySprite.x = x;
        bodySprite.y = y;

        if (appearFlag)
        {
            // The fly-in lasts 2 s. A 50-character streak sweeps left from x 96, moving 290 units
            // over the whole run, and fades along its length from full brightness to about 7% (1 −
            // 49 × 0.019).
            dt2 = (t - appearTime) * 0.5f;
            if (dt2 >= 1f)
            {
                appearFlag = false; dt2 = 1f;
            }
            for (int i = 0; i < 50; i++)
            {
                Globals.RenderChr(60, 96f - dt2 * 290f + i, y, -1f, Color.white * (1f - i * 0.019f));
            }
            // During the first second only the streak is drawn; this return also skips the body
            // and the cursor box update.
            if (dt2 <= 0.5f)
            {
                return;
            }
            // In the second second dt2 is remapped from 1 to 0 and squared, so the plane starts at
            // -25 and eases into x. At 1.5 s the remap gives 0.5, squared 0.25, and the plane is
            // 0.25 × (x + 25) left of x.
            dt2 = 1f - 2f * (dt2 - 0.5f);
            dt2 *= dt2;
            dxx = -(x + 25f) * dt2;
        }

        if (damageFlag)
        {
            // The wobble lasts 1.33 s, with ax and ay oscillating and decaying to 0.
            dt2 = (t - damageTime) * 0.75f;
            if (dt2 >= 1f)
            {
                damageFlag = false;
                dt2 = 1f;
            }
            bodySprite.ax = 30f * Mathf.Sin(dt2 * Mathf.PI * 8f) * (1f - dt2);
            bodySprite.ay = 30f * Mathf.Sin(dt2 * Mathf.PI * 4f) * (1f - dt2);
        }

        if (attackFlag)
        {
            dt2 = (t - attackTime) * 0.8f;
            dt2 = 6.6f * dt2 * (1f - dt2) * (1f - dt2);
            bodySprite.y = y - dt2 * 2f;
        }

        // The sway frequency and phase grow with tag, so planes with different tags drift out of
        // step. It adds to any fly-in offset still in dxx.
        dxx += 10f * Mathf.Sin((0.9f + 0.1f * tag) * (t - attackTimeCorrection + tag));
        diy = 2f * Mathf.Sin((1f + 0.1f * tag) * (t - attackTimeCorrection + tag));
        bodySprite.x = x + dxx;
        bodySprite.y = y + diy;

        bodySprite.Draw(t);

        {
            // A 7×3 box from traceShotVec: x and y are the left and top edges, z and w the right
            // and bottom.
            frameCursorPos.x = traceShotVec.x - 5f;
            frameCursorPos.y = traceShotVec.y + 2f;
            frameCursorPos.z = frameCursorPos.x + 7f;
            frameCursorPos.w = frameCursorPos.y - 3f;
        }
    }

    public void MakeDamageToHero()
    {
        targetHero.TakeDamage(Calc.CalcBossToHeroDamage(this, targetHero));
        Globals.sounds.Play("bomb_expl");
    }

    /// <summary>
    /// Second burst, 0.1 s after landing: 64 dots at 0.7 over ±7 × ±4 around the target. It is
    /// called by name through CreateDelayCall, so its name must match that string.
    /// </summary>
    public void DelayedFire1()
    {
        for (int i = 0; i < 64; i++)
        {
            fire.dots.Add(new Vector2(targetHero.traceVec.x + Globals.Range(-7f, 7f), targetHero.traceVec.y + Globals.Range(-4f, 4f)));
            fire.dotValues.Add(0.7f);
        }
    }

    /// <summary>
    /// Third and widest burst, 0.2 s after landing: 64 dots at 0.5 over ±10 × ±6, also called by
    /// name.
    /// </summary>
    public void DelayedFire2()
    {
        for (int i = 0; i < 64; i++)
        {
            fire.dots.Add(new Vector2(targetHero.traceVec.x + Globals.Range(-10f, 10f), targetHero.traceVec.y + Globals.Range(-6f, 6f)));
            fire.dotValues.Add(0.5f);
        }
    }

    public override void DrawAttack(float t, float dt)
    {
        if (attackFlag)
        {
            // The bomb flight lasts 1.25 s (factor 0.8). It starts 4 units left of traceShotVec
            // and ends at the target's traceVec.
            float dt2 = (t - attackTime) * 0.8f;
            float bombStartX = traceShotVec.x - 4f;
            float bombStartY = traceShotVec.y + 0f;
            float bombEndX = targetHero.traceVec.x;
            float bombEndY = targetHero.traceVec.y;

            // On landing, the bomb is hidden and damage from Calc.CalcBossToHeroDamage is applied.
            // Then 48 full-strength dots fill a ±4 × ±2 patch, and the two wider, weaker bursts
            // are scheduled, so the blast spreads.
            if (dt2 >= 1f)
            {
                dt2 = 1f;
                attackFlag = false;
                attackTime = t;
                bombSprite.enabled = false;
                targetHero.TakeDamage(Calc.CalcBossToHeroDamage(this, targetHero));

                for (int i = 0; i < 48; i++)
                {
                    fire.dots.Add(new Vector2(bombEndX + Globals.Range(-4f, 4f), bombEndY + Globals.Range(-2f, 2f)));
                    fire.dotValues.Add(1f);
                }

                Globals.CreateDelayCall(this, "DelayedFire1", 0.1f);
                Globals.CreateDelayCall(this, "DelayedFire2", 0.2f);



                Globals.sounds.Play("bomb_expl");
            }

            // Squaring the time makes the bomb accelerate. Its path is a quadratic Bézier from the
            // release point to the target, with the control point halfway across and at 0.7 of the
            // target's y. At dt2 0.5, s is 0.25 and the weights are 0.5625, 0.375 and 0.0625.
            dt2 *= dt2;
            bombSprite.x = bombStartX * (1f - dt2) * (1f - dt2) + 2f * dt2 * (1f - dt2) * (bombStartX + bombEndX) * 0.5f + bombEndX * dt2 * dt2;
            bombSprite.y = bombStartY * (1f - dt2) * (1f - dt2) + 2f * dt2 * (1f - dt2) * (bombEndY * 0.7f) + bombEndY * dt2 * dt2;

            bombSprite.Draw(t);
        }
    }

    public override void DrawInfo(float t, float dt)
    {
        // Nothing is shown during the fly-in, while the plane is still off its place.
        if (appearFlag)
        {
            return;
        }

        if (waitTimerFlag)
        {
            // The timer gets half the remaining wait and half the duration. Timer and HP bar sit
            // 14 units left of traceVec.
            Globals.DrawTimerInfo(traceVec.x - 14f, traceVec.y + 3f, -3f, 0.5f * (-Globals.frameStartTime + waitTimerStartTime + waitTimerDuration), (int)(0.5f * waitTimerDuration), true);
        }
        Globals.DrawHP(traceVec.x - 14f, traceVec.y + 2f, -3f, curHP, maxHP);

        if (showSelectCursor)
        {
            Globals.DrawCreatureCursor(frameCursorPos);
        }
    }
}
