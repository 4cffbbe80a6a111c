using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// Text rendering into Globals.zBuffer.
//
// A frame (GameMain.Update) must run, in this order:
//   1. frameStartTime / frameStartDeltaTime from the clock, then CallDueDelayCalls();
//   2. clear the light map: System.Array.Clear on lightR, lightG and lightB;
//   3. zBuffer.Clear()  - empty cells, layer 0, no light;
//   4. curScreen.Lightmap(t, dt);
//   5. curScreen.Draw(t, dt) - the Render*/Draw* helpers below write glyphs into zBuffer;
//   6. zBuffer.Draw() - chrRender.StartRender(), every buffered glyph to the glyph pools,
//      chrRender.CompleteRender() (hides unused quads and uploads the shader arrays).
//
// Coordinates are cells: x 0..95 to the right, y 0..29 upwards; a smaller z is nearer. A screen
// draws back to front and separates its parts with RenderNextLayer: the first glyph a later layer
// puts into a cell wipes what earlier layers left there. Inside a "back" (stackable) layer every
// glyph is kept whatever its z; in any other layer a glyph is kept only when it is nearer than the
// cell's last one. Glyph flags: isWide draws from the wide (second) font, the one with non-Latin
// letters; isLighted lets the light map act on the glyph once RenderSetLight has turned it on
// (light is added, capped at 1); isDark makes a lit glyph take the light by multiplication, so it
// is black where there is no light.
public static partial class Globals
{
    public static ZBuffer zBuffer;

    // The light map, one value per z-buffer cell ([row, col], rows x cols of the ZBuffer).
    public static float[,] lightR = new float[33, 99];
    public static float[,] lightG = new float[33, 99];
    public static float[,] lightB = new float[33, 99];
    // Lightning of the Sea battle (ScreenSea keeps them).
    public static List<Vector4> ligthPos1 = new List<Vector4>();
    public static List<Vector4> ligthPos2 = new List<Vector4>();
    public static List<Vector4> ligthPos3 = new List<Vector4>();
    public static List<float> ligthTimes = new List<float>();
    public static float nextLightTime;

    // ------------------------------------------------------------------ layers, cut and light
    /// <summary>
    /// Closes the current layer and starts the next one. isBack: the new layer is a back
    /// (stackable) one that keeps every glyph whatever its z. fillGaps: before closing, one- and
    /// two-cell gaps between glyphs of the closing layer are emptied, so what lower layers left
    /// there does not show through.
    /// </summary>
    public static void RenderNextLayer(bool isBack = true, bool fillGaps = false)
    {
        if (fillGaps) zBuffer.FullFillLayer(zBuffer.curLayer);
        zBuffer.curLayer++;
        zBuffer.layerIsStackable = isBack;
    }

    /// <summary>
    /// Turns the light map (r, g, b) on for the layers that follow, at strength v, until the frame
    /// ends or another call changes it.
    /// </summary>
    public static void RenderSetLight(float[,] r, float[,] g, float[,] b, float v)
    {
        zBuffer.layerLightR = r;
        zBuffer.layerLightG = g;
        zBuffer.layerLightB = b;
        zBuffer.colorFactor = v;
        zBuffer.layerHasLight = true;
    }

