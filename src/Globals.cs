using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The game's hub: build flags, screens and navigation, the clock and delayed calls, the string
/// table, numbers, colours, maths and randomness, small texture helpers and the shared game
/// state. The text renderer is in Globals.Render.cs.
/// Fields that nothing here creates (zBuffer, chrRender, fontPairs, cSprites, strings, sounds,
/// music, reses, bigDigits, mapEditor, planets, controlsInput, main, ...) are set by GameMain.
/// </summary>
public static partial class Globals
{
    // ------------------------------------------------------------------ build flags
    public static bool I_AM_DEMO = true;        // trial build: the demo end stays in force
    public static bool I_AM_EA = false;         // early-access build
    public static bool DISABLE_EDITOR = false;
    public static bool DISABLE_EXTRA_BUTTON = false;
    public static bool MAP_EDITOR_ENABLED = false;
    public static bool prettyJSON = false;
    // Badge codes typed on the title (ScreenTitle.onCharacterInputScreen); the build holds none.
    public static string[] _codes = new string[0];
    public static string _inputTail = "";
    public static int badgeID = -1;

    // ------------------------------------------------------------------ demo / save / options
    public const int DEMO_STATUS_WISHLIST = 3;  // MakeDemoDone writes 3
    public const int DEMO_STATUS_OVER = 4;      // early access over
    public static int demoGameState;            // 0 start, 1 Yana joined, 2 sea complete, 3/4 above
    public static bool SAVE_LOADED;
    public static int SAVE_LOADED_PLACE = -1;
    public static bool SAVE_LOADED_START_TURN;
    public static bool TITLE_ESCAPE_FLAG;
    public static int firstLaunchStep;
    public static int optionsLabelsMusicID = 10;
    public static int optionsLabelsSoundID = 10;

    // ------------------------------------------------------------------ screens and navigation
    public const int SCREEN_MENU = 2;
    public const int SCREEN_EDITOR = 5;
    public const int SCREEN_BATTLEHIGHWAY = 11;
    public const int SCREEN_SHOP = 14;
    public const int SCREEN_SHOPINSIDE = 15;
    public const int SCREEN_INN = 16;
    public const int SCREEN_BATTLESEA = 19;
    public const int SCREEN_INVENTORY = 21;     // the hero console
    public const int SCREEN_HEROSELECT = 23;    // cartridges/heroes before a battle
    public const int SCREEN_PLANET = 24;
    public const int SCREEN_MINIGAME = 25;
    public const int SCREEN_BATTLEFOREST = 26;
    public const int SCREEN_ROADMAP = 29;

    public static Dictionary<int, TextScreen> screens = new Dictionary<int, TextScreen>();
    public static TextScreen curScreen;
    public static int curScreenID;
    // Where the menu, console, pre-battle and type bomb screens return to; -1 = nowhere.
    public static int menuFrom = -1;
    public static int consoleFrom = -1;
    public static int preBattleFrom = -1;
    public static int preBattleToScreenID = -1;
    public static int typeBombFrom = -1;

    /// <summary>Leaves the current screen for screen id (OnLeave, OnEnter, then curScreen).</summary>
    public static void ChangeToScreen(int id)
    {
        TextScreen.ChangeScreen(curScreenID, id);
    }

    // ------------------------------------------------------------------ singletons (GameMain sets them)
    public static GameMain main;
    public static ControlsInput controlsInput;
    public static MapEditor mapEditor;
    public static Sprite3D sprtEditor3D;
    public static CSprites cSprites;
    public static Reses reses;
    public static Strings strings;
    public static BigDigits bigDigits;
    public static MusicSounds sounds;
    public static MusicSounds music;
    public static List<Planet> planets;
    public static GlobalPoolSprt chrRender;
    public static Dictionary<string, FontPair> fontPairs;
    public static string curFontID;
    public static string curLNG = "en";
    public static int fontGlowAmount = 2;
    // Language ids a string table header may use (Strings checks its columns against them).
    public static string[] LANGUAGES = new string[] { "en", "ru" };

