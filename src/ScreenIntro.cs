/*
 * Runs the game's intro cutscene and, when asked, a continue-or-new-game prompt. DrawScreen is a
 * per-frame state machine that alternates two scenes: an antenna scene, driven by antMode timers
 * and the rotAntList pose track, and a face scene, driven by the rotList pose track. The antenna
 * scene runs first, then the face scene, then the antenna scene again, then the face scene again.
 * When the last face track ends, the screen hands over to screen 2 through PushSkip. ResetIntro
 * must run before the first frame so that the timers, track cursors and the sand grid start from a
 * known state. The two scenes share the fromV and toV interpolation endpoints, and only one track
 * advances per frame.
 */
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine;
public class ScreenIntro: TextScreen {
  
   /// <summary>
   /// Top-level scene selector. The antenna scene is drawn for the ANTENA values and the face scene
   /// for every other value.
   /// </summary>
   public const  int MODE_ANTENA_1=0;
   public const  int MODE_FACE_1=1;
   public const  int MODE_ANTENA_2=2;
   public const  int MODE_FACE_2=3;
   public int mode=0;

   /// <summary>
   /// Antenna-scene sub-states. Each one ends after a fixed delay measured from antModeTime, except
   /// LOAD_SAVE, which has no timed exit and lasts until a save button is pressed.
   /// </summary>
   public const  int ANT_MODE_CLEAR=0;
   public const  int ANT_MODE_CAPTION=1;
   public const  int ANT_MODE_FIRST_RAYS=2;
   public const  int ANT_MODE_ANT_ROTATE=3;
   public const  int ANT_MODE_RAYS=4;
   public const  int ANT_MODE_FOCUSING=5;
   public const  int ANT_MODE_VIBRATING=6;
   public const  int ANT_MODE_LOAD_SAVE=7;
   public int antMode=0;
   /// <summary>
   /// Frame time at which the current antMode or mode began. DrawScreen subtracts it from t to
   /// decide when to move on.
   /// </summary>
   public float antModeTime=-1;
   public Sprite3D wizard3d;
   public float sirenSoundTime=0f;
   public List<Vector3> points=new List<Vector3>();
   public List<Vector3Int> tri=new List<Vector3Int>();
   public List<Vector3> wizardPoints1=new List<Vector3>();
   public List<Vector3> wizardPoints2=new List<Vector3>();
   /// <summary>
   /// Two pose tracks for wizard3d. Entry x, y and z are the values handed to its Update call, and
   /// w is how many seconds the move to that entry takes. Track 0 plays in the first face scene and
   /// track 1 in the second.
   /// </summary>
   public List<List<Vector4>> rotList=new List<List<Vector4>>();
   public bool showDisplay=true;
   public int curRotListID=0;
   public int curRotID=0;
   public float rotTime=0;
   /// <summary>
   /// Interpolation endpoints shared by the face track (which writes AX) and the antenna track
   /// (which writes AY). This works because only the active scene's track advances, and every scene
   /// switch reloads both endpoints.
   /// </summary>
   public Vector4 fromV;
   public Vector4 toV;
   /// <summary>
   /// Current wizard pose, blended from fromV and toV each frame.
   /// </summary>
   public Vector4 AX;
   public bool showLine1=false;
   public bool showLine2=false;
   public bool showLine3=false;
   public bool showLine4=false;
   public Sprite3D ant3d;
   public Sprite3D stand3d;
   /// <summary>
   /// Thirty random rays. x and y are the start point, z scales both colour and the line parameter,
   /// and w weights colorRay1 against colorRay2.
   /// </summary>
   public List<Vector4> rays=new List<Vector4>();
   public Sprite3D treeBackA3d;
   public Sprite3D stvolBackA3d;
   public Sprite3D treeBackB3d;
   public Sprite3D stvolBackB3d;
   public Sprite controlSprite;
   /// <summary>
   /// Blend factor from 0 to 1 that pulls each ray's end point from its default spot toward the
   /// antenna.
   /// </summary>
   public float rayFocusF=0f;
   /// <summary>
   /// Ray count drawn last frame, so the ray sound plays once each time a new ray appears rather
   /// than every frame.
   /// </summary>
   public int oldRaysCount=0;
   /// <summary>
   /// Pose tracks for the antenna, using the same layout as rotList. In addition, a positive z on
   /// the target entry switches that step from linear to eased motion.
   /// </summary>
   public List<List<Vector4>> rotAntList=new List<List<Vector4>>();
   public int curAntRotListID=0;
   public int curAntRotID=0;
   public float rotAntTime=0;
   public float cal_ax=0;
   public float cal_ay=0;
   public float cal_az=0;
   public float cal_dx=0;
   public float cal_dy=0;
   public float cal_dz=0;
   /// <summary>
   /// Current antenna pose. Its y also turns the stand.
   /// </summary>
   public Vector4 AY;
   public float captionTime=0;
   public float raysTime=0;
   public float raysFocusTime=0;
   public float vibroTime=0;
   public BackEffect backEffect2;
   public Sandbox sand;
   /// <summary>
   /// 0 means the room text is drawn normally. 1 means the next frame's line draws receive the sand
   /// grid. 2 means the text is no longer drawn and grains are removed from the grid over time.
   /// </summary>
   public int lineToSandStatus=0;
   public float sandTime=0;
   public Color wallColor;
   public Color monitorColor;
   public Color colorRay1;
   public Color colorRay2;
   public Color colorRayStart;
   /// <summary>
   /// True only if the colour scheme was 0 when the screen was entered. This restricts the room's
   /// scheme switch to players on the default scheme.
   /// </summary>
   public bool headColorModeSelect=false;

    public Button skipButton;
    public Button continueButton;
    public Button newGameButton;