    /// <summary>
    /// Adds a light of colour c at (x, y) reaching radius cells; its strength falls from full at
    /// core x radius to nothing at the radius, with vertical distances scaled by yScale. A cone
    /// light (isCone) shines towards angle degrees (0 up, 90 right) within aperture degrees either
    /// side; outside the cone only the fraction leak of it is left.
    /// </summary>
    public static void AddToLightmap(float[,] r, float[,] g, float[,] b, float x, float y, float radius,
        float angle, float aperture, float leak, Color c, bool isCone = false, float yScale = 1f, float core = 0f)
    {
        if (radius <= 0) return;
        int rows = r.GetLength(0), cols = r.GetLength(1);
        float dirX = Mathf.Sin(angle * Mathf.Deg2Rad), dirY = Mathf.Cos(angle * Mathf.Deg2Rad);
        float cosAp = Mathf.Cos(aperture * Mathf.Deg2Rad);
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < cols; j++)
            {
                // Cell [i, j] holds the glyph placed at (j - 1, i - 1).
                float dx = (j - 1) - x, dy = ((i - 1) - y) * yScale;
                float d = Mathf.Sqrt(dx * dx + dy * dy);
                if (d >= radius) continue;
                float k = d / radius;
                float f = k <= core ? 1f : 1f - (k - core) / (1f - core);
                f *= f;
                if (isCone && d > 0.0001f && (dx * dirX + dy * dirY) / d < cosAp) f *= Mathf.Max(leak, 0f);
                r[i, j] += c.r * f;
                g[i, j] += c.g * f;
                b[i, j] += c.b * f;
            }
        }
    }

    static bool zcutActive;
    static float zcutZ;
    const float ZCUT_SPEED = 60f;   // depth units per second
    const float ZCUT_END = -20f;    // nearer than anything the screens draw

    /// <summary>
    /// Starts the screen-entry cut: at first only glyphs at depth v or farther are drawn, then the
    /// cut comes nearer (UpdateZCUT) until the whole screen shows.
    /// </summary>
    public static void StartZCUT(float v = 10f)
    {
        zcutActive = true;
        zcutZ = v;
    }

    public static void UpdateZCUT(float dt)
    {
        if (!zcutActive) return;
        zcutZ -= ZCUT_SPEED * dt;
        if (zcutZ < ZCUT_END) zcutActive = false;
    }

    static void Put(int code, float x, float y, float z, Color c, bool isWide, bool isLighted, bool isDark)
    {
        if (zcutActive && z < zcutZ) return;
        zBuffer.PutChr(code, x, y, z, c, isWide, isLighted, isDark);
    }

    // ------------------------------------------------------------------ glyphs and strings
    public static void RenderChr(int code, float x, float y, float z, Color c, bool isWide = false, bool isLighted = true, bool isDark = false)
    {
        Put(code, x, y, z, c, isWide, isLighted, isDark);
    }

    /// <summary>count copies of the glyph from x to the right.</summary>
    public static void RenderChr(int code, float x, float y, float z, Color c, int count, bool isWide = false, bool isLighted = true, bool isDark = false)
    {
        for (int i = 0; i < count; i++) Put(code, x + i, y, z, c, isWide, isLighted, isDark);
    }

    /// <summary>The glyph moved by pt at time t (rotations turn about pt's centre cx, cy, cz).</summary>
    public static void RenderChrT(int code, float x, float y, float z, Color c, PeriodicTrans pt, float t, bool isWide, bool isLighted, bool isDark)
    {
        Vector3 v = pt.Transform(new Vector3(x - pt.cx, y - pt.cy, z - pt.cz), t);
        Put(code, v.x + pt.cx, v.y + pt.cy, v.z + pt.cz, c, isWide, isLighted, isDark);
    }

    /// <summary>The string from (x, y) to the right, or downwards when vertical.</summary>
    public static void RenderString(string s, float x, float y, float z, Color c, bool isWide = false, bool isLighted = true, bool isDark = false, bool vertical = false)
    {
        for (int i = 0; i < s.Length; i++)
        {
            if (vertical) Put(s[i], x, y - i, z, c, isWide, isLighted, isDark);
            else Put(s[i], x + i, y, z, c, isWide, isLighted, isDark);
        }
    }

    public static void RenderStringT(string s, float x, float y, float z, Color c, PeriodicTrans pt, float t, bool isWide, bool isLighted, bool isDark = false, bool vertical = false)
    {
        for (int i = 0; i < s.Length; i++)
        {
            if (vertical) RenderChrT(s[i], x, y - i, z, c, pt, t, isWide, isLighted, isDark);
            else RenderChrT(s[i], x + i, y, z, c, pt, t, isWide, isLighted, isDark);
        }
    }

    /// <summary>
    /// value right-aligned in digits cells; the free cells on the left get the fill glyph in
    /// fillColor, the digits are in valueColor.
    /// </summary>
    public static void RenderFormatInt(int value, int digits, char fill, float x, float y, float z, Color fillColor, Color valueColor, bool isWide = false)
    {
        string s = value.ToString(CultureInfo.InvariantCulture);
        int pad = Mathf.Max(digits - s.Length, 0);
        for (int i = 0; i < pad; i++) Put(fill, x + i, y, z, fillColor, isWide, true, false);
        for (int i = 0; i < s.Length; i++) Put(s[i], x + pad + i, y, z, valueColor, isWide, true, false);
    }

    // ------------------------------------------------------------------ wrapped and typed text
    // Text for the ...CR helpers is wrapped at spaces to the given width (a word longer than a row
    // is cut). It may hold, taking no column: "\n" (a newline or backslash-n) for a new row,
    // "&h;" to scale the base colour by the hex digit h / 15, "&rrggbb;" for a colour of its own,
    // and in RenderTypeStringColoredCR "{" ... "}" around text drawn in the third colour. The
    // helpers return the index of the last row drawn (0 for one row).
    const float TYPE_CPS = 30f;     // typed characters per second
    const float TYPE_FADE = 0.3f;   // seconds a just-typed character takes to turn from c2 to its colour
    const int CR_BREAK = -1;

    struct CrCell
    {
        public int code;
        public Color color;
        public bool high;
    }

    static bool IsHex(char ch)
    {
        return (ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'f') || (ch >= 'A' && ch <= 'F');
    }

    static List<List<CrCell>> LayoutCR(string s, Color c, bool braces, Func<int, int> rowWidth)
    {
        List<CrCell> cells = new List<CrCell>();
        Color cur = c;
        bool high = false;
        for (int i = 0; i < s.Length; i++)
        {
            char ch = s[i];
            if (ch == '&')
            {
                if (i + 2 < s.Length && s[i + 2] == ';' && IsHex(s[i + 1]))
                {
                    cur = c * int.Parse(s.Substring(i + 1, 1), NumberStyles.HexNumber) / 15f;
                    i += 2;
                    continue;
                }
                if (i + 7 < s.Length && s[i + 7] == ';' && IsHex(s[i + 1]) && IsHex(s[i + 2]) && IsHex(s[i + 3]) && IsHex(s[i + 4]) && IsHex(s[i + 5]) && IsHex(s[i + 6]))
                {
                    cur = HEX2Color(s.Substring(i + 1, 6));
                    i += 7;
                    continue;
                }
            }
            if (ch == '\r') continue;
            if (ch == '\n' || (ch == '\\' && i + 1 < s.Length && s[i + 1] == 'n'))
            {
                if (ch == '\\') i++;
                cells.Add(new CrCell { code = CR_BREAK });
                continue;
            }
            if (braces && ch == '{') { high = true; continue; }
            if (braces && ch == '}') { high = false; continue; }
            cells.Add(new CrCell { code = ch, color = cur, high = high });
        }

        List<List<CrCell>> lines = new List<List<CrCell>>();
        List<CrCell> line = new List<CrCell>();
        int w = Mathf.Max(rowWidth(0), 1);
        void newLine()
        {
            while (line.Count > 0 && line[line.Count - 1].code == ' ') line.RemoveAt(line.Count - 1);
            lines.Add(line);
            line = new List<CrCell>();
            w = Mathf.Max(rowWidth(lines.Count), 1);
        }
        int n = cells.Count, p = 0;
        while (p < n)
        {
            if (cells[p].code == CR_BREAK) { newLine(); p++; continue; }
            if (cells[p].code == ' ')
            {
                // A space that does not fit ends the row and is dropped.
                if (line.Count < w) line.Add(cells[p]);
                p++;
                continue;
            }
            int e = p;
            while (e < n && cells[e].code != ' ' && cells[e].code != CR_BREAK) e++;
            if (line.Count + (e - p) > w && line.Count > 0) newLine();
            for (int k = p; k < e; k++)
            {
                if (line.Count >= w) newLine();
                line.Add(cells[k]);
            }
            p = e;
        }
        newLine();
        return lines;
    }

    /// <summary>
    /// Columns and rows the wrapped text takes, each counted from 0: the widest row's last column
    /// and the last row (a one-row text of 5 characters gives (4, 0)).
    /// </summary>
    public static (int cols, int rows) GetCrStringColsRows(string s, int maxWidth)
    {
        List<List<CrCell>> lines = LayoutCR(s, Color.white, false, r => maxWidth);
        int maxLen = 0;
        for (int i = 0; i < lines.Count; i++) maxLen = Mathf.Max(maxLen, lines[i].Count);
        return (Mathf.Max(maxLen - 1, 0), lines.Count - 1);
    }

    /// <summary>The text wrapped to width columns from (x, y) down; returns its last row index.</summary>
    public static int RenderStringCR(string s, float x, float y, float z, Color c, int width, bool isWide = false, bool isLighted = true, bool isDark = false)
    {
        List<List<CrCell>> lines = LayoutCR(s, c, false, r => width);
        for (int r = 0; r < lines.Count; r++)
            for (int k = 0; k < lines[r].Count; k++)
                Put(lines[r][k].code, x + k, y - r, z, lines[r][k].color, isWide, isLighted, isDark);
        return lines.Count - 1;
    }

    static int RenderTypedCR(string s, float t, float x, float y, float z, Color c1, Color c2, Color c3, bool braces,
        Func<int, int> rowWidth, float fade, float blinkPeriod, bool isWide, bool isLighted, bool isDark)
    {
        List<List<CrCell>> lines = LayoutCR(s, c1, braces, rowWidth);
        if (t < 0) return 0;
        int shown = Mathf.FloorToInt(t * TYPE_CPS);
        int idx = 0, lastRow = 0;
        for (int r = 0; r < lines.Count; r++)
        {
            for (int k = 0; k < lines[r].Count; k++, idx++)
            {
                if (idx >= shown)
                {
                    if (blinkPeriod > 0 && t % blinkPeriod < 0.5f * blinkPeriod)
                        Put('_', x + k, y - r, z, c2, isWide, isLighted, isDark);
                    return lastRow;
                }
                CrCell cell = lines[r][k];
                Color target = cell.high ? c3 : cell.color;
                float age = t - idx / TYPE_CPS;
                Color col = fade > 0 && age < fade ? Color.Lerp(c2, target, age / fade) : target;
                Put(cell.code, x + k, y - r, z, col, isWide, isLighted, isDark);
                lastRow = r;
            }
        }
        return lines.Count - 1;
    }

    /// <summary>
    /// Types the wrapped text out: t seconds after the start TYPE_CPS * t characters show, each
    /// fading from c2 to c1 as it appears. Returns the index of the last row shown so far.
    /// </summary>
    public static int RenderTypeStringCR(string s, float t, float x, float y, float z, Color c1, Color c2, int width, bool isWide = false, bool isLighted = true, bool isDark = false)
    {
        return RenderTypedCR(s, t, x, y, z, c1, c2, c1, false, r => width, TYPE_FADE, 0f, isWide, isLighted, isDark);
    }

    /// <summary>RenderTypeStringCR with its own width for each row (the last one for the rows after).</summary>
    public static int RenderTypeStringCR(string s, float t, float x, float y, float z, Color c1, Color c2, int[] widths, bool isWide = false, bool isLighted = true, bool isDark = false)
    {
        return RenderTypedCR(s, t, x, y, z, c1, c2, c1, false, r => widths[Mathf.Min(r, widths.Length - 1)], TYPE_FADE, 0f, isWide, isLighted, isDark);
    }

    /// <summary>
    /// RenderTypeStringCR where "{...}" text is drawn in c3, a just-typed character takes
    /// colorSpeed seconds to turn from c2 to its colour, and while typing a cursor blinks after
    /// the text with blinkPeriod (0: no cursor).
    /// </summary>
    public static int RenderTypeStringColoredCR(string s, float t, float x, float y, float z, Color c1, Color c2, Color c3, int width,
        float blinkPeriod = 0f, float colorSpeed = TYPE_FADE, bool isWide = false)
    {
        return RenderTypedCR(s, t, x, y, z, c1, c2, c3, true, r => width, colorSpeed, blinkPeriod, isWide, true, false);
    }

    // ------------------------------------------------------------------ shapes
    /// <summary>
    /// A frame with top-left corner (x, y), w columns and h rows including the border: v on the
    /// sides, hz on top and bottom, corner in the corners. With t >= 0 a bright spot runs round it.
    /// </summary>
    public static void RenderFrame(char v, char hz, char corner, float x, float y, float z, int w, int h, Color c, bool isWide = false, float t = -1f)
    {
        int perimeter = Mathf.Max(2 * w + 2 * h - 4, 1);
        float head = t >= 0 ? (t * 20f) % perimeter : 0f;
        int k = 0;
        void put(int code, float px, float py)
        {
            Color col = c;
            if (t >= 0)
            {
                float d = Mathf.Abs(k - head);
                d = Mathf.Min(d, perimeter - d);
                col = c * (1f + 1.5f * Mathf.Max(0f, 1f - d / 4f));
            }
            Put(code, px, py, z, col, isWide, true, false);
            k++;
        }
        for (int i = 0; i < w; i++) put(i == 0 || i == w - 1 ? corner : hz, x + i, y);
        for (int j = 1; j < h - 1; j++) put(v, x + w - 1, y - j);
        if (h > 1) for (int i = w - 1; i >= 0; i--) put(i == 0 || i == w - 1 ? corner : hz, x + i, y - h + 1);
        for (int j = h - 2; j >= 1; j--) put(v, x, y - j);
    }

    /// <summary>Empties the w x h cells from (x, y) to the right and down.</summary>
    public static void RenderClearRect(float x, float y, int w, int h)
    {
        for (int i = 0; i < w; i++)
            for (int j = 0; j < h; j++)
                zBuffer.EraseChr(x + i, y - j);
    }

    /// <summary>Multiplies the colour of the w x h cells from (x, y) to the right and down by a.</summary>
    public static void RenderShadeRect(float x, float y, int w, int h, float a)
    {
        for (int i = 0; i < w; i++)
            for (int j = 0; j < h; j++)
                zBuffer.MultChrColor(x + i, y - j, a);
    }

    static List<Vector2Int> LineCells(int x1, int y1, int x2, int y2)
    {
        List<Vector2Int> res = new List<Vector2Int>();
        int dx = Mathf.Abs(x2 - x1), dy = -Mathf.Abs(y2 - y1);
        int sx = x1 < x2 ? 1 : -1, sy = y1 < y2 ? 1 : -1;
        int err = dx + dy;
        while (true)
        {
            res.Add(new Vector2Int(x1, y1));
            if (x1 == x2 && y1 == y2) break;
            int e2 = 2 * err;
            if (e2 >= dy) { err += dy; x1 += sx; }
            if (e2 <= dx) { err += dx; y1 += sy; }
        }
        return res;
    }

    /// <summary>
    /// A line (Bresenham) from (x1, y1) to (x2, y2) spelling chars over and over, moved by the
    /// fractions (f1, f2). With gap > 0 it is dashed: one cell drawn, gap skipped, shifted by phase.
    /// With a fire, every cell of the line also lights a fire dot of strength between v and w.
    /// </summary>
    public static void RenderLine(int x1, int y1, int x2, int y2, float z, string chars, Color c, int gap = 0, int phase = 0,
        Fire fire = null, float v = 1f, float w = 1f, float f1 = 0f, float f2 = 0f)
    {
        List<Vector2Int> cells = LineCells(x1, y1, x2, y2);
        for (int i = 0; i < cells.Count; i++)
        {
            float px = cells[i].x + f1, py = cells[i].y + f2;
            if ((i + phase) % (gap + 1) == 0) Put(chars[i % chars.Length], px, py, z, c, false, true, false);
            if (fire != null)
            {
                fire.dots.Add(new Vector2(px, py));
                fire.dotValues.Add(Range(v, w));
            }
        }
    }

    /// <summary>A line of one glyph, dashed like the other RenderLine.</summary>
    public static void RenderLine(int x1, int y1, int x2, int y2, float z, int code, Color c, int gap = 0, int phase = 0)
    {
        List<Vector2Int> cells = LineCells(x1, y1, x2, y2);
        for (int i = 0; i < cells.Count; i++)
            if ((i + phase) % (gap + 1) == 0) Put(code, cells[i].x, cells[i].y, z, c, false, true, false);
    }

    /// <summary>
    /// A one-row speech bubble (frame in frameColor, text in textColor) whose tail is at x - 1
    /// below it, the bubble to its left (alignRight) or starting at x.
    /// </summary>
    public static void RenderBubbleText(string s, float x, float y, float z, Color frameColor, Color textColor, bool alignRight = true)
    {
        int w = s.Length;
        float left = alignRight ? x - w - 3 : x;
        RenderClearRect(left, y + 2, w + 4, 3);
        RenderString("." + new string('-', w + 2) + ".", left, y + 2, z, frameColor);
        Put('(', left, y + 1, z, frameColor, false, true, false);
        RenderString(s, left + 2, y + 1, z, textColor);
        Put(')', left + w + 3, y + 1, z, frameColor, false, true, false);
        RenderString("'" + new string('-', w + 2) + "'", left, y, z, frameColor);
        if (alignRight) Put('\\', left + w + 2, y - 1, z, frameColor, false, true, false);
        else Put('/', left + 1, y - 1, z, frameColor, false, true, false);
    }

    // ------------------------------------------------------------------ game widgets
    static readonly Color HP_MID_COLOR = HEX2Color("ffc81e");
    static readonly Color HP_LOW_COLOR = HEX2Color("ff3c1e");
    static readonly Color TIMER_COLOR = HEX2Color("ffaa22");

    /// <summary>
    /// "cur/max" from (x, y), cur padded with dim zeros to max's width (2 x digits + 1 columns),
    /// cur coloured by how much is left; everything times bright.
    /// </summary>
    public static void DrawHP(float x, float y, float z, int cur, int max, bool isWide = false, bool isLighted = true, bool isDark = false, float bright = 1f)
    {
        string sMax = max.ToString(CultureInfo.InvariantCulture);
        string sCur = cur.ToString(CultureInfo.InvariantCulture);
        int d = sMax.Length;
        float k = max > 0 ? (float)cur / max : 0f;
        Color cc = (k >= 0.5f ? colorHP1 : k >= 0.25f ? HP_MID_COLOR : HP_LOW_COLOR) * bright;
        int pad = Mathf.Max(d - sCur.Length, 0);
        for (int i = 0; i < pad; i++) Put('0', x + i, y, z, COLOR_CREY_2 * bright, isWide, isLighted, isDark);
        for (int i = 0; i < sCur.Length; i++) Put(sCur[i], x + pad + i, y, z, cc, isWide, isLighted, isDark);
        Put('/', x + pad + sCur.Length, y, z, COLOR_CREY_3 * bright, isWide, isLighted, isDark);
        for (int i = 0; i < d; i++) Put(sMax[i], x + pad + sCur.Length + 1 + i, y, z, COLOR_CREY_8 * bright, isWide, isLighted, isDark);
    }

    /// <summary>"[===--]": total segments, the first left of them (rounded up) lit.</summary>
    public static void DrawTimerInfo(float x, float y, float z, float left, float total, bool isWide = false)
    {
        int n = Mathf.Max(Mathf.CeilToInt(total), 1);
        int lit = Mathf.Clamp(Mathf.CeilToInt(left), 0, n);
        Put('[', x, y, z, COLOR_CREY_3, isWide, true, false);
        for (int i = 0; i < n; i++) Put(i < lit ? '=' : '-', x + 1 + i, y, z, i < lit ? TIMER_COLOR : COLOR_CREY_2, isWide, true, false);
        Put(']', x + 1 + n, y, z, COLOR_CREY_3, isWide, true, false);
    }

    /// <summary>Pulsing corner marks round a creature's box (left, top, right, bottom), times bright.</summary>
    public static void DrawCreatureCursor(Vec4 frame, float bright = 1f)
    {
        float l = Mathf.Min(frame.x, frame.z), r = Mathf.Max(frame.x, frame.z);
        float top = Mathf.Max(frame.y, frame.w), bot = Mathf.Min(frame.y, frame.w);
        Color c = COLOR_CREY_F * bright * (0.75f + 0.25f * Mathf.Sin(frameStartTime * 8f));
        const float z = -3.5f;
        Put('+', l, top, z, c, false, true, false); Put('-', l + 1, top, z, c, false, true, false); Put('|', l, top - 1, z, c, false, true, false);
        Put('+', r, top, z, c, false, true, false); Put('-', r - 1, top, z, c, false, true, false); Put('|', r, top - 1, z, c, false, true, false);
        Put('+', l, bot, z, c, false, true, false); Put('-', l + 1, bot, z, c, false, true, false); Put('|', l, bot + 1, z, c, false, true, false);
        Put('+', r, bot, z, c, false, true, false); Put('-', r - 1, bot, z, c, false, true, false); Put('|', r, bot + 1, z, c, false, true, false);
    }

    /// <summary>
    /// s repeated along the line from (x1, y1) to (x2, y2), one cell a step, flowing from start to
    /// end at speed x 30 cells a second (towards the start when reverse). fade &gt; 0 dims each
    /// step by that factor. With a sandbox the glyphs are poured into it as sand instead.
    /// </summary>
    public static void DrawScrollTextLine(string s, float x1, float y1, float z, float x2, float y2, float speed, Color c, float fade, float t,
        bool reverse = false, bool isWide = false, Sandbox sandbox = null)
    {
        int steps = Mathf.RoundToInt(Mathf.Max(Mathf.Abs(x2 - x1), Mathf.Abs(y2 - y1)));
        int offset = Mathf.FloorToInt(t * speed * 30f);
        Color col = c;
        for (int i = 0; i <= steps; i++)
        {
            float p = steps > 0 ? (float)i / steps : 0f;
            float px = x1 + (x2 - x1) * p, py = y1 + (y2 - y1) * p;
            int idx = reverse ? i + offset : i - offset;
            int code = s[((idx % s.Length) + s.Length) % s.Length];
            if (sandbox != null) sandbox.AddSand(Mathf.RoundToInt(sandbox.y - py), Mathf.RoundToInt(px - sandbox.x), t, code, col);
            else Put(code, px, py, z, col, isWide, true, false);
            if (fade > 0) col *= fade;
        }
    }

    static float Hash01(int a, int b, int c)
    {
        unchecked
        {
            uint h = (uint)a * 73856093u ^ (uint)b * 19349663u ^ (uint)c * 83492791u;
            h ^= h >> 13; h *= 0x5bd1e995u; h ^= h >> 15;
            return (h & 0xffffff) / 16777216f;
        }
    }

    /// <summary>
    /// A ring of random glyphs from chars between radii r1 and r2 round (x, y): its edges shift by
    /// up to jitter x the ring width, the fraction gaps of its cells stay empty, the pattern changes
    /// ten times per unit of time, and fade (0..1) dims it away.
    /// </summary>
    public static void DrawNoisyRingEx(float x, float y, float z, float r1, float r2, Color c, string chars, float jitter, float gaps, float time, float fade)
    {
        if (fade >= 1f || r2 <= 0f) return;
        float k = CHAR_HEIGHT / CHAR_WIDTH;
        int seed = Mathf.FloorToInt(time * 10f);
        int x0 = Mathf.FloorToInt(x - r2 - 1), x3 = Mathf.CeilToInt(x + r2 + 1);
        int y0 = Mathf.FloorToInt(y - r2 / k - 1), y3 = Mathf.CeilToInt(y + r2 / k + 1);
        float shift = jitter * Mathf.Max(r2 - r1, 1f);
        for (int row = y0; row <= y3; row++)
        {
            for (int col = x0; col <= x3; col++)
            {
                float dx = col - x, dy = (row - y) * k;
                float d = Mathf.Sqrt(dx * dx + dy * dy);
                float n = (Hash01(col, row, seed) - 0.5f) * 2f * shift;
                if (d < r1 + n || d > r2 + n) continue;
                if (Hash01(row, col, seed + 1) < gaps) continue;
                int code = chars[Mathf.Min((int)(Hash01(col + 7, row, seed) * chars.Length), chars.Length - 1)];
                Put(code, col, row, z, c * (1f - fade) * (0.5f + 0.5f * Hash01(col, row + 3, seed)), false, true, false);
            }
        }
    }

    // Tabs run along the top rows 27..29 from column 1: "| caption |", one column apart.
    static int TabLeft(string[] tabRes, int id)
    {
        int x = 1;
        for (int i = 0; i < id; i++) x += S(tabRes[i]).Length + 5;
        return x;
    }

    /// <summary>The tabs with captions S(tabRes[i]); the curTab one is open below and its caption pulses.</summary>
    public static void DrawTabs(string[] tabRes, int curTab, float t)
    {
        const float z = -1f;
        for (int i = 0; i < tabRes.Length; i++)
        {
            string cap = S(tabRes[i]);
            int left = TabLeft(tabRes, i), right = left + cap.Length + 3;
            bool cur = i == curTab;
            Color fc = tabFrameColor * (cur ? 0.6f : 0.25f);
            Put('+', left, 29, z, fc, false, true, false);
            RenderChr('-', left + 1, 29, z, fc, cap.Length + 2, false);
            Put('+', right, 29, z, fc, false, true, false);
            Put('|', left, 28, z, fc, false, true, false);
            Put('|', right, 28, z, fc, false, true, false);
            RenderString(cap, left + 2, 28, z, cur ? tabCurCaptionColor * (0.8f + 0.2f * Mathf.Sin(t * 5f)) : COLOR_CREY_5, true);
            if (cur)
            {
                Put('|', left, 27, z, fc, false, true, false);
                Put('|', right, 27, z, fc, false, true, false);
            }
            else
            {
                Put('+', left, 27, z, fc, false, true, false);
                RenderChr('-', left + 1, 27, z, fc, cap.Length + 2, false);
                Put('+', right, 27, z, fc, false, true, false);
            }
        }
    }

    /// <summary>The tab (as DrawTabs lays them out) under cell position (x, y), or -1.</summary>
    public static int GetTabIDbyXY(string[] tabRes, float x, float y)
    {
        if (y < 27f || y >= 30f) return -1;
        for (int i = 0; i < tabRes.Length; i++)
        {
            int left = TabLeft(tabRes, i);
            if (x >= left && x < left + S(tabRes[i]).Length + 4) return i;
        }
        return -1;
    }
}
