/*
 * A small flying enemy that hovers with a sine wobble, draws dotted links to other untagged small
 * bugs and orbits a big bug when one is on the field. Each frame DrawPre widens the shared Globals
 * bounding box and picks a link partner, Draw places the sprite and sets frameCursorPos,
 * DrawAttack ends the attack and DrawInfo draws from that frame's cursor, so they need to run in
 * that order. On its turn it flies at the next living hero and back, dealing damage through a
 * delayed call.
 */
using UnityEngine;

public class BossSmallBug : Boss
{
    public float rndPhase;

    public int lastHeroID;//индекс героя, которого атаковали последним
    public float distanceToHero;
    /// <summary>
    /// Set by DrawPre each frame; bigBug keeps the last bossBug found in the list.
    /// </summary>
    public bool bigBugOnFiled;
    public Boss bigBug;

    public float appearX = 40f;

    public BossSmallBug(TextScreen scr, float xx, float yy, float zz, Fire f, FireJet fj, FlyCaption fc, int tg = 0) : base(scr, 0, 8)
    {
        float xxx = xx;
        float yyy = yy;
        float zzz = zz;
        x = xxx;
        y = yyy;
        z = zzz;

        tag = tg;

        string tName = "bossSmallBug";
        SetHP(ItemDatabase.GetInt(tName, "HP"));
        attackDamage = ItemDatabase.GetInt(tName, "DMG");
        attackDamage2 = ItemDatabase.GetInt(tName, "DMG_2");
        stepsToDamage2 = ItemDatabase.GetInt(tName, "STEPS_2");
        vulnFactor = ItemDatabase.GetInt(tName, "VULN_F");
        healHP = ItemDatabase.GetInt(tName, "HEAL");
        ping = ItemDatabase.GetInt(tName, "PING");
        pingCost = ItemDatabase.GetInt(tName, "PING_COST");
        aimPower = ItemDatabase.GetInt(tName, "AIM_PWR");
        currentPing = ping;

        bodySprite = new Sprite(Globals.cSprites.cs["Fly1"], xx, yy, zz);
        bodySprite.rotated = true;
        fire = f;
        fireJet = fj;
        flyCaption = fc;
        traceVec = new Vec2(0, 0);
        traceShotVec = new Vec2(0, 0);
        bodySprite.SetTracePosition(1, 0, traceVec);
        bodySprite.SetTracePosition2(1, 0, traceShotVec);

        orderIconStr = "^%^";

        resSet = Globals.reses.LoadResSet("bossSmallBug");

        // Only the base constructor has run, so this bug is not yet in bosses: total counts it up
        // front and it keeps phase 0, while existing untagged small bugs get ind * 2π / total.
        // With two already present, total is 3 and they get 2π/3 and 4π/3, spacing all three
        // evenly.
        int ind = 1;
        BossSmallBug tempInh;
        int total = 1;
        for (int i = 0; i < bosses.Count; i++)
        {
            if (bosses[i].type == bossSmallBug && bosses[i].tag == 0) total++;
        }

        rndPhase = 0;

        if (total > 1)
        {
            for (int i = 0; i < bosses.Count; i++)
            {
                if (bosses[i].type == bossSmallBug && bosses[i].tag == 0)
                {
                    tempInh = bosses[i] as BossSmallBug;
                    tempInh.rndPhase = ind * Mathf.PI * 2 / (total);
                    ind++;
                }
            }
        }
    }

    public override void Appear()
    {
        appearTime = Globals.frameStartTime;
        appearX = 40f;
        appearFlag = true;
        // The screen must be a ScreenForest for this cast.
        if (!(screen as ScreenForest).roadMoveFlag) (screen as ScreenForest).StartRoadMove();
    }

    public override void MakeDead()
    {
        iAmDead = true;
        // This bug has to be in screen.bosses for the index to be valid; the resource fly-out
        // starts while it is still in the list.
        int ind = screen.bosses.IndexOf(this);
        screen.flyToResesManager.StartByBoss(screen.bosses[ind]);

        screen.bosses.RemoveAt(ind);
        PING.RemoveBoss(screen.battleController, this);

        for (int i = 0; i < bosses.Count; i++)
        {
            // Tag 1 stops DrawPre from drawing links for the remaining small bugs and gives Draw
            // the fixed 6-by-2 cursor frame.
            if (bosses[i].type == bossSmallBug)
            {
                bosses[i].tag = 1;
            }
        }

        if (!(screen as ScreenForest).roadMoveFlag) (screen as ScreenForest).StartRoadMove();

        Globals.sounds.Play("bubble_killed");
    }

