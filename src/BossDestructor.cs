/*
 * Turns a defeated boss's sprite into falling characters that scatter from the body and then
 * gather toward a row of target slots, and queues that boss's resources to be granted.
 * FlyToResesManager keeps a fixed pool of FlyToReses. StartByBoss hands each boss to the first
 * idle one, and Draw must run every frame with the current time and the frame delta. The first
 * boss in a batch schedules AddToReses 1.5 s later, and that call grants the resources of every
 * boss collected in the meantime.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One animated character cell: pos is where it is drawn, posCr its starting point, and tag and
/// tagg hold per-character animation values.
/// </summary>
public class OneChar {
    public int code;
    public Vec3 pos;
    public Vec3 posCr;
    public Color color;
    public float bornTime;
    public Vec4 tag, tagg;
    public bool blinkFlag = true;

    public OneChar(int code_, float x, float y, float z, Color c, float t) {
        this.code = code_;
        this.pos = new Vec3(x, y, z);
        this.posCr = new Vec3(x, y, z);
        this.color = c;
        this.bornTime = t;

        this.tag = new Vec4(0, 0, 0, 0);
        this.tagg = new Vec4(0, 0, 0, 0);
    }

    public void Draw(float t) {
        bool qq = false;
        // Blink phase: (t - bornTime) * 13 is truncated and tested for evenness, so qq flips about
        // 13 times a second; at t - bornTime = 0.1, 1.3 truncates to 1, which is odd, so qq is
        // false.
        qq = ((int)((t - this.bornTime) * 13f) % 2) == 0;
        Globals.RenderChr(this.code, this.pos.x, this.pos.y, this.pos.z, this.color, qq, true, false);
    }
}

public class FlyToReses {
    public float charFallTime;
    public bool charFallFlag;
    public List<OneChar> oneCharFall = new List<OneChar>();
    public List<Boss> deadBosses = new List<Boss>();

    /// <summary>
    /// StartByBoss schedules this through its name string, so a rename must be matched there; the
    /// list is cleared so the next boss starts a new batch.
    /// </summary>
    public void AddToReses() {
        for (int i = 0; i < this.deadBosses.Count; i++) {
            Schematic.AddSchematicsRes(this.deadBosses[i].resSet);
            Globals.reses.AddSet(this.deadBosses[i].resSet);
        }
        this.deadBosses.Clear();
        Globals.curScreen.battleController.ComposePrintOrder();
    }

    public void StartByBoss(Boss boss) {
        int ck, ji = 0;
        int totalres = 0;
        List<int> shifts = new List<int>();
        List<int> resses = new List<int>();
        Dictionary<int, int> tests = new Dictionary<int, int>();
        float hx, hy;

        // Only the first boss of a batch schedules the flush; bosses added before it fires share
        // that one call.
        if (this.deadBosses.Count == 0) {
            Globals.CreateDelayCall(this, "AddToReses", 1.5f);
        }
        this.deadBosses.Add(boss);

        Globals.schematicFillTime = Globals.frameStartTime;
        // The list is refilled from the boss's sprite draws, repeated until it holds at least 64
        // characters.
        this.oneCharFall.Clear();

        while (this.oneCharFall.Count < 64) {
            boss.bodySprite.Draw(Globals.frameStartTime, oneCharFall);
            if (boss.bodySprite3D != null) {
                boss.bodySprite3D.Update(Globals.frameStartTime, Globals.frameStartDeltaTime, 0f, 0f, 0f,0f,0f,0f, this.oneCharFall);
            }
        }

        foreach (var kvp in boss.resSet) {
            resses.Add(kvp.Key);
            shifts.Add(kvp.Value);
            if (shifts.Count > 1) {
                shifts[shifts.Count - 1] += shifts[shifts.Count - 2];
            }
            totalres += kvp.Value;
            tests[kvp.Key] = -1;
        }
        hx = boss.bodySprite.x + 0.7f * (float)boss.bodySprite.cs.cols;
        hy = boss.bodySprite.y + 9;
        for (ck = 0; ck < this.oneCharFall.Count; ck++) {
            // Start offset: random 0 to 0.25 plus up to 0.25 by column. Draw skips a character
            // once v + bornTime passes 1, so a right-edge character with offset 0.5 vanishes after
            // 0.5 / 0.43 ≈ 1.16 s.
            this.oneCharFall[ck].bornTime = Globals.Range(0f, 0.25f) + 0.25f * (float)(this.oneCharFall[ck].posCr.x - boss.bodySprite.x) / (float)boss.bodySprite.cs.cols;
            // tag.x and tag.y are a drift velocity pushing away from the point (hx, hy), with
            // random jitter; x is also scaled by 1.8.
            this.oneCharFall[ck].tag.x = 1.8f * (
                (this.oneCharFall[ck].posCr.x - hx) * 0.7f + 0.3f + Globals.Range(-1.5f, 1.5f)
            );
            this.oneCharFall[ck].tag.y = (
                (this.oneCharFall[ck].posCr.y - hy) * 0.7f + 0.3f + Globals.Range(-1.5f, 1.5f)
            );
            // tag.z and tag.w are the target x and y; tagg starts at pos and accumulates the
            // drift.
            this.oneCharFall[ck].tag.z = Globals.Range(0f, 8 * Globals.schematicOnScreenCount - 1);
            this.oneCharFall[ck].tag.w = 24;
            this.oneCharFall[ck].tagg.x = this.oneCharFall[ck].pos.x;
            this.oneCharFall[ck].tagg.y = this.oneCharFall[ck].pos.y;
            if (ji < shifts.Count && (float)ck/(float)(this.oneCharFall.Count - 1) >= (float)shifts[ji] / (float)totalres) {
                ji++;
            }
        }
        // Setting charFallFlag marks this instance as busy, so the manager will not reuse it until
        // Draw clears the flag.
        this.charFallTime = Globals.frameStartTime;
        this.charFallFlag = true;
    }

    public void Draw(float t, float dt) {
        int i;
        float val, val2, v, v2, k;
        if (!this.charFallFlag) {
            return;
        }
        // Progress rises 0.43 per second, so it reaches 1 after about 2.33 s and the instance
        // becomes idle again.
        v = (t - this.charFallTime) * 0.43f;
        if (v >= 1f) {
            v = 1f; 
            this.charFallFlag = false;
        }
        for (i = 0; i < this.oneCharFall.Count; i++) {
            v2 = v + this.oneCharFall[i].bornTime;
            if (v2 > 1f) {
                continue;
            }
            // Squaring makes the path toward the target start slowly and then speed up.
            v2 = v2 * v2;
            val = this.oneCharFall[i].posCr.x * (1f - v2) + this.oneCharFall[i].tag.z * v2;
            val2 = this.oneCharFall[i].posCr.y * (1f - v2) + this.oneCharFall[i].tag.w * v2;
            this.oneCharFall[i].tagg.x += dt * this.oneCharFall[i].tag.x;
            this.oneCharFall[i].tagg.y += dt * this.oneCharFall[i].tag.y;
            // Blend weight between the drift and the target path: k is 0 until v = 0.2, is 1 from
            // v = 0.7, and is 0.5 before easing at v = 0.45.
            k = v * 2f - 0.4f;
            if (k < 0f) { k = 0f; }
            if (k >= 1f) { k = 1f; }
            k = Globals.easingQuad(k);

            this.oneCharFall[i].pos.x = this.oneCharFall[i].tagg.x * (1f - k) + val * k;
            this.oneCharFall[i].pos.y = this.oneCharFall[i].tagg.y * (1f - k) + val2 * k;
            this.oneCharFall[i].Draw(t);
        }
    }
}

public class FlyToResesManager {
    public List<FlyToReses> flyToReses = new List<FlyToReses>();

    /// <summary>
    /// cnt fixes how many boss animations can run at once.
    /// </summary>
    public FlyToResesManager(int cnt) {
        int i;
        for (i = 0; i < cnt; i++) {
            flyToReses.Add(new FlyToReses());
        }
    }

    public void Draw(float t, float dt) {
        int i;
        for (i = 0; i < this.flyToReses.Count; i++) {
            this.flyToReses[i].Draw(t, dt);
        }
    }

    /// <summary>
    /// If every instance is busy, the boss is neither animated nor added to a resource batch.
    /// </summary>
    public void StartByBoss(Boss boss) {
        int i;
        for (i = 0; i < this.flyToReses.Count; i++) {
            if (!this.flyToReses[i].charFallFlag) {
                this.flyToReses[i].StartByBoss(boss); break;
            }
        }
    }
}
