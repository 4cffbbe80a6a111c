// Stand-in for Unity: the command line of the player this host plays (see GameHost.cs).
using System;
using System.IO;

public static class Program
{
    const string USAGE =
@"Host [--script FILE] [--data DIR] [--resources DIR] [--fps N] [--map-editor] [--set FIELD=VALUE]...
  --script FILE     input script (default: standard input)
  --data DIR        Application.persistentDataPath (saves, PlayerPrefs)
  --resources DIR   the Resources folder
  --fps N           frames per second of the fixed clock (default 60)
  --map-editor      scene setting mapEditorEnabled (the world map editor)
  --set FIELD=VALUE any public field of GameMain, as the scene's Inspector sets it
Script, one command a line (# starts a comment):
  wait SECONDS | frames N | press KEY | hold KEY | release KEY | type TEXT
  click COL ROW [right] | move COL ROW | mousedown [right] | mouseup [right] | print | quit
  KEY is an Input System Key name (Escape/Esc, Enter, Space, A, Digit1 or 1, UpArrow, F2, ...);
  COL 0-95, ROW 0-29 with row 0 at the top of the printed screen.";

    public static int Main(string[] args)
    {
        string script = null, data = null, resources = null;
        GameHost host;
        System.Collections.Generic.Dictionary<string, string> settings = new System.Collections.Generic.Dictionary<string, string>();
        float fps = 60f;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                // args[++i] takes the next word as the value. An option given last with no value
                // throws IndexOutOfRangeException.
                case "--script": script = args[++i]; break;
                case "--data": data = args[++i]; break;
                case "--resources": resources = args[++i]; break;
                case "--fps": fps = float.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture); break;
                // This is the same as "--set mapEditorEnabled=true". Settings is a dictionary, so
                // whichever of the two comes later wins.
                case "--map-editor": settings["mapEditorEnabled"] = "true"; break;
                case "--set":
                    {
                        // The split is at the first '=' only, so the value may itself hold '='.
                        // "--set name" with no '=' stores "true".
                        string[] kv = args[++i].Split('=', 2);
                        settings[kv[0]] = kv.Length > 1 ? kv[1] : "true";
                    }
                    break;
                case "-h":
                case "--help":
                    Console.WriteLine(USAGE);
                    return 0;
                default:
                    Console.Error.WriteLine("unknown option: " + args[i]);
                    Console.Error.WriteLine(USAGE);
                    return 2;
            }
        }
        host = new GameHost(data, resources);
        host.fps = fps;
        host.sceneSettings = settings;
        TextReader input = script == null ? Console.In : new StreamReader(script);
        try
        {
            host.Start();
        }
        catch (ArgumentException e) when (e.ParamName == "setting")
        {
            Console.Error.WriteLine(e.Message);
            return 2;
        }
        host.RunScript(input);
        // OnApplicationQuit is sent however the script ended: a quit command, the end of the
        // input, or the game quitting.
        host.Shutdown();
        return 0;
    }
}
