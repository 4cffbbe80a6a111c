/*
 * Holds an animated character grid: per frame, a code, colour and height for each cell, plus one
 * pattern layer shared by all frames, frame times, optional per-frame lights, shaders and
 * periodic-motion settings. CreateByString builds grids from a line-based text format, with named
 * copies kept in locals, and SaveToFile writes most of that format back. Static helpers derive new
 * grids (from a string, faded, framed, mirrored), copy rectangles between grids, and lay out text
 * with inline #tag; markup into rows. The fill and replace helpers keep pattern and
 * patternLineFlags in step with codes, most of them writing pattern only while handling frame 0.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class CS
{
    /// <summary>
    /// Row width; the last index of codes, colors, heights and pattern runs over 0..cols-1.
    /// </summary>
    public int cols; // |
    public int rows; // --
    public int frames; // frames count

    /// <summary>
    /// Keyed by the lowercased name from a '$' line in CreateByString; createLocal puts a full copy
    /// of this grid here, replacing any entry with the same key.
    /// </summary>
    public Dictionary<string, CS> locals; // local stable variations

    /// <summary>
    /// 0 marks an empty cell, because FillCharRowByStr stores 0 for spaces and control characters.
    /// </summary>
    public int[,,] codes; // [frame,line,index ( |->- )]
    /// <summary>
    /// FillCharRowByStr only raises a cell's value (via Max), so a cell holding a code above 128 in
    /// any frame ends at 2.
    /// </summary>
    public int[,] pattern; // [line,index ( |->- )]; 1:char 2:dot
    /// <summary>
    /// Set by FillCharRowByStr for a row that receives any character above space; reset by Clear.
    /// </summary>
    public bool[] patternLineFlags;
    /// <summary>
    /// The constructor fills every cell with opaque black.
    /// </summary>
    public Color[,,] colors; // [frame,line,index ( |->- )]
    /// <summary>
    /// Stored as negative values: FillHeightsByStr writes -(hex digit / MAX_CHAT_HEIGHT), and
    /// SaveToFile negates them back.
    /// </summary>
    public float[,,] heights; // [frame,line,index ( |->- )]
    /// <summary>
    /// Allocated with one slot per frame by the first SetLightByStr call, which also sets hasLight;
    /// frames with no %Light line keep a null slot.
    /// </summary>
    public TextLight[] lights; // light for frames

    /// <summary>
    /// Divisor for one hex height digit; 'F' (15) gives 15 / 16 = 0.9375, and SaveToFile multiplies
    /// by it to recover the digit.
    /// </summary>
    public static float MAX_CHAT_HEIGHT = 16.0f;
    // ScreenPlanet's names: Button gamepad flags, InfoWindow type, FlyCaption colour index, Thing type, characters, ArrowPress directions.
    public const int CODE_BUTTON = NwnConst.GP_NORTH, CODE_BUTTON_1 = NwnConst.GP_ESC, CODE_BUTTON_2 = NwnConst.GP_MENU, CODE_BUTTON_3 = NwnConst.GP_EAST, CODE_BUTTON_4 = NwnConst.GP_FIRE;
    public const int CODE_INFO_WINDOW = InfoWindow.WIN_OK, CODE_FLY_CAPTION = 1, CODE_FLY_CAPTION_TALK = 2, CODE_BLASTER = Thing.thngBlaster;
    /// <summary>
    /// Character constants stored as int so they compare directly with entries of codes.
    /// </summary>
    public const int SYM_DASH = '-', SYM_PERCENT = '%', SYM_COMMA = ',', SYM_BAR = '|', SYM_SLASH = '/', SYM_OPEN_SQUARE_BRACE = '[', SYM_CLOSE_SQUARE_BRACE = ']';
    public const int ARROW_NORTH = 0, ARROW_SOUTH = 1, ARROW_WEST = 2, ARROW_EAST = 3;

    /// <summary>
    /// Filled by %Shader lines; ApplyShaders runs them in list order.
    /// </summary>
    public List<TShader> shaders;

    /// <summary>
    /// Frame durations in seconds; the constructor sets 1000 for every frame, and FillTimeByStr
    /// overwrites them from milliseconds.
    /// </summary>
    public float[] t; // times
    /// <summary>
    /// Total of the durations FillTimeByStr parsed; the constructor leaves it at 0.
    /// </summary>
    public float sum_t;
    /// <summary>
    /// This flag and the next four are set only by CreateByString, from keyword lines whose value
    /// is "true" (hasLight by SetLightByStr instead).
    /// </summary>
    public bool lightNoSelf;
    public bool lightNo;
    public bool dark;
    public bool hasLight;
    public bool wideAlphaNum;

    /// <summary>
    /// SetupMulti stores seconds converted from milliseconds, so "1500" gives 1.5.
    /// </summary>
    public float multiDuration = -1f; // if -1 - off
    public string nextMultiCSName;
    public CS nextMultiCS;

    public string csName = "";

    /// <summary>
    /// Its centre starts at the grid middle; SetupAnchor can override it.
    /// </summary>
    public PeriodicTrans periodicT;

    /// <summary>
    /// Allocates every array from the given sizes and resets each cell; for example CS(10, 3, 2)
    /// gets codes of size 2x3x10 and a periodic centre of (5, 1.5, 0).
    /// </summary>
    public CS(int c, int r, int f)
    {
        int i, j, k;
        cols = c;
        rows = r;
        frames = f;

        locals = new Dictionary<string, CS>();

        codes = new int[frames, rows, cols];
        pattern = new int[rows, cols];
        patternLineFlags = new bool[rows];
        heights = new float[frames, rows, cols];
        colors = new Color[frames, rows, cols];

        shaders = new List<TShader>();

        t = new float[frames];

        periodicT = new PeriodicTrans();
        periodicT.cx = (float)cols / 2.0f;
        periodicT.cy = (float)rows / 2.0f;
        periodicT.cz = 0f;

        for (i = 0; i < frames; i++)
        {
            t[i] = 1000f;
            for (j = 0; j < rows; j++)
            {
                patternLineFlags[j] = false;
                for (k = 0; k < cols; k++)
                {
                    codes[i, j, k] = 0;
                    // pattern has no frame index, so it is reset only during the first frame pass.
                    if (i == 0)
                        pattern[j, k] = 0;
                    heights[i, j, k] = 0.0f;
                    colors[i, j, k] = new Color(0.0f, 0.0f, 0.0f, 1.0f);
                }
            }
        }
    } // CS

    /// <summary>
    /// Returns null for an empty name; otherwise copies the current state of this grid into a fresh
    /// CS under that key and returns the copy.
    /// </summary>
    public CS createLocal(string lng)
    {
        if (lng.Length == 0)
            return null;

        locals[lng] = new CS(cols, rows, frames);

        int i;
        int j;
        int k;

        for (i = 0; i < frames; i++)
        {
            locals[lng].t[i] = t[i];
            for (j = 0; j < rows; j++)
            {
                locals[lng].patternLineFlags[j] = patternLineFlags[j];

                for (k = 0; k < cols; k++)
                {
                    locals[lng].codes[i, j, k] = codes[i, j, k];
                    if (i == 0)
                        locals[lng].pattern[j, k] = pattern[j, k];
                    locals[lng].heights[i, j, k] = heights[i, j, k];
                    // Only r, g and b are copied; alpha keeps the 1 set by the new grid's
                    // constructor.
                    locals[lng].colors[i, j, k].r = colors[i, j, k].r;
                    locals[lng].colors[i, j, k].g = colors[i, j, k].g;
                    locals[lng].colors[i, j, k].b = colors[i, j, k].b;
                } // for
            } // for
        } // for

        locals[lng].lightNoSelf = lightNoSelf;
        locals[lng].lightNo = lightNo;
        locals[lng].dark = dark;
        locals[lng].hasLight = hasLight;
        locals[lng].sum_t = sum_t;
        locals[lng].nextMultiCSName = nextMultiCSName;
        locals[lng].multiDuration = multiDuration;

        // Each light is rebuilt through the TextLight constructor, with angle and a passed only
        // for angled lights.
        if (hasLight)
        {
            locals[lng].lights = new TextLight[frames];
            for (i = 0; i < lights.Length; i++)
                if (lights[i].angled)
                    locals[lng].lights[i] = new TextLight(lights[i].color, lights[i].x, lights[i].y, lights[i].r, lights[i].angle, lights[i].a);
                else
                    locals[lng].lights[i] = new TextLight(lights[i].color, lights[i].x, lights[i].y, lights[i].r);
        } // if

        return locals[lng];
    } // createLocal

    /// <summary>
    /// Frame i gets c[i] for every cell; with 3 frames and 2 colours, frame 2 keeps its colours,
    /// and surplus colours are ignored.
    /// </summary>
    public void ChangeFramesColor(params Color[] c)
    {
        for (int i = 0; i < frames; i++)
        {
            if (i >= c.Length)
                break;
            for (int j = 0; j < rows; j++)
                for (int k = 0; k < cols; k++)
                    colors[i, j, k] = c[i];
        } // for
    } // ChangeFramesColor

    /// <summary>
    /// The grid is str.Length wide with repeatLines identical rows in every frame; spaces become
    /// code 0, but every cell, empty or not, gets the colour.
    /// </summary>
    public static CS createByStr(string str, Color color, int repeatLines = 1, int framesCount = 1)
    {
        int l = str.Length;
        CS gcs = new CS(l, repeatLines, framesCount);
        for (int f = 0; f < framesCount; f++)
        {
            for (int r = 0; r < repeatLines; r++)
            {
                gcs.FillCharRowByStr(f, r, str);
                for (int i = 0; i < l; i++)
                    gcs.colors[f, r, i] = color;
            } // for rows
        } // for frames
        return gcs;
    } // createByStr

    /// <summary>
    /// Every frame comes from frame 0 of csOrigin, with colour scaled by (n - i) / n; for n = 4 the
    /// factors are 1, 0.75, 0.5, 0.25, so the last frame is never fully black. Unity's Color *
    /// float scales alpha too.
    /// </summary>
    public static CS createFadedByCS(CS csOrigin, int fadeFramesCount, float firstFrameTime, float othersFramesTime, Color? color = null, char chr = ' ')
    {
        CS resCS = new CS(csOrigin.cols, csOrigin.rows, fadeFramesCount);

        float lsum_t = 0;
        for (int i = 0; i < fadeFramesCount; i++)
        {
            // Only the first frame gets its own time; sum_t collects the total for the new grid.
            resCS.t[i] = (i == 0) ? firstFrameTime : othersFramesTime;
            lsum_t += resCS.t[i];

            for (int j = 0; j < csOrigin.rows; j++)
            {
                resCS.patternLineFlags[j] = csOrigin.patternLineFlags[j];
                for (int k = 0; k < csOrigin.cols; k++)
                {
                    resCS.colors[i, j, k] = (color ?? csOrigin.colors[0, j, k]) * ((float)(fadeFramesCount - i) / (float)fadeFramesCount);
                    // A space for chr keeps the original codes; any other chr goes into every
                    // cell, empty ones included.
                    resCS.codes[i, j, k] = (chr == ' ') ? csOrigin.codes[0, j, k] : chr;
                    resCS.heights[i, j, k] = csOrigin.heights[0, j, k];
                    if (i == 0)
                        resCS.pattern[j, k] = csOrigin.pattern[j, k];
                } // for k
            } // for j
        } // for i
        resCS.sum_t = lsum_t;
        return resCS;
    } // createFadedByCS

    /// <summary>
    /// Copies a w x h block at (fromX, fromY) to (toX, toY) in every destination frame; the source
    /// block is clipped to the source grid first, and each destination row and column stops at the
    /// destination edge.
    /// </summary>
    public static void copyRectCS(CS fromCS, CS toCS, int fromX, int fromY, int w, int h, int toX, int toY)
    {
        int i;
        int j;
        int k;
        int frame;

        int lh = h;
        int lw = w;

        if (lh + fromY > fromCS.rows)
            lh = fromCS.rows - fromY;

        if (lw + fromX > fromCS.cols)
            lw = fromCS.cols - fromX;

        for (frame = 0; frame < toCS.frames; frame++)
        {
            // Source frames repeat when the destination has more; with 4 destination and 2 source
            // frames the order is 0, 1, 0, 1.
            i = frame % fromCS.frames;
            for (j = 0; j < lh; j++)
            {
                if ((j + toY) >= toCS.rows)
                    break;
                for (k = 0; k < lw; k++)
                {
                    if ((k + toX) >= toCS.cols)
                        break;
                    toCS.codes[frame, j + toY, k + toX] = fromCS.codes[i, j + fromY, k + fromX];
                    toCS.colors[frame, j + toY, k + toX] = fromCS.colors[i, j + fromY, k + fromX];
                    toCS.heights[frame, j + toY, k + toX] = fromCS.heights[i, j + fromY, k + fromX];
                    if (frame == 0)
                        toCS.pattern[j + toY, k + toX] = fromCS.pattern[j + fromY, k + fromX];
                } // for k
            } // for j
        } // for frame
    } // copyRectCS

    /// <summary>
    /// Mirrors every frame left to right, then swaps paired glyphs so shapes still read correctly;
    /// for row "(/" the swap gives "/(" and the mapping gives "\)".
    /// </summary>
    public static void FlipH(CS cs)
    {
        float _t;
        int tmp;
        Color tmpc;

        for (int i = 0; i < cs.frames; i++)
        {
            for (int j = 0; j < cs.rows; j++)
            {
                // Only the left half is visited, and each step swaps with its mirror column; for
                // odd widths the middle column stays put.
                for (int k = 0; k < cs.cols / 2; k++)
                {
                    tmp = cs.codes[i, j, k];
                    cs.codes[i, j, k] = cs.codes[i, j, cs.cols - k - 1];
                    cs.codes[i, j, cs.cols - k - 1] = tmp;
                    tmpc = cs.colors[i, j, k];
                    cs.colors[i, j, k] = cs.colors[i, j, cs.cols - k - 1];
                    cs.colors[i, j, cs.cols - k - 1] = tmpc;
                    _t = cs.heights[i, j, k];
                    cs.heights[i, j, k] = cs.heights[i, j, cs.cols - k - 1];
                    cs.heights[i, j, cs.cols - k - 1] = _t;
                    if (i == 0)
                    {
                        tmp = cs.pattern[j, k];
                        cs.pattern[j, k] = cs.pattern[j, cs.cols - k - 1];
                        cs.pattern[j, cs.cols - k - 1] = tmp;
                    }
                } // for x
            } // for y
        } // for frames

        // Mapping runs as a separate pass over all cells after the reversal, so each cell is
        // converted once, including the middle column the swap loop skips.
        for (int i = 0; i < cs.frames; i++)
        {
            for (int j = 0; j < cs.rows; j++)
            {
                for (int k = 0; k < cs.cols; k++)
                {
                    tmp = cs.codes[i, j, k];
                    switch (cs.codes[i, j, k])
                    {
                        case '/':
                            tmp = '\\';
                            break;

                        case '\\':
                            tmp = '/';
                            break;

                        case '<':
                            tmp = '>';
                            break;

                        case '>':
                            tmp = '<';
                            break;

                        case '[':
                            tmp = ']';
                            break;

                        case ']':
                            tmp = '[';
                            break;

                        case '{':
                            tmp = '}';
                            break;

                        case '}':
                            tmp = '{';
                            break;

                        case '(':
                            tmp = ')';
                            break;

                        case ')':
                            tmp = '(';
                            break;
                    } // switch
                    cs.codes[i, j, k] = tmp;
                } // for x
            } // for y
        } // for frames
    } // FlipH

    /// <summary>
    /// Builds a width x height box from template frameCS: columns 0..x1 and rows 0..y1 are the left
    /// and top pieces, columns from x2 and rows from y2 are the right and bottom pieces. The four
    /// corners are copied, then the template's row y1+1 edge cells are repeated downward and its
    /// column x1+1 edge cells across.
    /// </summary>
    public static CS createAsFrame(CS frameCS, int width, int height, int x1, int x2, int y1, int y2)
    {
        // The cell just inside the top-left corner supplies the colour for every cell of the
        // result, including the empty interior.
        Color borderColor = frameCS.colors[0, y1 + 1, x1 + 1];

        CS resCS = createByStr(new string(' ', width), borderColor, height, frameCS.frames);

        resCS.lightNo = true;

        copyRectCS(frameCS, resCS, 0, 0, x1 + 1, y1 + 1, 0, 0);
        // Right pieces are aligned to the right edge; for a 5-wide template with x2 = 3 and width
        // 10 they land at columns 8..9.
        copyRectCS(frameCS, resCS, x2, 0, frameCS.cols - x2, y1 + 1, width - frameCS.cols + x2, 0);
        copyRectCS(frameCS, resCS, 0, y2, x1 + 1, frameCS.rows - y2, 0, height - frameCS.rows + y2);
        copyRectCS(frameCS, resCS, x2, y2, frameCS.cols - x2, frameCS.rows - y2, width - frameCS.cols + x2, height - frameCS.rows + y2);

        if (height - y1 - frameCS.rows + y2 - 1 > 0)
        {
            for (int j = 0; j < height - y1 - frameCS.rows + y2 - 1; j++)
            {
                copyRectCS(frameCS, resCS, 0, y1 + 1, x1 + 1, 1, 0, j + y1 + 1);
                copyRectCS(frameCS, resCS, x2, y1 + 1, frameCS.cols - x2, 1, width - frameCS.cols + x2, j + y1 + 1);
            }
        }
        // Count of middle columns; with x1 = 1, x2 = 3, template width 5 and width 10 this is 6,
        // filling columns 2..7 between the corners.
        if (width - x1 - frameCS.cols + x2 - 1 > 0)
        {
            for (int i = 0; i < width - x1 - frameCS.cols + x2 - 1; i++)
            {
                copyRectCS(frameCS, resCS, x1 + 1, 0, 1, y1 + 1, i + x1 + 1, 0);
                copyRectCS(frameCS, resCS, x1 + 1, y2, 1, frameCS.rows - y2, i + x1 + 1, height - frameCS.rows + y2);
            }
        }
        return resCS;
    } // createAsFrame

    /// <summary>
    /// Every matching cell in every frame gets newCode; in frame 0 pattern is overwritten with 1
    /// for codes below 128 and 2 otherwise, without the Max used by FillCharRowByStr.
    /// </summary>
    public static void ReplaceCode(CS cs, int oldCode, int newCode)
    {
        for (int i = 0; i < cs.frames; i++)
            for (int j = 0; j < cs.rows; j++)
                for (int k = 0; k < cs.cols; k++)
                    if (cs.codes[i, j, k] == oldCode)
                    {
                        cs.codes[i, j, k] = newCode;
                        if (i == 0)
                        {
                            if (newCode < 128)
                                cs.pattern[j, k] = 1;
                            else
                                cs.pattern[j, k] = 2;
                        } // if
                    } // if test
    } // ReplaceCode

    /// <summary>
    /// Only cells holding code 32 qualify; FillCharRowByStr stores spaces as 0, so these come from
    /// writers such as WriteStr or createFadedByCS. A space is replaced in the first column, before
    /// a non-space, or in the last column after a non-space; pattern becomes 2 in frame 0.
    /// </summary>
    public static void ReplaceSpacesToPlug(CS cs)
    {
        for (int i = 0; i < cs.frames; i++)
            for (int j = 0; j < cs.rows; j++)
                for (int k = 0; k < cs.cols; k++)
                    if (cs.codes[i, j, k] == 32)
                        if ((k == 0) || ((k > 0) && (cs.codes[i, j, k - 1] != 32) && (k == cs.cols - 1)) || ((k < cs.cols - 1) && (cs.codes[i, j, k + 1] != 32)))
                        {
                            cs.codes[i, j, k] = 8362;
                            if (i == 0)
                                cs.pattern[j, k] = 2;
                        } // if 2
    } // ReplaceSpacesToPlug

    /// <summary>
    /// Splits marked-up text into words, each with a colour and a break mode, then counts lines
    /// under greedy wrapping at width. A "#tag;" sets the colour for the words after it when the
    /// tag is six characters (read as hex), forces a line break for "br" (mode 1) or "br-center"
    /// (mode 2), and is otherwise ignored.
    /// </summary>
    public static RichWords getRichWords(string str, int width, Color defaultColor)
    {
        string words = "";
        int i = 0;
        int current;
        int p;
        RichWords rw;

        rw.words = new List<string>();
        rw.colors = new List<Color>();
        rw.align = new List<int>();
        rw.linesCount = 1;
        rw.maxWidth = 0;

        int beginWord = 0;
        int align = 0;

        Color curColor = defaultColor;
        while (i < str.Length)
        {
            if (str[i] == '#')
            {
                current = str.IndexOf(';', i + 1);

                // A '#' with no closing ';' ends parsing; words already found are kept.
                if (current < 0)
                    break;

                words = str.Substring(i + 1, current - i - 1).ToLower();

                if (words == "br-center")
                    align = 2;
                else if (words == "br")
                    align = 1;
                else if (words.Length == 6)
                    TextLight.SetColorByHEX(ref curColor, ref words);
                i = current + 1;
                beginWord = i;
            }
            else if (str[i] == ' ')
            {
                // beginWord is not advanced over spaces, so each word keeps its leading spaces:
                // "ab cd" yields "ab" and " cd", which preserves spacing when words are joined.
                i++;
            }
            else
            {
                current = str.IndexOf('#', i);
                p = str.IndexOf(' ', i);

                if (current < 0) current = 1000000;
                if (p < 0) p = 1000000;

                current = Mathf.Min(current, p);

                rw.words.Add(str.Substring(beginWord, Mathf.Min(current, str.Length) - beginWord));
                rw.colors.Add(curColor);
                // The break mode attaches only to the word right after the tag, then resets.
                rw.align.Add(align);

                align = 0;
                i = current;
                beginWord = i;
            } // else
        } // while

        words = "";
        beginWord = 0;
        current = 0;
        p = 0;
        while (current < rw.words.Count)
        {
            if (((beginWord + rw.words[current].Length) > width) || (rw.align[current] > 0))
            {
                rw.linesCount++;
                words = "";
                beginWord = 0;
                p++;
            }

            words += rw.words[current];
            beginWord += rw.words[current].Length;

            if (beginWord > rw.maxWidth)
                rw.maxWidth = beginWord;

            current++;
        } // while

        return rw;
    } // getRichWords

    /// <summary>
    /// Writes rich words into frame 0 with the same wrap rule as getRichWords, at width cols + dh
    /// and shifted by dx, dy. Each finished line is trimmed and padded out by changeRowStr, and
    /// colours are set per character at the running position. Every frame is cleared first unless
    /// doNotClear is true.
    /// </summary>
    public static void changeByRichWords(CS cs, RichWords rw, int dx = 0, int dy = 0, int dh = 0, bool doNotClear = false)
    {
        string line = "";
        int i;
        int j = 0;
        int p = 0;

        if (!doNotClear)
            Clear(cs);

        for (i = 0; i < rw.words.Count; i++)
        {
            if (((p + rw.words[i].Length) > (cs.cols + dh)) || (rw.align[i] > 0))
            {
                changeRowStr(cs, line.Trim(), 0, j + dy, false, dx);
                line = "";
                p = 0;
                j++;
            }

            line += rw.words[i];
            for (int s = p; s < p + rw.words[i].Length; s++)
                changeCharColor(cs, 0, j + dy, s + dx, rw.colors[i]);
            p += rw.words[i].Length;
        } // for
        changeRowStr(cs, line.Trim(), 0, j + dy, false, dx);
        // Rows below the last text line are blanked, so old text there does not remain.
        for (i = j + 1; i < cs.rows; i++)
            changeRowStr(cs, "", 0, i + dy, false, dx);
    } // changeByRichWords

    /// <summary>
    /// Wraps at the grid's own width and returns the line count computed by getRichWords.
    /// </summary>
    public static int changeByRichStr(CS cs, string str, Color defaultColor)
    {
        RichWords rw = getRichWords(str, cs.cols, defaultColor);
        changeByRichWords(cs, rw);
        return rw.linesCount;
    } // changeByRichStr

    /// <summary>
    /// Pads with spaces or truncates so the string is exactly cols long; padding is stored as code
    /// 0 by FillCharRowByStr, so the rest of the row is cleared. With cols 6, "abc" right-aligned
    /// becomes "   abc".
    /// </summary>
    public static void changeRowStr(CS cs, string str, int frame = 0, int row = 0, bool alignRight = false, int dx = 0)
    {
        if (str.Length == cs.cols)
            cs.FillCharRowByStr(frame, row, str, dx);
        else if (str.Length > cs.cols)
            cs.FillCharRowByStr(frame, row, str.Substring(0, cs.cols), dx);
        else
        {
            string plug = new string(' ', cs.cols - str.Length);
            if (alignRight)
                cs.FillCharRowByStr(frame, row, plug + str, dx);
            else
                cs.FillCharRowByStr(frame, row, str + plug, dx);
        }
    }

    public static void changeRowStrInAllFrames(CS cs, string str, int row = 0, bool alignRight = false, int dx = 0)
    {
        for (int frame = 0; frame < cs.frames; frame++)
            changeRowStr(cs, str, frame, row, alignRight, dx);
    } // changeRowStrInAllFrames

    /// <summary>
    /// Indices past a grid edge are ignored.
    /// </summary>
    public static void changeCharColor(CS cs, int frame, int row, int col, Color color)
    {
        if ((frame >= cs.frames) || (row >= cs.rows) || (col >= cs.cols))
            return;
        cs.colors[frame, row, col] = color;
    } // changeCharColor

    public static void changeRowColor(CS cs, int frame, int row, Color color)
    {
        if ((frame >= cs.frames) || (row >= cs.rows))
            return;
        for (int i = 0; i < cs.cols; i++)
            cs.colors[frame, row, i] = color;
    } // changeRowColor

    /// <summary>
    /// Resets codes, pattern and row flags in all frames; colours and heights are left unchanged.
    /// </summary>
    public static void Clear(CS cs)
    {
        for (int frame = 0; frame < cs.frames; frame++)
            for (int i = 0; i < cs.rows; i++)
            {
                cs.patternLineFlags[i] = false;
                for (int j = 0; j < cs.cols; j++)
                {
                    cs.codes[frame, i, j] = 0;
                    if (frame == 0)
                        cs.pattern[i, j] = 0;
                }
            }
    } //Clear

    /// <summary>
    /// Unlike FillCharRowByStr, stores spaces as code 32, sets pattern to 1 for every written cell
    /// in any frame, and leaves patternLineFlags unchanged.
    /// </summary>
    public static void WriteStr(CS cs, string str, int col, int row, int frame)
    {
        if ((frame >= cs.frames) || (row >= cs.rows) || (col >= cs.cols))
            return;
        for (int i = 0; i < str.Length; i++)
        {
            if (i + col >= cs.cols)
                break;
            cs.codes[frame, row, i + col] = str[i];
            cs.pattern[row, i + col] = 1;
        }
    } //WriteStr

    /// <summary>
    /// Writes str into row r of frame f starting at column dx, dropping characters past the last
    /// column. Codes 32 and below, including a trailing '\r' from CRLF text split on '\n', become 0
    /// and leave pattern untouched.
    /// </summary>
    public void FillCharRowByStr(int f, int r, string str, int dx = 0)
    {
        if ((f >= frames) || (r >= rows) || (str.Length == 0))
            return;
        int lc;

        for (int i = 0; i < str.Length; i++)
        {
            if (i + dx >= cols)
                break;
            lc = (int)str[i];
            if (lc <= 32)
                codes[f, r, i + dx] = 0;
            else
            {
                patternLineFlags[r] = true;
                codes[f, r, i + dx] = lc;
                // Max keeps pattern from dropping across frames: 'a' in frame 0 gives 1, and a
                // code above 128 at that cell in frame 1 raises it to 2.
                if (lc <= 128)
                    pattern[r, i + dx] = Mathf.Max(pattern[r, i + dx], 1);
                else
                    pattern[r, i + dx] = Mathf.Max(pattern[r, i + dx], 2);
            } // else
        }
    } //FillCharRowByStr

    /// <summary>
    /// Space-separated hex tokens map to columns in order; an empty token from a double space still
    /// takes a column and shifts the rest.
    /// </summary>
    public void FillColorRowByStr(int f, int r, string str)
    {
        if ((f >= frames) || (r >= rows) || (str.Length == 0))
            return;

        string[] words = str.Split(' ');
        string words2;
        for (int i = 0; i < words.Length; i++)
        {
            if (i >= cols)
                break;
            words2 = words[i].Trim();
            TextLight.SetColorByHEX(ref colors[f, r, i], ref words2);
        }
    } // FillColorRowByStr

    /// <summary>
    /// Milliseconds to seconds: "500 250" gives 0.5 and 0.25 and sum_t 0.75. Frames with no token
    /// keep their earlier time but are not counted in sum_t, and a non-integer token throws from
    /// int.Parse.
    /// </summary>
    public void FillTimeByStr(string str)
    {
        string[] ts = str.Trim().Split(' ');
        sum_t = 0;
        for (int i = 0; i < ts.Length; i++)
        {
            if (i >= frames)
                break;
            t[i] = int.Parse(ts[i]) / 1000.0f;
            sum_t += t[i];
        }
    } //FillTimeByStr

    /// <summary>
    /// Expects exactly "&lt;char&gt; &lt;hex&gt;" and recolours every cell in every frame whose
    /// code equals that character; any other shape is ignored.
    /// </summary>
    public void SetCharColorsByStr(string str)
    {
        string words2;
        string[] words = str.Trim().Split(' ');
        if (words[0].Length != 1 || words.Length != 2)
            return;

        for (int f = 0; f < frames; f++)
        {
            for (int r = 0; r < rows; r++)
            {
                for (int j = 0; j < cols; j++)
                {
                    if (codes[f, r, j] == words[0][0])
                    {
                        words2 = words[1].Trim();
                        TextLight.SetColorByHEX(ref colors[f, r, j], ref words2);
                    }
                }
            }
        }
    } //SetCharColorsByStr

    /// <summary>
    /// Frames cycle through the tokens: with tokens A B and 3 frames, frames 0, 1, 2 get A, B, A
    /// for every cell.
    /// </summary>
    public void SetColorsByStr(string str)
    {
        string[] words = str.Trim().Split(' ');
        if (words.Length == 0)
            return;
        for (int f = 0; f < frames; f++)
        {
            for (int r = 0; r < rows; r++)
                for (int j = 0; j < cols; j++)
                    TextLight.SetColorByHEX(ref colors[f, r, j], ref words[f % words.Length]);
        }
    } //SetColorsByStr

    /// <summary>
    /// Each call sets the light for one frame, built from the whole string.
    /// </summary>
    public void SetLightByStr(int f, string str)
    {
        string[] words = str.Trim().Split(' ');
        if (f >= frames || str.Length == 0 || words.Length == 0)
            return;
        if (!hasLight)
        {
            hasLight = true;
            lights = new TextLight[frames];
        }
        lights[f] = new TextLight(str);
    }

    /// <summary>
    /// Each character is one case-insensitive hex digit for a column; the first character outside
    /// 0-9/A-F ends the row. '8' gives -0.5 and 'F' gives -0.9375.
    /// </summary>
    public void FillHeightsByStr(int f, int r, string str)
    {
        if ((f >= frames) || (r >= rows) || (str.Length == 0))
            return;

        for (int i = 0; i < str.Length; i++)
        {
            if (i >= cols)
                break;
            string word = str.Substring(i, 1).ToUpper();
            int resCode = (int)word[0];
            if (resCode < 48 || resCode > 57 && resCode < 65 || resCode > 70)
                break;
            float hh = (float)int.Parse(word, System.Globalization.NumberStyles.HexNumber) / MAX_CHAT_HEIGHT;
            heights[f, r, i] = -hh;
        }
    } //FillHeightsByStr

    public void AddShader(string str)
    {
        shaders.Add(new TShader(in str));
    } // AddShader

    /// <summary>
    /// Expects "&lt;name&gt; &lt;milliseconds&gt;"; "next 1500" sets nextMultiCSName "next" and
    /// multiDuration 1.5. Any other word count only logs with the line number.
    /// </summary>
    public void SetupMulti(string str, int line)
    {
        string[] words = str.Trim().Split(' ');
        if (words.Length != 2)
        {
            Debug.Log("Wrong Multi params at line " + line.ToString() + "!");
            return;
        }
        nextMultiCSName = words[0];
        multiDuration = int.Parse(words[1]) / 1000.0f;
    }

    /// <summary>
    /// Six floats: r, a, p for the first component, then the second; the flag tells SaveToFile to
    /// write a %PeriodicX line.
    /// </summary>
    public void SetupPeriodixX(string str, int line)
    {
        string[] words = str.Trim().Split(' ');
        if (words.Length != 6)
        {
            Debug.Log("Wrong Periodic X params at line " + line.ToString() + "!");
            return;
        }
        periodicT.rx1 = Globals.StrToFloat(words[0]);
        periodicT.ax1 = Globals.StrToFloat(words[1]);
        periodicT.px1 = Globals.StrToFloat(words[2]);

        periodicT.rx2 = Globals.StrToFloat(words[3]);
        periodicT.ax2 = Globals.StrToFloat(words[4]);
        periodicT.px2 = Globals.StrToFloat(words[5]);

        periodicT.periodicXFlag = true;
    }

    public void SetupPeriodixY(string str, int line)
    {
        string[] words = str.Trim().Split(' ');
        if (words.Length != 6)
        {
            Debug.Log("Wrong Periodic Y params at line " + line.ToString() + "!");
            return;
        }
        periodicT.ry1 = Globals.StrToFloat(words[0]);
        periodicT.ay1 = Globals.StrToFloat(words[1]);
        periodicT.py1 = Globals.StrToFloat(words[2]);

        periodicT.ry2 = Globals.StrToFloat(words[3]);
        periodicT.ay2 = Globals.StrToFloat(words[4]);
        periodicT.py2 = Globals.StrToFloat(words[5]);

        periodicT.periodicYFlag = true;
    }


    /// <summary>
    /// This and the Y and Z setters share periodicAngleFlag, so once any is set SaveToFile writes
    /// all three angle lines.
    /// </summary>
    public void SetupPeriodixAngleX(string str, int line)
    {
        string[] words = str.Trim().Split(' ');
        if (words.Length != 3)
        {
            Debug.Log("Wrong Periodic Angle X params at line " + line.ToString() + "!");
            return;
        }
        periodicT.rax = Globals.StrToFloat(words[0]);
        periodicT.aax = Globals.StrToFloat(words[1]);
        periodicT.pax = Globals.StrToFloat(words[2]);

        periodicT.periodicAngleFlag = true;
    }

    public void SetupPeriodixAngleY(string str, int line)
    {
        string[] words = str.Trim().Split(' ');
        if (words.Length != 3)
        {
            Debug.Log("Wrong Periodic Angle Y params at line " + line.ToString() + "!");
            return;
        }
        periodicT.ray = Globals.StrToFloat(words[0]);
        periodicT.aay = Globals.StrToFloat(words[1]);
        periodicT.pay = Globals.StrToFloat(words[2]);

        periodicT.periodicAngleFlag = true;
    }

    public void SetupPeriodixAngleZ(string str, int line)
    {
        string[] words = str.Trim().Split(' ');
        if (words.Length != 3)
        {
            Debug.Log("Wrong Periodic Angle Z params at line " + line.ToString() + "!");
            return;
        }
        periodicT.raz = Globals.StrToFloat(words[0]);
        periodicT.aaz = Globals.StrToFloat(words[1]);
        periodicT.paz = Globals.StrToFloat(words[2]);

        periodicT.periodicAngleFlag = true;
    }

    /// <summary>
    /// Two or three floats; with two, z is reset to 0. SaveToFile writes only x and y.
    /// </summary>
    public void SetupAnchor(string str, int line)
    {
        string[] words = str.Trim().Split(' ');
        if (words.Length != 2 && words.Length != 3)
        {
            Debug.Log("Wrong Anchor params at line " + line.ToString() + "!");
            return;
        }
        periodicT.cx = Globals.StrToFloat(words[0]);
        periodicT.cy = Globals.StrToFloat(words[1]);
        if (words.Length == 3)
            periodicT.cz = Globals.StrToFloat(words[2]);
        else
            periodicT.cz = 0;
    }

    /// <summary>
    /// Shaders run in list order on this grid, so each one sees the changes of those before it.
    /// </summary>
    public void ApplyShaders()
    {
        for (int i = 0; i < shaders.Count; i++)
        {
            shaders[i].Apply(this);
        }
    } // ApplyShaders

    /// <summary>
    /// Parses the text format line by line with a small state machine. In state 0, blank and '#'
    /// lines are skipped, '+' starts a new grid, '$' starts a named copy, '%', '%%' and '%%%' open
    /// a chars, colours or heights section for the next frame, and '%Keyword' lines set properties.
    /// A section then consumes exactly rows lines before returning to state 0. Returns lcs, the
    /// grid targeted last (a header's grid or a local copy), or null on an error.
    /// </summary>
    public static CS CreateByString(string text)
    {
        string _line;
        string _trimmed;
        string[] words;
        int line_i = -1;
        int frame_i = -1;
        int frame_ii = -1;
        int frame_iii = -1;
        int frame_iv = -1;
        int frame_v = -1;
        CS cs = null;
        CS lcs = null;
        int state = 0;        // 0 - begin, 1 - chars, 2 - color, 3 - heights

        foreach (string line in text.Split('\n'))
        {
            _line = line.TrimStart();
            line_i++;
            if (state == 0)
            {
                if ((_line.Length == 0) || (_line[0] == '#'))   // comment
                    continue;

                // The copy takes the main grid's state at this point, so later lines edit only the
                // copy; its frame counters restart so its sections begin at frame 0.
                if (_line[0] == '$') // local
                {
                    lcs = cs.createLocal(_line.Substring(1).Trim().ToLower());
                    frame_i = -1;
                    frame_ii = -1;
                    frame_iii = -1;
                    frame_iv = -1;

                    continue;
                } // if local

                if (_line[0] == '+') // start definition
                {
                    // Header is "+ name cols rows frames"; the name word is read past but not
                    // stored.
                    words = _line.Substring(1).Trim().Split(' ');
                    if (words.Length != 4)
                    {
                        Debug.Log("Error parsing CS at line " + line_i + "!");
                        return null;
                    }
                    lcs = new CS(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3]));
                    cs = lcs;
                    frame_i = -1;
                    frame_ii = -1;
                    frame_iii = -1;
                    frame_iv = -1;
                    continue;
                } // if header

                _trimmed = _line.TrimEnd();
                words = _trimmed.Split(' ');

                if (_trimmed == "%")  // chars
                {
                    state = 1;
                    frame_v = -1;
                    // Each section kind has its own counter, so chars, colours and heights for a
                    // frame can come in any order; a counter already at or past frames logs and
                    // aborts.
                    if (frame_i++ >= lcs.frames)
                    {
                        Debug.Log("Wrong frame number at line " + line_i + "!");
                        return null;
                    }
                    continue;
                } // if1

                if (_trimmed == "%%")  // colors
                {
                    state = 2;
                    frame_v = -1;
                    if (frame_ii++ >= lcs.frames)
                    {
                        Debug.Log("Wrong frame number at line " + line_i + "!");
                        return null;
                    }
                    continue;
                } // if2

                if (_trimmed == "%%%")  // hights
                {
                    state = 3;
                    frame_v = -1;
                    if (frame_iii++ >= lcs.frames)
                    {
                        Debug.Log("Wrong frame number at line " + line_i + "!");
                        return null;
                    }
                    continue;
                } // if3

                // Keyword checks are case-insensitive on the first word, and Substring drops the
                // keyword's length so each setter sees only its arguments.
                if (words[0].ToLower() == "%time")
                    lcs.FillTimeByStr(_line.Substring(5));
                if (words[0].ToLower() == "%color")
                    lcs.SetColorsByStr(_line.Substring(6));
                if (words[0].ToLower() == "%charcolor")
                    lcs.SetCharColorsByStr(_line.Substring(10));
                if (words[0].ToLower() == "%light")
                {
                    if (frame_iv++ >= lcs.frames)
                    {
                        Debug.Log("Wrong frame number at line " + line_i + "!");
                        return null;
                    }
                    lcs.SetLightByStr(frame_iv, _line.Substring(6));
                }
                if (words[0].ToLower() == "%shader")
                    lcs.AddShader(_line.Substring(7));
                if (words[0].ToLower() == "%multi")
                    lcs.SetupMulti(_line.Substring(6), line_i);
                if (words[0].ToLower() == "%periodicx")
                    lcs.SetupPeriodixX(_line.Substring(10), line_i);
                if (words[0].ToLower() == "%periodicy")
                    lcs.SetupPeriodixY(_line.Substring(10), line_i);
                if (words[0].ToLower() == "%periodicanglex")
                    lcs.SetupPeriodixAngleX(_line.Substring(15), line_i);
                if (words[0].ToLower() == "%periodicangley")
                    lcs.SetupPeriodixAngleY(_line.Substring(15), line_i);
                if (words[0].ToLower() == "%periodicanglez")
                    lcs.SetupPeriodixAngleZ(_line.Substring(15), line_i);
                if (words[0].ToLower() == "%anchor")
                    lcs.SetupAnchor(_line.Substring(7), line_i);

                // The first word must match exactly, so "%LightNoSelf" never triggers the
                // "%lightno" check below.
                if (words[0].ToLower() == "%lightnoself" && _line.Substring(12).Trim().ToLower() == "true")
                    lcs.lightNoSelf = true;
                if (words[0].ToLower() == "%lightno" && _line.Substring(8).Trim().ToLower() == "true")
                    lcs.lightNo = true;
                if (words[0].ToLower() == "%dark" && _line.Substring(5).Trim().ToLower() == "true")
                    lcs.dark = true;
                if (words[0].ToLower() == "%widealphanum" && _line.Substring(13).Trim().ToLower() == "true")
                    lcs.wideAlphaNum = true;

            } // if state0

            else if (state == 1) // chars section
            {
                // frame_v was reset to -1 at the section marker, so the first row read is row 0.
                frame_v++;
                // The raw line is used, so leading spaces count as columns, and a line starting
                // with '#' here is a data row, not a comment.
                lcs.FillCharRowByStr(frame_i, frame_v, line);
                if (frame_v >= lcs.rows - 1)
                    state = 0;
            } // if1

            else if (state == 2) // color section
            {
                frame_v++;
                lcs.FillColorRowByStr(frame_ii, frame_v, line);
                if (frame_v >= lcs.rows - 1)
                    state = 0;
            } // if2

            else if (state == 3) // heights section
            {
                frame_v++;
                lcs.FillHeightsByStr(frame_iii, frame_v, line);
                if (frame_v >= lcs.rows - 1)
                    state = 0;
            } // if3
        } // foreach

        return lcs;
    } // CreateByString

    /// <summary>
    /// Builds a readable dump with Unity rich-text colour tags, covering pattern, each frame's
    /// codes, colours (r g b to two decimals) and heights, lights, times, flags, then each local
    /// through a recursive call.
    /// </summary>
    public string AsString()
    {
        int i, j, k;
        string res = "<color=yellow>COLS:</color> " + cols.ToString() + "<color=yellow>  ROWS:</color> " + rows.ToString() + "<color=yellow>  FRAMES:</color> "
            + frames.ToString() + "\n";

        res += "<color=yellow>PATTERN</color>\n";
        for (j = 0; j < rows; j++)
        {
            for (k = 0; k < cols; k++)
                res += pattern[j, k].ToString();
            res += "\n";
        }

        for (i = 0; i < frames; i++)
        {
            res += "<color=yellow>FRAME:</color> " + i.ToString() + "\n";
            for (j = 0; j < rows; j++)
            {
                for (k = 0; k < cols; k++)
                    res += ((char)codes[i, j, k]).ToString();
                res += "\n";
            }
        }

        for (i = 0; i < frames; i++)
        {
            res += "<color=yellow>COLOR FRAME:</color> " + i.ToString() + "\n";
            for (j = 0; j < rows; j++)
            {
                for (k = 0; k < cols; k++)
                    res += colors[i, j, k].r.ToString("N2") + "  " + colors[i, j, k].g.ToString("N2") + "  " + colors[i, j, k].b.ToString("N2")+ "  :  ";
                res += "\n";
            }
        }

        for (i = 0; i < frames; i++)
        {
            res += "<color=yellow>HEIGHTS FRAME:</color> " + i.ToString() + "\n";
            for (j = 0; j < rows; j++)
            {
                for (k = 0; k < cols; k++)
                    res += heights[i, j, k].ToString("N2") + "  ";
                res += "\n";
            }
        }

        if (hasLight)
        {
            for (i = 0; i < lights.Length; i++)
                res += "<color=yellow>LIGHT FRAME:</color> " + i.ToString() + "\n" + lights[i].AsString() + "\n";
        }

        res += "<color=yellow>TIMES:</color> ";
        for (i = 0; i < frames; i++)
            res += t[i].ToString("N3") + "   ";
        res += "\n";

        res += "<color=yellow>sum_t:</color> " + sum_t.ToString() + "\n";
        res += "<color=yellow>lightNoSelf:</color> " + lightNoSelf.ToString() + "\n";
        res += "<color=yellow>lightNo:</color> " + lightNo.ToString() + "\n";
        res += "<color=yellow>dark:</color> " + dark.ToString() + "\n";
        res += "<color=yellow>hasLight:</color> " + hasLight.ToString() + "\n";
        foreach (var l in locals.Keys)
        {
            res += "<color=yellow>##### LOCAL '</color>" + l + "<color=yellow>' #####</color>\n";
            res += locals[l].AsString();
        }

        return res;
    } // AsString

    /// <summary>
    /// Writes the format CreateByString reads: header, all char sections, all colour sections, all
    /// height sections, then times, anchor and periodic lines. Lights, shaders, multi, flags,
    /// locals and anchor z are not written.
    /// </summary>
    public void SaveToFile(string fileName, string csName)
    {
        StreamWriter writer = new StreamWriter(fileName);
        writer.WriteLine("###############");
        writer.WriteLine("+ " + csName + " " + cols.ToString() + " " + rows.ToString() + " " + frames.ToString());
        writer.WriteLine("###############");

        for (int f = 0; f < frames; f++)
        {
            writer.WriteLine("%");
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    // Empty cells (code 0) are written as spaces, which the reader turns back into
                    // 0.
                    if (codes[f, r, c] >= 32)
                        writer.Write((char)codes[f, r, c]);
                    else
                        writer.Write(" ");
                }
                writer.Write("\r\n");
            }
        }

        for (int f = 0; f < frames; f++)
        {
            writer.WriteLine("%%");
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    // Cells with no visible character get "-" so the colour row keeps one token
                    // per column.
                    if (codes[f, r, c] > 32)
                        writer.Write(Globals.Color2HEX(colors[f, r, c]));
                    else
                        writer.Write("-");
                    if (c < cols - 1)
                        writer.Write(" ");
                }
                writer.Write("\r\n");
            }
        }

        string chars = "0123456789ABCDEF";
        for (int f = 0; f < frames; f++)
        {
            writer.WriteLine("%%%");
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                    writer.Write(chars[Mathf.Clamp(Mathf.FloorToInt(-heights[f, r, c] * MAX_CHAT_HEIGHT), 0, 15)]);
                writer.Write("\r\n");
            }
        }

        writer.Write("%Time");
        for (int f = 0; f < frames; f++)
            writer.Write(" " + Mathf.FloorToInt(t[f] * 1000.0f).ToString());
        writer.Write("\r\n");

        writer.WriteLine("%Anchor " + Globals.FloatToStr(periodicT.cx) + " " + Globals.FloatToStr(periodicT.cy));

        if (periodicT.periodicAngleFlag)
        {
            writer.WriteLine("%PeriodicAngleX " + Globals.FloatToStr(periodicT.rax) + " " + Globals.FloatToStr(periodicT.aax) + " " + Globals.FloatToStr(periodicT.pax));
            writer.WriteLine("%PeriodicAngleY " + Globals.FloatToStr(periodicT.ray) + " " + Globals.FloatToStr(periodicT.aay) + " " + Globals.FloatToStr(periodicT.pay));
            writer.WriteLine("%PeriodicAngleZ " + Globals.FloatToStr(periodicT.raz) + " " + Globals.FloatToStr(periodicT.aaz) + " " + Globals.FloatToStr(periodicT.paz));
        }
        if (periodicT.periodicXFlag)
        {
            writer.WriteLine("%PeriodicX " + Globals.FloatToStr(periodicT.rx1) + " " + Globals.FloatToStr(periodicT.ax1) + " " + Globals.FloatToStr(periodicT.px1) + " " + 
                Globals.FloatToStr(periodicT.rx2) + " " + Globals.FloatToStr(periodicT.ax2) + " " + Globals.FloatToStr(periodicT.px2));
        }
        if (periodicT.periodicYFlag)
        {
            writer.WriteLine("%PeriodicY " + Globals.FloatToStr(periodicT.ry1) + " " + Globals.FloatToStr(periodicT.ay1) + " " + Globals.FloatToStr(periodicT.py1) + " " +
                Globals.FloatToStr(periodicT.ry2) + " " + Globals.FloatToStr(periodicT.ay2) + " " + Globals.FloatToStr(periodicT.py2));
        }

        writer.Close();
    } // SaveToFile
} // CS
