/*
 * Runs an interactive editor for sprites made of several frames. Each frame is a grid of
 * characters, and every cell also has a color and a height level that the editing keys keep within
 * 0–15. The user edits with a color palette, a cursor and a rectangular selection, and the frames
 * are laid out side by side with the current frame centred. Keyboard, arrow, character, click and
 * mouse-move handlers change the shared buffChr, buffColor, buffHeight and buffT lists, then call
 * SetupFieldLines or SetCursorPos to move the overlay sprites to match. ToString writes the whole
 * sprite as text, and that text serves as the undo snapshot, the clipboard content and the preview
 * source. RestoreFromString rebuilds the buffers from such text, and DrawScreen redraws everything
 * from the buffers on every call.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using System.Linq.Expressions;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine.Rendering;
using System.Text;

public class ScreenEditor : TextScreen {
    /// <summary>
    /// Palette source as 0–255 RGB triples; the constructor converts each entry into colorPalette
    /// at the same index. CalcColorPalettePos handles the entries in blocks of 15 and reorders the
    /// blocks for indexes 105–224 on screen, so for those blocks the order here is not the
    /// on-screen order.
    /// </summary>
    private List<(int, int, int)> tempColor = new List<(int, int, int)> { (255,  0,  85), (179,  0,  59), (131,  0,  43), ( 91,  0,  30), ( 54,  0,  18), (255, 79, 138), (179, 55,  96), (131, 41,  71), ( 91, 28,  49), (255, 124, 168), (179, 87, 118), (131, 64,  86), (255, 162, 193), (179, 114, 135), (255, 195, 215), (255,  0, 162), (178,  0, 113), (130,  0,  82), ( 89,  0,  56), ( 52,  0,  33), (255, 79, 191), (178, 55, 133), (130, 40,  97), ( 89, 27,  67), (255, 124, 207), (178, 87, 145), (130, 63, 106), (255, 162, 221), (178, 113, 154), (255, 195, 233), (255,  0, 255), (177,  0, 177), (129,  0, 129), ( 87,  0,  87), ( 50,  0,  50), (255, 79, 255), (177, 55, 177), (129, 40, 129), ( 87, 27,  87), (255, 124, 255), (177, 86, 177), (129, 63, 129), (255, 162, 255), (177, 113, 177), (255, 195, 255), (170,  0, 255), (119,  0, 179), ( 88,  0, 132), ( 61,  0,  92), ( 37,  0,  56), (196, 79, 255), (138, 56, 179), (102, 41, 132), ( 71, 28,  92), (211, 124, 255), (149, 88, 179), (110, 65, 132), (224, 162, 255), (158, 114, 179), (235, 195, 255), ( 98,  0, 255), ( 70,  0, 182), ( 52,  0, 136), ( 37,  0,  98), ( 24,  0,  63), (146, 79, 255), (105, 56, 182), ( 78, 42, 136), ( 56, 30,  98), (174, 124, 255), (124, 89, 182), ( 93, 67, 136), (198, 162, 255), (141, 116, 182), (218, 195, 255), (  0,  0, 255), (  0,  0, 187), (  0,  0, 145), (  0,  0, 109), (  0,  0,  76), ( 79, 79, 255), ( 58, 58, 187), ( 45, 45, 145), ( 34, 34, 109), (124, 124, 255), ( 91, 91, 187), ( 71, 71, 145), (162, 162, 255), (119, 119, 187), (195, 195, 255), (  0, 145, 255), (  0, 100, 176), (  0,  72, 128), (  0,  49,  86), (  0,  27,  48), ( 79, 179, 255), ( 55, 124, 176), ( 39,  90, 128), ( 26,  60,  86), (124, 198, 255), ( 86, 137, 176), ( 62,  99, 128), (162, 215, 255), (112, 149, 176), (195, 229, 255), (  0, 255, 255), ( 79, 255, 255), (124, 255, 255), (162, 255, 255), (195, 255, 255), (  0, 173, 173), ( 62, 173, 173), ( 97, 173, 173), (127, 173, 173), (  0, 121, 121), ( 53, 121, 121), ( 83, 121, 121), (  0,  78,  78), ( 44,  78,  78), (  0,  38,  38), (  0, 255, 170), ( 79, 255, 196), (124, 255, 211), (162, 255, 224), (195, 255, 235), (  0, 173, 115), ( 62, 173, 136), ( 98, 173, 148), (127, 173, 158), (  0, 122,  81), ( 53, 122,  99), ( 83, 122, 109), (  0,  79,  52), ( 44,  79,  67), (  0,  40,  26), (  0, 255,   0), ( 79, 255,  79), (124, 255, 124), (162, 255, 162), (195, 255, 195), (  0, 174,   0), ( 62, 174,  62), ( 98, 174,  98), (128, 174, 128), (  0, 124,   0), ( 54, 124,  54), ( 84, 124,  84), (  0,  81,   0), ( 46,  81,  46), (  0,  42,   0), (196, 255,   0), (214, 255,  79), (224, 255, 124), (233, 255, 162), (241, 255, 195), (131, 171,   0), (146, 171,  61), (154, 171,  97), (161, 171, 126), ( 91, 119,   0), (104, 119,  52), (110, 119,  81), ( 57,  75,   0), ( 67,  75,  42), ( 27,  35,   0), (255, 255,   0), (255, 255,  79), (255, 255, 124), (255, 255, 162), (255, 255, 195), (170, 170,   0), (170, 170,  61), (170, 170,  96), (170, 170, 125), (118, 118,   0), (118, 118,  51), (118, 118,  80), ( 73,  73,   0), ( 73,  73,  41), ( 33,  33,   0), (255, 170,   0), (255, 196,  79), (255, 211, 124), (255, 224, 162), (255, 235, 195), (173, 115,   0), (173, 136,  62), (173, 148,  98), (173, 157, 127), (122,  81,   0), (122,  99,  53), (122, 109,  83), ( 78,  52,   0), ( 78,  67,  44), ( 39,  26,   0), (255,  94,   0), (255, 144,  79), (255, 172, 124), (255, 196, 162), (255, 217, 195), (175,  64,   0), (175, 104,  63), (175, 127,  99), (175, 146, 129), (126,  46,   0), (126,  81,  54), (126, 100,  86), ( 83,  30,   0), ( 83,  60,  47), ( 45,  16,   0), (255,   0,   0), (255,  79,  79), (255, 124, 124), (255, 162, 162), (255, 195, 195), (180,   0,   0), (180,  64,  64), (180, 101, 101), (180, 132, 132), (133,   0,   0), (133,  57,  57), (133,  90,  90), ( 93,   0,   0), ( 93,  52,  52), ( 57,   0,   0), (  0,   0,   0), ( 25,  25,  25), ( 40,  40,  40), ( 70,  70,  70), ( 90,  90,  90), (115, 115, 115), (135, 135, 135), (175, 175, 175), (210, 210, 210), (255, 255, 255) };

    /// <summary>
    /// Converted palette colors; colorPalettePos holds, at the same index, the swatch position in
    /// screen cell units that DrawScreen, ClickScreen and the Ctrl+arrow navigation all use.
    /// </summary>
    public Color[] colorPalette;
    public Vector2[] colorPalettePos;

    private Color cursorColor;
    private Color heightCursorColor;
    private Color frameLineColor;
    private Color selectionColor;
    private Color frameNumColor;
    private Color tColor;
    private Color paramColor;
    public Texture2D cursorTex;
    public Texture2D frameLineTex;
    public Texture2D selectionTex;
    public Texture2D heightTex;
    public GameObjectSprite cursorCurColorGOS;
    public GameObjectSprite cursorGOS;
    public GameObjectSprite hLineTopGOS;
    public GameObjectSprite hLineBottomGOS;
    public GameObjectSprite selectionGOS;
    public GameObjectSprite heightGOS;

    public List<GameObjectSprite> vLinesGOS = new List<GameObjectSprite>();
    public List<GameObjectSprite> colorCursorGOS = new List<GameObjectSprite>();

    /// <summary>
    /// Small offsets added to overlay sprite positions in SetupFieldLines, SetCursorPos and the
    /// selection placement.
    /// </summary>
    public float corX_ = 0.05f;
    public float corY_ = 0.05f;

    /// <summary>
    /// Frame size in cells and number of frames; every buffer must match these, so they change only
    /// together with the buffers (CreateBuffs, AddFrame, DeleteCurFrame, RestoreFromString, the
    /// Left Alt resize).
    /// </summary>
    public int frameWidth = 10;
    public int frameHeight = 10;
    public int framesCount = 5;
    /// <summary>
    /// Index of the frame being edited, kept within 0..framesCount-1 by the handlers that change
    /// it.
    /// </summary>
    public int curFrame = 2;
    /// <summary>
    /// Computed by SetupFieldLines: cell (x, y) of the current frame is drawn at screen column
    /// frameLeft + x and row frameTop - y, so larger y in the buffer means lower on screen.
    /// </summary>
    public int frameLeft;
    public int frameTop;
    /// <summary>
    /// Cursor cell in the current frame; the handlers clamp it to the frame so that buffer lookups
    /// by cursorX and cursorY stay in range.
    /// </summary>
    public int cursorX;
    public int cursorY;
    /// <summary>
    /// Passed to RenderChr for frame characters and flipped by clicking the option at row 4.
    /// </summary>
    public bool useWide = false;
    /// <summary>
    /// Vertical shift of the frame strip, changed by F1 and F2 and added to frameTop.
    /// </summary>
    public int D_TOP;

    public float frameLineWidth;

    /// <summary>
    /// Palette index used when typing or pressing Enter; SetColorCursorPos and SetCurColorStr must
    /// follow each change so that the box and the label match.
    /// </summary>
    public int curColorID;
    /// <summary>
    /// Labels shown by DrawScreen: the hex of the current palette color and of the color under the
    /// cursor, each drawn in its own color.
    /// </summary>
    public string curColorStr = "000000";
    public Color curColorStrColor = Color.white;
    public string curUnderColorStr = "000000";
    public Color curUnderColorStrColor = Color.white;

    // буфферы
    public List<List<List<char>>> buffChr = new List<List<List<char>>>();
    /// <summary>
    /// Together with buffChr, these are parallel buffers indexed [frame][row][column]. All of them,
    /// and buffT, must keep the same frame count and the same frameHeight × frameWidth shape,
    /// because handlers index them together. A '\0' in buffChr marks an empty cell, which
    /// DrawScreen skips.
    /// </summary>
    public List<List<List<Color>>> buffColor = new List<List<List<Color>>>();
    /// <summary>
    /// Height levels per cell; they are written out as a single hex digit, so the editing keys
    /// clamp them to 0..15.
    /// </summary>
    public List<List<List<int>>> buffHeight = new List<List<List<int>>>();
    /// <summary>
    /// Per-frame time value, 100 for new frames. The Tab edit line changes it and accepts only
    /// positive integers.
    /// </summary>
    public List<int> buffT = new List<int>();
    /// <summary>
    /// Selection state: selX/selY is the anchor cell, and selW/selH are signed inclusive extents
    /// from the anchor to the cursor. For example, an anchor of 2 with the cursor at 0 gives selW =
    /// 0 - 2 - 1 = -3, which covers columns 0..2; users take Mathf.Min of cursor and anchor for the
    /// corner and Mathf.Abs for the size.
    /// </summary>
    public bool isSelection;
    public int selX;
    public int selY;
    public int selW;
    public int selH;

    /// <summary>
    /// Internal copy buffer in BuffToString's text format, filled by Ctrl+C/Ctrl+X and read by
    /// Ctrl+V. F5/F6 use the system clipboard instead.
    /// </summary>
    public string clipboard = "";

    /// <summary>
    /// Undo history of ToString snapshots. unDoBufferID is the position for the next undo, and
    /// wasAddToUdDo records whether the last operation was a new snapshot, which MakeUnDo checks
    /// before it steps back.
    /// </summary>
    public List<string> unDoBuffer = new List<string>();
    public int unDoBufferID = 0;
    public bool wasAddToUdDo;

    public string spriteName = "TestSprite";

    /// <summary>
    /// Rotation angles in degrees applied to every drawn frame cell while the right mouse button is
    /// dragged; they reset to zero on release.
    /// </summary>
    public float ax;
    public float ay;
    public float az;

    /// <summary>
    /// Builds the palette, creates every overlay sprite, registers each one in gameObjectSprites,
    /// allocates the buffers and creates the frame-time edit line. The palette and its positions
    /// must exist first, because SetCurColorCursorPos and SetColorCursorPos read colorPalettePos.
    /// </summary>
    public ScreenEditor() : base(5) {
        colorPalette = new Color[tempColor.Count];
        colorPalettePos = new Vector2[tempColor.Count];
        for (int i = 0; i < tempColor.Count; i++) {
            float r = ((float) tempColor[i].Item1)/255;
            float gr = ((float) tempColor[i].Item2)/255;
            float b = ((float) tempColor[i].Item3)/255;
            // Each channel is raised to a power that grows with this weighted brightness d. For a
            // grey of 128: every channel is 0.502, d = 0.502, the exponent is 2.2 + 0.753 = 2.953,
            // and each channel becomes about 0.131. White keeps 1.0 because 1 to any power is 1.
            float d = r * 0.3f + gr * 0.5f + b * 0.2f;
            r = Mathf.Pow(r, 2.2f + d * 1.5f);
            gr = Mathf.Pow(gr, 2.2f + d * 1.5f);
            b = Mathf.Pow(b, 2.2f + d * 1.5f);
            colorPalette[i] = new Color(r, gr, b);
        }
        // Has to run before the SetCurColorCursorPos and SetColorCursorPos calls below, which
        // index colorPalettePos.
        CalcColorPalettePos();
        cursorColor = Globals.HEX2Color("444444");
        frameLineColor = Globals.HEX2Color("333333");
        selectionColor = Globals.HEX2Color("222222");
        frameNumColor = Globals.HEX2Color("555555");
        tColor = Globals.HEX2Color("08083B");
        paramColor = Globals.HEX2Color("444444");
        heightCursorColor = Globals.HEX2Color("ffffff");
        cursorTex = Globals.CreateColorTexture(cursorColor);
        frameLineTex = Globals.CreateColorTexture(frameLineColor);
        selectionTex = Globals.CreateColorTexture(selectionColor);
        heightTex = Globals.CreateColorTexture(heightCursorColor);
        // The cursor sprite covers exactly one character cell; SetCursorPos moves it onto the
        // cursor cell.
        cursorGOS = new GameObjectSprite(Globals.CreatePixelSpriteWH(cursorTex, Globals.CHAR_WIDTH/ Globals.PIXEL_WIDTH, Globals.CHAR_HEIGHT / Globals.PIXEL_HEIGHT));
        cursorGOS.SetPos(10, 10, 0);
        cursorGOS.HideTemp();
        gameObjectSprites.Add(cursorGOS);
        // The height bar is 0.2 of a cell wide and 1/15 of a cell tall. SetCursorPos scales it by
        // the cell's height, so a level of 15 fills a whole cell height.
        heightGOS = new GameObjectSprite(Globals.CreatePixelSpriteWH(heightTex, 0.2f * Globals.CHAR_WIDTH / Globals.PIXEL_WIDTH, Globals.CHAR_HEIGHT / Globals.PIXEL_HEIGHT/15));
        heightGOS.SetPos(10, 10, -1);
        heightGOS.HideTemp();
        gameObjectSprites.Add(heightGOS);
        selectionGOS = new GameObjectSprite(Globals.CreatePixelSpriteWH(selectionTex, Globals.CHAR_WIDTH / Globals.PIXEL_WIDTH, Globals.CHAR_HEIGHT / Globals.PIXEL_HEIGHT));
        selectionGOS.SetPos(0, 0, 0);
        selectionGOS.Hide();
        gameObjectSprites.Add(selectionGOS);
        cursorCurColorGOS = new GameObjectSprite(Globals.CreatePixelSpriteWH(selectionTex, Globals.CHAR_WIDTH / Globals.PIXEL_WIDTH, Globals.CHAR_HEIGHT / Globals.PIXEL_HEIGHT));
        cursorCurColorGOS.SetPos(10, 10, 0);
        cursorCurColorGOS.HideTemp();
        gameObjectSprites.Add(cursorCurColorGOS);
        SetCurColorCursorPos(16);

        // Line thickness is 0.07 of a character height and is shared by the frame borders and the
        // palette box.
        frameLineWidth = 0.07f * Globals.CHAR_HEIGHT / Globals.PIXEL_HEIGHT;
        hLineTopGOS = new GameObjectSprite(Globals.CreatePixelSpriteWH(frameLineTex, Globals.CHAR_WIDTH / Globals.PIXEL_WIDTH, frameLineWidth ));
        hLineTopGOS.SetPos(48, 20, 0);
        hLineTopGOS.HideTemp();
        gameObjectSprites.Add(hLineTopGOS);
        hLineBottomGOS = new GameObjectSprite(Globals.CreatePixelSpriteWH(frameLineTex, Globals.CHAR_WIDTH / Globals.PIXEL_WIDTH, frameLineWidth));
        hLineBottomGOS.SetPos(48, 10, 0);
        hLineBottomGOS.HideTemp();
        gameObjectSprites.Add(hLineBottomGOS);
        GameObjectSprite g;
        // A fixed pool of vertical border sprites, two per frame. AddFrame refuses to go past 47
        // frames, so at most 94 of these 96 are shown.
        for (int i=0; i < 96; i++) {
            g = new GameObjectSprite(Globals.CreatePixelSpriteWH(frameLineTex, frameLineWidth, Globals.CHAR_HEIGHT / Globals.PIXEL_HEIGHT));
            g.SetPos(i, 15, 0);
            g.Hide();
            vLinesGOS.Add(g);
            gameObjectSprites.Add(g);
        }

        // Four bars (left, right, bottom, top) form the box around the selected swatch. These
        // start positions are replaced at once by SetColorCursorPos.
        g = new GameObjectSprite(Globals.CreatePixelSpriteWH(frameLineTex, frameLineWidth*1.5f, 1.1f*Globals.CHAR_HEIGHT / Globals.PIXEL_HEIGHT));
        g.SetPos(20 - 0.1f, 12.5f, 0);
        g.HideTemp();
        colorCursorGOS.Add(g);
        gameObjectSprites.Add(g);
        g = new GameObjectSprite(Globals.CreatePixelSpriteWH(frameLineTex, frameLineWidth * 1.5f, 1.1f * Globals.CHAR_HEIGHT / Globals.PIXEL_HEIGHT));
        g.SetPos(20 + 1.1f, 12.5f, 0);
        g.HideTemp();
        colorCursorGOS.Add(g);
        gameObjectSprites.Add(g);
        g = new GameObjectSprite(Globals.CreatePixelSpriteWH(frameLineTex, 1.2f * Globals.CHAR_WIDTH / Globals.PIXEL_WIDTH, frameLineWidth * 1.5f ));
        g.SetPos(20+0.5f, 12 - 0.1f, 0);
        g.HideTemp();
        colorCursorGOS.Add(g);
        gameObjectSprites.Add(g);
        g = new GameObjectSprite(Globals.CreatePixelSpriteWH(frameLineTex, 1.2f * Globals.CHAR_WIDTH / Globals.PIXEL_WIDTH, frameLineWidth * 1.5f));
        g.SetPos(20 + 0.5f, 12 + 1.1f, 0);
        g.HideTemp();
        colorCursorGOS.Add(g);
        gameObjectSprites.Add(g);

        SetColorCursorPos(curColorID);


        // CreateBuffs appends frames rather than replacing them, so it fills the lists correctly
        // only while they are empty, as here.
        CreateBuffs();

        // The edit line reports through OnEditLineExit; the Tab key opens it with id 0 for the
        // current frame's time.
        modalEditLine = new EditLine(this, OnEditLineExit, 6);

    }
    /// <summary>
    /// Places the four box bars around swatch cid: the side bars 0.6 left and right of its centre,
    /// the top and bottom bars 0.5 above and below. cid must be a valid palette index.
    /// </summary>
    public void SetColorCursorPos(int cid) {
        float cx = colorPalettePos[cid].x;
        float cy = colorPalettePos[cid].y;
        colorCursorGOS[0].SetPos(cx - 0.6f, cy + 0.03f, -1f);
        colorCursorGOS[1].SetPos(cx + 0.6f, cy + 0.03f, -1f);
        colorCursorGOS[2].SetPos(cx, cy - 0.5f + 0.03f, -1f);
        colorCursorGOS[3].SetPos(cx, cy + 0.5f + 0.03f, -1f);
    }
    /// <summary>
    /// Moves the small marker that shows which palette entry is closest to the color under the
    /// cursor; SetCurUnderColorStr calls it after its nearest-color search.
    /// </summary>
    public void SetCurColorCursorPos(int cid) {
        float cx = colorPalettePos[cid].x;
        float cy = colorPalettePos[cid].y;
        cursorCurColorGOS.SetPos(cx, cy + 0.03f, 1f);
    }
    public void SetCurColorStr() {
        curColorStr = Globals.Color2HEX(colorPalette[curColorID]);
        curColorStrColor = colorPalette[curColorID];
        // Pure black is shown as the word Black in grey instead of in its own color.
        if (curColorStr == "000000") {
            curColorStr = "Black";
            curColorStrColor = Color.grey;
        }
    }
    /// <summary>
    /// Reads the cell under the cursor, so cursorX, cursorY and curFrame must already be inside the
    /// buffers.
    /// </summary>
    public void SetCurUnderColorStr() {
        curUnderColorStrColor = buffColor[curFrame][cursorY][cursorX];
        curUnderColorStr = Globals.Color2HEX (curUnderColorStrColor);
        // An empty cell is also reported as Black, whatever color is stored in it.
        if (curUnderColorStr == "000000" || buffChr[curFrame][cursorY][cursorX] == 0) {
            curUnderColorStr = "Black";
            curUnderColorStrColor = Color.grey;
        }
        // Linear search for the palette entry with the smallest Globals.rho value against the cell
        // color; on ties the lower index wins. It runs for empty cells too, so the marker still
        // follows their stored color.
        int minID = 0;
        float rho;
        float minRho = 100000;
        Color c = buffColor[curFrame][cursorY][cursorX];
        for (int i = 0; i < colorPalette.Length; i++) {
            rho = Globals.rho(c, colorPalette[i]);
            if (rho < minRho) {
                minRho = rho;
                minID = i;
            }
        }
        SetCurColorCursorPos(minID);

    }
    /// <summary>
    /// Appends framesCount blank frames: every cell '\0', white, height 0, with a time of 100.
    /// </summary>
    public void CreateBuffs() {
        for (int f = 0; f < framesCount; f++) {
            buffChr.Add(new List<List<char>>());
            buffColor.Add(new List<List<Color>>());
            buffHeight.Add(new List<List<int>>());
            buffT.Add(100);
            for (int y = 0; y < frameHeight; y++) {
                buffChr[f].Add(new List<char>());
                buffColor[f].Add(new List<Color>());
                buffHeight[f].Add(new List<int>());
                for (int x = 0; x < frameWidth; x++) {
                    buffChr[f][y].Add('\0');
                    buffColor[f][y].Add(Color.white);
                    buffHeight[f][y].Add(0);
                }
            }
        }
    }
    /// <summary>
    /// Computes the on-screen swatch position for every palette index. Each index is first mapped
    /// to a layout slot pid; pid / 15 is a layout row and pid % 15 the slot in it. The 15 slots
    /// form columns (cat) of 5, 4, 3, 2 and 1. Even rows stack these columns downward from y = 4,
    /// starting at the left. Odd rows mirror them, stacked upward from y = 0 and starting at the
    /// right, so each pair of rows interlocks into one block. Blocks are 7.75 units apart, and each
    /// unit is 1.3 screen cells.
    /// </summary>
    public void CalcColorPalettePos() {
        float x, y;
        int pid = 0;
        int row, col;
        int cat;
        for (int kid = 0; kid < colorPalette.Length; kid++) {
            // Indexes below 105 keep their own slot.
            if (kid < 105) {
                pid = kid;
            }
            else if (kid >= 225) {
                pid = kid + 5;
            }
            else {
                // For indexes 105–224 the slot inside each group of 15 is reordered by this table.
                // For example, index 106 (row 7, position 1) goes to slot 5, giving pid 110.
                row = kid / 15;
                col = kid % 15;
                switch (col) {
                    case 0: pid = 0;  break;
                    case 1: pid = 5;  break;
                    case 2: pid = 9;  break;
                    case 3: pid = 12; break;
                    case 4: pid = 14; break;
                    case 5: pid = 1;  break;
                    case 6: pid = 6;  break;
                    case 7: pid = 10; break;
                    case 8: pid = 13; break;
                    case 9: pid = 2;  break;
                    case 10:pid = 7;  break;
                    case 11:pid = 11; break;
                    case 12:pid = 3;  break;
                    case 13:pid = 8;  break;
                    case 14:pid = 4;  break;
                }
                pid = pid + (row * 15);
            }
            // Column class by slot: 0–4 → 0, 5–8 → 1, 9–11 → 2, 12–13 → 3, 14 → 4, which gives
            // columns of 5, 4, 3, 2 and 1 swatches.
            row = pid / 15;
            col = pid % 15;
            if (col < 5) {
                cat = 0;
            } else if (col < 9) {
                cat = 1;
            }
            else if (col < 12) {
                cat = 2;
            }
            else if (col < 14) {
                cat = 3;
            }
            else {
                cat = 4;
            }
            // Even rows: x = (row / 2) * 7.75 + cat, using integer row / 2 so that rows 2k and
            // 2k+1 share one block base. For pid 0: x = 0 and y = 4 - 0 = 4, which gives a final
            // position of (0.3, 4.05).
            if (row % 2 == 0) {
                x = row / 2 * 7.75f + cat;
                y = 4 - (col % (5 - cat));
                // Column class 1 needs its own rule because col % 4 would not start at 0 for slot
                // 5. Slot 5 gets y = 4, and slots 6, 7 and 8 use col % 5 to get 3, 2 and 1.
                if (cat == 1) {
                    if (col == 5) {
                        y = 4;
                    } else {
                        y = 4 - (col % (5 - (cat - 1)));
                    }
                }
            }
            else {
                x = row / 2 * 7.75f + (7 - 1.01f) - cat;
                y = 4 - (col % (5 - cat)) - cat + 0.01f;
                if (cat == 1) {
                    if (col == 5) {
                        y = 3;
                    }
                    else {
                        y = 3 - (col % (5 - (cat - 1)))- (cat - 1);
                    }
                }
            }
            // Scales x by 1.3 per unit; ClickScreen's 1.3-wide hit box and the Ctrl+arrow step
            // limits are based on this spacing.
            colorPalettePos[kid] = new Vector2(0.3f + x * 1.3f, y + 0.05f);
        }
    }
    /// <summary>
    /// Shows two border sprites per frame and hides the rest, recomputes frameLeft and frameTop,
    /// and places the borders so that the current frame sits at frameLeft and every other frame is
    /// offset by (frameWidth + 1) columns per index. Call it after any change to frame count, frame
    /// size, curFrame or D_TOP.
    /// </summary>
    public void SetupFieldLines() {
        for (int i=0; i<vLinesGOS.Count; i++) {
            if (i < framesCount*2) {
                vLinesGOS[i].Show();
            }
            else {
                vLinesGOS[i].Hide();
            }
        }
        // With the integer division, width 10 gives frameLeft = (96 - 10) / 2 = 43, and height 10
        // with D_TOP 0 gives frameTop = 30 - 15 / 2 = 30 - 7 = 23.
        frameLeft = (96 - frameWidth) / 2;
        frameTop = 30 - (25 - frameHeight) / 2 + D_TOP;
        // The horizontal lines are centred over the whole strip and scaled to its total width.
        // With 5 frames, curFrame 2 and width 10, the centre is (2.5 - 2) * 11 + 43 - 1 = 47.5 and
        // the scale is 11 * 5 + 0.4 = 55.4 cell widths.
        hLineTopGOS.SetPos((0.5f*framesCount - curFrame) * (frameWidth + 1) + frameLeft-1 + corX_, frameTop + 0.5f + corX_, 3);
        hLineBottomGOS.SetPos((0.5f * framesCount - curFrame)*(frameWidth + 1)+frameLeft-1 + corX_, frameTop-frameHeight+0.5f + corX_, 3);
        hLineTopGOS.SetScale((frameWidth + 1) * framesCount + 0.4f, 1, 1);
        hLineBottomGOS.SetScale((frameWidth + 1) * framesCount + 0.4f, 1, 1);
        for (int i = 0; i < framesCount; i++) {
            // The left and right borders of frame i are at its first column - 0.5 and at its last
            // column + 0.5. The one-column gap in the (frameWidth + 1) spacing puts the borders of
            // neighbouring frames in the empty column between them.
            vLinesGOS[i*2].SetPos((i - curFrame)*(frameWidth+1)+frameLeft-0.5f + corY_, frameTop-0.5f* frameHeight + 0.5f + corY_, 3);
            vLinesGOS[i*2+1].SetPos((i - curFrame)*(frameWidth+1)+frameLeft+ frameWidth - 0.5f + corY_, frameTop-0.5f * frameHeight + 0.5f + corY_, 3);
            vLinesGOS[i*2].SetScale(1, frameHeight+0.25f, 1);
            vLinesGOS[i*2+1].SetScale(1, frameHeight+0.25f, 1);
        }
    }
    /// <summary>
    /// Moves the cursor sprite to the cursor cell, resizes the height bar to that cell's level and
    /// refreshes the under-cursor color label and marker, so it must follow every cursor or cell
    /// change that should appear on screen.
    /// </summary>
    public void SetCursorPos() {
        cursorGOS.SetPos(frameLeft + cursorX + corX_, frameTop - cursorY + corY_, 2);
        float h = buffHeight[curFrame][cursorY][cursorX];
        // The bar is scaled by h in y, and its centre is raised by h/30, half of its h/15 extent.
        // A level of 15, for example, raises it by 0.5.
        heightGOS.SetPos(frameLeft + cursorX + corX_ - 0.5f, frameTop - cursorY + corY_ - 0.5f + 0.5f * h/15, -9);
        heightGOS.SetScale(1, h, 1);
        SetCurUnderColorStr();
    }
    /// <summary>
    /// Fills the selected rectangle of the current frame with fillChar and resets its heights to 0;
    /// colors are left as they are. When moveCursor is set, the cursor goes to the rectangle's
    /// top-left corner. Typing with a selection uses this to fill the area with the typed
    /// character.
    /// </summary>
    public void EraseSelection(bool moveCursor = false, char fillChar = '\0') {
        if (!isSelection) return;
        int x0 = Mathf.Min(cursorX, selX);
        int y0 = Mathf.Min(cursorY, selY);
        for (int y=0; y< Mathf.Abs(selH); y++) {
            for (int x=0; x< Mathf.Abs(selW); x++) {
                buffChr[curFrame][y0 + y][x0 + x] = fillChar;
                buffHeight[curFrame][y0 + y][x0 + x] = 0;
            }
        }
        if (moveCursor) {
            cursorX = x0;
            cursorY = y0;
            SetCursorPos();
        }
    }
    /// <summary>
    /// Paints every cell of the selection with the current palette color and leaves characters and
    /// heights unchanged.
    /// </summary>
    public void ColorizeSelection() {
        if (!isSelection) return;
        int x0 = Mathf.Min(cursorX, selX);
        int y0 = Mathf.Min(cursorY, selY);
        for (int y = 0; y < Mathf.Abs(selH); y++) {
            for (int x = 0; x < Mathf.Abs(selW); x++) {
                buffColor[curFrame][y0 + y][x0 + x] = colorPalette[curColorID];
            }
        }
    }
    /// <summary>
    /// Raises or lowers the height of every selected cell by one and clamps the result to 0..15.
    /// </summary>
    public void HeightSelection(int dir) {
        if (!isSelection) return;
        int x0 = Mathf.Min(cursorX, selX);
        int y0 = Mathf.Min(cursorY, selY);
        for (int y = 0; y < Mathf.Abs(selH); y++) {
            for (int x = 0; x < Mathf.Abs(selW); x++) {
                if (dir > 0) {
                    if ((++buffHeight[curFrame][y0 + y][x0 + x]) > 15) {
                        buffHeight[curFrame][y0 + y][x0 + x] = 15;
                    }
                }
                else {
                    if ((--buffHeight[curFrame][y0 + y][x0 + x]) < 0) {
                        buffHeight[curFrame][y0 + y][x0 + x] = 0;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Writes a rectangle of frame f as text in three blocks: the character rows, a "%%\t" line,
    /// rows of space-separated hex colors, a "%%%\t" line, and rows of single hex height digits.
    /// StringToBuff reads this layout back. The caller must keep the rectangle inside the frame,
    /// because no bounds are checked here.
    /// </summary>
    public string BuffToString(int f, int left, int top, int cols, int rows) {
        string outstr = "";
        char c;
        for (int y=0; y< rows; y++) {
            for (int x=0; x<cols; x++) {
                c = buffChr[f][top + y][left + x];
                // Characters below 33 (control characters and space) are written as a space;
                // StringToBuff turns them back into '\0'.
                if (c < 33) outstr += " ";
                else outstr += c.ToString();
            }
            outstr += "\n";
        }
        outstr += "%%\t\n";
        for (int y = 0; y < rows; y++) {
            for (int x = 0; x < cols; x++) {
                outstr += Globals.Color2HEX(buffColor[f][top + y][left + x]) + ((x < cols - 1) ? " " : "");
            }
            outstr += "\n";
        }
        outstr += "%%%\t\n";
        for (int y = 0; y < rows; y++) {
            for (int x = 0; x < cols; x++) {
                // Only the first hex digit is written, which is the whole value for heights 0..15.
                outstr += buffHeight[f][top + y][left + x].ToString("X")[0];
            }
            outstr += "\n";
        }
        return outstr;
    }
    /// <summary>
    /// Writes text in BuffToString's format into frame f with its top-left corner at (left, top).
    /// Marker lines switch between the character, color and height sections and restart the row
    /// count at the top.
    /// </summary>
    public void StringToBuff(string s, int f, int left, int top) {
        string[] lines = s.Split("\n");
        int mode = 0;
        int ypos = 0;
        for (int i=0; i<lines.Length; i++) {
            // The "%%%\t" marker fails this first test because its third character is '%', so it
            // reaches the second test.
            if ((lines[i].Length >= 3) && (lines[i][0] == '%') && (lines[i][1] == '%') && (lines[i][2] == '\t')) {
                mode = 1;
                ypos = 0;
            }
            else if ((lines[i].Length >= 4) && (lines[i][0] == '%') && (lines[i][1] == '%') && (lines[i][2] == '%') && (lines[i][3] == '\t')) {
                mode = 2;
                ypos = 0;
            }
            else {
                switch (mode) {
                    case 0:
                        for (int k = 0; k < lines[i].Length; k++) {
                            // Cells past the frame's right or bottom edge are dropped. For
                            // example, a 4-wide clip pasted at column 8 of a 10-wide frame writes
                            // only 2 columns.
                            if (left + k < frameWidth && top + ypos < frameHeight) {
                                buffChr[f][top + ypos][left + k] = (lines[i][k] < 33) ? '\0' : lines[i][k];
                            }
                        }
                        break;
                    case 1:
                        string[] cols = lines[i].Split(" ");
                        for (int x=0; x<cols.Length; x++) {
                            // Only 6-character tokens are applied as colors; any other token
                            // leaves that cell's color unchanged.
                            if (left + x < frameWidth && top + ypos < frameHeight && cols[x].Length == 6) {
                                buffColor[f][top + ypos][left + x] = Globals.HEX2Color(cols[x]);
                            }
                        }
                        break;
                    case 2:
                        for (int x = 0; x < lines[i].Length; x++) {
                            if (left + x < frameWidth && top + ypos < frameHeight) {
                                // Each character is read as one hex digit; int.Parse throws on a
                                // character that is not hex.
                                buffHeight[f][top + ypos][left + x] = int.Parse(lines[i].Substring(x, 1), System.Globalization.NumberStyles.HexNumber);
                            }
                        }
                        break;
                }
                // Every line that is not a marker moves down a row, blank lines included.
                ypos++;
            }
        }
    }
    /// <summary>
    /// Copies the selected rectangle into the internal clipboard; without a selection it does
    /// nothing.
    /// </summary>
    public void CopySelection() {
        if (!isSelection) return;
        clipboard = BuffToString(curFrame,
            Mathf.Min(cursorX, selX),
            Mathf.Min(cursorY, selY),
            Mathf.Abs(selW),
            Mathf.Abs(selH));
    }
    /// <summary>
    /// Pastes at the cursor as the top-left corner, with or without a selection, and leaves the
    /// selection as it is.
    /// </summary>
    public void PasteSelection() {
        StringToBuff(clipboard, curFrame, cursorX, cursorY);
    }
    /// <summary>
    /// Like CopySelection, then clears the characters and heights of the selection; colors stay.
    /// </summary>
    public void CutSelection() {
        if (!isSelection) return;
        clipboard = BuffToString(curFrame,
            Mathf.Min(cursorX, selX),
            Mathf.Min(cursorY, selY),
            Mathf.Abs(selW),
            Mathf.Abs(selH));
        EraseSelection();
    }
    /// <summary>
    /// Anchors the selection at (0, 0) and moves the cursor to the bottom-right cell. For a 10-wide
    /// frame, selW = 9 - 0 + 1 = 10.
    /// </summary>
    public void SelectAll() {
        isSelection = true;
        selectionGOS.Show();
        cursorX = frameWidth - 1;
        cursorY = frameHeight - 1;
        SetCursorPos();
        selX = 0;
        selY = 0;
        selW = cursorX - selX + ((cursorX >= selX) ? 1 : -1);
        selH = cursorY - selY + ((cursorY >= selY) ? 1 : -1);
        // The selection sprite is scaled to the rectangle's size and centred on it; the ±0.5 term
        // shifts from cell centre to cell edge, depending on which side of the anchor the cursor
        // lies.
        selectionGOS.SetScale(Mathf.Abs(selW), Mathf.Abs(selH), 1);
        selectionGOS.SetPos(
            (frameLeft + ((selW) * 0.5f + selX)) - ((cursorX >= selX) ? 0.5f : -0.5f) + corX_,
            (frameTop - ((selH) * 0.5f + selY)) + ((cursorY >= selY) ? 0.5f : -0.5f) + corY_,
            3
        );
    }
    /// <summary>
    /// Inserts a blank frame at curFrame. The old current frame and the ones after it move one
    /// index right, so the new blank frame becomes current. It refuses to go past 47 frames, which
    /// keeps enough vertical border sprites in the pool.
    /// </summary>
    public void AddFrame() {
        if (framesCount > 46) return;
        buffChr.Insert(curFrame, new List<List<char>>());
        buffColor.Insert(curFrame, new List<List<Color>>());
        buffHeight.Insert(curFrame, new List<List<int>>());
        buffT.Insert(curFrame, 100);
        for (int y = 0; y < frameHeight; y++) {
            buffChr[curFrame].Add(new List<char>());
            buffColor[curFrame].Add(new List<Color>());
            buffHeight[curFrame].Add(new List<int>());
            for (int x = 0; x < frameWidth; x++) {
                buffChr[curFrame][y].Add('\0');
                buffColor[curFrame][y].Add(Color.white);
                buffHeight[curFrame][y].Add(0);
            }
        }
        isSelection = false;
        selectionGOS.Hide();
        framesCount++;
        SetupFieldLines();
        SetCursorPos();
        SetColorCursorPos(curColorID);
        SetCurColorStr();
    }
        /// <summary>
        /// Removes the current frame from all four lists, but never the last remaining frame.
        /// </summary>
        public void DeleteCurFrame() {
        if (framesCount < 2) return;
        buffChr.RemoveAt(curFrame);
        buffColor.RemoveAt(curFrame);
        buffHeight.RemoveAt(curFrame);
        buffT.RemoveAt(curFrame);
        framesCount--;
        // When the last frame was deleted, the current index moves back onto the new last frame.
        if (curFrame >= framesCount) curFrame = framesCount - 1;
        isSelection = false;
        selectionGOS.Hide();
        SetupFieldLines();
        SetCursorPos();
        SetColorCursorPos(curColorID);
        SetCurColorStr();
    }
    /// <summary>
    /// Swaps the current frame with its neighbour in direction dir (a positive dir moves it right)
    /// and lets curFrame follow it. Only list entries are swapped, so each frame's grids move
    /// whole. At either end it returns without a swap, but the selection has already been cleared.
    /// </summary>
    public void MoveCurFrame(int dir) {
        isSelection = false;
        selectionGOS.Hide();
        List<List<char>> tempBuffChr;
        List<List<Color>> tempBuffColor;
        List<List<int>> tempBuffHeight;
        int tempT;
        if (dir > 0) { 
            if (curFrame == framesCount - 1) return;
            tempBuffChr = buffChr[curFrame + 1];
            tempBuffColor = buffColor[curFrame + 1];
            tempBuffHeight = buffHeight[curFrame + 1];
            tempT = buffT[curFrame + 1];
            buffChr[curFrame + 1] = buffChr[curFrame];
            buffColor[curFrame + 1] = buffColor[curFrame];
            buffHeight[curFrame + 1] = buffHeight[curFrame];
            buffT[curFrame + 1] = buffT[curFrame];
            buffChr[curFrame] = tempBuffChr;
            buffColor[curFrame] = tempBuffColor;
            buffHeight[curFrame] = tempBuffHeight;
            buffT[curFrame] = tempT;
            curFrame++;
        }
        else {
            if (curFrame == 0) return;
            tempBuffChr = buffChr[curFrame - 1];
            tempBuffColor = buffColor[curFrame - 1];
            tempBuffHeight = buffHeight[curFrame - 1];
            tempT = buffT[curFrame - 1];
            buffChr[curFrame - 1] = buffChr[curFrame];
            buffColor[curFrame - 1] = buffColor[curFrame];
            buffHeight[curFrame - 1] = buffHeight[curFrame];
            buffT[curFrame - 1] = buffT[curFrame];
            buffChr[curFrame] = tempBuffChr;
            buffColor[curFrame] = tempBuffColor;
            buffHeight[curFrame] = tempBuffHeight;
            buffT[curFrame] = tempT;
            curFrame--;
        }
        SetupFieldLines();

    }
    /// <summary>
    /// Serialises the whole sprite: a header with spriteName, width, height and frame count, then
    /// the character grids of all frames (each after a "%" line), then all color grids ("%%"), then
    /// all height grids ("%%%"), and finally one "%Time" line with each frame's time. Undo, the
    /// system clipboard, the preview and the RTF export all use this text.
    /// </summary>
    public override string ToString() {
        StringBuilder csChr = new StringBuilder();
        StringBuilder csCol = new StringBuilder();
        StringBuilder csHei = new StringBuilder();
        StringBuilder csT = new StringBuilder();
        csT.Append("%Time");
        for (int f=0; f<framesCount; f++) {
            csChr.Append("%\n");
            csCol.Append("%%\n");
            csHei.Append("%%%\n");
            csT.Append(String.Concat(" ", buffT[f]));
            for (int y = 0; y < frameHeight; y++) {
                for (int x = 0; x < frameWidth; x++) {
                    char c = buffChr[f][y][x];
                    if (c < 33) csChr.Append(" ");
                    else csChr.Append(c);
                    csCol.Append(Globals.Color2HEX(buffColor[f][y][x]));
                    if (x < frameWidth - 1) csCol.Append(" ");
                    csHei.Append(buffHeight[f][y][x].ToString("X")[0]);
                }
                csChr.Append('\n');
                csCol.Append('\n');
                csHei.Append('\n');
            }
        }
        StringBuilder cs = new StringBuilder();
        cs.Append("####################\n+ ").Append(spriteName).Append(" ").Append(frameWidth).Append(" ").Append(frameHeight).Append(" ").Append(framesCount).Append("\n####################\n");
        cs.Append(csChr).Append(csCol).Append(csHei).Append(csT);
        return cs.ToString();
    }
    /// <summary>
    /// Rebuilds all buffers and frame sizes from text that CS.CreateByString accepts. When that
    /// returns null, nothing is changed.
    /// </summary>
    public void RestoreFromString(string s) {
        CS cs = CS.CreateByString(s);
        if (cs == null) return;
        buffChr.Clear();
        buffColor.Clear();
        buffHeight.Clear();
        buffT.Clear();
        framesCount = cs.frames;
        frameWidth = cs.cols;
        frameHeight = cs.rows;
        for (int f = 0; f < framesCount; f++) {
            buffChr.Add(new List<List<char>>());
            buffColor.Add(new List<List<Color>>());
            buffHeight.Add(new List<List<int>>());
            // Times are multiplied by 1000 and rounded; a t of 0.1 becomes 100.
            buffT.Add(Mathf.RoundToInt(cs.t[f] *1000));
            for (int y = 0; y < frameHeight; y++) {
                buffChr[f].Add(new List<char>());
                buffColor[f].Add(new List<Color>());
                buffHeight[f].Add(new List<int>());
                for (int x = 0; x < frameWidth; x++) {
                    buffChr[f][y].Add((char)cs.codes[f,y,x]);
                    buffColor[f][y].Add(cs.colors[f, y, x]);
                    buffHeight[f][y].Add(Mathf.Abs(Mathf.RoundToInt(cs.heights[f, y, x] * CS.MAX_CHAT_HEIGHT)));
                }
            }
        }
        // The cursor and curFrame are clamped, because the restored sprite may be smaller than the
        // one it replaces.
        cursorX = Mathf.Min(cursorX, frameWidth - 1);
        cursorY = Mathf.Min(cursorY, frameHeight - 1);
        curFrame = Mathf.Min(curFrame, framesCount - 1);
        SetupFieldLines();
        SetCursorPos();
    }
    public void CopySpriteToClipboard() {
        GUIUtility.systemCopyBuffer = ToString();
    }
    /// <summary>
    /// A snapshot is taken first so that the paste can be undone; one is added even when the
    /// clipboard text is rejected and the buffers stay unchanged.
    /// </summary>
    public void CreateSpriteByClipboard() {
        AddToUnDoBuffer();
        RestoreFromString(GUIUtility.systemCopyBuffer);
    }
    /// <summary>
    /// Drops any redo entries after unDoBufferID, appends the current state and points unDoBufferID
    /// past the end. Callers run it before changing anything, so each entry holds the state from
    /// before its edit.
    /// </summary>
    public void AddToUnDoBuffer() {
        if (unDoBufferID < unDoBuffer.Count) {
            unDoBuffer.RemoveRange(unDoBufferID, unDoBuffer.Count - unDoBufferID);
        }
        unDoBuffer.Add(ToString());
        wasAddToUdDo = true;
        unDoBufferID = unDoBuffer.Count;
    }
    /// <summary>
    /// Example with history [S0] and ID 1 after one edit that produced state E: the check below
    /// appends E (history [S0, E], ID 2) and steps ID back to 1, then S0 is restored and ID becomes
    /// 0. A later MakeReDo restores E and sets ID to 1.
    /// </summary>
    public void MakeUnDo() {
        if (unDoBufferID <= 0) return;
        // The current state is saved only when it is newer than every snapshot, so that redo can
        // come back to it.
        if (unDoBufferID == unDoBuffer.Count && wasAddToUdDo) {
            AddToUnDoBuffer();
            unDoBufferID--;
        }
        wasAddToUdDo = false;
        RestoreFromString(unDoBuffer[unDoBufferID-1]);
        unDoBufferID--;
    }

    /// <summary>
    /// Restores the snapshot after the current position; it stops once unDoBufferID reaches the
    /// last entry, because that entry is the state redo returns to.
    /// </summary>
    public void MakeReDo() {
        if (unDoBufferID >= unDoBuffer.Count-1) return;
        RestoreFromString(unDoBuffer[unDoBufferID + 1]);
        wasAddToUdDo = false;
        unDoBufferID++;
        if (unDoBufferID > unDoBuffer.Count) {
            unDoBufferID = unDoBuffer.Count;
        }
    }

    public bool showOffFlag;
    public Sprite showSprite;
    /// <summary>
    /// Builds a preview Sprite from the current text at the current frame position and hides every
    /// editing overlay. DrawScreen then draws only the preview until a click, a Ctrl key, an arrow
    /// key or any handled key press other than M calls StopShowOff.
    /// </summary>
    public void RunShowOff() {
        showOffFlag = true;
        CS cs = CS.CreateByString(ToString());
        showSprite = new Sprite(cs, frameLeft, frameTop, 0, true);
        showSprite.rotated = true;
        isSelection = false;
        selectionGOS.Hide();
        cursorGOS.Hide();
        heightGOS.Hide();
        cursorCurColorGOS.Hide();
        hLineTopGOS.Hide();
        hLineBottomGOS.Hide();
        foreach (var item in colorCursorGOS) {
            item.Hide();
        }
        foreach (var item in vLinesGOS) {
            item.Hide();
        }
    }
    /// <summary>
    /// Shows the overlays again; SetupFieldLines brings back the right number of vertical borders,
    /// and the selection stays hidden.
    /// </summary>
    public void StopShowOff() {
        showOffFlag = false;
        cursorGOS.Show();
        heightGOS.Show();
        cursorCurColorGOS.Show();
        hLineTopGOS.Show();
        hLineBottomGOS.Show();
        foreach (var item in colorCursorGOS) {
            item.Show();
        }
        SetupFieldLines();
    }
    /// <summary>
    /// Draws either the preview alone or, otherwise, the palette, the status labels at columns 79
    /// and beyond, every frame with its index and time, and the option indicators on row 4.
    /// </summary>
    public override void DrawScreen(float t, float dt) {
        if (showOffFlag) {
            showSprite.Draw(t);
            return;
        }
        for (int i = 0; i < colorPalettePos.Length; i++) {
            Globals.RenderChr(127, colorPalettePos[i].x, colorPalettePos[i].y, -0.1f, colorPalette[i]);
        }
        Globals.RenderString(curColorStr, 79, 0, -1.05f, curColorStrColor);
        Globals.RenderString(curUnderColorStr, 79, 2, -1.05f, curUnderColorStrColor);
        Globals.RenderString(framesCount.ToString(), 86, 0, -1.05f, paramColor);
        // Separators and following numbers shift one or two columns depending on whether the
        // number before them has one or two digits.
        Globals.RenderChr(44, 86 + ((framesCount < 10) ? 1 : 2), 0, -1.05f, paramColor * 0.3f);
        Globals.RenderString(frameWidth.ToString(), 89, 0, -1.05f, paramColor);
        Globals.RenderChr(120, 89 + ((frameWidth < 10) ? 1 : 2), 0, -1.05f, paramColor * 0.3f);
        Globals.RenderString(frameHeight.ToString(), 90 + ((frameWidth < 10) ? 1 : 2), 0, -1.05f, paramColor);
        Globals.RenderString(curFrame.ToString(), 86, 2, -1.05f, paramColor);
        Globals.RenderChr(44, 86 + ((curFrame < 10) ? 1 : 2), 2, -1.05f, paramColor * 0.3f);
        Globals.RenderString(cursorX.ToString(), 89, 2, -1.05f, paramColor);
        Globals.RenderChr(44, 89 + ((cursorX < 10) ? 1 : 2), 2, -1.05f, paramColor * 0.3f);
        Globals.RenderString(cursorY.ToString(), 90 + ((cursorX < 10) ? 1 : 2), 2, -1.05f, paramColor);
        // Sixteen slots show the height scale; only the slot matching the cursor cell's level
        // shows its hex digit.
        for (int i = 0; i < 16; i++) {
            if (buffHeight[curFrame][cursorY][cursorX] == i) {
                Globals.RenderChr(i.ToString("X")[0], 79 + i, 1, 0, paramColor);
            } else {
                Globals.RenderChr(45, 79 + i, 1, 0, paramColor * 0.3f);
            }
        }
        Vector3 v;
        for (int i = 0; i < framesCount; i++) {
            // Cells are rotated by ax, ay and az around the centre of their own frame, at depth 0,
            // so during a drag every frame turns in place.
            float ccx = 0.5f * frameWidth + (i - curFrame)*(frameWidth + 1)+frameLeft;
            float ccy = frameTop - 0.5f * frameHeight;
            float ccz = 0;
            for (int y = 0; y < frameHeight; y++) {
                for (int x = 0; x < frameWidth; x++) {
                    if (buffChr[i][y][x] > '\0') {
                        float a = (i - curFrame)*(frameWidth + 1) + frameLeft + x;
                        float b = frameTop - y;
                        // Depth is 0.35 per height level, so a level of 15 lifts a cell by 5.25;
                        // it is passed negated as the z argument.
                        float d = (float)0.35f * buffHeight[i][y][x];
                        v = new Vector3(a - ccx, b - ccy , d - ccz);
                        v = Quaternion.Euler(ax, ay, az) * v;
                        a = v.x + ccx;
                        b = v.y + ccy;
                        d = v.z + ccz;
                        Globals.RenderChr(buffChr[i][y][x], a, b, -d, buffColor[i][y][x], useWide);
                    }
                }
            }
            Globals.RenderString(i.ToString(), (i - curFrame) * (frameWidth + 1) + frameLeft, frameTop - frameHeight, 0, frameNumColor);
            // While the edit line is open, the current frame's time label is left out, so only the
            // field being edited is drawn there.
            if (!modalEditLine.enabled || (modalEditLine.enabled && (i != curFrame))) {
                Globals.RenderString(buffT[i].ToString(), (i - curFrame) * (frameWidth + 1) + frameLeft, frameTop - frameHeight - 1, 0, tColor);
            }
        }

        Globals.RenderChr(87, 79, 4, 0, paramColor);
        Globals.RenderChr(58, 80, 4, 0, paramColor*0.08f);
        Globals.RenderChr(40, 81, 4, 0, paramColor * 0.24f);
        if (useWide) 
            Globals.RenderChr(42, 82, 4, 0, paramColor * 1.3f);
        Globals.RenderChr(41, 83, 4, 0, paramColor * 0.24f);

        Globals.RenderChr(71, 85, 4, 0, paramColor);
        Globals.RenderChr(58, 86, 4, 0, paramColor * 0.08f);
        Globals.RenderChr(40, 87, 4, 0, paramColor * 0.24f);
        if (Globals.fontGlowAmount == 1) 
            Globals.RenderChr(42, 88, 4, 0, paramColor * 1.5f);
        Globals.RenderChr(41, 89, 4, 0, paramColor * 0.24f);

        Globals.RenderChr(40, 90, 4, 0, paramColor * 0.24f);
        if (Globals.fontGlowAmount == 2)
            Globals.RenderChr(42, 91, 4, 0, paramColor * 1.5f);
        Globals.RenderChr(41, 92, 4, 0, paramColor * 0.24f);

        Globals.RenderChr(40, 93, 4, 0, paramColor * 0.24f);
        if (Globals.fontGlowAmount == 3)
            Globals.RenderChr(42, 94, 4, 0, paramColor * 1.5f);
        Globals.RenderChr(41, 95, 4, 0, paramColor * 0.24f);
    }
    /// <summary>
    /// A click during the preview only ends the preview. Otherwise it is tested against the palette
    /// swatches, the current frame and the row 4 option buttons.
    /// </summary>
    public override void ClickScreen(float x, float y) {
        if (showOffFlag) {
            StopShowOff();
            return;
        }
        for (int i=0; i<colorPalettePos.Length; i++) {
            // Click y is compared one row lower (y - 1) than the drawn positions, and each swatch
            // is 1.3 wide, which is its spacing.
            if (x >= colorPalettePos[i].x && x < colorPalettePos[i].x + 1.3f
                && y - 1 <= colorPalettePos[i].y && y - 1 > colorPalettePos[i].y - 1) {
                curColorID = i;
                SetColorCursorPos(curColorID);
                SetCurColorStr();
            }
        }
        // Example: with frameLeft 43 and frameTop 23, a click at (45.2, 22.5) selects cell x = 2,
        // y = floor(23 - 22.5 + 1) = 1.
        if (x >= frameLeft && x < frameLeft + frameWidth && y - 1 <= frameTop && y - 1 > frameTop - frameHeight) {
            cursorX = Mathf.FloorToInt(x - frameLeft);
            cursorY = Mathf.FloorToInt(frameTop - y + 1);
            SetCursorPos();
            isSelection = false;
            selectionGOS.Hide();
        }
        if (x >= 81 && x < 84 && y > 4 && y <= 5) {
            useWide = !useWide;
        }
        // The glow level changes only when a different level is clicked, and each change calls
        // Globals.chrRender.ResetPools.
        if (x >= 87 && x < 90 && y > 4 && y <= 5 && Globals.fontGlowAmount != 1) {
            Globals.fontGlowAmount = 1;
            Globals.chrRender.ResetPools();
        }
        if (x >= 90 && x < 93 && y > 4 && y <= 5 && Globals.fontGlowAmount != 2) {
            Globals.fontGlowAmount = 2;
            Globals.chrRender.ResetPools();
        }
        if (x >= 93 && x < 96 && y > 4 && y <= 5 && Globals.fontGlowAmount != 3) {
            Globals.fontGlowAmount = 3;
            Globals.chrRender.ResetPools();
        }
    }
    public float mx;
    public float my;

    public bool mouseRightPressed = false;

    /// <summary>
    /// Pressing the right button records the drag origin; releasing it resets the editor rotation
    /// and the preview's rotation to zero.
    /// </summary>
    public override void ClickRightScreen(float x, float y, bool down) {
        if (down) {
            mouseRightPressed = true;
            mx = x;
            my = y;
        } else {
            mouseRightPressed = false;
            ax = 0;
            ay = 0;
            az = 0;
            if (showSprite != null && showSprite.enabled) {
                showSprite.ax = 0;
                showSprite.ay = 0;
            }
        }
    }
    public override void MouseMoveScreen(float x, float y) {
        if (mouseRightPressed) {
            // Horizontal drag turns around y at 7 degrees per cell and vertical drag around x at
            // 14 degrees per cell; the preview gets the negated angles.
            ay = (x - mx) * 7;
            ax = -(y - my) * 14;
            if (showSprite != null && showSprite.enabled) {
                showSprite.ax = -ax;
                showSprite.ay = -ay;
            }
        }
    }
    /// <summary>
    /// Input within 0.1 s of embargoTime is ignored, and input during the preview only ends it.
    /// </summary>
    public override void onCharacterInputScreen(char ch) {
        if ((Globals.frameStartTime - embargoTime) < 0.1f) return;
        if (showOffFlag) {
            StopShowOff();
            return;
        }
        // Control characters are ignored, while space is stored as typed. With a selection, the
        // whole area is filled with the character and the cursor goes to its top-left corner.
        // Without one, the character and the current color go into the cursor cell and the cursor
        // advances, stopping at the last column.
        if (ch < 32) return;
        AddToUnDoBuffer();
        if (isSelection) {
            EraseSelection(true, ch);
            isSelection = false;
            selectionGOS.Hide();
        } else {
            buffChr[curFrame][cursorY][cursorX] = ch;
            buffColor[curFrame][cursorY][cursorX] = colorPalette[curColorID];
            if (++cursorX >= frameWidth) {
                cursorX = frameWidth - 1;
            }
        }
        SetCursorPos();
    }
    /// <summary>
    /// Each key is checked separately, so several held keys can all act in one call.
    /// </summary>
    public override void KeyPressScreen() {
        // Holding M keeps the preview running during other handled key presses.
        if (showOffFlag && !Keyboard.current[Key.M].isPressed) {
            StopShowOff();
            return;
        }
        if (Keyboard.current[Key.End].isPressed) {
            cursorX = frameWidth - 1;
            SetCursorPos();
            isSelection = false;
            selectionGOS.Hide();
        }
        if (Keyboard.current[Key.Home].isPressed) {
            cursorX = 0;
            SetCursorPos();
            isSelection = false;
            selectionGOS.Hide();
        }
        // Enter paints the selection, or the cursor cell, with the current color.
        if (Keyboard.current[Key.Enter].isPressed) {
            AddToUnDoBuffer();
            if (isSelection) {
                ColorizeSelection();
            } else {
                buffColor[curFrame][cursorY][cursorX] = colorPalette[curColorID];
            }
            SetCurUnderColorStr();
        }
        // Delete clears the cursor cell and then the selection's characters and heights, and
        // always clears the selection.
        if (Keyboard.current[Key.Delete].isPressed) {
            AddToUnDoBuffer();
            buffChr[curFrame][cursorY][cursorX] = '\0';
            SetCurUnderColorStr();
            if (isSelection) {
                EraseSelection();
            }
            isSelection = false;
            selectionGOS.Hide();
        }
        // Backspace with a selection clears it and moves the cursor to its corner; without one it
        // clears the cursor cell and steps left, stopping at column 0.
        if (Keyboard.current[Key.Backspace].isPressed) {
            AddToUnDoBuffer();
            if (isSelection) {
                EraseSelection(true);
                isSelection = false;
                selectionGOS.Hide();
            } else {
                buffChr[curFrame][cursorY][cursorX] = '\0';
                if (--cursorX<0) {
                    cursorX = 0;
                }
                SetCursorPos();
            }
        }
        // Page Up and Page Down change the current frame, clamped to the existing frames, and move
        // the strip so the new frame is centred.
        if (Keyboard.current[Key.PageUp].isPressed) {
            if (++curFrame >= framesCount) curFrame = framesCount-1;
            SetupFieldLines();
            isSelection = false;
            selectionGOS.Hide();
        }
        if (Keyboard.current[Key.PageDown].isPressed) {
            if (--curFrame < 0) curFrame = 0;
            SetupFieldLines();
            isSelection = false;
            selectionGOS.Hide();
        }
        // Opens the time editor on the current frame's time row with id 0, which OnEditLineExit
        // uses to know what to store.
        if (Keyboard.current[Key.Tab].isPressed) {
            modalEditLine.Open(frameLeft, frameTop - frameHeight - 1, -9, buffT[curFrame].ToString(),true,0);
        }
        if (Keyboard.current[Key.F5].isPressed) {
            CopySpriteToClipboard();
        }
        if (Keyboard.current[Key.F6].isPressed) {
            CreateSpriteByClipboard();
        }
        if (Keyboard.current[Key.F7].isPressed) {
            // Exports the current frame by building a CS from this editor's own text.
            RtfSpriteExporter.SaveCSasRTF(CS.CreateByString(ToString()), curFrame);
        }
        if (Keyboard.current[Key.RightShift].isPressed) {
            RunShowOff();
        }
        if (Keyboard.current[Key.F1].isPressed) {
            D_TOP--;
            SetupFieldLines();
            SetCursorPos();
        }
        if (Keyboard.current[Key.F2].isPressed) {
            D_TOP++;
            SetupFieldLines();
            SetCursorPos();
        }
        if (Keyboard.current[Key.Escape].isPressed) {
            Globals.ChangeToScreen(2);
        }
    }
    /// <summary>
    /// Ctrl shortcuts: clipboard operations, select all, frame insert, delete and move, picking a
    /// color from the cell, row jumps, and undo/redo. The editing cases take a snapshot first.
    /// </summary>
    public override void CtrlPressScreen(Key key) {
        if (showOffFlag) {
            StopShowOff();
            return;
        }
        switch (key) {
            case Key.C: CopySelection(); break;
            case Key.V: {
                    AddToUnDoBuffer();
                    PasteSelection();
                    break;
                }
            case Key.X: {
                    AddToUnDoBuffer();
                    CutSelection();
                    break;
                }
            case Key.A: SelectAll(); break;
            case Key.Insert: {
                AddToUnDoBuffer();
                AddFrame();
                break;
                }
            case Key.Delete: {
                    AddToUnDoBuffer();
                    DeleteCurFrame();
                    break;
                }
            case Key.PageUp: {
                    AddToUnDoBuffer();
                    MoveCurFrame(1);
                    break;
                }
            case Key.PageDown: {
                    AddToUnDoBuffer();
                    MoveCurFrame(-1);
                    break;
                }
            // Ctrl+Enter makes the palette entry with the smallest Globals.rho value against the
            // cursor cell's color the current color.
            case Key.Enter: {
                    int minID = 0;
                    float rho;
                    float minRho = 100000;
                    Color c = buffColor[curFrame][cursorY][cursorX];
                    for (int i = 0; i < colorPalette.Length; i++) {
                        rho = Globals.rho(c, colorPalette[i]);
                        if (rho < minRho) {
                            minRho = rho;
                            minID = i;
                        }
                    }
                    curColorID = minID;
                    SetColorCursorPos(curColorID);
                    SetCurColorStr();
                    break;
                }
            // Ctrl+Home and Ctrl+End jump to the first and last row.
            case Key.Home: 
                cursorY = 0; 
                SetCursorPos();
                isSelection = false;
                selectionGOS.Hide();
                break;
            case Key.End:
                cursorY = frameHeight-1;
                SetCursorPos();
                isSelection = false;
                selectionGOS.Hide();
                break;
            case Key.Z: MakeUnDo(); break;
            case Key.Y: MakeReDo(); break;
        }
    }
    /// <summary>
    /// dir values are 0 = up, 1 = down, 2 = left, 3 = right. With Left Ctrl the arrows move the
    /// palette selection, with Left Alt they resize the frames, with Right Alt they change heights,
    /// and otherwise they move the cursor.
    /// </summary>
    public override void ArrowPressScreen(int dir) {
        if (showOffFlag) {
            StopShowOff();
            return;
        }
        if (Keyboard.current[Key.LeftCtrl].isPressed) {
            float lcx = colorPalettePos[curColorID].x;
            float lcy = colorPalettePos[curColorID].y;
            switch (dir) {
                case 3:
                    for (int i = 0; i < colorPalettePos.Length; i++) {
                        // A neighbour must be on the same palette row (y within 0.1) and 0.5 to
                        // just under 2.6 screen units away, so one missing position can be
                        // crossed. The first match in index order wins, which need not be the
                        // nearest swatch.
                        if (Mathf.Abs(colorPalettePos[i].y - lcy) < 0.1f && (colorPalettePos[i].x - lcx) > 0.5f && (colorPalettePos[i].x - lcx) < (1.3f * 2f - 0.001f)) {
                            curColorID = i;
                            SetColorCursorPos(curColorID);
                            SetCurColorStr();
                            break;
                        }
                    }
                    break;
                case 2:
                    for (int i = 0; i < colorPalettePos.Length; i++) {
                        if (Mathf.Abs(colorPalettePos[i].y - lcy) < 0.1f && (lcx - colorPalettePos[i].x) > 0.5f && (lcx - colorPalettePos[i].x) < (1.3f * 2f - 0.001f)) {
                            curColorID = i;
                            SetColorCursorPos(curColorID);
                            SetCurColorStr();
                            break;
                        }
                    }
                    break;
                case 0:
                    for (int i = 0; i < colorPalettePos.Length; i++) {
                        if (Mathf.Abs(colorPalettePos[i].x - lcx) < 0.1f && (colorPalettePos[i].y - lcy) > 0.5f && (colorPalettePos[i].y - lcy) < (2f - 0.001f)) {
                            curColorID = i;
                            SetColorCursorPos(curColorID);
                            SetCurColorStr();
                            break;
                        }
                    }
                    break;
                case 1:
                    for (int i = 0; i < colorPalettePos.Length; i++) {
                        if (Mathf.Abs(colorPalettePos[i].x - lcx) < 0.1f && (lcy - colorPalettePos[i].y) > 0.5f && (lcy - colorPalettePos[i].y) < (2f - 0.001f)) {
                            curColorID = i;
                            SetColorCursorPos(curColorID);
                            SetCurColorStr();
                            break;
                        }
                    }
                    break;
            }
            return;
        }
        // Resizing changes every frame at once by adding or removing the last column or row; width
        // stays within 1..96 and height within 1..23.
        if  (Keyboard.current[Key.LeftAlt].isPressed) {
            AddToUnDoBuffer();
            switch (dir) {
                case 3: {
                        if (frameWidth < 96) {
                            for (int f=0; f<framesCount; f++) {
                                for (int y=0; y<frameHeight; y++) {
                                    buffChr[f][y].Add('\0');
                                    buffColor[f][y].Add(Color.white);
                                    buffHeight[f][y].Add(0);
                                }
                            }
                            frameWidth++;
                            SetupFieldLines();
                            SetCursorPos();
                        }
                        break;
                    }
                case 2: {
                        if (frameWidth > 1) {
                            for (int f = 0; f < framesCount; f++) {
                                for (int y = 0; y < frameHeight; y++) {
                                    buffChr[f][y].RemoveAt(frameWidth - 1);
                                    buffColor[f][y].RemoveAt(frameWidth - 1);
                                    buffHeight[f][y].RemoveAt(frameWidth - 1);
                                }
                            }
                            frameWidth--;
                            // Shrinking clamps the cursor into the smaller frame and drops the
                            // selection, which could otherwise reach past the edge.
                            if (cursorX >= frameWidth) cursorX = frameWidth - 1;
                            isSelection = false;
                            selectionGOS.Hide();
                            SetupFieldLines();
                            SetCursorPos();
                        }
                        break;
                    }
                case 0: {
                        if (frameHeight < 23) {
                            for (int f = 0; f < framesCount; f++) {
                                buffChr[f].Add(new List<char>());
                                buffColor[f].Add(new List<Color>());
                                buffHeight[f].Add(new List<int>());
                                for (int x=0; x<frameWidth; x++) {
                                    buffChr[f][frameHeight].Add('\0');
                                    buffColor[f][frameHeight].Add(Color.white);
                                    buffHeight[f][frameHeight].Add(0);
                                }
                            }
                            frameHeight++;
                            SetupFieldLines();
                            SetCursorPos();
                        }
                        break;
                    }
                case 1: {
                        if (frameHeight > 1) {
                            for (int f = 0; f < framesCount; f++) {
                                buffChr[f].RemoveAt(frameHeight-1);
                                buffColor[f].RemoveAt(frameHeight-1);
                                buffHeight[f].RemoveAt(frameHeight-1);
                            }
                            frameHeight--;
                            if (cursorY >= frameHeight) cursorY = frameHeight - 1;
                            isSelection = false;
                            selectionGOS.Hide();
                            SetupFieldLines();
                            SetCursorPos();
                        }
                        break;
                    }
            }
        } else
        if (Keyboard.current[Key.RightAlt].isPressed) {
            AddToUnDoBuffer();
            switch (dir) {
                case 0: 
                    if (isSelection) {
                        HeightSelection(1);
                    } else {
                        if ((++buffHeight[curFrame][cursorY][cursorX]) > 15) {
                            buffHeight[curFrame][cursorY][cursorX] = 15;
                        }
                    }
                    break;
                case 1: 
                    if (isSelection) {
                        HeightSelection(-1);
                    } else {
                        if ((--buffHeight[curFrame][cursorY][cursorX]) < 0) {
                            buffHeight[curFrame][cursorY][cursorX] = 0;
                        }
                    }
                    break;
            }
            SetCursorPos();
        } else {
            // The old cursor position is kept to tell whether the cursor actually moved.
            int lastCX = cursorX;
            int lastCY = cursorY;
            switch (dir) {
                case 3: if (++cursorX >= frameWidth) cursorX = frameWidth - 1; break;
                case 2: if (--cursorX < 0) cursorX = 0; break;
                case 1: if (++cursorY >= frameHeight) cursorY = frameHeight - 1; break;
                case 0: if (--cursorY < 0) cursorY = 0; break;
            }
            SetCursorPos();
            // With Left Shift, the first real move starts a selection anchored at the old
            // position, and every move recomputes its signed extent and sprite.
            if (Keyboard.current[Key.LeftShift].isPressed) {
                if (!isSelection) {
                    if (lastCX != cursorX || lastCY != cursorY) {
                        selX = lastCX;
                        selY = lastCY;
                        isSelection = true;
                        selectionGOS.Show();
                    }
                }
                // Example: an anchor of 3 with the cursor at 6 gives selW = 6 - 3 + 1 = 4,
                // covering columns 3..6.
                selW = cursorX - selX + ((cursorX >= selX) ? 1 : -1);
                selH = cursorY - selY + ((cursorY >= selY) ? 1 : -1);
                selectionGOS.SetScale(Mathf.Abs(selW), Mathf.Abs(selH), 1);
                selectionGOS.SetPos(
                    (frameLeft + ((selW) * 0.5f + selX)) - ((cursorX >= selX) ?  0.5f : -0.5f) + corX_,
                    (frameTop - ((selH) * 0.5f + selY))  + ((cursorY >= selY) ?  0.5f : -0.5f) + corY_,
                    3
                );

            } else {
                // Moving without Shift drops any selection, but only when the cursor actually
                // moved, so an arrow press at the frame edge keeps it.
                if (isSelection) {
                    if (lastCX != cursorX || lastCY != cursorY) {
                        isSelection = false;
                        selectionGOS.Hide();
                    }
                }
            }
        }

    }
    /// <summary>
    /// Stores the edited text as the current frame's time only when editing succeeded, the id is 0,
    /// the text is not empty and the parsed value is positive.
    /// </summary>
    public void OnEditLineExit(bool success, int sid) {
        if (!success) return;
        if (sid == 0) {
            if (modalEditLine.text != "") {
                int newT = Globals.StrToInt(modalEditLine.text);
                if (newT > 0) {
                    buffT[curFrame] = newT;
                }
            }
        }
    }
    /// <summary>
    /// Ends the preview before another screen takes over, so the overlays are visible again on
    /// return.
    /// </summary>
    public override void OnLeaveScreen(int toScreenID) {
        if (showOffFlag) {
            StopShowOff();
        }
    }
    /// <summary>
    /// Re-places every overlay and refreshes the labels, so the editor shows the current buffers
    /// after another screen was active.
    /// </summary>
    public override void OnEnterScreen(int fromScreenID) {
        SetupFieldLines();
        SetCursorPos();
        SetColorCursorPos(curColorID);
        SetCurColorStr();
    }
}
