/*
 * A boss drawn as a rotating 3D sphere with a 2D eye sprite on top. Each turn it fires a jet at
 * the living hero with the lowest HP. The constructor loads its stats from one ItemDatabase key
 * and binds traceVec and traceShotVec to sprite trace points, which later code uses as screen
 * anchors. Appear, TakeDamage and Attack only stamp times and set flags. Draw and DrawAttack turn
 * those stamps into animation and clear the flags once progress reaches 1. Damage lands later
 * through a delayed MakeDamageToHero call, and MakeDead removes the boss from screen.bosses and
 * PING.
 */
using UnityEngine;

public class BossSmallBubble : Boss
{
    /// <summary>
    /// Set by Attack to the distance from the shot point to the target, which lengthens the delay
    /// before MakeDamageToHero runs.
    /// </summary>
    public float distanceToHero;
    /// <summary>
    /// Starting height of the appear animation; Appear resets it to -3 before Draw or AppearBubbles
    /// read it.
    /// </summary>
    public float appearY = -4f;
	/// <summary>
	/// tg is stored as tag, which Draw reads: 1 adds a horizontal sway of 10 units and 2 adds a
	/// vertical sway of 6.
	/// </summary>
	public BossSmallBubble (TextScreen scr, float xx, float yy, float zz, Fire f, FireJet fj, FlyCaption fc, int tg = 0): base(scr, 0, 5)
	{
		x = xx;
		y = yy;
		z = zz;
		tag = tg;

        string bossId = "bossSmallBubble";
        // Every stat comes from the same database key, and currentPing starts out equal to the
        // full ping value.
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

		bodySprite = new Sprite (Globals.cSprites.cs ["SmallBubbleEyes"], xx, yy, zz);
        bodySprite.rotated = true;

        // The sphere starts two units right of the eye sprite, and Draw moves both by the same
        // wobble offsets so they stay together.
        bodySprite3D = new Sprite3D(xx + 2, yy, 5);
        bodySprite3D.GenerateSphere(120, 2, 2, 2, "Bu~bb.le'", Globals.HEX2Color("0044ff"), false, 2);
        bodySprite3D.dRotVector = new Vector3(-25, -65, 0);
        bodySprite3D.lightVector = new Vector3(-2, 5, -3);
        bodySprite3D.rotFlag = true;

        // A corruptCount of 0 leaves the sphere intact; TakeDamage raises it as HP drops.
        bodySprite3D.corruptFlag = true;
        bodySprite3D.corruptCount = 0;
        bodySprite3D.corruptColor = Globals.HEX2Color("221108");
        
        fire = f;
        fireJet = fj;
        flyCaption = fc;

        // These vectors are handed to the sprite as trace targets; captions and the HP bar use
        // traceVec, while the jet origin and selection frame use traceShotVec.
        traceVec = new Vec2(0, 0);
        traceShotVec = new Vec2(0, 0);
        bodySprite.SetTracePosition(1, 0, traceVec);
        bodySprite.SetTracePosition2(1, 0, traceShotVec);

        orderIconStr = "o.o";
        resSet = Globals.reses.LoadResSet("bossSmallBubble");
	}

    public override void Appear()
    {
        // Draw and AppearBubbles both measure from this stamp at 0.75 progress per second, so the
        // rise takes about 1.33 s.
        appearTime = Globals.frameStartTime;
        appearY = -3f;
        appearFlag = true;

        // Each of the 50 passes adds two dots, one cloud at appearY and one 4 units higher at 0.7.
        // dots and dotValues grow together so their indices stay paired.
        for (int i=0; i<50; i++)
        {
            (float a,float b) = (Globals.RangeCirc());
            fire.dots.Add(new Vector2(x + 6.5f + 7f*a, appearY + 4f*b));
            fire.dotValues.Add(1f);

            fire.dots.Add(new Vector2(x + 6.5f + 7f * a, appearY + 4f + 4f*b));
            fire.dotValues.Add(0.7f);
        }
        // Two more bursts follow at 0.15 s and 0.30 s and trace the body's path as it rises.
        Globals.CreateDelayCall(this, "AppearBubbles", 0.15f, new object[] { });
        Globals.CreateDelayCall(this, "AppearBubbles", 0.30f, new object[] { });

        Globals.sounds.Play("bubble_appear");
    }

    public void AppearBubbles()
    {
        // Uses the same eased offset as Draw. At 0.15 s, progr is 0.1125 and offY is about 0.79 ×
        // (appearY − y), so the burst sits where the body is drawn.
        float progr = (Globals.frameStartTime - appearTime) * 0.75f;
        float offY = (appearY - y) * (1f - progr) * (1f - progr);
        for (int i = 0; i < 50; i++)
        {
            (float a, float b) = (Globals.RangeCirc());
            fire.dots.Add(new Vector2(x + 6.5f + 7f * a, y + offY + 4f * b));
            fire.dotValues.Add(1f);
        }
    }