    /// <summary>
    /// Kept in a field so that EnablePlanetEdit and DisablePlanetEdit add and remove the same
    /// delegate instance. Removing it with -= then really unsubscribes it.
    /// </summary>
    System.Action<char> planetEditTextInput=(character) => {
       Globals.sprtEditor3D.onCharacterInput(character);  
     };

   
    /// <summary>
    /// Builds the three buttons, the sand grid, the 3D models and both pose tracks. Timers are not
    /// started here; OnEnterScreen calls ResetIntro to do that.
    /// </summary>
    public ScreenIntro():base(20) {
       skipButton=new Button(1,"btnSkip",94,28,-1,5,3,1,4,PushSkip,Key.Escape,16,true,"Esc#202020;(#808080;B#202020;)" );
       buttons.Add(skipButton);
       // Continue and new game are created here, but they are switched off by ResetIntro and only
       // switched on by StartSelectLoadSave.
       continueButton=new Button(0,"saveAnswer1",29-10,24,0,5,3,3,4,PushContinue,0,0,true,"" );
       continueButton.selectable=true;
       buttons.Add(continueButton);
       newGameButton=new Button(0,"saveAnswer2",29-10,20,0,5,3,3,4,PushNewGame,0,0,true,"" );
       newGameButton.selectable=true;
       buttons.Add(newGameButton);

       // A 100 by 32 grid whose layout string is a frame of '#' around an empty interior. The wall
       // text later fills it when lineToSandStatus reaches 1.
       sand=new Sandbox(100,32,-2,30,0,false,1,0.5f,
"####################################################################################################\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"##                                                                                                ##\n"+
"####################################################################################################");
       sand.SetAnchor(50,32,2.3f);

        // Head model for the face scene. It is also registered as the editor target for
        // planetEditTextInput.
        wizard3d=new Sprite3D(64,14,10);
        wizard3d.dRotVector=new Vector3(0,0,0);
        wizard3d.rotFlag=true;
        wizard3d.lightFlag=true;
        wizard3d.lightVector=new Vector3(10,5,-20);
        wizard3d.havePointLight=true; 
        wizard3d.pointColor=Globals.HEX2Color("ffffff");
        wizard3d.minColorK=0.8f;
        wizard3d.pointLightPos=new Vector3(-10,5,20);
        wizard3d.zShadeFlag=true;
        wizard3d.zShadeFactor=3;
        wizard3d.aninOneFrameDur=0.1f;
        wizard3d.zCut=0;
        wizard3d.LoadFromRes("face",1,1,1);

        // Track 0 has seven steps, and the first one (w 0.01) acts as a near-instant start pose.
        // Track 1 ends with two long steps of 5 s and 3 s, and the dispel starts during the 5 s
        // step.
        rotList.Add(new List<Vector4>());
        rotList.Add(new List<Vector4>());
        rotList[0].Add(new Vector4(-30,0,0,0.01f));
        rotList[0].Add(new Vector4(-10,-10,0,0.7f));
        rotList[0].Add(new Vector4(5,-60,0,1.0f));
        rotList[0].Add(new Vector4(25,20,0,1.75f));
        rotList[0].Add(new Vector4(-10,75,0,1.0f));
        rotList[0].Add(new Vector4(-10,82,0,1f));
        rotList[0].Add(new Vector4(40,50,0,1.3f));
        rotList[1].Add(new Vector4(40,50,0,0.01f));
        rotList[1].Add(new Vector4(-10,60,0,1.0f));
        rotList[1].Add(new Vector4(20,-60,0,1.0f));
        rotList[1].Add(new Vector4(20,60,0,5));
        rotList[1].Add(new Vector4(20,60,0,3));
        // These endpoint assignments are overwritten a few lines below by the antenna track.
        // ResetIntro and DrawScreen set them again before each track is used.
        fromV=rotList[0][0];
        toV=rotList[0][0];
        AX=toV;
        cal_ax=0;
        cal_ay=0;
        cal_az=0;
        cal_dx=0;
        cal_dy=0;
        cal_dz=0;

        //---------------
        Globals.sprtEditor3D=wizard3d;
        // Starts with editing off, which also hides the editor cursor and leaves the keyboard
        // handler unsubscribed.
        DisablePlanetEdit();

        // The base screen draws backEffect in the antenna scene, and backEffect2 belongs to the
        // face scene.
        backEffect=new BackEffect(4,"-:sky:*+SKY");
        backEffect2=new BackEffect(2,"A?n*o+m:a~l,y.");
        

        controlSprite=new Sprite(Globals.cSprites.cs["ControlCenter"],23,10,-1,true);

        // Antenna model, drawn in two passes in DrawScreen, with the trees and control sprite
        // between them.
        ant3d=new Sprite3D(55,9,10);
        ant3d.dRotVector=new Vector3(0,0,0);
        ant3d.rotFlag=true;
        ant3d.lightFlag=true;
        ant3d.lightVector=new Vector3(10,5,-20);
        ant3d.havePointLight=true; 
        ant3d.pointColor=Globals.HEX2Color("ff8800");
        ant3d.minColorK=0.8f;
        ant3d.pointLightPos=new Vector3(-10,5,20);
        ant3d.zShadeFlag=true;
        ant3d.zShadeFactor=3;
        ant3d.aninOneFrameDur=0.1f;
        ant3d.zCut=0;
        ant3d.GenerateAntena(10,0.3f);

    stand3d=new Sprite3D(55,7,10);
     stand3d.dRotVector=new Vector3(0,0,0);
     stand3d.rotFlag=true;
     
     stand3d.lightVector=new Vector3(10,5,-20);
     stand3d.lightMode=1;
     stand3d.GenerateTree(3,1.5f,3.5f,
       "|#|#","",
       Globals.HEX2Color("884400"),new int[]{3},3,4,0,
       false,new float[]{0.4f,0.7f,0.4f,0.7f,1.0f},2,1.3f,false
       );

      // Two background trees, one at each side of the screen (x 9 and x 88). Each has a separate
      // trunk sprite, stvolBackA3d or stvolBackB3d, and all four sway through their periodic
      // settings.
      treeBackA3d=new Sprite3D(9,21,10);
      treeBackA3d.rotFlag=true;
      treeBackA3d.dRotVector=new Vector3(0,-26,0);
      treeBackA3d.usePeriodic=true;
      treeBackA3d.periodicT.cx=0;
      treeBackA3d.periodicT.cy=15;
      treeBackA3d.periodicT.cz=0;
      treeBackA3d.periodicT.SetPeriodicAngleX(4,3,0);
      treeBackA3d.periodicT.SetPeriodicAngleZ(4,2,0);
     treeBackA3d.lightVector=new Vector3(-5,-5,0);
     treeBackA3d.lightMode=1;
     
     treeBackA3d.havePointLight=true;
     treeBackA3d.pointColor=new Color(4.0f/16.0f/4,1.0f/16.0f/2,0.0f/16.0f/2);
     treeBackA3d.minColorK=0.6f;
     treeBackA3d.GenerateTree(16,0.5f,5.0f,
       "!+=&#&+!","*",
       Globals.HEX2Color("0f1325"),new int[]{4,7,10,13,16},5,7,3,
       false,new float[]{1f,1f,0.4f,0.7f,2f},2,1.6f,false
       );

    stvolBackA3d=new Sprite3D(9,5,10);
    stvolBackA3d.rotFlag=true;
    stvolBackA3d.dRotVector=new Vector3(0,-26,0);
    stvolBackA3d.usePeriodic=true;
    stvolBackA3d.periodicT.cx=0;
    stvolBackA3d.periodicT.cy=2;
    stvolBackA3d.periodicT.cz=0;
    stvolBackA3d.periodicT.SetPeriodicAngleX(4,3,0);
    stvolBackA3d.periodicT.SetPeriodicAngleZ(4,2,0);
     stvolBackA3d.lightVector=new Vector3(-5,-5,0);
     stvolBackA3d.lightMode=1;
     stvolBackA3d.GenerateTree(3,1.5f,2.0f,
       "|:iI","",
       Globals.HEX2Color("321d19"),new int[]{3},3,4,0,
       false,new float[]{0.4f,0.7f,0.4f,0.7f,1.0f},2,1.3f,false
       );
    
    treeBackB3d=new Sprite3D(88,21,10);
      treeBackB3d.rotFlag=true;
      treeBackB3d.dRotVector=new Vector3(0,-26,0);
      treeBackB3d.usePeriodic=true;
      treeBackB3d.periodicT.cx=0;
      treeBackB3d.periodicT.cy=15;
      treeBackB3d.periodicT.cz=0;
      treeBackB3d.periodicT.SetPeriodicAngleX(4,3,0);
      treeBackB3d.periodicT.SetPeriodicAngleZ(4,2,0);
     treeBackB3d.lightVector=new Vector3(-5,-5,0);
     treeBackB3d.lightMode=1;
     
     treeBackB3d.havePointLight=true;
     treeBackB3d.pointColor=new Color(4.0f/16.0f/2,2.0f/16.0f/2,0.0f/16.0f/2);
     treeBackB3d.minColorK=0.6f;
     treeBackB3d.GenerateTree(18,0.5f,6.0f,
       "!+=&#&+!","*",
       Globals.HEX2Color("0a102a"),new int[]{4,7,10,13,16,18},5,7,3,
       false,new float[]{1f,1f,0.4f,0.7f,2f},2,1.6f,false
       );

    stvolBackB3d=new Sprite3D(88,3,10);
    stvolBackB3d.rotFlag=true;
    stvolBackB3d.dRotVector=new Vector3(0,-26,0);
    stvolBackB3d.usePeriodic=true;
    stvolBackB3d.periodicT.cx=0;
    stvolBackB3d.periodicT.cy=2;
    stvolBackB3d.periodicT.cz=0;
    stvolBackB3d.periodicT.SetPeriodicAngleX(4,3,0);
    stvolBackB3d.periodicT.SetPeriodicAngleZ(4,2,0);
     stvolBackB3d.lightVector=new Vector3(-5,-5,0);
     stvolBackB3d.lightMode=1;
     stvolBackB3d.GenerateTree(3,1.5f,2.0f,
       "|:iI","",
       Globals.HEX2Color("321d19"),new int[]{3},3,4,0,
       false,new float[]{0.4f,0.7f,0.4f,0.7f,1.0f},2,1.3f,false
       );
    
    
    // Start points spread from x -20 to 57, just above the screen around y 31 to 39. Each ray runs
    // down and right by 30 unless it is being focused.
    for(int a=0;a<30;a++) rays.Add(new Vector4(Globals.Range(-20,57),Globals.Range(31,39),Globals.Range(0.1f,1f),Globals.Range(0,1)));
    

        //-----------------------------
        rotAntList.Add(new List<Vector4>());
        rotAntList.Add(new List<Vector4>());
        // As in rotList, the first entry of each track has w 0.01, so the pose snaps to it almost
        // at once. Steps with z = -1 move linearly and steps with z = 7 are eased.
        rotAntList[0].Add(new Vector4(-30,45,0,0.01f));
        rotAntList[0].Add(new Vector4(-30,45+30+690,-1,6));
        rotAntList[0].Add(new Vector4(-30-20,45+30+725,7,0.4f));
        rotAntList[0].Add(new Vector4(-30+10,45+30+660,7,0.3f));
        rotAntList[0].Add(new Vector4(-30-30,45+30+755,7,0.4f));
        rotAntList[0].Add(new Vector4(-30-5,45+30+705,7,0.7f));
        rotAntList[0].Add(new Vector4(-30+3,45+30+725,7,0.3f));
        rotAntList[0].Add(new Vector4(-30+7,45+30+705,7,0.3f));
        rotAntList[0].Add(new Vector4(-30+10,45+30+705,7,0.3f));
        rotAntList[0].Add(new Vector4(-30+0,45+30+685,7,0.5f));
        rotAntList[0].Add(new Vector4(-30+4,45+30+685,7,0.3f));
        rotAntList[0].Add(new Vector4(-30+7,45+30+685,7,0.3f));
        rotAntList[0].Add(new Vector4(-30+10,45+30+685,7,0.3f));
        rotAntList[1].Add(new Vector4(-30+3,45+30+735,-1,0.01f));
        rotAntList[1].Add(new Vector4(-30+0,45+30+715,-1,1));
        rotAntList[1].Add(new Vector4(-30+3,45+30+725,-1,1));
        rotAntList[1].Add(new Vector4(-30+0,45+30+700,7,0.5f));
        rotAntList[1].Add(new Vector4(-30+0,45+30+720,7,0.5f));
        rotAntList[1].Add(new Vector4(-30+0,45+30+700,7,0.5f));
        rotAntList[1].Add(new Vector4(-30+0,45+30+720,7,0.5f));
        rotAntList[1].Add(new Vector4(-30+0,45+30+700,7,0.5f));
        rotAntList[1].Add(new Vector4(-30+0,45+30+720,7,0.5f));
        
        // The antenna track's start pose is what the first antenna scene shows. ResetIntro reloads
        // it.
        fromV=rotAntList[0][0];
        toV=rotAntList[0][0];
        AY=toV;


        // Palette for the room walls, the monitor and the rays. colorRayStart marks the newest ray
        // while rays are still appearing.
        wallColor=Globals.HEX2Color("0088ff");
        monitorColor=Globals.HEX2Color("ff1100");
        colorRay1=Globals.HEX2Color("0000ff");
        colorRay2=Globals.HEX2Color("ff0000");
        colorRayStart=Globals.HEX2Color("ff44ff");
       
    }