    public override void TakeDamage(int HP, bool crit = false, Hero shotHero = null)
    {
        if (crit)
        {
            screen.flyCaption.Add(Globals.S("lblCritical"), traceVec.x, traceVec.y + 1, -3, -1, -1, isWide:true);
        }

        screen.flyCaption.Add("-" + HP.ToString(), traceVec.x, traceVec.y, -3, -1, -1);

        curHP -= HP;

        // A lethal hit returns right after MakeDead, so there is no blink, shake or damaged sound.
        if (curHP <= 0)
        {
            MakeDead();
            return;
        }
        bodySprite.SetBlink(Color.white, 0.3f);

        damageFlag = true;
        damageTime = Globals.frameStartTime;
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

        // MakeDamageToHero is found by name, so renaming it breaks the attack; 0.5 is when Draw's
        // outbound flight reaches the hero.
        Globals.CreateDelayCall(this, "MakeDamageToHero", 0.5f);

        Globals.sounds.Play("vzhuh");
    }

    public override void StartTurn(BattleController bc)
    {
        // Advances lastHeroID to the next alive hero with wraparound: 3 heroes, lastHeroID 0 and
        // hero 1 dead checks 1, then 2, and attacks 2. If none is alive, the loop ends back on its
        // starting index and that hero is attacked.
        if (bc.heroes.Count == 0) { bc.EndTurn(1f); return; }
        for(int i = 0; i < bc.heroes.Count; i++)
        {
            lastHeroID++;
            if (lastHeroID >= bc.heroes.Count) lastHeroID = 0;
            if (bc.heroes[lastHeroID].aliveFlag) break;
        }
        Attack(0, bc.heroes[lastHeroID], 15);
        bc.EndTurn(1.7f);
    }

    public override void DrawPre(float t, float dt)
    {
        tagInt = -1;

        // Grows the shared bounding box that Draw uses to size the cursor frame around the group.
        if (bodySprite.x < Globals.minX_) Globals.minX_ = bodySprite.x;
        if (bodySprite.y < Globals.minY_) Globals.minY_ = bodySprite.y;
        if (bodySprite.x > Globals.maxX_) Globals.maxX_ = bodySprite.x;
        if (bodySprite.y > Globals.maxY_) Globals.maxY_ = bodySprite.y;

        if (bosses.Count <= 1 || tag!= 0 || attackFlag) return; //если такой босс один на поле, то не рисуем линии между ними

        int ind = bosses.IndexOf(this);
        if (ind < 0) return;

        float trX = 0f;
        float trY = 0f;

        int startPos = ind;
        bigBugOnFiled = false;

        for (int i = 0; i < bosses.Count; i++)
        {
            if (bosses[i].type == bossBug)
            {
                bigBugOnFiled = true;
                bigBug = bosses[i];
            }
        }


        // Walks the list cyclically from this bug's own index and stops at the first other small
        // bug whose tagInt is not this index; its sprite position becomes the far end of the
        // dotted line.
        for (int i = 0; i < bosses.Count; i++)
        {
            if (bosses[startPos].type == bossSmallBug && startPos != ind && bosses[startPos].tagInt != ind)
            {
                tagInt = i;
                trX = bosses[startPos].bodySprite.x;
                trY = bosses[startPos].bodySprite.y;
                break;
            }

            startPos++;
            if (startPos >= bosses.Count) startPos = 0;//зацикливаем

        }

        if (tagInt < 0) return;

        // One dash per about 1.4 units of distance plus one: a distance of 10 gives 1 + 7 = 8
        // dashes.
        int total = Mathf.RoundToInt(1 + Globals.rhoTXT2(bodySprite.x, bodySprite.y, trX, trY) * 0.7f);
        float dashPos;
        for (int i = 0; i < total; i++)
        {
            // Dashes slide from this bug toward the partner, one full length per 10 units of t,
            // spaced by i / total; those in the first 6% are skipped, leaving a gap beside this
            // sprite.
            dashPos = (t * 1f * 0.1f + i * 1f / (total)) % 1;
            if (dashPos < 0.06f) continue;
            Globals.RenderChr(43, bodySprite.x * (1 - dashPos) + trX * dashPos, bodySprite.y * (1 - dashPos) + trY * dashPos, z + 0.1f, Globals.COLOR_CREY_3);
        }
    }

