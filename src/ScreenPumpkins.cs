/*
 * Plays a text-mode cutscene: two pumpkins and one visiting guest, a spinning dodecahedron, a
 * dragon, a drone or a fly, talk in bubbles over a scrolling night scene until the pumpkins
 * crumble into sand. The constructor builds every prop once. That includes a recoloured and
 * re-shaded copy of the dragon sprite, made by scanning its character codes and colours. Each
 * StartShowN method resets the shared position and flag fields and queues a timeline of delayed
 * calls by method name. The queued methods (moves, face changes, shakes, bubbles, attacks, ToSand)
 * only write start times and target values. DrawScreen reads those fields every frame to
 * interpolate positions and draw the layers from back to front.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ScreenPumpkins : TextScreen
{
  /// <summary>
  /// Falling-sand box that takes the faces, the pumpkins and the fly when they are destroyed;
  /// DrawScreen draws it each frame after the characters.
  /// </summary>
  public Sandbox sand;
  /// <summary>
  /// Characters of the scrolling ground rows; DrawScreen indexes it with a value taken modulo 10,
  /// so only its first ten characters appear.
  /// </summary>
  public string driftStr = "+p=u-m.k:i+n,s";
  public Color titleColor;
  public Color driftColor;
  /// <summary>
  /// Scroll offset in text columns, grown by 50 per second in DrawScreen; the drift rows and the
  /// three trees divide it by their own factors to give parallax.
  /// </summary>
  public float roadDX;
  /// <summary>
  /// Text grid size used for wrapping the scrolling rows and for centring the subtitle strings.
  /// </summary>
  public int amTextWidth = 96, amTextHeight = 30;
  public float fromRoadDX, toRoadDX;
  public bool roadMoveFlag;
  public float roadMoveTime;
  public Sprite3D tree3d_1, tree3d_2, tree3d_3, tree3d_4;
  public Sprite3D stvol3d_1, stvol3d_2, stvol3d_3, stvol3d_4;
  public Sprite3D moon3d;

  public Sprite3D pumpUno3d;
  public Sprite3D pumpDos3d;
  /// <summary>
  /// Set by ToSand1/ToSand2; while set, DrawScreen neither updates that pumpkin nor draws its face
  /// sprites.
  /// </summary>
  public bool pumpUnoKilled;
  public bool pumpDosKilled;
  public bool pumpShakeFlag1;
  public bool pumpShakeFlag2;
  /// <summary>
  /// Resting position of each pumpkin before bobbing and shaking are added; the show starters reset
  /// it and the move interpolation overwrites it.
  /// </summary>
  public float pump1X, pump1Y;
  public float pump2X, pump2Y;
  /// <summary>
  /// Target and start points of a running pumpkin move; StartMove1/2 capture the start from the
  /// current position, so a new move begun mid-flight continues from wherever the pumpkin is.
  /// </summary>
  public float pump1ToX, pump1ToY;
  public float pump2ToX, pump2ToY;
  public float pump1FromX, pump1FromY;
  public float pump2FromX, pump2FromY;
  /// <summary>
  /// While a move flag is set, DrawScreen interpolates from the From point to the To point over the
  /// Dur seconds measured from the Time stamp, then clears the flag.
  /// </summary>
  public bool movePump1Flag, movePump2Flag;
  public float movePump1Time, movePump2Time;
  public float movePump1Dur = 1f, movePump2Dur = 1f;
  public bool movePump1Bounce, movePump2Bounce;

  public Sprite eyeLeft1, eyeRight1;
  public Sprite eyeLeft2, eyeRight2;
  public Sprite nose1, nose2;
  public Sprite mouth1, mouth2;
  /// <summary>
  /// Face currently shown on each pumpkin; the feature sprites are offset from the pumpkin centre
  /// by its eye, nose and mouth fields every frame.
  /// </summary>
  public PumpkinFacePos pumpCurFace1, pumpCurFace2;
  public PumpkinFacePos pumpNormFace1, pumpRightDownFace1, pumpRightFace1, pumpLeftFace1, pumpWowFace1;
  public PumpkinFacePos pumpNormFace2, pumpRightDownFace2, pumpRightFace2, pumpLeftFace2, pumpWowFace2;
  /// <summary>
  /// True during a half-second face change; while it is set, further StartChangeFace calls for that
  /// pumpkin are ignored.
  /// </summary>
  public bool faceChangeFlag1;
  public float faceChangeTime1;
  public bool faceChangeFlag2;
  public float faceChangeTime2;

  /// <summary>
  /// Once StartDesc sets it, DrawScreen types the subtitle lines, timed from descTime.
  /// </summary>
  public bool descFlag;
  public float descTime;

  /// <summary>
  /// Bubbles of the running show, indexed in step with bubbleTimes; each show starter rebuilds both
  /// lists.
  /// </summary>
  public List<TextBubble> tBubbles = new List<TextBubble>();
  /// <summary>
  /// Per-bubble end time: a bubble is drawn while its value is at least the current time, so the -1
  /// set by the show starters keeps it hidden.
  /// </summary>
  public List<float> bubbleTimes = new List<float>();
  public Sprite3D cubic3D;
  /// <summary>
  /// Enables drawing of the spinning dodecahedron at the guest position; StartShow0 sets it.
  /// </summary>
  public bool cubicFlag;

  public Sprite dragonSprite;
  /// <summary>
  /// Per-frame offset, in 1-based column and row, of the first code-35 cell of the dragon sprite;
  /// the fire jet starts from it, so frame indices must stay below 13.
  /// </summary>
  public Vector2Int[] dragonDXY = new Vector2Int[13];
  public bool dragonFireFlag;
  public float dragonFireTime;
  public bool dragonFlag;

  public Sprite droneSprite;
  public bool droneFireFlag;
  public float droneFireTime;
  /// <summary>
  /// Row at which the drone beam ends; the beam runs from droneTraceVec to column 0 of this row.
  /// </summary>
  public float droneFireY;
  /// <summary>
  /// Trace point of the drone sprite, registered with SetTracePosition2 in the constructor; the
  /// beam starts from it.
  /// </summary>
  public Vec2 droneTraceVec;
  public bool droneFlag;
  /// <summary>
  /// Cleared by StartDroneFire and set after the first drawn frame of a shot, so only that first
  /// frame passes the fire object to RenderLine.
  /// </summary>
  public bool isShotMade;

  public Sprite flySprite;
  public bool flyFlag;
  public Color flyBlockColor;

  /// <summary>
  /// Position shared by whichever guest is active: the dodecahedron, dragon, drone or fly is drawn
  /// here, plus its own lunge or shake.
  /// </summary>
  public float guestX, guestY;
  public float guestToX, guestToY;
  public float guestFromX, guestFromY;
  public bool moveGuestFlag;
  public float moveGuestTime;
  public float moveGuestDur;
  public bool moveGuestBounce;
  public ShowGuestType gusetID;
  public bool guestShakeFlag;

  /// <summary>
  /// Builds every prop once; the show starters later only reposition them and toggle the flags that
  /// decide which ones DrawScreen draws.
  /// </summary>
  public ScreenPumpkins() : base(27)
  {
    backEffect = new BackEffect(2, "-~-+*^Pumpkins");
    backEffect.color = Globals.HEX2Color("18001a");
    backEffect.horizonY = 7;

    // The map string frames the box with a full top and bottom row of # and two-column side walls,
    // leaving an empty interior for falling grains.
    sand = new Sandbox(100, 32, -2f, 30f, 0f, false, 1, 0.5f, "####################################################################################################\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n##                                                                                                ##\n####################################################################################################");
    sand.SetAnchor(50f, 32f, 2.3f);

    // Moon: a slowly rotating lit sphere in the upper left corner of the scene.
    moon3d = new Sprite3D(9f, 21f, 10f);
    moon3d.dRotVector = new Vector3(-12f, -40f, 0f);
    moon3d.rotFlag = true;
    moon3d.lightFlag = true;
    moon3d.lightVector = new Vector3(10f, 5f, -3f);
    moon3d.GenerateSphere(300, 4f, 4f, 4f, "-=.:'Mon*", Globals.HEX2Color("21addd"), false, 2);
    moon3d.MakeLevelChange(3f, -0.8f);

    // Each tree is a crown sprite plus a separate trunk sprite at the same x, with the same
    // rotation speed and periodic sway, so the two move together.
    tree3d_2 = new Sprite3D(68f, 28f, 10f);
    tree3d_2.rotFlag = true;
    tree3d_2.dRotVector = new Vector3(0f, -26f, 0f);
    tree3d_2.usePeriodic = true;
    tree3d_2.periodicT.cx = 0f;
    tree3d_2.periodicT.cy = 22f;
    tree3d_2.periodicT.cz = 0f;
    tree3d_2.periodicT.SetPeriodicAngleX(4f, 3f, 0f);
    tree3d_2.periodicT.SetPeriodicAngleZ(4f, 2f, 0f);
    tree3d_2.lightVector = new Vector3(-5f, -5f, 0f);
    tree3d_2.lightMode = 1;
    tree3d_2.havePointLight = true;
    tree3d_2.pointColor = new Color(1f, 0.7f, 0f);
    tree3d_2.minColorK = 0.6f;
    // The first argument is the crown height (23); the trunk below is placed 23 units lower at the
    // same x, and DrawScreen keeps the two x values equal.
    tree3d_2.GenerateTree(23, 0.5f, 7f, "!+=&#&+!", "*", Globals.HEX2Color("0f1325"), new int[] { 6, 10, 14, 18, 23 }, 5f, 7, 2f, false, new float[] { 1f, 1f, 0.4f, 0.7f, 2f }, 2, 1.6f);
    // Trunk sits at the crown y minus the crown height; tree 3 uses 16 and tree 4 uses 18 in the
    // same way.
    stvol3d_2 = new Sprite3D(tree3d_2.x, tree3d_2.y - 23f, tree3d_2.z);
    stvol3d_2.rotFlag = true;
    stvol3d_2.dRotVector = new Vector3(0f, -26f, 0f);
    stvol3d_2.usePeriodic = true;
    stvol3d_2.periodicT.cx = 0f;
    stvol3d_2.periodicT.cy = 4f;
    stvol3d_2.periodicT.cz = 0f;
    stvol3d_2.periodicT.SetPeriodicAngleX(4f, 3f, 0f);
    stvol3d_2.periodicT.SetPeriodicAngleZ(4f, 2f, 0f);
    stvol3d_2.lightVector = new Vector3(-5f, -5f, 0f);
    stvol3d_2.lightMode = 1;
    stvol3d_2.GenerateTree(5, 1.5f, 2f, "|:iI", "", Globals.HEX2Color("321d19"), new int[] { 5 }, 3f, 4, 0f, false, new float[] { 0.4f, 0.7f, 0.4f, 0.7f, 1f }, 2, 1.3f);

    tree3d_3 = new Sprite3D(47f, 22f, 10f);
    tree3d_3.rotFlag = true;
    tree3d_3.dRotVector = new Vector3(0f, -26f, 0f);
    tree3d_3.usePeriodic = true;
    tree3d_3.periodicT.cx = 0f;
    tree3d_3.periodicT.cy = 15f;
    tree3d_3.periodicT.cz = 0f;
    tree3d_3.periodicT.SetPeriodicAngleX(4f, 3f, 0f);
    tree3d_3.periodicT.SetPeriodicAngleZ(4f, 2f, 0f);
    tree3d_3.lightVector = new Vector3(-5f, -5f, 0f);
    tree3d_3.lightMode = 1;
    tree3d_3.havePointLight = true;
    tree3d_3.pointColor = new Color(0.0625f, 0.03125f, 0f);
    tree3d_3.minColorK = 0.6f;
    tree3d_3.GenerateTree(16, 0.5f, 5f, "!+=&#&+!", "*", Globals.HEX2Color("0f1325"), new int[] { 4, 7, 10, 13, 16 }, 5f, 7, 3f, false, new float[] { 1f, 1f, 0.4f, 0.7f, 2f }, 2, 1.6f);
    stvol3d_3 = new Sprite3D(tree3d_3.x, tree3d_3.y - 16f, tree3d_3.z);
    stvol3d_3.rotFlag = true;
    stvol3d_3.dRotVector = new Vector3(0f, -26f, 0f);
    stvol3d_3.usePeriodic = true;
    stvol3d_3.periodicT.cx = 0f;
    stvol3d_3.periodicT.cy = 2f;
    stvol3d_3.periodicT.cz = 0f;
    stvol3d_3.periodicT.SetPeriodicAngleX(4f, 3f, 0f);
    stvol3d_3.periodicT.SetPeriodicAngleZ(4f, 2f, 0f);
    stvol3d_3.lightVector = new Vector3(-5f, -5f, 0f);
    stvol3d_3.lightMode = 1;
    stvol3d_3.GenerateTree(3, 1.5f, 2f, "|:iI", "", Globals.HEX2Color("321d19"), new int[] { 3 }, 3f, 4, 0f, false, new float[] { 0.4f, 0.7f, 0.4f, 0.7f, 1f }, 2, 1.3f);

    tree3d_4 = new Sprite3D(90f, 24f, 10f);
    tree3d_4.rotFlag = true;
    tree3d_4.dRotVector = new Vector3(0f, -26f, 0f);
    tree3d_4.usePeriodic = true;
    tree3d_4.periodicT.cx = 0f;
    tree3d_4.periodicT.cy = 15f;
    tree3d_4.periodicT.cz = 0f;
    tree3d_4.periodicT.SetPeriodicAngleX(4f, 3f, 0f);
    tree3d_4.periodicT.SetPeriodicAngleZ(4f, 2f, 0f);
    tree3d_4.lightVector = new Vector3(-5f, -5f, 0f);
    tree3d_4.lightMode = 1;
    tree3d_4.havePointLight = true;
    tree3d_4.pointColor = new Color(0.125f, 0.0625f, 0f);
    tree3d_4.minColorK = 0.6f;
    tree3d_4.GenerateTree(18, 0.5f, 6f, "!+=&#&+!", "*", Globals.HEX2Color("0a102a"), new int[] { 4, 7, 10, 13, 16, 18 }, 5f, 7, 3f, false, new float[] { 1f, 1f, 0.4f, 0.7f, 2f }, 2, 1.6f);
    stvol3d_4 = new Sprite3D(tree3d_4.x, tree3d_4.y - 18f, tree3d_4.z);
    stvol3d_4.rotFlag = true;
    stvol3d_4.dRotVector = new Vector3(0f, -26f, 0f);
    stvol3d_4.usePeriodic = true;
    stvol3d_4.periodicT.cx = 0f;
    stvol3d_4.periodicT.cy = 2f;
    stvol3d_4.periodicT.cz = 0f;
    stvol3d_4.periodicT.SetPeriodicAngleX(4f, 3f, 0f);
    stvol3d_4.periodicT.SetPeriodicAngleZ(4f, 2f, 0f);
    stvol3d_4.lightVector = new Vector3(-5f, -5f, 0f);
    stvol3d_4.lightMode = 1;
    stvol3d_4.GenerateTree(3, 1.5f, 2f, "|:iI", "", Globals.HEX2Color("321d19"), new int[] { 3 }, 3f, 4, 0f, false, new float[] { 0.4f, 0.7f, 0.4f, 0.7f, 1f }, 2, 1.3f);

    // Pumpkin 1 is a scaled sphere deformed into a ribbed shape, lit by both a directional light
    // and a white point light.
    pumpUno3d = new Sprite3D(20f, 14f, 10f);
    pumpUno3d.scaleVector = new Vector3(7f, 7f, 7f);
    pumpUno3d.lightMode = 10;
    pumpUno3d.pointColor = Globals.HEX2Color("ffffff");
    pumpUno3d.havePointLight = true;
    pumpUno3d.pointLightPos = new Vector3(-10f, 5f, 20f);
    pumpUno3d.minColorK = 0.4f;
    pumpUno3d.aninOneFrameDur = 0.2f;
    pumpUno3d.lightFlag = true;
    pumpUno3d.lightVector = new Vector3(7.5f, 5f, -10f);
    pumpUno3d.GenerateSphere(640, 7f, 7f, 7f, "Pumpkin:", Globals.HEX2Color("ff7518")*0.4f, false, 0);
    // Normals are recalculated after the deformation because the vertex positions have changed.
    pumpUno3d.DeformAsPumpkin(0.9f, 4f);
    pumpUno3d.CalcNormals();
    // Corruption is enabled here but given no count; MakeBubblesFeelBad later sets corruptCount on
    // both pumpkins.
    pumpUno3d.corruptFlag = true;
    pumpUno3d.corruptColor = Globals.HEX2Color("0088ff");

    pumpDos3d = new Sprite3D(50f, 14f, 10f);
    pumpDos3d.scaleVector = new Vector3(7f, 7f, 7f);
    pumpDos3d.lightMode = 10;
    pumpDos3d.pointColor = Globals.HEX2Color("ffffff");
    pumpDos3d.havePointLight = true;
    pumpDos3d.pointLightPos = new Vector3(-10f, 5f, 20f);
    pumpDos3d.minColorK = 0.4f;
    pumpDos3d.aninOneFrameDur = 0.2f;
    pumpDos3d.lightFlag = true;
    pumpDos3d.lightVector = new Vector3(7.5f, 5f, -10f);
    pumpDos3d.GenerateSphere(640, 7f, 7f, 7f, "Pumpkin:", Globals.HEX2Color("ff7518")*0.4f, false, 0);
    pumpDos3d.DeformAsPumpkin(1f, 5f);
    pumpDos3d.CalcNormals();
    pumpDos3d.corruptFlag = true;
    pumpDos3d.corruptColor = Globals.HEX2Color("0088ff");

    // Starting y of -14 is below the visible rows; the shows raise the pumpkins from there with
    // bounce moves.
    pump1X = 15f; pump1Y = -14f;
    pump2X = 45f; pump2Y = -14f;

    // Face features are separate flat sprites; DrawScreen places them relative to each pumpkin
    // every frame and ToSand turns them into sand.
    eyeLeft1 = new Sprite(Globals.cSprites.cs["PumpEyeLeft1"], 0, 0, -5f, true);
    eyeRight1 = new Sprite(Globals.cSprites.cs["PumpEyeRight1"], 0, 0, -5f, true);
    eyeLeft2 = new Sprite(Globals.cSprites.cs["PumpEyeLeft2"], 0, 0, -5f, true);
    eyeRight2 = new Sprite(Globals.cSprites.cs["PumpEyeRight2"], 0, 0, -5f, true);
    nose1 = new Sprite(Globals.cSprites.cs["PumpNose1"], 0, 0, -5f, true);
    nose2 = new Sprite(Globals.cSprites.cs["PumpNose2"], 0, 0, -5f, true);
    mouth1 = new Sprite(Globals.cSprites.cs["PumpMouth1"], 0, 0, -5f, true);
    mouth2 = new Sprite(Globals.cSprites.cs["PumpMouth2"], 0, 0, -5f, true);

    // Five face layouts per pumpkin, as feature offsets from the pumpkin centre; the two sets hold
    // equal values but are separate objects, so each pumpkin keeps its own prev and t.
    pumpNormFace1 = new PumpkinFacePos();
    pumpRightDownFace1 = new PumpkinFacePos();
    pumpRightFace1 = new PumpkinFacePos();
    pumpLeftFace1 = new PumpkinFacePos();
    pumpWowFace1 = new PumpkinFacePos();
    pumpNormFace2 = new PumpkinFacePos();
    pumpRightDownFace2 = new PumpkinFacePos();
    pumpRightFace2 = new PumpkinFacePos();
    pumpLeftFace2 = new PumpkinFacePos();
    pumpWowFace2 = new PumpkinFacePos();  
    // Neutral face: eyes 8 columns apart at 3 rows above the centre. The other layouts shift all
    // features together to look right, right-down, left, or up for the surprised face.
    pumpNormFace1.eyeLeftX = -5f; pumpNormFace1.eyeLeftY = 3f;
    pumpNormFace1.eyeRightX = 3f; pumpNormFace1.eyeRightY = 3f;
    pumpNormFace1.noseX = -1f; pumpNormFace1.noseY = 2f;
    pumpNormFace1.mouthX = -1f; pumpNormFace1.mouthY = -1f;
    pumpNormFace2.eyeLeftX = -5f; pumpNormFace2.eyeLeftY = 3f;
    pumpNormFace2.eyeRightX = 3f; pumpNormFace2.eyeRightY = 3f;
    pumpNormFace2.noseX = -1f; pumpNormFace2.noseY = 2f;
    pumpNormFace2.mouthX = -1f; pumpNormFace2.mouthY = -1f;
    pumpRightDownFace1.eyeLeftX = -1f; pumpRightDownFace1.eyeLeftY = 1f;
    pumpRightDownFace1.eyeRightX = 7f; pumpRightDownFace1.eyeRightY = 1f;
    pumpRightDownFace1.noseX = 2.5f; pumpRightDownFace1.noseY = 0.5f;
    pumpRightDownFace1.mouthX = 1f; pumpRightDownFace1.mouthY = -2f;
    pumpRightDownFace2.eyeLeftX = -1f; pumpRightDownFace2.eyeLeftY = 1f;
    pumpRightDownFace2.eyeRightX = 7f; pumpRightDownFace2.eyeRightY = 1f;
    pumpRightDownFace2.noseX = 2.5f; pumpRightDownFace2.noseY = 0.5f;
    pumpRightDownFace2.mouthX = 1f; pumpRightDownFace2.mouthY = -2f;
    pumpRightFace1.eyeLeftX = -1f; pumpRightFace1.eyeLeftY = 3f;
    pumpRightFace1.eyeRightX = 7f; pumpRightFace1.eyeRightY = 3f;
    pumpRightFace1.noseX = 1.5f; pumpRightFace1.noseY = 0.5f;
    pumpRightFace1.mouthX = -3f; pumpRightFace1.mouthY = -3f;
    pumpRightFace2.eyeLeftX = -1f; pumpRightFace2.eyeLeftY = 3f;
    pumpRightFace2.eyeRightX = 7f; pumpRightFace2.eyeRightY = 3f;
    pumpRightFace2.noseX = 1.5f; pumpRightFace2.noseY = 0.5f;
    pumpRightFace2.mouthX = -3f; pumpRightFace2.mouthY = -3f;
    pumpLeftFace1.eyeLeftX = -9f; pumpLeftFace1.eyeLeftY = 3f;
    pumpLeftFace1.eyeRightX = -1f; pumpLeftFace1.eyeRightY = 3f;
    pumpLeftFace1.noseX = -3.5f; pumpLeftFace1.noseY = 0.5f;
    pumpLeftFace1.mouthX = 1f; pumpLeftFace1.mouthY = -3f;
    pumpLeftFace2.eyeLeftX = -9f; pumpLeftFace2.eyeLeftY = 3f;
    pumpLeftFace2.eyeRightX = -1f; pumpLeftFace2.eyeRightY = 3f;
    pumpLeftFace2.noseX = -3.5f; pumpLeftFace2.noseY = 0.5f;
    pumpLeftFace2.mouthX = 1f; pumpLeftFace2.mouthY = -3f;
    pumpWowFace1.eyeLeftX = -4f; pumpWowFace1.eyeLeftY = 5f;
    pumpWowFace1.eyeRightX = 2f; pumpWowFace1.eyeRightY = 5f;
    pumpWowFace1.noseX = -1f; pumpWowFace1.noseY = 3f;
    pumpWowFace1.mouthX = -2f; pumpWowFace1.mouthY = 1f;
    pumpWowFace2.eyeLeftX = -4f; pumpWowFace2.eyeLeftY = 5f;
    pumpWowFace2.eyeRightX = 2f; pumpWowFace2.eyeRightY = 5f;
    pumpWowFace2.noseX = -1f; pumpWowFace2.noseY = 3f;
    pumpWowFace2.mouthX = -2f; pumpWowFace2.mouthY = 1f;
    // Both pumpkins start with the surprised face; every show starter sets it again.
    pumpCurFace1 = pumpWowFace1;
    pumpCurFace2 = pumpWowFace2;

    // Fire effect over the whole text area; the dragon fire jet feeds it, and the first frame of a
    // drone shot also passes it to RenderLine.
    fire = new Fire(96, 30, 0f, 29f, 5f, false, 1);
    fire.burnCount = 8f;
    fire.perlinScale = 0.2f;
    fire.speed = 2.5f;
    fire.fadeSpeed = 2.5f;
    fire.SetColors(new Color[] {Globals.ColorByHEX("181818"), Globals.ColorByHEX("2e0097")*0.5f, Globals.ColorByHEX("8f0051")*0.30f,
      Globals.ColorByHEX("f10d0b")*0.4f, Globals.ColorByHEX("ff6e00")*0.5f, Globals.ColorByHEX("ffd401")});

    fireJet = new FireJet();
    fireJet.LinkFire(fire);

    // Flying caption with three colours, drawn each frame after the fire.
    flyCaption = new FlyCaption(3f, 3f, 3, new Color[] { Globals.HEX2Color("FF2200"), Globals.HEX2Color("00FF00"), Globals.HEX2Color("FF9900") }, false);

    titleColor = Globals.HEX2Color("0427bd") * 1.5f;
    driftColor = new Color(0.0078f, 0.039f, 0.05f)*2f;

    // Guest for StartShow0: a spinning dodecahedron drawn at guestX/guestY while cubicFlag is set.
    cubic3D = new Sprite3D(70f, 15f, 0f);
    cubic3D.lightFlag = true;
    cubic3D.lightVector = new Vector3(10f, 5f, -20f);
    cubic3D.havePointLight = true;
    cubic3D.pointColor = Globals.HEX2Color("ff8800");
    cubic3D.minColorK = 0.8f;
    cubic3D.pointLightPos = new Vector3(-10f, 5f, 20f);
    cubic3D.zShadeFlag = true;
    cubic3D.zShadeFactor = 3f;
    cubic3D.aninOneFrameDur = 0.1f;
    cubic3D.zCut = 0f;
    cubic3D.GenerateDodecahedron(6f, true, "::::", null, null, null, null, '-', 0.7f);

    // Guest starts at column 120, beyond the 96-column text width, so it stays out of view until
    // StartGuestMove brings it in.
    guestX = 120; guestY = 11;  

    // Replacement palette for the dragon sprite; the passes below map source colours and character
    // codes onto these five colours.
    var d16 = Globals.HEX2Color("00B1A9");
    var d32 = Globals.HEX2Color("00E5C3");
    var d48 = Globals.HEX2Color("FF6A00");
    var d64 = Globals.HEX2Color("7028FF");
    var d80 = Globals.HEX2Color("F9FF6A");

    var cd16 = d16;
    // The source sprite is copied into a new sprite of the same size, so the shared sprite from
    // Globals.cSprites is left untouched by the edits below.
    var ccCS = Globals.cSprites.cs["Dragon1"];
    var cs = new CS(ccCS.cols, ccCS.rows, ccCS.frames);
    var conv = new SpriteConversion { csIn = ccCS, cs = cs };

    // First pass: copies frame times, pattern flags, codes, colours and the frame-0 pattern, sets
    // every cell height to -0.3, and records the dragon's fire anchor per frame.
    for (int k = 0; k < ccCS.frames; k++)
    {
        cs.t[k] = ccCS.t[k];
        var t35 = false;
        for (int r = 0; r < ccCS.rows; r++)
        {
            cs.patternLineFlags[r] = ccCS.patternLineFlags[r];
            for (int c = 0; c < ccCS.cols; c++)
            {
                cs.codes[k, r, c] = ccCS.codes[k, r, c];
                if (k == 0)
                {
                    cs.pattern[r, c] = ccCS.pattern[r, c];
                }
                cs.heights[k, r, c] = -0.3f;
                cs.colors[k, r, c] = ccCS.colors[k, r, c];
                // The first code-35 ('#') cell met in row-major order becomes the anchor; a frame
                // without any keeps the default (0,0).
                if (!t35 && ccCS.codes[k, r, c] == 35)
                {
                    t35 = true;
                    dragonDXY[k] = new Vector2Int(c + 1, r + 1);
                }
            }
        }  
    }
    // Light and timing settings are copied by reference or value as the fields are typed; this
    // screen changes none of them.
    cs.lightNoSelf = ccCS.lightNoSelf;
    cs.lightNo = ccCS.lightNo;
    cs.dark = ccCS.dark;
    cs.hasLight = ccCS.hasLight;
    cs.sum_t = ccCS.sum_t;
    cs.periodicT = ccCS.periodicT;

    // Second pass: recolours cells by source code and source colour. Every test reads the
    // untouched source arrays, so a later rule only overrides an earlier one when both match the
    // same cell.
    for (int k = 0; k < ccCS.frames; k++)
    {
        for (int r = 0; r < ccCS.rows; r++)
        {
            for (int c = 0; c < ccCS.cols; c++)
            {
                // Code-99 ('c') cells take the first palette colour; the next pass shades them by
                // depth.
                if (ccCS.codes[k, r, c] == 99)
                {
                    cs.colors[k, r, c] = d16;
                }

                
                // Cells of source colour FF4700 become d16: full strength on code-61 ('=') cells
                // and 0.4 strength on any other code except 99.
                if (ccCS.codes[k, r, c] != 99 && ccCS.codes[k, r, c] == 61 && ColorsMatch(ccCS.colors[k, r, c], Globals.HEX2Color("FF4700")))
                {
                    cs.colors[k, r, c] = cd16;
                }
                if (ccCS.codes[k, r, c] != 99 && ccCS.codes[k, r, c] != 61 && ColorsMatch(ccCS.colors[k, r, c], Globals.HEX2Color("FF4700")))
                {
                    cs.colors[k, r, c] = cd16*0.4f;
                }


                // Colour-keyed swaps: two source colours map to d48, two to d80, and three to d32
                // at 1, 0.4 and 0.2 strength.
                if(ColorsMatch(ccCS.colors[k, r, c], Globals.HEX2Color("FF0727")))
                {
                    cs.colors[k, r, c] = d48;
                }
                if (ColorsMatch(ccCS.colors[k, r, c], Globals.HEX2Color("FF000C")))
                {
                    cs.colors[k, r, c] = d48;
                }
                if (ColorsMatch(ccCS.colors[k, r, c], Globals.HEX2Color("FFFFFF")))
                {
                    cs.colors[k, r, c] = d80;
                }
                if (ColorsMatch(ccCS.colors[k, r, c], Globals.HEX2Color("FF63FF")))
                {
                    cs.colors[k, r, c] = d80;
                }
                if (ColorsMatch(ccCS.colors[k, r, c], Globals.HEX2Color("FF00FF")))// фиолетовый сменён на зелёно-лазурный
                {
                    cs.colors[k, r, c] = d32;
                }
                if (ColorsMatch(ccCS.colors[k, r, c], Globals.HEX2Color("5E005E")))// фиолетовый сменён на зелёно-лазурный
                {
                    cs.colors[k, r, c] = d32*0.4f;
                }
                if (ColorsMatch(ccCS.colors[k, r, c], Globals.HEX2Color("2C002C")))// фиолетовый сменён на зелёно-лазурный
                {
                    cs.colors[k, r, c] = d32*0.2f;
                }
            }
        }
    }
    // Third pass: shades the code-99 region by distance to its edge to give it relief.
    for (int k = 0; k < ccCS.frames; k++)
    {
        for (int r = 0; r < ccCS.rows; r++)
        {
            for (int c = 0; c < ccCS.cols; c++)
            {
                if(ccCS.codes[k, r, c] == 99)
                {
                    // Steps to the nearest cell with another code, along rows and columns only.
                    int d = DistanceToOtherCode(k, r, c, false, ref conv);
                    // More than two steps inside: shown as '#', colour boosted to 1.5 times, and
                    // sunk to height -0.4.
                    if(d > 2)
                    {
                        cs.codes[k, r, c] = '#';
                        ref var cc = ref cs.colors[k, r, c];
                        cc = cc * 1.5f;
                        cs.heights[k, r, c] = -0.4f;
                    }
                    else
                    {
                        // Exactly two steps in: 'C' at 0.8 strength and height -0.35. Cells on the
                        // edge (1), and the -1 returned when the whole frame has one code, fall
                        // through to 0.4 strength at -0.3.
                        if (d > 1)
                        {
                            cs.codes[k, r, c] = 'C';
                            ref var cc = ref cs.colors[k, r, c];
                            cc = cc * 0.8f;
                            cs.heights[k, r, c] = -0.35f;
                        }
                        else
                        {
                            ref var cc = ref cs.colors[k, r, c];
                            cc = cc * 0.4f;
                            cs.heights[k, r, c] = -0.3f;
                        }
                    }
                }
            }
        }
    }

    // sstr supplies the stripe along the middle row of each region; ssstr supplies the letters
    // written over the eye cells.
    var sstr = "_-~";
    var ssstr = "PEACE";
    var l1 = sstr.Length;
    var l2 = ssstr.Length;
    // Counts letters written within one row; it is reset at the start of each row, so each row's
    // eye text starts from the first letter.
    int eyeCount = 0;

    // Fourth pass, per frame: finds the bounding boxes of the code-122 ('z') and code-43 ('+')
    // regions, then retextures both with Perlin noise, edge marks, a middle stripe and eye
    // letters.
    for (int k = 0; k < ccCS.frames; k++)
    {
        // Sentinel bounds. A frame without code-122 or code-43 cells keeps them, but every later
        // use also requires such a cell, so the sentinels are never read.
        var tx = 1000000;
        var bx = -1;
        var ty = 1000000;
        var by = -1;
        var ty8 = 1000000;
        var by8 = -1;
        var tx8 = 1000000;
        var bx8 = -1;
        for (int r = 0; r < ccCS.rows; r++)
        {
            for (int c = 0; c < ccCS.cols; c++)
            {
                if (ccCS.codes[k, r, c] == 122)
                {
                    if (c < tx)
                    {
                        tx = c;
                    }
                    if (c > bx)
                    {
                        bx = c;
                    }
                    if (r < ty)
                    {
                        ty = r;
                    }
                    if (r > by)
                    {
                        by = r;
                    }
                }
                if (ccCS.codes[k, r, c] == 43)
                {
                    if (c < tx8)
                    {
                        tx8 = c;
                    }
                    if (c > bx8)
                    {
                        bx8 = c;
                    }
                    if (r < ty8)
                    {
                        ty8 = r;
                    }
                    if (r > by8)
                    {
                        by8 = r;
                    }
                }
            }
        }
        // Region width or height as a fraction of the sprite size, used to scale the noise
        // coordinates. Example: a region spanning columns 10 to 29 of a 40-column sprite gives
        // 20/40 = 0.5, so noise is sampled at 0.5 × c.
        var xn1 = (float)(bx - tx + 1) / (float)ccCS.cols;
        var yn2 = (float)(by8 - ty8 + 1) / (float)ccCS.rows;
        var yn1 = (float)(by - ty + 1) / (float)ccCS.rows;
        var xn2 = (float)(bx8 - tx8 + 1) / (float)ccCS.cols;

        // Rules are applied in order within each cell, so later ones win: noise character, then
        // edge mark, then stripe, then height, then eye letters or outline.
        for (int r = 0; r < ccCS.rows; r++)
        {
            eyeCount = 0;
            for (int c = 0; c < ccCS.cols; c++)
            {
                // Code-122 cells: noise below 0.4 gives '+', below 0.6 gives '.', and above that a
                // dim 'W'; colour scales with the noise value.
                if (ccCS.codes[k, r, c] == 122)
                {
                    var hn3 = Mathf.PerlinNoise(xn1 * c, yn1 * r);
                    cs.colors[k, r, c] = d64 * hn3;
                    if (hn3 < 0.4f)
                    {
                        cs.codes[k, r, c] = '+';
                    }
                    else
                    {
                        if (hn3 < 0.6f)
                        {
                            cs.codes[k, r, c] = '.';
                        }
                        else
                        {
                            cs.codes[k, r, c] = 'W';
                            cs.colors[k, r, c] = d64 * 0.2f;
                        }
                    }
                }
                // Code-43 cells use thresholds of 0.5 and 0.7 with '*', '.' and 'W', sampled on
                // their own bounding box.
                if (ccCS.codes[k, r, c] == 43)
                {
                    var hn3 = Mathf.PerlinNoise(xn2 * c, yn2 * r);
                    cs.colors[k, r, c] = d64 * hn3;
                    if (hn3 < 0.5f)
                    {
                        cs.codes[k, r, c] = '*';
                    }
                    else
                    {
                        if (hn3 < 0.7f)
                        {
                            cs.codes[k, r, c] = '.';
                        }
                        else
                        {
                            cs.codes[k, r, c] = 'W';
                            cs.colors[k, r, c] = d64 * 0.2f;
                        }
                    }
                }

                // A code-122 cell whose right neighbour differs becomes '}', and one whose left
                // neighbour differs becomes '%', both brightened. The column checks keep the
                // neighbour index inside the row.
                if (c < ccCS.cols - 1 && ccCS.codes[k, r, c] == 122 && ccCS.codes[k, r, c + 1] != 122)
                {
                    cs.colors[k, r, c] = d64*1.2f;
                    cs.codes[k, r, c] = '}';
                }
                if (c > 0 && ccCS.codes[k, r, c] == 122 && ccCS.codes[k, r, c - 1] != 122)
                {
                    cs.colors[k, r, c] = d64*1.2f;
                    cs.codes[k, r, c] = '%';
                }




                // Code-43 edges get the same marks but keep their noise colour.
                if (c < ccCS.cols - 1 && ccCS.codes[k, r, c] == 43 && ccCS.codes[k, r, c + 1] != 43)
                {
                    cs.codes[k, r, c] = '}';
                }
                if (c > 0 && ccCS.codes[k, r, c] == 43 && ccCS.codes[k, r, c - 1] != 43)
                {
                    cs.codes[k, r, c] = '%';
                }




                // On the middle row of the box, characters cycle through sstr by relative column.
                // Example: tx=10, bx=29, c=20 gives (int)(3 × 10 / 19) = 1, the second character;
                // c = bx gives 3, which the modulo wraps to 0.
                if (r == (int)(0.5f * by + 0.5f * ty) && ccCS.codes[k, r, c] == 122)
                {
                    cs.codes[k, r, c] = sstr[(int)((float)(l1 * (c - tx)) / (bx - tx)) % l1];
                }
                if (r == (int)(0.5f * by8 + 0.5f * ty8) && ccCS.codes[k, r, c] == 43)
                {
                    cs.codes[k, r, c] = sstr[(int)((float)(l1 * (c - tx8)) / (bx8 - tx8)) % l1];
                }


                // Code-122 cells are pushed to height -1 and code-43 cells to 0, which separates
                // the two regions in depth.
                if (ccCS.codes[k, r, c] == 122)
                {
                    cs.heights[k, r, c] = -1f;
                }
                if (ccCS.codes[k, r, c] == 43)
                {
                    cs.heights[k, r, c] = 0f;
                }
                // Code-122 cells with source colour 170000 are written over with successive
                // letters of ssstr in a bright tone.
                if (ccCS.codes[k, r, c] == 122)
                {
                    if (ColorsMatch(ccCS.colors[k, r, c], Globals.HEX2Color("170000")))
                    {
                        cs.codes[k, r, c] = ssstr[eyeCount++ % l2];
                        cs.colors[k, r, c] = d64 * 1.7f;
                    }
                    else
                    {
                        // Only interior cells test their four neighbours, which keeps every index
                        // in range; a cell next to a 170000 cell becomes a near-black 'X' raised
                        // to 0.1, outlining the letters.
                        if (r > 0 && c > 0 && r < ccCS.rows - 1 && c < ccCS.cols - 1)
                        {
                            if (ColorsMatch(ccCS.colors[k, r, c + 1], Globals.HEX2Color("170000")) || ColorsMatch(ccCS.colors[k, r, c - 1], Globals.HEX2Color("170000")) ||
                               ColorsMatch(ccCS.colors[k, r + 1, c], Globals.HEX2Color("170000")) || ColorsMatch(ccCS.colors[k, r - 1, c], Globals.HEX2Color("170000")))
                            {
                                cs.codes[k, r, c] = 'X';
                                cs.colors[k, r, c] = d64 * 0.0001f;
                                cs.heights[k, r, c] = 0.1f;
                            }
                        }
                    }
                }

                // Source cells of exactly white (plain equality, no tolerance) are set to height
                // -0.5, overriding any height set above.
                if (ccCS.colors[k, r, c] == Color.white)
                {
                    cs.heights[k, r, c] = -0.5f;
                }
            }
        }
    }

    // The converted sprite is used for the dragon guest of StartShow1.
    dragonSprite = new Sprite(cs, 20f, 40f, 0, true);

    // Drone guest of StartShow2; its trace point is written into droneTraceVec and used as the
    // start of the beam.
    droneSprite = new Sprite(Globals.cSprites.cs["BossUshan1"], 20f, 40f, 0f, true);
    droneSprite.rotated = true;
    droneTraceVec = new Vec2(0f, 0f);
    droneSprite.SetTracePosition2(3, 5, droneTraceVec);

    // Fly guest of StartShow4–6; its ring of characters is coloured from flyBlockColor.
    flySprite = new Sprite(Globals.cSprites.cs["Fly2"], 20f, 40f, 0f, true);
    flySprite.rotated = true;
    flyBlockColor = Globals.HEX2Color("66FFE3") * 0.3f;
  }

  /// <summary>
  /// Switches pumpkin 1 to face fid (0 neutral, 1 right-down, 2 right, 3 left, 4 surprised) and
  /// starts the half-second transition that DrawScreen advances.
  /// </summary>
  public void StartChangeFace1(int fid)
  {
    // A change already in progress wins; the new request is dropped, not queued.
    if (faceChangeFlag1)
    {
      return;
    }

    faceChangeFlag1 = true;
    faceChangeTime1 = Globals.frameStartTime;
    // The outgoing face is linked as prev of the incoming one and its t is zeroed. Any fid outside
    // 0–4 keeps the current face, so that face becomes its own prev.
    var oldFace = pumpCurFace1;
    switch (fid)
    {
      case 0:
        pumpCurFace1 = pumpNormFace1;
        break;
      case 1:
        pumpCurFace1 = pumpRightDownFace1;
        break;
      case 2:
        pumpCurFace1 = pumpRightFace1;
        break;
      case 3:
        pumpCurFace1 = pumpLeftFace1;
        break;
      case 4:
        pumpCurFace1 = pumpWowFace1;
        break;
    }
    pumpCurFace1.prev = oldFace;
    pumpCurFace1.t = 0f;
  }

  /// <summary>
  /// Same as StartChangeFace1 for pumpkin 2, using the second face set and its own flag and time.
  /// </summary>
  public void StartChangeFace2(int fid)
  {
    if (faceChangeFlag2)
    {
      return;
    }

    faceChangeFlag2 = true;
    faceChangeTime2 = Globals.frameStartTime;
    var oldFace = pumpCurFace2;
    switch (fid)
    {
      case 0:
        pumpCurFace2 = pumpNormFace2;
        break;
      case 1:
        pumpCurFace2 = pumpRightDownFace2;
        break;
      case 2:
        pumpCurFace2 = pumpRightFace2;
        break;
      case 3:
        pumpCurFace2 = pumpLeftFace2;
        break;
      case 4:
        pumpCurFace2 = pumpWowFace2;
        break;
    }
    pumpCurFace2.prev = oldFace;
    pumpCurFace2.t = 0f;
  }

  /// <summary>
  /// Starts a move of pumpkin 1 from its current position; DrawScreen eases it there over dur
  /// seconds, with a bounce curve when bounce is true and a quadratic one otherwise.
  /// </summary>
  public void StartMove1(float toX, float toY, float dur, bool bounce = false)
  {
    pump1FromX = pump1X; pump1FromY = pump1Y;
    pump1ToX = toX; pump1ToY = toY;
    movePump1Flag = true;
    movePump1Time = Globals.frameStartTime;
    movePump1Dur = dur;
    movePump1Bounce = bounce;
  }

  /// <summary>
  /// Same as StartMove1 for pumpkin 2.
  /// </summary>
  public void StartMove2(float toX, float toY, float dur, bool bounce = false)
  {
    pump2FromX = pump2X; pump2FromY = pump2Y;
    pump2ToX = toX; pump2ToY = toY;
    movePump2Flag = true;
    movePump2Time = Globals.frameStartTime;
    movePump2Dur = dur;
    movePump2Bounce = bounce;
  }

  /// <summary>
  /// Same as StartMove1 for the shared guest position used by every guest prop.
  /// </summary>
  public void StartGuestMove(float toX, float toY, float dur, bool bounce = false)
  {
    guestFromX = guestX; guestFromY = guestY;
    guestToX = toX; guestToY = toY;
    moveGuestFlag = true;
    moveGuestTime = Globals.frameStartTime;
    moveGuestDur = dur;
    moveGuestBounce = bounce;
  }

  /// <summary>
  /// Turns pumpkin 1 into sand: each face sprite goes in at its rounded position, offset one row
  /// and two columns, then the 3D pumpkin follows.
  /// </summary>
  public void ToSand1()
  {
    sand.AddSprite(eyeLeft1, Mathf.RoundToInt(eyeLeft1.y) + 1, Mathf.RoundToInt(eyeLeft1.x) + 2,
      0, Globals.frameStartTime, 0.2f, 0.03f);
    sand.AddSprite(eyeRight1, Mathf.RoundToInt(eyeRight1.y) + 1, Mathf.RoundToInt(eyeRight1.x) + 2,
      0, Globals.frameStartTime, 0.2f, 0.03f);
    sand.AddSprite(nose1, Mathf.RoundToInt(nose1.y) + 1, Mathf.RoundToInt(nose1.x) + 2,
      0, Globals.frameStartTime, 0.2f, 0.03f);
    sand.AddSprite(mouth1, Mathf.RoundToInt(mouth1.y) + 1, Mathf.RoundToInt(mouth1.x) + 2,
      0, Globals.frameStartTime, 0.2f, 0.03f);
    sand.AddSprite3D(pumpUno3d, 0, 3, Globals.frameStartTime, 0f, 0f, 0f,
      0f, 0f, 0f, 0.3f, 0f, null);
    // Set after the sand copies are made, so from the next DrawScreen on the pumpkin and its face
    // are no longer drawn.
    pumpUnoKilled = true;
    PlaySnd("destroying1");
  }

  /// <summary>
  /// Same as ToSand1 for pumpkin 2 and its face sprites.
  /// </summary>
  public void ToSand2()
  {
    sand.AddSprite(eyeLeft2, Mathf.RoundToInt(eyeLeft2.y) + 1, Mathf.RoundToInt(eyeLeft2.x) + 2,
      0, Globals.frameStartTime, 0.2f, 0.03f);
    sand.AddSprite(eyeRight2, Mathf.RoundToInt(eyeRight2.y) + 1, Mathf.RoundToInt(eyeRight2.x) + 2,
      0, Globals.frameStartTime, 0.2f, 0.03f);
    sand.AddSprite(nose2, Mathf.RoundToInt(nose2.y) + 1, Mathf.RoundToInt(nose2.x) + 2,
      0, Globals.frameStartTime, 0.2f, 0.03f);
    sand.AddSprite(mouth2, Mathf.RoundToInt(mouth2.y) + 1, Mathf.RoundToInt(mouth2.x) + 2,
      0, Globals.frameStartTime, 0.2f, 0.03f);
    sand.AddSprite3D(pumpDos3d, 0, 3, Globals.frameStartTime, 0f, 0f, 0f,
      0f, 0f, 0f, 0.3f, 0f, null);
    pumpDosKilled = true;
    PlaySnd("destroying1");
  }

  /// <summary>
  /// Starts the jitter of the fly guest; only the fly branch of DrawScreen reads guestShakeFlag,
  /// and the show starters clear it.
  /// </summary>
  public void StartShakeGuest()
  {
    guestShakeFlag = true;
    PlaySnd("fullBubble");
  }

  /// <summary>
  /// Starts the jitter DrawScreen adds to pumpkin 1: ±1.8 columns at 100 rad/s and ±1 row at 70
  /// rad/s. It lasts until StopShake1 or the next show starter.
  /// </summary>
  public void StartShake1()
  {
    pumpShakeFlag1 = true;
    PlaySnd("fullBubble");
  }

  public void StartShake2()
  {
    pumpShakeFlag2 = true;
    PlaySnd("fullBubble");
  }

  public void StopShake1()
  {
    pumpShakeFlag1 = false;
  }

  public void StopShake2()
  {
    pumpShakeFlag2 = false;
  }

  /// <summary>
  /// Shows bubble bid for dur seconds by storing its end time. Example: called at 10.0 with dur
  /// 2.2, it is drawn while t ≤ 12.2. bid must be below the count of the current show's list, or
  /// the List indexer throws.
  /// </summary>
  public void ShowBubble(int bid, float dur)
  {
    bubbleTimes[bid] = Globals.frameStartTime + dur;
    PlaySnd("heal_one");
  }

  /// <summary>
  /// Wrapper so the delayed-call timelines can queue sounds by method name.
  /// </summary>
  public void PlaySnd(string s)
  {
    Globals.sounds.Play(s);
  }

  /// <summary>
  /// Starts typing the subtitle block; its timing in DrawScreen is measured from descTime.
  /// </summary>
  public void StartDesc()
  {
    descFlag = true;
    descTime = Globals.frameStartTime;
  }

  /// <summary>
  /// Starts the dragon's 3.33-second lunge and the fire jet, placing the jet start at the mouth
  /// anchor of the frame currently shown.
  /// </summary>
  public void StartDragonFire()
  {
    dragonFireFlag = true;
    dragonFireTime = Globals.frameStartTime;
    fireJet.Start(40f, 20f, -170f, 23f, 58f, 5f, 1f, 1f / 60f, 10, 57f, 2f);
    // Anchor row is subtracted because sprite rows count downward while scene y counts upward;
    // DrawScreen repeats this each frame during the lunge so the jet follows the mouth.
    fireJet.startPoint.x = guestX + dragonDXY[dragonSprite.curFrame].x;
    fireJet.startPoint.y = guestY - dragonDXY[dragonSprite.curFrame].y;
    PlaySnd("fire");
  }

  /// <summary>
  /// Starts a drone shot at row yy: the beam flickers for half a second and the drone recoils for
  /// one second.
  /// </summary>
  public void StartDroneFire(float yy)
  {
    droneFireY = yy;
    droneFireFlag = true;
    droneFireTime = Globals.frameStartTime;
    isShotMade = false;
    PlaySnd("turel_attack");
  }

  /// <summary>
  /// Sets the same corruption count on both pumpkins; what the count changes is handled inside
  /// Sprite3D.
  /// </summary>
  public void MakeBubblesFeelBad()
  {
    pumpUno3d.corruptCount = 75;
    pumpDos3d.corruptCount = 75;
  }

  /// <summary>
  /// Destroys the fly: hides it, drops its sprite into the sand, and turns its ring of characters
  /// into sand grains.
  /// </summary>
  public void KillFly()
  {
    flyFlag = false;
    sand.AddSprite(flySprite, Mathf.RoundToInt(flySprite.y) + 1, Mathf.RoundToInt(flySprite.x) + 2,
      0, Globals.frameStartTime, 0.2f, 0.03f);
    var tt = Globals.frameStartTime;
    int chrN = 40;
    float chrX, chrY;
    var chrF = "True.Fear.";
    // Rebuilds the two rings DrawScreen draws (radii 11×6 and 13×7 at 40 points) from the current
    // angle, as sand at row, column coordinates. Each grain gets a start time staggered by 0.03 s
    // per point plus up to 0.2 s of random delay.
    for (int i = 0; i < chrN; i++)
    {
      chrX = Mathf.Sin(2f * Mathf.PI * i / chrN + tt * 0.3f);
      chrY = Mathf.Cos(2f * Mathf.PI * i / chrN + tt * 0.3f);
      // Row is offset by +6 and column by +5 from the drawn ring, which uses -2.5 rows and +4
      // columns. Both rings here take their brightness from chrX, where the drawn outer ring uses
      // chrY.
      sand.AddSand((int)(flySprite.y + chrY * 6f - 2.5f + 6f), (int)(flySprite.x + chrX * 11f + 5f),
        tt + Globals.Range(0f, 0.2f) + 0.03f * i, chrF[i % chrF.Length], flyBlockColor * (0.5f + 0.5f * chrX));
      sand.AddSand((int)(flySprite.y + chrY * 7f - 2.5f + 6f), (int)(flySprite.x + chrX * 13f + 5f),
        tt + Globals.Range(0f, 0.2f) + 0.03f * i, chrF[i % chrF.Length], flyBlockColor * (0.5f + 0.5f * chrX));
    }
    PlaySnd("destroying1");
  }

  /// <summary>
  /// First show: the dodecahedron guest talks with the pumpkins, then both pumpkins crumble. Every
  /// entry is a delayed call on this object, with the target method named as a string matching the
  /// methods above.
  /// </summary>
  public void StartShow0()
  {
    var cLight = Globals.HEX2Color("aa8866");
    var cDark = Globals.HEX2Color("221911");

    // Both lists are rebuilt together so bubble indices stay aligned with their end times; the //N
    // marks are the indices ShowBubble receives.
    tBubbles.Clear();
    bubbleTimes.Clear();
    tBubbles.Add(new TextBubble("atpShow1_1", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//0
    tBubbles.Add(new TextBubble("atpShow1_2", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//1
    tBubbles.Add(new TextBubble("atpShow1_3", 65f, 20f, -5f, cLight, cDark, 25, false, true, true));//2
    tBubbles.Add(new TextBubble("atpShow1_4", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//3
    tBubbles.Add(new TextBubble("atpShow1_4", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//4
    tBubbles.Add(new TextBubble("atpShow1_5", 65f, 20f, -5f, cLight, cDark, 25, false, true, true));//5
    tBubbles.Add(new TextBubble("atpShow1_6", 65f, 20f, -5f, cLight, cDark, 25, false, true, true));//6
    tBubbles.Add(new TextBubble("atpShow1_7", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//7
    tBubbles.Add(new TextBubble("atpShow1_8", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//8
    tBubbles.Add(new TextBubble("atpShow1_9", 65f, 15f, -5f, cLight, cDark, 25, false, true, true));//9
    tBubbles.Add(new TextBubble("atpShow1_10", 65f, 15f, -5f, cLight, cDark, 25, false, true, true));//10
    tBubbles.Add(new TextBubble("atpShow1_11", 65f, 17f, -5f, cLight, cDark, 25, false, true, true));//11
    tBubbles.Add(new TextBubble("atpShow1_12", 19f, 8f, -5f, cLight, cDark, 36, false, true, true));//12

    // -1 hides every bubble until ShowBubble sets a real end time.
    for (int i = 0; i < tBubbles.Count; i++)
    {
      bubbleTimes.Add(-1f);
    }
    for (int i = 0; i < tBubbles.Count; i++)
    {
      tBubbles[i].appearFrame = true;
    }

    // Flags from an earlier show are not cleared here; only the flags listed are reset.
    cubicFlag = true;
    guestShakeFlag = false;
    pumpShakeFlag1 = false;
    pumpShakeFlag2 = false;
    guestX = 120f;
    guestY = 9f;
    pump1X = 20f; pump1Y = -14f;
    pump2X = 55f; pump2Y = -14f;
    pumpCurFace1 = pumpWowFace1;
    pumpCurFace2 = pumpWowFace2;

    // tt is a running offset in seconds; each group of calls is scheduled relative to it. Example:
    // pumpkin 1 rises from y -14 to 12 over 2 s starting at 0.1 s, and its bubble 0 shows at 1.9 s
    // for 2.2 s.
    var tt = 0.1f;
    Globals.CreateDelayCall(this, "StartMove1", tt, 20f, 12f, 2f, true);
    Globals.CreateDelayCall(this, "PlaySnd", tt, "appear3");
    Globals.CreateDelayCall(this, "ShowBubble", tt + 1.8f, 0, 2.2f);
    Globals.CreateDelayCall(this, "StartMove2", tt + 1f, 55f, 14f, 2f, true);
    Globals.CreateDelayCall(this, "PlaySnd", tt + 1f, "appear3");
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2.8f, 1, 1.2f);

    // At 3.6 s the guest slides from column 120 to 77, and at 4.1 s both pumpkins turn and move
    // aside.
    tt += 3.5f;
    Globals.CreateDelayCall(this, "StartGuestMove", tt, 77f, 9f, 2f, true);
    Globals.CreateDelayCall(this, "PlaySnd", tt, "appear2");
    Globals.CreateDelayCall(this, "ShowBubble", tt + 1.8f, 2, 1.5f);
    Globals.CreateDelayCall(this, "StartMove1", tt + 0.5f, 13f, 9f, 0.6f, false);
    Globals.CreateDelayCall(this, "StartChangeFace1", tt + 0.5f, 2);
    Globals.CreateDelayCall(this, "StartMove2", tt + 0.5f, 40f, 16f, 0.6f, false);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt + 0.5f, 1);
    tt += 3f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 3, 1.5f);
    Globals.CreateDelayCall(this, "ShowBubble", tt, 4, 1.5f);

    tt += 1.8f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 5, 1.2f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 1.4f, 6, 2f);
    Globals.CreateDelayCall(this, "StartChangeFace1", tt + 1.4f, 0);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt + 1.4f, 0);

    tt += 3.5f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 7, 5.5f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 1.5f, 8, 4f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2.5f, 9, 3f);

    // Ending: faces turn right at 14.4 s and to surprise at 17.4 s, the pumpkins shake, and they
    // crumble at 18.8 s and 19.1 s; the closing bubbles follow at 20.4 s and 21.9 s.
    tt += 5.5f;
    Globals.CreateDelayCall(this, "StartChangeFace1", tt, 2);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt, 2);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 1f, 10, 2f);
    tt += 3f;
    Globals.CreateDelayCall(this, "StartChangeFace1", tt, 4);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt, 4);
    Globals.CreateDelayCall(this, "StartShake1", tt + 0.7f);
    Globals.CreateDelayCall(this, "StartShake2", tt + 1f);
    Globals.CreateDelayCall(this, "ToSand1", tt + 1.4f);
    Globals.CreateDelayCall(this, "ToSand2", tt + 1.7f);
    tt += 3f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 11, 10f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 1.5f, 12, 10f);
  }

  /// <summary>
  /// Second show: the dragon guest rises into view, breathes fire twice, and the pumpkins crumble
  /// after the second burst.
  /// </summary>
  public void StartShow1()
  {
    var cLight = Globals.HEX2Color("aa8866");
    var cDark = Globals.HEX2Color("221911");

    tBubbles.Clear();
    bubbleTimes.Clear();
    tBubbles.Add(new TextBubble("atpShow2_1", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//0
    tBubbles.Add(new TextBubble("atpShow2_2", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//1
    tBubbles.Add(new TextBubble("atpShow2_3", 54f, 24f, -5f, cLight, cDark, 25, true, true, true));//2
    tBubbles.Add(new TextBubble("atpShow2_4", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//3
    tBubbles.Add(new TextBubble("atpShow2_4", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//4
    tBubbles.Add(new TextBubble("atpShow2_5", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//5
    tBubbles.Add(new TextBubble("atpShow2_6", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//6
    tBubbles.Add(new TextBubble("atpShow2_7", 54f, 24f, -5f, cLight, cDark, 25, true, true, true));//7
    tBubbles.Add(new TextBubble("atpShow2_8", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//8
    tBubbles.Add(new TextBubble("atpShow2_9", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//9
    tBubbles.Add(new TextBubble("atpShow2_10", 54f, 24f, -5f, cLight, cDark, 25, true, true, true));//10
    tBubbles.Add(new TextBubble("atpShow2_11", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//11

    for (int i = 0; i < tBubbles.Count; i++)
    {
      bubbleTimes.Add(-1f);
    }
    for (int i = 0; i < tBubbles.Count; i++)
    {
      tBubbles[i].appearFrame = true;
    }

    // Guest y of 40 is above the text area; StartGuestMove brings the dragon down to row 40 minus
    // nothing, at column 40, so it enters from off screen to the right.
    dragonFlag = true;
    guestShakeFlag = false;
    pumpShakeFlag1 = false;
    pumpShakeFlag2 = false;
    guestX = 96f;
    guestY = 40f;
    pump1X = 20f; pump1Y = -14f;
    pump2X = 55f; pump2Y = -14f;
    pumpCurFace1 = pumpWowFace1;
    pumpCurFace2 = pumpWowFace2;

    var tt = 0.1f;
    Globals.CreateDelayCall(this, "StartMove1", tt, 20f, 12f, 2f, true);
    Globals.CreateDelayCall(this, "PlaySnd", tt, "appear3");
    Globals.CreateDelayCall(this, "ShowBubble", tt + 1.8f, 0, 1.7f);
    Globals.CreateDelayCall(this, "StartMove2", tt + 1f, 55f, 14f, 2f, true);
    Globals.CreateDelayCall(this, "PlaySnd", tt + 1f, "appear3");
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2.8f, 1, 0.7f);

    tt += 3f;
    Globals.CreateDelayCall(this, "StartGuestMove", tt, 40f, 40f, 2f, false);
    Globals.CreateDelayCall(this, "PlaySnd", tt, "print_line");
    Globals.CreateDelayCall(this, "ShowBubble", tt + 1.8f, 2, 1.5f);
    Globals.CreateDelayCall(this, "StartMove1", tt + 0.5f, 12f, 19f, 0.6f, false);
    Globals.CreateDelayCall(this, "StartChangeFace1", tt + 0.5f, 1);
    Globals.CreateDelayCall(this, "StartMove2", tt + 0.5f, 35f, 9f, 0.6f, false);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt + 0.5f, 2);
    tt += 3.5f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 3, 1.5f);
    Globals.CreateDelayCall(this, "ShowBubble", tt, 4, 1.5f);

    tt += 1.5f;
    // First fire at 7.6 s; the pumpkins shake from 8.6 s for 0.8 s, and corruption starts as the
    // shake stops.
    Globals.CreateDelayCall(this, "StartDragonFire", tt);
    tt += 1f;
    Globals.CreateDelayCall(this, "StartShake1", tt);
    Globals.CreateDelayCall(this, "StartShake2", tt);
    Globals.CreateDelayCall(this, "StartChangeFace1", tt, 0);
    Globals.CreateDelayCall(this, "StopShake1", tt + 0.8f);
    Globals.CreateDelayCall(this, "StopShake2", tt + 0.8f);
    Globals.CreateDelayCall(this, "MakeBubblesFeelBad", tt + 0.8f);
    tt += 1.3f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 5, 2f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 1.8f, 6, 2.5f);

    tt += 4.5f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 7, 2.2f);
    tt += 0.5f;
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2f, 8, 1f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 3f, 9, 2.5f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 6f, 10, 2f);
    Globals.CreateDelayCall(this, "StartChangeFace1", tt + 8f, 1);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt + 8f, 3);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 8.5f, 11, 3f);

    // Second fire at 28.8 s; the pumpkins shake at 29.8 s and crumble at 30.5 s and 30.6 s.
    tt += 9.7f;
    Globals.CreateDelayCall(this, "StartDragonFire", tt);
    Globals.CreateDelayCall(this, "StartShake1", tt + 1f);
    Globals.CreateDelayCall(this, "StartShake2", tt + 1f);
    Globals.CreateDelayCall(this, "ToSand1", tt + 1.7f);
    Globals.CreateDelayCall(this, "ToSand2", tt + 1.8f);
  }

  /// <summary>
  /// Third show: the drone guest fires three shots as the pumpkins dodge, talks, then a fourth shot
  /// destroys them.
  /// </summary>
  public void StartShow2()
  {
    var cLight = Globals.HEX2Color("aa8866");
    var cDark = Globals.HEX2Color("221911");

    tBubbles.Clear();
    bubbleTimes.Clear();
    // Drone bubbles are anchored to droneSprite, so they follow its recoil.
    tBubbles.Add(new TextBubble("atpShow3_1", droneSprite, 7f, 1f, cLight, cDark, 25, true, true, true));//0
    tBubbles.Add(new TextBubble("atpShow3_2", droneSprite, 7f, 1f, cLight, cDark, 25, true, true, true));//1
    tBubbles.Add(new TextBubble("atpShow3_3", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//2
    tBubbles.Add(new TextBubble("atpShow3_4", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//3
    tBubbles.Add(new TextBubble("atpShow3_5", droneSprite, 7f, 1f, cLight, cDark, 25, true, true, true));//4
    tBubbles.Add(new TextBubble("atpShow3_6", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//5
    tBubbles.Add(new TextBubble("atpShow3_7", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//6
    tBubbles.Add(new TextBubble("atpShow3_8", droneSprite, 7f, 1f, cLight, cDark, 25, true, true, true));//7
    tBubbles.Add(new TextBubble("atpShow3_9", droneSprite, 7f, 1f, cLight, cDark, 25, true, true, true));//8
    tBubbles.Add(new TextBubble("atpShow3_10", 25f, 8f, -5f, cLight, cDark, 36, false, true, true));//9

    for (int i = 0; i < tBubbles.Count; i++)
    {
      bubbleTimes.Add(-1f);
    }
    for (int i = 0; i < tBubbles.Count; i++)
    {
      tBubbles[i].appearFrame = true;
    }

    droneFlag = true;
    guestShakeFlag = false;
    pumpShakeFlag1 = false;
    pumpShakeFlag2 = false;
    guestX = 96f;
    guestY = 19f;
    pump1X = 17f; pump1Y = -14f;
    pump2X = 45f; pump2Y = -14f;
    pumpCurFace1 = pumpWowFace1;
    pumpCurFace2 = pumpWowFace2;

    var tt = 0.1f;
    Globals.CreateDelayCall(this, "StartMove1", tt, 17f, 13f, 1.6f, true);
    Globals.CreateDelayCall(this, "PlaySnd", tt, "appear3");
    Globals.CreateDelayCall(this, "StartMove2", tt + 0.2f, 45f, 14f, 1.6f, true);
    Globals.CreateDelayCall(this, "PlaySnd", tt + 0.2f, "appear3");

    tt += 1f;
    Globals.CreateDelayCall(this, "StartGuestMove", tt, 70f, 18f, 1.5f, true);
    Globals.CreateDelayCall(this, "PlaySnd", tt, "appear");
    tt += 1.5f;
    // Each dodge pairs a shot row with both pumpkins moving 0.5 s vertically and turning their
    // faces in the same instant.
    Globals.CreateDelayCall(this, "StartDroneFire", tt, 10f);
    Globals.CreateDelayCall(this, "StartMove1", tt, 17f, 18f, 0.5f, false);
    Globals.CreateDelayCall(this, "StartMove2", tt, 45f, 19f, 0.5f, false);
    Globals.CreateDelayCall(this, "StartChangeFace1", tt, 1);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt, 1);

    tt += 1f;
    Globals.CreateDelayCall(this, "StartDroneFire", tt, 28f);
    Globals.CreateDelayCall(this, "StartMove1", tt, 17f, 7f, 0.5f, false);
    Globals.CreateDelayCall(this, "StartMove2", tt, 45f, 8f, 0.5f, false);
    Globals.CreateDelayCall(this, "StartChangeFace1", tt, 2);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt, 2);

    tt += 1f;
    Globals.CreateDelayCall(this, "StartDroneFire", tt, 2f);
    Globals.CreateDelayCall(this, "StartMove1", tt, 17f, 15f, 0.5f, false);
    Globals.CreateDelayCall(this, "StartMove2", tt, 45f, 16f, 0.5f, false);
    Globals.CreateDelayCall(this, "StartChangeFace1", tt, 1);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt, 1);

    tt += 1.5f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 0, 2.3f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2.5f, 1, 2f);
    tt += 4.8f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 2, 1.8f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2f, 3, 1.8f);
    tt += 4.5f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 4, 2.8f);
    Globals.CreateDelayCall(this, "StartChangeFace1", tt + 3f, 0);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt + 3f, 0);
    tt += 4f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 5, 1.8f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2f, 6, 1.8f);
    Globals.CreateDelayCall(this, "StartChangeFace1", tt + 2f, 2);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt + 2f, 2);
    tt += 4f;
    // Final shot at 22.5 s to row 10; shaking starts 0.05 s later and both pumpkins crumble at
    // 23.0 s.
    Globals.CreateDelayCall(this, "StartDroneFire", tt, 10f);
    Globals.CreateDelayCall(this, "StartShake1", tt + 0.05f);
    Globals.CreateDelayCall(this, "StartShake2", tt + 0.05f);
    Globals.CreateDelayCall(this, "ToSand1", tt + 0.5f);
    Globals.CreateDelayCall(this, "ToSand2", tt + 0.5f);
    tt += 2f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 7, 1.8f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2f, 8, 1.8f);
    tt += 4f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 9, 10f);
  }

  /// <summary>
  /// Fourth show: no guest is enabled; the pumpkins swap places and talk, then crumble. Guest
  /// position and guest flags are left as they are.
  /// </summary>
  public void StartShow3()
  {
    var cLight = Globals.HEX2Color("aa8866");
    var cDark = Globals.HEX2Color("221911");

    tBubbles.Clear();
    bubbleTimes.Clear();
    tBubbles.Add(new TextBubble("atpShow4_1", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//0
    tBubbles.Add(new TextBubble("atpShow4_2", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//1
    tBubbles.Add(new TextBubble("atpShow4_3", 35f, 7f, -5f, cLight, cDark, 30, false, true, true));//2
    tBubbles.Add(new TextBubble("atpShow4_4", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//3
    tBubbles.Add(new TextBubble("atpShow4_5", 28f, 10f, -5f, cLight, cDark, 30, false, true, true));//4
    tBubbles.Add(new TextBubble("atpShow4_6", 28f, 10f, -5f, cLight, cDark, 30, false, true, true));//5
    tBubbles.Add(new TextBubble("atpShow4_7", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//6
    tBubbles.Add(new TextBubble("atpShow4_8", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//7
    tBubbles.Add(new TextBubble("atpShow4_9", 28f, 10f, -5f, cLight, cDark, 30, false, true, true));//8
    tBubbles.Add(new TextBubble("atpShow4_10", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//9
    tBubbles.Add(new TextBubble("atpShow4_11", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//10

    for (int i = 0; i < tBubbles.Count; i++)
    {
      bubbleTimes.Add(-1f);
    }
    for (int i = 0; i < tBubbles.Count; i++)
    {
      tBubbles[i].appearFrame = true;
    }

    guestShakeFlag = false;
    pumpShakeFlag1 = false;
    pumpShakeFlag2 = false;
    pump1X = 17f; pump1Y = -14f;
    pump2X = 71f; pump2Y = -14f;
    pumpCurFace1 = pumpWowFace1;
    pumpCurFace2 = pumpWowFace2;

    var tt = 0.1f;
    Globals.CreateDelayCall(this, "StartMove1", tt, 20f, 12f, 1.5f, true);
    Globals.CreateDelayCall(this, "PlaySnd", tt, "appear3");
    Globals.CreateDelayCall(this, "ShowBubble", tt + 1.2f, 0, 1.5f);
    Globals.CreateDelayCall(this, "StartMove2", tt + 0.5f, 71f, 14f, 1.5f, true);
    Globals.CreateDelayCall(this, "PlaySnd", tt + 0.5f, "appear3");
    Globals.CreateDelayCall(this, "ShowBubble", tt + 1.7f, 1, 1.2f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 3.1f, 2, 1.7f);

    tt += 3.2f;
    Globals.CreateDelayCall(this, "StartMove1", tt, 14f, 19f, 0.5f, false);
    Globals.CreateDelayCall(this, "StartMove2", tt + 0.2f, 76f, 18f, 0.5f, false);
    Globals.CreateDelayCall(this, "PlaySnd", tt, "rotate_map");
    Globals.CreateDelayCall(this, "StartChangeFace1", tt, 3);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt + 0.2f, 2);

    tt += 1.5f;
    Globals.CreateDelayCall(this, "StartMove1", tt, 25f, 8f, 0.5f, false);
    Globals.CreateDelayCall(this, "StartMove2", tt + 0.2f, 60f, 11f, 0.5f, false);
    Globals.CreateDelayCall(this, "PlaySnd", tt, "rotate_map");
    Globals.CreateDelayCall(this, "StartChangeFace1", tt, 2);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt + 0.2f, 3);

    tt += 1.5f;
    Globals.CreateDelayCall(this, "StartMove1", tt, 13f, 18f, 0.5f, false);
    Globals.CreateDelayCall(this, "StartMove2", tt + 0.2f, 75f, 8f, 0.5f, false);
    Globals.CreateDelayCall(this, "PlaySnd", tt, "rotate_map");
    Globals.CreateDelayCall(this, "StartChangeFace1", tt, 1);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt + 0.2f, 0);

    tt += 1f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 3, 1.7f);
    tt += 2.1f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 4, 2.1f);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt + 0.2f, 3);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2.3f, 5, 2.5f);
    tt += 5f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 6, 2.5f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2.7f, 7, 2.5f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 5.5f, 8, 4f);
    // Two sounds play with no visual call alongside them, at 22.4 s and 23.4 s.
    Globals.CreateDelayCall(this, "PlaySnd", tt + 10f, "shield_attack1");
    Globals.CreateDelayCall(this, "PlaySnd", tt + 11f, "shield_attack3");

    tt += 13f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 9, 1.7f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2f, 10, 1.7f);

    tt += 4f;
    Globals.CreateDelayCall(this, "StartChangeFace1", tt, 4);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt, 4);
    tt += 1f;
    Globals.CreateDelayCall(this, "StartShake1", tt);
    Globals.CreateDelayCall(this, "StartShake2", tt);
    Globals.CreateDelayCall(this, "ToSand1", tt + 1f);
    Globals.CreateDelayCall(this, "ToSand2", tt + 1.1f);
  }

  /// <summary>
  /// Fifth show: the fly guest talks with the pumpkins, is shaken and destroyed, then the pumpkins
  /// crumble. Bubbles 0 and 1 both use the key atpShow4_1.
  /// </summary>
  public void StartShow4()
  {
    var cLight = Globals.HEX2Color("aa8866");
    var cDark = Globals.HEX2Color("221911");

    tBubbles.Clear();
    bubbleTimes.Clear();
    tBubbles.Add(new TextBubble("atpShow4_1", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//0
    tBubbles.Add(new TextBubble("atpShow4_1", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//1
    tBubbles.Add(new TextBubble("atpShow5_1", flySprite, 9f, 2f, cLight, cDark, 27, true, true, true));//2
    tBubbles.Add(new TextBubble("atpShow5_2", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//3
    tBubbles.Add(new TextBubble("atpShow5_3", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//4
    tBubbles.Add(new TextBubble("atpShow5_4", flySprite, 9f, 2f, cLight, cDark, 27, true, true, true));//5
    tBubbles.Add(new TextBubble("atpShow5_5", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//6
    tBubbles.Add(new TextBubble("atpShow5_6", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//7
    tBubbles.Add(new TextBubble("atpShow5_7", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//8
    tBubbles.Add(new TextBubble("atpShow5_8", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//9

    for (int i = 0; i < tBubbles.Count; i++)
    {
      bubbleTimes.Add(-1f);
    }
    for (int i = 0; i < tBubbles.Count; i++)
    {
      tBubbles[i].appearFrame = true;
    }

    // Fly guest starts beyond the right edge at column 120, row 14, and slides to column 77.
    flyFlag = true;
    guestShakeFlag = false;
    pumpShakeFlag1 = false;
    pumpShakeFlag2 = false;
    guestX = 120f;
    guestY = 14f;
    pump1X = 13f; pump1Y = -14f;
    pump2X = 45f; pump2Y = -14f;
    pumpCurFace1 = pumpWowFace1;
    pumpCurFace2 = pumpWowFace2;

    var tt = 0.1f;
    Globals.CreateDelayCall(this, "StartMove1", tt, 17f, 13f, 1.5f, true);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 1f, 0, 1.5f);
    Globals.CreateDelayCall(this, "PlaySnd", tt, "appear3");
    Globals.CreateDelayCall(this, "StartMove2", tt + 0.5f, 45f, 14f, 1.5f, true);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2f, 1, 1.2f);
    Globals.CreateDelayCall(this, "PlaySnd", tt + 0.5f, "appear3");

    tt += 3f;
    Globals.CreateDelayCall(this, "StartGuestMove", tt, 77f, 14f, 1.5f, false);
    Globals.CreateDelayCall(this, "PlaySnd", tt, "inv_panel_on");
    Globals.CreateDelayCall(this, "StartMove1", tt + 0.5f, 13f, 7f, 0.6f, false);
    Globals.CreateDelayCall(this, "StartChangeFace1", tt + 0.5f, 2);
    Globals.CreateDelayCall(this, "StartMove2", tt + 0.5f, 40f, 19f, 0.6f, false);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt + 0.5f, 1);

    tt += 1.5f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 2, 4f);

    tt += 4.2f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 3, 2f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2.2f, 4, 2f);

    tt += 4.2f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 5, 4f);

    tt += 4.2f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 6, 2f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2.2f, 7, 2f);
    tt += 3.5f;
    // The fly shakes at 24.8 s and dies a second later; the pumpkins crumble at 36.2 s and 36.3 s.
    Globals.CreateDelayCall(this, "StartShakeGuest", tt);
    Globals.CreateDelayCall(this, "KillFly", tt + 1f);
    tt += 3.2f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 8, 4f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 4.2f, 9, 2f);
    tt += 6.2f;
    Globals.CreateDelayCall(this, "StartChangeFace1", tt, 4);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt, 4);
    tt += 1f;
    Globals.CreateDelayCall(this, "StartShake1", tt);
    Globals.CreateDelayCall(this, "StartShake2", tt);
    Globals.CreateDelayCall(this, "ToSand1", tt + 1f);
    Globals.CreateDelayCall(this, "ToSand2", tt + 1.1f);
  }

  /// <summary>
  /// Sixth show: the same structure as StartShow4 with more lines; after the fly dies, the pumpkins
  /// move right into the emptied space before their last lines.
  /// </summary>
  public void StartShow5()
  {
    var cLight = Globals.HEX2Color("aa8866");
    var cDark = Globals.HEX2Color("221911");

    tBubbles.Clear();
    bubbleTimes.Clear();
    tBubbles.Add(new TextBubble("atpShow6_1", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//0
    tBubbles.Add(new TextBubble("atpShow6_2", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//1
    tBubbles.Add(new TextBubble("atpShow6_3", flySprite, 9f, 2f, cLight, cDark, 27, true, true, true));//2
    tBubbles.Add(new TextBubble("atpShow6_4", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//3
    tBubbles.Add(new TextBubble("atpShow6_5", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//4
    tBubbles.Add(new TextBubble("atpShow6_6", flySprite, 9f, 2f, cLight, cDark, 27, true, true, true));//5
    tBubbles.Add(new TextBubble("atpShow6_7", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//6
    tBubbles.Add(new TextBubble("atpShow6_8", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//7
    tBubbles.Add(new TextBubble("atpShow6_9", flySprite, 9f, 2f, cLight, cDark, 27, true, true, true));//8
    tBubbles.Add(new TextBubble("atpShow6_10", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//9
    tBubbles.Add(new TextBubble("atpShow6_11", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//10
    tBubbles.Add(new TextBubble("atpShow6_12", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//11
    tBubbles.Add(new TextBubble("atpShow6_13", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//12

    for (int i = 0; i < tBubbles.Count; i++)
    {
      bubbleTimes.Add(-1f);
    }
    for (int i = 0; i < tBubbles.Count; i++)
    {
      tBubbles[i].appearFrame = true;
    }

    flyFlag = true;
    guestShakeFlag = false;
    pumpShakeFlag1 = false;
    pumpShakeFlag2 = false;
    guestX = 120f;
    guestY = 14f;
    pump1X = 13f; pump1Y = -14f;
    pump2X = 45f; pump2Y = -14f;
    pumpCurFace1 = pumpWowFace1;
    pumpCurFace2 = pumpWowFace2;

    var tt = 0.1f;
    Globals.CreateDelayCall(this, "StartMove1", tt, 17f, 13f, 1.5f, true);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 1f, 0, 1.5f);
    Globals.CreateDelayCall(this, "PlaySnd", tt, "appear3");
    Globals.CreateDelayCall(this, "StartMove2", tt + 0.5f, 45f, 14f, 1.5f, true);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2f, 1, 1.2f);
    Globals.CreateDelayCall(this, "PlaySnd", tt + 0.5f, "appear3");

    tt += 3f;
    Globals.CreateDelayCall(this, "StartGuestMove", tt, 77f, 14f, 1.5f, false);
    Globals.CreateDelayCall(this, "PlaySnd", tt, "inv_panel_on");
    Globals.CreateDelayCall(this, "StartMove1", tt + 0.5f, 13f, 7f, 0.6f, false);
    Globals.CreateDelayCall(this, "StartChangeFace1", tt + 0.5f, 2);
    Globals.CreateDelayCall(this, "StartMove2", tt + 0.5f, 40f, 19f, 0.6f, false);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt + 0.5f, 1);

    tt += 1.5f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 2, 4f);

    tt += 4.2f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 3, 2.5f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2.7f, 4, 2f);

    tt += 4.7f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 5, 4f);

    tt += 4.2f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 6, 2.5f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2.7f, 7, 2f);

    tt += 4.7f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 8, 4f);

    tt += 4.2f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 9, 2.5f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2.7f, 10, 2f);

    tt += 4f;
    Globals.CreateDelayCall(this, "StartShakeGuest", tt);
    Globals.CreateDelayCall(this, "KillFly", tt + 1f);
    tt += 3f;
    // Pumpkins move to columns 49 and 67 three seconds after the fly dies, then turn their faces
    // half a second later.
    Globals.CreateDelayCall(this, "StartMove1", tt, 49f, 7f, 0.6f, false);
    Globals.CreateDelayCall(this, "StartChangeFace1", tt + 0.5f, 1);
    Globals.CreateDelayCall(this, "StartMove2", tt, 67f, 17f, 0.6f, false);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt + 0.5f, 2);
    tt += 1.5f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 11, 2f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2.2f, 12, 1.5f);
    tt += 2.7f;
    Globals.CreateDelayCall(this, "StartChangeFace1", tt, 4);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt, 4);
    tt += 1f;
    Globals.CreateDelayCall(this, "StartShake1", tt);
    Globals.CreateDelayCall(this, "StartShake2", tt);
    Globals.CreateDelayCall(this, "ToSand1", tt + 1f);
    Globals.CreateDelayCall(this, "ToSand2", tt + 1.1f);    
  }

  /// <summary>
  /// Seventh show: the same timeline and positions as StartShow5 with bubbles keyed atpShow7.
  /// </summary>
  public void StartShow6()
  {
    var cLight = Globals.HEX2Color("aa8866");
    var cDark = Globals.HEX2Color("221911");

    tBubbles.Clear();
    bubbleTimes.Clear();
    tBubbles.Add(new TextBubble("atpShow7_1", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//0
    tBubbles.Add(new TextBubble("atpShow7_2", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//1
    tBubbles.Add(new TextBubble("atpShow7_3", flySprite, 9f, 2f, cLight, cDark, 27, true, true, true));//2
    tBubbles.Add(new TextBubble("atpShow7_4", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//3
    tBubbles.Add(new TextBubble("atpShow7_5", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//4
    tBubbles.Add(new TextBubble("atpShow7_6", flySprite, 9f, 2f, cLight, cDark, 27, true, true, true));//5
    tBubbles.Add(new TextBubble("atpShow7_7", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//6
    tBubbles.Add(new TextBubble("atpShow7_8", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//7
    tBubbles.Add(new TextBubble("atpShow7_9", flySprite, 9f, 2f, cLight, cDark, 27, true, true, true));//8
    tBubbles.Add(new TextBubble("atpShow7_10", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//9
    tBubbles.Add(new TextBubble("atpShow7_11", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//10
    tBubbles.Add(new TextBubble("atpShow7_12", eyeLeft1, 2f, 2f, cLight, cDark, 36, false, true, true));//11
    tBubbles.Add(new TextBubble("atpShow7_13", eyeLeft2, 2f, 2f, cLight, cDark, 36, false, true, true));//12

    for (int i = 0; i < tBubbles.Count; i++)
    {
      bubbleTimes.Add(-1f);
    }
    for (int i = 0; i < tBubbles.Count; i++)
    {
      tBubbles[i].appearFrame = true;
    }

    flyFlag = true;
    guestShakeFlag = false;
    pumpShakeFlag1 = false;
    pumpShakeFlag2 = false;
    guestX = 120f;
    guestY = 14f;
    pump1X = 13f; pump1Y = -14f;
    pump2X = 45f; pump2Y = -14f;
    pumpCurFace1 = pumpWowFace1;
    pumpCurFace2 = pumpWowFace2;

    var tt = 0.1f;
    Globals.CreateDelayCall(this, "StartMove1", tt, 17f, 13f, 1.5f, true);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 1f, 0, 1.5f);
    Globals.CreateDelayCall(this, "PlaySnd", tt, "appear3");
    Globals.CreateDelayCall(this, "StartMove2", tt + 0.5f, 45f, 14f, 1.5f, true);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2f, 1, 1.2f);
    Globals.CreateDelayCall(this, "PlaySnd", tt + 0.5f, "appear3");

    tt += 3f;
    Globals.CreateDelayCall(this, "StartGuestMove", tt, 77f, 14f, 1.5f, false);
    Globals.CreateDelayCall(this, "PlaySnd", tt, "inv_panel_on");
    Globals.CreateDelayCall(this, "StartMove1", tt + 0.5f, 13f, 7f, 0.6f, false);
    Globals.CreateDelayCall(this, "StartChangeFace1", tt + 0.5f, 2);
    Globals.CreateDelayCall(this, "StartMove2", tt + 0.5f, 40f, 19f, 0.6f, false);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt + 0.5f, 1);

    tt += 1.5f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 2, 4f);

    tt += 4.2f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 3, 2.5f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2.7f, 4, 2f);

    tt += 4.7f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 5, 4f);

    tt += 4.2f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 6, 2.5f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2.7f, 7, 2f);

    tt += 4.7f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 8, 4f);

    tt += 4.2f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 9, 2.5f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2.7f, 10, 2f);

    tt += 4f;
    Globals.CreateDelayCall(this, "StartShakeGuest", tt);
    Globals.CreateDelayCall(this, "KillFly", tt + 1f);
    tt += 3f;
    Globals.CreateDelayCall(this, "StartMove1", tt, 49f, 7f, 0.6f, false);
    Globals.CreateDelayCall(this, "StartChangeFace1", tt + 0.5f, 1);
    Globals.CreateDelayCall(this, "StartMove2", tt, 67f, 17f, 0.6f, false);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt + 0.5f, 2);
    tt += 1.5f;
    Globals.CreateDelayCall(this, "ShowBubble", tt, 11, 2f);
    Globals.CreateDelayCall(this, "ShowBubble", tt + 2.2f, 12, 1.5f);
    tt += 2.7f;
    Globals.CreateDelayCall(this, "StartChangeFace1", tt, 4);
    Globals.CreateDelayCall(this, "StartChangeFace2", tt, 4);
    tt += 1f;
    Globals.CreateDelayCall(this, "StartShake1", tt);
    Globals.CreateDelayCall(this, "StartShake2", tt);
    Globals.CreateDelayCall(this, "ToSand1", tt + 1f);
    Globals.CreateDelayCall(this, "ToSand2", tt + 1.1f);
  }

  /// <summary>
  /// Draws one frame in layers: background, base sprites, title, two scrolling ground bands, three
  /// parallax trees, pumpkins, faces, guest, sand, fire, caption, bubbles, subtitles, labels,
  /// frames. Each RenderNextLayer call closes the layer before it.
  /// </summary>
  public override void DrawScreen(float t, float dt)
  {
    float tDX, tDY, tVal;
    Color cb;
    int lw = 0;

    // Scroll advances 50 columns per second; every parallax offset below derives from this single
    // value.
    roadDX+=dt*50f;

    DrawBackEffect(t, dt);
    Globals.RenderNextLayer();

    DrawSprites(t, dt);
    Globals.RenderNextLayer();

    var s = Globals.S("atpTitle");
    Globals.RenderString(s, 1f, amTextHeight - 3, -4f, titleColor * 0.25f, true, true);





    // Two bands of scrolling ground characters: band 0 has 3 rows moving at roadDX/3, band 1 has 4
    // rows moving at roadDX/2, each row rippled by its own sine wave.
    for (int rep = 0; rep < 2; rep++)
    {
      for (int lw1 = 0; lw1 < 3 + rep; lw1++)
      {
        for (int x = 0; x < amTextWidth; x++)
        {
          // Column slides left with the scroll; the wrap below brings it back on the right.
          tDX = (float)x - roadDX / (3 - rep);
          // Row base is 7 - lw. lw runs 0,1,2 in band 0, is decremented once, then runs 2,3,4,5 in
          // band 1, so band 1's first row shares row 5 with band 0's last.
          tDY = 7f - lw + Mathf.Sin((0.5f - rep * 0.1f + lw1 * 0.005f) * x + 0.1f * lw1 + rep) * (0.5f + rep * 0.3f);
          // Base brightness is 0.1 × driftColor in band 0 and 0.15 × in band 1; characters where
          // the moving wave exceeds 0.8 are four times brighter, which gives the glints.
          cb = driftColor * (1f + rep * rep * 0.5f) * 0.1f;
          if (Mathf.Sin((0.5f - rep * 0.1f + lw1 * 0.005f) * x + 0.1f * lw1 + rep + t * (1f + lw1 * 0.3f)) > 0.8f)
          {
            cb *= 4f;
          }

          // C# % keeps the sign, so negative columns are shifted by the width. Example: x=0,
          // roadDX=300, band 0 gives -100 → -4 → 92. Values between -1 and 0 are left as they are.
          tDX %= amTextWidth;
          if (tDX < -1f)
          {
            tDX += amTextWidth;
          }
          // The character index mixes row, band and column, then takes modulo 10.
          Globals.RenderChr(driftStr[(lw1 * rep * 777 + x * 7 + lw1 * 77) % 10], tDX, tDY, 40f, cb);
        }
        lw++;
      }
      lw--;
      Globals.RenderNextLayer();
      // Light level for the next layer is 0.1 after band 0 and 1 after band 1.
      Globals.RenderSetLight(Globals.lightR, Globals.lightG, Globals.lightB,
        rep == 0 ? 0.1f : 1f);
    }


    // Farthest tree scrolls at a third of the road speed and wraps over a 116-column cycle,
    // reappearing once it passes -10. Example: roadDX=300 gives -90, then +116 = 26.
    tDX = (30f - roadDX) / 3;
    tDX %= (amTextWidth + 20f);
    if (tDX < -10f)
    {
      tDX += amTextWidth + 20f;
    }

    // Crown and trunk share the computed x so the tree moves as one.
    tree3d_4.x = tDX;
    stvol3d_4.x = tDX;
    tree3d_4.Update(t, dt);
    stvol3d_4.Update(t, dt);

    Globals.RenderNextLayer();


    // Middle tree: same speed and wrap as the farthest one, phase-shifted by the 180 start offset.
    tDX = (180f - roadDX) / 3;
    tDX %= (amTextWidth + 20f);
    if (tDX < -10f)
    {
      tDX += amTextWidth + 20f;
    }

    tree3d_3.x = tDX;
    stvol3d_3.x = tDX;
    tree3d_3.Update(t, dt);
    stvol3d_3.Update(t, dt);

    Globals.RenderNextLayer();


    // Nearest tree scrolls at half road speed over a 126-column cycle, wrapping below -15.
    // Example: roadDX=300 gives -116, then +126 = 10.
    tDX = (68f - roadDX) / 2;
    tDX %= (amTextWidth + 30f);
    if (tDX < -15f)
    {
      tDX += amTextWidth + 30f;
    }

    tree3d_2.x = tDX;
    stvol3d_2.x = tDX;
    tree3d_2.Update(t, dt);
    stvol3d_2.Update(t, dt);

    Globals.RenderNextLayer();

    // Move progress is elapsed time over duration, clamped to 1 on the frame it completes, which
    // also clears the flag. Easing is applied after the clamp, so the last frame lands on the
    // eased value at 1.
    if (movePump1Flag)
    {
      tVal = (t - movePump1Time) / movePump1Dur;
      if (tVal >= 1f)
      {
        tVal = 1f;
        movePump1Flag = false;
      }
      if (movePump1Bounce)
      {
        tVal = Globals.easingBounce(tVal);
      }
      else
      {
        tVal = Globals.easingQuad(tVal);
      }
      // Linear blend of the start and target by the eased progress. Example: from y -14 to 12 at
      // eased value 0.5 gives -1.
      pump1X = pump1FromX * (1f - tVal) + pump1ToX * tVal;
      pump1Y = pump1FromY * (1f - tVal) + pump1ToY * tVal;
    }
    if (movePump2Flag)
    {
      tVal = (t - movePump2Time) / movePump2Dur;
      if (tVal >= 1f)
      {
        tVal = 1f;
        movePump2Flag = false;
      }
      if (movePump2Bounce)
      {
        tVal = Globals.easingBounce(tVal);
      }
      else
      {
        tVal = Globals.easingQuad(tVal);
      }
      pump2X = pump2FromX * (1f - tVal) + pump2ToX * tVal;
      pump2Y = pump2FromY * (1f - tVal) + pump2ToY * tVal;
    }

    // Each pumpkin spins on its own quaternion, 30 and 20 degrees per second about y, with fixed
    // tilts of 10 and 5 degrees.
    var q1 = Quaternion.Euler(10f, t * 30f, 0f);
    var q2 = Quaternion.Euler(5f, t * 20f, 0f);
    pumpUno3d.x = pump1X;
    // Bob of ±1 row, at different rates for the two pumpkins, added after the move so moves and
    // bobbing combine.
    pumpUno3d.y = pump1Y + Mathf.Sin(t);
    pumpDos3d.x = pump2X;
    pumpDos3d.y = pump2Y + Mathf.Sin(t * 0.7f);
    // Shake jitter is added on top of the bob; the face sprites read these final coordinates below
    // and shake with the pumpkin.
    if (pumpShakeFlag1)
    {
      pumpUno3d.x += 1.8f * Mathf.Sin(t * 100f);
      pumpUno3d.y += Mathf.Sin(t * 70f);
    }
    if (pumpShakeFlag2)
    {
      pumpDos3d.x += 1.8f * Mathf.Sin(t * 100f);
      pumpDos3d.y += Mathf.Sin(t * 70f);
    }
    // Crumbled pumpkins are skipped; their sand copies are drawn by sand.Draw later.
    if (!pumpUnoKilled)
    {
      pumpUno3d.Update(t, dt, 0f, 0f, 0f, 0f, 0f, 0f, null, 0,
        false, q1);
    }
    if (!pumpDosKilled)
    {
      pumpDos3d.Update(t, dt, 0f, 0f, 0f, 0f, 0f, 0f, null, 0,
        false, q2);
    }
    
    Globals.RenderNextLayer();

    // лица неупырей
    if (faceChangeFlag1)
    {
      // Face changes take half a second: progress is elapsed × 2, eased by easingQuad. Example:
      // 0.25 s after the start gives tVal 0.5.
      tVal = (t - faceChangeTime1) * 2f;
      if (tVal >= 1f)
      {
        faceChangeFlag1 = false;
        // t is set to -1 once the transition ends.
        pumpCurFace1.t = -1f;
      }
      else
      {
        pumpCurFace1.t = Globals.easingQuad(tVal);
      }
    }
    if (faceChangeFlag2)
    {
      tVal = (t - faceChangeTime2) * 2f;
      if (tVal >= 1f)
      {
        faceChangeFlag2 = false;
        pumpCurFace2.t = -1f;
      }
      else
      {
        pumpCurFace2.t = Globals.easingQuad(tVal);
      }
    }
    // Feature sprites are placed after the pumpkin update, so they use this frame's bob and shake.
    eyeLeft1.x = pumpUno3d.x + pumpCurFace1.eyeLeftX;
    eyeLeft1.y = pumpUno3d.y + pumpCurFace1.eyeLeftY;
    eyeRight1.x = pumpUno3d.x + pumpCurFace1.eyeRightX;
    eyeRight1.y = pumpUno3d.y + pumpCurFace1.eyeRightY;
    nose1.x = pumpUno3d.x + pumpCurFace1.noseX;
    nose1.y = pumpUno3d.y + pumpCurFace1.noseY;
    mouth1.x = pumpUno3d.x + pumpCurFace1.mouthX;
    mouth1.y = pumpUno3d.y + pumpCurFace1.mouthY;
    eyeLeft2.x = pumpDos3d.x + pumpCurFace2.eyeLeftX;
    eyeLeft2.y = pumpDos3d.y + pumpCurFace2.eyeLeftY;
    eyeRight2.x = pumpDos3d.x + pumpCurFace2.eyeRightX;
    eyeRight2.y = pumpDos3d.y + pumpCurFace2.eyeRightY;
    nose2.x = pumpDos3d.x + pumpCurFace2.noseX;
    nose2.y = pumpDos3d.y + pumpCurFace2.noseY;
    mouth2.x = pumpDos3d.x + pumpCurFace2.mouthX;
    mouth2.y = pumpDos3d.y + pumpCurFace2.mouthY;
    // Faces of crumbled pumpkins are hidden, but their positions above are still updated.
    if (!pumpUnoKilled)
    {
      eyeLeft1.Draw(t);
      eyeRight1.Draw(t);
      nose1.Draw(t);
      mouth1.Draw(t);
    }
    if (!pumpDosKilled)
    {
      eyeLeft2.Draw(t);
      eyeRight2.Draw(t);
      nose2.Draw(t);
      mouth2.Draw(t);
    }

    // Guest move uses the same clamp-then-ease scheme as the pumpkin moves.
    if (moveGuestFlag)
    {
      tVal = (t - moveGuestTime) / moveGuestDur;
      if (tVal >= 1f)
      {
        tVal = 1f;
        moveGuestFlag = false;
      }
      if (moveGuestBounce)
      {
        tVal = Globals.easingBounce(tVal);
      }
      else
      {
        tVal = Globals.easingQuad(tVal);
      }
      guestX = guestFromX * (1f - tVal) + guestToX * tVal;
      guestY = guestFromY * (1f - tVal) + guestToY * tVal;
    }

    // Dodecahedron tumbles on two axes, 20 and 50 degrees per second.
    var q3 = Quaternion.Euler(t * 20f, t*50f, 0f);
    if (cubicFlag)
    {
      cubic3D.x = guestX;
      cubic3D.y = guestY;
      cubic3D.Update(t, dt, 0f, 0f, 0f, 0f, 0f, 0f, null, 0,
        false, q3);
    }
    // Dragon lunge: progress is elapsed × 0.3 (3.33 s in all), eased by 1-(1-u)², then mapped
    // through a half sine so the dragon moves out to +20 columns and back.
    if (dragonFlag)
    {
      tDX = 0f;
      if (dragonFireFlag)
      {
        tVal = (t - dragonFireTime) * 0.3f;
        if (tVal >= 1f)
        {
          tVal = 1f;
          dragonFireFlag = false;
        }
        // Example: 1.67 s in gives u=0.5, eased 0.75, and 20 × sin(0.75π) ≈ 14.1 columns.
        tVal = 1f - (1f - tVal) * (1f - tVal);
        tDX = 20f * Mathf.Sin(tVal * Mathf.PI);

        // The jet start tracks the mouth anchor of the current frame during the lunge; after the
        // flag clears it stays where it was last set.
        fireJet.startPoint.x = guestX + dragonDXY[dragonSprite.curFrame].x;
        fireJet.startPoint.y = guestY - dragonDXY[dragonSprite.curFrame].y;
      }
      dragonSprite.x = guestX + tDX;
      dragonSprite.y = guestY;
      dragonSprite.Draw(t);
    }
    // Drone shot: a flickering beam for 0.5 s, then a recoil that lasts until 1 s.
    if (droneFlag)
    {
      tDX = 0f;
      if (droneFireFlag)
      {
        tVal = t - droneFireTime;

        // Beam runs from the drone's trace point to column 0 at the row given to StartDroneFire;
        // the fractional parts of the start point are passed separately from the integer cell.
        var x1 = droneTraceVec.x; var y1 = droneTraceVec.y;
        var x2 = 0f; var y2 = droneFireY;

        // Flicker schedule by elapsed time: white to 0.05 s, grey to 0.1, white to 0.15, grey to
        // 0.2, white to 0.25, grey to 0.3, faint grey to 0.5, then nothing.
        if (tVal <= 0.05f)
        {
          if(!isShotMade)
          {
            Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAS", Color.white, 0, 0, fire,
              0.9f, 1f, x1 - (int)x1, y1 - (int)y1);
          }
          else
          {
            Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAS", Color.white, 0, 0, (Fire)null,
              1f, 1f, x1 - (int)x1, y1 - (int)y1);
          }
        }
        else
        {
          if (tVal <= 0.1f)
          {
            Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAS", Color.grey*0.2f, 0, 0, (Fire)null,
              1f, 1f, x1 - (int)x1, y1 - (int)y1);
          }
          else
          {
            if (tVal <= 0.15f)
            {
              Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAS", Color.white, 0, 0, (Fire)null,
                1f, 1f, x1 - (int)x1, y1 - (int)y1);
            }
            else
            {
            if (tVal <= 0.2f)
            {
              Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAS", Color.grey * 0.2f, 0, 0, (Fire)null,
                1f, 1f, x1 - (int)x1, y1 - (int)y1);
            }
            else
            {
              if (tVal <= 0.25f)
              {
                Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAS", Color.white, 0, 0, (Fire)null,
                  1f, 1f, x1 - (int)x1, y1 - (int)y1);
              }
              else
              {
              if (tVal <= 0.3f)
              {
                Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAS", Color.grey * 0.2f, 0, 0, (Fire)null,
                  1f, 1f, x1 - (int)x1, y1 - (int)y1);
              }
              else
              {
                if (tVal <= 0.5f)
                {
                  Globals.RenderLine((int)x1, (int)y1, (int)x2, (int)y2, -2.05f, "MA!PLAS", Color.grey * 0.05f, 0, 0, (Fire)null,
                    1f, 1f, x1 - (int)x1, y1 - (int)y1);
                }
              }
              }
            }
            }

          }

        }


        // Marks the shot as made after the first frame, so later frames inside 0.05 s use the
        // branch without fire.
        if (!isShotMade)
        {
          isShotMade = true;
        }

        if (tVal > 1f)
        {
          droneFireFlag = false;
          tVal = 1f;
        }
        // Recoil curve 6.6 u (1-u)², zero at both ends. Example: u=0.5 gives 0.825, or 5.8 columns
        // after the × 7.
        tVal = (6.6f*tVal*(1f-tVal) * (1f - tVal));
        tDX = tVal * 7f;
      }
      // Drone drawn at the guest position plus recoil; bubbles anchored to it follow this
      // position.
      droneSprite.x = guestX + tDX;
      droneSprite.y = guestY;
      droneSprite.Draw(t);
    }
    if (flyFlag)
    {
      flySprite.x = guestX;
      flySprite.y = guestY;
      // Fly shake uses the same amplitudes and rates as the pumpkin shake.
      if (guestShakeFlag)
      {
        flySprite.x += 1.8f * Mathf.Sin(t * 100f);
        flySprite.y += Mathf.Sin(t * 70f);
      }
      flySprite.Draw(t);

      // Two rotating elliptical rings of 40 characters each (11×6 and 13×7) around the fly,
      // turning at 0.3 rad/s. The inner ring's brightness follows the sine term and the outer
      // ring's the cosine term.
      int chrN = 40;
      float chrX, chrY;
      var chrF = "True.Fear.";
      for (int i = 0; i < chrN; i++)
      {
        chrX = Mathf.Sin(2f * Mathf.PI * i / chrN + t * 0.3f);
        chrY = Mathf.Cos(2f * Mathf.PI * i / chrN + t * 0.3f);
        Globals.RenderChr(chrF[i % chrF.Length], flySprite.x + chrX * 11f + 4f, flySprite.y + chrY * 6f - 2.5f,
          -1f, flyBlockColor * (0.5f + 0.5f * chrX));
        Globals.RenderChr(chrF[i % chrF.Length], flySprite.x + chrX * 13f + 4f, flySprite.y + chrY * 7f - 2.5f,
          -1f, flyBlockColor * (0.5f + 0.5f * chrY));
      }
    }
    Globals.RenderNextLayer();

    // Sand is drawn after the characters so crumbling pieces show in front of the scene.
    sand.Draw(t);
    Globals.RenderNextLayer(false);
    fire.Draw(t, dt);
    fireJet.Draw(t, dt);
    Globals.RenderNextLayer(false);

    flyCaption.Draw(t, dt, false);

    // Bubbles are drawn in list order while their end time is still ahead; hidden ones keep -1.
    for (int i = 0; i < bubbleTimes.Count; i++)
    {
      if (bubbleTimes[i] >= t)
      {
        tBubbles[i].Draw(t);
      }
    }

    if (descFlag)
    {
      tDY = 16f;
      s = Globals.S("atpSubTitle");
      // Centred by starting at half the text width minus half the string length. Example: a
      // 20-character string starts at column 48 - 10 = 38.
      Globals.RenderTypeStringCR(s, t - descTime, (int)(amTextWidth * 0.5f - s.Length * 0.5f), tDY,
        -3f, Globals.HEX2Color("ff8800"), Globals.COLOR_CREY_F, 90);
      s = "by Renrania Renviza // Retro Renrania";
      Globals.RenderTypeStringCR(s, t - descTime - 0.7f, (int)(amTextWidth * 0.5f - s.Length * 0.5f), tDY-2f,
        -3f, Globals.COLOR_CREY_2, Globals.COLOR_CREY_F, 90);
      s = Globals.S("atpSubTitle2");
      // The third line starts at fixed column 33 rather than being centred.
      Globals.RenderTypeStringCR(s, t - descTime - 1.4f, 33, (int)(tDY-5f),
        -3f, Globals.HEX2Color("0085de"), Globals.COLOR_CREY_F, 30);
    }

    Globals.RenderNextLayer();

    DrawLabels(t, dt);

    Globals.RenderNextLayer();

    DrawFrames(t, dt);
  }

  /// <summary>
  /// Breadth-first search inside frame f0 from cell (r0, c0). It returns the step count to the
  /// nearest cell whose code differs from the start cell's code, or -1 when every reachable cell
  /// shares it. Cells outside the grid do not count as different, so a border cell is measured only
  /// against interior neighbours. Example: a cell whose right neighbour differs gives 1.
  /// </summary>
  private static int DistanceToOtherCode(int f0, int r0, int c0, bool diagonals, ref SpriteConversion a)
  {
    // Codes are read from the source sprite only, so the edits the constructor makes to the copy
    // do not affect distances.
    int target = a.csIn.codes[f0, r0, c0];
    var dirs4 = new (int dr, int dc)[] { (-1, 0), (1, 0), (0, -1), (0, 1) };
    var dirs8 = new (int dr, int dc)[] { (-1, 0), (1, 0), (0, -1), (0, 1), (-1, -1), (-1, 1), (1, -1), (1, 1) };
    // diagonals picks 8-neighbour steps over 4-neighbour steps; the constructor passes false, so
    // distance counts row and column steps.
    var dirs = diagonals ? dirs8 : dirs4;

    // Grid size is taken from the copy, which the constructor builds with the source's rows and
    // columns.
    var visited = new bool[a.cs.rows, a.cs.cols];
    var q = new Queue<(int r, int c, int dist)>();

    visited[r0, c0] = true;
    q.Enqueue((r0, c0, 0));

    while (q.Count > 0)
    {
      // Queue order means the first differing neighbour found lies at the smallest distance.
      var (r, c, dist) = q.Dequeue();

      foreach (var (dr, dc) in dirs)
      {
        int nr = r + dr, nc = c + dc;
        if (nr < 0 || nr >= a.cs.rows || nc < 0 || nc >= a.cs.cols || visited[nr, nc])
          continue;

        int nd = dist + 1;
        // Distance is returned as soon as a differing cell is reached; same-code cells are marked
        // and enqueued to extend the search.
        if (a.csIn.codes[f0, nr, nc] != target)
          return nd;

        visited[nr, nc] = true;
        q.Enqueue((nr, nc, nd));
      }
    }
    return -1;
  }

  /// <summary>
  /// Compares two colours channel by channel, including alpha, within tol (0.01 by default); the
  /// constructor uses it to match colours converted from hex strings, whose float values need not
  /// be exactly equal.
  /// </summary>
  internal static bool ColorsMatch(Color a, Color b, float tol = 0.01f)
  {
    return
      Mathf.Abs(a.r - b.r) <= tol &&
      Mathf.Abs(a.g - b.g) <= tol &&
      Mathf.Abs(a.b - b.b) <= tol &&
      Mathf.Abs(a.a - b.a) <= tol;
  }

  /// <summary>
  /// Holds the source and the copied sprite so DistanceToOtherCode can read codes from the first
  /// and grid size from the second.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
  private struct SpriteConversion
  {
    public CS csIn;
    public CS cs;
  }

}