    /// <summary>
    /// Leaves the intro for screen 2 and tells the title screen to play its post-intro entrance.
    /// Besides the Escape button, the end of face track 1 also calls this.
    /// </summary>
    public void PushSkip(Button btn) {
        Globals.ChangeToScreen(2);
        ((ScreenTitle)Globals.screens[2]).StartAppearAfterIntro();
        Globals.sounds.Play("planet",false);
    }

    /// <summary>
    /// Marks the game as loaded, then tries to apply the stored snapshot. If applying fails, it
    /// falls back to the new-game path, which clears the flag again, so a failed load never leaves
    /// SAVE_LOADED true.
    /// </summary>
    public void PushContinue(Button btn) {
        Globals.SAVE_LOADED=true;
        if(!SaveWorld.ApplySnapshot(SaveManager.Load())) {
            PushNewGame(null);
        }
        ResetIntro();
        continueButton.enabled=false;
        newGameButton.enabled=false;
        DisableCursor();
    }

    /// <summary>
    /// Starts the intro from the beginning with no save applied.
    /// </summary>
    public void PushNewGame(Button btn) {
        Globals.SAVE_LOADED=false;
        ResetIntro();
        continueButton.enabled=false;
        newGameButton.enabled=false;
        DisableCursor();
    }



    /// <summary>
    /// Puts every piece of per-run state back to the antenna scene's first state. antModeTime takes
    /// the current frame time, so the one-second CLEAR pause counts from this call.
    /// </summary>
    public void ResetIntro() {
       mode=MODE_ANTENA_1;
       antMode=ANT_MODE_CLEAR;
       antModeTime=Globals.frameStartTime;
       rayFocusF=0;
       wizard3d.dispelFlag=false;
       curRotListID=0;
       curRotID=0;
       curAntRotListID=0;
       curAntRotID=0;
       // The antenna track is rewound to its first entry. rotAntTime is not touched, so the 0.01 s
       // start entry completes on the next frame anyway.
       fromV=rotAntList[0][0];
       toV=rotAntList[0][0];
       AY=toV;
       showLine1=false;
       showLine2=false;
       showLine3=false;
       showLine4=false;
       lineToSandStatus=0;
       oldRaysCount=0;
       // Empties the sand grid so that a replay starts with no leftover grains.
       sand.Clear();

       continueButton.enabled=false;
       newGameButton.enabled=false;
       skipButton.enabled=true;
    }