    // ------------------------------------------------------------------ game state
    public static List<Hero> heroList = new List<Hero>();
    public static List<Hero> heroSubList = new List<Hero>();
    public static List<Hero> petsMeshesSubList = new List<Hero>();
    public static List<Thing> thingList = new List<Thing>();
    public static List<Cartridge> cartridgeList = new List<Cartridge>();
    public static List<Schematic> schematics = new List<Schematic>();
    public static List<Schematic> schematicsHave = new List<Schematic>();
    public static Dictionary<int, List<Schematic>> schematicsOrder = new Dictionary<int, List<Schematic>>();
    public static float schematicFillTime;
    public static int schematicOnScreenCount;
    public static Dictionary<string, bool> miniDialogFlags = new Dictionary<string, bool>();
    public static Dictionary<string, DialogueTree> miniDialogs = new Dictionary<string, DialogueTree>();
    public static List<string> completeResetFlags = new List<string>();
    public static List<string> visitResetFlags = new List<string>();
    public static bool narrativeDialogStarted;
    public static bool tutorialLocShown;
    public static bool tutorialLocationComplete;
    public static bool tutorialUnoFlag;
    public static bool tutorialDosFlag;
    public static bool tutorialTresFlag;
    public static bool typeBombActivated;
    public static Sprite3D typeBombIcon3D;
    // Where the battle screens draw the type bomb icon (TextScreen hit-tests around it).
    public static int typeBombLeft;
    public static float typeBombTop;
    public static int xyCombPlayerID;
    public static string[] SPECIAL_GLYPHS_RND;
    public static int sandMode;
    public static float sandTime;
    public static float minX_, maxX_, minY_, maxY_;

    public static bool BUFF_accuracy, BUFF_aiming, BUFF_cartridge, BUFF_exp, BUFF_glyph, BUFF_injector, BUFF_ping, BUFF_power, BUFF_talent;
    public static float BUFF_accuracy_value, BUFF_aiming_value, BUFF_cartridge_value, BUFF_exp_value, BUFF_glyph_value,
        BUFF_injector_value, BUFF_ping_value, BUFF_power_value, BUFF_talent_value;

    // ------------------------------------------------------------------ time and delayed calls
    public static float frameStartTime;
    public static float frameStartDeltaTime;

    static List<DelayCall> delayCalls = new List<DelayCall>();

    /// <summary>
    /// Calls target's public method by name delay seconds after frameStartTime, with args.
    /// </summary>
    public static void CreateDelayCall(object target, string method, float delay, params object[] args)
    {
        delayCalls.Add(new DelayCall(target, target.GetType().GetMethod(method), frameStartTime + delay, args, method));
    }

    /// <summary>
    /// Runs every delayed call due at frameStartTime, earliest first (equal times in creation
    /// order). A call may create new ones; those that are already due run in the same pass.
    /// </summary>
    public static void CallDueDelayCalls()
    {
        while (true)
        {
            int k = -1;
            for (int i = 0; i < delayCalls.Count; i++)
                if (delayCalls[i].t <= frameStartTime && (k < 0 || delayCalls[i].t < delayCalls[k].t)) k = i;
            if (k < 0) return;
            DelayCall dc = delayCalls[k];
            delayCalls.RemoveAt(k);
            dc.method.Invoke(dc.obj, dc.parameters);
        }
    }

    // ------------------------------------------------------------------ strings and numbers
    /// <summary>The text of string id in the current language.</summary>
    public static string S(string id)
    {
        return strings.Get(id, curLNG);
    }

    public static string LoadStringFromRes(string path)
    {
        return Resources.Load<TextAsset>(path).text;
    }

