/*
 * Drives one bearded boss in the turn-based battle. The constructor reads its stats from
 * ItemDatabase and builds a body sprite, a point-lit 3D sprite and seven beard hairs. Appear,
 * TakeDamage and Attack only record a start time and raise appearFlag, damageFlag or attackFlag.
 * Draw and DrawAttack turn the elapsed time into motion and lower a flag once its phase reaches 1.
 * StartTurn calls MakeShot, which starts an attack and ends the turn, and the hero is hurt inside
 * DrawAttack on its first frame after Attack. MakeDead takes the boss out of the screen's boss
 * list and calls PING.RemoveBoss.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossBeard : Boss
{
    /// <summary>
    /// Counts the attacks started. StartTurn reads it to stop the tag 1 variant from shooting after
    /// its second attack.
    /// </summary>
    public int attackCount;
    /// <summary>
    /// Beard strands. Draw re-anchors them under the body every frame by index, with offsets
    /// growing from index 0 to 6.
    /// </summary>
    public List<Hair> hairs = new List<Hair>();

    /// <summary>
    /// tg picks a variant. Tag 1 gets aimPower 100 and a smaller sway in Draw, and it stops
    /// attacking after two shots.
    /// </summary>
    public BossBeard(TextScreen scr, float xx, float yy, float zz, Fire f, FireJet fj, FlyCaption fc, int tg = 0) : base(scr, 0, 12)
    {
        float x0 = xx;
        float y0 = yy;
        float z0 = zz;
        x = x0;
        y = y0;
        z = z0;
        tag = tg;

        // Stats come from the "bossBeard" row. ItemDatabase.GetInt returns 0 for a missing or
        // unparsable value, so a misspelled column name quietly zeroes that stat.
        string itemName = "bossBeard";
        SetHP(ItemDatabase.GetInt(itemName, "HP"));
        attackDamage = ItemDatabase.GetInt(itemName, "DMG");
        attackDamage2 = ItemDatabase.GetInt(itemName, "DMG_2");
        stepsToDamage2 = ItemDatabase.GetInt(itemName, "STEPS_2");
        vulnFactor = ItemDatabase.GetInt(itemName, "VULN_F");
        healHP = ItemDatabase.GetInt(itemName, "HEAL");
        ping = ItemDatabase.GetInt(itemName, "PING");
        pingCost = ItemDatabase.GetInt(itemName, "PING_COST");
        aimPower = ItemDatabase.GetInt(itemName, "AIM_PWR");
        // The boss starts with its full ping value.
        currentPing = ping;

        if (tg == 1)
            aimPower = 100;

        // The start positions are 2 units apart, but Draw moves every hair with SetPos before
        // drawing it.
        hairs.Add(new Hair(x + 40, y, 0, -90, 1.2f, ":LONG*beard", Globals.COLOR_CREY_7, 3.3f, 35));
        hairs.Add(new Hair(x + 42, y, 0, -90, 1.2f, ":LONG*beard", Globals.COLOR_CREY_F, 3.3f, 33));
        hairs.Add(new Hair(x + 44, y, 0, -90, 1.2f, ":LONG*beard", Globals.COLOR_CREY_2, 3.3f, 27));
        hairs.Add(new Hair(x + 46, y, 0, -90, 1.2f, ":LONG*beard", Globals.COLOR_CREY_F, 3.3f, 30));
        hairs.Add(new Hair(x + 48, y, 0, -90, 1.2f, ":LONG*beard", Globals.COLOR_CREY_2, 3.3f, 22));
        hairs.Add(new Hair(x + 50, y, 0, -90, 1.2f, ":LONG*beard", Globals.COLOR_CREY_F, 3.3f, 26));
        hairs.Add(new Hair(x + 52, y, 0, -90, 1.2f, ":LONG*beard", Globals.COLOR_CREY_8, 3.3f, 31));

        // Horizontal gravity fans the strands symmetrically: 20, 15 and 10 on one side, 0 in the
        // middle, and -10, -15 and -20 on the other.
        hairs[0].gravityStrengthH = 20;
        hairs[1].gravityStrengthH = 15;
        hairs[2].gravityStrengthH = 10;
        hairs[3].gravityStrengthH = 0;
        hairs[4].gravityStrengthH = -10;
        hairs[5].gravityStrengthH = -15;
        hairs[6].gravityStrengthH = -20;

        bodySprite = new Sprite(Globals.cSprites.cs["BeardBoss1"], xx, yy, zz, true);
        bodySprite.rotated = true;

        // This second body layer is placed relative to the flat sprite in Draw, which also moves
        // its point light every frame, so pointLightPos here is only a starting value.
        bodySprite3D = new Sprite3D(68, 32);
        bodySprite3D.rotFlag = true;
        bodySprite3D.dRotVector = new Vector3(0, -26, 0);
        bodySprite3D.lightVector = new Vector3(-2, -2, -8);
        bodySprite3D.pointLightPos = new Vector3(40, 20, -8);
        bodySprite3D.lightMode = 1;
        bodySprite3D.havePointLight = true;
        bodySprite3D.pointColor = new Color(1, 0.7f, 0.0f);
        bodySprite3D.minColorK = 0.4f;
        bodySprite3D.GenerateTree(8, 0.5f, 7, "!.*..*.!", "=", Globals.HEX2Color("030f41") * 4, new int[] { 8 }, 5f, 7, 2f, false, new float[] { 0.4f, 0.7f, 0.4f, 0.7f, 1f }, 2, 2.1f);

        fire = f;
        fireJet = fj;
        flyCaption = fc;

        // These vectors are handed to the body sprite as trace targets. traceVec places damage
        // captions and the wait timer, and traceShotVec places the laser origin and the selection
        // frame.
        traceVec = new Vec2(0, 0);
        traceShotVec = new Vec2(0, 0);

        bodySprite.SetTracePosition(3, 0, traceVec);
        bodySprite.SetTracePosition2(3, 0, traceShotVec);

        orderIconStr = "/%\\";

        resSet = Globals.reses.LoadResSet("bossBeard");
    }

    public override void Appear()
    {
        appearTime = Globals.frameStartTime;
        appearFlag = true;
    }

    /// <summary>
    /// This boss must still be in screen.bosses: otherwise IndexOf returns -1 and the indexer
    /// throws.
    /// </summary>
    public override void MakeDead()
    {
        iAmDead = true;

        int index = screen.bosses.IndexOf(this);
        screen.flyToResesManager.StartByBoss(screen.bosses[index]);

        // StartByBoss runs while the boss is still listed. After that, the boss is removed from
        // the list and from PING.
        screen.bosses.RemoveAt(index);
        PING.RemoveBoss(screen.battleController, this);

        Globals.sounds.Play("bubble_killed", false);
    }

    /// <summary>
    /// HP here is the incoming damage amount. A crit adds an extra caption one unit above the
    /// damage caption.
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
        // At 0 or below the boss dies. Otherwise the blink and damageFlag start the shake that
        // Draw plays out over about 1.33 s.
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
    /// Stores everything DrawAttack needs. Resetting isShotMade makes the next DrawAttack frame
    /// deal the damage and spawn fire exactly once.
    /// </summary>
    public override void Attack(int aType, Hero tHero, int aDamage)
    {
        targetHero = tHero;
        attackDamageAct = aDamage;
        attackType = aType;
        attackTime = Globals.frameStartTime;
        attackFlag = true;
        isShotMade = false;
        attackCount++;
        Globals.sounds.Play("turel_attack", false);
    }

    /// <summary>
    /// With no heroes left, the turn ends after 1 s. For tag 1, attackCount is 0 and then 1 on the
    /// first two turns, so the boss fires twice and afterwards only passes its turns.
    /// </summary>
    public override void StartTurn(BattleController bc)
    {
        if (bc.heroes.Count == 0)
        {
            bc.EndTurn(1f);
        }
        else
        {
            if (tag == 1 && attackCount > 1)
            {
                bc.EndTurn(1f);
            }
            else
            {
                MakeShot(bc);
            }
        }
    }

    /// <summary>
    /// Always aims at the first hero in the list, with attack type 0 and damage 15. The 2 s EndTurn
    /// delay is longer than the one second that DrawAttack keeps attackFlag raised.
    /// </summary>
    public void MakeShot(BattleController bc)
    {
        Attack(0, bc.heroes[0], 15);
        bc.EndTurn(2f);
    }

    public override void Draw(float t, float dt)
    {
        // Hyperbolic tangent, (e^2x − 1)/(e^2x + 1). Fed 5·sin, it stays near ±1 for most of the
        // cycle, so the sway dwells at each end and crosses the middle quickly. For sin = 0.5,
        // Tan(2.5) ≈ 0.987, so tag 0 gives dx ≈ 12.8.
        float Tan(float xxx)
        {
            float ex = Mathf.Exp(2 * xxx);
            return (ex - 1) / (ex + 1);
        }

        float k, delX = 0, dx = 0, dy = 0, delX0 = 0, dy0 = 0;

        tagInt = -1;

        if (appearFlag)
        {
            // The entrance takes 2.5 s at 0.4 per second. delX = (x + 40)(1 − k)² starts the body
            // x + 40 units along +x and eases it in; with x = 20 and k = 0.5, delX = 60 · 0.25 =
            // 15.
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
            // The shake lasts 1/0.75 ≈ 1.33 s. ax swings through 4 full cycles and ay through 2,
            // both with amplitude 30 shrinking linearly to 0 at k = 1.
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

        // A small idle bob of ±1 on x and ±0.5 on y is added under every tag.
        float x0 = Mathf.Sin(t * 1.5f);
        float y0 = Mathf.Cos(t * 2.5f);
        // Only tags 0 and 1 sway; any other tag leaves dx and dy at 0.
        if (tag == 0)
        {
            dx = 13 * Tan(5 * Mathf.Sin(t * 0.6f));
            dy = 4 * Tan(4 * Mathf.Sin(t * 0.9f));
        }
        else
        if (tag == 1)
        {
            dx = 7 * Tan(5 * Mathf.Sin(t * 0.6f));
            dy = 2 * Tan(4 * Mathf.Sin(t * 0.9f));
        }

        Globals.RenderNextLayer();

        // The recoil pushes the body along +x. 6.6k(1 − k)² peaks at k = 1/3 with 6.6 · (1/3) ·
        // (4/9) ≈ 0.98, giving delX0 ≈ 14.7. It returns to 0 at k = 1, the moment DrawAttack
        // lowers attackFlag.
        if (attackFlag)
        {
            k = (t - attackTime) * 1;
            k = 6.6f * k * (1 - k) * (1 - k);
            delX0 = k * 15;
        }

        bodySprite.x = x + x0 + delX + dx + delX0;
        bodySprite.y = y + y0 * 0.5f + dy;

        // Hair anchors are offset −1.5 on both axes from the body and spaced 2 apart. Their y
        // drops by up to 0.8 toward the middle strands, so the roots form an arc.
        float sx = bodySprite.x - 1.5f;
        float sy = bodySprite.y - 1.5f;
        hairs[0].SetPos(sx + 0, sy + 0, -1);
        hairs[1].SetPos(sx + 2, sy - 0.5f, -1);
        hairs[2].SetPos(sx + 4, sy - 0.8f, -1);
        hairs[3].SetPos(sx + 6, sy - 0.8f, -1);
        hairs[4].SetPos(sx + 8, sy - 0.8f, -1);
        hairs[5].SetPos(sx + 10, sy - 0.5f, -1);
        hairs[6].SetPos(sx + 12, sy + 0, -1);
        for (int i = 0; i < hairs.Count; i++)
            hairs[i].Draw(t, dt);

        // Each part gets its own render layer, in this order: hairs, body sprite, 3D sprite.
        Globals.RenderNextLayer();
        bodySprite.Draw(t);

        Globals.RenderNextLayer();
        bodySprite3D.x = sx + 6;
        bodySprite3D.y = sy + 9.5f;
        // The point light circles the 3D sprite by ±10 on x and ±4 on y. Its frequencies are 2 and
        // 3, so the path is not a plain ellipse.
        bodySprite3D.pointLightPos = new Vector3(bodySprite3D.x + 10 * Mathf.Sin(t * 2), bodySprite3D.y + 4 * Mathf.Sin(t * 3), -4);
        bodySprite3D.Update(t, dt);

        // The selection frame is set from the shot point: x starts 8 units left of it, z is 18
        // beyond x, and w is 9 less than y. DrawInfo centers the HP bar between x and z.
        frameCursorPos.x = traceShotVec.x - 8;
        frameCursorPos.y = traceShotVec.y + 7;

        frameCursorPos.z = frameCursorPos.x + 18;
        frameCursorPos.w = frameCursorPos.y - 9;
    }

    public void MakeDamageToHero()
    {
        targetHero.TakeDamage(Calc.CalcBossToHeroDamage(this, targetHero));
        Globals.sounds.Play("shot_plazma", false);
    }

    /// <summary>
    /// k is seconds since Attack. Two beams flicker on a 0.05 s grid: white, grey at 0.2, white,
    /// and so on up to 0.3 s, then faint 0.05 grey until 0.5 s, and nothing after that.
    /// </summary>
    public override void DrawAttack(float t, float dt)
    {
        if (attackFlag)
        {
            float k = (t - attackTime);
            // The first beam runs from the shot point offset by (−2, −1) to the hero's traceVec
            // offset by (0, +1). f1 and f2 carry the fractional parts that the int casts drop.
            float _x1 = traceShotVec.x - 2;
            float _y1 = traceShotVec.y - 1;
            float _x2 = targetHero.traceVec.x;
            float _y2 = targetHero.traceVec.y + 1;

            if (k <= 0.05f)
            {
                // Only the first frame, before the hit lands, passes fire with v 0.2 and w 0.5.
                // isShotMade becomes true later in this same call, so later frames in the first
                // 0.05 s take the plain branch.
                if (isShotMade == false)
                    Globals.RenderLine((int)_x1, (int)_y1, (int)_x2, (int)_y2, -2.05f, "RS!LASE", Color.white, fire: fire, v: 0.2f, w: 0.5f, f1: _x1 - (int)_x1, f2: _y1 - (int)_y1);
                else
                    Globals.RenderLine((int)_x1, (int)_y1, (int)_x2, (int)_y2, -2.05f, "RS!LASE", Color.white, fire: null, v: 1, w: 1, f1: _x1 - (int)_x1, f2: _y1 - (int)_y1);
            }
            else
            if (k <= 0.1f)
                Globals.RenderLine((int)_x1, (int)_y1, (int)_x2, (int)_y2, -2.05f, "RS!LASE", Color.grey * 0.2f, fire: null, v: 1, w: 1, f1: _x1 - (int)_x1, f2: _y1 - (int)_y1);
            else
            if (k <= 0.15f)
                Globals.RenderLine((int)_x1, (int)_y1, (int)_x2, (int)_y2, -2.05f, "RS!LASE", Color.white, fire: null, v: 1, w: 1, f1: _x1 - (int)_x1, f2: _y1 - (int)_y1);
            else
            if (k <= 0.2f)
                Globals.RenderLine((int)_x1, (int)_y1, (int)_x2, (int)_y2, -2.05f, "RS!LASE", Color.grey * 0.2f, fire: null, v: 1, w: 1, f1: _x1 - (int)_x1, f2: _y1 - (int)_y1);
            else
            if (k <= 0.25f)
                Globals.RenderLine((int)_x1, (int)_y1, (int)_x2, (int)_y2, -2.05f, "RS!LASE", Color.white, fire: null, v: 1, w: 1, f1: _x1 - (int)_x1, f2: _y1 - (int)_y1);
            else
            if (k <= 0.3f)
                Globals.RenderLine((int)_x1, (int)_y1, (int)_x2, (int)_y2, -2.05f, "RS!LASE", Color.gray * 0.2f, fire: null, v: 1, w: 1, f1: _x1 - (int)_x1, f2: _y1 - (int)_y1);
            else
            if (k <= 0.5f)
                Globals.RenderLine((int)_x1, (int)_y1, (int)_x2, (int)_y2, -2.05f, "RS!LASE", Color.grey * 0.05f, fire: null, v: 1, w: 1, f1: _x1 - (int)_x1, f2: _y1 - (int)_y1);

            // The second beam starts 5 units further along x and ends 2 units lower in y. The
            // shifted _y2 is also where the fire dots land.
            _x1 += 5;
            _y2 -= 2;

            if (k <= 0.05f)
                Globals.RenderLine((int)_x1, (int)_y1, (int)_x2, (int)_y2, -2.05f, "RS!LASE", Color.white, fire: null, v: 1, w: 1, f1: _x1 - (int)_x1, f2: _y1 - (int)_y1);
            else
            if (k <= 0.1f)
                Globals.RenderLine((int)_x1, (int)_y1, (int)_x2, (int)_y2, -2.05f, "RS!LASE", Color.grey * 0.2f, fire: null, v: 1, w: 1, f1: _x1 - (int)_x1, f2: _y1 - (int)_y1);
            else
            if (k <= 0.15f)
                Globals.RenderLine((int)_x1, (int)_y1, (int)_x2, (int)_y2, -2.05f, "RS!LASE", Color.white, fire: null, v: 1, w: 1, f1: _x1 - (int)_x1, f2: _y1 - (int)_y1);
            else
            if (k <= 0.2f)
                Globals.RenderLine((int)_x1, (int)_y1, (int)_x2, (int)_y2, -2.05f, "RS!LASE", Color.grey * 0.2f, fire: null, v: 1, w: 1, f1: _x1 - (int)_x1, f2: _y1 - (int)_y1);
            else
            if (k <= 0.25f)
                Globals.RenderLine((int)_x1, (int)_y1, (int)_x2, (int)_y2, -2.05f, "RS!LASE", Color.white, fire: null, v: 1, w: 1, f1: _x1 - (int)_x1, f2: _y1 - (int)_y1);
            else
            if (k <= 0.3f)
                Globals.RenderLine((int)_x1, (int)_y1, (int)_x2, (int)_y2, -2.05f, "RS!LASE", Color.gray * 0.2f, fire: null, v: 1, w: 1, f1: _x1 - (int)_x1, f2: _y1 - (int)_y1);
            else
            if (k <= 0.5f)
                Globals.RenderLine((int)_x1, (int)_y1, (int)_x2, (int)_y2, -2.05f, "RS!LASE", Color.grey * 0.05f, fire: null, v: 1, w: 1, f1: _x1 - (int)_x1, f2: _y1 - (int)_y1);

            // Damage is applied here once per Attack, on the first DrawAttack frame, with the
            // amount from Calc.CalcBossToHeroDamage.
            if (isShotMade == false)
            {
                isShotMade = true;
                targetHero.TakeDamage(Calc.CalcBossToHeroDamage(this, targetHero));
                for (int q = 0; q < 48; q++)
                {
                    // Spawns 48 fire dots scattered within about ±4 on x and ±2 on y around the
                    // second beam's end, each with value 1.
                    fire.dots.Add(new Vector2(_x2 + Globals.Range(-4, 4), _y2 + Globals.Range(-2, 2)));
                    fire.dotValues.Add(1);
                }

                Globals.sounds.Play("shot_plazma", false);
            }

            // After one second the attack ends, which also ends the recoil in Draw.
            if (k >= 1)
            {
                attackFlag = false;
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
        // The remaining time is duration − (now − start); both it and the duration are halved for
        // display.
        if (waitTimerFlag)
            Globals.DrawTimerInfo(traceVec.x + 7, traceVec.y + 4, -3, (waitTimerDuration - Globals.frameStartTime + waitTimerStartTime) / 2, waitTimerDuration / 2);
        // The HP bar is centered on the selection frame at w − 1, shifted 3 units left.
        float mx = (frameCursorPos.x + frameCursorPos.z) * 0.5f;
        float my = frameCursorPos.w - 1;
        Globals.DrawHP(mx - 3, my, -3, curHP, maxHP);
    }
}