    /// <summary>
    /// Switches the antenna scene into the save prompt. Because LOAD_SAVE has no case in the timed
    /// switches, the scene stays there until a button handler calls ResetIntro.
    /// </summary>
    public void StartSelectLoadSave() {
       antMode=ANT_MODE_LOAD_SAVE;
       skipButton.enabled=false;
       continueButton.enabled=true;
       newGameButton.enabled=true;
       // The cursor is shown and put on a button straight away, so keyboard or pad users can
       // choose without pointing.
       EnableCursor(-5);
       AutoSelectCursorButton();
    }
    /// <summary>
    /// Reads a point list and a triangle list from "Data/" resources into pts and tris, replacing
    /// their contents. The defaults for cutLevelY and rCutXZ are large enough that nothing is cut.
    /// </summary>
    public void LoadPointTriFromRes(string pointsResName,string triResName,List<Vector3> pts,List<Vector3Int> tris,float cutLevelY=-1000000f,float rCutXZ=1000000f) {
        string sPoints=Globals.LoadStringFromRes("Data/"+pointsResName);
        string sTris=Globals.LoadStringFromRes("Data/"+triResName);
        // Splits on every common line ending, so files saved with CRLF, LF or CR all parse the
        // same way.
        string[] lines1=sPoints.Split(new string[]{"\r\n", "\n","\r"},System.StringSplitOptions.None);
        string[] lines2=sTris.Split(new string[]{"\r\n", "\n","\r"},System.StringSplitOptions.None);
        pts.Clear();

        foreach(string line in lines1) {
         string[] vs=line.Split(';');
         // A point line is "x;y;z". Lines with fewer than three fields, such as blank ones, are
         // skipped.
         if(vs.Length>=3) pts.Add(new Vector3(Globals.StrToFloat(vs[0]),Globals.StrToFloat(vs[1]),Globals.StrToFloat(vs[2])));
        }

        tris.Clear();
        foreach(string line in lines2) {
         string[] vs=line.Split(';');
         // A triangle line holds the vertex indexes in its second ';' field as "i,j,k". Any other
         // fields are ignored.
         if(vs.Length>=2)
         {
           string[] ns=vs[1].Split(',');
           if(ns.Length>=3) {
             Vector3 v0=pts[Globals.StrToInt(ns[0])];
             Vector3 v1=pts[Globals.StrToInt(ns[1])];
             Vector3 v2=pts[Globals.StrToInt(ns[2])];
             // Keeps the triangle only if all three corners are at or above cutLevelY and within
             // rCutXZ by Globals.rho measured from 0,0 in x and z. For example, with cutLevelY =
             // 0, a triangle with one corner at y = -0.2 is dropped.
             if(v0.y>=cutLevelY && v1.y>=cutLevelY && v2.y>=cutLevelY && Globals.rho(0,0,v0.x,v0.z)<=rCutXZ && Globals.rho(0,0,v1.x,v1.z)<=rCutXZ && Globals.rho(0,0,v2.x,v2.z)<=rCutXZ) 
             tris.Add(new Vector3Int(Globals.StrToInt(ns[0]),Globals.StrToInt(ns[1]),Globals.StrToInt(ns[2])));
           }
         }
        }

    }
    /// <summary>
    /// Copies into dest every vertex that passes the height and radius cuts and is not within
    /// curSimilarR of an earlier vertex. dest is appended to, not cleared.
    /// </summary>
    public void GeneratePointsV(List<Vector3> vertices,List<Vector3Int> triangles,List<Vector3> dest,float curSimilarR=0.01f,float cutLevelY=-1000000f,float rCutXZ=1000000f) {
       bool skip;
        for(int a=0;a<vertices.Count;a++){
          // Vertices below cutLevelY or outside rCutXZ are skipped, using the same tests as
          // LoadPointTriFromRes.
          if(vertices[a].y<cutLevelY || Globals.rho(0,0,vertices[a].x,vertices[a].z)>rCutXZ) continue;
          skip=false;
          // Closeness is measured against earlier entries in the source list, not against dest,
          // and those entries include ones that were themselves cut.
          for(int b=0;b<a-1;b++){
           if(Globals.rho(vertices[b].x,vertices[b].y,vertices[b].z,vertices[a].x,vertices[a].y,vertices[a].z)<curSimilarR) {
              skip=true;
              break;
           }
          }
          if(!skip) {
              dest.Add(new Vector3(vertices[a].x,vertices[a].y,vertices[a].z));
          }
        }
    }
    /// <summary>
    /// Scatters up to N random points over the mesh surface, weighted by triangle area, and appends
    /// them to dest. A sample closer than curSimilarR to any point already in dest is dropped, so
    /// fewer than N may be added. The triangle list must be non-empty, because triCumAter[0] is
    /// read unconditionally.
    /// </summary>
    public void GeneratePoints(List<Vector3> vertices,List<Vector3Int> triangles,int N,List<Vector3> dest,float curSimilarR=0.01f) {
        int Ntris=triangles.Count;
        float[] triAreas=new float[Ntris];
        float x=0;
        float y=0;
        float z=0;
        float totalArea=0;
        Vector3 p0;
        Vector3 p1;
        Vector3 p2;
        Vector3 p1p0;
        Vector3 p2p0;
        // The cross product of two edges has a length equal to twice the triangle's area, hence
        // the factor 0.5. For example, edges (2,0,0) and (0,3,0) give a cross product of (0,0,6)
        // and an area of 3.
        for(int a=0;a<Ntris;a++){
           p0=vertices[triangles[a].x];
           p1=vertices[triangles[a].y];
           p2=vertices[triangles[a].z];
           p1p0=new Vector3(p1.x-p0.x,p1.y-p0.y,p1.z-p0.z);
           p2p0=new Vector3(p2.x-p0.x,p2.y-p0.y,p2.z-p0.z);
//https://math.stackexchange.com/questions/980783/formula-for-area-of-a-3d-triangle 
           x=p1p0.y*p2p0.z-p1p0.z*p2p0.y;
           y=p1p0.z*p2p0.x-p1p0.x*p2p0.z;
           z=p1p0.x*p2p0.y-p1p0.y*p2p0.x;
           triAreas[a]=0.5f*Mathf.Sqrt(x*x+y*y+z*z);
           totalArea+=triAreas[a];
         }

         // Running totals of the areas. For areas 2, 1 and 3 this gives 2, 3 and 6, so each
         // triangle owns the slice of [0, total] that matches its size.
         float[] triCumAter=new float[Ntris];
         triCumAter[0]=triAreas[0];
         for(int a=1;a<Ntris;a++) {
           triCumAter[a]=triCumAter[a-1]+triAreas[a];
         }

         for(int n=0;n<N;n++){
            float r=Globals.Range(0,1)*totalArea;
            // When r falls inside a slice, BinarySearch returns the complement of the first larger
            // total, and ~ turns that back into the index. For example, r = 2.5 against 2, 3, 6
            // gives index 1. An exact hit returns the index directly.
            int Ai=System.Array.BinarySearch(triCumAter,r);
            if(Ai<0)Ai=~Ai;
            p0=vertices[triangles[Ai].x];
            p1=vertices[triangles[Ai].y];
            p2=vertices[triangles[Ai].z];
            float rrr,rrr2;
            rrr=Globals.Range(0,1);
            rrr2=Globals.Range(0,1);
            // Two uniform numbers whose sum exceeds 1 are reflected back into the triangle. For
            // example, 0.7 and 0.6 become 0.3 and 0.4, which leaves 0.3 for the first corner. This
            // keeps samples uniform and inside the triangle.
            if(rrr+rrr2>1.0f) {
              rrr=1.0f-rrr;
              rrr2=1.0f-rrr2;
            }
            float rrr1=1.0f-rrr-rrr2;

            float rrr3=rrr;
            float rrr4=rrr2;
            x=(float)(rrr1*p0.x+rrr3*p1.x+rrr4*p2.x);
            y=(float)(rrr1*p0.y+rrr3*p1.y+rrr4*p2.y);
            z=(float)(rrr1*p0.z+rrr3*p1.z+rrr4*p2.z);
             bool skip=false;
            // A linear scan of everything in dest, so the cost grows with N times the size of
            // dest.
            for(int a=0;a<dest.Count;a++) {
               if(Globals.rho(dest[a].x,dest[a].y,dest[a].z,x,y,z)<curSimilarR) {
                  skip=true;
                  break;
               }
            }
            if(!skip) dest.Add(new Vector3(x,y,z));
          }
    }


