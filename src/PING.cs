/*
 * Keeps the battle's turn order as a list of entries ranked by ping: the lowest ping comes first,
 * and on ties bosses come before heroes. Refresh functions rebuild the hero or boss entries, and
 * AddPing functions add to one participant's ping; both end in Sort. When Sort has at least two
 * entries, it calls SaveOrder, which copies the order into the preallocated orderSave array and
 * carries screen positions over per participant. Draw animates those positions to render the order
 * bar with ping numbers and a marker showing where the pending action's cost would land.
 * ShouldAddPing functions queue one cost, and AddEndTurnPing applies it later. CreateOrderSave
 * must run before any SaveOrder.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// One slot in the turn order: type 0 is a hero, 1 a boss; only the matching reference is set.
/// </summary>
public class OneTurnPerson
{
    public int type, currentPing;
    public Boss boss;
    public Hero hero;
    /// <summary>
    /// x, y are the drawn position, toX, toY the position Draw slides towards, and w the drawn
    /// width.
    /// </summary>
    public float x, y, w, toX, toY;

    public OneTurnPerson(Boss b, int p)
    {
        type = 1;
        boss = b;
        currentPing = p;
    }

    public OneTurnPerson(Hero h, int p)
    {
        type = 0;
        hero = h;
        currentPing = p;
    }
}

public static class PING
{
    /// <summary>
    /// Palette for the order bar; each colour comes from a hex string.
    /// </summary>
    public static Color
        bracketsOnColor = Globals.HEX2Color("777777"),
        bracketsOffColor = Globals.HEX2Color("111111"),
        heroColor = Globals.HEX2Color("008800"),
        heroDeadColor = Globals.HEX2Color("181818"),
        bossColor = Globals.HEX2Color("ff2200"),
        bossAimColor = Globals.HEX2Color("ff7700"),
        pingColor = Globals.HEX2Color("333333"),
        pingCaptionColor = Globals.HEX2Color("aa5500");

    public static void CreateOrderSave(BattleController bc)
    {
        // 100 reused slots. SaveOrder writes into them by index without growing the array, so the
        // order must never hold more than 100 entries.
        bc.orderSave = new OneTurnPerson[100];
        for (int i = 0; i < 100; i++)
            bc.orderSave[i] = new OneTurnPerson((Hero)null, 0);
        bc.orderSaveLength = 0;
    }

    /// <summary>
    /// Per-battle pings live in hero.pings keyed by the controller. The first visit seeds the entry
    /// from hero.ping; later visits restore the saved value.
    /// </summary>
    public static void SelectHeroesCurrentPing(BattleController bc)
    {
        for (int i = 0; i < bc.heroes.Count; i++)
        {
            if (!bc.heroes[i].pings.ContainsKey(bc))
            {
                bc.heroes[i].pings[bc] = bc.heroes[i].ping;
            }
            bc.heroes[i].currentPing = bc.heroes[i].pings[bc];
        }
    }

    public static void RefreshHeroes(BattleController bc)
    {
        // The order is sorted, so the front entry holds the lowest ping. It is read before hero
        // entries are removed.
        int minPing = 0;
        if (bc.order.Count > 0)
            minPing = bc.order[0].currentPing;
        // Decrementing i after RemoveAt re-checks the entry that shifted into the removed slot.
        for (int i = 0; i < bc.order.Count; i++)
            if (bc.order[i].type == 0)
                bc.order.RemoveAt(i--);
        for (int i = 0; i < bc.heroes.Count; i++)
        {
            // A hero new to this battle is placed relative to the current front, so it cannot jump
            // ahead. Example: front at 300 and hero ping 50 gives 350. A hero already seen keeps
            // its ping.
            bc.order.Add(new OneTurnPerson(bc.heroes[i], bc.wasHeros.ContainsKey(bc.heroes[i]) ? bc.heroes[i].currentPing : bc.heroes[i].currentPing + minPing));
            bc.wasHeros[bc.heroes[i]] = 1;
            bc.heroes[i].currentPing = bc.order[bc.order.Count - 1].currentPing;
            if (bc.heroes[i].pings.ContainsKey(bc))
            {
                bc.heroes[i].pings[bc] = bc.heroes[i].currentPing;
            }
        }
        Sort(bc);
    }

    /// <summary>
    /// Same rebuild as RefreshHeroes for bosses, without a per-battle dictionary.
    /// </summary>
    public static void RefreshBosses(BattleController bc)
    {
        int minPing = 0;
        if (bc.order.Count > 0)
            minPing = bc.order[0].currentPing;

        for (int i = 0; i < bc.order.Count; i++)
            if (bc.order[i].type == 1)
                bc.order.RemoveAt(i--);

        for (int i = 0; i < bc.bosses.Count; i++)
        {
            // Dead bosses get no entry.
            if (!bc.bosses[i].iAmDead)
            {
                bc.order.Add(new OneTurnPerson(bc.bosses[i], bc.wasBosses.ContainsKey(bc.bosses[i]) ? bc.bosses[i].currentPing : bc.bosses[i].currentPing + minPing));
                bc.wasBosses[bc.bosses[i]] = 1;
                bc.bosses[i].currentPing = bc.order[bc.order.Count - 1].currentPing;
            }
        }
        Sort(bc);
    }

    /// <summary>
    /// Removes only the first matching entry.
    /// </summary>
    public static void RemoveHero(BattleController bc, Hero h)
    {
        for (int i = 0; i < bc.order.Count; i++)
            if (bc.order[i].hero == h)
            {
                // Returning here skips Sort, so orderSave keeps the removed entry until the next
                // Sort; the remaining order is still sorted.
                bc.order.RemoveAt(i);
                return;
            }
        Sort(bc);
    }

    public static void RemoveBoss(BattleController bc, Boss b)
    {
        for (int i = 0; i < bc.order.Count; i++)
            if (bc.order[i].boss == b)
            {
                bc.order.RemoveAt(i);
                return;
            }
        Sort(bc);
    }

    /// <summary>
    /// Fills the list with the run of heroes at the front of the order. The order must not be
    /// empty.
    /// </summary>
    public static void GetReadyGroup(BattleController bc, List<Hero> list)
    {
        list.Clear();
        // If a boss is first, the list stays empty.
        if (bc.order[0].type != 0)
            return;
        list.Add(bc.order[0].hero);
        for (int i = 1; i < bc.order.Count; i++)
        {
            if (bc.order[i].type != 0)
                break;
            list.Add(bc.order[i].hero);
        }
    }

    public static void AddPingToHero(BattleController bc, Hero h, int pingValue)
    {
        int idx, i;
        idx = -1;
        // The ping buff discounts the cost. Example: 100 with value 0.2 becomes 80.
        if (Globals.BUFF_ping)
            pingValue = Mathf.RoundToInt(pingValue * (1f - Globals.BUFF_ping_value));
        for (i = 0; i < bc.order.Count; i++)
            if (bc.order[i].type == 0 && bc.order[i].hero == h)
            {
                idx = i;
                break;
            }
        if (idx >= 0)
        {
            // Three copies of the ping are kept in step: the order entry, hero.currentPing and,
            // when present, the per-battle value.
            bc.order[idx].currentPing += pingValue;
            bc.order[idx].hero.currentPing += pingValue;
            if (bc.order[idx].hero.pings.ContainsKey(bc))
                bc.order[idx].hero.pings[bc] += pingValue;
        }
        // Sorts even when the hero was not found, which also refreshes orderSave.
        Sort(bc);
    }

    /// <summary>
    /// Boss version of AddPingToHero, without the ping buff or a per-battle dictionary.
    /// </summary>
    public static void AddPingToBoss(BattleController bc, Boss b, int pingValue)
    {
        int idx, i;
        idx = -1;
        for (i = 0; i < bc.order.Count; i++)
            if (bc.order[i].type == 1 && bc.order[i].boss == b)
            {
                idx = i;
                break;
            }
        if (idx >= 0)
        {
            bc.order[idx].currentPing += pingValue;
            bc.order[idx].boss.currentPing += pingValue;
        }
        Sort(bc);
    }

    /// <summary>
    /// Bubble sort by ascending ping. It only swaps on a strict order, so equal entries keep their
    /// positions.
    /// </summary>
    public static void Sort(BattleController bc)
    {
        // With zero or one entry this returns before SaveOrder, leaving orderSave as it was.
        if (bc.order.Count <= 1)
            return;
        int i, j;
        OneTurnPerson tmp, e;
        for (i = 0; i < bc.order.Count - 1; i++)
            for (j = 0; j < bc.order.Count - i - 1; j++)
            {
                tmp = bc.order[j];
                e = bc.order[j + 1];
                // On equal ping a hero (type 0) ahead of a boss (type 1) is swapped, so bosses act
                // first on ties.
                if (tmp.currentPing > e.currentPing || (tmp.currentPing == e.currentPing && tmp.type < e.type))
                {
                    bc.order[j] = e;
                    bc.order[j + 1] = tmp;
                }
            }
        SaveOrder(bc);
    }

    /// <summary>
    /// Maps each order entry to the saved entry for the same participant and copies its x, y, so
    /// Draw can slide it from its old spot.
    /// </summary>
    public static void SaveOrder(BattleController bc)
    {
        int i, j;
        bool wasFlag;
        // Tells Draw to recompute every slide target on its next call.
        bc.orderSaveChanged = true;
        for (i = 0; i < bc.order.Count; i++)
        {
            wasFlag = false;
            for (j = 0; j < bc.orderSaveLength; j++)
                if ((bc.orderSave[j].type == 0 && bc.order[i].type == 0 && bc.orderSave[j].hero == bc.order[i].hero) ||
                    (bc.orderSave[j].type == 1 && bc.order[i].type == 1 && bc.orderSave[j].boss == bc.order[i].boss))
                {
                    bc.order[i].x = bc.orderSave[j].x;
                    bc.order[i].y = bc.orderSave[j].y;
                    wasFlag = true;
                    break;
                }
            if (!wasFlag)
            {
                // Sentinel for a newcomer; Draw detects any x below -1000 and drops the entry in
                // from above.
                bc.order[i].x = -1000000.0f;
                bc.order[i].y = -1000000.0f;
            }
        }
        // Fields are copied into the existing slots rather than storing the order objects, so
        // Draw's changes to orderSave do not touch bc.order. Slots past the new length keep old
        // data, but orderSaveLength bounds every read.
        bc.orderSaveLength = bc.order.Count;
        for (i = 0; i < bc.order.Count; i++)
        {
            bc.orderSave[i].type = bc.order[i].type;
            bc.orderSave[i].currentPing = bc.order[i].currentPing;
            bc.orderSave[i].boss = bc.order[i].boss;
            bc.orderSave[i].hero = bc.order[i].hero;
            bc.orderSave[i].x = bc.order[i].x;
            bc.orderSave[i].y = bc.order[i].y;
            bc.orderSave[i].toX = bc.order[i].toX;
            bc.orderSave[i].toY = bc.order[i].toY;
        }
    }

    /// <summary>
    /// Lag doubles a ping cost.
    /// </summary>
    public static int GetPingDebuff(Hero h, int a)
    {
        if (h.lagFlag)
            return a * 2;
        return a;
    }

    /// <summary>
    /// Queues one pending cost, already doubled for lag; a later call overwrites it. shouldAddPing
    /// 0 means hero, 1 boss, and below 0 nothing pending.
    /// </summary>
    public static void ShouldAddPingHero(BattleController bc, Hero h, int a)
    {
        if (h.lagFlag)
            a *= 2;
        bc.shouldAddPing = 0;
        bc.shouldAddPingHero = h;
        bc.shouldAddPingAmount = a;
    }

    public static void ShouldAddPingBoss(BattleController bc, Boss b, int a)
    {
        bc.shouldAddPing = 1;
        bc.shouldAddPingBoss = b;
        bc.shouldAddPingAmount = a;
    }

    public static void AddEndTurnPing(BattleController bc)
    {
        if (bc.shouldAddPing < 0)
            return;
        if (bc.shouldAddPing == 0)
        {
            AddPingToHero(bc, bc.shouldAddPingHero, bc.shouldAddPingAmount);
        }
        else
        {
            AddPingToBoss(bc, bc.shouldAddPingBoss, bc.shouldAddPingAmount);
        }
        // Clearing the flag makes a second call do nothing until a new cost is queued.
        bc.shouldAddPing = -1;
    }

    /// <summary>
    /// Lays out and draws the order bar each frame, sliding entries towards their slots, with ping
    /// numbers underneath.
    /// </summary>
    public static void Draw(BattleController bc, float t, float dt)
    {
        float xx = 0f;
        float timeF;
        float pointX = 5.0f;
        int curActionPing = 0;
        int i;
        bool actionPingFlag = false;
        float actionPingX = 0.0f;
        float shiftY = 0f;
        float curHeroPosX = 0f;
        Color c = pingColor;
        bool makeBossOver = false;

        if (bc.turnMode == 0)
        {
            // The preview ping is the selected hero's ping plus the pending action's cost. It
            // stays 0 unless turnMode is 0.
            curActionPing = bc.curActionPing;
            curActionPing += bc.selHero.currentPing;
            if (bc.dynaTargetMode == 1 || bc.dynaTargetMode == 2)
                makeBossOver = true;
        }
        // Squaring twice gives a short bob from 0 up to about 0.24 (0.7 to the fourth power).
        float sinY = Mathf.Sin(t * 6f) * 0.7f;
        sinY *= sinY;
        sinY *= sinY;
        string TXT_PING = Globals.S("lblPING");

        // Draws one hero entry and returns its width: the name plus two bracket cells. It also
        // records the selected hero's x and swaps the preview colour when that hero lags.
        float draw_hero(float xx, float yy, Hero p, bool linkPrev)
        {
            shiftY = 0.0f;
            string s = Globals.S(p.nameResID);
            // Adds a linking glyph when the previous entry is a ready hero.
            if (linkPrev)
                Globals.RenderChr(43, xx - 1.0f, yy, -5.0f, bracketsOnColor * 0.6f, false, true, false);
            if (p == bc.selHero && bc.turnMode == 0)
            {
                curHeroPosX = xx;
                shiftY = sinY;
                if (bc.selHero.lagFlag)
                    c = Globals.lagColor;
            }
            Globals.RenderChr(91, xx, yy, -5.0f, p.showReadyCursor ? bracketsOnColor : bracketsOffColor, false, true, false);
            Globals.RenderString(s, xx + 1.0f, yy + shiftY, -5.1f,
                p.aliveFlag ? heroColor : heroDeadColor, true, true, false, false);
            Globals.RenderChr(93, xx + 1.0f + s.Length, yy, -5.0f, p.showReadyCursor ? bracketsOnColor : bracketsOffColor, false, true, false);
            return 2.0f + s.Length;
        }

        // Draws one boss entry and returns its width. onFlag lights the brackets; the front entry
        // passes true.
        float draw_boss(float xx, float yy, Boss r, bool onFlag)
        {
            string s = r.orderIconStr;
            if (makeBossOver)
            {
                Vector2 vec2 = Mouse.current.position.ReadValue();
                Vector2 vec3 = new Vector2(vec2.x / Globals.CHAR_WIDTH_SCREEN, vec2.y / Globals.CHAR_HEIGHT_SCREEN);
                // Mouse pixels are turned into character cells. The test spans one cell left to
                // two cells past the name, and only checks that y is at most yy + 1.
                if (vec3.x >= xx - 1.0f && vec3.x <= xx + s.Length + 2.0f &&
                    vec3.y <= yy + 1.0f)
                {
                    onFlag = true;
                }
            }
            Globals.RenderChr(91, xx, yy, -5.0f, onFlag ? bracketsOnColor : bracketsOffColor, false, true, false);
            Globals.RenderString(s, xx + 1.0f, yy, -5.1f, bossColor, false, true, false, false);
            Globals.RenderChr(93, xx + 1.0f + s.Length, yy, -5.0f, onFlag ? bracketsOnColor : bracketsOffColor, false, true, false);
            // The selected boss gets two aim glyphs that swing in and out; shiftY is shared with
            // draw_hero, which resets it.
            if (r == bc.selBoss && r.showSelectCursor && bc.turnMode == 0)
            {
                shiftY = Mathf.Sin(t * 13.0f) * 0.3f;
                Globals.RenderChr(62, xx - 0.9f + shiftY, yy, -5.06f,
                    bossAimColor, false, true, false);
                Globals.RenderChr(60, xx + 1.9f + s.Length - shiftY, yy,
                    -5.06f, bossAimColor, false, true, false);
            }
            return 2.0f + s.Length;
        }

        Globals.RenderString(TXT_PING, 0.0f, 0.0f, -5.05f, pingCaptionColor, true, true, false, false);
        Globals.RenderChr(58, (float)TXT_PING.Length, 0.0f, -5.05f, pingCaptionColor * 0.2f, false, true, false);
        // First pass: places every entry left to right from x 5, leaving 3 cells after each name.
        for (i = 0; i < bc.orderSaveLength; i++)
        {
            // A newcomer appears at its slot at y -2 and drops to y 1.
            if (bc.orderSave[i].x < -1000.0f)
            {
                bc.orderSave[i].x = pointX;
                bc.orderSave[i].y = -2.0f;
                bc.orderSave[i].toX = pointX;
                bc.orderSave[i].toY = 1.0f;
            }
            else
            {
                // On the frame after a reorder, only the targets move; positions follow on later
                // frames.
                if (bc.orderSaveChanged)
                {
                    bc.orderSave[i].toX = pointX;
                    bc.orderSave[i].toY = 1.0f;
                }
                else
                {
                    // Eases towards the target. Example: dt 0.016 gives timeF 0.84, so each frame
                    // covers 16% of the remaining gap.
                    timeF = 1.0f - dt * 10f;
                    if (timeF < 0.0f)
                        timeF = 0.0f;
                    if (timeF > 1.0f)
                        timeF = 1.0f;
                    bc.orderSave[i].x = bc.orderSave[i].toX + (bc.orderSave[i].x - bc.orderSave[i].toX) * timeF;
                    bc.orderSave[i].y = bc.orderSave[i].toY + (bc.orderSave[i].y - bc.orderSave[i].toY) * timeF;
                }
            }
            if (bc.orderSave[i].type == 0)
                pointX += Globals.S(bc.orderSave[i].hero.nameResID).Length + 3.0f;
            else
                pointX += bc.orderSave[i].boss.orderIconStr.Length + 3.0f;
        }
        bc.orderSaveChanged = false;
        for (i = 0; i < bc.orderSaveLength; i++)
        {
            OneTurnPerson otp = bc.orderSave[i];
            // The cost marker goes just left of the first entry whose ping reaches the preview
            // ping.
            if (otp.currentPing >= curActionPing && curActionPing > 0 && !actionPingFlag)
            {
                actionPingFlag = true;
                actionPingX = otp.x - 1f;
            }
            if (otp.type == 0)
            {
                xx = draw_hero(otp.x, otp.y, otp.hero, i > 0 && bc.orderSave[i - 1].type == 0 && bc.orderSave[i - 1].hero.showReadyCursor);
            }
            else
                xx = draw_boss(otp.x, otp.y, otp.boss, i == 0);
            otp.w = xx;
            int ddd = otp.currentPing;
            // The ping number is right-aligned under the entry's right edge, one row above y.
            Globals.RenderString(ddd.ToString(), (otp.x + xx) - Globals.GetDigitsCount(ddd), otp.y - 1.0f, -5.05f, pingColor, false, true, false, false);
            Globals.RenderChr(35, (otp.x + xx) - Globals.GetDigitsCount(ddd) - 1, otp.y - 1.0f, -5.0f, pingColor * 0.2f, false, true, false);
        }

        if (curActionPing > 0)
        {
            // If no entry reaches the preview ping, the marker goes right after the last entry,
            // using its drawn width.
            if (!actionPingFlag)
                actionPingX = bc.orderSave[bc.orderSaveLength - 1].x + xx;
            Globals.RenderChr(35, curHeroPosX + 1.0f, 2f + sinY, -5.0f, c * 0.2f, false, true, false);
            Globals.RenderString(curActionPing.ToString(), curHeroPosX + 2.0f, 2f + sinY, -5.05f, c, false, true, false, false);
            // Draws a dashed line from the end of the preview number to the marker. curHeroPosX
            // stays 0 if the selected hero was not drawn.
            int curActionLength = Mathf.RoundToInt(curHeroPosX) + Globals.GetDigitsCount(curActionPing) + 1;
            int curActionLength3 = Mathf.RoundToInt(actionPingX);
            while (curActionLength < curActionLength3)
            {
                Globals.RenderChr(45, curActionLength, 2f + sinY, -4.9f, Globals.COLOR_CREY_1, false, true, false);
                curActionLength++;
            }
            Globals.RenderChr(86, actionPingX, 1.7f + sinY, -5.0f, pingCaptionColor, false, true, false);
        }
    }

    /// <summary>
    /// Writes each order entry's kind and ping to the Unity console.
    /// </summary>
    public static void Log(BattleController bc)
    {
        for (int i = 0; i < bc.order.Count; i++)
            Debug.Log((bc.order[i].type == 0 ? "+ Hero: " : "+Boss: ") + bc.order[i].currentPing);
    }
}
