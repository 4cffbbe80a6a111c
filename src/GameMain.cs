using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene's one MonoBehaviour (Globals.main): builds the renderer, data and screens, runs the
/// frame loop and answers the calls the screens make on it (load, quit, volumes, the demo's
/// second hero). Public fields are the settings the scene gives it.
/// </summary>
public class GameMain : MonoBehaviour
{
    // Scene settings
    public bool mapEditorEnabled;
    public bool disableEditor;
    public bool disableExtraButton;
    public bool prettyJSON;
    // The screen opened after the load instead of the intro (0: the intro), as a scene recording one
    // part sets it: 4 ScreenShow, 10 ScreenGrass, 18 ScreenMap, 24 ScreenPlanet, 27 ScreenPumpkins...
    public int startScreen;
    // The scene that screen plays: ScreenShow.InitShowOff(1-10), ScreenPumpkins.StartShow0-6.
    public int startShow;
    // The 3D point editor (Sprite3D) on the screen shown, 18 or 20: its EnablePlanetEdit.
    public bool planetEdit;

    Controls controls;

    public static readonly string[] SOUND_NAMES = {
        "antena1", "appear", "appear2", "appear3", "arkanoid_0", "arkanoid_2", "beep1", "beep4", "bomb_expl", "bomb_start",
        "bubble_appear", "bubble_attack", "bubble_damaged", "bubble_killed", "buy", "charge", "counter", "crash", "destroying1",
        "dice_dead", "disappear", "dispel", "drn", "fill", "fire", "focus", "focus_before", "fullBubble", "grass_attack",
        "grass_damaged", "grenade", "heal_one", "hiding", "hint_on", "inv_panel_on", "lose", "minidi_click", "minidi_give",
        "new_dice", "no_thing1", "open_location", "order_change", "planet", "print_end", "print_line", "ray1", "ray2", "roll",
        "rotate_map", "shield_attack1", "shield_attack2", "shield_attack3", "shield_on", "shot_plazma", "siren",
        "sparrow_attack", "sparrow_click", "tell1", "tell4", "thing_del", "throw", "throwBubble", "turel_attack", "unhiding",
        "upgrade", "use1", "use2", "vzhuh", "win" };
    public static readonly string[] MUSIC_NAMES = { "01", "02", "03", "08", "09", "11" };

    /// <summary>
    /// Everything the boot screen needs: settings, strings, fonts and glyph pools, the z-buffer and
    /// light map, colour schemes, sprites, sounds, input and saves.
    /// </summary>
    public void Awake()
    {
        Globals.main = this;
        Globals.MAP_EDITOR_ENABLED = mapEditorEnabled;
        Globals.DISABLE_EDITOR = disableEditor;
        Globals.DISABLE_EXTRA_BUTTON = disableExtraButton;
        Globals.prettyJSON = prettyJSON;

        // Settings the title screen stores; a first launch has none and starts with the language step.
        Globals.firstLaunchStep = PlayerPrefs.HasKey("LNG") ? 2 : 0;
        Globals.curLNG = PlayerPrefs.GetString("LNG", "en");
        if (Globals.firstLaunchStep == 0) PlayerPrefs.SetString("LNG", Globals.curLNG);
        Globals.fontGlowAmount = PlayerPrefs.GetInt("GLOW_AMOUNT", 2);
        Globals.curColorScheme = PlayerPrefs.GetInt("CLR_MODE", 0);
        Globals.optionsLabelsMusicID = PlayerPrefs.GetInt("MUSIC", 10);
        Globals.optionsLabelsSoundID = PlayerPrefs.GetInt("SOUND", 10);
        Globals.badgeID = PlayerPrefs.GetInt("BADGE", -1);

        Globals.strings = new Strings(new string[] { "Texts/strings" });

        // Glyph pools: the first takes three blocks of shader slots, the wide one the fourth.
        PoolSprt.SPRT_COUNT_FIRST = Globals.MAX_SHADER_GLOBAL_ARRAY * 3;
        PoolSprt.SPRT_COUNT_SECOND = Globals.MAX_SHADER_GLOBAL_ARRAY;
        PoolSprt.MAX_SPRT_COUNT = PoolSprt.SPRT_COUNT_FIRST;
        Globals.fontPairs = new Dictionary<string, FontPair>();
        foreach (string lng in new string[] { "Latin", "JPZH", "KR" })
        {
            LoadFontPairs(lng);
        }
        Globals.curFontID = FontPair.GetFontName();
        Globals.chrRender = new GlobalPoolSprt();
        Globals.zBuffer = new ZBuffer(Globals.chrRender);

        ColorScheme.CreateAll(Globals.colorSchemeList);

        Globals.cSprites = new CSprites();
        Globals.cSprites.LoadFromRes("sprites");
        Globals.cSprites.ApplyShaders();
        Globals.cSprites.SwitchLocal(Globals.curLNG);

        Globals.sounds = new MusicSounds();
        Globals.sounds.LoadFromRes("Sounds", SOUND_NAMES);
        Globals.music = new MusicSounds(1.0f, false, true, true);
        Globals.music.LoadFromRes("Music", MUSIC_NAMES);
        OptionsSetMusicVolumeByID();
        OptionsSetSoundVolumeByID(false);

        controls = new Controls();
        controls.ActionMap.SetCallbacks(Globals.controlsInput = new ControlsInput());
        controls.Enable();

        SaveManager.InitializePath();
        AsyncSaveManager.Initialize();
    }