    /// <summary>
    /// Turns on the 3D editor, shows the head's edit cursor, and forwards typed characters to
    /// Globals.sprtEditor3D. Each call must be paired with DisablePlanetEdit, because a second
    /// subscription would forward every character twice.
    /// </summary>
    public void EnablePlanetEdit() {
    Sprite3D.editor_on=true;
    wizard3d.cursorGOS.Show();
    Keyboard.current.onTextInput +=planetEditTextInput;
    }

    /// <summary>
    /// Reverses EnablePlanetEdit. Removing a delegate that is not subscribed does nothing, which is
    /// why the constructor can call this safely.
    /// </summary>
    public void DisablePlanetEdit() {
    Sprite3D.editor_on=false;
    wizard3d.cursorGOS.Hide();
    Keyboard.current.onTextInput -=planetEditTextInput;
    }


    public void StartDispel() {
     wizard3d.StartDispel();
    }
    /// <summary>
    /// Switches to scheme 4 for the face-scene room, but only for players who entered the screen on
    /// scheme 0.
    /// </summary>
    public void EnableColorModeForRoom() {
        if(!headColorModeSelect)return;
        Globals.curColorScheme=4;
    }
    /// <summary>
    /// Restores scheme 0 under the same condition. It is called on leaving the face scene and on
    /// leaving the screen.
    /// </summary>
    public void DisableColorModeForRoom() {
       if(!headColorModeSelect)return;
       Globals.curColorScheme=0;
    }

    public override void LightmapScreen(float t,float dt){


    }

    public override void OnLNGChangeScreen() {
    }
   
    /// <summary>
    /// Fired by a delayed call one second after the third line appears, so the fourth line follows
    /// with its own ray sound.
    /// </summary>
    public void MakeShowLine4() {
      showLine4=true;
      Globals.sounds.Play("ray2");
    }
    /// <summary>
    /// Fired by a delayed call 5.7 s after the third line appears. It arms the one-frame hand-off
    /// of the room text to the sand grid.
    /// </summary>
    public void MakeSand1() {
      lineToSandStatus=1;
      Globals.sounds.Play("destroying1");
    }