    public override void MakeDead()
    {
        iAmDead = true;
		// StartByBoss must receive the boss before RemoveAt drops it from the list.
		int ind = screen.bosses.IndexOf(this);
        screen.flyToResesManager.StartByBoss(screen.bosses[ind]);
		screen.bosses.RemoveAt(ind);
        PING.RemoveBoss(screen.battleController, this);
        Globals.sounds.Play("bubble_killed");
    }

    public override void TakeDamage(int HP, bool crit = false, Hero shotHero = null)
    {
        if (crit)
        {
            screen.flyCaption.Add(Globals.S("lblCritical"), traceVec.x, traceVec.y+1, -3f, -1, -1, 0, true);
        }
        screen.flyCaption.Add("-" + HP.ToString(), traceVec.x, traceVec.y, -3f, -1, -1, 0, false);

        // A fatal hit skips the blink and corruption and goes straight to MakeDead.
        curHP -= HP;

        if (curHP <= 0)
        {
            MakeDead();
            return;
        }
        bodySprite.SetBlink(Color.white, 0.3f);
        damageFlag = true;
        damageTime = Globals.frameStartTime;
        // The corruption share equals the lost HP share. For example, with 100 codes and 30 of 120
        // HP left, 100 × 0.75 gives 75.
        bodySprite3D.corruptCount = Mathf.RoundToInt(bodySprite3D.codes.Count * (1f - (float)curHP / (float)maxHP));

        Globals.sounds.Play("bubble_damaged");
    }

    public override void Attack(int aType, Hero tHero, int aDamage)
    {
        targetHero = tHero;
        attackDamageAct = aDamage;
        attackType = aType;
        attackTime = Globals.frameStartTime;
        attackFlag = true;
        isShotMade = false;

        // The delay is 0.5 + 0.015 × distance, so a target 40 units away is hit after 1.1 s.
        distanceToHero = Globals.rhoTXT(tHero.traceVec.x, tHero.traceVec.y, traceShotVec.x, traceShotVec.y);
        Globals.CreateDelayCall(this, "MakeDamageToHero", 0.5f + 0.015f*distanceToHero, new object[] { });

        // Vector2.Angle returns an unsigned angle from 0 to 180 degrees, which is then negated.
        // The x difference is scaled by 1/1.7, and the y difference is flipped.
        fireJet.Start(traceShotVec.x, traceShotVec.y,
             -Vector2.Angle(new Vector2(1, 0), new Vector2((tHero.traceVec.x - traceShotVec.x)/1.7f, traceShotVec.y - tHero.traceVec.y)),
            5f, 58f, 5f, 1.2f , 1f/60f, 5, 47f, 13f);

        Globals.sounds.Play("bubble_attack");
    }

    public override void StartTurn(BattleController bc)
    {
        if (bc.heroes.Count == 0)
        {
            bc.EndTurn(1f);
            return;
        }

        // minHP holds the index and minHPHero the lowest HP found. The 1000000 sentinel means no
        // living hero was seen, and ties go to the earlier hero.
        int minHP = 0;
        int minHPHero = 1000000;
        for (int i = 0; i < bc.heroes.Count; i++)
        {
            if (bc.heroes[i].aliveFlag && bc.heroes[i].curHP < minHPHero)
            {
                minHPHero = bc.heroes[i].curHP;
                minHP = i;
            }
        }
        if (minHPHero < 1000000)
        {
            // The 15 is stored as attackDamageAct, while the damage actually dealt comes from Calc
            // in MakeDamageToHero.
            Attack(0, bc.heroes[minHP], 15);
        }
        else
        {
            Debug.Log("Small Bubble: No Alive Hero Found!");
        }

        // The turn ends after 2 s whether or not an attack started, while the hit arrives through
        // the delayed call.
        bc.EndTurn(2f);
    }

