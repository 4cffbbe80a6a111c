// Stand-in for Unity: this host plays the part of Unity's player. It builds the scene (one
// GameObject holding GameMain), sends Awake, Start and then Update once a frame on a fixed clock,
// feeds the Input System stand-in from a script, and prints the screen as text (the top character
// of every z-buffer cell). It adds nothing to the game.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Runs the game's scene frame by frame. Program.cs drives it from a script; tests drive it
/// directly (Start, Frames/Wait, Press/Type/Click, ScreenText).
/// </summary>
public class GameHost
{
    public const int COLS = 96, ROWS = 30;

    public float fps = 60f;
    public int frame;
    /// <summary>Exceptions thrown from Update so far (logged to stderr, as Unity logs them).</summary>
    public int errors;
    public GameObject sceneObject;
    public GameMain main;
    public TextWriter output = Console.Out;
    /// <summary>Scene settings (public fields of GameMain, as the Inspector would set them): name → value.</summary>
    public Dictionary<string, string> sceneSettings = new Dictionary<string, string>();

    public GameHost(string dataDir = null, string resourcesDir = null)
    {
        if (!string.IsNullOrEmpty(dataDir))
        {
            Directory.CreateDirectory(dataDir);
            Application.persistentDataPath = Path.GetFullPath(dataDir);
        }
        if (!string.IsNullOrEmpty(resourcesDir)) Resources.root = Path.GetFullPath(resourcesDir);
    }

    public bool Quitting { get { return Application.isQuitting; } }

    /// <summary>Creates the scene and sends Awake and Start, as Unity does when the scene loads.</summary>
    public void Start()
    {
        Screen.width = COLS * Globals.CHAR_WIDTH_SCREEN;
        Screen.height = ROWS * Globals.CHAR_HEIGHT_SCREEN;
        Application.isQuitting = false;
        SetClock();
        sceneObject = new GameObject("GameMain");
        main = sceneObject.AddComponent<GameMain>();
        foreach (KeyValuePair<string, string> kv in sceneSettings) ApplySetting(main, kv.Key, kv.Value);
        main.SendMessage("Awake");
        main.SendMessage("Start");
    }

    /// <summary>Sets a public field of GameMain from text (bool, int, float or string).</summary>
    public static void ApplySetting(GameMain gm, string name, string value)
    {
        FieldInfo f = typeof(GameMain).GetField(name, BindingFlags.Public | BindingFlags.Instance);
        if (f == null) throw new ArgumentException("GameMain has no public field '" + name + "'", "setting");
        object v;
        if (f.FieldType == typeof(bool)) v = value == null || value == "" || value == "1" || value.ToLowerInvariant() == "true";
        else v = Convert.ChangeType(value, f.FieldType, CultureInfo.InvariantCulture);
        f.SetValue(gm, v);
    }

    void SetClock()
    {
        float dt = 1f / fps;
        Time.time = frame * dt;
        Time.deltaTime = dt;
        Time.unscaledDeltaTime = dt;
        Time.realtimeSinceStartup = frame * dt;
        Time.frameCount = frame;
    }

    /// <summary>One frame: the clock, the input events, then GameMain.Update.</summary>
    public void Frame()
    {
        if (Quitting) return;
        SetClock();
        InputSystem.Update();
        // Unity logs an exception thrown from Update and goes on with the next frame.
        try { main.SendMessage("Update"); }
        catch (Exception e) { errors++; Console.Error.WriteLine(e); }
        frame++;
    }

    public void Frames(int n)
    {
        for (int i = 0; i < n && !Quitting; i++) Frame();
    }

    public void Wait(float seconds)
    {
        Frames(Mathf.Max(1, Mathf.RoundToInt(seconds * fps)));
    }

    /// <summary>Ends the run as closing Unity's window does.</summary>
    public void Shutdown()
    {
        if (main != null) main.SendMessage("OnApplicationQuit");
    }

    public static Key ParseKey(string s)
    {
        if (s.Equals("Esc", StringComparison.OrdinalIgnoreCase)) return Key.Escape;
        if (s.Equals("Return", StringComparison.OrdinalIgnoreCase)) return Key.Enter;
        if (s.Length == 1 && char.IsDigit(s[0])) s = "Digit" + s;
        return (Key)Enum.Parse(typeof(Key), s, true);
    }

