/*
 * Runs the planet map screen: a rotating 3D planet whose unlocked locations the player steps
 * between, plus a location view where the planet slides right and a left panel shows the
 * description, dialogue, battle progress or mini-game prize. Mouse, keys and gamepad all go
 * through SelectCoverLocation to highlight a neighbour and MoveToLocation to commit, which starts
 * a rotation that DrawScreen eases each frame. InitLocation then sets per-location flags and
 * dialogues, and SetupButtons picks the action buttons. Dialogue callbacks and mini-game results
 * write Globals.miniDialogFlags, start reward animations and call SetupLocSigns to refresh
 * markers. A map-editor branch and two end-of-game states take over drawing and input when their
 * globals are set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Extends TextScreen, whose buttons list, backEffect, flyCaption and the DrawSprites, DrawLabels,
/// DrawFrames and DrawButtons helpers are used below; DrawScreen calls those helpers last so
/// buttons and labels sit on the top layers.
/// </summary>
public class ScreenPlanet : TextScreen{
    /// <summary>
    /// selectedType values. Outside the editor only SELECT_TYPE_LOCATION is assigned, so gameplay
    /// code treats cursorZoneID as an index into mapEditor.locations.
    /// </summary>
    public const int SELECT_TYPE_LOCATION = 0;
    /// <summary>
    /// In the editor, SELECT_TYPE_POINT makes cursorZoneID an index into mapEditor.terrainPoints
    /// instead, which the terrain-height keys rely on.
    /// </summary>
    public const int SELECT_TYPE_POINT = 1;
    /// <summary>
    /// This class never assigns SELECT_TYPE_ROAD; only the editor status line in DrawScreen reads
    /// it.
    /// </summary>
    public const int SELECT_TYPE_ROAD = 2;

    /// <summary>
    /// The planet mesh. DrawScreen places it at planetX with scale 14 on the map, or at planetX+13
    /// with scale 11 in the location view, and mapEditor.ApplyTo3D rebuilds its geometry after map
    /// changes.
    /// </summary>
    public Sprite3D sprt3D;
    /// <summary>
    /// Small glowing sphere that orbits the planet; DrawScreen copies its position into
    /// sprt3D.pointLightPos every frame.
    /// </summary>
    public Sprite3D sprt3Dsmall;
    /// <summary>
    /// Index of the selected location, or of a terrain point in the editor when selectedType is
    /// SELECT_TYPE_POINT; many paths index mapEditor.locations with it directly, so it must stay in
    /// range.
    /// </summary>
    public int cursorZoneID;
    /// <summary>
    /// Target rotation for the selected zone. While zoneRotFlag is set, DrawScreen slerps from
    /// zoneRotStartQ to this over one second starting at zoneRotTime.
    /// </summary>
    public Quaternion curZoneRotQ;
    public bool zoneRotFlag;
    public float zoneRotTime;
    public Quaternion zoneRotStartQ;
    /// <summary>
    /// Blink timer and step for the selected location's frame; DrawScreen cycles the step through 0
    /// to 4 every 0.25 s.
    /// </summary>
    public float curZoneCursorBlinkTime;
    public int curZoneCursorBlinkState;
    /// <summary>
    /// True when the current location runs a mini dialogue; clicks, mouse moves, keys, fire and
    /// arrows are then forwarded to DialogueRenderer.
    /// </summary>
    public bool curLocHaveDialogFlag;
    /// <summary>
    /// True for the two mini-game locations, which together with curLocHaveDialogFlag gates the
    /// reward animations in DrawLocationInfo.
    /// </summary>
    public bool curLocIsMini;
    /// <summary>
    /// Blink of newly unlocked locations after MakeCompleteLocation: six steps, 0.17 s apart, over
    /// the indices in newLocationList.
    /// </summary>
    public bool newLocBlinkFlag;
    public float newLocBlinkTime;
    public int newLocBlinkState;
    /// <summary>
    /// Blink of the road between the selected location and the highlighted one, six steps 0.1 s
    /// apart; callers skip to the end by setting roadBlinkState to 5 and roadBlinkTime 20 s in the
    /// past.
    /// </summary>
    public bool roadBlinkFlag;
    public float roadBlinkTime;
    public int roadBlinkState;
    public int roadBlinkID;
    /// <summary>
    /// One-shot flag read by PageNextPressScreen and PagePrevPressScreen: when set, the next page
    /// press leaves the full road blink running instead of skipping it, then clears the flag.
    /// </summary>
    public bool SLOW_ROAD_SELECT;
    /// <summary>
    /// Start time for all typewriter text on the screen; reset on mode switches and in InitLocation
    /// so text types again from the first character.
    /// </summary>
    public float typeTime;
    public Button menuButton;
    public Button invButton;
    public Button visitButton;
    public Button fightButton;
    public Button enterButton;
    public Button returnButton;
    public Button feedButton;
    public Button wishButton;
    public Button twitterButton;
    public Button quitButton;
    public Button roadButton;
    /// <summary>
    /// Whether the Visit button may appear in the location view; InitLocation sets it per location
    /// and ReturnFromMiniGame clears it after a win.
    /// </summary>
    public bool locShowVisitButton;
    /// <summary>
    /// When true, Enter on the map goes straight to PushVisit instead of opening the location view
    /// (set for the Inn and Shops).
    /// </summary>
    public bool locImmidiateOpenLoc;
    /// <summary>
    /// Appear animation started by OnEnterScreen; DrawScreen runs it for two seconds.
    /// </summary>
    public bool appearFlag;
    public float appearTime;
    /// <summary>
    /// The mini-game the player last entered, set in PushVisit before the mini-game screen opens so
    /// ReturnFromMiniGame credits the right one.
    /// </summary>
    public MiniOnMap curMini;
    public MiniOnMap mini1;
    public MiniOnMap mini2;
    public InfoWindow hintWin1;
    public bool planetHintFlag1;
    /// <summary>
    /// Ensures hintWin3 is shown at most once, in OnEnterScreen after the sea battle reaches 100
    /// percent.
    /// </summary>
    public bool planetHintFlag3;
    public InfoWindow hintWin2;
    public InfoWindow hintWin3;
    /// <summary>
    /// Tutorial state: tutHintID indexes tutHintWins, and while tutHintEmbargoFlag is set
    /// DrawScreen skips the hint window during the 0.6 s gap between steps.
    /// </summary>
    public bool tutHintFlag;
    public int tutHintID;
    public bool tutHintEmbargoFlag;
    public Color titleColor;
    public Color descColor;
    public Color locTitleColor;
    public Color battleColor;
    public Color battleFColor;
    /// <summary>
    /// Reward animation state shared by the StartGive methods and drawn in DrawLocationInfo, which
    /// plays at most one of them per frame in the order sprite, 3D sprite, cartridge, hero.
    /// </summary>
    public bool giveSpriteFlag;
    public bool giveCartridgeFlag;
    public bool giveSpriteStoned;
    /// <summary>
    /// Negative while a reward is still in its waiting phase; StartGiveSprite uses -1 and
    /// StartGiveSprite3D uses minus the start time, so t+giveSpriteTime gives the elapsed seconds.
    /// </summary>
    public float giveSpriteTime;
    public Sprite giveSprite;
    public Vector3 giveSpriteFrom;
    public Vector3 giveSpriteTo;
    public Cartridge giveCartridge;
    public bool giveSprite3DFlag;
    public Sprite3D giveSprite3D;
    public bool giveHeroFlag;
    public float giveHeroTime;
    /// <summary>
    /// Start time for the typed end-of-game texts drawn by DrawScreen.
    /// </summary>
    public float demoTime;
    public Color demoTextColor;
    /// <summary>
    /// Planet slide between map and location view, started by StartPlanetMove and played over 0.5 s
    /// in DrawScreen.
    /// </summary>
    public bool planetMoveFlag;
    public bool planetMoveToFlag;
    public float planetMoveTime;
    /// <summary>
    /// True in the planet view, false in the location view; switched only by SwitchToLocationMode
    /// and SwitchToPlanetMode.
    /// </summary>
    public bool ON_MAP = true;
    public int selectedType = SELECT_TYPE_POINT;
    public string curZoneTag = "";
    /// <summary>
    /// Location currently highlighted by hover, stick or page keys, or -1; Enter and fire move the
    /// selection to it.
    /// </summary>
    public int overCursorZoneID = -1;
    /// <summary>
    /// Position in the current location's connectID array used by the page keys to cycle through
    /// neighbours; MoveToLocation resets it to 0.
    /// </summary>
    public int dirLocConnectionID = -1;
    /// <summary>
    /// Indices unlocked by the last MakeCompleteLocation call, blinked by DrawScreen.
    /// </summary>
    public List<int> newLocationList = new List<int>();
    /// <summary>
    /// Marker flag per location strRes, rebuilt by SetupLocSigns and passed to sprt3D.DrawCaptions.
    /// </summary>
    public Dictionary<string,bool> locSigns = new Dictionary<string,bool>();
    /// <summary>
    /// Editor brush radius for terrain edits, changed in 0.025 steps by K and L with a floor of
    /// 0.025; heightStep is the height change per PageUp or PageDown.
    /// </summary>
    public float zoneRadius = 0.2f;
    public float heightStep = 0.03f;
    /// <summary>
    /// True hides the editor colour cursor and makes the planet sway by up to 5 degrees; C toggles
    /// it in the editor.
    /// </summary>
    public bool DISABLE_CURSOR = true;
    /// <summary>
    /// Default top row of the dialogue text; DrawLocationInfo moves the dialogue lower when the
    /// description runs past it.
    /// </summary>
    public float baseDialogTop = 18f;
    public List<InfoWindow> tutHintWins = new List<InfoWindow>();
    public List<Sprite> arrowSprites = new List<Sprite>();
    public string giveHeroString = "";
    /// <summary>
    /// Planet centre on the map; the location view shifts x by 13.
    /// </summary>
    public float planetX = 59f;
    public float planetY = 14.5f;

    /// <summary>
    /// Builds all widgets, registers the dialogue flags, loads the map and selects the starting
    /// location. mapEditor.LoadFromData must run before any locations index, and mini1 and mini2
    /// are only created after both InitLocation calls.
    /// </summary>
    public ScreenPlanet():base(Globals.SCREEN_PLANET){
        // Background effect; its pattern string is passed through as is.
        backEffect = new BackEffect(BackEffect.TYPE_TERMO_EMULATION,"-:-:-:*+g&@W");
        // Inventory button bound to Y; invButton and menuButton are turned off while a tutorial
        // hint is shown and back on in NextTutHint and OnLeaveScreen.
        invButton = new Button(1,"btnConsole",
            94f,28f,0f,5,3,1,4,
            new CallbackPuchButton(PushInventory),
            Key.Y,CS.CODE_BUTTON,true,
            "(#A0A0A0;Y#007000;)",
            false,true
        );
        menuButton = new Button(1,"btnMenu",
            94f,24f,-1f,5,3,1,4,
            new CallbackPuchButton(PushMenu),
            Key.M,CS.CODE_BUTTON_2,true,
            "M#202020;(#808080;☰#202020;)",
            false,true
        );
        // Visit and fight both call PushVisit: fight serves battle locations and visit the others,
        // and SetupButtons never enables both.
        visitButton = new Button( 1,"btnVisit",
            19f,4f,0f,5,3,3,4,
            new CallbackPuchButton(PushVisit),
            Key.Enter,CS.CODE_BUTTON_4,true,
            "Enter#202020;(#808080;A#202020;)",
            false,true
        );
        // fightButton and enterButton share Space; SetupButtons enables fight only for battle
        // locations and enter only for non-battle locations on the map, so one key never maps to
        // two live buttons.
        fightButton = new Button( 1,"btnStartCombat",
            15f,6f,0f,5,3,3,4,
            new CallbackPuchButton(PushVisit),
            Key.Space,CS.CODE_BUTTON_3,true,
            "Space#202020;(#808080;X#202020;)",
            false,true
        );
        // Return button bound to Escape, back from the location view to the planet view through
        // PushReturn.
        returnButton = new Button(1,"btnBackToPlanet",
            40f,4f,-1f,5,3,2,4,
            new CallbackPuchButton(PushReturn),
            Key.Escape,CS.CODE_BUTTON_1,true,
            "Esc#202020;(#808080;B#202020;)",
            false,true
        );
        enterButton = new Button(1,"btnEnterLocation",
            18f,6f,-1f,5,3,3,4,
            new CallbackPuchButton(PushEnter),
            Key.Space,CS.CODE_BUTTON_3,true,
            "Space#202020;(#808080;X#202020;)",
            false,true
        );
        
        // Registered with the base-class buttons list; the enabled flags set later decide which of
        // them are live.
        buttons.Add(menuButton);
        buttons.Add(invButton);
        buttons.Add(visitButton);
        buttons.Add(returnButton);
        buttons.Add(enterButton);
        buttons.Add(fightButton);
        
        // Label buttons with no key binding, used only by the end-of-game states; twitterButton
        // and roadButton share a position but MakeDemoDone enables the first and MakeEADone the
        // second.
        feedButton = new Button(0,"lblFeedback",
            15f,13f,0f,
            5,3,3,4,
            new CallbackPuchButton(PushFeedback),
            Key.None,0,true,
            "",
            false,true
        );
        wishButton = new Button(0,"lblWishlist",
            15f,7f,0f,
            5,3,3,4,
            new CallbackPuchButton(PushWishlist),
            Key.None,0,true,
            "",
            false,true
        );
        twitterButton = new Button(0,"lblTwitter",
            15f,3f,0f,
            5,3,3,4,
            new CallbackPuchButton(PushTwitter),
            Key.None,0,true,
            "",
            false,true
        );
        roadButton = new Button(0,"btnRoadmap",
            15f,3f,0f,
            5,3,3,4,
            new CallbackPuchButton(PushRoad),
            Key.None,0,true,
            "",
            false,true
        );
        quitButton = new Button(1,"btnQuit",
            34f,3f,0f,
            5,3,3,4,
            new CallbackPuchButton(PushQuit),
            Key.Escape,0,true,
            "Esc",
            false,true
        );
        buttons.Add(feedButton);
        buttons.Add(wishButton);
        buttons.Add(twitterButton);
        buttons.Add(roadButton);
        buttons.Add(quitButton);
        
        // All end-state buttons start disabled; MakeDemoDone, MakeEADone and the end-state
        // branches of DrawScreen turn them on.
        feedButton.enabled = false;
        wishButton.enabled = false;
        twitterButton.enabled = false;
        quitButton.enabled = false;
        roadButton.enabled = false;

        // hintWin2 is shown by ShowHint2 when every hero is dead, and hintWin3 once after the sea
        // battle is complete.
        hintWin1 = new InfoWindow(
			this,CS.CODE_INFO_WINDOW,
			1f,28f,-2f,
			40,27,
			"hintPlanet1",
			EndHint1,
			null,
			2,2
		);
        hintWin2 = new InfoWindow(
			this,CS.CODE_INFO_WINDOW,
			1f,19f,-2f,
			40,13,
			"locNoEnter",
			EndHint2,
			null,
			2,2
		);
        hintWin3 = new InfoWindow(
			this,CS.CODE_INFO_WINDOW,
			1f,28f,-2f,
			51,23,
			"hintPlanet3",
			EndHint3,
			null,
			2,2
		);

        // Six tutorial windows, indices 0 to 5, stepped by NextTutHint. Step 0 ends on entering
        // the start location, 1 on Enter, 2 on taking the start bonus, 3 on Return, 4 on arriving
        // at the sea and 5 on starting the sea battle.
        tutHintWins.Add(new InfoWindow(
			this,CS.CODE_INFO_WINDOW,
			37f,29f,-2f,
			45,10,
			"tutMapOne_1",
			null,
			null,
			1,1
		));
        tutHintWins.Add(new InfoWindow(
			this,CS.CODE_INFO_WINDOW,
			39f,29f,-2f,
			41,7,
			"tutMapOne_2",
			null,
			null,
			1,1
		));
        tutHintWins.Add(new InfoWindow(
			this,CS.CODE_INFO_WINDOW,
			39f,29f,-2f,
			43,9,
			"tutMapOne_3",
			null,
			null,
			1,1
		));
        tutHintWins.Add(new InfoWindow(
			this,CS.CODE_INFO_WINDOW,
			39f,29f,-2f,
			43,9,
			"tutMapOne_4",
			null,
			null,
			1,1
		));
        tutHintWins.Add(new InfoWindow(
			this,CS.CODE_INFO_WINDOW,
			37f,29f,-2f,
			45,8,
			"tutMapOne_5",
			null,
			null,
			1,1
		));
        tutHintWins.Add(new InfoWindow(
			this,CS.CODE_INFO_WINDOW,
			39f,29f,-2f,
			43,9,
			"tutMapOne_6",
			null,
			null,
			1,1
		));

        // Arrow order matters: DrawScreen uses index 3 for steps 1 and 5 and index 2 for step 3.
        arrowSprites.Add(new Sprite(Globals.cSprites.cs["DiagonalArrowRightUp"],0f,0f,-5f,true));
        arrowSprites.Add(new Sprite(Globals.cSprites.cs["DiagonalArrowLeftUp"],0f,0f,-5f,true));
        arrowSprites.Add(new Sprite(Globals.cSprites.cs["DiagonalArrowRight"],0f,0f,-5f,true));
        arrowSprites.Add(new Sprite(Globals.cSprites.cs["DiagonalArrowLeft"],0f,0f,-5f,true));

        // Planet starts at the map position with scale 14, lit by a point light whose position
        // DrawScreen later replaces every frame.
        sprt3D = new Sprite3D(planetX,planetY,20f);
        sprt3D.scaleVector = new Vector3(14f,14f,14f);
        sprt3D.lightMode = Sprite3D.LIGHT_MODE_GROUND;
        sprt3D.pointColor = Globals.HEX2Color("ff8800")*0.6f;
		sprt3D.havePointLight = true;
		sprt3D.pointLightPos = new Vector3(-10f,5f,20f);
        sprt3D.minColorK = 0.4f;
        sprt3D.aninOneFrameDur = 0.2f;

		// The orbiting sphere spins on its own and ignores lighting; its mesh parameters are
		// passed as given.
		sprt3Dsmall = new Sprite3D(30f,22f,20f);
		sprt3Dsmall.GenerateSphere(80,2f,2f,2f,"L*i*g*h*t*",Globals.HEX2Color("ffdf05"));
		sprt3Dsmall.rotFlag = true;
		sprt3Dsmall.lightFlag = false;
		sprt3Dsmall.dRotVector = new Vector3(-20f,-90f,0f);

        // The mini-game flags start false. The three visit flags are also registered in
        // visitResetFlags, so PushVisit into a battle clears them and the mini-games can be played
        // again.
        Globals.miniDialogFlags["HAVE_FIRST_WEAPON"] = false;
        Globals.miniDialogFlags["HAVE_RES_BAG"] = false;
        Globals.miniDialogFlags["HAVE_REPUTATION"] = false;
        Globals.miniDialogFlags["WAS_ONE_XYCOMB_WIN"] = false;
        Globals.miniDialogFlags["WAS_FOREST_WIN"] = false;
        Globals.miniDialogFlags["XYCOMB_VISITED_LOC_1"] = false;
        Globals.miniDialogFlags["XYCOMB_VISITED_LOC_2"] = false;
        Globals.miniDialogFlags["XYCOMB_VISITED_LOC_3"] = false;
        Globals.visitResetFlags.Add("XYCOMB_VISITED_LOC_1");
        Globals.visitResetFlags.Add("XYCOMB_VISITED_LOC_2");
        Globals.visitResetFlags.Add("XYCOMB_VISITED_LOC_3");
        
        // Location 0 is always unlocked and the battle locations are enabled before the geometry
        // goes to sprt3D.
        Globals.mapEditor.LoadFromData();
        cursorZoneID = 0;
        InitLocation(Globals.mapEditor.locations[cursorZoneID].strRes,cursorZoneID);
        Globals.mapEditor.SetLocState(cursorZoneID,1);
        Globals.mapEditor.EnableBattleLocation();
        Globals.mapEditor.ApplyTo3D(sprt3D);
        

        // The cursor then starts on location 1 with its rotation applied directly; zoneRotFlag
        // stays false, so there is no rotation animation.
        cursorZoneID = 1;
        
        InitLocation(Globals.mapEditor.locations[cursorZoneID].strRes,cursorZoneID);
        curZoneRotQ = Globals.mapEditor.GetRotationQuaternionForZone(cursorZoneID);
        
        selectedType = SELECT_TYPE_LOCATION;
        curZoneTag = Globals.mapEditor.locations[cursorZoneID].tag;
        // Blink state 3 with a 0.25 s delay makes the first tick land on step 4, which changes
        // nothing, and the cycle proper starts from 0 after that.
        curZoneCursorBlinkTime = Globals.frameStartTime+0.25f;
        curZoneCursorBlinkState = 3;
        
        Globals.mapEditor.MakeAllFramesUnLit(sprt3D);
        Globals.mapEditor.MakeAllRoadsUnLit(sprt3D);

        // mini1 and mini2 back the two mini-game locations; their wins, stage and complete fields
        // drive SetupLocSigns, InitLocation and DrawLocationInfo.
        mini1 = MiniOnMap.CreateMiniOnMap(0);
        mini2 = MiniOnMap.CreateMiniOnMap(1);
        
        flyCaption = new FlyCaption(3f,3f,3,new Color[]{
            Globals.HEX2Color("FF2200"),
            Globals.HEX2Color("00FF00"),
            Globals.HEX2Color("FF9900")
        });
        
        titleColor = Globals.HEX2Color("eeeeee");
        descColor = Globals.HEX2Color("006970")*1.1f;
        locTitleColor = Globals.HEX2Color("00cfde");
        battleColor =  Globals.HEX2Color("ff4400");
        battleFColor =  Globals.HEX2Color("880900");
        
        demoTextColor = Globals.HEX2Color("0085de");
    }

    /// <summary>
    /// Hides every tutorial window and its label.
    /// </summary>
    public void DisableAllTutHints(){
        for(int i=0;i<tutHintWins.Count;i++){
            tutHintWins[i].enabled = false;
            tutHintWins[i].label.enabled = false;
        }
    }
    /// <summary>
    /// Shows hint hid alone and locks the inventory and menu buttons until the tutorial ends.
    /// </summary>
    public void EnableTutHint(int hid){
        tutHintID = hid;
        DisableAllTutHints();
        tutHintWins[hid].enabled = true;
        tutHintWins[hid].label.enabled = true;
        
        invButton.enabled = false;
        menuButton.enabled = false;
    }
    /// <summary>
    /// Advances the tutorial. Past the last window (for example tutHintID 5 becoming 6 with six
    /// windows) it ends the tutorial and unlocks inventory and menu; otherwise the next window
    /// appears 0.6 s later through StopTutEmbargo.
    /// </summary>
    public void NextTutHint(){
        DisableAllTutHints();
        tutHintID++;
        if(tutHintID >= tutHintWins.Count){
            tutHintFlag = false;
            invButton.enabled = true;
            menuButton.enabled = true;
            return;
        }
        tutHintEmbargoFlag = true;
        Globals.CreateDelayCall(this,"StopTutEmbargo",0.6f);
    }
    /// <summary>
    /// Delayed-call target: lifts the embargo so DrawScreen draws hints again, then shows the
    /// current step.
    /// </summary>
    public void StopTutEmbargo(){
        tutHintEmbargoFlag = false;
        EnableTutHint(tutHintID);
    }

    /// <summary>
    /// Two passes. The first pass, with first set, turns all four action buttons off and schedules
    /// itself 0.05 s later with first false; that second pass enables them from the current
    /// location, ON_MAP and tutorial state.
    /// </summary>
    public void SetupButtons(bool first=true){
        if(first){
            visitButton.enabled = false;
            fightButton.enabled = false;
            returnButton.enabled = false;
            enterButton.enabled = false;
            Globals.CreateDelayCall(this,"SetupButtons",0.05f,new object[]{false});
        }else{
            // Battle location: only Fight, and only while completion is below 100; the sea battle
            // also needs HAVE_FIRST_WEAPON.
            if(Globals.mapEditor.locations[cursorZoneID].isBattle){
                visitButton.enabled = false;
                fightButton.enabled = Globals.mapEditor.locations[cursorZoneID].completed < 100;
                returnButton.enabled = false;
                enterButton.enabled = false;
                if(Globals.mapEditor.locations[cursorZoneID].strRes == "locnameSea"){
                    if(fightButton.enabled){
                        fightButton.enabled = Globals.miniDialogFlags["HAVE_FIRST_WEAPON"];
                    }
                }
            }else if(ON_MAP){
                visitButton.enabled = false;
                fightButton.enabled = false;
                returnButton.enabled = false;
                enterButton.enabled = true;
                if(tutHintFlag && IS_FLAG("START_BONUS_GOT")){
                    enterButton.enabled = false;
                }
            }else{
                visitButton.enabled = locShowVisitButton;
                fightButton.enabled = false;
                returnButton.enabled = true;
                enterButton.enabled = false;
                
                if(tutHintFlag && !IS_FLAG("START_BONUS_GOT")){
                    returnButton.enabled = false;
                }

                if(Globals.demoGameState == Globals.DEMO_STATUS_OVER){
                    returnButton.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// DrawScreen reads these to ease the planet over 0.5 s: toFlag true moves x from planetX to
    /// planetX+13 and scale from 14 to 11, and false reverses it.
    /// </summary>
    public void StartPlanetMove(bool toFlag){
        planetMoveFlag = true;
        planetMoveToFlag = toFlag;
        planetMoveTime = Globals.frameStartTime;
    }

    /// <summary>
    /// Opens the location view: slides the planet right, restarts typed text and runs the two-pass
    /// button setup.
    /// </summary>
    public void SwitchToLocationMode(){
        ON_MAP = false;
        StartPlanetMove(true);
        typeTime = Globals.frameStartTime;
        SetupButtons(true);
    }
    /// <summary>
    /// Back to the planet view, the mirror of SwitchToLocationMode.
    /// </summary>
    public void SwitchToPlanetMode(){
        ON_MAP = true;
        StartPlanetMove(false);
        typeTime = Globals.frameStartTime;
        SetupButtons(true);
    }

    /// <summary>
    /// Called after a mini-game. Any win sets WAS_ONE_XYCOMB_WIN; if the forest battle was already
    /// won, the game ends through MakeEADone and no prize is processed. Location markers are
    /// rebuilt in every case except that early return.
    /// </summary>
    public void ReturnFromMiniGame(bool isWin){
        AutoSave.MarkDirty();
        if(isWin){
            Globals.miniDialogFlags["WAS_ONE_XYCOMB_WIN"] = true;
            if(IS_FLAG("WAS_FOREST_WIN")){
                MakeEADone();
                return;
            }
        }
        // Prize stages: each win counts toward stageLimits[stage]. With limits {2,3}, two wins
        // grant prize 0 and move to stage 1; three more grant prize 1, stage becomes 2, which is
        // at the array length, so complete is set and stage is clamped back to 1 to keep later
        // index reads in range.
        if(isWin && !curMini.complete){
            curMini.wins++;
            if(curMini == mini1){
                Globals.miniDialogFlags["XYCOMB_VISITED_LOC_1"] = true;
            }
            if(curMini == mini2){
                Globals.miniDialogFlags["XYCOMB_VISITED_LOC_2"] = true;
            }
            // The map was entered before this call; a won game blocks Visit until the next visit.
            locShowVisitButton = false;
            // The prize type in stagePrizes[stage] decides the cast of prizes[stage] and which
            // list receives it.
            if(curMini.wins >= curMini.stageLimits[curMini.stage]){
                switch(curMini.stagePrizes[curMini.stage]){
                    case MiniPrizeTypes.Thing:
                        Thing t = (Thing)curMini.prizes[curMini.stage];
                        Globals.thingList.Add(t);
                        StartGiveSprite(t.mainSprite.cs);
                        break;
                    case MiniPrizeTypes.Cartridge:
                        Cartridge c = (Cartridge)curMini.prizes[curMini.stage];
                        Globals.cartridgeList.Add(c);
                        // The animation receives the list's last element, which is the cartridge
                        // just added.
                        StartGiveCartridge(Globals.cartridgeList[Globals.cartridgeList.Count-1]);
                        break;
                    case MiniPrizeTypes.Schematic:
                        Schematic s = (Schematic)curMini.prizes[curMini.stage];
                        Globals.schematics.Add(s);
                        // A schematic is recorded in three places: the schematics list, the owned
                        // list and the order list.
                        Globals.schematicsHave.Add(Globals.schematics[Globals.schematics.Count-1]);
                        Schematic.AddToOrder(Globals.schematics[Globals.schematics.Count-1]);
                        StartGiveSprite(s.iconSprite.cs,true);
                        break;
                }
                curMini.stage++;
                curMini.wins = 0;
                if(curMini.stage >= curMini.stageLimits.Length){
                    curMini.complete = true;
                    curMini.stage = curMini.stageLimits.Length-1;
                }
                // After a prize, Visit is hidden right away as well as for the next SetupButtons
                // pass.
                visitButton.enabled = false;
                locShowVisitButton = false;
            }
        }
        SetupLocSigns();
    }

    /// <summary>
    /// 3D reward: the sprite wobbles in place at giveSpriteFrom, then after 1.2 s
    /// StartGiveSprite3DMove switches it to a one-second flight to the top-right corner.
    /// </summary>
    public void StartGiveSprite3D(Sprite3D sprt3D){
        giveSprite3DFlag = true;
        // Stored negated, so DrawLocationInfo gets the elapsed seconds for the wobble as
        // t+giveSpriteTime.
        giveSpriteTime = -Globals.frameStartTime;
        giveSpriteFrom = new Vector3(15f,10f,0f);
        giveSpriteTo = new Vector3(96f,30f,0f);
        giveSprite3D = sprt3D;
        Globals.CreateDelayCall(this,"StartGiveSprite3DMove",1.2f); 
    }

    /// <summary>
    /// A non-negative time switches DrawLocationInfo from the wobble phase to the flight phase.
    /// </summary>
    public void StartGiveSprite3DMove(){
        giveSpriteTime = Globals.frameStartTime;
    }

    /// <summary>
    /// Sprite reward: the sprite appears centred near (15,13), blinks at 0, 0.2, 0.4 and 0.6 s, and
    /// flies to (96,30) from 1.2 s on. With cartridge true it gets a stonedColor and is drawn with
    /// the extra 0.8 argument.
    /// </summary>
    public void StartGiveSprite(CS cs,bool cartridge=false){
        giveSpriteFlag = true;
        // -1 keeps DrawLocationInfo from moving the sprite until StartGiveSpriteMove stores a real
        // start time.
        giveSpriteTime = -1f;
        // Centres the sprite on (15,13): a 4-column, 2-row sprite starts at x 13 and y 14.
        giveSpriteFrom = new Vector3(15f-0.5f*cs.cols,13f+0.5f*cs.rows,-8f);
        giveSpriteTo = new Vector3(96f,30f,-8f);

        giveSprite = new Sprite(cs,giveSpriteFrom.x,giveSpriteFrom.y,giveSpriteFrom.z);
        giveSprite.SetBlink(Color.white,0.1f);
        if(cartridge){
            giveSprite.stonedColor = Globals.HEX2Color("892ca5");
        }
        giveSpriteStoned = cartridge;
        
        Globals.CreateDelayCall(giveSprite,"SetBlink",0.2f,new object[]{Color.white,0.1f});
        Globals.CreateDelayCall(giveSprite,"SetBlink",0.4f,new object[]{Color.white,0.1f});
        Globals.CreateDelayCall(giveSprite,"SetBlink",0.6f,new object[]{Color.white,0.1f});
        
        Globals.CreateDelayCall(this,"StartGiveSpriteMove",1.2f); 
    }
    public void StartGiveSpriteMove(){
        giveSpriteTime = Globals.frameStartTime;
    }


    /// <summary>
    /// Cartridge reward: no waiting phase is set here; DrawLocationInfo holds the cartridge still
    /// for the first second and flies it over the second.
    /// </summary>
    public void StartGiveCartridge(Cartridge crt){
        giveCartridgeFlag = true;
        giveSpriteTime = Globals.frameStartTime;
        giveSpriteFrom = new Vector3(15f,13f,-8f);
        giveSpriteTo = new Vector3(96f,30f,-8f);
        giveCartridge = crt;
    }
    /// <summary>
    /// Hero heal display: hero sprites are spaced 6 apart and centred around x 12, so with two
    /// heroes giveSpriteTo.x is 9 and they sit at 9 and 15. The +hp captions follow 0.6 s later.
    /// </summary>
    public void StartGiveHeroHP(int hp){
        giveHeroFlag = true;
        giveHeroTime = Globals.frameStartTime;
        giveSpriteTo = new Vector3(15f-Globals.heroSubList.Count*3f,5f,-8f);

        Globals.CreateDelayCall(this,"StartGiveHPGive",0.6f,new object[]{hp});
    }
    /// <summary>
    /// One "+hp" caption per hero, above each sprite position used by the hero animation.
    /// </summary>
    public void StartGiveHPGive(int hp){
        for(int i=0;i<Globals.heroSubList.Count;i++){
            flyCaption.Add("+"+hp.ToString(),giveSpriteTo.x+i*6f,giveSpriteTo.y+1f,-8f,-0.5f,2.5f,CS.CODE_FLY_CAPTION);
        }
    }
    /// <summary>
    /// Same hero animation as the heal, with a single text caption 0.6 s later; cid selects the
    /// caption style.
    /// </summary>
    public void StartGiveHeroString(string str,int cid=CS.CODE_FLY_CAPTION){
        giveHeroFlag = true;
        giveHeroTime = Globals.frameStartTime;
        giveSpriteTo = new Vector3(15f-Globals.heroSubList.Count*3f,5f,-8f);
        Globals.CreateDelayCall(this,"StartGiveStringGive",0.6f,new object[]{str,cid});
    }
    /// <summary>
    /// Centres the caption around x 13: an 8-character string starts at x 9.
    /// </summary>
    public void StartGiveStringGive(string str,int cid=CS.CODE_FLY_CAPTION){
        flyCaption.Add(str,13f-0.5f*str.Length,6f,-8f,-0.5f,2.5f,cid,true);
    }

    /// <summary>
    /// Places the editor screen's four colorCursorGOS markers around (xx,yy): indices 0 and 1 are
    /// 0.6 to the left and right, 2 and 3 are 0.5 below and above, and each is lifted by 0.03.
    /// </summary>
    public void SetCursorPos(float xx,float yy,float zz){
        ((ScreenEditor)Globals.screens[Globals.SCREEN_EDITOR]).colorCursorGOS[0].SetPos(xx-0.6f,yy+0.03f,xx);
        ((ScreenEditor)Globals.screens[Globals.SCREEN_EDITOR]).colorCursorGOS[1].SetPos(xx+0.6f,yy+0.03f,xx);
        ((ScreenEditor)Globals.screens[Globals.SCREEN_EDITOR]).colorCursorGOS[2].SetPos(xx,yy-0.5f+0.03f,xx);
        ((ScreenEditor)Globals.screens[Globals.SCREEN_EDITOR]).colorCursorGOS[3].SetPos(xx,yy+0.5f+0.03f,xx);
    }
    /// <summary>
    /// Shows or hides the editor screen's cursor markers; the editor screen must already exist in
    /// Globals.screens.
    /// </summary>
    public void ShowCursor(){
        for(int i=0;i<((ScreenEditor)Globals.screens[Globals.SCREEN_EDITOR]).colorCursorGOS.Count;i++){
            ((ScreenEditor)Globals.screens[Globals.SCREEN_EDITOR]).colorCursorGOS[i].Show();
        }
    }
    public void HideCursor(){
        for(int i=0;i<((ScreenEditor)Globals.screens[Globals.SCREEN_EDITOR]).colorCursorGOS.Count;i++){
            ((ScreenEditor)Globals.screens[Globals.SCREEN_EDITOR]).colorCursorGOS[i].Hide();
        }
    }

    /// <summary>
    /// Gamepad stick: asks the map for the neighbour in the stick direction and highlights it. A
    /// negative result is ignored, and the road blink is skipped to its final lit step.
    /// </summary>
    public void StickMove(Vector2 v){
        if(cursorZoneID < 0){
            return;
        }
        int resID = Globals.mapEditor.SelectNeighborByStickInput(cursorZoneID,v);
        if(resID < 0){
            return;
        }
        SelectCoverLocation(resID);
        roadBlinkTime = Globals.frameStartTime-20f;
        roadBlinkState = 5;        
    }

    public void EndHint1(InfoWindow win){
        
    }
    public void EndHint2(InfoWindow win){
        
    }
    public void EndHint3(InfoWindow win){
        
    }

    /// <summary>
    /// Demo end: hides all gameplay buttons, enables and makes selectable the feedback, wishlist,
    /// social and quit buttons, puts the button cursor on one of them and starts the typed end text
    /// clock.
    /// </summary>
    public void MakeDemoDone(){
        Globals.demoGameState = 3;
        
        menuButton.enabled = false;
        invButton.enabled = false;
        visitButton.enabled = false;
        returnButton.enabled = false;
        enterButton.enabled = false;
        fightButton.enabled = false;

        feedButton.enabled = true;
        wishButton.enabled = true;
        twitterButton.enabled = true;
        quitButton.enabled = true;
        
        feedButton.selectable = true;
        wishButton.selectable = true;
        twitterButton.selectable = true;
        quitButton.selectable = true;

        EnableCursor(-5f);
        AutoSelectCursorButton();

        demoTime = Globals.frameStartTime;
    }
    /// <summary>
    /// Early-access end: setting DEMO_STATUS_OVER makes every input handler here return early and
    /// DrawScreen draw only the end texts and end buttons. Queued saves are cleared before the save
    /// is deleted.
    /// </summary>
    public void MakeEADone(){
        Globals.demoGameState = Globals.DEMO_STATUS_OVER;
        
        menuButton.enabled = false;
        invButton.enabled = false;
        visitButton.enabled = false;
        returnButton.enabled = false;
        enterButton.enabled = false;
        fightButton.enabled = false;

        feedButton.enabled = true;
        quitButton.enabled = true;
        roadButton.enabled = true;
        
        feedButton.selectable = true;
        quitButton.selectable = true;
        roadButton.selectable = true;

        EnableCursor(-5f);
        AutoSelectCursorButton();

        demoTime = Globals.frameStartTime;

		AsyncSaveManager.ClearPending();
		SaveManager.DeleteSave();
    }
    /// <summary>
    /// Opens the roadmap screen; only reachable in the early-access end state, where roadButton is
    /// enabled.
    /// </summary>
    public void PushRoad(Button btn){
        Globals.ChangeToScreen(Globals.SCREEN_ROADMAP);
    }
    /// <summary>
    /// Opens the feedback form chosen by Globals.curLNG: one for "ru", one for "zh" and "zhc", and
    /// a default for every other language.
    /// </summary>
    public void PushFeedback(Button btn){
        if(Globals.curLNG == "ru"){
            Application.OpenURL("https://docs.google.com/forms/d/e/FORM_ID_RU/viewform?usp=pp_url&entry.ENTRY_ID=300");
        }else if(Globals.curLNG == "zh" || Globals.curLNG == "zhc"){
            Application.OpenURL("https://docs.google.com/forms/d/e/FORM_ID_ZH/viewform?usp=pp_url&entry.ENTRY_ID=300");
        }else{
            Application.OpenURL("https://docs.google.com/forms/d/e/FORM_ID_EN/viewform?usp=pp_url&entry.ENTRY_ID=300");
        }
    }
    /// <summary>
    /// Opens the external social and store pages from the demo end state.
    /// </summary>
    public void PushTwitter(Button btn){
        Application.OpenURL("https://x.com/example_studio");
    }
    public void PushMoreInfo(Button btn){
    }
    public void PushWishlist(Button btn){
        Application.OpenURL("https://store.steampowered.com/app/STEAM_APP_ID/Effulgence_RPG/");
    }
    public void PushQuit(Button btn){
        Globals.main.QuitGame();
    }

    /// <summary>
    /// Sets a 0.1 s click embargo on real time, records that the menu was opened from here and sets
    /// TITLE_ESCAPE_FLAG before switching, then forces a save.
    /// </summary>
    public void PushMenu(Button btn){
        Globals.controlsInput.clickEmbargoTime = Time.realtimeSinceStartup+0.1f;
        Globals.menuFrom = Globals.SCREEN_PLANET;
        Globals.TITLE_ESCAPE_FLAG = true;
        Globals.ChangeToScreen(Globals.SCREEN_MENU);
        
        AutoSave.ForceSave();

    }
    /// <summary>
    /// consoleFrom records the planet, which OnEnterScreen checks to keep the music running on
    /// return.
    /// </summary>
    public void PushInventory(Button btn){
        Globals.consoleFrom = Globals.SCREEN_PLANET;
        Globals.ChangeToScreen(Globals.SCREEN_INVENTORY);
    }

    /// <summary>
    /// True when no hero in heroSubList has positive HP; an empty list also counts as all dead.
    /// </summary>
    public bool IsAllHeroDead(){
        for(int i=0;i<Globals.heroSubList.Count;i++){
            if(Globals.heroSubList[i].curHP > 0){
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Shows the no-entry hint 0.1 s later with a 0.2 s click embargo.
    /// </summary>
    public void ShowHint2(){
        Globals.controlsInput.clickEmbargoTime = Time.realtimeSinceStartup+0.2f;
        Globals.CreateDelayCall(hintWin2, "Show", 0.1f, new object[]{true});
    }

    /// <summary>
    /// Back to the planet view; in tutorial step 3 this advances the tutorial.
    /// </summary>
    public void PushReturn(Button btn){
        SwitchToPlanetMode();
        if(tutHintFlag && tutHintID == 3){
            NextTutHint();
        }
    }
    
    /// <summary>
    /// Enter on the map. It does nothing while the planet is rotating; Inn and Shops skip the
    /// location view and visit directly; otherwise the location view opens and tutorial step 1
    /// advances.
    /// </summary>
    public void PushEnter(Button btn){
        if(zoneRotFlag){
            return;
        }
        if(locImmidiateOpenLoc){
            PushVisit(null);
            return;
        }
        SwitchToLocationMode();
        if(tutHintFlag && tutHintID == 1){
            NextTutHint();
        }
    }
    /// <summary>
    /// Visits the selected location. Guards: a location must be selected, the cursor valid and no
    /// rotation running. A save is forced before any screen switch, and each strRes then picks its
    /// target screen.
    /// </summary>
    public void PushVisit(Button btn){
        if(selectedType != SELECT_TYPE_LOCATION){
            return;
        }
        if(cursorZoneID < 0){
            return;
        }
        if(zoneRotFlag){
            return;
        }
        string loc = Globals.mapEditor.locations[cursorZoneID].strRes;
        // Visiting a battle opens the once-per-visit offers again ("Come back after your next battle").
        if(Globals.mapEditor.locations[cursorZoneID].isBattle && !IsAllHeroDead()) foreach(string f in Globals.visitResetFlags) Globals.miniDialogFlags[f] = false;
        AutoSave.ForceSave();
        // Battles need a living hero, otherwise hintWin2 is shown. The battle screen id goes into
        // preBattleToScreenID so the hero-select screen knows where to go next.
        if(loc == "locnameSea"){
            if(IsAllHeroDead()){
                ShowHint2();
                return;
            }
            // The last map hint (start combat) ends the map tutorial.
            if(tutHintFlag && tutHintID == 5){
                NextTutHint();
            }
            Globals.preBattleToScreenID = Globals.SCREEN_BATTLESEA;
            Globals.preBattleFrom = Globals.SCREEN_PLANET;
            Globals.ChangeToScreen(Globals.SCREEN_HEROSELECT);
            
            // With no cartridges, ChangeToScreen is called a second time with the battle screen
            // itself.
            if(Globals.cartridgeList.Count == 0){
                Globals.ChangeToScreen(Globals.preBattleToScreenID);
            }
            Globals.StartZCUT();
        }
        if(loc == "locnameInn"){
            Globals.ChangeToScreen(Globals.SCREEN_INN);
        }
        if(loc == "locnameShops"){
            Globals.ChangeToScreen(Globals.SCREEN_SHOP);
        }
        if(loc == "locnameHighway"){
            if(IsAllHeroDead()){
                ShowHint2();
                return;
            }
            Globals.preBattleToScreenID = Globals.SCREEN_BATTLEHIGHWAY;
            Globals.preBattleFrom = Globals.SCREEN_PLANET;
            Globals.ChangeToScreen(Globals.SCREEN_HEROSELECT);
            Globals.StartZCUT();
        }
        // curMini must be set before the game starts, since ReturnFromMiniGame updates whichever
        // mini it points to.
        if(loc == "locnameMini1"){
            curMini = mini1;
            ((ScreenXyComb)Globals.screens[Globals.SCREEN_MINIGAME]).CreateNewGame();
            Globals.ChangeToScreen(Globals.SCREEN_MINIGAME);
            Globals.StartZCUT();
        }
        if(loc == "locnameForest"){
            if(IsAllHeroDead()){
                ShowHint2();
                return;
            }
            Globals.preBattleToScreenID = Globals.SCREEN_BATTLEFOREST;
            Globals.preBattleFrom = Globals.SCREEN_PLANET;
            Globals.ChangeToScreen(Globals.SCREEN_HEROSELECT);
            Globals.StartZCUT();
        }
        if(loc == "locnameMini2"){
            curMini = mini2;
            ((ScreenXyComb)Globals.screens[Globals.SCREEN_MINIGAME]).CreateNewGame();
            Globals.ChangeToScreen(Globals.SCREEN_MINIGAME);
            Globals.StartZCUT();
        }
    }

    /// <summary>
    /// Missing keys read as false; several other places index miniDialogFlags directly and so need
    /// the key to exist.
    /// </summary>
    public bool IS_FLAG(string s){
        if(!Globals.miniDialogFlags.ContainsKey(s)){
            return false;
        }
        return Globals.miniDialogFlags[s];
    }

    /// <summary>
    /// Rebuilds every location's marker. Each strRes first gets false; most rules then also require
    /// state &gt; 0, meaning unlocked. Example: for the start location with SEA_COMPLETE false and
    /// START_BONUS_GOT false, the marker is true.
    /// </summary>
    public void SetupLocSigns(){
        locSigns.Clear();
        string locTag;
        for(int i=0;i<Globals.mapEditor.locations.Count;i++){
            locTag = Globals.mapEditor.locations[i].strRes;
            locSigns[locTag] = false;
            // The start location's marker follows the start bonus until the sea is completed, then
            // the sea bonus.
            if(locTag == "locnameStart"){
                if(IS_FLAG("SEA_COMPLETE")){
                    locSigns[locTag] = !IS_FLAG("SEA_BONUS_GOT");
                }else{
                    locSigns[locTag] = !IS_FLAG("START_BONUS_GOT");
                }
            }
            if(locTag == "locnameSea"){
                locSigns[locTag] = (Globals.mapEditor.locations[i].state > 0) 
                && Globals.mapEditor.locations[i].completed < 100 
                && IS_FLAG("HAVE_FIRST_WEAPON");
            }
            if(locTag == "locnameWell1"){
                locSigns[locTag] = (Globals.mapEditor.locations[i].state > 0) 
                && !IS_FLAG("WAS_VISIT_WELL1");
            }
            // The Inn is marked if any hero has unspent upgrade points.
            if(locTag == "locnameInn"){
                for(int h=0;h<Globals.heroList.Count;h++){
                    if(Globals.heroList[h].upgradePoints > 0){
                        locSigns[locTag] =(Globals.mapEditor.locations[i].state > 0);
                        break;
                    }
                }
            }
            // Shops are marked when any shop slot j has its "__cartridge_shop_j" flag false and a
            // changeCntList count of at least 2; these flags are indexed directly, so they must
            // exist for every slot.
            if(locTag == "locnameShops"){
                for(int j=0;j<((ScreenShopInside)Globals.screens[Globals.SCREEN_SHOPINSIDE]).slotRects3.Count;j++){
                    if(!Globals.miniDialogFlags["__cartridge_shop_"+j.ToString()]
                    && ((ScreenShopInside)Globals.screens[Globals.SCREEN_SHOPINSIDE]).changeCntList[j] >= 2){
                        locSigns[locTag] = (Globals.mapEditor.locations[i].state > 0);
                        break;
                    }
                }
                
            }
            if(locTag == "locnameHighway"){
                locSigns[locTag] = (Globals.mapEditor.locations[i].state > 0) && Globals.mapEditor.locations[i].completed < 100;
            }
            if(locTag == "locnameCartridge1"){
                locSigns[locTag] = (Globals.mapEditor.locations[i].state > 0) 
                && !IS_FLAG("TOWER_GOT");
            }
            if(locTag == "locnameBuff1"){
                locSigns[locTag] = (Globals.mapEditor.locations[i].state > 0) 
                && !IS_FLAG("WAS_VISIT_BUFF1");
            }
            if(locTag == "locnameTXT1"){
                locSigns[locTag] = (Globals.mapEditor.locations[i].state > 0)  
                && !IS_FLAG("DATA_CENTER1_DOWNLOADED");
            }
            // Mini-game markers show while the mini is unfinished and not yet played since the
            // last battle visit reset its flag.
            if(locTag == "locnameMini1"){
                locSigns[locTag] = (Globals.mapEditor.locations[i].state > 0) 
                && !mini1.complete
                && !IS_FLAG("XYCOMB_VISITED_LOC_1");
            }
            if(locTag == "locnameTXT2"){
                locSigns[locTag] = (Globals.mapEditor.locations[i].state > 0)  
                && !IS_FLAG("DATA_CENTER2_DOWNLOADED");
            }
            if(locTag == "locnameWell2"){
                locSigns[locTag] = (Globals.mapEditor.locations[i].state > 0) 
                && !IS_FLAG("WAS_VISIT_WELL2");
            }
            if(locTag == "locnameForest"){
                locSigns[locTag] = (Globals.mapEditor.locations[i].state > 0) 
                 && Globals.mapEditor.locations[i].completed < 100
                 && IS_FLAG("WAS_ONE_XYCOMB_WIN");
            }
            if(locTag == "locnameBuff2"){
                locSigns[locTag] = (Globals.mapEditor.locations[i].state > 0) 
                && !IS_FLAG("WAS_VISIT_BUFF2");
            }
            if(locTag == "locnameMini2"){
                locSigns[locTag] = (Globals.mapEditor.locations[i].state > 0) 
                && !mini2.complete
                && !IS_FLAG("XYCOMB_VISITED_LOC_2");
            }
            // The comm location stays marked until both of its downloads are taken.
            if(locTag == "locnameCartridge2"){
                locSigns[locTag] = (Globals.mapEditor.locations[i].state > 0) 
                && (!IS_FLAG("COMM_SHURI_GOT") || !IS_FLAG("COMM_BADA_GOT"));
            }
            if(locTag == "locnamePlasma"){
                locSigns[locTag] = (Globals.mapEditor.locations[i].state > 0) && Globals.mapEditor.locations[i].completed < 100;
            }
            if(locTag == "locnameHarpy"){
                locSigns[locTag] = (Globals.mapEditor.locations[i].state > 0) && Globals.mapEditor.locations[i].completed < 100;
            }
        }
    }

    /// <summary>
    /// Callback for mini-dialogue choices. Each id sets the flag its dialogue checks, restarts the
    /// dialogue, grants the reward and starts its animation; SetupLocSigns at the end refreshes the
    /// markers, and the autosave is marked dirty first.
    /// </summary>
    public void MiniDialogCallback(string id){
        Debug.Log("Call: "+id);
        AutoSave.MarkDirty();
        switch(id){
            // Start bonus: a blaster goes to the first hero and its schematic is recorded. In
            // tutorial step 2 the tutorial advances and Return is enabled at once, without waiting
            // for SetupButtons.
            case "GET_START_BONUS":
                Globals.miniDialogFlags["START_BONUS_GOT"] = true;
                Globals.miniDialogFlags["HAVE_FIRST_WEAPON"] = true;
                DialogueRenderer.ReStart();
                Globals.thingList.Add(ThingBlaster.Create(1));
                Globals.heroList[0].AddThing(Globals.thingList[Globals.thingList.Count-1]);
                StartGiveSprite(Globals.cSprites.cs["ShortBlaster"]);
                Schematic s = new Schematic(1,1,1,Globals.cSprites.cs["ShortBlaster"],null,"thngBlasterShort");
                Globals.schematics.Add(s);
                Globals.schematicsHave.Add(Globals.schematics[Globals.schematics.Count-1]);
                Schematic.AddToOrder(Globals.schematics[Globals.schematics.Count-1]);
                if(tutHintFlag && tutHintID == 2){
                    NextTutHint();
                    returnButton.enabled = true;
                }
                break;
            case "GET_SEA_BONUS":
                Globals.miniDialogFlags["SEA_BONUS_GOT"] = true;
                DialogueRenderer.ReStart();
                Globals.cartridgeList.Add(new Cartridge(Cartridge.TYPE_SHIELD));
                StartGiveCartridge(Globals.cartridgeList[Globals.cartridgeList.Count-1]);
                break;
            // Both well choices heal every hero in heroSubList by 50 or 100 with even odds; the
            // second well's choices use 90 or 150.
            case "GET_WELL1_1":
            case "GET_WELL1_2":
                Globals.miniDialogFlags["WAS_VISIT_WELL1"] = true;
                DialogueRenderer.ReStart();
                int wellHeal = Globals.Range(0f,1f) < 0.5f ? 50 : 100;
                for(int i=0;i<Globals.heroSubList.Count;i++){ 
                    Globals.heroSubList[i].TakeHeal(wellHeal,null);
                }
                StartGiveHeroHP(wellHeal);
                break;
            case "GET_WELL2_1":
            case "GET_WELL2_2":
                Globals.miniDialogFlags["WAS_VISIT_WELL2"] = true;
                DialogueRenderer.ReStart();
                int wellHeal2 = Globals.Range(0f,1f) < 0.5f ? 90 : 150;
                for(int i=0;i<Globals.heroSubList.Count;i++){ 
                    Globals.heroSubList[i].TakeHeal(wellHeal2,null);
                }
                StartGiveHeroHP(wellHeal2);
                break;  
            // Each buff choice turns on a Globals buff switch and stores its fraction, for example
            // 0.20 for accuracy, and shows a caption over the heroes.
            case "GET_BUFF1_1":
                Globals.miniDialogFlags["WAS_VISIT_BUFF1"] = true;
                DialogueRenderer.ReStart();
                StartGiveHeroString(Globals.S("propAccuracy")+" +20%");
                Globals.BUFF_accuracy = true; 
                Globals.BUFF_accuracy_value = 0.20f; 
                break;  
            case "GET_BUFF1_2":
                Globals.miniDialogFlags["WAS_VISIT_BUFF1"] = true;
                DialogueRenderer.ReStart();
                StartGiveHeroString("PING -15%");
                Globals.BUFF_ping = true; 
                Globals.BUFF_ping_value = 0.15f; 
                break;  
            case "GET_BUFF1_3":
                Globals.miniDialogFlags["WAS_VISIT_BUFF1"] = true;
                DialogueRenderer.ReStart();
                StartGiveHeroString("EXP +10%");
                Globals.BUFF_exp = true; 
                Globals.BUFF_exp_value = 0.20f; 
                break;  
            case "GET_BUFF2_1":
                Globals.miniDialogFlags["WAS_VISIT_BUFF2"] = true;
                DialogueRenderer.ReStart();
                StartGiveHeroString(Globals.S("propAiming")+" +40%");
                Globals.BUFF_aiming = true; 
                Globals.BUFF_aiming_value = 0.40f; 
                break;  
            case "GET_BUFF2_2":
                Globals.miniDialogFlags["WAS_VISIT_BUFF2"] = true;
                DialogueRenderer.ReStart();
                StartGiveHeroString(Globals.S("sn6")+" +25%");
                Globals.BUFF_talent = true; 
                Globals.BUFF_talent_value = 0.25f; 
                break;  
            case "GET_BUFF2_3":
                Globals.miniDialogFlags["WAS_VISIT_BUFF2"] = true;
                DialogueRenderer.ReStart();
                StartGiveHeroString(Globals.S("sn5")+" +20%");
                Globals.BUFF_injector = true; 
                Globals.BUFF_injector_value = 0.20f; 
                break;
            case "DC1_DOWNLOAD":
                Globals.miniDialogFlags["DATA_CENTER1_DOWNLOADED"] = true;
                DialogueRenderer.ReStart();
                Globals.schematics.Add(new Schematic(2,2,3,Globals.cSprites.cs["PlasmaGrenades"],null,"thngGrenadePlasma"));
                Globals.schematicsHave.Add(Globals.schematics[Globals.schematics.Count-1]);
                Schematic.AddToOrder(Globals.schematics[Globals.schematics.Count-1]);
                StartGiveSprite(Globals.cSprites.cs["PlasmaGrenades"],true);
                Globals.thingList.Add(ThingGrenade.Create(3));
                break;
            case "DC2_DOWNLOAD":
                Globals.miniDialogFlags["DATA_CENTER2_DOWNLOADED"] = true;
                DialogueRenderer.ReStart();
                Globals.typeBombActivated = true;
                StartGiveSprite3D(Globals.typeBombIcon3D);
                break;
            // Trades the first thing whose type is CODE_BLASTER. If none exists, only a caption is
            // shown and TOWER_GOT stays false, so the trade can be tried again. Otherwise the
            // blaster is removed from thingList and its owner, and an atomic injector schematic
            // and item are added.
            case "TOWER_TRADE":
                Thing tblstr = null;
                for(int i=0;i<Globals.thingList.Count;i++){
                    if(Globals.thingList[i].type == CS.CODE_BLASTER){
                        tblstr = Globals.thingList[i];
                        break;
                    }
                }
                if(tblstr == null){
                    StartGiveHeroString(Globals.S("minidiTower_no_blaster"),CS.CODE_FLY_CAPTION_TALK);
                }else{
                    Globals.miniDialogFlags["TOWER_GOT"] = true;
                    DialogueRenderer.ReStart();

                    Hero ownerHero = tblstr.ownerHero;
                    StartGiveHeroString("-"+Globals.S(tblstr.popUpPropPanel.titleRes),CS.CODE_FLY_CAPTION_TALK);
                    Globals.CreateDelayCall(Globals.sounds,"Play",0.5f,new object[]{"thing_del",false});
                    Globals.thingList.Remove(tblstr);
                    if(ownerHero != null){
                        ownerHero.things.Remove(tblstr);
                    }
                    Globals.schematics.Add(new Schematic(3,3,3,Globals.cSprites.cs["AtomicInjector"],null,"thngInjectorAtomic"));
                    Globals.schematicsHave.Add(Globals.schematics[Globals.schematics.Count-1]);
                    Schematic.AddToOrder(Globals.schematics[Globals.schematics.Count-1]);
                    StartGiveSprite(Globals.cSprites.cs["AtomicInjector"],true);
                    Globals.thingList.Add(ThingInjector.Create(3));
                }
                break;
            // Choices 1 and 3 record a wrong password; only ENTER_PASS2 sets COMM_PASSWORD.
            case "ENTER_PASS1":
            case "ENTER_PASS3":
                Globals.miniDialogFlags["WAS_WRONG_PASS"] = true;
                DialogueRenderer.ReStart();
                break;
            case "ENTER_PASS2":
                Globals.miniDialogFlags["COMM_PASSWORD"] = true;
                DialogueRenderer.ReStart();
                break;
            case "COMM_DOWNLOAD1":
                Globals.miniDialogFlags["COMM_SHURI_GOT"] = true;
                DialogueRenderer.ReStart();
                Globals.schematics.Add(new Schematic(3,3,1,Globals.cSprites.cs["TonikInject"],null,"thngInjectorTonic"));
                Globals.schematicsHave.Add(Globals.schematics[Globals.schematics.Count-1]);
                Schematic.AddToOrder(Globals.schematics[Globals.schematics.Count-1]);
                StartGiveSprite(Globals.cSprites.cs["TonikInject"],true);
                Globals.thingList.Add(ThingInjector.Create(1));
                break;
            case "COMM_DOWNLOAD2":
                Globals.miniDialogFlags["COMM_BADA_GOT"] = true;
                DialogueRenderer.ReStart();
                Globals.schematics.Add(new Schematic(2,2,5,Globals.cSprites.cs["BadaBoom"],null,"thngGrenadeBadaboom"));
                Globals.schematicsHave.Add(Globals.schematics[Globals.schematics.Count-1]);
                Schematic.AddToOrder(Globals.schematics[Globals.schematics.Count-1]);
                StartGiveSprite(Globals.cSprites.cs["BadaBoom"],true);
                break;
        }
        SetupLocSigns();
    }

    public override void LightmapScreen(float t,float dt){
        
    }

    public override void OnLNGChangeScreen(){
    }

    /// <summary>
    /// Per-frame draw: advances the rotation, blink and planet animations, draws the planet and its
    /// orbiting sphere in depth order, then either an end-state page or the location texts, control
    /// hints, tutorial hints, labels and buttons.
    /// </summary>
    public override void DrawScreen(float t,float dt){ 
        DrawBackEffect(t,dt);
        Globals.RenderNextLayer(true,false);
        DrawSprites(t,dt);
        Globals.RenderNextLayer(true,false);
        
        // During a rotation, quadratic easing over one second drives the slerp. zoneRotFlag is
        // cleared before PagePrevPressScreen runs, because that method returns early while
        // rotating; the call then highlights a neighbour with the slow road blink.
        Quaternion rotQ = curZoneRotQ;
        if(zoneRotFlag){
            float zz = t-zoneRotTime;
            if(zz >= 1f){
                zoneRotFlag = false;
                zz = 1f;
                SLOW_ROAD_SELECT = true;
                PagePrevPressScreen();            
            }
            zz = Globals.easingQuad(zz);
            rotQ = Quaternion.Slerp(zoneRotStartQ,curZoneRotQ,zz);
        }
        // New-location blink: even steps lock the new locations and odd steps unlock them, every
        // 0.17 s. Step 5 is odd, so after six steps (about 1 s) they end unlocked, then a
        // neighbour is auto-highlighted.
        if(newLocBlinkFlag && t >= newLocBlinkTime){
            newLocBlinkTime = t+0.17f;
            if(newLocBlinkState%2 == 0){
                for(int i=0;i<newLocationList.Count;i++){
                    Globals.mapEditor.SetLocState(newLocationList[i],0);
                }
            }else{
                for(int i=0;i<newLocationList.Count;i++){
                    Globals.mapEditor.SetLocState(newLocationList[i],1);
                }
            }
            Globals.mapEditor.ApplyTo3D(sprt3D);
            newLocBlinkState++;
            if(newLocBlinkState >= 6){
                newLocBlinkFlag = false;
                SLOW_ROAD_SELECT = true;
                PagePrevPressScreen();
            }
        }
        // Road blink: even steps unlight all roads and odd steps light the road with '#'. Step 5
        // leaves it lit, which is why skipping to state 5 just shows the road.
        if(roadBlinkFlag && t >= roadBlinkTime){
            roadBlinkTime = t+0.1f;
            if(roadBlinkState%2 == 0){
                Globals.mapEditor.MakeAllRoadsUnLit(sprt3D);
            }else{
                Globals.mapEditor.MakeRoadLit(roadBlinkID,sprt3D,'#',true);
            }
            roadBlinkState++;
            if(roadBlinkState >= 6){
                roadBlinkFlag = false;
            }
        }
        

        // Base size per mode. In the location view planetS is 0.75*11/14, about 0.589, and it
        // shrinks the clear rectangles drawn behind the planet.
        float planetR = 14f;
        float planetS = 1f;
        if(ON_MAP){
            sprt3D.x = planetX;
            sprt3D.scaleVector.x = 14f;
            sprt3D.scaleVector.y = 14f;
            sprt3D.scaleVector.z = 14f;
            planetR = 14f;
        }else{
            sprt3D.x = planetX+13f;
            sprt3D.scaleVector.x = 11f;
            sprt3D.scaleVector.y = 11f;
            sprt3D.scaleVector.z = 11f;
            planetR = 11f;
            planetS = 0.75f*planetR/14f;
        }
        // Orbit phase of the small sphere, 0.5 rad/s, so one orbit takes about 12.6 s.
        float ffx = Mathf.Sin(0.5f*t);
        float ffy = Mathf.Cos(0.5f*t);

        sprt3D.lightVector.x = Mathf.Sin(0.2f*t)*5f;
        sprt3D.lightVector.y = Mathf.Sin(0.2f*t)*5f;
        sprt3D.lightVector.z = Mathf.Cos(0.2f*t)*5f;

        // With the editor cursor hidden the planet sways up to 5 degrees on two axes; with it
        // shown the planet is held still so picking lines up.
        if(DISABLE_CURSOR){
            sprt3D.rotVector.x = 5f*Mathf.Sin(0.5f*t);
            sprt3D.rotVector.y = 5f*Mathf.Cos(0.5f*t);
        }else{
            sprt3D.rotVector.x = 0f;
            sprt3D.rotVector.y = 0f;
        }

        // Appear animation over two seconds with ease-out 1-(1-x)^2. At one second x is 0.5 and
        // eases to 0.75, giving scale 14*(0.6+0.3) = 12.6 on the map; the extra 30 and 120 degree
        // spin fades to zero.
        if(appearFlag){
            float xx = (t-appearTime)*0.5f;
            if(xx >= 1f){
                xx = 1f;
                appearFlag = false;
            }
            xx = 1f-(1f-xx)*(1f-xx);

            sprt3D.rotVector.x += (1f-xx)*30f;
            sprt3D.rotVector.y += (1f-xx)*120f;
            

            sprt3D.scaleVector.x = planetR*(0.6f+xx*0.4f);
            sprt3D.scaleVector.y = planetR*(0.6f+xx*0.4f);
            sprt3D.scaleVector.z = planetR*(0.6f+xx*0.4f);
        }

        // The sphere orbits around the planet: x ±30, y moving opposite x by up to 7, z ±17. Its
        // scale runs from 0.8 to 1.2 against ffy, and the planet's point light follows it.
        sprt3Dsmall.x = sprt3D.x+ffx*30f;
        sprt3Dsmall.y = sprt3D.y-ffx*7f;
        sprt3Dsmall.z = sprt3D.z+ffy*17f;
        
        sprt3Dsmall.scaleVector.x = 1f-0.2f*ffy;
        sprt3Dsmall.scaleVector.y = 1f-0.2f*ffy;
        sprt3Dsmall.scaleVector.z = 1f-0.2f*ffy;
        
        sprt3D.pointLightPos = new Vector3(sprt3Dsmall.x,sprt3Dsmall.y,sprt3Dsmall.z);

        // Selected-frame blink, one step per 0.25 s: 0 draws ' ', 1 '.', 2 and 3 'x', and 4 leaves
        // the frame as it is, giving a 1.25 s cycle.
        if(selectedType == SELECT_TYPE_LOCATION && t >= curZoneCursorBlinkTime){
            curZoneCursorBlinkTime = t+0.25f;
            curZoneCursorBlinkState++;
            if(curZoneCursorBlinkState > 4){
                curZoneCursorBlinkState = 0;
            }
            switch(curZoneCursorBlinkState){
                case 0:
                    Globals.mapEditor.MakeFrameLit(cursorZoneID,sprt3D,' ',true);
                    break;
                case 1:
                    Globals.mapEditor.MakeFrameLit(cursorZoneID,sprt3D,'.',false);
                    break;
                case 2:
                case 3:
                    Globals.mapEditor.MakeFrameLit(cursorZoneID,sprt3D,'x',false);
                    break;            
            }
        }
        // Runs after the mode and appear blocks, so during its 0.5 s the slide's position and
        // scale replace theirs. At half time the eased value is used as xx*13 on x and 14-xx*3 on
        // scale.
        if(planetMoveFlag){
            float xx = (t-planetMoveTime)*2f;
            if(xx >= 1f){
                xx = 1f;
                planetMoveFlag = false;
            }
            xx = Globals.easingQuad(xx);
           
            if(planetMoveToFlag){
                sprt3D.x = planetX+xx*13f;
                sprt3D.scaleVector.x = 14f-xx*3f;
                sprt3D.scaleVector.y = 14f-xx*3f;
                sprt3D.scaleVector.z = 14f-xx*3f;
            }else{
                sprt3D.x = planetX+(1f-xx)*13f;
                sprt3D.scaleVector.x = 14f-(1f-xx)*3f;
                sprt3D.scaleVector.y = 14f-(1f-xx)*3f;
                sprt3D.scaleVector.z = 14f-(1f-xx)*3f;
            }
        }
        // Only in the location view is the planet cut at z -0.25.
        if(!ON_MAP){
            sprt3D.zCut = -0.25f;
        }
        // Depth order: with ffy below 0 the sphere's z is below the planet's and it is drawn after
        // the planet on a later layer. Otherwise the sphere is drawn first, and not at all once
        // ffy reaches 0.9.
        if(ffy < 0f){
            // Five clear rectangles around the planet centre, scaled by planetS. On the map the
            // widest starts 23 left and is 47 wide; in the location view the x factor is about
            // 0.794, so it starts about 18.3 left and is (int)27.7 = 27 wide.
            Globals.RenderClearRect(sprt3D.x-(1f-(1f-planetS)*0.5f)*23f,sprt3D.y+5f,(int)(47*planetS),11);
            Globals.RenderClearRect(sprt3D.x-(1f-(1f-planetS)*0.5f)*17f,sprt3D.y-6f,(int)(35*planetS),5);
            Globals.RenderClearRect(sprt3D.x-(1f-(1f-planetS)*0.5f)*17f,sprt3D.y+10f,(int)(35*planetS),5);
            
            Globals.RenderClearRect(sprt3D.x-(1f-(1f-planetS)*0.5f)*9f,sprt3D.y-11f,(int)(19*planetS),3);
            Globals.RenderClearRect(sprt3D.x-(1f-(1f-planetS)*0.5f)*9f,sprt3D.y+13f,(int)(19*planetS),3);
            sprt3D.Update(t,dt,0f,0f,0f,0f,0f,0f,null,0,false,rotQ);
            
            Globals.RenderNextLayer(false,false);
            // Captions get the selected location's strRes, or "-" when no location is selected,
            // plus the marker map.
            sprt3D.DrawCaptions(selectedType == SELECT_TYPE_LOCATION ? Globals.mapEditor.locations[cursorZoneID].strRes : "-",true,locSigns); 
            Globals.RenderNextLayer(true,false);
            sprt3Dsmall.Update(t,dt);
            Globals.RenderNextLayer(true,false);
            
        }else{
            if(ffy < 0.9f){
                sprt3Dsmall.Update(t,dt);
            }
            Globals.RenderClearRect(sprt3D.x-(1f-(1f-planetS)*0.5f)*23f,sprt3D.y+5f,(int)(47*planetS),11);
            Globals.RenderClearRect(sprt3D.x-(1f-(1f-planetS)*0.5f)*17f,sprt3D.y-6f,(int)(35*planetS),5);
            Globals.RenderClearRect(sprt3D.x-(1f-(1f-planetS)*0.5f)*17f,sprt3D.y+10f,(int)(35*planetS),5);
            
            Globals.RenderClearRect(sprt3D.x-(1f-(1f-planetS)*0.5f)*9f,sprt3D.y-11f,(int)(19*planetS),3);
            Globals.RenderClearRect(sprt3D.x-(1f-(1f-planetS)*0.5f)*9f,sprt3D.y+13f,(int)(19*planetS),3);

            Globals.RenderNextLayer(true,false);
            sprt3D.Update(t,dt,0f,0f,0f,0f,0f,0f,null,0,false,rotQ);
            Globals.RenderNextLayer(false,false);
            sprt3D.DrawCaptions(selectedType == SELECT_TYPE_LOCATION ? Globals.mapEditor.locations[cursorZoneID].strRes : "-",true,locSigns);
        }
        
        // End states draw only their texts, labels, frames and buttons and return. They re-assert
        // the button states every frame, so nothing left enabled from earlier stays usable.
        if(Globals.demoGameState == Globals.DEMO_STATUS_WISHLIST){
            Globals.RenderTypeStringCR(Globals.S("lblPlayTest2"),t-demoTime,2f,28f,-3f,demoTextColor,Globals.COLOR_CREY_F,30,true);
            Globals.RenderTypeStringCR(Globals.S("demoEndText"),t-demoTime,2f,14f,-3f,demoTextColor,Globals.COLOR_CREY_F,30,true);
            Globals.RenderString("Effulgence RPG",80f,28f,-3f,Globals.COLOR_CREY_8);
            Globals.RenderString("Demo Version",81f,27f,-3f,Globals.COLOR_CREY_3);
            
            visitButton.enabled = false;
            menuButton.enabled = false;
            invButton.enabled = false;

            feedButton.enabled = true;
            wishButton.enabled = true;
            twitterButton.enabled = true;
            quitButton.enabled = true;

            Globals.RenderNextLayer(true,false);
            DrawLabels(t,dt);
	        Globals.RenderNextLayer(true,false);
            DrawFrames(t,dt);
            DrawButtons(t,dt);

            return;
        }
        if(Globals.demoGameState == Globals.DEMO_STATUS_OVER){
            Globals.RenderTypeStringCR(Globals.S("early1"),t-demoTime,2f,28f,-3f,demoTextColor,Globals.COLOR_CREY_F,36,true);
            // x is the row count returned for the typed text and places the next text below it:
            // with x 3, early3 starts at row 20.
            int x = Globals.RenderTypeStringCR(Globals.S("early2"),t-demoTime,2f,25f,-3f,demoTextColor,Globals.COLOR_CREY_F,36,true);
            Globals.RenderTypeStringCR(Globals.S("early3"),t-demoTime,2f,25f-x-2,-3f,demoTextColor,Globals.COLOR_CREY_F,36,true);
            Globals.RenderTypeStringCR(Globals.S("early4"),t-demoTime,2f,9f,-3f,demoTextColor,Globals.COLOR_CREY_F,36,true);
            Globals.RenderString("Effulgence RPG",80f,28f,-3f,Globals.COLOR_CREY_D);
            Globals.RenderString("Early Access",81f,27f,-3f,Globals.COLOR_CREY_8);
            Globals.RenderString("@",82f,26f,0f,Globals.COLOR_CREY_1,false);
            Globals.RenderString("300",83f,26f,0f,Globals.COLOR_CREY_D);
            Globals.RenderString("bps",83f+"300".Length,26f,0f,Globals.COLOR_CREY_2,false);
            
            visitButton.enabled = false;
            menuButton.enabled = false;
            invButton.enabled = false;

            returnButton.enabled = false;

            feedButton.enabled = true;
            quitButton.enabled = true;
            roadButton.enabled = true;

            Globals.RenderNextLayer(true,false);
            DrawLabels(t,dt);
	        Globals.RenderNextLayer(true,false);
            DrawFrames(t,dt);
            DrawButtons(t,dt);

            return;
        }

        Globals.RenderNextLayer(false,false);

        // Editor status lines; for a location they list the tags of every connected location one
        // row apart.
        if(Globals.MAP_EDITOR_ENABLED){
            switch(selectedType){
                case SELECT_TYPE_LOCATION:
                    Globals.RenderString("Location: "+cursorZoneID.ToString(),0f,29f,-5f,Globals.COLOR_CREY_8);
                    break;
                case SELECT_TYPE_POINT:
                    Globals.RenderString("Point: "+cursorZoneID.ToString(),0f,29f,-5f,Globals.COLOR_CREY_8);
                    break;
                case SELECT_TYPE_ROAD:
                    Globals.RenderString("Road: "+cursorZoneID.ToString(),0f,29f,-5f,Globals.COLOR_CREY_8);
                    break;
            }
            Globals.RenderString("B-Radius: "+zoneRadius.ToString(),0f,28f,-5f,Globals.COLOR_CREY_8);
            if(selectedType == SELECT_TYPE_POINT){
                Globals.RenderString("Height: "+Globals.mapEditor.terrainPoints[cursorZoneID].height.ToString(),0f,27f,-5f,Globals.COLOR_CREY_8);
            }
            if(selectedType == SELECT_TYPE_LOCATION){
                Globals.RenderString("Location: ",0f,26f,-5f,Globals.COLOR_CREY_8);
                Globals.RenderString(curZoneTag,10f,26f,-5f,Globals.COLOR_CREY_F);
            }
            if(selectedType == SELECT_TYPE_LOCATION){
                Globals.RenderString("Path To: ",0f,25f,-5f,Globals.COLOR_CREY_8);
                for(int i=0;i<Globals.mapEditor.locations[cursorZoneID].connectID.Length;i++){
                    Globals.RenderString(Globals.mapEditor.locations[Globals.mapEditor.locations[cursorZoneID].connectID[i]].tag,2f,24f-i,-5f,Globals.COLOR_CREY_F);
                }
            }
        }else if(selectedType == SELECT_TYPE_LOCATION && cursorZoneID >= 0){
            // In the location view a shade sits behind the left panel and the description is
            // indented by one. The returned row count places the rest: 5 rows put descBottom at 19
            // and 8 rows at 16.
            string loc = Globals.mapEditor.locations[cursorZoneID].strRes;
            if(!ON_MAP){
                Globals.RenderShadeRect(0f,29f,38,30,0.3f);
            }
            int descRows = Globals.RenderTypeStringColoredCR(
                Globals.S(Globals.mapEditor.locations[cursorZoneID].strRes+"Desc"),
                t-typeTime,
                1f+(ON_MAP ? 0f : 1f),
                26f,
                -1f,
                descColor,
                Globals.COLOR_CREY_F,
                battleColor,
                34,0.4f,0.4f,true
            );
            if(!ON_MAP){
                DrawLocationInfo(loc,t,dt,24f-descRows);
                if(returnButton.enabled){
                    Globals.RenderString(Globals.S("btnRetirnToLocSelect"),41,1,-1,Globals.COLOR_CREY_3);
                }
            }
            string locTitle = Globals.S(Globals.mapEditor.locations[cursorZoneID].strRes);
            // The title is underlined by a row of char 45 as long as the title.
            Globals.RenderString(locTitle,1+(ON_MAP ? 0 : 1),28,-1f,titleColor);
            Globals.RenderChr(45,1+(ON_MAP ? 0 : 1),27,-0.95f,Globals.COLOR_CREY_1,locTitle.Length,false);
            // Battle banner centred on x 15: a 12-character label starts at x 9, corner strings
            // sit at x 8 and x 20 one row above and below, and dash rows fill x 10 to 19.
            if(Globals.mapEditor.locations[cursorZoneID].isBattle){
                string blhdr = Globals.S("lblBattleZone");
                int sX = blhdr.Length;
                float bX = 15f-0.5f*sX;
                int bY = 13;
                Globals.RenderString(
                    blhdr,
                    bX,bY,
                    -4f,
                    battleColor
                );
                Globals.RenderString(
                    "\\\\",
                    bX-1,
                    bY+1,
                    -4f,
                    battleFColor,false
                );
                Globals.RenderString(
                    "//",
                    bX+sX-1,
                    bY+1,
                    -4f,
                    battleFColor,false
                );
                Globals.RenderString(
                    "//",
                    bX-1,
                    bY-1,
                    -4,
                    battleFColor,false
                );
                Globals.RenderString(
                    "\\\\",
                    bX+sX-1,
                    bY-1,
                    -4f,
                    battleFColor,false
                );
                for(int i=0;i<sX-2;i++){
                    Globals.RenderChr(CS.SYM_DASH,bX+1+i,bY+1,-4f,battleFColor,false);
                    Globals.RenderChr(CS.SYM_DASH,bX+1+i,bY-1,-4f,battleFColor,false);
                }
                // The sea battle hides its completion figures until the first weapon is owned,
                // matching the fight button rule in SetupButtons.
                bool canCalcBattle = true;
                if(loc == "locnameSea" && !Globals.miniDialogFlags["HAVE_FIRST_WEAPON"]){
                    canCalcBattle = false;
                }
                if(canCalcBattle){
                    string compLbl = Globals.S("lblCompleted");
                    Globals.RenderString(compLbl,15-(int)(0.5f*compLbl.Length),2,-4f,locTitleColor);
                    MapLocation curLoc = Globals.mapEditor.locations[cursorZoneID];
                    string compStr = curLoc.completed.ToString();
                    Globals.RenderString(compStr,14,1,-4f,Globals.COLOR_CREY_F);
                    Globals.RenderChr(CS.SYM_PERCENT,14+compStr.Length,1,-4f,Globals.COLOR_CREY_F*0.4f);
                    if(Globals.mapEditor.locations[cursorZoneID].completed < 100){
                        string compLb2 = Globals.S("lblBattleProceed");
                        Globals.RenderTypeStringCR(compLb2,t-typeTime,15f-0.5f*compLb2.Length,9f,-1f,descColor,Globals.COLOR_CREY_F,34,true);      
                    }else{
                        string compLb2 = Globals.S("lblBattleCompl");
                        Globals.RenderTypeStringCR(compLb2,t-typeTime,3f,9f,-1f,descColor,Globals.COLOR_CREY_F,30,true);      
                        
                    }
                }
            }

            // Green frames mark Fight or Enter when enabled, sized from the button's own left, top
            // and cols.
            if(fightButton.enabled){
                Globals.RenderFrame('|','-','+',fightButton.left-1,fightButton.top+1,0f,fightButton.cols+2,5,Color.green*0.2f,false,t);
            }
            if(enterButton.enabled){
                Globals.RenderFrame('|','-','+',enterButton.left-1,enterButton.top+1,0f,enterButton.cols+2,5,Color.green*0.2f,false,t);
            }
        }
        if(Globals.MAP_EDITOR_ENABLED){
            Globals.RenderString("Shift+Click - Select Terrain",0f,11f,-5f,Globals.COLOR_CREY_8);
            Globals.RenderString("Y - Toggle Light Shade",0f,10f,-5f,Globals.COLOR_CREY_8);
            Globals.RenderString("C - Toggle Cursor",0f,9f,-5f,Globals.COLOR_CREY_8);
            Globals.RenderString("F3 - Load",0f,9f,-5f,Globals.COLOR_CREY_8);
            Globals.RenderString("S - Save",0f,8f,-5f,Globals.COLOR_CREY_8);
            Globals.RenderString("K/L - B-Radius +/-",0f,7f,-5f,Globals.COLOR_CREY_8);
            Globals.RenderString("End - Bake",0f,6f,-5f,Globals.COLOR_CREY_8);
            Globals.RenderString("Home - Flat Terrain",0f,5f,-5f,Globals.COLOR_CREY_8);
            Globals.RenderString("PgUp/PgDn - Terrain H",0f,4f,-5f,Globals.COLOR_CREY_8);
            Globals.RenderString("U/I - Rotate Location",0f,3f,-5f,Globals.COLOR_CREY_8);
            Globals.RenderString("Arrows - Move Location",0f,2f,-5f,Globals.COLOR_CREY_8);
            Globals.RenderString("Del - Delete Location",0f,1f,-5f,Globals.COLOR_CREY_8);
            Globals.RenderString("Enter - Add Location",0f,0f,-5f,Globals.COLOR_CREY_8);
        }else{
            // Bottom-right control legend on the map, dimmed to 0.2 while the planet rotates;
            // vvx++ places each glyph one column after the last.
            float vvx = 79f;
            float vvy = 1f;
            float alpha = zoneRotFlag ? 0.2f : 1f;
            if(ON_MAP){
                Globals.RenderString("Gamepad",vvx+1f,vvy+4f,0.05f,Globals.COLOR_CREY_1*alpha);
                Globals.RenderString("Keyboard",vvx,vvy+1f,0.05f,Globals.COLOR_CREY_1*alpha);
                Globals.RenderString("E",vvx++,vvy,0.05f,Color.green*0.35f*alpha);
                Globals.RenderChr(CS.SYM_COMMA,vvx++,vvy,0.05f,Globals.COLOR_CREY_1*alpha);
                Globals.RenderString("PgUp",vvx,vvy,0.05f,Color.green*0.35f*alpha);
                vvx+=4;
                Globals.RenderChr(CS.SYM_BAR,vvx++,vvy,0.05f,Globals.COLOR_CREY_1*0.5f*alpha);
                Globals.RenderString("Q",vvx++,vvy,0.05f,Color.green*0.35f*alpha);
                Globals.RenderChr(CS.SYM_COMMA,vvx++,vvy,0.05f,Globals.COLOR_CREY_1*alpha);
                Globals.RenderString("PgDn",vvx,vvy,0.05f,Color.green*0.35f*alpha);
                Globals.RenderString("->",vvx,vvy-1,0.05f,Globals.COLOR_CREY_2);
                Globals.RenderString("Enter",vvx+2,vvy-1,0.05f,Color.green*0.35f);
                vvx=80;
                vvy+=3;
                Globals.RenderString("LB",vvx,vvy,0.05f,Color.green*0.35f*alpha);
                vvx+=2;
                Globals.RenderChr(CS.SYM_BAR,vvx++,vvy,0.05f,Globals.COLOR_CREY_1*0.5f*alpha);
                Globals.RenderString("RB",vvx,vvy,0.05f,Color.green*0.35f*alpha);
                vvx+=2;
                Globals.RenderChr(CS.SYM_COMMA,vvx++,vvy,0.05f,Globals.COLOR_CREY_1*alpha);
                Globals.RenderString("Sticks",vvx,vvy,0.05f,Color.green*0.35f*alpha);
                vvx+=6;
                Globals.RenderString("->",vvx,vvy,0.05f,Globals.COLOR_CREY_2);
                vvx+=2;
                Globals.RenderString("A",vvx,vvy,0.05f,Color.green*0.35f*alpha);
            }
            // Dialogue control legend at the bottom left, shown only in the location view of a
            // dialogue location.
            if(!ON_MAP && curLocHaveDialogFlag){
                vvx = 1;
                vvy = 1;
                string vvstr = Globals.S("lblArrows");
                Globals.RenderString(vvstr,vvx,vvy,0.05f,Color.green*0.35f);
                vvx+=vvstr.Length;
                Globals.RenderString("->",vvx,vvy,0.05f,Globals.COLOR_CREY_2);
                Globals.RenderString("Enter",vvx+2,vvy,0.05f,Color.green*0.35f);
                vvx+=7;
                Globals.RenderChr(CS.SYM_COMMA,vvx,vvy,0.05f,Globals.COLOR_CREY_1);
                vvx+=2;
                Globals.RenderString("DPad",vvx,vvy,0.05f,Globals.COLOR_CREY_5);
                Globals.RenderString("->",vvx+4,vvy,0.05f,Globals.COLOR_CREY_2);
                Globals.RenderString("A",vvx+6,vvy,0.05f,Globals.COLOR_CREY_5);
            }
        }
        // Shown when the forest is complete but no mini-game has been won, which is the state
        // MakeCompleteLocation records with WAS_FOREST_WIN; the frame's height follows the typed
        // text's row count.
        if(
            !IS_FLAG("WAS_ONE_XYCOMB_WIN") 
            && selectedType == SELECT_TYPE_LOCATION
            && Globals.mapEditor.locations[cursorZoneID].strRes == "locnameForest" 
            && Globals.mapEditor.locations[cursorZoneID].completed >= 100
        ){
            int nnwx = Globals.RenderTypeStringCR(Globals.S("hintPlanet2"),t-typeTime,2f,7f,-1f,Globals.COLOR_CREY_A,Globals.COLOR_CREY_F,32,true);
            Globals.RenderFrame('|','-','+',1f,7+1f,0f,32+2,nnwx+3,battleFColor*0.5f,false,t);
        }
        Globals.RenderNextLayer(false,false);

        // Tutorial windows are drawn only outside the embargo; steps 1 and 5 add the left arrow
        // and step 3 the right arrow at fixed positions.
        flyCaption.Draw(t,dt,false);
        if(tutHintFlag && !tutHintEmbargoFlag){
            tutHintWins[tutHintID].Draw(t);
            if(tutHintID == 1){
                arrowSprites[3].x = 23f;
                arrowSprites[3].y = 13f;
                arrowSprites[3].Draw(t);
            }
            if(tutHintID == 3){
                arrowSprites[2].x = 45f;
                arrowSprites[2].y = 10f;
                arrowSprites[2].Draw(t);
            }
            if(tutHintID == 5){
                arrowSprites[3].x = 28f;
                arrowSprites[3].y = 14f;
                arrowSprites[3].Draw(t);
            }
        }
        Globals.RenderNextLayer(true,false);
        DrawLabels(t,dt);
        Globals.RenderNextLayer(true,false);
        DrawFrames(t,dt);
        DrawButtons(t,dt);
    }
    /// <summary>
    /// Draws a "+---" corner with a bar below it, marking warning notes in the location panel.
    /// </summary>
    public void DrawCorner(float x,float y,float z){
        Globals.RenderString("+---",x,y,z,Globals.COLOR_CREY_1,false);
        Globals.RenderChr(CS.SYM_BAR,x,y-1,z,Globals.COLOR_CREY_1,false);
    }
    /// <summary>
    /// Left panel of the location view: a 38 by 30 frame with two shade columns to its right.
    /// Reward animations and dialogue run only for dialogue or mini-game locations. One reward
    /// animation plays at a time, and the dialogue is drawn only when none is running.
    /// </summary>
    public void DrawLocationInfo(string strRes,float t,float dt,float descBottom){
        Globals.RenderFrame('|','-','+',0f,29f,0f,38,30,Cartridge.lineColorE,false,-1f);
        for(int i=0;i<30;i++){
            Globals.RenderChr(92,38,i,0.1f,Cartridge.lineColorE*0.2f,false);
            Globals.RenderChr(92,39,i,0.1f,Cartridge.lineColorE*0.075f,false);
        }

        if(curLocHaveDialogFlag || curLocIsMini){
            // Sprite reward: it stays at giveSpriteFrom while giveSpriteTime is negative, then
            // flies for one second with ease-in zz^2. From x 14, at 0.5 s zz is 0.25 and x is
            // 14*0.75+96*0.25 = 34.5.
            if(giveSpriteFlag){
                float zz;
                if(giveSpriteTime >= 0f){
                    zz = t-giveSpriteTime;
                    if(zz >= 1f){
                        giveSpriteFlag = false;
                        // Every reward animation resets the dialogue type times when it ends, so
                        // the dialogue text types in again after it.
                        DialogueRenderer.typeTime = t;
                        DialogueRenderer.typeOptTime = t;
                        zz = 1f;
                    }
                    zz = zz*zz;
                    float cx = giveSpriteFrom.x*(1f-zz)+giveSpriteTo.x*zz;
                    float cy = giveSpriteFrom.y*(1f-zz)+giveSpriteTo.y*zz;
                    giveSprite.x = cx;
                    giveSprite.y = cy;
                }
                if(giveSpriteStoned){
                    giveSprite.Draw(t,null,0.8f);
                }else{
                    giveSprite.Draw(t);
                }
            }else if(giveSprite3DFlag){
                float x;
                float y;
                if(giveSpriteTime >= 0f){
                    float zz = t-giveSpriteTime;
                    if(zz >= 1f){
                        giveSprite3DFlag = false;
                        DialogueRenderer.typeTime = t;
                        DialogueRenderer.typeOptTime = t;
                        zz = 1f;
                    }
                    zz = zz*zz;
                    x = giveSpriteFrom.x*(1f-zz)+giveSpriteTo.x*zz;
                    y = giveSpriteFrom.y*(1f-zz)+giveSpriteTo.y*zz;
                    giveSprite3D.scaleVector = new Vector3(1f,1f,1f);
                }else{
                    // Wobble phase: giveSpriteTime holds minus the start time, so zz is the
                    // elapsed seconds fed to easingWobble as the scale.
                    float zz = t+giveSpriteTime;
                    x = giveSpriteFrom.x;
                    y = giveSpriteFrom.y;
                    zz = Globals.easingWobble(zz);
                    giveSprite3D.scaleVector = new Vector3(zz,zz,zz);
                }
                Globals.RenderNextLayer(true,false);
                // The 3D sprite is updated twice on successive layers, with -1 and then 1, moved
                // by the difference between the target and its own position.
                giveSprite3D.Update(t,dt,0f,0f,0f,x-giveSprite3D.x,y-giveSprite3D.y,0f,null,-1,false,null);
                Globals.RenderNextLayer(true,false);
                giveSprite3D.Update(t,dt,0f,0f,0f,x-giveSprite3D.x,y-giveSprite3D.y,0f,null,1,false,null);
            }else if(giveCartridgeFlag){
                // Cartridge reward lasts two seconds: still for the first, then ease-in flight. At
                // 1.5 s zz is 0.75, remapped to 0.5 and squared to 0.25 of the way.
                float zz = (t-giveSpriteTime)*0.5f;
                if(zz >= 1f){
                    giveCartridgeFlag = false;
                    DialogueRenderer.typeTime = t;
                    DialogueRenderer.typeOptTime = t;
                    zz = 1f;
                }
                float cx,cy;
                if(zz < 0.5f){
                    cx = giveSpriteFrom.x;
                    cy = giveSpriteFrom.y;
                }else{
                    zz = (zz-0.5f)*2f;
                    zz = zz*zz;
                    cx = giveSpriteFrom.x*(1f-zz)+giveSpriteTo.x*zz;
                    cy = giveSpriteFrom.y*(1f-zz)+giveSpriteTo.y*zz;
                }
                giveCartridge.Draw(cx,cy,-8f,t,3);
            }else if(giveHeroFlag){
                // Hero animation lasts three seconds: sprites rise from 7 rows below in the first
                // 0.3 s, hold, then sink in the last 0.3 s. At zz 0.05 they are 7*0.25 = 1.75
                // below; at zz 1 they are 7 below.
                float zz = (t-giveHeroTime)*0.333333f;
                if(zz >= 1f){
                    giveHeroFlag = false;
                    DialogueRenderer.typeTime = t;
                    DialogueRenderer.typeOptTime = t;
                    zz = 1.0f;
                }
                if(zz <= 0.1f){
                    for(int i=0;i<Globals.heroSubList.Count;i++){
                        Globals.heroSubList[i].idleSprite.x = giveSpriteTo.x+i*6;
                        Globals.heroSubList[i].idleSprite.y = giveSpriteTo.y-7f*(1f-zz*10f)*(1f-zz*10f);
                        Globals.heroSubList[i].idleSprite.Draw(t);
                    }
                }else if(zz >= 0.9f){
                    for(int i=0;i<Globals.heroSubList.Count;i++){
                        Globals.heroSubList[i].idleSprite.x = giveSpriteTo.x+i*6;
                        Globals.heroSubList[i].idleSprite.y = giveSpriteTo.y-7f*(zz-0.9f)*(zz-0.9f)*100f;
                        Globals.heroSubList[i].idleSprite.Draw(t);
                    }
                }else{
                    for(int i=0;i<Globals.heroSubList.Count;i++){
                        Globals.heroSubList[i].idleSprite.x = giveSpriteTo.x+i*6;
                        Globals.heroSubList[i].idleSprite.y = giveSpriteTo.y;
                        Globals.heroSubList[i].idleSprite.Draw(t);
                    }
                }
            }else if(curLocHaveDialogFlag){
                // The dialogue starts at the description's bottom when that is above
                // baseDialogTop, otherwise at baseDialogTop.
                if(descBottom < baseDialogTop){
                    DialogueRenderer.SetPos(3f,descBottom,33);
                }else{
                    DialogueRenderer.SetPos(3f,baseDialogTop,33);
                }
                DialogueRenderer.Draw(t,dt);
            }
        }
                    
        // Warning notes at row 9: the sea until the first weapon is owned, the cosmoport until
        // HAVE_REPUTATION is set.
        if(strRes == "locnameSea"){
            if(!Globals.miniDialogFlags["HAVE_FIRST_WEAPON"]){
                DrawCorner(1f,10f,-0.95f);
                Globals.RenderTypeStringColoredCR(
                    Globals.S("locnameSeaWarn"),
                    t-typeTime,
                    2f,
                    9f,
                    -1f,
                    descColor,
                    Globals.COLOR_CREY_F,
                    battleColor,
                    34,0.4f,0.4f,true
                );
            }
        }
                    
        if(strRes == "locnameCosmoport"){
            if(!Globals.miniDialogFlags["HAVE_REPUTATION"]){
                DrawCorner(1f,10f,-0.95f);
                Globals.RenderTypeStringColoredCR(
                    Globals.S("locnameCosmoportNoEnter"),
                    t-typeTime,
                    2f,
                    9f,
                    -1f,
                    descColor,
                    Globals.COLOR_CREY_F,
                    battleColor,
                    34,0.4f,0.4f,true
                );
            }

        }
                    
        // Mini-game panel, hidden while any reward animation runs. Unfinished and not yet played
        // shows the intro, the current stage's prize and a [wins/limit] counter; played shows the
        // blocked text; complete shows the finished text.
        if(strRes == "locnameMini1" && !giveSpriteFlag && !giveCartridgeFlag && !giveSprite3DFlag && !giveHeroFlag){
            if(!mini1.complete){
                if(!Globals.miniDialogFlags["XYCOMB_VISITED_LOC_1"]){
                    Globals.RenderTypeStringColoredCR(
                        Globals.S("xyCombText1"),
                        t-typeTime,
                        2f,
                        15f,
                        -1f,
                        descColor,
                        Globals.COLOR_CREY_F,
                        battleColor,
                        34,0.4f,0.4f,true
                    );

                    string prizeDesc = "";
                    // Prize name by stage type; a cartridge is named by its type, and a cartridge
                    // type not listed leaves the text empty.
                    switch(mini1.stagePrizes[mini1.stage]){
                        case MiniPrizeTypes.Thing:
                            prizeDesc = Globals.S(((Thing)mini1.prizes[mini1.stage]).popUpPropPanel.titleRes);
                            break;
                        case MiniPrizeTypes.Cartridge:
                            switch(((Cartridge)mini1.prizes[mini1.stage]).type){
                                case Cartridge.TYPE_SHIELD:
                                    prizeDesc = Globals.S("crtPowerShield1")+" "+Globals.S("crtPowerShield2");
                                    break;
                                case Cartridge.TYPE_BARRIER:
                                    prizeDesc = Globals.S("crtInductor1")+" "+Globals.S("crtInductor2");
                                    break;
                                case Cartridge.TYPE_WAVE:
                                    prizeDesc = Globals.S("crtEnergyShield1")+" "+Globals.S("crtEnergyShield2");
                                    break;
                                case Cartridge.TYPE_ALLOY:
                                    prizeDesc = Globals.S("crtChaosShield1")+" "+Globals.S("crtChaosShield2");
                                    break;
                            }
                            break;
                        case MiniPrizeTypes.Schematic:
                            prizeDesc = Globals.S(((Schematic)mini1.prizes[mini1.stage]).nameRes);
                            break;
                    }

                    Globals.RenderTypeStringColoredCR(
                        prizeDesc,
                        t-typeTime,
                        4f,
                        12f,
                        -1f,
                        Globals.COLOR_CREY_8,
                        Globals.COLOR_CREY_F,
                        battleColor,
                        32,0.4f,0.4f,true
                    );
                    
                    // Counter layout: with 1 win of 3, '[' is at x 4, "1" at 5, '/' at 6, "3" at 7
                    // and ']' at 8; GetDigitsCount widens it for multi-digit numbers.
                    int scX = 4;
                    int scY = 10;
                    Globals.RenderChr(CS.SYM_OPEN_SQUARE_BRACE,scX++,scY,-0.9f,Globals.COLOR_CREY_1,false);
                    Globals.RenderString(mini1.wins.ToString(),scX,scY,-0.9f,Globals.COLOR_CREY_B,false);
                    scX+=Globals.GetDigitsCount(mini1.wins);
                    Globals.RenderChr(CS.SYM_SLASH,scX++,scY,-0.9f,Globals.COLOR_CREY_2,false);
                    Globals.RenderString(mini1.stageLimits[mini1.stage].ToString(),scX,scY,-0.9f,Globals.COLOR_CREY_B,false);
                    scX+=Globals.GetDigitsCount(mini1.stageLimits[mini1.stage]);
                    Globals.RenderChr(CS.SYM_CLOSE_SQUARE_BRACE,scX++,scY,-0.9f,Globals.COLOR_CREY_1,false);
                }else{
                    Globals.RenderTypeStringColoredCR(
                        Globals.S("changeLblBlocked"),
                        t-typeTime,
                        2f,
                        15f,
                        -1f,
                        descColor,
                        Globals.COLOR_CREY_F,
                        battleColor,
                        34,0.4f,0.4f,true
                    );
                }
            }else{
                Globals.RenderTypeStringColoredCR(
                    Globals.S("xyCombText2"),
                    t-typeTime,
                    2f,
                    15f,
                    -1f,
                    descColor,
                    Globals.COLOR_CREY_F,
                    battleColor,
                    34,0.4f,0.4f,true
                );
            }
        }
                    
        // Same panel for the second mini-game, using mini2 and its own visited flag.
        if(strRes == "locnameMini2" && !giveSpriteFlag && !giveCartridgeFlag && !giveSprite3DFlag && !giveHeroFlag){
            if(!mini2.complete){
                if(!Globals.miniDialogFlags["XYCOMB_VISITED_LOC_2"]){
                    Globals.RenderTypeStringColoredCR(
                        Globals.S("xyCombText1"),
                        t-typeTime,
                        2f,
                        15f,
                        -1f,
                        descColor,
                        Globals.COLOR_CREY_F,
                        battleColor,
                        34,0.4f,0.4f,true
                    );

                    string prizeDesc = "";
                    switch(mini2.stagePrizes[mini2.stage]){
                        case MiniPrizeTypes.Thing:
                            prizeDesc = Globals.S(((Thing)mini2.prizes[mini2.stage]).popUpPropPanel.titleRes);
                            break;
                        case MiniPrizeTypes.Cartridge:
                            switch(((Cartridge)mini2.prizes[mini2.stage]).type){
                                case Cartridge.TYPE_SHIELD:
                                    prizeDesc = Globals.S("crtPowerShield1")+" "+Globals.S("crtPowerShield2");
                                    break;
                                case Cartridge.TYPE_BARRIER:
                                    prizeDesc = Globals.S("crtInductor1")+" "+Globals.S("crtInductor2");
                                    break;
                                case Cartridge.TYPE_WAVE:
                                    prizeDesc = Globals.S("crtEnergyShield1")+" "+Globals.S("crtEnergyShield2");
                                    break;
                                case Cartridge.TYPE_ALLOY:
                                    prizeDesc = Globals.S("crtChaosShield1")+" "+Globals.S("crtChaosShield2");
                                    break;
                            }
                            break;
                        case MiniPrizeTypes.Schematic:
                            prizeDesc = Globals.S(((Schematic)mini2.prizes[mini2.stage]).nameRes);
                            break;
                    }

                    Globals.RenderTypeStringColoredCR(
                        prizeDesc,
                        t-typeTime,
                        4f,
                        12f,
                        -1f,
                        Globals.COLOR_CREY_8,
                        Globals.COLOR_CREY_F,
                        battleColor,
                        32,0.4f,0.4f,true
                    );
                    
                    int scX = 4;
                    int scY = 10;
                    Globals.RenderChr(CS.SYM_OPEN_SQUARE_BRACE,scX++,scY,-0.9f,Globals.COLOR_CREY_1,false);
                    Globals.RenderString(mini2.wins.ToString(),scX,scY,-0.9f,Globals.COLOR_CREY_B,false);
                    scX+=Globals.GetDigitsCount(mini2.wins);
                    Globals.RenderChr(CS.SYM_SLASH,scX++,scY,-0.9f,Globals.COLOR_CREY_2,false);
                    Globals.RenderString(mini2.stageLimits[mini2.stage].ToString(),scX,scY,-0.9f,Globals.COLOR_CREY_B,false);
                    scX+=Globals.GetDigitsCount(mini2.stageLimits[mini2.stage]);
                    Globals.RenderChr(CS.SYM_CLOSE_SQUARE_BRACE,scX++,scY,-0.9f,Globals.COLOR_CREY_1,false);
                }else{
                    Globals.RenderTypeStringColoredCR(
                        Globals.S("changeLblBlocked"),
                        t-typeTime,
                        2f,
                        15f,
                        -1f,
                        descColor,
                        Globals.COLOR_CREY_F,
                        battleColor,
                        34,0.4f,0.4f,true
                    );
                }
            }else{
                Globals.RenderTypeStringColoredCR(
                    Globals.S("xyCombText2"),
                    t-typeTime,
                    2f,
                    15f,
                    -1f,
                    descColor,
                    Globals.COLOR_CREY_F,
                    battleColor,
                    34,0.4f,0.4f,true
                );
            }
        }
    }
    /// <summary>
    /// Resets the per-location options, then sets them by strRes; dialogue locations load and start
    /// their dialogue. A strRes not matched below keeps the previous curLocHaveDialogFlag, since it
    /// is not reset here.
    /// </summary>
    public void InitLocation(string strRes,int lid){
        typeTime = Globals.frameStartTime;
        curLocIsMini = false;
        locShowVisitButton = false;
        locImmidiateOpenLoc = false;
        if(strRes == "locnameStart"){
            curLocHaveDialogFlag = true;
            DialogueParser.LoadMiniDialog("minidiStart");
            DialogueRenderer.StartDialog("minidiStart");
            // Tutorial hooks: arriving at the start location in step 0 advances to step 1, and
            // arriving at the sea in step 4 advances to step 5.
            if(tutHintFlag && tutHintID == 0){
                NextTutHint();
            }
        }
                    
        if(strRes == "locnameSea"){
            curLocHaveDialogFlag = false;
            if(tutHintFlag && tutHintID == 4){
                NextTutHint();
            }
        }
                    
        if(strRes == "locnameWell1"){
            curLocHaveDialogFlag = true;
            DialogueParser.LoadMiniDialog("minidiWell1");
            DialogueRenderer.StartDialog("minidiWell1");
        }
                    
        if(strRes == "locnameInn"){
            locShowVisitButton = true;
            curLocHaveDialogFlag = false;
            locImmidiateOpenLoc = true;
        }
                    
        if(strRes == "locnameShops"){
            locShowVisitButton = true;
            curLocHaveDialogFlag = false;
            locImmidiateOpenLoc = true;
        }
                    
        if(strRes == "locnameHighway"){
            curLocHaveDialogFlag = false;
        }
                    
        if(strRes == "locnameCartridge1"){
            curLocHaveDialogFlag = true;
            DialogueParser.LoadMiniDialog("minidiTower");
            DialogueRenderer.StartDialog("minidiTower");
        }
                    
        if(strRes == "locnameBuff1"){
            curLocHaveDialogFlag = true;
            DialogueParser.LoadMiniDialog("minidiBuff1");
            DialogueRenderer.StartDialog("minidiBuff1");
            
        }
                    
        if(strRes == "locnameCosmoport"){
            curLocHaveDialogFlag = false;
        }
                    
        if(strRes == "locnameTXT1"){
            curLocHaveDialogFlag = true;
            DialogueParser.LoadMiniDialog("minidiDataCenter1");
            DialogueRenderer.StartDialog("minidiDataCenter1");
        }
                    
        // The mini-game can be visited only while unfinished and not played since its visited flag
        // was last reset.
        if(strRes == "locnameMini1"){
            locShowVisitButton = !mini1.complete && !IS_FLAG("XYCOMB_VISITED_LOC_1");
            curLocHaveDialogFlag = false;
            curLocIsMini = true;
        }
                    
        if(strRes == "locnameTXT2"){
            curLocHaveDialogFlag = true;
            DialogueParser.LoadMiniDialog("minidiDataCenter2");
            DialogueRenderer.StartDialog("minidiDataCenter2");
        }
                    
        if(strRes == "locnameWell2"){
            curLocHaveDialogFlag = true;
            DialogueParser.LoadMiniDialog("minidiWell2");
            DialogueRenderer.StartDialog("minidiWell2");
        }
                    
        if(strRes == "locnameForest"){
            curLocHaveDialogFlag = false;
        }
                    
        if(strRes == "locnameBuff2"){
            curLocHaveDialogFlag = true;
            DialogueParser.LoadMiniDialog("minidiBuff2");
            DialogueRenderer.StartDialog("minidiBuff2");
        }
                    
        if(strRes == "locnameMini2"){
            locShowVisitButton = !mini2.complete && !IS_FLAG("XYCOMB_VISITED_LOC_2");
            curLocHaveDialogFlag = false;
            curLocIsMini = true;
        }
                    
        if(strRes == "locnameCartridge2"){
            curLocHaveDialogFlag = true;
            DialogueParser.LoadMiniDialog("minidiComm");
            DialogueRenderer.StartDialog("minidiComm");
        }
                    
        if(strRes == "locnamePlasma"){
            curLocHaveDialogFlag = false;
        }
                    
        if(strRes == "locnameHarpy"){
            curLocHaveDialogFlag = false;
        }
    }

    /// <summary>
    /// Marks location id as won. completeResetFlags are cleared first. With openNewLocs, the
    /// locations unlocked by the win are worked out and blinked; the forest win then ends the demo,
    /// or in early access ends the game or waits for a mini-game win.
    /// </summary>
    public void MakeCompleteLocation(int id,bool openNewLocs=true){
        if(id < 0){
            return;
        }
        foreach(string f in Globals.completeResetFlags) Globals.miniDialogFlags[f] = false;
        if(openNewLocs){
            // Snapshot of unlocked indices: if {0,1,2} were open before and {0,1,2,5} after,
            // newLocationList becomes {5}.
            List<int> oldLocs = new List<int>();
            for(int i=0;i<Globals.mapEditor.locations.Count;i++){
                if(Globals.mapEditor.locations[i].state > 0){
                    oldLocs.Add(i);
                }
            }
            Globals.mapEditor.SetLocState(id,1);
            // The location record is read, changed and written back to the list, so the completed
            // value is stored in the list.
            MapLocation ml = Globals.mapEditor.locations[id];
            ml.completed = 100;
            Globals.mapEditor.locations[id] = ml;
            Globals.mapEditor.EnableBattleLocation();
            Globals.mapEditor.ApplyTo3D(sprt3D);
            newLocationList.Clear();
            for(int i=0;i<Globals.mapEditor.locations.Count;i++){
                if(Globals.mapEditor.locations[i].state > 0 && oldLocs.IndexOf(i) < 0){
                    newLocationList.Add(i);
                }
            }
            if(newLocationList.Count > 0){
                newLocBlinkFlag = true;
                newLocBlinkTime = Globals.frameStartTime+0.17f;
                newLocBlinkState = 0;
            }
            SetupLocSigns();
            Globals.sounds.Play("open_location");
        }
        if(Globals.mapEditor.locations[id].strRes == "locnameForest" && Globals.I_AM_DEMO){
            MakeDemoDone();
        }
        // Early access ends only after both the forest and a mini-game win. Whichever comes second
        // calls MakeEADone: here if a mini-game was already won, or in ReturnFromMiniGame through
        // WAS_FOREST_WIN.
        if(Globals.mapEditor.locations[id].strRes == "locnameForest" && Globals.I_AM_EA){
            if(IS_FLAG("WAS_ONE_XYCOMB_WIN")){
                MakeEADone();
            }else{
                Globals.miniDialogFlags["WAS_FOREST_WIN"] = true;
            }
        }
    }

    /// <summary>
    /// Starts a six-step road blink from step 0; callers that want it instant skip it to step 5
    /// afterwards.
    /// </summary>
    public void StartRoadBlink(int rid){
        roadBlinkFlag = true;
        roadBlinkTime = Globals.frameStartTime;
        roadBlinkState = 0;
        roadBlinkID = rid;
    }

    /// <summary>
    /// Commits the selection to id and rotates the planet to it, unless fast is set. Negative ids
    /// and the current id are ignored unless allowEquel. During the tutorial, index 1 is reachable
    /// only in step 4 and index 0 only in step 0.
    /// </summary>
    public void MoveToLocation(int id,bool fast=false,bool allowEquel=false){
        if(id < 0){
            return;
        }
        if(!allowEquel && id == cursorZoneID){
            return;
        }
        if(tutHintFlag){
            if(id == 1 && tutHintID != 4){
                return;
            }
            if(id == 0 && tutHintID != 0){
                return;
            }
        }
        selectedType = SELECT_TYPE_LOCATION;
        curZoneTag = Globals.mapEditor.locations[id].tag;
        curZoneCursorBlinkTime = Globals.frameStartTime+0.25f;
        curZoneCursorBlinkState = 3;
        // Clears every frame and road highlight, and resets the neighbour index so page keys start
        // from the first connection.
        Globals.mapEditor.MakeAllFramesUnLit(sprt3D);
        Globals.mapEditor.MakeAllRoadsUnLit(sprt3D);
        cursorZoneID = id;
        dirLocConnectionID = 0;
        
        zoneRotFlag = false;
        if(!fast){
            // The start rotation must be taken before curZoneRotQ is overwritten with the new
            // target below.
            zoneRotStartQ = curZoneRotQ;
            zoneRotFlag = true;
            zoneRotTime = Globals.frameStartTime;
        }
        curZoneRotQ = Globals.mapEditor.GetRotationQuaternionForZone(id);
        InitLocation(Globals.mapEditor.locations[cursorZoneID].strRes,cursorZoneID);
        SetupButtons(true);
        Globals.sounds.Play("rotate_map");
    }
    /// <summary>
    /// Highlights id as the candidate: only unlocked locations other than the current one count.
    /// The previous highlight is unlit, the new frame is lit with '#', and the road from the
    /// current location blinks if the two are connected.
    /// </summary>
    public void SelectCoverLocation(int id){
        if(id >= 0 && Globals.mapEditor.locations[id].state > 0){
            if(cursorZoneID != id){
                if(overCursorZoneID >= 0 && overCursorZoneID != id){
                    Globals.mapEditor.MakeFrameUnLit(overCursorZoneID,sprt3D);
                }
                if(cursorZoneID >= 0){
                    Globals.mapEditor.MakeAllRoadsUnLit(sprt3D);
                }
                if(overCursorZoneID != id){
                    Globals.mapEditor.MakeFrameLit(id,sprt3D,'#');
                }
                if(Globals.mapEditor.IsLocationConnected(cursorZoneID,id)){
                    StartRoadBlink(Globals.mapEditor.FindRoadByLocID(cursorZoneID,id));
                }
                overCursorZoneID = id;
            }
        }
    }

    /// <summary>
    /// Mouse click. End states ignore it and dialogues see it first. Outside the editor a click on
    /// an unlocked location moves there. In the location view a click right of x 42 returns to the
    /// planet, and during the tutorial that works only after the start bonus and advances the
    /// tutorial.
    /// </summary>
    public override void ClickScreen(float x,float y){
        if(Globals.demoGameState == Globals.DEMO_STATUS_OVER){
            return;
        }
        if(Globals.demoGameState == Globals.DEMO_STATUS_WISHLIST){
            return;
        }
        if(curLocHaveDialogFlag){
            DialogueRenderer.ClickScreen(x,y);
        }
        int loc;
        // Editor Ctrl+click toggles a road between the selected location and the clicked one, then
        // rebuilds the mesh.
        if(Keyboard.current[Key.LeftCtrl].isPressed && selectedType == SELECT_TYPE_LOCATION && Globals.MAP_EDITOR_ENABLED){
            loc = Globals.mapEditor.PickZoneByMouseClick(x,y,sprt3D.x,sprt3D.y,sprt3D.scaleVector,curZoneRotQ);
            if(loc > 0){
                int road = Globals.mapEditor.FindRoadByLocID(cursorZoneID,loc);
                if(road < 0){
                    Globals.mapEditor.AddRoad(cursorZoneID,loc);
                }else{
                    Globals.mapEditor.RemoveRoad(road);
                }
                Globals.mapEditor.ApplyTo3D(sprt3D);
            }
            return;
        }
        if(Keyboard.current[Key.LeftShift].isPressed && Globals.MAP_EDITOR_ENABLED){
            loc = -1;
        }else{
            loc = Globals.mapEditor.PickZoneByMouseClick(x,y,sprt3D.x,sprt3D.y,sprt3D.scaleVector,curZoneRotQ);
        }

        if(!Globals.MAP_EDITOR_ENABLED && loc >= 0 && Globals.mapEditor.locations[loc].state > 0){
            MoveToLocation(loc);
        }
        if(!ON_MAP && x > 42){
            if(tutHintFlag){
                if(IS_FLAG("START_BONUS_GOT")){
                    SwitchToPlanetMode();
                    NextTutHint();
                }
            }else{
                SwitchToPlanetMode();
            }
        }
        // Editor selection: a location pick moves to it; otherwise a terrain point pick selects
        // that point and rotates to it. Shift forces the terrain pick, and a click on nothing
        // changes nothing.
        if(Globals.MAP_EDITOR_ENABLED){
            zoneRotStartQ = curZoneRotQ;
            if(loc >= 0){
                MoveToLocation(loc);
            }else{
                loc = Globals.mapEditor.PickTerrainPointByMouseClick(x,y,sprt3D.x,sprt3D.y,sprt3D.scaleVector,curZoneRotQ);
                if(loc >= 0){
                    curZoneRotQ = Globals.mapEditor.GetRotationQuaternionForTerrainPoint(loc);
                    selectedType = SELECT_TYPE_POINT;
                }else{
                    return;
                }
            }
            cursorZoneID = loc;
            zoneRotFlag = true;
            zoneRotTime = Globals.frameStartTime;
        }
    }

    /// <summary>
    /// Hover: highlights the location under the pointer (SelectCoverLocation ignores misses) with
    /// the road blink skipped to its end.
    /// </summary>
    public override void MouseMoveScreen(float x, float y){
        if(curLocHaveDialogFlag){
            DialogueRenderer.MouseMoveScreen(x,y);
        }
        int loc = Globals.mapEditor.PickZoneByMouseClick(x,y,sprt3D.x,sprt3D.y,sprt3D.scaleVector,curZoneRotQ);
        SelectCoverLocation(loc);
        roadBlinkTime = Globals.frameStartTime-20f;
        roadBlinkState = 5;   
    }
    public override void MouseUpScreen(float x, float y){
    }
    public override void ClickRightScreen(float x, float y, bool down){
    }
    /// <summary>
    /// Keys use held state, so several can act in one call. In play, the map view uses E/PageUp and
    /// Q/PageDown to cycle neighbours and Enter to move to the highlight, and the location view
    /// passes keys to the dialogue. The rest is the map editor.
    /// </summary>
    public override void KeyPressScreen(){
        if(Globals.demoGameState == Globals.DEMO_STATUS_OVER){
            return;
        }
        if(Globals.demoGameState == Globals.DEMO_STATUS_WISHLIST){
            return;
        }
        if(!Globals.MAP_EDITOR_ENABLED){
            if(ON_MAP){
                if(Keyboard.current[Key.PageUp].isPressed || Keyboard.current[Key.E].isPressed){
                    PageNextPressScreen();
                }
                if(Keyboard.current[Key.PageDown].isPressed || Keyboard.current[Key.Q].isPressed){
                    PagePrevPressScreen();
                }
                //SELECT
                if(Keyboard.current[Key.Enter].isPressed && !zoneRotFlag){
                    MoveToLocation(overCursorZoneID);
                }
            }else{
                if(curLocHaveDialogFlag){
                    DialogueRenderer.KeyPressScreen();
                }
            }
            return;
        }
        // Editor terrain keys act on the selected terrain point within zoneRadius; each change is
        // pushed to the planet mesh with ApplyTo3D.
        if(Keyboard.current[Key.PageUp].isPressed && selectedType == SELECT_TYPE_POINT){
            Globals.mapEditor.EditTerrainHeight(Globals.mapEditor.terrainPoints[cursorZoneID].position,heightStep,zoneRadius);
            Globals.mapEditor.ApplyTo3D(sprt3D);
        }
        if(Keyboard.current[Key.PageDown].isPressed && selectedType == SELECT_TYPE_POINT){
            Globals.mapEditor.EditTerrainHeight(Globals.mapEditor.terrainPoints[cursorZoneID].position,-heightStep,zoneRadius);
            Globals.mapEditor.ApplyTo3D(sprt3D);
        }
        if(Keyboard.current[Key.Home].isPressed && selectedType == SELECT_TYPE_POINT){
            Globals.mapEditor.FlattenTerrain(Globals.mapEditor.terrainPoints[cursorZoneID].position,zoneRadius);
            Globals.mapEditor.ApplyTo3D(sprt3D);
        }
        if(Keyboard.current[Key.End].isPressed){
            Globals.mapEditor.CalcNormalsAndBake();
            Globals.mapEditor.ApplyTo3D(sprt3D);
        }
        // Adds a location at the selected terrain point and selects it as the last index in the
        // list.
        if(Keyboard.current[Key.Enter].isPressed && selectedType == SELECT_TYPE_POINT){
            Globals.mapEditor.AddLocation(
                Globals.mapEditor.terrainPoints[cursorZoneID].position,
                Globals.cSprites.cs["LOC_Sprt1"],
                0.065f
            );
            Globals.mapEditor.ApplyTo3D(sprt3D);
            cursorZoneID = Globals.mapEditor.locations.Count-1;
            curZoneRotQ = Globals.mapEditor.GetRotationQuaternionForZone(cursorZoneID);
            selectedType = SELECT_TYPE_LOCATION;
            curZoneTag = Globals.mapEditor.locations[cursorZoneID].tag;
        }
        if(Keyboard.current[Key.U].isPressed && selectedType == SELECT_TYPE_LOCATION){
            Globals.mapEditor.RotateLocation(cursorZoneID,-1);
            Globals.mapEditor.ApplyTo3D(sprt3D);
            curZoneRotQ = Globals.mapEditor.GetRotationQuaternionForZone(cursorZoneID);
        }
        if(Keyboard.current[Key.I].isPressed && selectedType == SELECT_TYPE_LOCATION){
            Globals.mapEditor.RotateLocation(cursorZoneID,1);
            Globals.mapEditor.ApplyTo3D(sprt3D);
            curZoneRotQ = Globals.mapEditor.GetRotationQuaternionForZone(cursorZoneID);
        }
        // After a delete the cursor returns to index 0, falling back to terrain point 0 when no
        // locations are left.
        if(Keyboard.current[Key.Delete].isPressed && selectedType == SELECT_TYPE_LOCATION){
            Globals.mapEditor.RemoveLocation(cursorZoneID);
            Globals.mapEditor.ApplyTo3D(sprt3D);
            cursorZoneID = 0;
            if(Globals.mapEditor.locations.Count > 0){
                curZoneRotQ = Globals.mapEditor.GetRotationQuaternionForZone(cursorZoneID);
            }else{
                selectedType = SELECT_TYPE_POINT;
                curZoneRotQ = Globals.mapEditor.GetRotationQuaternionForTerrainPoint(cursorZoneID);
            }
        }
        // Radius floor: from 0.05 one press gives 0.025; from 0.025 the result 0 is below 0.026
        // and is reset to 0.025.
        if(Keyboard.current[Key.K].isPressed){
            zoneRadius -= 0.025f;
            if(zoneRadius < 0.026f){
                zoneRadius = 0.025f;
            }
        }
        if(Keyboard.current[Key.L].isPressed){
            zoneRadius += 0.025f;
        }

        // S writes the map data out through SaveToFile; F3 reloads it, re-bakes the normals and
        // resets the cursor to 0.
        if(Keyboard.current[Key.S].isPressed){
            Globals.mapEditor.SaveToFile("Assets/Scripts/MapData.cs");
        }
        if(Keyboard.current[Key.F3].isPressed){
            Globals.mapEditor.LoadFromData();
            Globals.mapEditor.CalcNormalsAndBake();
            Globals.mapEditor.ApplyTo3D(sprt3D);
            cursorZoneID = 0;
        }
        if(Keyboard.current[Key.C].isPressed){
            DISABLE_CURSOR = !DISABLE_CURSOR;
            if(DISABLE_CURSOR){
                HideCursor();
            }else{
                ShowCursor();
            }
        }
        if(Keyboard.current[Key.Y].isPressed){
            sprt3D.lightFlag = !sprt3D.lightFlag;
        }
    }
    /// <summary>
    /// Fire button: on the map it moves to the highlighted location unless rotating; in the
    /// location view it selects the current dialogue option.
    /// </summary>
    public override void FirePressScreen(){
        if(Globals.demoGameState == Globals.DEMO_STATUS_OVER){
            return;
        }
        if(Globals.demoGameState == Globals.DEMO_STATUS_WISHLIST){
            return;
        }
        if(!Globals.MAP_EDITOR_ENABLED){
            if(ON_MAP){
                //SELECT
                if(!zoneRotFlag){
                    MoveToLocation(overCursorZoneID);
                }
            }else{
                if(curLocHaveDialogFlag){
                    DialogueRenderer.SelectPressScreen();
                }
            }
            return;
        }
    }
    public override void EscPressScreen(){
    }
    /// <summary>
    /// Cycles forward through the current location's connections, skipping locked ones for at most
    /// 8 steps. With connectID {3,7,9}, index 0 and 7 locked, it passes 7 and highlights 9; the cap
    /// stops the loop when all are locked, and SelectCoverLocation then ignores the locked pick.
    /// </summary>
    public override void PageNextPressScreen(){
        if(Globals.demoGameState == Globals.DEMO_STATUS_OVER){
            return;
        }
        if(Globals.demoGameState == Globals.DEMO_STATUS_WISHLIST){
            return;
        }
        int vvc = 0;
        if(zoneRotFlag){
            return;
        }
        if(!Globals.MAP_EDITOR_ENABLED && ON_MAP && cursorZoneID >= 0){
            do{
                dirLocConnectionID++;
                if(dirLocConnectionID >= Globals.mapEditor.locations[cursorZoneID].connectID.Length){
                    dirLocConnectionID = 0;
                }
                vvc++;
            }while(vvc < 8 && Globals.mapEditor.locations[Globals.mapEditor.locations[cursorZoneID].connectID[dirLocConnectionID]].state == 0);
        
            SelectCoverLocation(Globals.mapEditor.locations[cursorZoneID].connectID[dirLocConnectionID]);
            // SLOW_ROAD_SELECT is used once: when set, the road blink plays in full; otherwise the
            // blink skips to its lit end state.
            if(SLOW_ROAD_SELECT){
                SLOW_ROAD_SELECT = false;
            }else{
                roadBlinkTime = Globals.frameStartTime-20f;
                roadBlinkState = 5;
            }
        }
    }
    /// <summary>
    /// Mirror of PageNextPressScreen, stepping backwards and wrapping to the last connection.
    /// </summary>
    public override void PagePrevPressScreen(){
        if(Globals.demoGameState == Globals.DEMO_STATUS_OVER){
            return;
        }
        if(Globals.demoGameState == Globals.DEMO_STATUS_WISHLIST){
            return;
        }
        int vvc = 0;
        if(zoneRotFlag){
            return;
        }
        if(!Globals.MAP_EDITOR_ENABLED && ON_MAP && cursorZoneID >= 0){
            do{
                dirLocConnectionID--;
                if(dirLocConnectionID < 0){
                    dirLocConnectionID = Globals.mapEditor.locations[cursorZoneID].connectID.Length-1;
                }
                vvc++;
            }while(vvc < 8 && Globals.mapEditor.locations[Globals.mapEditor.locations[cursorZoneID].connectID[dirLocConnectionID]].state == 0);
            SelectCoverLocation(Globals.mapEditor.locations[cursorZoneID].connectID[dirLocConnectionID]);
            if(SLOW_ROAD_SELECT){
                SLOW_ROAD_SELECT = false;
            }else{
                roadBlinkTime = Globals.frameStartTime-20f;
                roadBlinkState = 5;
            }
        }
    }
    public override void EastPressScreen(){
    }
    public override void NorthPressScreen(){
    }
    public override void CtrlPressScreen(Key key){
    }
    /// <summary>
    /// Arrows: in play they go to the dialogue, and west or east also cycle neighbours (the page
    /// methods act only on the map). In the editor they move the selected location by 0.05 and
    /// refresh its rotation.
    /// </summary>
    public override void ArrowPressScreen(int dir){
        if(Globals.demoGameState == Globals.DEMO_STATUS_OVER){
            return;
        }
        if(Globals.demoGameState == Globals.DEMO_STATUS_WISHLIST){
            return;
        }
        if(!Globals.MAP_EDITOR_ENABLED){
            if(curLocHaveDialogFlag){
                DialogueRenderer.ArrowPressScreen(dir);
            }
            switch(dir){
                case CS.ARROW_WEST:
                    PagePrevPressScreen();
                    break;
                case CS.ARROW_EAST:
                    PageNextPressScreen();
                    break;
                default:
                break;
            }
            return;
        }
        switch(dir){
            case CS.ARROW_EAST:
                if(selectedType == SELECT_TYPE_LOCATION){
                    Globals.mapEditor.MoveLocation(cursorZoneID,0.05f,0f);
                    Globals.mapEditor.ApplyTo3D(sprt3D);
                    curZoneRotQ = Globals.mapEditor.GetRotationQuaternionForZone(cursorZoneID);
                }
                break;
            case CS.ARROW_WEST:
                if(selectedType == SELECT_TYPE_LOCATION){
                    Globals.mapEditor.MoveLocation(cursorZoneID,-0.05f,0f);
                    Globals.mapEditor.ApplyTo3D(sprt3D);
                    curZoneRotQ = Globals.mapEditor.GetRotationQuaternionForZone(cursorZoneID);
                }
                break;
            case CS.ARROW_NORTH:
                if(selectedType == SELECT_TYPE_LOCATION){
                    Globals.mapEditor.MoveLocation(cursorZoneID,0f,0.05f);
                    Globals.mapEditor.ApplyTo3D(sprt3D);
                    curZoneRotQ = Globals.mapEditor.GetRotationQuaternionForZone(cursorZoneID);
                }
                break;
            case CS.ARROW_SOUTH:
                if(selectedType == SELECT_TYPE_LOCATION){
                    Globals.mapEditor.MoveLocation(cursorZoneID,0f,-0.05f);
                    Globals.mapEditor.ApplyTo3D(sprt3D);
                    curZoneRotQ = Globals.mapEditor.GetRotationQuaternionForZone(cursorZoneID);
                }
                break;
        }
    }

    public override void ArrowStickPressScreen(int dir){
    }
    public override void onCharacterInputScreen(char ch){
    }

    /// <summary>
    /// Restores inventory and menu, which tutorial hints disable, and hides the editor cursor.
    /// </summary>
    public override void OnLeaveScreen(int toScreenID){
        invButton.enabled = true;
        menuButton.enabled = true;
        HideCursor();
    }

    /// <summary>
    /// Entry setup: cursor, two-second appear animation, dialogue hooked to MiniDialogCallback, and
    /// music restarted except when coming back from the menu, the Inn, the Shop or a console opened
    /// here.
    /// </summary>
    public override void OnEnterScreen(int fromScreenID){
        if(!DISABLE_CURSOR){
            ShowCursor();
        }
        SetCursorPos(sprt3D.x,sprt3D.y,-5);

        appearFlag = true;
        appearTime = Globals.frameStartTime;

        DialogueRenderer.SetPos(2f,baseDialogTop,30);
        DialogueRenderer.SetCallback(MiniDialogCallback);
        DialogueRenderer.ReStart();
        switch(fromScreenID){
            case Globals.SCREEN_MENU:
            case Globals.SCREEN_INN:
                break;
            default:
                if(fromScreenID != Globals.SCREEN_SHOP && Globals.consoleFrom != Globals.SCREEN_PLANET){
                    Globals.music.Stop();
                    Globals.music.Play("02",true);
                }
                break;
        }
        // allowEquel re-runs InitLocation and the button setup for the current location and starts
        // a rotation from its own angle.
        MoveToLocation(cursorZoneID,false,true);
        // After the first completed sea battle the action buttons are turned off and hintWin3 is
        // shown, once.
        if(
            !planetHintFlag3
            && fromScreenID == Globals.SCREEN_BATTLESEA
            && Globals.mapEditor.locations[cursorZoneID].completed == 100
        ){
            fightButton.enabled = false;
            visitButton.enabled = false;
            returnButton.enabled = false;
            enterButton.enabled = false;
            hintWin3.Show(true);    
            planetHintFlag3 = true;
        }
        if(!tutHintFlag){
            DisableAllTutHints();
        }

        // PagePrevPressScreen returns early here because MoveToLocation just set zoneRotFlag.
        // SLOW_ROAD_SELECT therefore stays set, and the loop below steps from connection 0 to the
        // first unlocked one after it, highlighting it if it is unlocked.
        SLOW_ROAD_SELECT = true;
        PagePrevPressScreen();
        int pvc = 0;
        do{
            dirLocConnectionID++;
            if(dirLocConnectionID >= Globals.mapEditor.locations[cursorZoneID].connectID.Length){
                dirLocConnectionID = 0;
            }
            pvc++;
        }while(pvc < 8 && Globals.mapEditor.locations[Globals.mapEditor.locations[cursorZoneID].connectID[dirLocConnectionID]].state == 0);
        if(Globals.mapEditor.locations[Globals.mapEditor.locations[cursorZoneID].connectID[dirLocConnectionID]].state != 0){
            SelectCoverLocation(Globals.mapEditor.locations[cursorZoneID].connectID[dirLocConnectionID]);
        }
        
        // Runs the two-pass button setup again and rebuilds the markers for the current flags.
        SetupButtons(true);

        SetupLocSigns();
    }
}
