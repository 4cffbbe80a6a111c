/*
 * Sprite draws an animated grid of character cells, its CS, at a 3D position. Each Draw call picks
 * a frame from the CS timing table, or uses a frozen or stoned frame. It then moves every
 * non-blank cell through skew, sway and the CS's periodic transformation, and computes its color
 * from blink, fade, stone and desaturation. The cell is then passed to Globals.RenderChr or
 * collected as a OneChar. The Set methods only store state that Draw reads later, and Draw writes
 * transformed positions back into charPositions, the trace vectors and the fill-position lists.
 * CharAnim parses comma-separated code/color pairs into per-frame OneCharAnim entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Sprite {

  public float x, y, z;
  /// <summary>
  /// Set alongside x, y, z in the constructor and copied by AssignPos; Draw does not read them.
  /// </summary>
  public float x_, y_, z_;
  public float crX, crY, crZ;        // center of rotation
  public float ax, ay, az;           // angles
  public float ax10, ay10, az10;     // sway angles
  /// <summary>
  /// Animation start time; calcFrame measures elapsed time from it, and ChangeCS and ResetFrames
  /// restart it.
  /// </summary>
  public float ts;
  /// <summary>
  /// A value of -1 tells Draw to compute the frame with calcFrame, and Draw sets it back to -1
  /// after every call.
  /// </summary>
  public int nextFrame = -1;
  /// <summary>
  /// Absolute time at which the current frame ends; before it, calcFrame returns curFrame without
  /// scanning the table.
  /// </summary>
  public float nextFrameTime;
  public int curFrame;
  public float lifeTime = -1;

  /// <summary>
  /// A value of 0 or more overrides the timed frame in Draw.
  /// </summary>
  public int freezeFrame = -1;
  public PeriodicTrans periodicT;
  public CS cs;
  public CS csShaded;
  public bool visible, enabled;
  public bool rotated;
  public Color fadeColor = Color.black;

  /// <summary>
  /// Blend weight toward fadeColor, where 0 keeps the cell's own color and 1 gives fadeColor; Draw
  /// ignores values at or below 0.005.
  /// </summary>
  public float fadeFactor;

  /// <summary>
  /// A positive value is the time until which every cell is drawn in blinkColor; Draw sets it to -1
  /// once that time has passed.
  /// </summary>
  public float blinkTime = -1;
  public Color blinkColor = Color.white;
  public Color stonedColor = Color.grey;

  /// <summary>
  /// Draw skips rows at or above clipTop and at or below clipBottom, so the defaults clip nothing.
  /// </summary>
  public int clipTop = -1;
  public int clipBottom = 1000000;

  public bool skewX, skewY;
  public float skewFactorX, skewFactorY;

  public bool swayed;
  public Vector3 swayCenter;
  public Vector3 swayAmpl, swayVel, swayPhase;

  public bool appearing;
  public float appearVel, appearTime;
  /// <summary>
  /// Per-cell weighted distance from the appear center; a cell becomes visible once the appear
  /// parameter reaches it.
  /// </summary>
  public float[,] appearTimeMatrix;
  public bool[,] appearVisible;

  /// <summary>
  /// Draw stores each drawn cell's transformed offset from x, y, z here.
  /// </summary>
  public Vector3[,] charPositions;

  public CS nextMultiCS;
  public float multiTime = 0f;

  public int callbackFrameID = -1;
  /// <summary>
  /// The frame seen on the previous Draw, so the callback fires only when the sprite enters
  /// callbackFrameID, not on every draw while it stays there.
  /// </summary>
  public int callbackFrameID_ = -1;
  public CallbackGetSprite frameCallback;

  public bool shouldFillCharPos = false;
  public bool shouldEraseFillChar;
  public char fillChar;
  public List<float> fillCharPosArrayX, fillCharPosArrayY;
  /// <summary>
  /// Index in the fill lists of this sprite's first fill character; occurrences follow in row-major
  /// order over frame 0.
  /// </summary>
  public int fillCharArrayStartID;

  public bool shouldTracePos, shouldTracePos2;
  public int traceX, traceY, traceX2, traceY2;
  public Vec2 traceVec, traceVec2;

  /// <summary>
  /// x and y are the left column and top row, z and w the column and row counts; cells inside are
  /// positioned but not rendered.
  /// </summary>
  public Vec4Int blindRect;
  public bool forceCharWide;

  // constructor
  public Sprite(CS cSprite, float xx = 0, float yy = 0, float zz = 0, bool enable = true) {
    x = xx; y = yy; z = zz;
    x_ = xx; y_ = yy; z_ = zz;
    crX = xx; crY = yy; crZ = zz;
    cs = cSprite;
    ts = Globals.frameStartTime;
    enabled = enable;
    visible = false;
    periodicT = cs.periodicT;
    // Starts each cell at its grid offset; Draw overwrites the entries for cells it draws.
    charPositions = new Vector3[cs.rows, cs.cols];
    for(int row = 0; row < cs.rows; row++) {
      for(int col = 0; col < cs.cols; col++) {
        charPositions[row, col] = new Vector3(col, row, 0f);
      }
    }
    // Multi-CS
    if(cSprite.multiDuration > 0f) {
      if(Globals.cSprites.csLocal.ContainsKey(cSprite.nextMultiCSName)) {
        nextMultiCS = Globals.cSprites.csLocal[cSprite.nextMultiCSName];
        multiTime = ts + cSprite.multiDuration;
      }
      else {
        Debug.Log("Wrong Multi CS Name: '" + cSprite.nextMultiCSName + "'");
      }
    }
    // Replaces the Color.grey initializer value.
    stonedColor = Globals.HEX2Color("7a665f");
  }

  public void AssignPos (Sprite s) {
    x = s.x; y = s.y; z = s.z; x_ = s.x_; y_ = s.y_; z_ = s.z_;
    ax = s.ax; ay = s.ay; az = s.az;
    rotated = s.rotated;
  }

  /// <summary>
  /// cs.t holds per-frame durations and sum_t their total. For example, with t = {0.2, 0.3}, ts = 0
  /// and time 0.65, delta is 0.15, which falls in frame 0 (sum 0.2). nextFrameTime then becomes 0.2
  /// + 0.65 - 0.15 = 0.7.
  /// </summary>
  public int calcFrame(float t) {
    // A zero total means a static sprite, and returning early also avoids taking the modulo by
    // zero.
    if(cs.sum_t == 0) return 0;
    if(t < nextFrameTime) return curFrame;
    float delta = (t - ts) % cs.sum_t;
    float sum = 0f;
    for(int i = 0; i < cs.t.Length; i++) {
      sum += cs.t[i];
      if(delta <= sum) {
        nextFrameTime = sum + t - delta;
        return i;
      }
    }
    // Reached only if rounding leaves delta above the accumulated sum.
    return 0;
  }

  public void Show() {
    enabled = true;
  }
  public void Hide() {
    // Unlike Show, this also clears visible.
    enabled = false;
    visible = false;
  }

  public void ChangeCS(CS newCS) {
    // The new CS is ignored unless its grid size matches, because charPositions and the appear
    // arrays are sized to the current grid.
    if(cs.cols != newCS.cols || cs.rows != newCS.rows) {
      return;
    }
    cs = newCS;
    curFrame = 0;
    nextFrame = -1;
    nextFrameTime = 0;
    ts = Globals.frameStartTime;
    // Chained CSs are followed one after another; a CS with no next name ends the chain by
    // clearing nextMultiCS.
    if(newCS.nextMultiCSName != null) {
      if(Globals.cSprites.csLocal.ContainsKey(newCS.nextMultiCSName)) {
        nextMultiCS = Globals.cSprites.csLocal[newCS.nextMultiCSName];
        multiTime = ts + newCS.multiDuration;
      }
      else {
        Debug.Log("Wrong Multi CS Name: '" + newCS.nextMultiCSName + "'");
      }
    }
    else {
      if(nextMultiCS != null) {
        nextMultiCS = null;
      }
    }
  }

  public void ResetFrames() {
    curFrame = 0;
    nextFrame = -1;
    nextFrameTime = 0;
    ts = Globals.frameStartTime;
  }

  public void SetBlink(Color c, float delay = 0.3f) {
    blinkColor = c;
    // The blink lasts delay seconds from the current frame's start time.
    blinkTime = Globals.frameStartTime + delay;
  }

  public void SetRotation(float angleX, float angleY, float angleZ) {
    rotated = true;
    ax = angleX;
    ay = angleY;
    az = angleZ;
  }

  // PERIODIC TRANSFORMATION !!!

  // sC - vector of sway center
  // sA - vector of sway max shifts, degrees
  // sV - vector of angular sway speed, radians per second
  // sPH - vector of scales in space to calculate wavelengths
  public void SetSway(Vector3 sC, Vector3 sA, Vector3 sV, Vector3 sPH) {
    // Draw turns each cell by amplitude * sin(-velocity * t + dist), where dist is the cell's
    // weighted distance from swayCenter, so cells farther away lag in phase and the sway runs as a
    // wave.
    swayed = true;
    swayCenter = sC;
    swayAmpl = sA;
    swayVel = sV;
    swayPhase = sPH;
  }

  /// <summary>
  /// A cell shows once (now - t) * aV reaches its threshold, then fades in from fadeColor over 1/aV
  /// seconds. For example, with aC at the origin and aPH = (1,1,0), cell col 3, row 4 has threshold
  /// 5; with aV = 10 it appears 0.5 s after t.
  /// </summary>
  public void SetAppear(float t, float aV, Vector3 aC, Vector3 aPH) {
    appearing = true;
    appearTime = t;
    appearVel = aV;

    appearTimeMatrix = new float[cs.rows, cs.cols];
    appearVisible = new bool[cs.rows, cs.cols];
    Vector3 d;
    for(int row = 0; row < cs.rows; row++) {
      for(int col = 0; col < cs.cols; col++) {
        // Heights are scaled by 5, matching the z that Draw uses, and are taken from the current
        // frame.
        d = new Vector3(col - aC.x, row - aC.y, cs.heights[curFrame, row, col]*5f - aC.z);
        appearTimeMatrix[row, col] = Mathf.Sqrt(d.x*d.x*aPH.x + d.y*d.y*aPH.y + d.z*d.z*aPH.z);
        appearVisible[row, col] = false;
      }
    }
  }
  
  public void SetFrameCallback(int frm, CallbackGetSprite call) {
    callbackFrameID = frm;
    // Clearing the previous-frame marker lets the callback fire on the next Draw, even if the
    // sprite is already on frame frm.
    callbackFrameID_ = -1;
    frameCallback = call;
  }

  /// <summary>
  /// Draw writes each occurrence's transformed position into arrX and arrY from index sid on, using
  /// the list indexer, so the slots must already exist. When create is true, they are appended here
  /// with untransformed positions, and they line up with sid only if sid equals the lists' earlier
  /// count.
  /// </summary>
  public void SetFillCharPoses(char ch, List<float> arrX, List<float> arrY, int sid, bool create = false, bool eraseChar = false) {
    shouldFillCharPos = true;
    shouldEraseFillChar = eraseChar;
    fillChar = ch;
    fillCharPosArrayX = arrX;
    fillCharPosArrayY = arrY;
    fillCharArrayStartID = sid;
    if(create) {
      for(int row = 0; row < cs.rows; row++) {
        for(int col = 0; col < cs.cols; col++) {
          if(cs.codes[0, row, col] == fillChar) {
            fillCharPosArrayX.Add(x + col);
            fillCharPosArrayY.Add(y - row);
          }
        }
      }
    }
  }

  public void SetTracePosition(int col, int row, Vec2 targetVec) {
    shouldTracePos = true;
    traceX = col;
    traceY = row;
    traceVec = targetVec;
    // Starts from the untransformed cell position; Draw later replaces it in traceVec with the
    // transformed one.
    traceVec.x = x + traceX;
    traceVec.y = y - traceY;
  }

  public void SetTracePosition2(int col, int row, Vec2 targetVec) {
    shouldTracePos2 = true;
    traceX2 = col;
    traceY2 = row;
    traceVec2 = targetVec;
    traceVec2.x = x + traceX2;
    traceVec2.y = y - traceY2;
  }

  public void SetBlindRect(int left, int top, int cols, int rows) {
    blindRect = new Vec4Int(left, top, cols, rows);
  }

  /// <summary>
  /// Lets Draw advance the fill index past clipped rows so the slots for later rows stay aligned.
  /// </summary>
  private int CountFillChars(int row) {
    int n = 0;
    for(int col = 0; col < cs.cols; col++) {
      if(cs.codes[0, row, col] == fillChar) n++;
    }
    return n;
  }

    // Main rendering function
    //   t - current time in seconds
  public void Draw(float t, List<OneChar> oneChars = null, float stonedF=-1f, float saturedF=-1f, TxtWaveShader waveShader = null) {
    // don't draw if disabled
    if(!enabled) return;

    int frame;           // current frame of the sprite
    int fillCharID = 0;

    bool drawBlinkColor = false;
    bool curCharIsWide = false;
    bool appearNotVisible = false;
    
    float x_1, y_1, z_1;        // base position
    float posX_periodic, posY_periodic, posZ_periodic;    // periodic transformation center coordinates
    // A per-cell copy, so the appear fade-in does not change the fadeFactor field.
    float fadeFactor_ = fadeFactor;
    float gray;
    float dist;
    Vector3 v;
    Vector2 v2;
    Color clr;
    float appearT = 0f;

    posX_periodic = x + periodicT.cx;
    // Rows go downward, so the y offset is subtracted, as it is for cells.
    posY_periodic = y - periodicT.cy;
    posZ_periodic = z + periodicT.cz;

    if(shouldFillCharPos) {
      fillCharID = fillCharArrayStartID;
    }

    // compute parameter for appear strategy
    if(appearing) {
      appearT = (t - appearTime) * appearVel;
    }

    // Check if next multisprite should be applied
    if(nextMultiCS != null && multiTime <= t) {
      // Done before frame selection so the new CS's timing, restarted by ChangeCS, applies in this
      // same draw.
      ChangeCS(nextMultiCS);
    }

    // Because Draw resets nextFrame to -1 at the end, a stored frame is used only if it was set
    // from outside between draws.
    if(nextFrame < 0) {
      frame = calcFrame(t);
      nextFrame = frame;
    }
    else {
      frame = nextFrame;
    }
    if(freezeFrame >= 0) {
      frame = freezeFrame;
    }

    if(stonedF > 0f) {
      // A stoned sprite also skips the periodic transformation below, so it shows a still first
      // frame.
      frame = 0;                // first frame for stoned
    }

    if(blinkTime > 0f) {
      if(blinkTime > Globals.frameStartTime) {
        drawBlinkColor = true;
      }
      else {
        blinkTime = -1;
      }
    }

    // rendering loop
    for(int row = 0; row < cs.rows; row++) {
      if(row <= clipTop || row >= clipBottom) {
        // Fill slots for clipped rows are counted but not written, which keeps later slot indexes
        // aligned.
        if(shouldFillCharPos) fillCharID += CountFillChars(row);
        continue;
      }
      for(int col = 0; col < cs.cols; col++) {
        fadeFactor_ = fadeFactor;
        if(appearing) {
          if(appearT >= appearTimeMatrix[row, col]) {
            appearVisible[row, col] = true;
            // During the first unit of appearT past the threshold, the fade runs from 1 down to 0.
            if(appearT - appearTimeMatrix[row, col] < 1f) {
              fadeFactor_ = 1f - appearT + appearTimeMatrix[row, col];
            }
          }
          if(!appearVisible[row, col]) {
            appearNotVisible = true;
            // Fill occurrences are counted from frame 0, the layout that SetFillCharPoses used,
            // whatever frame is drawn.
            if(shouldFillCharPos && cs.codes[0, row, col] == fillChar) fillCharID++;
            continue;
          }
        }
        switch(cs.codes[frame, row, col]) {
          // ' '
          case 0:
            if(shouldFillCharPos && cs.codes[0, row, col] == fillChar) fillCharID++;
            break;

          // otherwise
          default:
              // position of the main point
              x_1 = x + col;
              y_1 = y - row;
              z_1 = z + cs.heights[frame, row, col] * 5;

              // Skewing
              if(skewX) {
                x_1 += (z_1 - posZ_periodic) * skewFactorX;
              }

              // SWAYING
              if(swayed) {
                v = new Vector3(x_1 - swayCenter.x, y_1 - swayCenter.y, z_1 - swayCenter.z);
                // With swayPhase = (1,1,1), this is the plain Euclidean distance, which becomes
                // the phase shift of the sine.
                dist = Mathf.Sqrt(v.x*v.x*swayPhase.x + v.y*v.y*swayPhase.y + v.z*v.z*swayPhase.z);
                ax10 = swayAmpl.x * Mathf.Sin(-swayVel.x * t + dist);
                ay10 = swayAmpl.y * Mathf.Sin(-swayVel.y * t + dist);
                az10 = swayAmpl.z * Mathf.Sin(-swayVel.z * t + dist);
                // Quaternion.Euler takes degrees, which matches the amplitude units given in the
                // SetSway comment.
                Vector3 vt = Quaternion.Euler(ax10, ay10, az10) * v;
                x_1 = vt.x + swayCenter.x;
                y_1 = vt.y + swayCenter.y;
                z_1 = vt.z + swayCenter.z;
              }

              // Periodic transformation unless this sprite is stoned
              if(stonedF < 0f) {
                v = new Vector3(x_1 - posX_periodic, y_1 - posY_periodic, z_1 - posZ_periodic);
                Vector3 vt = periodicT.Transform(v, t, rotated, ax, ay, az);
                x_1 = vt.x + posX_periodic;
                y_1 = vt.y + posY_periodic;
                z_1 = vt.z + posZ_periodic;
              }

              // compute color for this char
              if(waveShader != null && csShaded != null) {
                if(drawBlinkColor) {
                  clr = blinkColor;
                }
                else {
                  clr = csShaded.colors[frame, row, col];
                }
              }
              else {
                if(drawBlinkColor) {
                  clr = blinkColor;
                }
                else {
                  clr = cs.colors[frame, row, col];
                }
              }

              // fading
              if(fadeFactor_ > 0.005f) {
                // Linear blend toward fadeColor; for example, a factor of 0.5 gives the midpoint
                // of the two colors.
                clr.r += fadeFactor_ * (fadeColor.r - clr.r);
                clr.g += fadeFactor_ * (fadeColor.g - clr.g);
                clr.b += fadeFactor_ * (fadeColor.b - clr.b);
              }

              if(stonedF > 0f) {
                // Luminance with weights 0.3/0.5/0.2 tints stonedColor, then a sawtooth over time
                // and cell position brightens it by a factor from 1 up to 1.6.
                clr = stonedColor * (clr.r * 0.3f + clr.g * 0.5f + clr.b * 0.2f);
                clr *= 1f + 0.6f * ((t*0.2f + 0.37f*row + 0.17f*col) % 1f);
              }

              if(saturedF > 0f) {
                // A saturedF of 1 gives full gray and 0 leaves the color unchanged.
                gray = (clr.r + clr.g + clr.b) * 0.333333f;
                clr.r = clr.r * (1f - saturedF) + gray * saturedF;
                clr.g = clr.g * (1f - saturedF) + gray * saturedF;
                clr.b = clr.b * (1f - saturedF) + gray * saturedF;
              }

              curCharIsWide = false;
              // for the benefit of large cyrillic font
              if(cs.wideAlphaNum && Char.IsLetterOrDigit((char)cs.codes[frame, row, col])) {
                curCharIsWide = true;
              }
              // China fonts are wide
              if(cs.codes[frame, row, col] > 128) {
                curCharIsWide = true;
              }

              // Save character position
              charPositions[row, col].x = x_1 - x;
              charPositions[row, col].y = y_1 - y;
              charPositions[row, col].z = z_1 - z;

              if(shouldTracePos) {
                if(row == traceY && col == traceX) {
                  traceVec.x = x_1;
                  traceVec.y = y_1;
                }
              }

              if(shouldTracePos2) {
                if(row == traceY2 && col == traceX2) {
                  traceVec2.x = x_1;
                  traceVec2.y = y_1;
                }
              }

              if(shouldFillCharPos) {
                if(cs.codes[0, row, col] == fillChar) {
                  fillCharPosArrayX[fillCharID] = x_1;
                  fillCharPosArrayY[fillCharID] = y_1;
                  fillCharID++;
                  // This continue moves on to the next column, so an erased fill character gets a
                  // position but is not drawn.
                  if(shouldEraseFillChar) continue;
                }
              }

              // Render or save char here...
              // Rect for horizontal blinding
              if(oneChars == null) {
                if(blindRect == null || (blindRect != null && 
                  (col < blindRect.x || col >= blindRect.x + blindRect.z || row < blindRect.y || row >= blindRect.y + blindRect.w))) {
                    if(waveShader != null && csShaded != null) {
                      // The wave shader receives a y coordinate flipped within the sprite's rows,
                      // and a result x below -0.99 drops the character.
                      v2 = waveShader.GerstnerLitePoint(new Vector2(x_1, y - y_1 + y - cs.rows), t);
                      if(v2.x >= -0.99f) {
                        Globals.RenderChr(cs.codes[frame, row, col], v2.x, v2.y - 1f, z_1, clr, curCharIsWide || forceCharWide, !cs.lightNo, cs.dark);
                      } 
                    }
                    else {
                      Globals.RenderChr(cs.codes[frame, row, col], x_1, y_1, z_1, clr, curCharIsWide || forceCharWide, !cs.lightNo, cs.dark);
                    }
                }
              }
              else {
                // Collected characters ignore blindRect and the wave shader.
                oneChars.Add(new OneChar(cs.codes[frame, row, col], x_1, y_1, z_1, clr, t));
              }
            break;
        }
      }
    }

    // Appearing stops once a draw finds every cell visible.
    if(appearing && !appearNotVisible) appearing = false;

    if(callbackFrameID >= 0) {
      // The callback runs on the transition into the frame, and the marker below records the frame
      // for the next draw.
      if(frame == callbackFrameID && frame != callbackFrameID_) {
        frameCallback(this);
      }
      callbackFrameID_ = frame;
    }

    // Save frame
    curFrame = frame;

    // mark that next frame should be calculated next time
    nextFrame = -1;
    }

}

public struct OneCharAnim {
  public int code;
  public Color color;
  public uint flags;
  /// <summary>
  /// flags holds Sprite3D flag bits that CharAnim sets from '+' prefixes.
  /// </summary>
  public OneCharAnim(int cd, Color c, uint fl) {
    code = cd;
    color = c;
    flags = fl;
  }
}

public class CharAnim {
  public int frameID;
  public float nextFrameTime;
  public List<OneCharAnim> frames = new List<OneCharAnim>();

  // s = "016004,AD5828,+046004,B55F2A..."
  public CharAnim(string s) {
    // Elements are read as code/color pairs, so an odd last element is ignored. For example,
    // "016004,AD5828,+046004,B55F2A" gives two frames, and the second is wide.
    string[] chars = s.Split(",");
    uint flags;
    int code; Color color;
    for(int j = 0; j < chars.Length/2; j++) {
      flags = 0;
      // A '+' before the code sets FLAG_WIDE, and a '+' before the color sets FLAG_ELUMINATED.
      if(chars[j*2][0] == '+') {
        code = Globals.StrToInt(chars[j*2].Substring(1).Trim());
        flags |= Sprite3D.FLAG_WIDE;
      }
      else {
        code = Globals.StrToInt(chars[j*2].Trim());
      }
      if(chars[j*2 + 1][0] == '+') {
        color = Globals.HEX2Color(chars[j*2 + 1].Substring(1).Trim());
        flags |= Sprite3D.FLAG_ELUMINATED;
      }
      else {
        color = Globals.HEX2Color(chars[j*2 + 1].Trim());
      }
      frames.Add(new OneCharAnim(code, color, flags));
    }
  }
  
}