    /// <summary>Writes s to fileName next to the executable (the parent of the data folder).</summary>
    public static void SaveStrToFileNearEXE(string s, string fileName)
    {
        File.WriteAllText(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Application.dataPath)), fileName), s);
    }

    public static int StrToInt(string s)
    {
        return int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
    }

    public static float StrToFloat(string s)
    {
        return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    public static string FloatToStr(float f)
    {
        return f.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>Columns the number takes when printed (a minus sign counts).</summary>
    public static int GetDigitsCount(int n)
    {
        return n.ToString(CultureInfo.InvariantCulture).Length;
    }

    // ------------------------------------------------------------------ colours
    /// <summary>"rrggbb" (optionally with a leading '#') to an opaque colour.</summary>
    public static Color HEX2Color(string hex)
    {
        if (hex.StartsWith("#")) hex = hex.Substring(1);
        int v = int.Parse(hex.Substring(0, 6), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        return new Color(((v >> 16) & 255) / 255f, ((v >> 8) & 255) / 255f, (v & 255) / 255f, 1f);
    }

    public static Color ColorByHEX(string hex)
    {
        return HEX2Color(hex);
    }

    /// <summary>The colour as "rrggbb", channels clamped to 0..1.</summary>
    public static string Color2HEX(Color c)
    {
        return ((int)(Mathf.Clamp01(c.r) * 255f + 0.5f)).ToString("x2") +
               ((int)(Mathf.Clamp01(c.g) * 255f + 0.5f)).ToString("x2") +
               ((int)(Mathf.Clamp01(c.b) * 255f + 0.5f)).ToString("x2");
    }

    // Grey ramp: COLOR_CREY_n is #nnnnnn.
    public static Color COLOR_CREY_1 = HEX2Color("111111");
    public static Color COLOR_CREY_2 = HEX2Color("222222");
    public static Color COLOR_CREY_3 = HEX2Color("333333");
    public static Color COLOR_CREY_4 = HEX2Color("444444");
    public static Color COLOR_CREY_5 = HEX2Color("555555");
    public static Color COLOR_CREY_6 = HEX2Color("666666");
    public static Color COLOR_CREY_7 = HEX2Color("777777");
    public static Color COLOR_CREY_8 = HEX2Color("888888");
    public static Color COLOR_CREY_9 = HEX2Color("999999");
    public static Color COLOR_CREY_A = HEX2Color("aaaaaa");
    public static Color COLOR_CREY_B = HEX2Color("bbbbbb");
    public static Color COLOR_CREY_C = HEX2Color("cccccc");
    public static Color COLOR_CREY_D = HEX2Color("dddddd");
    public static Color COLOR_CREY_F = HEX2Color("ffffff");
    public static Color COLOR_CRE_READY = HEX2Color("3cff78");    // a hero ready to act
    public static Color colorHP1 = HEX2Color("22dd55");           // healthy HP, enough exp
    public static Color lagColor = HEX2Color("ff5a1e");           // lagging hero
    public static Color tabFrameColor = HEX2Color("20ff90");
    public static Color tabCurCaptionColor = HEX2Color("ffd400");

    public static List<ColorScheme> colorSchemeList = new List<ColorScheme>();   // ColorScheme.CreateAll fills it
    public static int curColorScheme;
    public static int backColorID;

    // ------------------------------------------------------------------ glyph codes and sizes
    public const int ARROW_UP = 0, ARROW_DOWN = 1, ARROW_LEFT = 2, ARROW_RIGHT = 3;
    public const int CHAR_ASTERISK = '*';
    public const int CHAR_BACKSLASH = '\\';
    public const int CHAR_PLUS = '+';
    public const int CHAR_SQUARE_OPEN = '[';
    public const int CHAR_SQUARE_CLOSE = ']';
    public const int CHR_PERCENT = '%';
    public const int CHR_SLASH = '/';

    // World units: a cell is 20 x 36 pixels of a 1920 x 1080 frame at 100 pixels per unit, and the
    // 96 x 30 grid is centred on the origin.
    public static float PIXEL_WIDTH = 0.01f;
    public static float PIXEL_HEIGHT = 0.01f;
    public static float CHAR_WIDTH = 0.2f;
    public static float CHAR_HEIGHT = 0.36f;
    public static float WORLD_LEFT = -9.6f;
    public static float WORLD_BOTTOM = -5.4f;
    // Screen pixels per cell, for turning mouse positions into cells.
    public static int CHAR_WIDTH_SCREEN = 8;
    public static int CHAR_HEIGHT_SCREEN = 16;

    /// <summary>A position in cells (x right, y up) as a world position.</summary>
    public static Vector3 UnitVector(float x, float y, float z)
    {
        return new Vector3(x * CHAR_WIDTH + WORLD_LEFT, y * CHAR_HEIGHT + WORLD_BOTTOM, z);
    }

    // ------------------------------------------------------------------ shader plumbing (PoolSprt)
    public const int MAX_SHADER_GLOBAL_ARRAY = 1023;
    public static Material ShMat;
    public static int idShifts1, idShifts2, idColors1, idColors2, idColors3, idColors4;
    public static Vector4[] toShaderShifts1, toShaderShifts2, toShaderColors1, toShaderColors2, toShaderColors3, toShaderColors4;
    public static Dictionary<int, Vector2> mapCHRtoUV = new Dictionary<int, Vector2>();
    public static Dictionary<int, Vector2> mapCHRtoUV_ = new Dictionary<int, Vector2>();

    // ------------------------------------------------------------------ maths and randomness
    static System.Random rnd = new System.Random();

    /// <summary>Random int from a up to, not including, b (b excluded also when b &lt; a).</summary>
    public static int Range(int a, int b)
    {
        if (a == b) return a;
        if (a < b) return a + rnd.Next(b - a);
        return b + 1 + rnd.Next(a - b);
    }

    /// <summary>Random float between a and b, both included.</summary>
    public static float Range(float a, float b)
    {
        return a + (b - a) * (float)rnd.NextDouble();
    }

    /// <summary>A random point in the unit disc, uniformly spread.</summary>
    public static (float, float) RangeCirc()
    {
        float r = Mathf.Sqrt((float)rnd.NextDouble());
        float a = (float)rnd.NextDouble() * 2f * Mathf.PI;
        return (r * Mathf.Cos(a), r * Mathf.Sin(a));
    }

    public static bool RandomBool()
    {
        return rnd.Next(2) == 0;
    }

    /// <summary>m different numbers from 0..n-1 in random order.</summary>
    public static List<int> RandomMFromN(int m, int n)
    {
        List<int> all = new List<int>();
        for (int i = 0; i < n; i++) all.Add(i);
        List<int> res = new List<int>();
        for (int i = 0; i < m && all.Count > 0; i++)
        {
            int k = rnd.Next(all.Count);
            res.Add(all[k]);
            all.RemoveAt(k);
        }
        return res;
    }

    /// <summary>total split into parts whole shares as even as possible: 7 over 3 is 3, 2, 2.</summary>
    public static int[] DistributeNumber(int total, int parts)
    {
        int[] res = new int[parts];
        for (int i = 0; i < parts; i++) res[i] = total / parts + (i < total % parts ? 1 : 0);
        return res;
    }

    /// <summary>Ease in and out: slow start, fast middle, slow end.</summary>
    public static float easingQuad(float t)
    {
        return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
    }

    /// <summary>Falls to 1 and bounces three times, smaller each time.</summary>
    public static float easingBounce(float t)
    {
        if (t < 1f / 2.75f) return 7.5625f * t * t;
        if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
        if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
        t -= 2.625f / 2.75f;
        return 7.5625f * t * t + 0.984375f;
    }

    /// <summary>Grows from 0, overshoots and wobbles around 1 until it settles at t = 1.</summary>
    public static float easingWobble(float t)
    {
        if (t <= 0f) return 0f;
        if (t >= 1f) return 1f;
        return 1f + Mathf.Pow(2f, -10f * t) * Mathf.Sin((10f * t - 0.75f) * 2f * Mathf.PI / 3f);
    }

    public static float rho(float x1, float y1, float x2, float y2)
    {
        return Mathf.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
    }

    public static float rho(float x1, float y1, float z1, float x2, float y2, float z2)
    {
        return Mathf.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1) + (z2 - z1) * (z2 - z1));
    }

    /// <summary>Distance between two colours in RGB.</summary>
    public static float rho(Color a, Color b)
    {
        return Mathf.Sqrt((a.r - b.r) * (a.r - b.r) + (a.g - b.g) * (a.g - b.g) + (a.b - b.b) * (a.b - b.b));
    }

    /// <summary>Distance on the text grid measured in column widths (a row is CHAR_HEIGHT/CHAR_WIDTH columns).</summary>
    public static float rhoTXT(float x1, float y1, float x2, float y2)
    {
        float k = CHAR_HEIGHT / CHAR_WIDTH;
        return Mathf.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1) * k * k);
    }

    /// <summary>Distance on the text grid taking a row as two columns.</summary>
    public static float rhoTXT2(float x1, float y1, float x2, float y2)
    {
        return Mathf.Sqrt((x2 - x1) * (x2 - x1) + 4f * (y2 - y1) * (y2 - y1));
    }

    /// <summary>Distance between v and the colour (r, g, b).</summary>
    public static float rhoV3(Vector3 v, float r, float g, float b)
    {
        return Mathf.Sqrt((v.x - r) * (v.x - r) + (v.y - g) * (v.y - g) + (v.z - b) * (v.z - b));
    }

    /// <summary>
    /// Cubic through (x1, y1) and (x2, y2) leaving and reaching them at the slope angles a1 and a2
    /// (radians); the value at x.
    /// </summary>
    public static float CubicSplineY(float x1, float y1, float x2, float y2, float a1, float a2, float x)
    {
        float h = x2 - x1;
        float s = (x - x1) / h;
        float m1 = Mathf.Tan(a1) * h, m2 = Mathf.Tan(a2) * h;
        float s2 = s * s, s3 = s2 * s;
        return (2f * s3 - 3f * s2 + 1f) * y1 + (s3 - 2f * s2 + s) * m1 + (-2f * s3 + 3f * s2) * y2 + (s3 - s2) * m2;
    }

    // Rows of the battle field look this many columns tall (the grenade ring is drawn squashed by it).
    const float FIELD_Y_ASPECT = 1.75f;

    /// <summary>
    /// Field distance from (px, py) to the rectangle left..right, bottom..top; 0 inside it.
    /// </summary>
    public static float DistancePointToRect(float px, float py, float left, float bottom, float right, float top)
    {
        float dx = Mathf.Max(Mathf.Max(left - px, px - right), 0f);
        float dy = Mathf.Max(Mathf.Max(bottom - py, py - top), 0f) * FIELD_Y_ASPECT;
        return Mathf.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// Whether the boss's box (frameCursorPos) reaches into the blast circle of radius r around
    /// (x, y); fromX/fromY is where the blast came from and does not change the test.
    /// </summary>
    public static bool IsBossInsideCircle(Boss b, float x, float y, float r, float fromX, float fromY)
    {
        Vec4 f = b.frameCursorPos;
        return DistancePointToRect(x, y, Mathf.Min(f.x, f.z), Mathf.Min(f.y, f.w), Mathf.Max(f.x, f.z), Mathf.Max(f.y, f.w)) <= r;
    }

    // ------------------------------------------------------------------ textures and objects
    /// <summary>A 1 x 1 texture of colour c.</summary>
    public static Texture2D CreateColorTexture(Color c)
    {
        Texture2D tex = new Texture2D(1, 1);
        tex.SetPixel(0, 0, c);
        tex.Apply();
        return tex;
    }

    /// <summary>Repaints every pixel of tex with c.</summary>
    public static void ChangeTextureColor(Texture2D tex, Color c)
    {
        for (int y = 0; y < tex.height; y++)
            for (int x = 0; x < tex.width; x++)
                tex.SetPixel(x, y, c);
        tex.Apply();
    }

    /// <summary>
    /// A quad w x h pixels big (PIXEL_WIDTH/PIXEL_HEIGHT world units each), centred on its
    /// position, showing tex through its own material.
    /// </summary>
    public static (GameObject, MeshRenderer) CreatePixelSpriteWH(Texture2D tex, float w, float h)
    {
        float hw = 0.5f * w * PIXEL_WIDTH, hh = 0.5f * h * PIXEL_HEIGHT;
        GameObject go = new GameObject();
        MeshRenderer mr = go.AddComponent<MeshRenderer>();
        MeshFilter mf = go.AddComponent<MeshFilter>();
        Mesh mesh = new Mesh();
        mesh.vertices = new Vector3[] { new Vector3(-hw, -hh, 0), new Vector3(hw, -hh, 0), new Vector3(-hw, hh, 0), new Vector3(hw, hh, 0) };
        mesh.triangles = new int[] { 0, 2, 1, 2, 3, 1 };
        mesh.normals = new Vector3[] { -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward };
        mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
        mf.mesh = mesh;
        Material mat = new Material(Shader.Find("Sprites/Default"));
        mat.mainTexture = tex;
        mr.sharedMaterial = mat;
        return (go, mr);
    }
}
