/*
 * Draws a speech bubble: a localized string typed out inside an ASCII frame with a tail at the
 * bottom corner on its aligned side. Its position is fixed or taken from an anchor sprite plus an
 * offset, recomputed on every Draw. Draw first works out xx, yy, cols and rows, which
 * NarrativeDialog reads after a justCalc call, then clears the area and renders frame and text.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

public class TextBubble {
  public string strID = "";
  public string sound = "";

  public float x, y, z;
  public Color color, colorType, colorFrame;
  public bool alignRight;
  public int maxWidth;
  public bool isWide, isLight, isDark;

  public Sprite anchorSprite;
  public bool hasAnchorSprite;
  public float adx, ady;

  public float xx, yy;
  public int  cols, rows;

  public float startTime;

  public CallbackNarrative callbackFinal;
  public bool               hasFinalCallback;

  public bool appearFrame;
  public bool appearFirstTimeFlag = true;

  public TextBubble(string sid, float xx, float yy, float zz, Color c, Color cf, int width, bool alignRight_, bool isWide_ = false, bool isLight_ = true, bool isDark_ = false) {
    strID      = sid;
    x          = xx;
    y          = yy;
    z          = zz;
    color      = c;
    colorFrame = cf;
    maxWidth   = width;
    alignRight = alignRight_;
    isWide     = isWide_;
    isLight    = isLight_;
    isDark     = isDark_;
    hasAnchorSprite = false;
    adx        = 0;
    ady        = 0;
    colorType  = Globals.HEX2Color("ff3000");
  }

  public TextBubble(string sid, Sprite sprt, float dx, float dy, Color c, Color cf, int width, bool alignRight_, bool isWide_ = false, bool isLight_ = true, bool isDark_ = false) {
    strID      = sid;

    anchorSprite    = sprt;
    hasAnchorSprite = true;

    x          = 0;
    y          = 0;
    z          = 0;
    adx        = dx;
    ady        = dy;
    color      = c;
    colorFrame = cf;
    maxWidth   = width;
    alignRight = alignRight_;
    isWide     = isWide_;
    isLight    = isLight_;
    isDark     = isDark_;
    colorType  = Globals.HEX2Color("ff4000");
  }

  public void SetFinalCallback(CallbackNarrative func) {
    callbackFinal    = func;
    hasFinalCallback = true;
  }

  public void Draw(float t, bool justCalc = false) {
    Func<char, int, string> dup = (ch, cnt) => { return new string(ch, cnt); };
    string s = Globals.S(strID);
    // With appearFrame set, the first Draw takes its own time as startTime, once.
    if (appearFrame && appearFirstTimeFlag) {
      appearFirstTimeFlag = false;
      startTime = t;
    }
    (cols, rows) = Globals.GetCrStringColsRows(s, maxWidth);
    if (hasAnchorSprite) {
      // A right-aligned bubble ends one column left of the sprite; otherwise it starts at the
      // sprite's right edge, x plus cs.cols.
      x = alignRight ? anchorSprite.x - 1 : anchorSprite.x + anchorSprite.cs.cols;
      x += adx;
      y = anchorSprite.y + ady;
      z = anchorSprite.z;
    }
    // Clamping keeps the bubble in a 96 by 30 area: xx from 0 to 96-cols-5, yy at most 29 and at
    // least rows+2. For example cols 20 at x 90 gives 90+25>96, so xx becomes 71.
    xx = alignRight ? x - cols - 4 : x;
    yy = y + rows + 2;
    if (xx < 0)                       xx = 0;
    if (xx + cols + 5 > 96)           xx = 96 - cols - 5;
    if (yy >= 30)                     yy = 29;
    if (yy - rows - 2 < 0)            yy = rows + 2;

    if (justCalc) return;

    // colorChangeTime reaches 1 once t - startTime is 0.5. At 0.25 the frame is half colorType*0.5
    // and half colorFrame.
    float colorChangeTime = 2.0f * (t - startTime);
    Color _rcf = colorChangeTime > 1 ? colorFrame : (1-colorChangeTime) * colorType * 0.5f + (colorChangeTime) * colorFrame;

    Globals.RenderClearRect(xx, yy, cols+5, rows+3);

    if (alignRight) {
      Globals.RenderString(".-" + dup('=', cols - 1) + "-.", xx + 1, yy    , z, _rcf, false, true, false, false);
      // The count returned here sets how many side rows are drawn, drops+1, and the bottom edge at
      // yy - drops - 2.
      int drops = Globals.RenderTypeStringCR(s, t - startTime, xx+2, yy-1, z, color, colorType, maxWidth, isWide, isLight, isDark);
      for (int i = 0; i < drops+1; i++) {
        Globals.RenderString("(",               xx             , yy - 1 - i, z, _rcf, false, true, false, false);
        Globals.RenderString(i == drops ? "\\" : ")", xx + cols + 4, yy - 1 - i, z, _rcf, false, true, false, false);
      }
      Globals.RenderString("'-" + dup('=', cols) + "-.>", xx + 1, yy - drops - 2, z, _rcf, false, true, false, false);
    } else {
      Globals.RenderString(".-" + dup('=', cols - 1) + "-.", xx + 2, yy    , z, _rcf, false, true, false, false);
      int drops = Globals.RenderTypeStringCR(s, t - startTime, xx+3, yy-1, z, color, colorType, maxWidth, isWide, isLight, isDark);
      for (int i = 0; i < drops+1; i++) {
        Globals.RenderString(i == drops ? "/" : "(", xx + 1, yy - 1 - i, z, _rcf, false, true, false, false);
        Globals.RenderString(")", xx + cols + 5, yy - 1 - i, z, _rcf, false, true, false, false);
      }
      Globals.RenderString("<.-" + dup('=', cols) + "-'", xx, yy - drops - 2, z, _rcf, false, true, false, false);
    }
  }
}
