/*
 * A long-range turret boss that returns fire on whoever damaged it. TakeDamage adds the attacking
 * hero to shootingHeroes. StartTurn removes dead entries and patrols while the queue stays empty,
 * for at most two turns in a row. After that it targets the first living hero. MakeShot takes
 * heroes off the front of the queue one per second and ends the turn after the last. Attack stores
 * the target, and DrawAttack deals the damage on its first frame and flashes a line toward the
 * hero.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossUshanLong : Boss
{
    /// <summary>
    /// StartTurn resets this to zero, and each MakeShot call adds one.
    /// </summary>
    public int shotsCount = 0;
    /// <summary>
    /// Counts consecutive patrol turns and goes back to 0 once a shot is fired.
    /// </summary>
    public int skipsCount = 0;
    /// <summary>
    /// One entry per hit, so repeated hits from the same hero earn repeated shots back.
    /// </summary>
    public List<Hero> shootingHeroes = new List<Hero>();
	public BossUshanLong (TextScreen scr, float xx, float yy, float zz, Fire f, FlyCaption fc, int tg = 0): base(scr, 0, 3)
	{
		x = xx;
		y = yy;
		z = zz;
		tag = tg;

        string bossId = "bossUshan2";
        SetHP(ItemDatabase.GetInt(bossId, "HP"));
        attackDamage = ItemDatabase.GetInt(bossId, "DMG");
        attackDamage2 = ItemDatabase.GetInt(bossId, "DMG_2");
        stepsToDamage2 = ItemDatabase.GetInt(bossId, "STEPS_2");
        vulnFactor = ItemDatabase.GetInt(bossId, "VULN_F");
        healHP = ItemDatabase.GetInt(bossId, "HEAL");
        ping = ItemDatabase.GetInt(bossId, "PING");
        pingCost = ItemDatabase.GetInt(bossId, "PING_COST");
        aimPower = ItemDatabase.GetInt(bossId, "AIM_PWR");
        currentPing = ping;

        appearDur = 1.5f;
        fire = f;
        flyCaption = fc;

		bodySprite = new Sprite (Globals.cSprites.cs ["BossUshan2"], xx, yy, zz);
        bodySprite.rotated = true;

		traceVec = new Vec2 (0, 0);
        traceShotVec = new Vec2(0, 0);
		// traceVec anchors the captions and HP bar, and traceShotVec is where the line starts and
		// the cursor is placed.
		bodySprite.SetTracePosition (9, 2, traceVec);
        bodySprite.SetTracePosition2(3, 5, traceShotVec);

        orderIconStr = "[0><0]";
        resSet = Globals.reses.LoadResSet("bossUshan2");
	}

    public override void Appear()
    {
        appearTime = Globals.frameStartTime;
        appearFlag = true;
        Globals.sounds.Play("appear3");
    }

    public override void MakeDead()
    {
        iAmDead = true;
        // StartByBoss must receive the boss before RemoveAt drops it from the list.
        int ind = screen.bosses.IndexOf(this);
        screen.flyToResesManager.StartByBoss(screen.bosses[ind]);
        screen.bosses.RemoveAt(ind);
        PING.RemoveBoss(screen.battleController, this);
        Globals.sounds.Play("crash");
    }

    public override void TakeDamage(int HP, bool crit=false, Hero shotHero=null)
    {
        if (crit)
        {
            screen.flyCaption.Add(Globals.S("lblCritical"), traceVec.x, traceVec.y+1, -3f, -1, -1, 0, true);
        }
        screen.flyCaption.Add("-" + HP.ToString(), traceVec.x, traceVec.y, -3f, -1, -1, 0, false);

        curHP -= HP;

        // The hero is queued before the death check, and damage without a shotHero is never
        // queued.
        if (shotHero != null)
        {
            shootingHeroes.Add(shotHero);
        }

        if (curHP <= 0)
        {
            MakeDead();
            return;
        }
        bodySprite.SetBlink(Color.white, 0.3f);
        damageFlag = true;
        damageTime = Globals.frameStartTime;
    }

    public override void Attack(int aType, Hero tHero, int aDamage)
    {
        targetHero = tHero;
        attackDamageAct = aDamage;
        attackType = aType;
        attackTime = Globals.frameStartTime;
        // No damage is dealt here; DrawAttack applies it once isShotMade is false.
        attackFlag = true;
        isShotMade = false;
        Globals.sounds.Play("turel_attack");
    }

    public override void StartTurn(BattleController bc)
    {
        if (bc.heroes.Count == 0)
        {
            bc.EndTurn(1f);
            return;
        }

        shotsCount = 0;
        for (int i=0; i<shootingHeroes.Count; i++)
        {
            if (!shootingHeroes[i].aliveFlag)
            {
                shootingHeroes.RemoveAt(i);
                // Steps back so the element that moved into slot i is checked too.
                --i;
            }
                
        }
        
        // Two empty turns raise skipsCount to 2, and the third falls through to choose the first
        // living hero.
        if (shootingHeroes.Count == 0 && skipsCount < 2)
        {
            ++skipsCount;
            screen.flyCaption.Add(Globals.S("bossPatrolling"),traceVec.x, traceVec.y, -3f, -1, -1, 1, true);
            Globals.sounds.Play("tell1");
            bc.EndTurn(2f);
            return;
        }

        if (skipsCount >= 2 && shootingHeroes.Count == 0)
        {
            for (int i=0; i<bc.heroes.Count; i++)
                if (bc.heroes[i].aliveFlag)
                {
                    shootingHeroes.Add(bc.heroes[i]);
                    break;
                }
        }

        // If no hero is alive either, the turn ends and skipsCount stays at 2, so the next empty
        // turn tries again.
        if (shootingHeroes.Count == 0)
        {
            bc.EndTurn(1f);
            return;
        }
        skipsCount = 0;

        MakeShot(bc);
    }

    public void MakeShot(BattleController bc)
    {
        // With two queued heroes, the second shot fires 1 s after the first, followed by
        // EndTurn(2f).
        ++shotsCount;
        // The 15 is recorded as attackDamageAct, while the hit itself comes from Calc.
        Attack(0, shootingHeroes[0], 15);
        shootingHeroes.RemoveAt(0);

        if (shootingHeroes.Count > 0)
        {
            Globals.CreateDelayCall(this, "MakeShot", 1f, new object[] { bc });
        }
        else
        {
            bc.EndTurn(2f);
        }
    }

    public override void Draw(float t, float dt)
    {
        float progr;

        float offX = 0f;

        bodySprite.x = x;
        bodySprite.y = y;

        if (appearFlag)
        {
            // The boss slides in from 32 units to the right over one second, using bounce easing.
            progr = t - appearTime;
            if (progr >= 1f)
            {
                appearFlag = false;
                progr = 1f;
            }
            progr = Globals.easingBounce(progr);

            offX = (1.0f - progr) * 32f;
        }

        if (damageFlag)
        {
            progr = (t - damageTime) * 0.75f;
            if (progr >= 1f)
            {
                damageFlag = false;
                progr = 1f;
            }
            bodySprite.ax = 30f * Mathf.Sin(progr * Mathf.PI * 8f) * (1f - progr);
            bodySprite.ay = 30f * Mathf.Sin(progr * Mathf.PI * 4f) * (1f - progr);
            // 6.6·p·(1−p)² peaks at about 1 when p is 1/3, so the push reaches about 3 units.
            progr = 6.6f * progr * (1f - progr) * (1f - progr);
            bodySprite.x = x + progr * 3f;
        }

        if (attackFlag)
        {
            // The attack recoil rises to 7 units near 0.33 s and returns to 0 at 1 s.
            progr = (t - attackTime);
            progr = 6.6f * progr * (1f - progr) * (1f - progr);   // f(0)=0 , max(f(0.33))=1 , f(1)=0
            offX = progr * 7f;
        }

        bodySprite.x = x + offX;
        bodySprite.y = y;

        bodySprite.Draw(t, null);

        frameCursorPos.x = traceShotVec.x - 3;
        frameCursorPos.y = traceShotVec.y + 5;

        // The frame is sized by the sprite's column and row counts.
        frameCursorPos.z = frameCursorPos.x + bodySprite.cs.cols;
        frameCursorPos.w = frameCursorPos.y - bodySprite.cs.rows;
    }

    public override void DrawAttack(float t, float dt)
    {
        if (!attackFlag)
        {
            return;
        }

        float prog = (t - attackTime);
        float a = traceShotVec.x;
        float b = traceShotVec.y;

        float c = targetHero.traceVec.x;
        float d = targetHero.traceVec.y;

        // The line alternates bright and dim every 0.05 s until 0.3 s, stays faint until 0.5 s,
        // and is not drawn after that.
        if (prog <= 0.05f)
        {
            if (!isShotMade)
            {
                // Only the frame before the damage is applied passes fire and different trailing
                // values to RenderLine.
                Globals.RenderLine((int)a, (int)b, (int)c, (int)d, -2.05f, "MA!PLAS", Color.white, 0, 0, fire, 0.2f, 0.5f, a - (int)a, b - (int)b);
            }
            else
            {
                Globals.RenderLine((int)a, (int)b, (int)c, (int)d, -2.05f, "MA!PLAS", Color.white, 0, 0, null, 1f, 1f, a - (int)a, b - (int)b);
            }
        }
        else if (prog <= 0.1f)
        {
            Globals.RenderLine((int)a, (int)b, (int)c, (int)d, -2.05f, "MA!PLAS", Color.grey * 0.2f, 0, 0, null, 1f, 1f, a - (int)a, b - (int)b);
        }
        else if (prog <= 0.15f)
        {
            Globals.RenderLine((int)a, (int)b, (int)c, (int)d, -2.05f, "MA!PLAS", Color.white, 0, 0, null, 1f, 1f, a - (int)a, b - (int)b);
        }
        else if (prog <= 0.2f)
        {
            Globals.RenderLine((int)a, (int)b, (int)c, (int)d, -2.05f, "MA!PLAS", Color.grey * 0.2f, 0, 0, null, 1f, 1f, a - (int)a, b - (int)b);
        }
        else if (prog <= 0.25f)
        {
            Globals.RenderLine((int)a, (int)b, (int)c, (int)d, -2.05f, "MA!PLAS", Color.white, 0, 0, null, 1f, 1f, a - (int)a, b - (int)b);
        }
        else if (prog <= 0.3f)
        {
            Globals.RenderLine((int)a, (int)b, (int)c, (int)d, -2.05f, "MA!PLAS", Color.gray * 0.2f, 0, 0, null, 1f, 1f, a - (int)a, b - (int)b);
        }
        else if (prog <= 0.5f)
        {
            Globals.RenderLine((int)a, (int)b, (int)c, (int)d, -2.05f, "MA!PLAS", Color.grey * 0.05f, 0, 0, null, 1f, 1f, a - (int)a, b - (int)b);
        }

        // isShotMade makes the damage, 48-dot burst and sound happen once per Attack, on the first
        // DrawAttack frame.
        if (!isShotMade)
        {
            isShotMade = true;
            targetHero.TakeDamage(Calc.CalcBossToHeroDamage(this, targetHero));
            for (int i = 0; i < 48; i++)
            {
                fire.dots.Add(new Vector2(c + Globals.Range(-4f, 4f), d + Globals.Range(-2f, 2f)));
                fire.dotValues.Add(1f);
            }
            Globals.sounds.Play("shot_plazma");
        }

        if (prog > 1f)
        {
            attackFlag = false;
        }
    }

    public override void DrawInfo(float t, float dt)
    {
        if (waitTimerFlag)
        {
            // The remaining time and the duration are both halved for display.
            Globals.DrawTimerInfo(traceVec.x - 3, traceVec.y - 5, -3f, (waitTimerDuration - Globals.frameStartTime + waitTimerStartTime)*0.5f, waitTimerDuration/2);
        }

        // The HP bar is drawn one row below the timer.
        Globals.DrawHP(traceVec.x - 3f, traceVec.y - 6f, -3f, curHP, maxHP);

        if (showSelectCursor)
        {
            Globals.DrawCreatureCursor(frameCursorPos, 1);
        }
    }
}