    /// <summary>
    /// Each frame, this first advances the active scene's timers and pose track, then draws that
    /// scene layer by layer, then draws the buttons. Changes made to mode or antMode here take
    /// effect in drawing on the same frame.
    /// </summary>
    public override void DrawScreen(float t,float dt){
  if(mode==MODE_ANTENA_1 || mode==MODE_ANTENA_2) {
      // Seconds spent in the current antMode.
      float dt2=t-antModeTime;
      if(mode==MODE_ANTENA_1) {
       // First antenna scene. CLEAR lasts 1 s, CAPTION 3 s, FIRST_RAYS 1 s and ANT_ROTATE 4 s, so
       // face track 0 starts about 9 s after ResetIntro.
       switch(antMode){
         case ANT_MODE_CLEAR:
           if(dt2>=1) {
              antMode=ANT_MODE_CAPTION;
              captionTime=t;
              antModeTime=t;
              Globals.sounds.Play("hint_on");
              // Together with the immediate play above, this gives three hint sounds spaced 0.3 s
              // apart.
              Globals.CreateDelayCall(Globals.sounds,"Play",0.3f,"hint_on",false);
              Globals.CreateDelayCall(Globals.sounds,"Play",0.6f,"hint_on",false);
           }
          break;
          case ANT_MODE_CAPTION:
           if(dt2>=3) {
              antMode=ANT_MODE_FIRST_RAYS;
              raysTime=t;
              antModeTime=t;
           }
          break;
          case ANT_MODE_FIRST_RAYS:
           if(dt2>=1) {
              antMode=ANT_MODE_ANT_ROTATE;
              antModeTime=t;
           }
          break;
          // Hands over to the face scene at the start of rotList[0]. rotTime takes t so the first
          // step is timed from now.
          case ANT_MODE_ANT_ROTATE:
           if(dt2>=4){
             mode=MODE_FACE_1;
             antModeTime=t;
             curRotListID=0;
             curRotID=0;
             rotTime=t;
             fromV=rotList[0][0];
             toV=rotList[0][0];
             EnableColorModeForRoom();
           }
          break;
       }
      } else {
       // Second antenna scene. RAYS lasts 1 s, FOCUSING 1.5 s and VIBRATING 2 s, then face track 1
       // plays.
       switch(antMode){
         case ANT_MODE_RAYS:
             if(dt2>=1) {
                antMode=ANT_MODE_FOCUSING;
                antModeTime=t;
                raysFocusTime=t;
                Globals.sounds.Play("focus");
             }
          break;
          case ANT_MODE_FOCUSING:
            if(dt2>=1.5f) {
               antMode=ANT_MODE_VIBRATING;
               antModeTime=t;
               vibroTime=t;
            }
           break;
           case ANT_MODE_VIBRATING:
             if(dt2>=2){
                mode=MODE_FACE_1;
                antModeTime=t;
                curRotListID=1;
                curRotID=0;
                rotTime=t;
                fromV=rotList[1][0];
                toV=rotList[1][0];
                EnableColorModeForRoom();
            }
           break;
       }
      }
      // During the save prompt, the antenna just spins at 30 units of y per second since
      // rotAntTime (2 s gives 60). Otherwise the antenna track advances.
      if(antMode==ANT_MODE_LOAD_SAVE) {
         AY.y=(t-rotAntTime)*30.0f;
      } else
      if(curAntRotID<rotAntList[curAntRotListID].Count) {
         // Fraction of the current step already elapsed. For example, a 0.5 s step 0.25 s in gives
         // 0.5.
         float tt2=(t-rotAntTime)/rotAntList[curAntRotListID][curAntRotID].w;
         if(tt2>=1) {
            curAntRotID++;
            Globals.sounds.Play("antena1");
            // Moves to the next entry, restarting the step clock. After the last entry, AY is
            // pinned to the final pose and the track stops advancing.
            if(curAntRotID<rotAntList[curAntRotListID].Count) {
               fromV=toV;
               toV=rotAntList[curAntRotListID][curAntRotID];
               rotAntTime=t;
            } else AY=toV;
         } else {
            // Eased only when the target entry's z is positive. Otherwise the blend is linear:
            // halfway from (-30,790,-1,1) to (-27,800,-1,1), AY becomes (-28.5,795,-1,1).
            if(rotAntList[curAntRotListID][curAntRotID].z>0) tt2=Globals.easingQuad(1-(1-tt2)*(1-tt2));
            AY=tt2*toV+(1-tt2)*fromV;
         }
      }

        // Base sky effect, followed by its own layer so that what comes next draws above it.
        DrawBackEffect(t,dt);
        
        Globals.RenderNextLayer();

                // Ground band. There are three rows for c = 0 and four dimmer-to-brighter rows for
                // c = 1, seven rows in all, from y near 4 down to near -2. Each row is a sine wave
                // of glyphs across 96 columns.
                int k=0;
                string ccc="+g=r-a.s:s";
                for(int c=0;c<2;c++) {
                for(int n=0;n<3+c;n++){
                    for(int aa=0;aa<96;aa++) {
                       float x=aa;
                       // Each row gets its own frequency and phase, so neighbouring rows do not
                       // line up.
                       float y=4-k+Mathf.Sin((0.5f-c*0.1f+n*0.005f)*aa+0.1f*n+c)*(0.5f+c*0.3f);
                       Color col=new Color(0.0078f,0.039f,0.05f);
                       col*=(1+c*c*2.2f)*0.1f;
                       // The same wave, shifted by time, brightens glyphs fourfold wherever its
                       // sine passes 0.8, making highlights drift along the rows.
                       if(Mathf.Sin((0.5f-c*0.1f+n*0.005f)*aa+0.1f*n+c+t*(1+n*0.3f))>0.8f)col*=4f;
                       // Picks one of the string's ten glyphs by a fixed mix of row, band and
                       // column, so the pattern stays stable from frame to frame.
                       Globals.RenderChr(ccc[(n*c*777+aa*7+n*77)%10],x,y,40,col);
                    }
                    k++;
                }
               
                Globals.RenderNextLayer();
                // The light level for the next layer is 0.1 after the first band and 1 after the
                // second.
                Globals.RenderSetLight(Globals.lightR,Globals.lightG,Globals.lightB,c==0?0.1f:1f);
                }
             

        // Shake grows linearly with time in VIBRATING. After the full 2 s, the x swing reaches up
        // to 1.2 and the y swing up to 1.0. Perlin noise jitters the phase.
        if(antMode==ANT_MODE_VIBRATING){
         cal_dx=0.5f*(t-vibroTime)*Mathf.Sin((t-vibroTime)*25+Mathf.PerlinNoise(t*10,0)*10)*1.2f;
         cal_dy=-0.5f*(t-vibroTime)*Mathf.Sin((t-vibroTime)*25+Mathf.PerlinNoise(t*10,0)*10);
        } else {
         cal_dx=0;
         cal_dy=0;
        }

        Globals.RenderNextLayer();
        // The stand follows only the antenna's y, so the stand and antenna turn together.
        stand3d.Update(t,dt,0,AY.y,0,0,0,0);
        Globals.RenderNextLayer();
        // First antenna pass, with last argument -1. It is drawn before the rays and trees, and
        // the pass with 1 comes after them.
        ant3d.Update(t,dt,AY.x,AY.y,AY.z,cal_dx,cal_dy,cal_dz,null,-1);

        Globals.RenderNextLayer(false);

        // Rays are drawn from the first-rays state through the vibration, not in CLEAR, CAPTION or
        // LOAD_SAVE.
        if(antMode==ANT_MODE_FIRST_RAYS || antMode==ANT_MODE_ANT_ROTATE || antMode==ANT_MODE_RAYS || antMode==ANT_MODE_FOCUSING || antMode==ANT_MODE_VIBRATING ){

            int CCOUNT=rays.Count;
            if(antMode==ANT_MODE_FIRST_RAYS || antMode==ANT_MODE_ANT_ROTATE) {
              // Rays appear one by one at 1.8 per second: 2 s in gives ceil(3.6) = 4. Over the 5 s
              // of FIRST_RAYS plus ANT_ROTATE this reaches at most 9 of the 30.
              CCOUNT=Mathf.CeilToInt((t-raysTime)*1.8f);
              if(oldRaysCount!=CCOUNT) {
                oldRaysCount=CCOUNT;
                Globals.sounds.Play("ray1");
              }
            }

            // No focus while rays are appearing or in RAYS. Focus rises linearly over FOCUSING's
            // 1.5 s and holds at 1 while vibrating.
            rayFocusF=0;
            if(antMode==ANT_MODE_FOCUSING) {
              rayFocusF=(t-raysFocusTime)/1.5f;
            } else if(antMode==ANT_MODE_VIBRATING) {
              rayFocusF=1f;
            }
           // Min keeps the index inside the list once the count passes 30, and a count of 0 draws
           // nothing.
           for(int i=Mathf.Min(CCOUNT,rays.Count)-1;i>=0;i--) {
               // The ray's colour is a mix of the two ray colours by w, then scaled by z.
               Color col=(colorRay1*rays[i].w+colorRay2*(1-rays[i].w))*rays[i].z;
               if(antMode==ANT_MODE_FIRST_RAYS || antMode==ANT_MODE_ANT_ROTATE) {
                 // The newest ray is highlighted while rays are still appearing.
                 if(i==CCOUNT-1) {
                   col=colorRayStart;
                 }
               }
               // The end point slides from (x+30, y-30) to the antenna's position. A ray at
               // (10,35) ends at (40,5) with no focus, and halfway to the antenna at focus 0.5.
               Globals.DrawScrollTextLine("R%+-A%+-Y%+-",rays[i].x,rays[i].y,-3,(rays[i].x+30)*(1-rayFocusF)+ant3d.x*rayFocusF,(rays[i].y-30)*(1-rayFocusF)+ant3d.y*rayFocusF,rays[i].z,col,0,t);
           }

        }

          

        Globals.RenderNextLayer();
 
         // Trunks are drawn before their crowns so that the crowns cover them.
         stvolBackA3d.Update(t,dt,0,0,0,0,0,0);
        
        treeBackA3d.Update(t,dt,0,0,0,0,0,0);
           

        stvolBackB3d.Update(t,dt,0,0,0,0,0,0);
        
        treeBackB3d.Update(t,dt,0,0,0,0,0,0);
           

          
        controlSprite.Draw(t);

       Globals.RenderNextLayer();
        // Second antenna pass, on a layer above the trees and control sprite.
        ant3d.Update(t,dt,AY.x,AY.y,AY.z,cal_dx,cal_dy,cal_dz,null,1);
        Globals.RenderNextLayer(false);




       // The caption is typed out during CAPTION and FIRST_RAYS. Its progress value grows by 0.25
       // per second since captionTime.
       if(antMode==ANT_MODE_CAPTION || antMode==ANT_MODE_FIRST_RAYS ) {
        Globals.RenderTypeStringCR(Globals.S("lblIntroCaption"),(t-captionTime)*0.25f,11,24,-3,Globals.COLOR_CREY_F,Color.red,22,true,true);
       }

       if(antMode==ANT_MODE_LOAD_SAVE) {
        Globals.RenderTypeStringCR(Globals.S("saveQuestion"),(t-captionTime)*0.25f,4,28,-3,Globals.COLOR_CREY_F,Color.red,40,true,true);
       }

  } else { //mode==MODE_FACE_1

     // Stays null except on the single frame with lineToSandStatus 1, when every line draw
     // receives the sand grid.
     Sandbox sandToSand=null;
     if(curRotID<rotList[curRotListID].Count) {
         // Same stepping as the antenna track, but every step here is eased. Reaching certain step
         // indexes also fires scene events.
         float tt2=(t-rotTime)/rotList[curRotListID][curRotID].w;
         if(tt2>=1) {
            curRotID++;
            // In track 0, the ray lines appear on reaching step 2 and step 4. In track 1, the
            // third line appears at step 2 and the dispel starts at step 3. Because step 3 lasts 5
            // s, the 5.7 s sand call from step 2 lands inside it.
            if(curRotListID==0 && curRotID==3) {showDisplay=true;}
            if(curRotListID==1 && curRotID==3) {StartDispel(); Globals.sounds.Play("dispel");}
            if(curRotListID==0 && curRotID==2) {showLine1=true; Globals.sounds.Play("ray2");}
            if(curRotListID==0 && curRotID==4) {showLine2=true; Globals.sounds.Play("ray2");}
            if(curRotListID==1 && curRotID==2) {showLine3=true; Globals.sounds.Play("ray2");
              // These delays are counted from reaching step 2 of track 1: the fourth line follows
              // 1 s later and the sand hand-off 5.7 s later.
              Globals.CreateDelayCall(this,"MakeShowLine4",1.0f);
              Globals.CreateDelayCall(this,"MakeSand1",5.7f);
            }
            if(curRotID<rotList[curRotListID].Count) {
               fromV=toV;
               toV=rotList[curRotListID][curRotID];
               rotTime=t;
            } else {
               // Track finished, so the head holds its last pose.
               AX=toV;
               // After face track 0, the second antenna scene starts, and the room colour scheme
               // is released.
               if(curRotListID==0) {
                  antMode=ANT_MODE_RAYS;
                  antModeTime=t;
                  mode=MODE_ANTENA_2;
                  curAntRotListID=1;
                  curAntRotID=0;
                  // With rotAntTime at 0, the elapsed time is large, so the 0.01 s start entry of
                  // rotAntList[1] completes on the next frame.
                  rotAntTime=0;
                  fromV=rotAntList[1][0];
                  toV=rotAntList[1][0];
                  AY=toV;
                  DisableColorModeForRoom();
                  Globals.sounds.Play("focus_before");
               } else {
                  // After face track 1 the intro is over. Returning here skips the rest of this
                  // frame's drawing, including the buttons.
                  PushSkip(null);
                  return;
               }
            }
         } else {
           // During the dispel step, Perlin noise nudges progress forward by up to 0.05, so the
           // head's motion stutters.
           if(curRotListID==1 && curRotID==3) {
                 tt2+=Mathf.PerlinNoise(tt2*25,0)*0.05f;
           }
           tt2=Globals.easingQuad(1-(1-tt2)*(1-tt2));
           AX=tt2*toV+(1-tt2)*fromV;
         }
     }


       backEffect2.Update(t,dt);
       Globals.RenderNextLayer();
       // The grid is passed on only for this frame, because status becomes 2 at the end of this
       // block.
       if(lineToSandStatus==1)sandToSand=sand;

       // Once status is 2, the walls, monitor and ray lines are no longer drawn, and only the sand
       // grid carries the room.
       if(lineToSandStatus!=2) {
       // Eight slanted wall lines of the room label from x -1 to x 30. Each ends at the height
       // where the matching flat line below begins.
       Globals.DrawScrollTextLine(Globals.S("lblControlRoom")+" ",-1,28,10,30,23.6f,0.1f,wallColor,0.92f,t,true,true,sandToSand);
       Globals.DrawScrollTextLine(Globals.S("lblControlRoom")+" ",-1,23.2f,10,30,21.2f,0.1f,wallColor,0.99f,t,true,true,sandToSand);
       Globals.DrawScrollTextLine(Globals.S("lblControlRoom")+" ",-1,19,10,30,18.2f,0.1f,wallColor,0.99f,t,true,true,sandToSand);
       Globals.DrawScrollTextLine(Globals.S("lblControlRoom")+" ",-1,14.5f,10,30,16.4f,0.1f,wallColor,0.99f,t,true,true,sandToSand);
       Globals.DrawScrollTextLine(Globals.S("lblControlRoom")+" ",-1,10,10,30,14.2f,0.1f,wallColor,0.99f,t,true,true,sandToSand);
       Globals.DrawScrollTextLine(Globals.S("lblControlRoom")+" ",-1,5.5f,10,30,11.6f,0.1f,wallColor,0.99f,t,true,true,sandToSand);
       Globals.DrawScrollTextLine(Globals.S("lblControlRoom")+" ",-1,1.1f,10,30,9.4f,0.1f,wallColor,0.99f,t,true,true,sandToSand);
       Globals.DrawScrollTextLine(Globals.S("lblControlRoom")+" ",-1,-3.3f,10,30,7,0.1f,wallColor,0.99f,t,true,true,sandToSand);

       // Faint flat lines from x 31 to x 96 continue the slanted walls across the rest of the
       // room.
       Globals.DrawScrollTextLine("+ = ",31,23.6f,10,96,23.6f,0.05f,wallColor*0.08f,0,t,false,false,sandToSand);
       Globals.DrawScrollTextLine("+ = ",31,21.2f,10,96,21.2f,0.05f,wallColor*0.08f,0,t,false,false,sandToSand);
       Globals.DrawScrollTextLine("+ = ",31,18.2f,10,96,18.2f,0.05f,wallColor*0.08f,0,t,false,false,sandToSand);
       Globals.DrawScrollTextLine("+ = ",31,16.4f,10,96,16.4f,0.05f,wallColor*0.08f,0,t,false,false,sandToSand);
       Globals.DrawScrollTextLine("+ = ",31,14.2f,10,96,14.2f,0.05f,wallColor*0.08f,0,t,false,false,sandToSand);
       Globals.DrawScrollTextLine("+ = ",31,11.6f,10,96,11.6f,0.05f,wallColor*0.08f,0,t,false,false,sandToSand);
       Globals.DrawScrollTextLine("+ = ",31,9.4f,10,96,9.4f,0.05f,wallColor*0.08f,0,t,false,false,sandToSand);
       Globals.DrawScrollTextLine("+ = ",31,7,10,96,7,0.05f,wallColor*0.08f,0,t,false,false,sandToSand);
       
        Color rayCol;
        float xx;

       // Monitor with two lines of text. showDisplay starts true and is set true again at step 3
       // of track 0.
       if(showDisplay)
       {
        Globals.RenderNextLayer(false);
        
        // Clears the monitor area so that the walls behind it do not show through.
        Globals.RenderClearRect(0,16,23,16);
        // Sideways shake of up to one column, eight radians per second, applied to the frame and
        // the text together.
        xx=Mathf.Sin(t*8.0f);
        Globals.DrawScrollTextLine("#",xx+2.2f,14.5f,10,xx+20.8f,15.8f,0.05f,monitorColor*0.25f,0,t,false,false,sandToSand);
        Globals.DrawScrollTextLine("#",xx+20.8f,15.8f,10,xx+20.8f,6.7f,0.05f,monitorColor*0.25f,0,t,false,false,sandToSand);
        Globals.DrawScrollTextLine("#",xx+20.8f,6.7f,10,xx+2.2f,1.5f,0.05f,monitorColor*0.25f,0,t,false,false,sandToSand);
        Globals.DrawScrollTextLine("#",xx+2.2f,1.5f,10,xx+2.2f,14.5f,0.05f,monitorColor*0.25f,0,t,false,false,sandToSand);
        Globals.RenderNextLayer(false);
        Globals.DrawScrollTextLine(Globals.S("lblControlRoomLine1")+" ",xx+2.9f,10.4f,10,xx+20.3f,12.8f,0.25f,monitorColor,0,t,false,true,sandToSand);
        Globals.DrawScrollTextLine(Globals.S("lblControlRoomLine2")+" ",xx+2.9f,6,10,xx+20.3f,9.7f,0.25f,monitorColor,0,t,false,true,sandToSand);
        // Repeats the siren every 0.9 s for as long as the monitor is drawn.
        if(t>=sirenSoundTime) {
          sirenSoundTime=t+0.9f;
          Globals.sounds.Play("siren");
        }
       }

       // Each ray line is three parallel streaks, shifted by 1 and 2 columns, falling from y 30 to
       // y -1 at slightly rising parameters 1, 1.05 and 1.1.
       if(showLine1) {
         xx=83;
         Globals.DrawScrollTextLine("R%+-A%+-Y%+-",xx,30,-3,xx+3,-1,1,colorRay1,0,t,true,false,sandToSand);
         Globals.DrawScrollTextLine("R%+-A%+-Y%+-",xx+1,30,-3,xx+4,-1,1.05f,colorRay1,0,t,true,false,sandToSand);
         Globals.DrawScrollTextLine("R%+-A%+-Y%+-",xx+2,30,-3,xx+5,-1,1.1f,colorRay1,0,t,true,false,sandToSand);
       }

       if(showLine2) {
         xx=21;
         Globals.DrawScrollTextLine("R%+-A%+-Y%+-",xx,30,-3,xx+3,-1,1,colorRay2,0,t,true,false,sandToSand);
         Globals.DrawScrollTextLine("R%+-A%+-Y%+-",xx+1,30,-3,xx+4,-1,1.05f,colorRay2,0,t,true,false,sandToSand);
         Globals.DrawScrollTextLine("R%+-A%+-Y%+-",xx+2,30,-3,xx+5,-1,1.1f,colorRay2,0,t,true,false,sandToSand);
       }

       if(showLine3) {
         xx=58;
         // The third line is two thirds colorRay2 and the fourth two thirds colorRay1, which
         // places them between the first two in colour.
         rayCol=colorRay1*0.3333f+colorRay2*0.6666f;
         Globals.DrawScrollTextLine("R%+-A%+-Y%+-",xx,30,-3,xx+3,-1,1,rayCol,0,t,true,false,sandToSand);
         Globals.DrawScrollTextLine("R%+-A%+-Y%+-",xx+1,30,-3,xx+4,-1,1.05f,rayCol,0,t,true,false,sandToSand);
         Globals.DrawScrollTextLine("R%+-A%+-Y%+-",xx+2,30,-3,xx+5,-1,1.1f,rayCol,0,t,true,false,sandToSand);
       }

       if(showLine4) {
         xx=33;
         rayCol=colorRay1*0.6666f+colorRay2*0.3333f;
         Globals.DrawScrollTextLine("R%+-A%+-Y%+-",xx,30,-3,xx+3,-1,1,rayCol,0,t,true,false,sandToSand);
         Globals.DrawScrollTextLine("R%+-A%+-Y%+-",xx+1,30,-3,xx+4,-1,1.05f,rayCol,0,t,true,false,sandToSand);
         Globals.DrawScrollTextLine("R%+-A%+-Y%+-",xx+2,30,-3,xx+5,-1,1.1f,rayCol,0,t,true,false,sandToSand);
       }
       // Ends the one-frame hand-off. From the next frame, grains start being removed.
       if(lineToSandStatus==1) lineToSandStatus=2;

       }
       Globals.RenderNextLayer();
       wizard3d.Update(t,dt,AX.x,AX.y,AX.z,0,0,0,null,-1); //bg
       Globals.RenderNextLayer(false);
       // Front pass of the head, drawn after the background pass on a new layer.
       wizard3d.Update(t,dt,AX.x,AX.y,AX.z,0,0,0,null,1);
       Globals.RenderNextLayer(false);

       // Removes up to three random grains per batch, at most one batch every 1/60 s. At 60 frames
       // per second that is about 180 grains per second, and fewer at lower frame rates.
       if(lineToSandStatus==2 && t>=sandTime) {
           sandTime=t+0.0166666f;
           (int kx,int ky)=sand.FindRandomSand();
           // A negative x means no grain was found, and that delete is skipped.
           if(kx>=0) sand.DeleteOneSand(kx,ky);
           (kx,ky)=sand.FindRandomSand();
           if(kx>=0) sand.DeleteOneSand(kx,ky);
           (kx,ky)=sand.FindRandomSand();
           if(kx>=0) sand.DeleteOneSand(kx,ky);
       }
       // The grid is drawn every face-scene frame, including while it is still empty.
       sand.Draw(t);

    }

    // Buttons draw last, above both scenes. Only the enabled ones are visible.
    DrawButtons(t,dt);

    }

