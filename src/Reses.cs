/*
 * Keeps the player's resource amounts, one slot per index below RES_COUNT, and draws them as
 * counters. amount is the real value and amountCount the value on screen, which Draw steps by one
 * toward amount every countingDur seconds. Resource sets are dictionaries from index to quantity:
 * LoadResSet reads them from ItemDatabase, AddSet and SubSet apply them, and ContainSet tests them
 * and can mark each resource for Draw's colouring.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class Reses {
  public static int
    resGLYPH_DUST      =0,
    RES_COUNT          =1;

  public int[] amount, amountCount;
  public string[] resesIconStr;

  public float x, y, z;

  /// <summary>
  /// At 0.05 seconds per step the display moves 20 units a second, so a jump from 0 to 100 shows
  /// over 5 seconds.
  /// </summary>
  public float countingTime = 0;
  public float countingDur  = 0.05f;

  public bool coloring;
  /// <summary>
  /// Per resource: 0 neutral, 1 enough, -1 short. ContainSet sets them and Draw reads them when
  /// coloring is on.
  /// </summary>
  public int[] coloringFlags;

  public Color namesColor;
  public Color valueColor;
  public Color valueHideColor;
  public Color valueColorHave;
  public Color valueColorHaveNot;

  public Color captionColor;
  public Color captionLineColor;

  public Reses() {
    x = 1;
    y = 27;
    resesIconStr = new string[RES_COUNT];
    resesIconStr[resGLYPH_DUST] = "GLYPH_DUST";
    amount      = new int[RES_COUNT];
    amountCount = new int[RES_COUNT];
    coloringFlags = new int[RES_COUNT];
    for (int i = 0; i < RES_COUNT; i++) {
      amount[i]      = 0;
      amountCount[i] = 0;
      coloringFlags[i] = 0;
    }
    namesColor     = Globals.HEX2Color("666666");
    valueColor     = Globals.HEX2Color("888888");
    valueHideColor = Globals.HEX2Color("060606");

    valueColorHave    = Globals.HEX2Color("00ff00");
    valueColorHaveNot = Globals.HEX2Color("ff2200");
    captionColor      = Globals.HEX2Color("0427bd") * 1.2f;
    captionLineColor  = Globals.HEX2Color("442200");
  }

  /// <summary>
  /// With fast the displayed count moves too, so there is no count-up: 10 plus 5 shows 15 at once.
  /// </summary>
  public void Add(int id, int a, bool fast = false) {
    amount[id] += a;
    if (fast) amountCount[id] += a;
  }

  public void AddSet(Dictionary<int, int> d, bool fast = false) {
    foreach (int id in d.Keys) Add(id, d[id], fast);
  }

  /// <summary>
  /// Clamps at zero, so amount 3 minus 5 gives 0; the display is left to tick down in Draw.
  /// </summary>
  public void Sub(int id, int a) {
    if (amount[id] >= a) amount[id] -= a;
    else                 amount[id] = 0;
  }

  public void SubSet(Dictionary<int, int> d) {
    foreach (int id in d.Keys) Sub(id, d[id]);
  }

  /// <summary>
  /// Returns true only if every id in d has at least its quantity, and an empty d returns true.
  /// With makeColoring, all flags are reset first, so resources not in d end at 0.
  /// </summary>
  public bool ContainSet(Dictionary<int, int> d, bool makeColoring = true) {
    bool ret = false;
    if (makeColoring) {
      for (int i = 0; i < RES_COUNT; i++) {
        coloringFlags[i] = 0;
      }
    }
    foreach (int id in d.Keys) {
      if (amount[id] < d[id]) {
        ret = true;
        if (makeColoring) coloringFlags[id] = -1;
      } else {
        if (makeColoring) coloringFlags[id] = 1;
      }
    }
    return !ret;
  }

  public Dictionary<int, int> LoadResSet(string id) {
    Dictionary<int, int> ret = new Dictionary<int, int>();
    for (int i = 0; i < RES_COUNT; i++) {
      int amt = ItemDatabase.GetInt(id, resesIconStr[i]);
      // Zero or negative amounts are left out, so the set can be empty.
      if (amt <= 0) continue;
      ret[i] = amt;
    }
    return ret;
  }

  public void Draw(float t, float dt) {
    bool counting = false;
    // counting is true at most once per countingDur, which sets the display's speed.
    if (t > countingTime) {
      countingTime = t + countingDur;
      counting     = true;
    }

    Color _rc;
    for (int i = 0; i < RES_COUNT; i++) {
      bool ch;
      if (amountCount[i] != amount[i]) {
        ch = true;
        if (counting) {
          if (amountCount[i] > amount[i]) amountCount[i]--;
          else                            amountCount[i]++;
        }
      } else ch = false;

      if (coloring) {
        if (coloringFlags[i] == 0) _rc = valueColor;
        else if (coloringFlags[i]  > 0) _rc = valueColorHave;
        else                     _rc = valueColorHaveNot;
      } else                     _rc = valueColor;

      Globals.RenderFormatInt(amountCount[i], 3, '#', x + 4, y - i, z, valueHideColor, ch ? _rc*2 : _rc, !ch);
    }
  }

  public void DrawCollectRes(float x, float y, float z, Schematic sch, bool captionFlag = true) {
    float dx, dy;
    dx = x;
    dy = y;
    string s;
    Dictionary<int, int> ps = sch.resSet;
    Dictionary<int, int> pc = sch.resSetCur;
    if (captionFlag) {
      s = Globals.S("elTitle");
      Globals.RenderString(s, dx, dy--, z, captionColor, true, true, false, false);
      Globals.RenderChr('-', dx, dy--, z, Globals.COLOR_CREY_1, s.Length, false, true, false);
    }

    Color c, cr, cc;
    // 100f makes the division floating point: 3 of 8 gives 37.5, floored to 37.
    int per = Mathf.FloorToInt(100f * sch.resCurCount / sch.resMaxCount);
    for (int i = 0; i < RES_COUNT; i++) {
      if (ps.ContainsKey(i)) {
        // pc is indexed by each key of ps, so resSetCur must hold every key that resSet holds.
        int n = pc[i];
        int m = ps[i];
        c  = Globals.COLOR_CREY_A;
        cc = valueColor;
        cr = m <= n ? valueColorHave : valueColorHaveNot;
      } else {
        c  = Globals.COLOR_CREY_1;
        cr = Globals.COLOR_CREY_1;
        cc = Globals.COLOR_CREY_1;
      }

      Globals.RenderString(Globals.S(Globals.reses.resesIconStr[i]), dx,
        dy - i, z, c, true, true, false, false);
      Globals.RenderFormatInt(sch.resCurCount, 2, '#', dx + 14, dy - i, z, valueHideColor, cr, true);
      Globals.RenderChr('/', dx + 17, dy - i, z, Globals.COLOR_CREY_1, false, true, false);
      Globals.RenderFormatInt(sch.resMaxCount, 2, '#', dx + 19, dy - i, z, valueHideColor, cc, true);
    }

    // Moves dy to the last resource row, where the percentage is drawn 26 columns to the right.
    dy -= RES_COUNT-1;
    dx += 26;
    Globals.RenderString(per.ToString(), dx, dy, -1, valueColorHaveNot, true, true, false, false);
    Globals.RenderChr('%', dx + Globals.GetDigitsCount(per) , dy, -1, Globals.COLOR_CREY_3, true, true, false);
  }
}