    public void Hold(Key k) { Keyboard.current.SetKey(k, true); Frame(); }
    public void Release(Key k) { Keyboard.current.SetKey(k, false); Frame(); }
    /// <summary>Key down for one frame, up on the next.</summary>
    public void Press(Key k) { Hold(k); Release(k); }

    public void Type(string text)
    {
        Keyboard.current.TypeText(text);
        Frame();
    }

    /// <summary>Pixel position of the centre of a printed cell (row 0 = top); the Input System's y grows upward.</summary>
    public static Vector2 CellToPixels(float col, float row)
    {
        return new Vector2((col + 0.5f) * Globals.CHAR_WIDTH_SCREEN, (ROWS - 1 - row + 0.5f) * Globals.CHAR_HEIGHT_SCREEN);
    }

    public void Move(float col, float row) { Mouse.current.SetPosition(CellToPixels(col, row)); Frame(); }
    public void MouseDown(int button = 0) { Mouse.current.SetButton(button, true); Frame(); }
    public void MouseUp(int button = 0) { Mouse.current.SetButton(button, false); Frame(); }

    public void Click(float col, float row, int button = 0)
    {
        Mouse.current.SetPosition(CellToPixels(col, row));
        MouseDown(button);
        MouseUp(button);
    }

    /// <summary>
    /// The screen as 30 lines of 96 characters, top row first. Each cell shows the character the
    /// z-buffer holds on top there (the nearest z; of equal z, the last written). World cell (x, y)
    /// sits at buffer index (x+1, y+1) (ZBuffer: x*FACTOR+1.5, y*FACTOR+1.7), y growing upward.
    /// </summary>
    public string ScreenText()
    {
        ZBuffer zb = Globals.zBuffer;
        StringBuilder sb = new StringBuilder();
        for (int r = 0; r < ROWS; r++)
        {
            int zr = ROWS - r;
            for (int c = 0; c < COLS; c++)
            {
                int zc = c + 1;
                int code = 0;
                float z = float.MaxValue;
                if (zb != null)
                    for (int k = 0; k < zb.cntBuffer[zr, zc] && k < zb.CELL_DEPTH; k++)
                    {
                        UnoChr ch = zb.chrBuffer[zr, zc, k];
                        if (ch.code != 0 && ch.z <= z) { z = ch.z; code = ch.code; }
                    }
                sb.Append(code <= 32 || code == 127 ? ' ' : (char)code);
            }
            sb.Append('\n');
        }
        return sb.ToString();
    }

    public void Print()
    {
        output.Write("--- frame " + frame + ", t=" + (frame / fps).ToString("0.00", CultureInfo.InvariantCulture) + " s, screen " + Globals.curScreenID + "\n");
        output.Write(ScreenText());
        output.Flush();
    }

    /// <summary>Runs one script command; returns false when the run should end.</summary>
    public bool Run(string line)
    {
        string cmdLine = line.Trim();
        if (cmdLine == "" || cmdLine.StartsWith("#") || cmdLine.StartsWith("//")) return !Quitting;
        string[] p = cmdLine.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
        string cmd = p[0].ToLowerInvariant();
        string arg = p.Length > 1 ? p[1] : "";
        string[] a = arg.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        switch (cmd)
        {
            case "wait": Wait(F(a[0])); break;
            case "frames": Frames(int.Parse(a[0], CultureInfo.InvariantCulture)); break;
            case "press": Press(ParseKey(a[0])); break;
            case "hold": Hold(ParseKey(a[0])); break;
            case "release": Release(ParseKey(a[0])); break;
            case "type": Type(arg); break;
            case "click": Click(F(a[0]), F(a[1]), a.Length > 2 && a[2] == "right" ? 1 : 0); break;
            case "move": Move(F(a[0]), F(a[1])); break;
            case "mousedown": MouseDown(a.Length > 0 && a[0] == "right" ? 1 : 0); break;
            case "mouseup": MouseUp(a.Length > 0 && a[0] == "right" ? 1 : 0); break;
            case "print": Print(); break;
            case "quit": return false;
            default: throw new ArgumentException("unknown command: " + line);
        }
        return !Quitting;
    }

    static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    /// <summary>Runs a script to its end, a quit command, or the game quitting.</summary>
    public void RunScript(TextReader script)
    {
        string line;
        while ((line = script.ReadLine()) != null)
        {
            if (!Run(line)) break;
        }
    }
}