    /// <summary>
    /// None of the pointer, key or pad handlers does anything on this screen. Its controls are the
    /// buttons added in the constructor.
    /// </summary>
    public override void ClickScreen(float x,float y){
    
    }

    public override void MouseMoveScreen(float x,float y){

    }

    public override void MouseUpScreen(float x,float y){

    }

    public override void ClickRightScreen(float x,float y,bool down){

    }
    public override  void KeyPressScreen() {

    }
    public override void FirePressScreen() {

    }
    public override void EscPressScreen() {

    }
    public override void PageNextPressScreen() {
     
    }
    public override void PagePrevPressScreen() {

    }
    public override void EastPressScreen(){

    }
    public override void NorthPressScreen()  {

    }

    public override void CtrlPressScreen(Key key){

    }
    public override void ArrowPressScreen(int dir){

    }
    public override void onCharacterInputScreen(char ch) {

    }
    /// <summary>
    /// Gives the player back scheme 0 if the room had switched it.
    /// </summary>
    public override void OnLeaveScreen(int toScreenID) {
             DisableColorModeForRoom();
    }

    /// <summary>
    /// Restarts the music and the intro on every entry. headColorModeSelect is read from the scheme
    /// as it is on entry, before any room switch.
    /// </summary>
    public override void OnEnterScreen(int fromScreenID){
        Globals.music.Stop();
        Globals.music.Play("09");
        ResetIntro();
        headColorModeSelect=(Globals.curColorScheme==0);
    }
  
  

    public override void OnLocationComplete() {

    }
    public override void OnLocationFailed() {

    }
    



}