    public override void Draw(float t, float dt)
    {
        float bust = 0f;
        float appearOffs = 0f;
        float offX = 0f;
        float offY = 0f;

        tagInt = -1;
        // With a big bug present, x and y are overwritten from its sprite every frame.
        if (bigBugOnFiled)
        {
            x = bigBug.bodySprite.x;
            y = bigBug.bodySprite.y;
        }

        bodySprite.x = x;
        bodySprite.y = y;

        if (appearFlag)
        {
            // The entrance lasts 2.5 units of t and the offset eases out quadratically: halfway,
            // bust is 0.5 and the offset is 40 * 0.25 = 10.
            bust = (t - appearTime) * 0.4f;
            if (bust >= 1)
            {
                appearFlag = false;
                bust = 1;
            }
            appearOffs = appearX * (1 - bust) * (1 - bust);
        }

        if (damageFlag)
        {
            // A shake of about 1.33 units of t: four horizontal and two vertical sine cycles
            // fading to zero as bust reaches 1.
            bust = (t - damageTime) * 0.75f;
            if (bust >= 1)
            {
                damageFlag = false;
                bust = 1;
            }
            bodySprite.ax = 30 * Mathf.Sin(bust * Mathf.PI * 2 * 4) * (1 - bust);
            bodySprite.ay = 30 * Mathf.Sin(bust * Mathf.PI * 2 * 2) * (1 - bust);
        }

        float offsX = Mathf.Sin(1.5f * t);
        float offsY = Mathf.Cos(2.5f * t);

        if (bigBugOnFiled)
        {
            // Orbit a 16-by-5 ellipse around the big bug at this bug's own phase, with the wobble
            // replaced by a fixed offset (-5, halved to -2.5 below); without a big bug, unequal x
            // and y frequencies trace a drifting path.
            offX = 16 * Mathf.Sin(0.5f * t + rndPhase);
            offY = 5 * Mathf.Cos(0.5f * t + rndPhase);
            offsY = -5;
            offsX = 0;
        }
        else
        {
            offX = 16 * Mathf.Sin(0.45f * t + rndPhase);
            offY = 5 * Mathf.Sin(0.5f * t + rndPhase);
        }

        Globals.RenderNextLayer(true);

        if (attackFlag)
        {
            // For 0.5 units the sprite eases from its hover position to the target hero's
            // traceVec, then back over the next 0.5, until DrawAttack clears attackFlag one unit
            // after the start.
            bust = (t - attackTime) * (1f / 0.5f);
            if (bust < 1)
            {
                bust = Globals.easingQuad(bust);
                bodySprite.x = bust * targetHero.traceVec.x + (1 - bust) * (x + offsX + offX);
                bodySprite.y = bust * targetHero.traceVec.y + (1 - bust) * (y + offsY * 0.5f + offY);
            }
            else
            {
                bust = Globals.easingQuad(bust - 1);
                bodySprite.x = (1 - bust) * targetHero.traceVec.x + bust * (x + offsX + offX);
                bodySprite.y = (1 - bust) * targetHero.traceVec.y + bust * (y + offsY * 0.5f + offY);
            }

        }
        else
        {
            bodySprite.x = x + offsX + appearOffs + offX;
            bodySprite.y = y + offsY * 0.5f + offY;
        }
        
        bodySprite.Draw(t);

        if (tag == 0)
        {
            // An untagged bug frames the whole bounding box, at least 6 by 2, centred on
            // traceShotVec.x with its top capped at maxY_; z and w are the right and bottom edges.
            float width = Globals.maxX_ - Globals.minX_;

            float height = Globals.maxY_ - Globals.minY_;

            if (width < 6) width = 6;
            if (height < 2) height = 2;

            float extremY = Mathf.Min(traceShotVec.y + height * 0.5f, Globals.maxY_);
            frameCursorPos.x = traceShotVec.x - width * 0.5f;
            frameCursorPos.y = extremY;
            frameCursorPos.z = frameCursorPos.x + width;
            frameCursorPos.w = frameCursorPos.y - height;
        }
        else
        {
            frameCursorPos.x = traceShotVec.x - 3;
            frameCursorPos.y = traceShotVec.y + 1;
            frameCursorPos.z = frameCursorPos.x + 6;
            frameCursorPos.w = frameCursorPos.y - 2;
        }

    }    

    public void MakeDamageToHero()
    {
        targetHero.TakeDamage(Calc.CalcBossToHeroDamage(this, targetHero));
        Globals.sounds.Play("shot_plazma");
    }

    public override void DrawAttack(float t, float dt)
    {
        float bust = 0f;
        if (attackFlag)
        {
            bust = (t - attackTime) * (1f / 1);
            if (bust >= 1f)
            {
                attackFlag = false;
                attackTime = t;
            }
        }
    }

    public override void DrawInfo(float t, float dt)
    {
        if (showSelectCursor) Globals.DrawCreatureCursor(frameCursorPos);
        
        Globals.RenderNextLayer(false);

        if (waitTimerFlag)
            Globals.DrawTimerInfo(traceVec.x + 7, traceVec.y + 4, -3, (waitTimerDuration - Globals.frameStartTime + waitTimerStartTime) * 0.5f, waitTimerDuration / 2);

        // Centres the HP readout on the frame Draw computed, one row below its bottom edge.
        float centerX = (frameCursorPos.x + frameCursorPos.z) * 0.5f;
        float y = frameCursorPos.w - 1f;
        Globals.DrawHP(centerX - 2, y, -3, curHP, maxHP);
    }
}