    public override void Draw(float t, float dt)
    {
        float progr;

        float appearOffset = 0f;

        float scale = 1f;

        float scale3DX = 1f;

        bodySprite.x = x;
        bodySprite.y = y;

        if (appearFlag)
        {
            progr = (t - appearTime) * 0.75f;
            if (progr >= 1f)
            {
                appearFlag = false;
                progr = 1f;
            }
            // The offset shrinks quadratically, so at progr 0.5 it is a quarter of (appearY − y).
            appearOffset = (appearY - y) * (1f - progr) * (1f - progr);
        }

        if (damageFlag)
        {
            progr = (t - damageTime) * 0.75f;
            if (progr >= 1f)
            {
                damageFlag = false;
                progr = 1f;
            }
            // As easingBounce goes from 0 to 1, scale3DX moves from 0.3 to 2.0 and scale from 2 to
            // 1.
            scale3DX = (0.3f + 1.7f * Globals.easingBounce(progr));
            scale = 2f - Globals.easingBounce(progr);
            bodySprite.ax = 30f * Mathf.Sin(progr * Mathf.PI * 8f) * (1f - progr);
            bodySprite.ay = 30f * Mathf.Sin(progr * Mathf.PI * 4f) * (1f - progr);
        }

        if (attackFlag)
        {
            // This uses the same 0.8 rate as DrawAttack, which clears attackFlag at progress 1.
            // The body pulses in scale and lifts by up to 2 units near progr 1/3.
            progr = (t - attackTime) * 0.8f;

            scale = (0.7f + 0.3f * Mathf.Cos(37.7f * progr));
            progr = 6.6f * progr * (1f - progr) * (1f - progr);   // f(0)=0 , max(f(0.33))=1 , f(1)=0
            bodySprite.y = y - progr * 2f;
        }

        // A fast 9 rad/s wobble drives the scale; dX and dY are then reused for a slower drift.
        float dX = Mathf.Sin(9f * t);
        float dY = Mathf.Cos(9f * t);

        bodySprite3D.scaleVector.x = ((1.2f) - 0.1f * dY) * scale * scale3DX;
        bodySprite3D.scaleVector.y = ((1.2f) - 0.1f * dX) * scale;
        bodySprite3D.scaleVector.z = ((1.2f)) * scale;

        dX = Mathf.Sin(1.5f * t);
        dY = Mathf.Cos(2.5f * t);

        if (attackFlag)
        {
            // Subtracting this accumulated attack time from t holds the tag sway phase still while
            // an attack plays.
            attackTimeCorrection += dt;
        }
        float updX = 0f;
        if (tag == 1)
        {
            updX = 10f * Mathf.Sin(0.9f * (t - attackTimeCorrection));
        }
        float updY = 0f;
        if (tag == 2)
        {
            updY = 6f * Mathf.Sin(1f * (t - attackTimeCorrection));
        }

        bodySprite3D.Update(t, dt, 0f, 0f, 0, (dX + updX), (dY * 0.5f + appearOffset + updY), 0);

        Globals.RenderNextLayer();

        bodySprite.x = x + dX + updX;
        bodySprite.y = y + dY * 0.5f + appearOffset + updY;

        bodySprite.Draw(t, null);

        // The selection frame spans 8 units across and 4 down around the shot point.
        frameCursorPos.x = traceShotVec.x - 3;
        frameCursorPos.y = traceShotVec.y + 2f;

        frameCursorPos.z = frameCursorPos.x + 8;
        frameCursorPos.w = frameCursorPos.y - 4;

    }

    public void MakeDamageToHero()
    {
        targetHero.TakeDamage(Calc.CalcBossToHeroDamage(this, targetHero));
        Globals.sounds.Play("bomb_expl");
    }

    public override void DrawAttack(float t, float dt)
    {
        if (!attackFlag)
        {
            return;
        }

        // After 1.25 s the attack ends and 48 dots are scattered within ±4 by ±2 units of the
        // target.
        float prog = (t - attackTime) * 0.8f;

        float c = targetHero.traceVec.x;
        float d = targetHero.traceVec.y;

        if (prog >= 1)
        {
            attackFlag = false;
            attackTime = t;
            for (int i = 0; i < 48; i++)
            {
                fire.dots.Add(new Vector2(c + Globals.Range(-4f, 4f), d + Globals.Range(-2f, 2f)));
                fire.dotValues.Add(1f);
            }
        }
    }

    public override void DrawInfo(float t, float dt)
    {
        if (showSelectCursor)
        {
            Globals.DrawCreatureCursor(frameCursorPos, 1);
        }

        Globals.RenderNextLayer(false);

        if (waitTimerFlag)
        {
            // The remaining time and the duration are both halved for display.
            Globals.DrawTimerInfo(traceVec.x + 7, traceVec.y+4, -3f, (waitTimerDuration - Globals.frameStartTime + waitTimerStartTime) * 0.5f, waitTimerDuration / 2);
        }

        // The HP bar sits near the horizontal centre of the selection frame, one row below its
        // bottom edge.
        float IX = (frameCursorPos.x + frameCursorPos.z)*0.5f;
        float IY = frameCursorPos.w - 1;

        Globals.DrawHP(IX-2, IY, -3f, curHP, maxHP);
    }
}