    /// <summary>
    /// Reads Fonts/&lt;lng&gt;_chars (lines "cells w1 h1 lw1 lh1 w2 h2 lw2 lh2", "chars1 …", "chars2 …",
    /// codes or ranges a-b) and makes the FontPairs "&lt;glow&gt;_&lt;lng&gt;" for glow 1-3 on the
    /// textures Fonts/&lt;glow&gt;_&lt;lng&gt;.
    /// </summary>
    void LoadFontPairs(string lng)
    {
        int[] cells = null;
        int[] chars1 = null, chars2 = null;
        string text = Globals.LoadStringFromRes("Fonts/" + lng + "_chars");
        foreach (string line in text.Split('\n'))
        {
            string[] w = line.Trim().Split(new char[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) continue;
            List<int> list = new List<int>();
            for (int i = 1; i < w.Length; i++)
            {
                string[] ab = w[i].Split('-');
                int a = int.Parse(ab[0]), b = ab.Length > 1 ? int.Parse(ab[1]) : a;
                for (int c = a; c <= b; c++) list.Add(c);
            }
            if (w[0] == "cells") cells = list.ToArray();
            if (w[0] == "chars1") chars1 = list.ToArray();
            if (w[0] == "chars2") chars2 = list.ToArray();
        }
        for (int glow = 1; glow <= 3; glow++)
        {
            string name = glow + "_" + lng;
            Globals.fontPairs[name] = new FontPair(Resources.Load<Texture2D>("Fonts/" + name), chars1, chars2,
                cells[0], cells[1], cells[2], cells[3], cells[4], cells[5], cells[6], cells[7]);
        }
    }

    public void Start()
    {
        ScreenBoot boot = new ScreenBoot();
        boot.OnLNGChange();
        TextScreen.ChangeScreen(0, 1);
    }

    /// <summary>
    /// Called by name from the boot screen 1.8 s after it appears: the item database, the game
    /// state, the heroes, every screen, then the intro (which leads to the title).
    /// </summary>
    public void StartLoad()
    {
        ItemDatabase.LoadFromTsv(new string[] { "Texts/items" });

        Globals.reses = new Reses();
        Globals.bigDigits = new BigDigits();
        Schematic.SetupSchematicsOrder();

        // The large die's twelve special faces: each special three times, in random order.
        string[] specials = { "RRL", "DRN", "FLL", "CLR" };
        Globals.SPECIAL_GLYPHS_RND = new string[12];
        for (int i = 0; i < 12; i++) Globals.SPECIAL_GLYPHS_RND[i] = specials[i % 4];
        for (int i = 11; i > 0; i--)
        {
            int j = Globals.Range(0, i + 1);
            string s = Globals.SPECIAL_GLYPHS_RND[i];
            Globals.SPECIAL_GLYPHS_RND[i] = Globals.SPECIAL_GLYPHS_RND[j];
            Globals.SPECIAL_GLYPHS_RND[j] = s;
        }

        Globals.planets = new List<Planet>();
        Globals.planets.Add(Planet.CreatePlanet(Planet.planetLastHope));
        Globals.mapEditor = new MapEditor();

        // The heroes a save refers to by index: Misha in the party, Yana who joins in the Sea battle.
        Globals.heroList.Add(HeroCharacter.Create(HeroCharacter.charMisha, 0, 0, 0, null, null, null));
        Globals.heroList.Add(HeroCharacter.Create(HeroCharacter.charYana, 0, 0, 0, null, null, null));
        Globals.heroSubList.Add(Globals.heroList[0]);

        new ScreenTitle();
        new ScreenShow();
        new ScreenEditor();
        new ScreenGrass();
        new ScreenHighway();
        new ScreenInventory();
        new ScreenPrint();
        new ScreenShop();
        new ScreenShopInside();
        new ScreenInn();
        new ScreenSkillUp();
        new ScreenMap();
        new ScreenSea();
        new ScreenIntro();
        new ScreenConsole();
        new ScreenTypeBomb();
        new ScreenPreBattle();
        new ScreenPlanet();
        new ScreenXyComb();
        new ScreenForest();
        new ScreenPumpkins();
        new ScreenExtras();
        new ScreenRoadmap();
        new ScreenTutorial();

        Globals.typeBombIcon3D = ((ScreenTypeBomb)Globals.screens[22]).typeBomb.sprt3d;

        ((ScreenTitle)Globals.screens[2]).SetupLaunchStep();
        if (startScreen == 4) ((ScreenShow)Globals.screens[4]).InitShowOff(startShow);
        Globals.ChangeToScreen(startScreen != 0 ? startScreen : 20);
        if (startScreen == 0 && SaveManager.HasValidSave()) ((ScreenIntro)Globals.screens[20]).StartSelectLoadSave();
        if (startScreen == 10) ((ScreenGrass)Globals.screens[10]).StartAllScenario();
        if (startScreen == 27) Globals.CreateDelayCall(Globals.screens[27], "StartShow" + startShow, 0f);
        if (planetEdit) EnablePlanetEdit();
    }

    /// <summary>
    /// The 3D point editor on the world map 18 (its planet) or the intro 20 (the wizard): the keys
    /// ControlsInput routes on those screens then edit Globals.sprtEditor3D.
    /// </summary>
    void EnablePlanetEdit()
    {
        if (Globals.curScreenID == 18)
        {
            ScreenMap map = (ScreenMap)Globals.screens[18];
            Globals.sprtEditor3D = map.planet.sprt3D;
            map.EnablePlanetEdit();
        }
        if (Globals.curScreenID == 20) ((ScreenIntro)Globals.screens[20]).EnablePlanetEdit();
    }

    /// <summary>
    /// One frame: the game clock, due delayed calls, music playlists, the light map and the
    /// current screen drawn into the z-buffer, the z-buffer handed to the glyph pools, the autosave.
    /// </summary>
    public void Update()
    {
        Globals.frameStartTime = Time.time;
        Globals.frameStartDeltaTime = Time.deltaTime;
        Globals.CallDueDelayCalls();
        Globals.music.Update();

        float t = Globals.frameStartTime, dt = Globals.frameStartDeltaTime;
        System.Array.Clear(Globals.lightR, 0, Globals.lightR.Length);
        System.Array.Clear(Globals.lightG, 0, Globals.lightG.Length);
        System.Array.Clear(Globals.lightB, 0, Globals.lightB.Length);
        Globals.zBuffer.Clear();
        Globals.curScreen.Lightmap(t, dt);
        Globals.curScreen.Draw(t, dt);
        Globals.zBuffer.Draw();

        AutoSave.Tick();
    }

    /// <summary>
    /// The Sea battle's second hero joins the party (Yana, made at the start so saves can refer to
    /// her), with a weapon of her own.
    /// </summary>
    public void CreateHeroesAndThingsForDemo()
    {
        Hero yana = Globals.heroList[1];
        if (Globals.heroSubList.IndexOf(yana) < 0) Globals.heroSubList.Add(yana);
        if (yana.things.Count == 0)
        {
            Globals.thingList.Add(ThingBlaster.Create(ThingBlaster.thngBlasterShort));
            yana.AddThing(Globals.thingList[Globals.thingList.Count - 1]);
        }
    }

    /// <summary>Volume steps 0-10 of the title's options.</summary>
    public void OptionsSetMusicVolumeByID()
    {
        Globals.music.SetVolume(Globals.optionsLabelsMusicID / 10f);
    }

    /// <summary>Sets the sound volume; with playSample a short sound lets the player hear it.</summary>
    public void OptionsSetSoundVolumeByID(bool playSample)
    {
        Globals.sounds.SetVolume(Globals.optionsLabelsSoundID / 10f);
        if (playSample) Globals.sounds.Play("beep1");
    }

    public void QuitGame()
    {
        AsyncSaveManager.Shutdown();
        Application.Quit();
    }

    public void OnApplicationQuit()
    {
        AsyncSaveManager.Shutdown();
    }
}
