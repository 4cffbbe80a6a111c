/*
 * Builds and animates one of ten showcase scenes on a text-cell screen, picked by an integer ID.
 * InitShowOff(id) stores the ID and creates only the objects that scene uses, and DrawScreen then
 * calls the matching Draw method every frame with the time t and frame delta dt. Sprite frame
 * callbacks and Globals.CreateDelayCall, which names methods of this class as strings, change
 * flags, counters and timestamps that the Draw methods read on later frames, so most scripted
 * action is state set by one call and consumed by the next frame. All state lives in public fields
 * grouped by scene, and fields of other scenes keep their defaults or stay null. InitShowOff must
 * run before the first DrawScreen, and OnEnterScreen additionally schedules a timed dialogue when
 * the ID is 10.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScreenShow : TextScreen
{
    // Variables
    // Special
    public float resX = -20f;
    /// <summary>
    /// One entry per flying coin in the harpy scene: x and y hold the start position, z the spawn
    /// time and w the character code to draw. It must stay index-aligned with ligthPos2, and
    /// DrawHarpy adds to and removes from both lists together.
    /// </summary>
    public List<Vector4> ligthPos1 = new List<Vector4>();
    /// <summary>
    /// Colour of each coin in ligthPos1 at the same index, with r, g and b kept in x, y and z and w
    /// unused.
    /// </summary>
    public List<Vector4> ligthPos2 = new List<Vector4>();

    /// <summary>
    /// Dodecahedron of the scene with ID 6. Once polyKilled is set, DrawPoly stops updating it and
    /// only the sand left by KillPoly stays on screen.
    /// </summary>
    public Sprite3D poly3d;
    public bool polyKilled;
    /// <summary>
    /// Model of the scene with ID 5. It is built with a flat transition target so that
    /// StartCalmarTransition can morph it, and calmarKilled stops DrawCalmar from updating it after
    /// KillCalmar has turned it into sand.
    /// </summary>
    public Sprite3D calmar3d;
    public bool calmarKilled;
    /// <summary>
    /// Rotation angles passed to Update in the slots before the three offsets. DrawCalmar and
    /// DrawPoly rewrite cal_ay and cal_az every frame, and KillCalmar and KillPoly pass the same
    /// six values to the sandbox so the particles start from the pose that was last drawn.
    /// </summary>
    public float cal_ax;
    public float cal_ay;
    public float cal_az;
    /// <summary>
    /// Offsets that go with the cal_ax..cal_az angles. InitShowOff zeroes them for IDs 5 and 6 and
    /// no shown method changes them afterwards.
    /// </summary>
    public float cal_dx;
    public float cal_dy;
    public float cal_dz;
    /// <summary>
    /// Entry time and active flag of the 1.5 second scale-in. OnEnterScreen sets them for every
    /// scene, but only DrawCalmar reads them, so for other IDs they have no effect.
    /// </summary>
    public float calmarEnterScreenTime;
    public bool calmarEnterScreenFlag;
    // Screen #1
    public Sprite badaBoomSprite;
    public Sprite harpySprite;
    public Sprite heroGunSprite;
    public Sprite highSprite1;
    public Sprite highSprite2;
    public Sprite highSprite3;
    public Sprite highSprite4;
    public Sprite kolSprite1;
    public Sprite kolSprite2;
    public Sprite kolSprite3;
    public Sprite kolSprite4;
    public Sprite btnSprite1;
    public Sprite btnSprite2;
    /// <summary>
    /// Shared sandbox for IDs 1, 5, 6, 7, 9 and 10. Every kill or shatter method pushes a sprite or
    /// model into it, and the scene's Draw method renders it on its own layer.
    /// </summary>
    public Sandbox sand;
    /// <summary>
    /// Time of the last MakeShot. DrawHarpy picks the beam colour from how long ago this was, and
    /// the beam stops after 0.8 seconds.
    /// </summary>
    public float shotTime;
    /// <summary>
    /// True while the harpy is visible again after a shot. While it is set DrawHarpy pulls up to
    /// two random sand cells per frame and turns them into flying coins.
    /// </summary>
    public bool blowFlag;
    /// <summary>
    /// Counters that grow by one when a coin lands, picked at random. DrawHarpy adds them to fixed
    /// base amounts, for example Fibers shows 136 + resCnt1.
    /// </summary>
    public int resCnt1;
    public int resCnt2;
    public int resCnt3;
    public int resCnt4;
    public int resCnt5;
    // Screen #2
    public List<Sprite> bubbleSprites = new List<Sprite>();
    /// <summary>
    /// Index of the current speech step, −1 meaning none yet. The harpy, printer and forest scenes
    /// each use it with their own lists, and every user checks it against its list count before
    /// indexing.
    /// </summary>
    public int bubbleID = -1;
    /// <summary>
    /// Frame time at which the current speech step ends and bubbleID advances. The starting value
    /// −1 makes the first check pass at once.
    /// </summary>
    public float bubbleTime = -1f;
    /// <summary>
    /// Three index-aligned dialogue lists. At each step a non-empty entry in list 1, 2 or 3 is
    /// shown by DrawPrint as a bubble at x 85, 61 or 48, and an empty entry in all three acts as a
    /// silent pause. The forest scene fills only the first list.
    /// </summary>
    public List<string> bubbleString1 = new List<string>();
    public List<string> bubbleString2 = new List<string>();
    public List<string> bubbleString3 = new List<string>();
    /// <summary>
    /// Printer scene belt segments, spaced 12 cells apart from x 85 down to x 37. After each
    /// finished print DrawPrint changes the freezeFrame of the segments under where that printed
    /// item stops.
    /// </summary>
    public Sprite trackSprite1;
    public Sprite trackSprite2;
    public Sprite trackSprite3;
    public Sprite trackSprite4;
    public Sprite trackSprite5;
    /// <summary>
    /// Printer body parts. trackSprite and trackUpSprite swap freezeFrame between 0 and −1 when a
    /// print starts and again when it ends.
    /// </summary>
    public Sprite pipeSprite;
    public Sprite bodySprite;
    public Sprite btnSprite;
    public Sprite trackSprite;
    public Sprite trackUpSprite;
    /// <summary>
    /// Part that PosPrintPin keeps one cell left of the visible pin.
    /// </summary>
    public Sprite upThnigSprite;
    public Sprite backBtnSprite;
    // Printer pin
    public Sprite pinSprite;

    /// <summary>
    /// Icons of the resource panel at rows 27 down to 18, lined up with the names and amounts that
    /// DrawPrint writes at the same rows.
    /// </summary>
    public Sprite resSprite1;
    public Sprite resSprite2;
    public Sprite resSprite3;
    public Sprite resSprite4;
    public Sprite resSprite5;
    public Sprite resSprite6;
    public Sprite resSprite7;
    public Sprite resSprite8;
    public Sprite resSprite9;
    public Sprite resSprite10;
    // Craft backs
    public Sprite backSprite1;
    public Sprite backSprite2;
    public Sprite backSprite3;
    public Sprite backSprite4;
    public Sprite backSprite5;
    public Sprite backSprite6;
    public Sprite backSprite7;
    /// <summary>
    /// Recipe icons created for the printer scene. DrawPrint draws the third group and writes the
    /// amounts 10, 10, 25 and 17 beside it.
    /// </summary>
    public Sprite resSprite1_1;
    public Sprite resSprite1_2;
    public Sprite resSprite1_3;
    public Sprite resSprite1_4;
    public Sprite resSprite2_1;
    public Sprite resSprite2_2;
    public Sprite resSprite2_3;
    public Sprite resSprite2_4;
    public Sprite resSprite2_5;
    public Sprite resSprite3_1;
    public Sprite resSprite3_2;
    public Sprite resSprite3_3;
    public Sprite resSprite3_4;

    /// <summary>
    /// Small 8 by 8 sandbox inside the printer. AddSandToPrinter drops grains into it, DrawPrint
    /// drains one cell every 0.15 seconds and tilts it with the pipe sprite.
    /// </summary>
    public Sandbox sand1;
    /// <summary>
    /// Image that a print copies cell by cell into an empty sprite, and that replaces the sprite as
    /// a whole once printing ends.
    /// </summary>
    public CS printerOriginCS;

    /// <summary>
    /// Seven pin sprites, one per height index, all at z −0.07. PosPrintPin shows at most one of
    /// them at a time.
    /// </summary>
    public List<Sprite> printerSprites = new List<Sprite>();
    /// <summary>
    /// One sprite per StartPrint call, indexed by printingID, and drawn every frame by DrawPrint.
    /// </summary>
    public List<Sprite> printedSprites = new List<Sprite>();
    /// <summary>
    /// Index of the newest print. It is −1 before the first StartPrint, and DrawPrint uses it to
    /// pick the sprite, the move target and the belts to start.
    /// </summary>
    public int printingID = -1;
    /// <summary>
    /// Amounts shown in the printer panel. Each AddAllSandToPrinter call takes 10, 10, 25 and 17,
    /// so three calls bring all four from 30, 30, 75 and 51 to exactly 0.
    /// </summary>
    public int countMetal = 30;
    public int countAtomic = 30;
    public int countPsi = 75;
    public int countCircuits = 51;
    /// <summary>
    /// Printing state: whether a print runs, the next time a cell is copied, the sprite's start
    /// position, and the cell to copy next.
    /// </summary>
    public bool printingFlag;
    public float printingTime;
    public float printingDX;
    public float printingDY;
    public int printingCol;
    public int printingRow;
    /// <summary>
    /// Move of a finished print toward its spot on the belt, running for one second from
    /// printedMoveTime along a quadratic ease from printedFrom to printedTo.
    /// </summary>
    public bool printedMoveFlag;
    public Vector3 printedFrom;
    public Vector3 printedTo;
    public float printedMoveTime;
    /// <summary>
    /// Pin x and height index at the moment a print finished. The move animation blends from them
    /// back to the rest position (9, 3).
    /// </summary>
    public float printPinFromX;
    public int printPinFromY;
    // Screen #3
    public Fire fireWheel;
    public Sprite wheelSprite;
    /// <summary>
    /// Vector handed to wheelSprite.SetTracePosition in InitShowOff. Its x and y are read as the
    /// origin of every plasma shot and of the muzzle light in DrawFire.
    /// </summary>
    public Vec2 traceShotPos;
    /// <summary>
    /// Cells per plasma segment. Each segment is drawn as a block two rows high and this many cells
    /// wide, and every new segment starts this many cells left of the previous one.
    /// </summary>
    public int plasmaLen = 8;
    /// <summary>
    /// Seconds between plasma steps, close to 1/60. It also sets how long each colour of
    /// plasmaColors lasts on a segment.
    /// </summary>
    public float plasmaStepDur = 0.01666f;
    /// <summary>
    /// Colour ramp that a plasma segment walks through as it ages. With six colours and 0.01666 s
    /// per colour a segment stays visible for about 0.1 s.
    /// </summary>
    public List<Color> plasmaColors = new List<Color>();
    /// <summary>
    /// Plasma segments: x and y of the segment's right end, z depth and w birth time. A w of 0
    /// marks an unused segment, which the draw loop skips.
    /// </summary>
    public List<Vec4> plasmaSteps = new List<Vec4>();
    /// <summary>
    /// Earliest time the next plasma shot may start. DrawPlasma sets it to 0.11 s or 3 s ahead
    /// depending on the shot number.
    /// </summary>
    public float plasmaTime;
    /// <summary>
    /// 0 while idle and 1 while a beam grows or fades. DrawPlasma switches back to 0 once no
    /// segment is younger than the colour ramp.
    /// </summary>
    public int plasmaMode;
    public int plasmaShotNumber;
    /// <summary>
    /// Number of plasma segments, computed in InitShowOff as 1 + 96 / plasmaLen, which is 13 for a
    /// length of 8.
    /// </summary>
    public int plasmaStepsCount;
    public int plasmaCurStep;
    public float plasmaStepTime;
    /// <summary>
    /// Time of the last shot, used by DrawFire for the muzzle light, which fades over 0.25 s.
    /// </summary>
    public float plasmaFlashTime;
    /// <summary>
    /// Time at which the wheel's shot image is replaced by the normal one again, or −1 once that
    /// has happened.
    /// </summary>
    public float plasmaOtdachaTime = -1f;
    public Sprite btnMenuSprite;
    public Sprite btnRetreatSprite;
    public Sprite btnAttackSprite;
    public Sprite btnTalkSprite;
    // Screen #4
    public Sprite3D moon3d;
    public Sprite3D treeBig3d;
    public Sprite3D treeTall3d;
    public Sprite3D stvolBig3d;
    public Sprite3D stvolTall3d;
    public Sprite3D treeBackA3d;
    public Sprite3D stvolBackA3d;
    public Sprite3D treeBackB3d;
    public Sprite3D stvolBackB3d;
    /// <summary>
    /// Next time a snowflake is spawned in DrawXMas, one every 0.1 seconds.
    /// </summary>
    public float snowTime;
    /// <summary>
    /// Snowflakes: x and y position, z horizontal speed and w vertical speed, which is negative so
    /// flakes fall. Flakes below y −1 are removed.
    /// </summary>
    public List<Vec4> snowArray = new List<Vec4>();
    public Sprite flySprite;
    public Sprite heroSprite;
    /// <summary>
    /// Three line patterns. The fly's beam cycles through them six times per second.
    /// </summary>
    public string[] flyShotLinePtrn = {"%+.", ".%+", "+.%"};
    /// <summary>
    /// Hit points of the tree and the hero. HeroStuk takes 10 from the tree and each fly shot takes
    /// 5 from the hero, so the hero reaches 0 after 18 shots.
    /// </summary>
    public int hpTree = 1000;
    public int hpHero = 90;
    /// <summary>
    /// Time and flag of the last hit on the tree. DrawXMas uses them for a half-second decaying
    /// shake of the tall tree.
    /// </summary>
    public float stukTime;
    public bool stukKolbas;
    /// <summary>
    /// Time of the fly's last shot. Shots are at least 3 seconds apart, and the beam, the hero
    /// wobble and the "-5" label all run from this time.
    /// </summary>
    public float flyShotTime;
    public Color flyShotColor;

    public Sprite btnInvSprite;
    public Sprite btnCraftSprite;
    /// <summary>
    /// Number of fly shots so far. From the third shot on, each shot also advances bubbleID.
    /// </summary>
    public int shotCount;
    // Screen #6
    public float roadDX;
    /// <summary>
    /// Background polylines of the dragon scene. Each one starts at one side edge, passes through
    /// random points and ends at the other side edge.
    /// </summary>
    public List<List<Vector2>> backLines = new List<List<Vector2>>();
    /// <summary>
    /// Ten characters indexed modulo 10 by the ribbon rows in DrawHiRes.
    /// </summary>
    public string driftStr = "G+a+r+p+y+";
    /// <summary>
    /// Per dragon frame, the offset from the sprite's corner to the jet's start point. It has 13
    /// slots, so the dragon image may have at most 13 frames.
    /// </summary>
    public Vector2Int[] dragonDXY = new Vector2Int[13];
    public Sprite dragonSprite;
    /// <summary>
    /// Lunge state: dragonFireFlag stays set while the 3.33 second lunge runs, and dragonX and
    /// dragonY are the position computed each frame before it is copied to the sprite.
    /// </summary>
    public bool dragonFireFlag;
    public float dragonFireTime;
    public float dragonX;
    public float dragonY;
    // Screen #7
    public Color barsRoadColor, barsFireColor;
    public float barsTime;
    public float barsBeamX, barsBeamY;
    public Sprite hero1Sprite;
    public Sprite hero2Sprite;
    /// <summary>
    /// Per bars frame, the beam's start offset from the sprite corner. Twenty slots limit the image
    /// to 20 frames.
    /// </summary>
    public Vector2Int[] barsDXY = new Vector2Int[20];
    /// <summary>
    /// Columns of the bars image that the two heroes stand on. DrawBars scans these columns every
    /// frame to find the surface height.
    /// </summary>
    public int hero1Col = 20;
    public int hero2Col = 27;
    /// <summary>
    /// The counter runs while barsCountingFlag is set. barsCountingStopFlag makes the three blinks
    /// at the cap be scheduled only once.
    /// </summary>
    public bool barsCountingFlag, barsCountingStopFlag;
    public float barsCountingTime;
    // Screen #8
    public bool columnKilled;
    public List<Sprite3D> column3D_1 = new List<Sprite3D>();
    // Screen #9
    public Sprite hairSprite;
    public Sprite beardSprite;
    public Sprite3D hat3d;
    public List<Hair> hairs = new List<Hair>();
    public List<Hair> beard = new List<Hair>();
    /// <summary>
    /// Eight text bubbles and, at the same index, the time until which each one is drawn. −1 keeps
    /// a bubble hidden until ShowBubble sets a future time.
    /// </summary>
    public List<TextBubble> tBubbles = new List<TextBubble>();
    public List<float> bubbleTimes = new List<float>();
    /// <summary>
    /// Base positions of the beard group and the hair group, to which DrawHairBoss adds the sway
    /// and the slide-in offsets.
    /// </summary>
    public float beardX, beardY;
    public float hairsX, hairsY;
    /// <summary>
    /// Slide-in animations. Each runs for two seconds from its start time with a square-root ease.
    /// </summary>
    public bool beardsAppearFlag;
    public bool hairsAppearFlag;
    public float beardsAppearTime;
    public float hairsAppearTime;
    public int hairsAppearStep;
    /// <summary>
    /// Whether the hair group and its strands are drawn. StartAppearHairs sets it and ShotToHairs
    /// clears it.
    /// </summary>
    public bool hairsVisible;

    /// <summary>
    /// Shot effects. shotToBeardFlag drives a two-second bounce of the beard, fireToBeardFlag and
    /// shotToHairFlag drive a one-second flickering beam, and each one clears its flag when it
    /// ends.
    /// </summary>
    public bool shotToBeardFlag;
    public float shotToBeardTime;
    public bool fireToBeardFlag;
    public bool shotToHairFlag;
    public float shotToHairTime;

    /// <summary>
    /// Colours of the hair scene: the label colour, and the text and frame colours of the bubbles.
    /// </summary>
    public Color labelColor;
    public Color txtColor;
    public Color frmColor;

    // Screen Constructor
    public ScreenShow() : base(4) { } // Number of screens

    // Initialize Screen
    public void InitShowOff(int id)
    {
        // Builds the scene selected by id and stores it in ID for DrawScreen. Every case appends
        // to the shared lists instead of clearing them, so the indices used later (bubble steps,
        // pins, columns, text bubbles) assume InitShowOff runs only once per instance. An id with
        // no case leaves everything unset.
        ID = id;
        switch (ID)
        {
            // Test layout
            default:
                // With no scene objects created, DrawScreen also draws nothing for such an id.
                break;
            // Harpy attack
            case 1:
                // Background effect drawn by DrawBackEffect at the start of DrawHarpy. Its
                // arguments are passed through to BackEffect unchanged.
                backEffect = new BackEffect(3, "-:-:-:*+g&@W");
                // The flip runs on the shared Garphy1 entry of Globals.cSprites before harpySprite
                // is built from it.
                CS.FlipH(Globals.cSprites.cs["Garphy1"]);
                // Creatures
                harpySprite = new Sprite(Globals.cSprites.cs["Garphy1"], 50f, 29f, -1f);
                // The harpy blinks to this colour when MakeShot calls SetBlink.
                harpySprite.fadeColor = Color.white;
                heroGunSprite = new Sprite(Globals.cSprites.cs["HeroGun1"], 8f, 9f, 0f);
                // MakeShot is registered as the callback for frame 4 of the gun sprite, and every
                // shot cycle in this scene starts there.
                heroGunSprite.SetFrameCallback(4, MakeShot);
                // Sand
                sand = new Sandbox(100, 32, -2f, 30f, 0f, false, 1, 0.5f,
                    "####################################################################################################\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "####################################################################################################");
                // The layout string above has 32 lines of 100 characters, matching the first two
                // constructor arguments, with a '#' frame whose side walls are two columns thick.
                sand.SetAnchor(50f, 32f, 2.3f);
                // Platforms
                highSprite1 = new Sprite(Globals.cSprites.cs["Highway2_7"], 47f, 5f, 0f);
                highSprite2 = new Sprite(Globals.cSprites.cs["Highway2_7"], 70f, 4f, 0f);
                highSprite3 = new Sprite(Globals.cSprites.cs["Highway2_7"], 90f, 5f, 0f);
                // Sprite positions become grid cells as row = round(y) + 1 and column = round(x) +
                // 2, the same conversion used by every AddSprite call in this class. highSprite1
                // at (47, 5) lands at row 6, column 49.
                sand.AddSpriteAsBlock(highSprite1, Mathf.RoundToInt(highSprite1.y) + 1, Mathf.RoundToInt(highSprite1.x) + 2, 0);
                sand.AddSpriteAsBlock(highSprite2, Mathf.RoundToInt(highSprite2.y) + 1, Mathf.RoundToInt(highSprite2.x) + 2, 0);
                sand.AddSpriteAsBlock(highSprite3, Mathf.RoundToInt(highSprite3.y) + 1, Mathf.RoundToInt(highSprite3.x) + 2, 0);
                // This platform is drawn but not added to the sandbox as a block.
                highSprite4 = new Sprite(Globals.cSprites.cs["Highway2_7"], 1f, 5f, 0f);
                // Kolonni
                kolSprite1 = new Sprite(Globals.cSprites.cs["Kol1"], 18f, 4f, 0f);
                kolSprite2 = new Sprite(Globals.cSprites.cs["Kol1"], 22f, 5f, 0f);
                kolSprite3 = new Sprite(Globals.cSprites.cs["Kol1"], 30f, 3f, 0f);
                kolSprite4 = new Sprite(Globals.cSprites.cs["Kol1"], 38f, 4f, 0f);
                // Buttons
                btnSprite1 = new Sprite(Globals.cSprites.cs["ResButton"], 1f, 28f, 0f);
                btnSprite2 = new Sprite(Globals.cSprites.cs["EscButton"], 83f, 28f, 0f);
                // Resources
                bubbleSprites.Add(new Sprite(Globals.cSprites.cs["HarpyBubble1"], 36f, 19f, 0f));
                bubbleSprites.Add(new Sprite(Globals.cSprites.cs["HarpyBubble2"], 48f, 19f, 0f));
                bubbleSprites.Add(new Sprite(Globals.cSprites.cs["HarpyBubble3"], 41f, 19f, 0f));
                bubbleSprites.Add(new Sprite(Globals.cSprites.cs["HarpyBubble4"], 47f, 19f, 0f));
                bubbleSprites.Add(new Sprite(Globals.cSprites.cs["HarpyBubble5"], 35f, 19f, 0f));
                bubbleSprites.Add(new Sprite(Globals.cSprites.cs["HarpyBubble6"], 42f, 19f, 0f));
                bubbleSprites.Add(new Sprite(Globals.cSprites.cs["HarpyBubble7"], 32f, 19f, 0f));
                bubbleSprites.Add(new Sprite(Globals.cSprites.cs["HarpyBubble8"], 39f, 19f, 0f));
                for (var i = 0; i < bubbleSprites.Count; i++) bubbleSprites[i].Hide();

                break;
            // Printer
            case 2:
                // The printer scene uses the same background effect arguments as the harpy scene.
                backEffect = new BackEffect(3, "-:-:-:*+g&@W");
                // Variables
                bubbleString1.Add("Beautiful place");
                bubbleString2.Add("");
                bubbleString3.Add("");

                bubbleString1.Add("But something is missing");
                bubbleString2.Add("");
                bubbleString3.Add("");

                bubbleString1.Add("Print something");
                bubbleString2.Add("");
                bubbleString3.Add("");

                bubbleString1.Add("We have resources, right?");
                bubbleString2.Add("");
                bubbleString3.Add("");

                bubbleString1.Add("Why aren't you printing?");
                bubbleString2.Add("");
                bubbleString3.Add("");

                bubbleString1.Add("Oh, come on!");
                bubbleString2.Add("");
                bubbleString3.Add("");
                
                bubbleString1.Add("");
                bubbleString2.Add("");
                bubbleString3.Add("");

                bubbleString1.Add("That turned out ugly.");
                bubbleString2.Add("");
                bubbleString3.Add("");

                bubbleString1.Add("");
                bubbleString2.Add("Look at yourself");
                bubbleString3.Add("");

                bubbleString1.Add("There's no mirror");
                bubbleString2.Add("");
                bubbleString3.Add("");

                bubbleString1.Add("");
                bubbleString2.Add("I'll tell you myself");
                bubbleString3.Add("");

                bubbleString1.Add("");
                bubbleString2.Add("You're ugly");
                bubbleString3.Add("");

                bubbleString1.Add("Print another one");
                bubbleString2.Add("");
                bubbleString3.Add("");

                bubbleString1.Add("");
                bubbleString2.Add("Yes, let's do another one");
                bubbleString3.Add("");

                bubbleString1.Add("This one is chatty");
                bubbleString2.Add("");
                bubbleString3.Add("");

                bubbleString1.Add("");
                bubbleString2.Add("Oh, thanks for the compliment");
                bubbleString3.Add("");

                bubbleString1.Add("So, so, so...");
                bubbleString2.Add("");
                bubbleString3.Add("");

                bubbleString1.Add("");
                bubbleString2.Add("");
                bubbleString3.Add("");

                bubbleString1.Add("Yuck!");
                bubbleString2.Add("Yuck!");
                bubbleString3.Add("");

                bubbleString1.Add("");
                bubbleString2.Add("");
                bubbleString3.Add("What a bunch of uglies!");

                bubbleString1.Add("");
                bubbleString2.Add("");
                bubbleString3.Add("Who made you?");

                bubbleString1.Add("");
                bubbleString2.Add("");
                bubbleString3.Add("And out of what?");
                // Belt
                trackSprite1 = new Sprite(Globals.cSprites.cs["Track1"], 85f, 4f, 0f);
                trackSprite2 = new Sprite(Globals.cSprites.cs["Track1"], 73f, 4f, 0f);
                trackSprite3 = new Sprite(Globals.cSprites.cs["Track1"], 61f, 4f, 0f);
                trackSprite4 = new Sprite(Globals.cSprites.cs["Track1"], 49f, 4f, 0f);
                trackSprite5 = new Sprite(Globals.cSprites.cs["Track1"], 37f, 4f, 0f);
                // Printer
                pipeSprite = new Sprite(Globals.cSprites.cs["PrinterPipe1"], 0f, 17f, -0.1f);
                bodySprite = new Sprite(Globals.cSprites.cs["PrinterBody1"], 2f, 15f, -0.1f);
                btnSprite = new Sprite(Globals.cSprites.cs["PrintButton1"], 13f, 15f, -0.1f);
                trackSprite = new Sprite(Globals.cSprites.cs["PrinterTrack1"], 4f, 4f, -0.05f);
                trackUpSprite = new Sprite(Globals.cSprites.cs["PrinterTrackUp1"], 7f, 12f, -0.05f);
                // This part starts frozen on frame 0. StartPrint sets it to −1 and the end of
                // printing sets it back to 0.
                trackUpSprite.freezeFrame = 0;
                upThnigSprite = new Sprite(Globals.cSprites.cs["PrinterUpThing1"], 16f, 11f, -1.07f);
                // Resources
                resSprite1 = new Sprite(Globals.cSprites.cs["ResMetal1"], 2f, 27f, 0f);
                resSprite2 = new Sprite(Globals.cSprites.cs["ResPlastic1"], 2f, 26f, 0f);
                resSprite3 = new Sprite(Globals.cSprites.cs["ResFibers1"], 2f, 25f, 0f);
                resSprite4 = new Sprite(Globals.cSprites.cs["ResBio1"], 2f, 24f, 0f);
                resSprite5 = new Sprite(Globals.cSprites.cs["ResStarDust1"], 2f, 23f, 0f);
                resSprite6 = new Sprite(Globals.cSprites.cs["ResAtomics1"], 2f, 22f, 0f);
                resSprite7 = new Sprite(Globals.cSprites.cs["ResMinerals1"], 2f, 21f, 0f);
                resSprite8 = new Sprite(Globals.cSprites.cs["ResPsiMatter1"], 2f, 20f, 0f);
                resSprite9 = new Sprite(Globals.cSprites.cs["ResFuel1"], 2f, 19f, 0f);
                resSprite10 = new Sprite(Globals.cSprites.cs["ResCircuits1"], 2f, 18f, 0f);
                // Craft lefts
                backSprite1 = new Sprite(Globals.cSprites.cs["LeftTab1"], 29f, 28f, 0f);
                backSprite2 = new Sprite(Globals.cSprites.cs["LeftTab2"], 29f, 25f, 0f);
                backSprite3 = new Sprite(Globals.cSprites.cs["LeftTab3"], 29f, 22f, 0f);
                backSprite4 = new Sprite(Globals.cSprites.cs["LeftTab4"], 28f, 19f, 0f);
                backSprite5 = new Sprite(Globals.cSprites.cs["LeftTab5"], 29f, 16f, 0f);
                backSprite6 = new Sprite(Globals.cSprites.cs["LeftCursor2"], 42f, 24f, 0f);
                backSprite7 = new Sprite(Globals.cSprites.cs["RightCursor2"], 65f, 24f, 0f);
                // Res #1
                resSprite1_1 = new Sprite(Globals.cSprites.cs["ResMetal1"], 66f, 27f, 0f);
                resSprite1_2 = new Sprite(Globals.cSprites.cs["ResFibers1"], 73f, 27f, 0f);
                resSprite1_3 = new Sprite(Globals.cSprites.cs["ResFuel1"], 80f, 27f, 0f);
                resSprite1_4 = new Sprite(Globals.cSprites.cs["ResCircuits1"], 87f, 27f, 0f);
                // Res #2
                resSprite2_5 = new Sprite(Globals.cSprites.cs["ResMetal1"], 59f, 25f, 0f);
                resSprite2_1 = new Sprite(Globals.cSprites.cs["ResFibers1"], 66f, 25f, 0f);
                resSprite2_2 = new Sprite(Globals.cSprites.cs["ResStarDust1"], 73f, 25f, 0f);
                resSprite2_3 = new Sprite(Globals.cSprites.cs["ResAtomics1"], 80f, 25f, 0f);
                resSprite2_4 = new Sprite(Globals.cSprites.cs["ResCircuits1"], 87f, 25f, 0f);
                // Res #3
                resSprite3_1 = new Sprite(Globals.cSprites.cs["ResMetal1"], 74f, 25f, 0f);
                // This group is the one DrawPrint draws, with amounts 10, 10, 25 and 17 equal to
                // the deductions in AddAllSandToPrinter.
                resSprite3_2 = new Sprite(Globals.cSprites.cs["ResAtomics1"], 83f, 25f, 0f);
                resSprite3_3 = new Sprite(Globals.cSprites.cs["ResPsiMatter1"], 74f, 23f, 0f);
                resSprite3_4 = new Sprite(Globals.cSprites.cs["ResCircuits1"], 83f, 23f, 0f);
                // BackButton
                backBtnSprite = new Sprite(Globals.cSprites.cs["BackButton"], 84f, 29f, 0f);

                // Printer pins
                printerSprites.Add(new Sprite(Globals.cSprites.cs["PrinterPin1"], 0f, 0f, -0.07f));
                printerSprites.Add(new Sprite(Globals.cSprites.cs["PrinterPin2"], 0f, 0f, -0.07f));
                printerSprites.Add(new Sprite(Globals.cSprites.cs["PrinterPin3"], 0f, 0f, -0.07f));
                printerSprites.Add(new Sprite(Globals.cSprites.cs["PrinterPin4"], 0f, 0f, -0.07f));
                printerSprites.Add(new Sprite(Globals.cSprites.cs["PrinterPin5"], 0f, 0f, -0.07f));
                printerSprites.Add(new Sprite(Globals.cSprites.cs["PrinterPin6"], 0f, 0f, -0.07f));
                printerSprites.Add(new Sprite(Globals.cSprites.cs["PrinterPin7"], 0f, 0f, -0.07f));
                for (var i = 0; i < printerSprites.Count; i++) printerSprites[i].Hide();
                // Rest position of the pin. The move animation after each print blends back to (9,
                // 3), so these two values must stay in step.
                PosPrintPin(9f, 3);

                // Every print reproduces this image, and its size sets the print duration and the
                // pin path.
                printerOriginCS = Globals.cSprites.cs["RobotTalk1"];
                // Eight lines of eight characters, matching the 8 by 8 size given to sand1 below.
                string resStr = "########" +
                                "\n##555###" +
                                "\n#333####" +
                                "\n#333####" +
                                "\n##555###" +
                                "\n###777##" +
                                "\n####999#" +
                                "\n########";
                sand1 = new Sandbox(8, 8, 0f, 18f, -1f, false, 1, 0.25f, resStr);
                sand1.SetAnchor(16f, 11f, 2f);
                // Resets the shared counter whose parity picks column 4 or 5 when DrawPrint drains
                // sand1.
                Globals.sandMode = 0;
                break;
            // Plasma Rift
            case 3:
                // Back Black fire
                fire = new Fire(96, 30, 0f, 29f, 5f, true, 1);
                fire.burnCount = 8f;
                fire.perlinScale = 0.2f;
                fire.speed = 2.5f;
                fire.fadeSpeed = 2.5f;
                fire.SetColors(new Color[]
                {
                    Globals.ColorByHEX("181818"),
                    Globals.ColorByHEX("2e0097")*0.5f,
                    Globals.ColorByHEX("8f0051")*0.3f,
                    Globals.ColorByHEX("f10d0b")*0.4f,
                    Globals.ColorByHEX("ff6e00")*0.5f,
                    Globals.ColorByHEX("ffd401")
                });
                // Backgound
                traceShotPos = new Vec2(0f, 0f);
                // Wheel
                wheelSprite = new Sprite(Globals.cSprites.cs["Wheel1"], 50f, 20f, -1f);
                // The wheel receives the fire's burn point lists, together with their current
                // count, for its '8' characters.
                wheelSprite.SetFillCharPoses('8', fire.burnPointsX, fire.burnPointsY, fire.burnPointsX.Count, true, true);
                // Binds traceShotPos to the wheel sprite. DrawPlasma and DrawFire read its x and y
                // as the shot origin.
                wheelSprite.SetTracePosition(8, 7, traceShotPos);
                // Plasma
                plasmaColors.Add(Globals.ColorByHEX("ffd401"));
                plasmaColors.Add(Globals.ColorByHEX("ff6e00"));
                plasmaColors.Add(Globals.ColorByHEX("f10d0b"));
                plasmaColors.Add(Globals.ColorByHEX("8f0051"));
                plasmaColors.Add(Globals.ColorByHEX("2e0097"));
                plasmaColors.Add(Globals.ColorByHEX("181818"));
                // 1 + 96 / 8 gives 13 segments, enough to cover a 96-cell row with 8-cell
                // segments. The list is filled with zeroed vectors so DrawPlasma can index it
                // without bounds checks.
                plasmaStepsCount = 1 + 96 / plasmaLen;
                for (int i = 0; i < plasmaStepsCount; i++) plasmaSteps.Add(new Vec4(0f, 0f, 0f, 0f));
                // Buttons
                btnMenuSprite = new Sprite(Globals.cSprites.cs["EscButton"], 83f, 28f, 0f);
                btnRetreatSprite = new Sprite(Globals.cSprites.cs["RetreatButton"], 4f, 22f, 0f);
                btnTalkSprite = new Sprite(Globals.cSprites.cs["TalkButton"], 20f, 22f, 0f);
                btnAttackSprite = new Sprite(Globals.cSprites.cs["AttackButton"], 9f, 18f, 0f);
                break;
            // Forest #1
            case 4:
                // Moon
                moon3d = new Sprite3D(9f, 24f, 10f);
                moon3d.dRotVector = new Vector3(-12f, -40f, 0f);
                moon3d.rotFlag = true;
                moon3d.lightFlag = true;
                moon3d.lightVector = new Vector3(10f, 5f, -3f);
                moon3d.GenerateSphere(300, 4f, 4f, 4f, "-=.:'Mon*", Globals.HEX2Color("21addd"), false, 2);
                moon3d.MakeLevelChange(3f, -0.8f);
                // Background Right
                treeBackA3d = new Sprite3D(47f, 25f, 10f);
                treeBackA3d.rotFlag = true;
                treeBackA3d.dRotVector = new Vector3(0f, -26f, 0f);
                treeBackA3d.usePeriodic = true;
                treeBackA3d.periodicT.cx = 0f;
                treeBackA3d.periodicT.cy = 15f;
                treeBackA3d.periodicT.cz = 0f;
                treeBackA3d.periodicT.SetPeriodicAngleX(4f, 3f, 0f);
                treeBackA3d.periodicT.SetPeriodicAngleZ(4f, 2f, 0f);
                treeBackA3d.lightVector = new Vector3(-5f, -5f, 0f);
                treeBackA3d.lightMode = 1;
                treeBackA3d.havePointLight = true;
                // The two background crowns get weak point light colours, the two near crowns
                // strong ones, and all four share the light position that DrawXMas moves each
                // frame.
                treeBackA3d.pointColor = new Color(0.0625f, 0.03125f, 0f);
                treeBackA3d.minColorK = 0.6f;
                treeBackA3d.GenerateTree(16, 0.5f, 5f, "!+=&#&+!", "*", Globals.HEX2Color("0f1325"),
                    new int[] { 4, 7, 10, 13, 16 }, 5f, 7, 3f, false, new float[] { 1f, 1f, 0.4f, 0.7f, 2f }, 2, 1.6f, false);
                //-
                stvolBackA3d = new Sprite3D(47f, 9f, 10f);
                stvolBackA3d.rotFlag = true;
                stvolBackA3d.dRotVector = new Vector3(0f, -26f, 0f);
                stvolBackA3d.usePeriodic = true;
                stvolBackA3d.periodicT.cx = 0f;
                stvolBackA3d.periodicT.cy = 2f;
                stvolBackA3d.periodicT.cz = 0f;
                stvolBackA3d.periodicT.SetPeriodicAngleX(4f, 3f, 0f);
                stvolBackA3d.periodicT.SetPeriodicAngleZ(4f, 2f, 0f);
                stvolBackA3d.lightVector = new Vector3(-5f, -5f, 0f);
                stvolBackA3d.lightMode = 1;
                stvolBackA3d.GenerateTree(3, 1.5f, 2f, "|:iI", "", Globals.HEX2Color("321d19"), new int[] { 3 },
                    3f, 4, 0f, false, new float[] { 0.4f, 0.7f, 0.4f, 0.7f, 1f }, 2, 1.3f, false);
                // Background Left
                treeBackB3d = new Sprite3D(90f, 26f, 10f);
                treeBackB3d.rotFlag = true;
                treeBackB3d.dRotVector = new Vector3(0f, -26f, 0f);
                treeBackB3d.usePeriodic = true;
                treeBackB3d.periodicT.cx = 0f;
                treeBackB3d.periodicT.cy = 15f;
                treeBackB3d.periodicT.cz = 0f;
                treeBackB3d.periodicT.SetPeriodicAngleX(4f, 3f, 0f);
                treeBackB3d.periodicT.SetPeriodicAngleZ(4f, 2f, 0f);
                treeBackB3d.lightVector = new Vector3(-5f, -5f, 0f);
                treeBackB3d.lightMode = 1;
                treeBackB3d.havePointLight = true;
                treeBackB3d.pointColor = new Color(0.125f, 0.0625f, 0f);
                treeBackB3d.minColorK = 0.6f;
                treeBackB3d.GenerateTree(18, 0.5f, 6f, "!+=&#&+!", "*", Globals.HEX2Color("0a102a"),
                    new int[] { 4, 7, 10, 13, 16, 18 }, 5f, 7, 3f, false, new float[] { 1f, 1f, 0.4f, 0.7f, 2f }, 2, 1.6f, false);
                //-
                stvolBackB3d = new Sprite3D(90f, 8f, 10f);
                stvolBackB3d.rotFlag = true;
                stvolBackB3d.dRotVector = new Vector3(0f, -26f, 0f);
                stvolBackB3d.usePeriodic = true;
                stvolBackB3d.periodicT.cx = 0f;
                stvolBackB3d.periodicT.cy = 2f;
                stvolBackB3d.periodicT.cz = 0f;
                stvolBackB3d.periodicT.SetPeriodicAngleX(4f, 3f, 0f);
                stvolBackB3d.periodicT.SetPeriodicAngleZ(4f, 2f, 0f);
                stvolBackB3d.lightVector = new Vector3(-5f, -5f, 0f);
                stvolBackB3d.lightMode = 1;
                stvolBackB3d.GenerateTree(3, 1.5f, 2f, "|:iI", "", Globals.HEX2Color("321d19"), new int[] { 3 },
                    3f, 4, 0f, false, new float[] { 0.4f, 0.7f, 0.4f, 0.7f, 1f }, 2, 1.3f, false);
                // Tree A Top
                treeBig3d = new Sprite3D(28f, 26f, 10f);
                treeBig3d.rotFlag = true;
                treeBig3d.dRotVector = new Vector3(0f, -26f, 0f);
                treeBig3d.usePeriodic = true;
                treeBig3d.periodicT.cx = 0f;
                treeBig3d.periodicT.cy = 20f;
                treeBig3d.periodicT.cz = 0f;
                treeBig3d.periodicT.SetPeriodicAngleX(4f, 3f, 0f);
                treeBig3d.periodicT.SetPeriodicAngleZ(4f, 2f, 0f);
                treeBig3d.lightVector = new Vector3(-5f, -5f, 0f);
                treeBig3d.lightMode = 1;
                treeBig3d.havePointLight = true;
                treeBig3d.pointColor = new Color(1f, 0.5f, 0f);
                treeBig3d.minColorK = 0.6f;
                treeBig3d.GenerateTree(21, 0.5f, 10f, "!+=&#&+!", "*", Globals.HEX2Color("0427bd"),
                    new int[] { 7, 12, 17, 21 }, 5f, 7, 3f, false, new float[] { 1f, 1f, 0.4f, 0.7f, 2f }, 2, 1.6f, true);
                // Stvol
                stvolBig3d = new Sprite3D(28f, 6f, 10f);
                stvolBig3d.rotFlag = true;
                stvolBig3d.dRotVector = new Vector3(0f, -26f, 0f);
                stvolBig3d.usePeriodic = true;
                stvolBig3d.periodicT.cx = 0f;
                stvolBig3d.periodicT.cy = 4f;
                stvolBig3d.periodicT.cz = 0f;
                stvolBig3d.periodicT.SetPeriodicAngleX(4f, 3f, 0f);
                stvolBig3d.periodicT.SetPeriodicAngleZ(4f, 2f, 0f);
                stvolBig3d.lightVector = new Vector3(-5f, -5f, 0f);
                stvolBig3d.lightMode = 1;
                stvolBig3d.GenerateTree(5, 1.8f, 2.5f, "|:iI", "", Globals.HEX2Color("bd2704"), new int[] { 5 },
                    3f, 4, 0f, false, new float[] { 0.4f, 0.7f, 0.4f, 0.7f, 1f }, 2, 1.3f, false);
                // Tree B Top
                treeTall3d = new Sprite3D(68f, 29f, 10f);
                treeTall3d.rotFlag = true;
                treeTall3d.dRotVector = new Vector3(0f, -26f, 0f);
                treeTall3d.usePeriodic = true;
                treeTall3d.periodicT.cx = 0f;
                treeTall3d.periodicT.cy = 22f;
                treeTall3d.periodicT.cz = 0f;
                treeTall3d.periodicT.SetPeriodicAngleX(4f, 3f, 0f);
                treeTall3d.periodicT.SetPeriodicAngleZ(4f, 2f, 0f);
                treeTall3d.lightVector = new Vector3(-5f, -5f, 0f);
                treeTall3d.lightMode = 1;
                treeTall3d.havePointLight = true;
                treeTall3d.pointColor = new Color(1f, 0.7f, 0f);
                treeTall3d.minColorK = 0.6f;
                treeTall3d.GenerateTree(23, 0.5f, 7f, "!+=&#&+!", "*", Globals.HEX2Color("0427bd"),
                    new int[] { 6, 10, 14, 18, 23 }, 5f, 7, 2f, false, new float[] { 1f, 1f, 0.4f, 0.7f, 2f }, 2, 1.6f, false);
                // Tree B Stvol
                stvolTall3d = new Sprite3D(68f, 6f, 10f);
                stvolTall3d.rotFlag = true;
                stvolTall3d.dRotVector = new Vector3(0f, -26f, 0f);
                stvolTall3d.usePeriodic = true;
                stvolTall3d.periodicT.cx = 0f;
                stvolTall3d.periodicT.cy = 4f;
                stvolTall3d.periodicT.cz = 0f;
                stvolTall3d.periodicT.SetPeriodicAngleX(4f, 3f, 0f);
                stvolTall3d.periodicT.SetPeriodicAngleZ(4f, 2f, 0f);
                stvolTall3d.lightVector = new Vector3(-5f, -5f, 0f);
                stvolTall3d.lightMode = 1;
                stvolTall3d.GenerateTree(5, 1.5f, 2f, "|:iI", "", Globals.HEX2Color("bd2704"), new int[] { 5 },
                    3f, 4, 0f, false, new float[] { 0.4f, 0.7f, 0.4f, 0.7f, 1f }, 2, 1.3f, false);
                // Objects
                flySprite = new Sprite(Globals.cSprites.cs["Fly1"], 0f, 0f, 0f);
                heroSprite = new Sprite(Globals.cSprites.cs["HeroRubit1"], 50f, 7f, -2f);
                // HeroStuk runs as the callback for frame 2 of the hero animation, so each swing
                // takes 10 from hpTree.
                heroSprite.SetFrameCallback(2, HeroStuk);
                // Colour of the hero blink and of the second beam phase when the fly shoots.
                flyShotColor = Globals.HEX2Color("FF6600");
                // Buttons
                btnMenuSprite = new Sprite(Globals.cSprites.cs["EscButton"], 83f, 28f, 0f);
                btnRetreatSprite = new Sprite(Globals.cSprites.cs["RetreatButton"], 1f, 17f, 0f);
                btnInvSprite = new Sprite(Globals.cSprites.cs["InvButton"], 1f, 13f, 0f);
                btnCraftSprite = new Sprite(Globals.cSprites.cs["CraftButton"], 1f, 9f, 0f);
                // Strings
                bubbleString1.Add("");
                bubbleString1.Add("Ow!"); // 1
                bubbleString1.Add("Let me chop down the tree!");
                bubbleString1.Add("What's the big deal?");
                bubbleString1.Add("There are plenty of trees here!");
                bubbleString1.Add("");
                bubbleString1.Add("Hey!"); // 6
                bubbleString1.Add("");
                bubbleString1.Add("Ouch!"); // 8
                bubbleString1.Add("I'll catch you, just wait!");
                bubbleString1.Add("And turn you into a string light!");
                bubbleString1.Add("Or a lamp for the bathroom!");
                bubbleString1.Add("");
                bubbleString1.Add("Oh, come on!"); // 13
                bubbleString1.Add("");
                bubbleString1.Add("Ugh!"); // 15
                bubbleString1.Add("You almost hit my blaster!");
                bubbleString1.Add("That would've been such a blast...");
                bubbleString1.Add("The whole forest would burn down!");
                bubbleString1.Add("");
                bubbleString1.Add("Ow, you again?!");
                bubbleString1.Add(""); // 21
                bubbleString1.Add("Oof!"); // 22
                bubbleString1.Add("You hit my hair!");
                bubbleString1.Add("Now I'm bald!");
                bubbleString1.Add("Why not aim for the blaster instead?!");
                bubbleString1.Add("");
                bubbleString1.Add("");
                bubbleString1.Add("");
                break;
            // Head shot
            case 5:
                // The head-shot scene (ID 5) uses the same background effect and sandbox layout as
                // the harpy scene.
                backEffect = new BackEffect(3, "-:-:-:*+g&@W");
                // Sand
                sand = new Sandbox(100, 32, -2f, 30f, 0f, false, 1, 0.5f,
                    "####################################################################################################\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "####################################################################################################");
                sand.SetAnchor(50f, 32f, 2.3f);
                // 3d sprites
                badaBoomSprite = new Sprite(Globals.cSprites.cs["BadaBoom"], 2f, 28f, 0f);
                // The model spins about x only, is lit by a direction and an orange point light,
                // and is shaded by depth.
                calmar3d = new Sprite3D(48f, 14f, 10f);
                calmar3d.dRotVector = new Vector3(-50, 0, 0);
                calmar3d.rotFlag = true;
                calmar3d.lightFlag = true;
                calmar3d.lightVector = new Vector3(10f, 5f, -30f);
                calmar3d.havePointLight = true;
                calmar3d.pointColor = Globals.HEX2Color("ff8800");
                calmar3d.minColorK = 0.8f;
                calmar3d.pointLightPos = new Vector3(-10f, 5f, 20f);
                calmar3d.zShadeFlag = true;
                calmar3d.zShadeFactor = 3f;
                calmar3d.zCut = 0f;
                calmar3d.GenerateBySprite(Globals.cSprites.cs["TestSurface1"], 18f, 0.5f, 5f, 0.6f, 0.5f, 3f, true, false,
                    "=\\/BADOMTRJNEC");
                // Flat transition target. StartCalmarTransition plays it over two seconds.
                calmar3d.AddTransitionFlat(32, 22, 32f, 22f, 0f, 1f, 0f, Globals.cSprites.cs["TestSurface1"].heights,
                    3f);
                // Starts the pose at zero. Only cal_ay and cal_az change later, in DrawCalmar.
                cal_ax = 0f;
                cal_ay = 0f;
                cal_az = 0f;
                cal_dx = 0f;
                cal_dy = 0f;
                cal_dz = 0f;
                break;
            // Poly
            case 6:
                // The poly scene (ID 6) uses an 84 by 27 sandbox but keeps the same anchor as the
                // 100 by 32 ones.
                backEffect = new BackEffect(2, "-:-:-:*+g&@W");
                // Sand
                sand = new Sandbox(84, 27, -2f, 25f, 0f, false, 1, 0.5f,
                    "####################################################################################\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "##                                                                                ##\n" +
                    "####################################################################################");
                sand.SetAnchor(50f, 32f, 2.3f);
                // 3d sprites
                poly3d = new Sprite3D(39f, 12f, 10f);
                poly3d.dRotVector = new Vector3(-20f, 4f, 0);
                poly3d.rotFlag = true;
                poly3d.lightFlag = true;
                poly3d.lightVector = new Vector3(10f, 5f, -20f);
                poly3d.havePointLight = true;
                poly3d.pointColor = Globals.HEX2Color("ff8800");
                poly3d.minColorK = 0.8f;
                poly3d.pointLightPos = new Vector3(-10f, 5f, 20f);
                poly3d.zShadeFlag = true;
                poly3d.zShadeFactor = 3f;
                poly3d.aninOneFrameDur = 0.1f;
                poly3d.zCut = 0f;
                poly3d.GenerateDodecahedron(8f, true);
                // Sphere target for StartPolyTransition.
                poly3d.AddTransitionSphere(14f, 8f, 8f);
                cal_ax = 0f;
                cal_ay = 0f;
                cal_az = 0f;
                cal_dx = 0f;
                cal_dy = 0f;
                cal_dz = 0f;
                break;
            // Hi-Res
            case 7:
                // The dragon scene (ID 7) builds no background effect; DrawHiRes draws its own
                // background.
                sand = new Sandbox(100, 32, -2f, 30f, 0f, false, 1, 0.5f,
                    "####################################################################################################\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "####################################################################################################");
                sand.SetAnchor(50f, 32f, 2.3f);
                // Background
                for (int i = 0; i < 10; i++)
                {
                    int dots = Globals.Range(1, 3);
                    backLines.Add(new List<Vector2>());
                    int dirRight = 0, dirLeft = 0;
                    if (Globals.Range(0f, 1f) < 0.5f)
                    {
                        dirRight = -1;
                        dirLeft = 96;
                    }
                    else
                    {
                        dirRight = 96;
                        dirLeft = -1;
                    }
                    int pth = Globals.Range(6, 28);
                    int ptv = Globals.Range(6, 28);

                    backLines[i].Add(new Vector2(dirRight, pth));
                    for (int j = 0; j < dots; j++)
                        backLines[i].Add(new Vector2(Globals.Range(5, 96 - 5), Globals.Range(6, 28)));
                    backLines[i].Add(new Vector2(dirLeft, ptv));
                }

                // Black fire & sparks
                fire = new Fire(96, 30, 0f, 29f, 5f, false, 1);
                fire.burnCount = 8f;
                fire.perlinScale = 0.2f;
                fire.speed = 2.5f;
                fire.fadeSpeed = 2.5f;
                fire.SetColors(new Color[]
                {
                    // Orange & Black
                    Globals.ColorByHEX("181818"),
                    Globals.ColorByHEX("2e0097")*0.5f,
                    Globals.ColorByHEX("8f0051")*0.3f,
                    Globals.ColorByHEX("f10d0b")*0.4f,
                    Globals.ColorByHEX("ff6e00")*0.5f,
                    Globals.ColorByHEX("ffd401")
                });
                fireJet = new FireJet();
                fireJet.LinkFire(fire);
                // Dragon
                Color chrBlowCol = Globals.HEX2Color("00B1A9");
                Color chrHotCol = Globals.HEX2Color("00E5C3");
                Color eyesCol = Globals.HEX2Color("FF6A00");
                Color spellCol = Globals.HEX2Color("7028FF");
                Color umbreCol = Globals.HEX2Color("F9FF6A");
                Color chrBloodCol = chrBlowCol;
                CS csSrc = Globals.cSprites.cs["Dragon1"];
                // Copy of the Dragon1 image with the same size and frame count. Editing it leaves
                // the shared Dragon1 entry unchanged.
                CS csDst = new CS(csSrc.cols, csSrc.rows, csSrc.frames);
                // Copies codes and colours frame by frame, resets every height to −0.3, and copies
                // the pattern from frame 0 only, since it has no frame index.
                for (int frame = 0; frame < csSrc.frames; frame++)
                {
                    csDst.t[frame] = csSrc.t[frame];
                    // The first cell in row-major order with code 35 marks the jet start for that
                    // frame, and stop keeps later matches from overwriting it.
                    bool stop = false;
                    for (int row = 0; row < csSrc.rows; row++)
                    {
                        csDst.patternLineFlags[row] = csSrc.patternLineFlags[row];
                        for (int col = 0; col < csSrc.cols; col++)
                        {
                            csDst.codes[frame, row, col] = csSrc.codes[frame, row, col];
                            if (frame == 0)
                                csDst.pattern[row, col] = csSrc.pattern[row, col];
                            csDst.heights[frame, row, col] = -0.3f;
                            csDst.colors[frame, row, col] = csSrc.colors[frame, row, col];
                            if (!stop && csSrc.codes[frame, row, col] == 35)
                            {
                                stop = true;
                                // Stored one column right and one row down from the matched cell.
                                // If a frame has no such cell its slot stays (0, 0).
                                dragonDXY[frame] = new Vector2Int(col + 1, row + 1);
                            }
                        }
                    }
                }
                // Frame-independent settings are copied across, so the edited image behaves like
                // the source apart from its cells.
                csDst.lightNoSelf = csSrc.lightNoSelf;
                csDst.lightNo = csSrc.lightNo;
                csDst.dark = csSrc.dark;
                csDst.hasLight = csSrc.hasLight;
                csDst.sum_t = csSrc.sum_t;
                csDst.periodicT = csSrc.periodicT;
                // Update colors of the dragon
                for (int frame = 0; frame < csSrc.frames; frame++)
                {
                    for (int row = 0; row < csSrc.rows; row++)
                    {
                        for (int col = 0; col < csSrc.cols; col++)
                        {
                            if (csSrc.codes[frame, row, col] == (int)'c')
                                csDst.colors[frame, row, col] = chrBlowCol;
                            // Cells whose source colour is FF4700 and are not 'c' get the blood
                            // colour at full strength when their code is '=', and at 40 %
                            // otherwise.
                            if (csSrc.codes[frame, row, col] != (int)'c' && csSrc.codes[frame, row, col] == (int)'=' &&
                                ColorApproximately(csSrc.colors[frame, row, col], Globals.HEX2Color("FF4700")))
                                csDst.colors[frame, row, col] = chrBloodCol;
                            if (csSrc.codes[frame, row, col] != (int)'c' && csSrc.codes[frame, row, col] != (int)'=' &&
                                ColorApproximately(csSrc.colors[frame, row, col], Globals.HEX2Color("FF4700")))
                                csDst.colors[frame, row, col] = chrBloodCol * 0.4f;
                            if (ColorApproximately(csSrc.colors[frame, row, col], Globals.HEX2Color("FF0727")))
                                csDst.colors[frame, row, col] = eyesCol;
                            if (ColorApproximately(csSrc.colors[frame, row, col], Globals.HEX2Color("FF000C")))
                                csDst.colors[frame, row, col] = eyesCol;
                            if (ColorApproximately(csSrc.colors[frame, row, col], Globals.HEX2Color("FFFFFF")))
                                csDst.colors[frame, row, col] = umbreCol;
                            if (ColorApproximately(csSrc.colors[frame, row, col], Globals.HEX2Color("FF63FF")))
                                csDst.colors[frame, row, col] = umbreCol;
                            if (ColorApproximately(csSrc.colors[frame, row, col], Globals.HEX2Color("FF00FF")))
                                csDst.colors[frame, row, col] = chrHotCol;
                            // Two darker source colours map to 40 % and 20 % of chrHotCol.
                            if (ColorApproximately(csSrc.colors[frame, row, col], Globals.HEX2Color("5E005E")))
                                csDst.colors[frame, row, col] = chrHotCol * 0.4f;
                            if (ColorApproximately(csSrc.colors[frame, row, col], Globals.HEX2Color("2C002C")))
                                csDst.colors[frame, row, col] = chrHotCol * 0.2f;
                        }
                    }
                }

                // Update 99 char according to the distance from the border by the BFS algorithm
                // 99 = 'c'
                for (int frame = 0; frame < csSrc.frames; frame++)
                {
                    // Depth h comes from BreadthFirstSearch with four neighbours. h > 2 becomes
                    // '#' at 1.5 times the colour and height −0.4; h == 2 becomes 'C' at 0.8 and
                    // −0.35; h == 1, or −1 when no other code is reachable, keeps 'c' at 0.4 and
                    // −0.3.
                    for (int row = 0; row < csSrc.rows; row++)
                    {
                        for (int col = 0; col < csSrc.cols; col++)
                        {
                            if (csSrc.codes[frame, row, col] == (int)'c')
                            {
                                // Runs a separate search for every 'c' cell and scales the colour
                                // already written by the recolouring pass.
                                int h = BreadthFirstSearch(frame, row, col, false, csSrc);
                                if (h > 2)
                                {
                                    csDst.codes[frame, row, col] = '#';
                                    csDst.colors[frame, row, col] *= 1.5f;
                                    csDst.heights[frame, row, col] = -0.4f;
                                }
                                else if (h > 1)
                                {
                                    csDst.codes[frame, row, col] = 'C';
                                    csDst.colors[frame, row, col] *= 0.8f;
                                    csDst.heights[frame, row, col] = -0.35f;
                                }
                                else
                                {
                                    csDst.colors[frame, row, col] *= 0.4f;
                                    csDst.heights[frame, row, col] = -0.3f;
                                }
                            }
                        }
                    }
                }

                // Add text and sparkles
                string strA = "_-~";
                string strB = "PEACE";
                int aLen = strA.Length;
                int peaceLen = strB.Length;
                // Counts the strB letters placed in the current row. It is reset at the start of
                // every row, so each row restarts at the first letter.
                int strN = 0;
                for (int frame = 0; frame < csSrc.frames; frame++)
                {
                    // Bounding boxes of the 'z' cells and of the '+' cells in this frame. The
                    // start values are replaced as soon as one matching cell is found.
                    int lx0 = 1000000, lx1 = -1;
                    int ly0 = 1000000, ly1 = -1;
                    int dx0 = 1000000, dx1 = -1;
                    int dy0 = 1000000, dy1 = -1;
                    for (int row = 0; row < csSrc.rows; row++)
                    {
                        for (int col = 0; col < csSrc.cols; col++)
                        {
                            if (csSrc.codes[frame, row, col] == 'z')
                            {
                                if (col < lx0) lx0 = col;
                                if (col > lx1) lx1 = col;
                                if (row < ly0) ly0 = row;
                                if (row > ly1) ly1 = row;
                            }

                            if (csSrc.codes[frame, row, col] == '+')
                            {
                                if (col < dx0) dx0 = col;
                                if (col > dx1) dx1 = col;
                                if (row < dy0) dy0 = row;
                                if (row > dy1) dy1 = row;
                            }
                        }
                    }

                    // Width and height of each box as a fraction of the image, used to scale
                    // Perlin noise coordinates. A box 20 columns wide in a 40-column image gives
                    // 0.5, so noise is sampled at half the column index.
                    float lkx = 1f * (lx1 - lx0 + 1) / csSrc.cols;
                    float dkx = 1f * (dx1 - dx0 + 1) / csSrc.cols;
                    float lky = 1f * (ly1 - ly0 + 1) / csSrc.rows;
                    float dky = 1f * (dy1 - dy0 + 1) / csSrc.rows;

                    for (int row = 0; row < csSrc.rows; row++)
                    {
                        strN = 0;
                        for (int col = 0; col < csSrc.cols; col++)
                        {
                            if (csSrc.codes[frame, row, col] == 'z')
                            {
                                // For 'z' cells, noise below 0.4 gives '+', below 0.6 gives '.',
                                // and above that gives a dim 'W'. The colour is the noise value
                                // times spellCol.
                                float p = Mathf.PerlinNoise(lkx * col, lky * row);
                                csDst.colors[frame, row, col] = spellCol * p;
                                if (p < 0.4f) csDst.codes[frame, row, col] = '+';
                                else if (p < 0.6f) csDst.codes[frame, row, col] = '.';
                                else
                                {
                                    csDst.codes[frame, row, col] = 'W';
                                    csDst.colors[frame, row, col] = spellCol * 0.2f;
                                }
                            }

                            if (csSrc.codes[frame, row, col] == '+')
                            {
                                // '+' cells use the thresholds 0.5 and 0.7 and the characters '*',
                                // '.' and 'W'.
                                float p = Mathf.PerlinNoise(dkx * col, dky * row);
                                csDst.colors[frame, row, col] = spellCol * p;
                                if (p < 0.5f) csDst.codes[frame, row, col] = '*';
                                else if (p < 0.7f) csDst.codes[frame, row, col] = '.';
                                else
                                {
                                    csDst.codes[frame, row, col] = 'W';
                                    csDst.colors[frame, row, col] = spellCol * 0.2f;
                                }
                            }

                            // The last 'z' of a horizontal run becomes '}' and the first becomes
                            // '%'. A run of one cell meets both tests and ends as '%' because that
                            // test comes later.
                            if (col < csSrc.cols - 1 && csSrc.codes[frame, row, col] == 'z' &&
                                csSrc.codes[frame, row, col + 1] != 'z')
                            {
                                csDst.colors[frame, row, col] = spellCol * 1.2f;
                                csDst.codes[frame, row, col] = '}';
                            }

                            if (col > 0 && csSrc.codes[frame, row, col] == 'z' && csSrc.codes[frame, row, col - 1] != 'z')
                            {
                                csDst.colors[frame, row, col] = spellCol * 1.2f;
                                csDst.codes[frame, row, col] = '%';
                            }

                            // Same edge marks for '+' runs. These keep the noise colour written
                            // above.
                            if (col < csSrc.cols - 1 && csSrc.codes[frame, row, col] == '+' &&
                                csSrc.codes[frame, row, col + 1] != '+')
                                csDst.codes[frame, row, col] = '}';
                            if (col > 0 && csSrc.codes[frame, row, col] == '+' && csSrc.codes[frame, row, col - 1] != '+')
                                csDst.codes[frame, row, col] = '%';

                            // In the middle row of the box, each 'z' cell takes a strA character
                            // by its place across the box, floor(3 × (col − lx0) / (lx1 − lx0))
                            // mod 3. With lx0 = 10 and lx1 = 22, column 16 gives 1.5, so index 1,
                            // and column 22 gives 3, so index 0.
                            if (row == (int)(0.5f * ly1 + 0.5f * ly0) && csSrc.codes[frame, row, col] == 'z')
                                csDst.codes[frame, row, col] =
                                    (int)strA[(int)((float)(aLen * (col - lx0)) / (lx1 - lx0)) % aLen];
                            if (row == (int)(0.5f * dy1 + 0.5f * dy0) && csSrc.codes[frame, row, col] == '+')
                                csDst.codes[frame, row, col] =
                                    (int)strA[(int)((float)(aLen * (col - dx0)) / (dx1 - dx0)) % aLen];

                            // Heights are set last so they hold whatever code the cell ended with:
                            // −1 for 'z' and 0 for '+'.
                            if (csSrc.codes[frame, row, col] == 'z')
                                csDst.heights[frame, row, col] = -1f;
                            if (csSrc.codes[frame, row, col] == '+')
                                csDst.heights[frame, row, col] = 0f;
                            if (csSrc.codes[frame, row, col] == 'z')
                            {
                                // 'z' cells of source colour 170000 spell strB across the row.
                                // Their four neighbours become 'X', nearly black and raised to
                                // 0.1, and the interior-only check keeps the neighbour reads
                                // inside the image.
                                if (ColorApproximately(csSrc.colors[frame, row, col], Globals.HEX2Color("170000")))
                                {
                                    csDst.codes[frame, row, col] = strB[(strN++) % peaceLen];
                                    csDst.colors[frame, row, col] = spellCol * 1.7f;
                                }
                                else if (row > 0 && col > 0 && row < csSrc.rows - 1 && col < csSrc.cols - 1 &&
                                         (ColorApproximately(csSrc.colors[frame, row, col + 1],
                                             Globals.HEX2Color("170000")) ||
                                          ColorApproximately(csSrc.colors[frame, row, col - 1],
                                              Globals.HEX2Color("170000")) ||
                                          ColorApproximately(csSrc.colors[frame, row + 1, col],
                                              Globals.HEX2Color("170000")) ||
                                          ColorApproximately(csSrc.colors[frame, row - 1, col],
                                              Globals.HEX2Color("170000"))))
                                {
                                    csDst.codes[frame, row, col] = 'X';
                                    csDst.colors[frame, row, col] = spellCol * 0.0001f;
                                    csDst.heights[frame, row, col] = 0.1f;
                                }
                            }

                            // A white source cell gets height −0.5, overriding any height set for
                            // it above.
                            if (csSrc.colors[frame, row, col] == Color.white) csDst.heights[frame, row, col] = -0.5f;
                        }
                    }
                }

                // The dragon starts at (20, 40), the same resting point that DrawHiRes restores
                // every frame.
                dragonSprite = new Sprite(csDst, 20f, 40f, 0f);
                dragonX = 20f;
                dragonY = 40f;
                break;
            // Bars
            case 8:
                // The bars scene (ID 8) uses its own background effect arguments and three colours
                // shared with DrawBars.
                backEffect = new BackEffect(4, "!:!:!:*+k&@S");
                Color barsCharColor = Globals.HEX2Color("0f0094");
                barsRoadColor = Globals.HEX2Color("451311") * 0.5f;
                barsFireColor = Globals.HEX2Color("05FFFF");
                // Black fire
                fire = new Fire(96, 30, 0f, 29f, 5f, false, 1);
                fire.burnCount = 8f;
                fire.perlinScale = 0.2f;
                fire.speed = 9f;
                fire.speedX = -30f;
                fire.fadeSpeed = 5f;
                fire.SetColors(new Color[]
                {
                    Globals.ColorByHEX("181818"),
                    Globals.ColorByHEX("97002e")*0.5f,
                    Globals.ColorByHEX("51008f")*0.3f,
                    Globals.ColorByHEX("0b0df1")*0.4f,
                    Globals.ColorByHEX("006eff")*0.5f,
                    Globals.ColorByHEX("01d4ff")
                });
                // Bars
                CS csSrcBars = Globals.cSprites.cs["Bars1"];
                CS csDstBars = new CS(csSrcBars.cols, csSrcBars.rows, csSrcBars.frames);
                for (int frame = 0; frame < csSrcBars.frames; frame++)
                {
                    csDstBars.t[frame] = csSrcBars.t[frame];
                    bool stop = false;
                    for (int row = 0; row < csSrcBars.rows; row++)
                    {
                        csDstBars.patternLineFlags[row] = csSrcBars.patternLineFlags[row];
                        for (int col = 0; col < csSrcBars.cols; col++)
                        {
                            csDstBars.codes[frame, row, col] = csSrcBars.codes[frame, row, col];
                            if (frame == 0)
                                csDstBars.pattern[row, col] = csSrcBars.pattern[row, col];
                            csDstBars.heights[frame, row, col] = -0.3f;
                            csDstBars.colors[frame, row, col] = csSrcBars.colors[frame, row, col];
                            if (!stop && csSrcBars.codes[frame, row, col] == 41)
                            {
                                stop = true;
                                barsDXY[frame] = new Vector2Int(col + 2, row + 0);
                            }
                        }
                    }
                }
                csDstBars.lightNoSelf = csSrcBars.lightNoSelf;
                csDstBars.lightNo = csSrcBars.lightNo;
                csDstBars.dark = csSrcBars.dark;
                csDstBars.hasLight = csSrcBars.hasLight;
                csDstBars.sum_t = csSrcBars.sum_t;
                csDstBars.periodicT = csSrcBars.periodicT;
                // Update + chars of the bars
                for (int frame = 0; frame < csSrcBars.frames; frame++)
                {
                    for (int row = 0; row < csSrcBars.rows; row++)
                    {
                        for (int col = 0; col < csSrcBars.cols; col++)
                        {
                            if (csSrcBars.codes[frame, row, col] == '+')
                            {
                                int h = BreadthFirstSearch(frame, row, col, true, csSrcBars);
                                if (h > 2)
                                {
                                    csDstBars.codes[frame, row, col] = '#';
                                    csDstBars.colors[frame, row, col] = Globals.HEX2Color("3008FF");
                                    csDstBars.heights[frame, row, col] = -0.4f;
                                }
                                else if (h > 1)
                                {
                                    csDstBars.codes[frame, row, col] = 'w';
                                    csDstBars.colors[frame, row, col] = barsCharColor * 1f;
                                    csDstBars.heights[frame, row, col] = -0.35f;
                                }
                                else
                                {
                                    csDstBars.colors[frame, row, col] = barsCharColor * 0.5f;
                                    csDstBars.heights[frame, row, col] = -0.3f;
                                }
                            }
                        }
                    }
                }
                // The bars image is kept in dragonSprite, so DrawBars, BarsFire and the beam code
                // read dragonSprite as the bars.
                dragonSprite = new Sprite(csDstBars, 5f, 13f, 0f);
                // Current time
                barsTime = Globals.frameStartTime;
                // Heroes
                hero1Sprite = new Sprite(Globals.cSprites.cs["HeroIdle2_1"], dragonSprite.x + hero1Col, 15f, 0f);
                hero2Sprite = new Sprite(Globals.cSprites.cs["HeroWithSword"], dragonSprite.x + hero2Col, 15f, 0f);
                break;
            // Column
            case 9:
                // Column scene (ID 9): same sandbox layout as the harpy scene.
                backEffect = new BackEffect(3, "!:!:!:*+k&@S");
                sand = new Sandbox(100, 32, -2f, 30f, 0f, false, 1, 0.5f,
                    "####################################################################################################\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "####################################################################################################");
                sand.SetAnchor(50f, 32f, 2.3f);
                // 3d sprites
                Sprite3D temp3d = new Sprite3D(48f, 25f, 10f);
                temp3d.lightMode = 1;
                temp3d.pointColor = Globals.HEX2Color("ff8800");
                temp3d.havePointLight = true;
                temp3d.pointLightPos = new Vector3(-5f, 5f, 30f);
                temp3d.minColorK = 0.4f;
                temp3d.lightFlag = true;
                temp3d.lightVector = new Vector3(5f, -5f, 0f);
                temp3d.GenerateColumn(10, 5.4f, 1f, Globals.HEX2Color("584936") * 0.7f,
                    new[] { "[xxx][xxx][xxx]", "x][xx][x][xx][x", "xx][xxx][xx][xx" }, "Effulgence",
                    Globals.HEX2Color("0088FF"), 4, 0.9f, false, 0.02f);
                temp3d.zShadeFlag = true;
                temp3d.zShadeFactor = 3f;
                temp3d.zCut = 0f;
                column3D_1.Add(temp3d);
                // 
                temp3d = new Sprite3D(48f, 19.5f, 10f);
                temp3d.lightMode = 1;
                temp3d.havePointLight = false;
                temp3d.lightFlag = true;
                temp3d.lightVector = new Vector3(5f, -5f, 0f);
                temp3d.GenerateColumn(1, 5.2f, 1f, Globals.HEX2Color("660022"), new[] { ":=-=:" }, "", Globals.HEX2Color("0088FF"), 4, 0.9f, false, 0f);
                temp3d.zShadeFlag = true;
                temp3d.zShadeFactor = 3f;
                temp3d.zCut = 0f;
                column3D_1.Add(temp3d);
                //
                temp3d = new Sprite3D(48f, 14f, 10f);
                temp3d.lightMode = 1;
                temp3d.pointColor = Globals.HEX2Color("ff8800");
                temp3d.havePointLight = true;
                temp3d.pointLightPos = new Vector3(-5f, 5f, 30f);
                temp3d.minColorK = 0.4f;
                temp3d.lightFlag = true;
                temp3d.lightVector = new Vector3(5f, -5f, 0f);
                temp3d.GenerateColumn(10, 6f, 1f, Globals.HEX2Color("584936"), new[] { "[xxx][xxx][xxx]", "x][xx][x][xx][x", "xx][xxx][xx][xx" }, "Effulgence", Globals.HEX2Color("0088FF"), 4, 1.1f, false, 0f);
                temp3d.zShadeFlag = true;
                temp3d.zShadeFactor = 3f;
                temp3d.zCut = 0f;
                column3D_1.Add(temp3d);
                temp3d = new Sprite3D(48f, 8.5f, 10f);
                temp3d.lightMode = 1;
                temp3d.havePointLight = false;
                temp3d.lightFlag = true;
                temp3d.lightVector = new Vector3(5f, -5f, 0f);
                temp3d.GenerateColumn(1, 4.8f, 1f, Globals.HEX2Color("660022"), new[] { ":=-=:" }, "", Globals.HEX2Color("0088FF"), 4, 0.9f, false, 0f);
                temp3d.zShadeFlag = true;
                temp3d.zShadeFactor = 3f;
                temp3d.zCut = 0f;
                column3D_1.Add(temp3d);
                temp3d = new Sprite3D(48f, 3f, 10f);
                temp3d.lightMode = 1;
                temp3d.pointColor = Globals.HEX2Color("ff8800");
                temp3d.havePointLight = true;
                temp3d.pointLightPos = new Vector3(-5f, 5f, 30f);
                temp3d.minColorK = 0.4f;
                temp3d.lightFlag = true;
                temp3d.lightVector = new Vector3(5f, -5f, 0f);
                // Bottom segment with brighter colour, upper-case pattern and a different final
                // argument.
                temp3d.GenerateColumn(10, 5f, 1f, Globals.HEX2Color("584936") * 1.3f, new[] { "[XXX][XXX][XXX]", "X][XX][X][XX][X", "XX][XXX][XX][XX" }, "Effulgence", Globals.HEX2Color("0088FF"), 4, 1.2f, false, -0.04f);
                temp3d.zShadeFlag = true;
                temp3d.zShadeFactor = 3f;
                temp3d.zCut = 0f;
                column3D_1.Add(temp3d);
                break;
            // Hair boss
            case 10:
                // Hair boss scene (ID 10): same sandbox layout plus two block rectangles.
                backEffect = new BackEffect(3, "!:!:!:*+k&@S");
                sand = new Sandbox(100, 32, -2f, 30f, 0f, false, 1, 0.5f,
                    "####################################################################################################\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "##                                                                                                ##\n" +
                    "####################################################################################################");
                sand.SetAnchor(50f, 32f, 2.3f);
                // Two block rectangles inside the sandbox. Their arguments are passed straight to
                // AddBlockRect.
                sand.AddBlockRect(4, 2, 14, 1);
                sand.AddBlockRect(4, 1, 29, 1);
                // Objects
                // beri
                hairSprite = new Sprite(Globals.cSprites.cs["HairBoss1"], 0f, 0f, -2f);
                // Seven beard strands. Their start positions are replaced every frame by SetPos in
                // DrawHairBoss.
                beard.Add(
                    new Hair(110f, 14f, 0f, -90f, 1.2f, ":LONG*beard", Globals.COLOR_CREY_7, 3.3f, 35f));
                beard.Add(new Hair(112f, 13.5f, 0f, -90f, 1.2f, ":LONG*beard",
                    Globals.COLOR_CREY_F, 3.3f, 33f));
                beard.Add(new Hair(114f, 13.2f, 0f, -90f, 1.2f, ":LONG*beard",
                    Globals.COLOR_CREY_2, 3.3f, 27f));
                beard.Add(new Hair(116f, 12f, 0f, -90f, 1.2f, ":LONG*beard",
                    Globals.COLOR_CREY_F, 3.3f, 30f));
                beard.Add(new Hair(118f, 13.2f, 0f, -90f, 1.2f, ":LONG*beard",
                    Globals.COLOR_CREY_2, 3.3f, 22f));
                beard.Add(new Hair(120f, 13.5f, 0f, -90f, 1.2f, ":LONG*beard",
                    Globals.COLOR_CREY_F, 3.3f, 26f));
                beard.Add(new Hair(122f, 14f, 0f, -90f, 1.2f, ":LONG*beard",
                    Globals.COLOR_CREY_8, 3.3f, 31f));
                // Sideways pull runs symmetrically from 20 down to −20 with 0 on the middle
                // strand.
                beard[0].gravityStrengthH = 20f;
                beard[1].gravityStrengthH = 15f;
                beard[2].gravityStrengthH = 10f;
                beard[3].gravityStrengthH = 0f;
                beard[4].gravityStrengthH = -10f;
                beard[5].gravityStrengthH = -15f;
                beard[6].gravityStrengthH = -20f;
                beardSprite = new Sprite(Globals.cSprites.cs["BeardBoss1"], 0f, 0f, -2f);
                // hat
                hat3d = new Sprite3D(68f, 32f, 0f);
                hat3d.rotFlag = true;
                hat3d.dRotVector = new Vector3(0f, -26f, 0f);
                hat3d.lightVector = new Vector3(-2f, -2f, -8f);
                hat3d.pointLightPos = new Vector3(40f, 20f, -8f);
                hat3d.lightMode = 1;
                hat3d.havePointLight = true;
                hat3d.pointColor = new Color(1f, 0.7f, 0f);
                hat3d.minColorK = 0.4f;
                hat3d.GenerateTree(8, 0.5f, 7f, "!.*..*.!", "=", Globals.HEX2Color("030f41") * 4f,
                    new int[] { 8 }, 5f, 7, 2f, false, new float[] { 0.4f, 0.7f, 0.4f, 0.7f, 1f }, 2, 2.1f, false);
                // Rest positions of the beard and hair groups. The slide-in offsets and the sway
                // are added to them.
                beardX = 65f;
                beardY = 17f;
                hairsX = 25f;
                hairsY = 15f;
                // Strings
                labelColor = Globals.HEX2Color("030f41") * 4f;
                txtColor = Globals.HEX2Color("aa8866");
                frmColor = Globals.HEX2Color("221911");
                // Eight bubbles, index-aligned with the ShowBubble calls in OnEnterScreen. Most
                // follow hairSprite or beardSprite, one sits at a fixed point, and their text
                // comes from the keys "msShow1" to "msShow8".
                tBubbles.Add(new TextBubble("msShow1", hairSprite, -7f, 1f, txtColor, frmColor, 27, false, true, true, false));
                tBubbles.Add(new TextBubble("msShow2", beardSprite, 0f, 2f, txtColor, frmColor, 27, true, true, true, false));
                tBubbles.Add(new TextBubble("msShow3", beardSprite, 0f, 2f, txtColor, frmColor, 27, true, true, true, false));
                tBubbles.Add(new TextBubble("msShow4", hairSprite, -7f, 1f, txtColor, frmColor, 27, false, true, true, false));
                tBubbles.Add(new TextBubble("msShow5", beardSprite, 0f, 2f, txtColor, frmColor, 27, true, true, true, false));
                tBubbles.Add(new TextBubble("msShow6", beardSprite, 0f, 2f, txtColor, frmColor, 27, true, true, true, false));
                tBubbles.Add(new TextBubble("msShow7", 29f, 6f, 2f, txtColor, frmColor, 25, false, true, true, false));
                tBubbles.Add(new TextBubble("msShow8", beardSprite, 0f, 2f, txtColor, frmColor, 36, true, true, true, false));
                // Every bubble starts hidden. bubbleTimes must be the same length as tBubbles
                // because DrawHairBoss indexes both with one counter.
                for (var i = 0; i < tBubbles.Count; i++) bubbleTimes.Add(-1f);
                for (var i = 0; i < tBubbles.Count; i++) tBubbles[i].appearFrame = true;
                break;
        }
    }

    // H A R P Y
    public void MakeShot(Sprite sprite)
    {
        // Called when the gun reaches frame 4. It records the shot time for the beam in DrawHarpy,
        // makes the harpy blink for 0.3 seconds and, 0.299 s later, turns it into sand through
        // MakeSandAfterShot. The delayed method is named as a string, so renaming it requires
        // changing the string too.
        shotTime = Globals.frameStartTime;
        harpySprite.SetBlink(Color.white, 0.3f);
        Globals.CreateDelayCall(this, "MakeSandAfterShot", 0.299f);
        // Stops the coin flow until MakeAppearAfterShot sets the flag again.
        blowFlag = false;
        for (var i = 0; i < bubbleSprites.Count; i++) bubbleSprites[i].Hide();
        // bubbleID is −1 on the first shot, so nothing shows then. Later shots show the bubble at
        // the current index and step past it, so each shot cycle uses two bubbles, one here and
        // one 1.6 s after the harpy reappears.
        if (bubbleID >= 0 && bubbleID < bubbleSprites.Count) bubbleSprites[bubbleID++].Show();
    }

    public void MakeSandAfterShot()
    {
        // Breaks the harpy's current frame into sand at the same grid conversion used for the
        // platforms. The harpy is hidden right after, and it returns two seconds later.
        sand.AddSprite(harpySprite, Mathf.RoundToInt(harpySprite.y) + 1, Mathf.RoundToInt(harpySprite.x) + 2, harpySprite.curFrame, Globals.frameStartTime, 0.2f, 0.03f);
        harpySprite.Hide();
        Globals.CreateDelayCall(this, "MakeAppearAfterShot", 2f);
    }

    public void MakeAppearAfterShot()
    {
        harpySprite.Show();
        // Plays the appear effect over five seconds with the two vectors given.
        harpySprite.SetAppear(Globals.frameStartTime, 5f, new Vector3(30f, 7f, -1f), new Vector3(0.2f, 0.7f, 5f));
        blowFlag = true;
        for (var i = 0; i < bubbleSprites.Count; i++) bubbleSprites[i].Hide();
        // Moves from −1 to 0 on the first reappearance. The next bubble's Show is scheduled by
        // name 1.6 s later, and the index is advanced now.
        if (bubbleID < 0) bubbleID++;
        if (bubbleID < bubbleSprites.Count) Globals.CreateDelayCall(bubbleSprites[bubbleID++], "Show", 1.6f);
    }

    // P R I N T E R
    public void PosPrintPin(float x, int h)
    {
        // Shows pin h at x + 10 and fixed y 10, and puts the top part one cell left of it. An h
        // outside 0..6 hides the old pin and returns without showing a new one. PosPrintPin(9, 3)
        // shows pin 3 at x 19 with the top part at 18.
        if (pinSprite != null) pinSprite.Hide();
        int id = h;
        if (id < 0 || id >= printerSprites.Count) return;
        pinSprite = printerSprites[id];
        pinSprite.Show();
        pinSprite.x = x + 10f;
        pinSprite.y = 10f;
        upThnigSprite.x = pinSprite.x - 1f;
    }

    public void AddSandToPrinter()
    {
        // Drops three grains into column 1, rows 2 to 4, each of a kind picked at random. Each of
        // the six cases adds one grain with its own code and colour, and a value outside 0..5 adds
        // nothing for that row.
        for (var i = 0; i < 3; i++)
            switch (Globals.Range(0, 6))
            {
                case 0:
                    sand1.AddSand(1, 2 + i, Globals.frameStartTime, 79, Globals.HEX2Color("0088FF"));
                    break;
                case 1:
                    sand1.AddSand(1, 2 + i, Globals.frameStartTime, 40, Globals.HEX2Color("FF3300"));
                    break;
                case 2:
                    sand1.AddSand(1, 2 + i, Globals.frameStartTime, 41, Globals.HEX2Color("FF3300"));
                    break;
                case 3:
                    sand1.AddSand(1, 2 + i, Globals.frameStartTime, 58, Globals.HEX2Color("ff8800"));
                    break;
                case 4:
                    sand1.AddSand(1, 2 + i, Globals.frameStartTime, 61, Globals.HEX2Color("666666"));
                    break;
                case 5:
                    sand1.AddSand(1, 2 + i, Globals.frameStartTime, 47, Globals.HEX2Color("333333"));
                    break;
            }
    }

    public void AddAllSandToPrinter()
    {
        // Schedules ten AddSandToPrinter calls 0.15 s apart, from 0 to 1.35 s, and StartPrint at
        // 2.5 s. The panel counts drop immediately, before any sand falls. Each call costs 10, 10,
        // 25 and 17, the recipe amounts shown in DrawPrint.
        for (var i = 0; i < 10; i++) Globals.CreateDelayCall(this, "AddSandToPrinter", 0.15f * i);
        Globals.CreateDelayCall(this, "StartPrint", 2.5f);
        countMetal -= 10;
        countAtomic -= 10;
        countPsi -= 25;
        countCircuits -= 17;
    }

    public void StartPrint()
    {
        // Opens a new empty sprite the size of printerOriginCS and resets the copy cursor.
        // printingDX is 18 minus half the column count, where the halving is an integer division
        // before the conversion, so 15 columns give 18 − 7 = 11.
        printingFlag = true;
        printingTime = Globals.frameStartTime;
        printingDX = 18f - printerOriginCS.cols / 2;
        printingDY = 2f + printerOriginCS.rows;
        // The new sprite is appended at printingID, so this counter and printedSprites.Count − 1
        // stay equal as long as only StartPrint adds sprites.
        printingID++;
        // The cursor starts at the last row and last column. DrawPrint decrements it before each
        // copy.
        printingCol = printerOriginCS.cols - 1;
        printingRow = printerOriginCS.rows - 1;

        CS csDst = new CS(printerOriginCS.cols, printerOriginCS.rows, 1);
        
        Sprite sprite = new Sprite(csDst, printingDX, printingDY, -0.07f);
        // Copies the periodic angle settings of the PrinterPin1 image so the growing print sways
        // with the same settings as the pins. The pivot sits at half the width and two rows above
        // the height.
        sprite.periodicT.periodicAngleFlag = true;
        sprite.periodicT.rax = Globals.cSprites.cs["PrinterPin1"].periodicT.rax;
        sprite.periodicT.aax = Globals.cSprites.cs["PrinterPin1"].periodicT.aax;
        sprite.periodicT.pax = Globals.cSprites.cs["PrinterPin1"].periodicT.pax;
        sprite.periodicT.ray = Globals.cSprites.cs["PrinterPin1"].periodicT.ray;
        sprite.periodicT.aay = Globals.cSprites.cs["PrinterPin1"].periodicT.aay;
        sprite.periodicT.pay = Globals.cSprites.cs["PrinterPin1"].periodicT.pay;
        sprite.periodicT.raz = Globals.cSprites.cs["PrinterPin1"].periodicT.raz;
        sprite.periodicT.aaz = Globals.cSprites.cs["PrinterPin1"].periodicT.aaz;
        sprite.periodicT.paz = Globals.cSprites.cs["PrinterPin1"].periodicT.paz;
        sprite.periodicT.cx = printerOriginCS.cols / 2f;
        sprite.periodicT.cy = printerOriginCS.rows + 2f;
        sprite.periodicT.cz = 2f;
        sprite.fadeColor = Color.red;
        sprite.appearing = true;
        sprite.appearTime = Globals.frameStartTime;
        sprite.appearVel = 1f;
        // Every cell starts invisible with an appear time ten seconds ahead. DrawPrint writes each
        // cell's real time when it is printed.
        sprite.appearTimeMatrix = new float[csDst.rows, csDst.cols];
        sprite.appearVisible = new bool[csDst.rows, csDst.cols];
        for (int row = 0; row < csDst.rows; row++)
            for (int col = 0; col < csDst.cols; col++)
            {
                sprite.appearTimeMatrix[row, col] = Globals.frameStartTime + 10f;
                sprite.appearVisible[row, col] = false;
            }
        printedSprites.Add(sprite);

        // Swaps which track part is frozen for the duration of the print. The end of printing in
        // DrawPrint swaps them back.
        trackSprite.freezeFrame = 0;
        trackUpSprite.freezeFrame = -1;
    }

    // P A S M A   R I F T
    public void DrawPlasma(float t)
    {
        // Advances the wheel's plasma beam and draws it, and is called each frame by DrawFire. In
        // idle mode, once plasmaTime has passed, a new shot starts. The wait set here is 0.11 s
        // for shot numbers 0, 2 and 3 modulo 5 and 3 s for 1 and 4, so shots come in bursts of two
        // and three with three-second pauses.
        if (plasmaMode == 0 && t > plasmaTime)
        {
            if (plasmaShotNumber % 5 == 0 || plasmaShotNumber % 5 == 2 || plasmaShotNumber % 5 == 3)
                plasmaTime = t + 0.11f;
            else
                plasmaTime = t + 3f;
            // The shot time feeds the muzzle light in DrawFire, and the mode switch keeps further
            // shots from starting until the beam has faded.
            plasmaFlashTime = t;
            plasmaShotNumber++;
            plasmaMode = 1;
            plasmaCurStep = 0;
            plasmaStepTime = t + plasmaStepDur;
            // Clears all segments so unused ones have w = 0 and are skipped by both loops below.
            for (int i = 0; i < plasmaStepsCount; i++)
            {
                plasmaSteps[i].x = 0f;
                plasmaSteps[i].y = 0f;
                plasmaSteps[i].z = 0f;
                plasmaSteps[i].w = 0f;
            }

            // The first segment starts at the wheel's trace point at depth −4.
            plasmaSteps[0].x = traceShotPos.x;
            plasmaSteps[0].y = traceShotPos.y;
            plasmaSteps[0].z = -4f;
            plasmaSteps[0].w = t;
            // The wheel shows its shot image for 0.1 s, and the switch back happens at the end of
            // this method.
            wheelSprite.ChangeCS(Globals.cSprites.cs["WheelShot1"]);
            plasmaOtdachaTime = t + 0.1f;
        }

        if (plasmaMode == 1)
        {
            // Overwritten for every drawn segment.
            Color col = Color.white;
            // At most one growth step per step duration, so the beam grows one segment every
            // 0.01666 s.
            if (t > plasmaStepTime)
            {
                bool plasmaFlag = false;
                plasmaStepTime = t + plasmaStepDur;
                // Adds a segment plasmaLen cells left of the previous one until all 13 exist, so
                // the beam reaches about 96 cells left of the origin after about 0.2 s.
                if (plasmaCurStep < plasmaStepsCount - 1)
                {
                    plasmaCurStep++;
                    plasmaSteps[plasmaCurStep].x = plasmaSteps[plasmaCurStep - 1].x - plasmaLen;
                    plasmaSteps[plasmaCurStep].y = plasmaSteps[plasmaCurStep - 1].y;
                    plasmaSteps[plasmaCurStep].z = -4f;
                    plasmaSteps[plasmaCurStep].w = t;
                    // Leaves fire dots along both rows of the previous segment, 16 per step, with
                    // values between 0.5 and 0.9, so the fire keeps burning where the beam passed.
                    for (int i = 0; i < plasmaLen; i++)
                    {
                        fire.dots.Add(new Vector2(plasmaSteps[plasmaCurStep - 1].x - i,
                            plasmaSteps[plasmaCurStep - 1].y));
                        fire.dots.Add(new Vector2(plasmaSteps[plasmaCurStep - 1].x - i,
                            plasmaSteps[plasmaCurStep - 1].y - 1f));
                        fire.dotValues.Add(Globals.Range(0.5f, 0.7f));
                        fire.dotValues.Add(Globals.Range(0.7f, 0.9f));
                    }
                }

                // The beam stays active while any segment is younger than the full ramp, six steps
                // or about 0.1 s. Unused segments with w = 0 are too old to count.
                for (int i = 0; i < plasmaStepsCount; i++)
                    if (t - plasmaSteps[i].w < plasmaColors.Count * plasmaStepDur)
                        plasmaFlag = true;
                // Once every segment has aged out the mode returns to 0, and the next shot may
                // start on a later frame once plasmaTime has passed.
                if (!plasmaFlag) plasmaMode = 0;
            }

            if (plasmaMode == 1)
            {
                // w > 0.1 skips unused segments, and the age test keeps the colour index below the
                // ramp length.
                for (int i = 0; i < plasmaStepsCount; i++)
                    if (plasmaSteps[i].w > 0.1f && t - plasmaSteps[i].w < plasmaColors.Count * plasmaStepDur)
                    {
                        // The colour index is the age in whole steps. A segment 0.04 s old gives
                        // 0.04 / 0.01666 = 2.4, so colour 2.
                        col = plasmaColors[Mathf.FloorToInt((t - plasmaSteps[i].w) / plasmaStepDur)];
                        // Each segment is drawn as two rows of plasmaLen '#' characters, extending
                        // left from its x.
                        for (int j = 0; j < plasmaLen; j++)
                        {
                            Globals.RenderChr('#', plasmaSteps[i].x - j, plasmaSteps[i].y, plasmaSteps[i].z, col);
                            Globals.RenderChr('#', plasmaSteps[i].x - j, plasmaSteps[i].y - 1f, plasmaSteps[i].z, col);
                        }
                    }
            }

            // Puts the normal wheel image back once 0.1 s have passed since the shot, and only
            // once, because the time is reset to −1.
            if (plasmaOtdachaTime > 0f && t > plasmaOtdachaTime)
            {
                plasmaOtdachaTime = -1f;
                wheelSprite.ChangeCS(Globals.cSprites.cs["Wheel1"]);
            }
        }
    }

    // F O R E S T
    public void HeroStuk(Sprite sprite)
    {
        // Hero frame callback. The time starts the tall tree's shake and the rising "-10" label in
        // DrawXMas. hpTree drops by 10, so it goes from 1000 to 0 after 100 hits.
        stukTime = Globals.frameStartTime;
        stukKolbas = true;
        hpTree -= 10;
        Globals.sounds.Play("counter");
    }

    // H E A D   S H O T
    public void KillCalmar()
    {
        // Hands the model to the sandbox with the same six pose values DrawCalmar passed to Update
        // last, so the particles start from the drawn pose. The flag stops DrawCalmar from
        // updating the model.
        sand.AddSprite3D(calmar3d, 0, 3, Globals.frameStartTime, cal_ax, cal_ay, cal_az, cal_dx, cal_dy, cal_dz, 0.3f);
        calmarKilled = true;
    }

    public void StartCalmarTransition()
    {
        // Plays the flat transition added in InitShowOff over two seconds from now.
        calmar3d.StartTransition(Globals.frameStartTime, 2f);
    }

    // D O D E K A
    public void StartPolyTransition()
    {
        // Plays the sphere transition over two seconds.
        poly3d.StartTransition(Globals.frameStartTime, 2f);
    }

    public void KillPoly()
    {
        // Same handover as KillCalmar, using poly3d.
        sand.AddSprite3D(poly3d, 0, 3, Globals.frameStartTime, cal_ax, cal_ay, cal_az, cal_dx, cal_dy, cal_dz, 0.3f);
        polyKilled = true;
    }

    // C O L U M N
    public void KillColumn()
    {
        // Turns all five segments into sand. Each rotation is rebuilt with the DrawColumn formula
        // at Globals.frameStartTime so the particles start from the drawn pose.
        Quaternion quat;
        // Spin speed per segment, indexed by segment number. DrawColumn uses the same five values,
        // and a sixth segment would read past this array.
        float[] tMults = { 6f, 10f, 10f, 10f, 8f };
        for (int i = 0; i < column3D_1.Count; i++)
        {
            quat =
                Quaternion.Euler(Mathf.Sin(Globals.frameStartTime * (1f + 0.3f * i)) * 10f,
                    (Globals.frameStartTime) * tMults[i] * 2.5f, 0f);
            sand.AddSprite3D(column3D_1[i], 0, 3, Globals.frameStartTime, 0f, 0f, 0f, 0f, 0f, 0f, 0.3f, 0f, quat);
        }

        columnKilled = true;
    }

    // Back Draw Functions
    public void DrawHiRes(float t, float dt)
    {
        // Draws the dragon scene back to front, one render layer per part: background lines, three
        // ribbon layers, the dragon, the sandbox, the fire, the jet and the labels.
        Globals.RenderNextLayer();

        // Eight characters used for the vertical streak that each travelling dot of the background
        // lines draws.
        string driftStr2 = "*++++:::";
        int driftStrLen = driftStr2.Length;

        // Sends dots along a segment. The dot count is round(1 + 0.35 × rhoTXT2 of the endpoints),
        // so a value of 40 gives 15 dots. Dot j sits at fraction (0.004 t + j / count) mod 1 of
        // the way, which spaces the dots evenly and moves them slowly, and each dot is drawn as
        // eight characters above each other that get fainter upward.
        void draw_line(float x1, float y1, float x2, float y2)
        {
            int stepsDots = Mathf.RoundToInt(1f + Globals.rhoTXT2(x1, y1, x2, y2) * 0.35f);
            for (int j = 0; j < stepsDots; j++)
            {
                float tt = (t * 0.004f + 1f * j / stepsDots) % 1f;
                for (int i = 0; i < 8; i++)
                {
                    Globals.RenderChr(driftStr2[i % driftStrLen], x1 * (1 - tt) + x2 * tt, y1 * (1 - tt) + y2 * tt + i,
                        4f, 0.3f * Color.blue * (7.3f - i) / 8f);
                }
            }
        }

        // Triangle wave with the same period, zeros and peaks as sin. At 0 it gives 0, at π/2 it
        // gives 1, at π it gives 0 and at 3π/2 it gives −1, because the phase is shifted by 0.75
        // before the fractional part is taken.
        float tri_sin(float t1)
        {
            float driftTTT = t1 / Mathf.PI / 2 + 0.75f;
            driftTTT -= Mathf.Floor(driftTTT);
            return 4f * Mathf.Abs(driftTTT - 0.5f) - 1f;
        }

        // Draws every consecutive pair of points of every background line.
        for (int i = 0; i < backLines.Count; i++)
            for (int j = 0; j < backLines[i].Count - 1; j++)
            {
                draw_line(backLines[i][j].x, backLines[i][j].y, backLines[i][j + 1].x, backLines[i][j + 1].y);
            }

        Globals.RenderNextLayer();

        // Row counter shared by all ribbon layers. Row k sits at y 7 − k plus the wave.
        int count = 0;
        // Three layers with 3, 4 and 5 rows. The decrement after each layer makes the next layer
        // start on the previous layer's last y, so rows sit at 7..5, 5..2 and 2..−2.
        for (int j = 0; j < 3; j++)
        {
            for (int i = 0; i < 3 + j; i++)
            {
                for (int k = 0 + 0; k < 96; k++)
                {
                    float x0 = k;
                    // Each row is a triangle wave across x whose amplitude grows with the layer,
                    // 0.5, 0.8 and 1.1.
                    float y0 = 7f - count + tri_sin((0.5f - j * 0.05f + i * 0.005f) * k + 0.1f * i + j) *
                        (0.5f + j * 0.3f);
                    Color col = Color.blue;
                    // Base brightness 0.1, 0.15 and 0.3 for layers 0, 1 and 2. A second,
                    // time-shifted wave above 0.8 makes sparkles four times brighter.
                    col *= (1f + j * j * 0.5f) * 0.1f;
                    if (tri_sin((0.5f - j * 0.2f + i * 0.005f) * k + 0.1f * i + j + 0.5f * t * (1f + i * 0.3f)) > 0.8f)
                        col *= 4f;
                    // Scrolling by roadDX divided by 3, 2 and 1 per layer, wrapped into the
                    // 96-cell width. Values between −1 and 0 are left as they are.
                    x0 -= roadDX / (3 - j);
                    x0 %= 96;
                    if (x0 < -1f) x0 += 96f;
                    // The character is picked by a fixed formula from row, layer and column modulo
                    // 10, so the pattern stays put while the positions scroll.
                    Globals.RenderChr(driftStr[(i * j * 777 + k * 7 + i * 77) % 10], x0, y0, 40f, col);
                }

                count++;
            }

            count--;

            Globals.RenderNextLayer(true);
            // Passes 0.1 after the first layer and 1.0 after the others.
            Globals.RenderSetLight(Globals.lightR, Globals.lightG, Globals.lightB, j == 0 ? 0.1f : 1.0f);
        }

        // Restores the resting x every frame, so the lunge offset below never accumulates.
        dragonX = 20f;
        // Vertical bob of ±3.4 around y 40.
        dragonY = 40f + 3.4f * Mathf.Sin(t * 0.9f);
        if (dragonFireFlag)
        {
            // The lunge lasts 1 / 0.3, about 3.33 seconds, and clears its own flag when done.
            float tt = (t - dragonFireTime) * 0.3f;
            if (tt >= 1f)
            {
                tt = 1f;
                dragonFireFlag = false;
            }

            // ease out quad
            tt = 1f - (1f - tt) * (1f - tt);
            // After the quadratic ease-out, 20 × sin(π·tt) pushes the dragon forward and back to
            // zero by the end. One second in, tt = 0.3 eases to 0.51 and the offset is close to
            // 20.
            float dragonDX = 20f * Mathf.Sin(tt * Mathf.PI);
            dragonX += dragonDX;
            // Moves the jet's start with the dragon each frame. The frame offset is added to x and
            // subtracted from y because rows count downward while y counts upward.
            fireJet.startPoint.x = dragonX + dragonDXY[dragonSprite.curFrame].x;
            fireJet.startPoint.y = dragonY - dragonDXY[dragonSprite.curFrame].y;
        }

        // Position is copied to the sprite only here, after the bob and lunge have been applied.
        dragonSprite.x = dragonX;
        dragonSprite.y = dragonY;
        dragonSprite.Draw(t, null);

        Globals.RenderNextLayer(true);
        // The sandbox is drawn after the dragon so that sand from DragonSand appears in its own
        // layer.
        sand.Draw(t);

        Globals.RenderNextLayer();
        fire.Draw(t, dt);

        Globals.RenderNextLayer();
        fireJet.Draw(t, dt);

        Globals.RenderNextLayer();
        Globals.RenderString("Effulgence RPG", 2f, 2f, -5f, Globals.HEX2Color("bbbbbb"));
        Globals.RenderString("Wishlist & Play Demo on Steam", 2f, 1f, -4f, Globals.HEX2Color("555555"));
    }

    public void DragonFire()
    {
        // Starts the lunge in DrawHiRes and fires the jet with fixed parameters. The start point
        // is set at once from the current frame's mouth offset, and DrawHiRes keeps updating it
        // while the lunge runs.
        dragonFireFlag = true;
        dragonFireTime = Globals.frameStartTime;
        fireJet.Start(40f, 20f, -(270f - 100f), 13f, 58f, 5f, 1f, 1f / 60f, 10, 45f + 10f + 2f, 2f);
        fireJet.startPoint.x = dragonX + dragonDXY[dragonSprite.curFrame].x;
        fireJet.startPoint.y = dragonY - dragonDXY[dragonSprite.curFrame].y;
    }

    public void DragonSand()
    {
        // Breaks the current dragon frame into sand at the usual grid conversion and hides the
        // sprite, which DrawHiRes then still positions but does not show.
        sand.AddSprite(dragonSprite, Mathf.RoundToInt(dragonSprite.y) + 1, Mathf.RoundToInt(dragonSprite.x) + 2,
            dragonSprite.curFrame, Globals.frameStartTime, 0.2f, 0.03f);
        dragonSprite.Hide();
    }

    public void DrawBars(float t, float dt)
    {
        // Draw back effect
        DrawBackEffect(t, dt);

        // Draws the bars scene: background effect, a scrolling road, the bars on their own clock,
        // two heroes riding the surface, the counter, labels, the beam while firing, and the fire.
        Globals.RenderNextLayer();

        // Draw road
        string barsDrift = "ACID-SAND-";
        // Road text. Its length sets both the alternating brightness blocks and the beam colour
        // blocks.
        int barsDriftLen = barsDrift.Length;
        // Road lanes
        for (int j = 0; j < 6; j++)
        {
            // Six lanes at y 0 to 5, scrolling at 60 / (1 + j) cells per second, so from 60 on the
            // nearest lane down to 10.
            float speedK = 60f / (1 + j);
            for (int i = 0; i < 96; i++)
            {
                // Wraps the scrolled x into 0..96, lifting negative results by one width.
                float x0 = (i - speedK * t) % 96;
                if (x0 < 0f) x0 += 96f;
                // Blocks of ten characters alternate between half and full brightness, and every
                // lane is dimmer than the one below it by 1 / (1 + j).
                Globals.RenderChr(barsDrift[i % barsDriftLen], x0, j, 5f,
                    (i / barsDriftLen % 2 == 0 ? 0.5f : 1f) * barsRoadColor / (1f + j));
                // Fire trail along the road
                if (j > 0)
                {
                    // Lanes above the first also scatter a faint copy at y = i mod 30, spreading
                    // the 96 characters over rows 0 to 29.
                    Globals.RenderChr(barsDrift[i % barsDriftLen], x0, i % 30, 5f,
                        (i / barsDriftLen % 2 == 0 ? 0.5f : 1f) * barsFireColor * 0.1f / (1f + j));
                }
            }
        }

        Globals.RenderNextLayer();

        // The bars sprite slows down while firing,
        // so it runs on its own time
        if (dragonFireFlag)
        {
            // The bars animation is timed by barsTime, so slowing it here slows only the bars, not
            // the heroes or the road.
            barsTime += dt * 0.2f;
        }
        else
        {
            barsTime += dt;
        }

        // The bars are drawn at their own clock, which DrawBars advances with dt every frame.
        dragonSprite.Draw(barsTime, null);
        Globals.RenderNextLayer();
        // Positions of heroes
        float dragonY1 = -10f;
        float dragonY2 = -10f;
        // The surface under each hero is the first non-space cell from the top of its column in
        // the current frame.
        CS sprCS = dragonSprite.cs;
        for (int row = 0; row < sprCS.rows; row++)
        {
            // The check dragonY1 < 1 stops the scan at the first hit as long as the result is at
            // least 1. If the column is empty the target stays at −10.
            if (dragonY1 < 1f && sprCS.codes[dragonSprite.curFrame, row, hero1Col] > 32)
            {
                // Surface y is the sprite's top y minus the row, plus 3 for hero 1 and 7 for hero
                // 2 below.
                dragonY1 = dragonSprite.y - row + 3f;
            }

            if (dragonY2 < 1f && sprCS.codes[dragonSprite.curFrame, row, hero2Col] > 32)
            {
                dragonY2 = dragonSprite.y - row + 7f;
            }
        }

        // Igroki
        if (hero1Sprite.y >= dragonY1)
            hero1Sprite.y -= Mathf.Abs(dragonY1 - hero1Sprite.y) * dt;
        else
            hero1Sprite.y += Mathf.Abs(dragonY1 - hero1Sprite.y) * dt;
        // Both heroes move toward their target by the gap times dt, an exponential approach. A gap
        // of 10 at dt 0.016 moves 0.16 in one frame.
        if (hero2Sprite.y >= dragonY2)
            hero2Sprite.y -= Mathf.Abs(dragonY2 - hero2Sprite.y) * dt;
        else
            hero2Sprite.y += Mathf.Abs(dragonY2 - hero2Sprite.y) * dt;
        // The heroes are drawn at real time t, not at the slowed bars clock.
        hero1Sprite.Draw(t, null);
        hero2Sprite.Draw(t, null);
        Globals.RenderNextLayer();

        // Big digits
        if (barsCountingFlag)
        {
            // The shown number grows by 7000 per second and stops at 30000, which it reaches about
            // 4.29 s after BarsStartCount.
            int cnt = (int)((t - barsCountingTime) * 7000f);
            if (cnt > 30000)
            {
                cnt = 30000;
                // Schedules three blinks at 0.1, 0.5 and 0.9 s the first frame the cap is reached;
                // the stop flag keeps later frames from scheduling more.
                if (!barsCountingStopFlag)
                {
                    barsCountingStopFlag = true;
                    Globals.CreateDelayCall(this, "BarsCountBlink", 0.1f);
                    Globals.CreateDelayCall(this, "BarsCountBlink", 0.5f);
                    Globals.CreateDelayCall(this, "BarsCountBlink", 0.9f);
                }
            }

            // Draws the counter at (75, 22) with its remaining arguments passed as they are.
            Globals.bigDigits.Draw(cnt, 75f, 22f, -5f, 1, t, true, true);
        }

        // Labels
        Globals.RenderString("WISHLISTS", 67f, 16f, -4f, Globals.COLOR_CREY_D);
        Globals.RenderString("THANKS FOR THE SUPPORT", 54f, 4f, -4f,
            barsRoadColor * 2f);
        Globals.RenderString("ONWARD", 70f, 2f, -4f, barsRoadColor * 2f);

        // Fire
        string driftStrBl = "CYAN-BEAM-";
        // Beam text, drawn in blocks whose brightness alternates.
        int driftStrBlLen = driftStrBl.Length;
        // While firing, text runs from the beam start to the right edge. Its x wraps inside
        // [start, 96) and moves 30 cells per second.
        if (dragonFireFlag)
        {
            // Fire x y
            float dstartX = barsDXY[dragonSprite.curFrame].x + dragonSprite.x;
            // The beam start is the frame's offset from the bars corner, added to x and subtracted
            // from y.
            float dstartY = dragonSprite.y - barsDXY[dragonSprite.curFrame].y;
            // Width of the wrapping range. When the start is at or past x 96 the loop below runs
            // zero times.
            int Zzz = 96 - (int)dstartX;
            //
            for (int x = (int)dstartX; x < 96; x++)
            {
                float x1 = dstartX + (dstartX + t * 30f + x) % Zzz;
                Globals.RenderChr(driftStrBl[x % driftStrBlLen], x1, dstartY, -4f,
                    barsFireColor * (x / barsDriftLen % 2 == 0 ? 0.5f : 1f));
            }

            // The last start cell is kept for StopBarsFreez, which runs after this flag is
            // cleared.
            barsBeamX = dstartX;
            barsBeamY = dstartY;
        }

        Globals.RenderNextLayer();
        fire.Draw(t, dt);
    }

    public void BarsFire()
    {
        // Starts a one-second beam. The bars blink in the beam colour, their clock slows to a
        // fifth in DrawBars, and StopBarsFreez, named by string, ends it.
        dragonFireFlag = true;
        dragonFireTime = Globals.frameStartTime;
        dragonSprite.SetBlink(barsFireColor, 1f);
        Globals.CreateDelayCall(this, "StopBarsFreez", 1f);
    }

    public void StopBarsFreez()
    {
        // Ends the beam and leaves fire dots with values 0.7 to 1 along its row from the last
        // start x to the right edge.
        dragonFireFlag = false;
        for (int x = (int)barsBeamX; x < 96; x++)
        {
            fire.dots.Add(new Vector2(x, barsBeamY));
            fire.dotValues.Add(Globals.Range(0.7f, 1f));
        }
    }

    public void BarsStartCount()
    {
        // Starts the counter from now and allows a new set of blinks at the cap.
        barsCountingFlag = true;
        barsCountingTime = Globals.frameStartTime;
        barsCountingStopFlag = false;
    }

    public void BarsCountBlink()
    {
        // Makes every big digit sprite blink white for 0.2 s.
        for (int i = 0; i < Globals.bigDigits.digiSprts.Length; i++)
            Globals.bigDigits.digiSprts[i].SetBlink(Color.white, 0.2f);
    }

    public void DrawHarpy(float t, float dt)
    {
        // Draws the harpy scene: background, falling embers, platforms, sand, coins flying to the
        // gun, the harpy and the gun, the beam, the resource panel that slides in, the bubbles and
        // the shared overlays.
        DrawBackEffect(t, dt);

        // Res Fire
        Globals.RenderNextLayer(true);
        DrawSprites(t, dt);
        Globals.RenderNextLayer(true);
        // Eight embers at x 16 to 44. Each falls as a modulo-50 cycle from y 40 down to −10 at
        // speed 5, 10 or 15, sways with a sine and adds an orange light spot of size 10.
        for (int i = 0; i < 8; i++)
        {
            float x0 = 16f + i * 4f;
            // The i × i × 777 term offsets the phase of each ember so they do not move in step.
            float y0 = (Globals.frameStartTime * 5f * (1f + i % 3) + i * i * 777f) % 50f - 10f;
            float dx0 = Mathf.Sin(Globals.frameStartTime * 2f * (1f + i % 3));
            Globals.RenderChr('@', x0 + dx0, y0, 0.03f, Globals.HEX2Color("FF6600"));
            Globals.RenderChr('"', x0 + dx0, y0 - 1f, 0.03f, Globals.HEX2Color("883300"));
            Globals.AddToLightmap(Globals.lightR, Globals.lightG, Globals.lightB, x0, y0, 10f, 0, 0, 0, new Color(1f, 0.2f, 0f));
        }

        Globals.RenderNextLayer(true);
        Globals.RenderSetLight(Globals.lightR, Globals.lightG, Globals.lightB, 1f);
        highSprite1.Draw(Globals.frameStartTime, null); // High platforms
        highSprite2.Draw(Globals.frameStartTime, null);
        highSprite3.Draw(Globals.frameStartTime, null);
        highSprite4.Draw(Globals.frameStartTime, null);
        kolSprite1.Draw(Globals.frameStartTime, null); // Kol
        kolSprite2.Draw(Globals.frameStartTime, null);
        kolSprite3.Draw(Globals.frameStartTime, null);
        kolSprite4.Draw(Globals.frameStartTime, null);

        // Sand
        Globals.RenderNextLayer(true);
        // The sandbox gets the harpy's sand when MakeSandAfterShot runs.
        sand.Draw(Globals.frameStartTime);
        // Монетки
        if (blowFlag)
        {
            (int resY, int resX) resPair;
            // Takes a random sand cell, or a negative row when none is left, copies its screen
            // position, character and colour into a new coin and deletes the cell. This runs twice
            // per frame, so up to two coins start per frame.
            resPair = sand.FindRandomSand();
            if (resPair.resY >= 0)
            {
                Globals.RenderNextLayer(true);
                // Монетка
                ligthPos1.Add(new Vector4(resPair.resX + sand.x, sand.y - resPair.resY, Globals.frameStartTime,
                    sand.codes[resPair.resY, resPair.resX][0]));
                // The colour is taken from the cell before DeleteOneSand removes it.
                ligthPos2.Add(new Vector4(sand.colors1[resPair.resY, resPair.resX].r,
                    sand.colors1[resPair.resY, resPair.resX].g, sand.colors1[resPair.resY, resPair.resX].b, 0f));
                //
                sand.DeleteOneSand(resPair.resY, resPair.resX);
            }

            resPair = sand.FindRandomSand();
            if (resPair.resY >= 0)
            {
                Globals.RenderNextLayer(true);
                // Монетка
                ligthPos1.Add(new Vector4(resPair.resX + sand.x, sand.y - resPair.resY, Globals.frameStartTime,
                    sand.codes[resPair.resY, resPair.resX][0]));
                ligthPos2.Add(new Vector4(sand.colors1[resPair.resY, resPair.resX].r,
                    sand.colors1[resPair.resY, resPair.resX].g, sand.colors1[resPair.resY, resPair.resX].b, 0f));
                //
                sand.DeleteOneSand(resPair.resY, resPair.resX);
            }
        }

        // Coins fly for one second from their sand cell to just below the gun's muzzle and fade
        // from full to 10 % brightness.
        for (int i = 0; i < ligthPos1.Count; i++)
        {
            float f = Globals.frameStartTime - ligthPos1[i].z; // 0..1
            // On arrival the coin is removed from both lists in step and one random counter grows.
            // i is stepped back so the next coin is not skipped.
            if (f >= 1f)
            {
                ligthPos1.RemoveAt(i);
                ligthPos2.RemoveAt(i);
                i--;
                // Five counters, one case each. Any other value from Range adds to none of them.
                switch (Globals.Range(0, 5))
                {
                    case 0: resCnt1++; break;
                    case 1: resCnt2++; break;
                    case 2: resCnt3++; break;
                    case 3: resCnt4++; break;
                    case 4: resCnt5++; break;
                    default: break;
                }
                continue;
            }

            // x follows a quadratic ease and y a bounce ease toward (gun x + 1, gun y − 2).
            float fs = Globals.easingBounce(f);
            f = Globals.easingQuad(f);
            float x = ligthPos1[i].x * (1 - f) + (heroGunSprite.x + 1) * f;
            float y = ligthPos1[i].y * (1 - fs) + (heroGunSprite.y - 2f) * fs;
            // The character code stored in w is rounded back to an int before drawing.
            Globals.RenderChr(Mathf.RoundToInt(ligthPos1[i].w), x, y, 0.03f, new Color(ligthPos2[i].x, ligthPos2[i].y, ligthPos2[i].z) * (0.1f + (1f - f) * 0.9f));
        }

        // Sprites
        Globals.RenderNextLayer(true);
        harpySprite.Draw(Globals.frameStartTime, null);
        heroGunSprite.Draw(Globals.frameStartTime, null);
        // Луч
        Globals.RenderNextLayer(true);
        // The beam runs from the gun's muzzle to the fixed point (95, 20). It is white for 0.1 s,
        // magenta at 60 % until 0.2 s, faint grey until 0.4 s, then faint grey with an extra
        // argument 1 until 0.8 s.
        float dx = heroGunSprite.x + 8f;
        float dy = heroGunSprite.y - 1f;
        float dx2 = 95f;
        float dy2 = 20f;
        if (Globals.frameStartTime - shotTime <= 0.1f)
        {
            Globals.RenderLine((int)dx, (int)dy, (int)dx2, (int)dy2, -2.05f, "MA!PLAZ", Color.white);
        }
        else if (Globals.frameStartTime - shotTime <= 0.2f)
        {
            Globals.RenderLine((int)dx, (int)dy, (int)dx2, (int)dy2, -2.05f, "MA!PLAZ", Color.magenta * 0.6f);
        }
        else if (Globals.frameStartTime - shotTime <= 0.4f)
        {
            Globals.RenderLine((int)dx, (int)dy, (int)dx2, (int)dy2, -2.05f, "MA!PLAZ", Color.grey * 0.05f);
        }
        else if (Globals.frameStartTime - shotTime <= 0.8f)
        {
            Globals.RenderLine((int)dx, (int)dy, (int)dx2, (int)dy2, -2.05f, "MA!PLAZ", Color.grey * 0.05f, 1);
        }

        // Reused as the vertical offset of the panel, moving every label three rows down.
        dy = -3f;
        // Labels
        Globals.RenderNextLayer(true);
        Globals.RenderSetLight(Globals.lightR, Globals.lightG, Globals.lightB, 1f);
        // While coins are in the air the panel slides in toward offset 0, and otherwise it slides
        // out toward −21.
        if (blowFlag && ligthPos1.Count > 0)
        {
            resX /= 1.1f;
        }
        else
        {
            resX = ((resX + 21f) / 1.1f) - 21f;
        }

        // Panel rows at 27 down to 16 plus dy, with names, colons and amounts. Metal, Plastic,
        // Stardust, Fuel and Circuits show fixed text, and the others show a base amount plus
        // their counter.
        Globals.RenderString("Crafting Resources", 1f + resX, 27f + dy, -1.05f, Globals.HEX2Color("ff8800"), true);
        Globals.RenderString("------------------", 1f + resX, 26f + dy, -1.05f, Globals.HEX2Color("442200"));
        Globals.RenderString("[M]", 1f + resX, 25f + dy, -1.05f, Globals.HEX2Color("666677"));
        Globals.RenderString("Metal", 5f + resX, 25f + dy, -1.05f, Globals.HEX2Color("666666"), true);
        Globals.RenderString(":", 10f + resX, 25f + dy, -1.05f, Globals.HEX2Color("111111"), true);
        Globals.RenderString("  9", 16f + resX, 25f + dy, -1.05f, Globals.HEX2Color("888888"), true);
        Globals.RenderString("<P>", 1f + resX, 24f + dy, -1.05f, Globals.HEX2Color("0091ff"));
        Globals.RenderString("Plastic", 5f + resX, 24f + dy, -1.05f, Globals.HEX2Color("666666"), true);
        Globals.RenderString(":", 12f + resX, 24f + dy, -1.05f, Globals.HEX2Color("111111"), true);
        Globals.RenderString(" 31", 16f + resX, 24f + dy, -1.05f, Globals.HEX2Color("888888"), true);
        Globals.RenderString("{@}", 1f + resX, 23f + dy, -1.05f, Globals.HEX2Color("ffaa00"));
        Globals.RenderString("Fibers", 5f + resX, 23f + dy, -1.05f, Globals.HEX2Color("666666"), true);
        Globals.RenderString(":", 11f + resX, 23f + dy, -1.05f, Globals.HEX2Color("111111"), true);
        Globals.RenderString((136 + resCnt1).ToString(), 16f + resX, 23f + dy, -1.05f, Globals.HEX2Color("888888"), true);
        Globals.RenderString(")&(", 1f + resX, 22f + dy, -1.05f, Globals.HEX2Color("ffff00"));
        Globals.RenderString("Bio", 5f + resX, 22f + dy, -1.05f, Globals.HEX2Color("666666"), true);
        Globals.RenderString(":", 8f + resX, 22f + dy, -1.05f, Globals.HEX2Color("111111"), true);
        Globals.RenderString((303 + resCnt2).ToString(), 16f + resX, 22f + dy, -1.05f, Globals.HEX2Color("888888"), true);
        Globals.RenderString("*.*", 1f + resX, 21f + dy, -1.05f, Globals.HEX2Color("00ffff"));
        Globals.RenderString("Stardust", 5f + resX, 21f + dy, -1.05f, Globals.HEX2Color("666666"), true);
        Globals.RenderString(":", 13f + resX, 21f + dy, -1.05f, Globals.HEX2Color("111111"), true);
        Globals.RenderString("  0", 16f + resX, 21f + dy, -1.05f, Globals.HEX2Color("888888"), true);
        Globals.RenderString("|+|", 1f + resX, 20f + dy, -1.05f, Globals.HEX2Color("6200ff"));
        Globals.RenderString("Atomics", 5f + resX, 20f + dy, -1.05f, Globals.HEX2Color("666666"), true);
        Globals.RenderString(":", 12f + resX, 20f + dy, -1.05f, Globals.HEX2Color("111111"), true);
        Globals.RenderString((100 + resCnt3).ToString(), 16f + resX, 20f + dy, -1.05f, Globals.HEX2Color("888888"), true);
        Globals.RenderString("\\V/", 1f + resX, 19f + dy, -1.05f, Globals.HEX2Color("00ff00"));
        Globals.RenderString("Minerals", 5f + resX, 19f + dy, -1.05f, Globals.HEX2Color("666666"), true);
        Globals.RenderString(":", 13f + resX, 19f + dy, -1.05f, Globals.HEX2Color("111111"), true);
        Globals.RenderString((235 + resCnt4).ToString(), 16f + resX, 19f + dy, -1.05f, Globals.HEX2Color("888888"), true);
        Globals.RenderString("!?!", 1f + resX, 18f + dy, -1.05f, Globals.HEX2Color("ff00ff"));
        Globals.RenderString("Psi-Matter", 5f + resX, 18f + dy, -1.05f, Globals.HEX2Color("666666"), true);
        Globals.RenderString(":", 15f + resX, 18f + dy, -1.05f, Globals.HEX2Color("111111"), true);
        Globals.RenderString((107 + resCnt5).ToString(), 16f + resX, 18f + dy, -1.05f, Globals.HEX2Color("888888"), true);
        Globals.RenderString(":~:", 1f + resX, 17f + dy, -1.05f, Globals.HEX2Color("ff0055"));
        Globals.RenderString("Fuel", 5f + resX, 17f + dy, -1.05f, Globals.HEX2Color("666666"), true);
        Globals.RenderString(":", 9f + resX, 17f + dy, -1.05f, Globals.HEX2Color("111111"), true);
        Globals.RenderString("  5", 16f + resX, 17f + dy, -1.05f, Globals.HEX2Color("888888"), true);
        Globals.RenderString("#S#", 1f + resX, 16f + dy, -1.05f, Globals.HEX2Color("9586cc"));
        Globals.RenderString("Circuits", 5f + resX, 16f + dy, -1.05f, Globals.HEX2Color("666666"), true);
        Globals.RenderString(":", 13f + resX, 16f + dy, -1.05f, Globals.HEX2Color("111111"), true);
        Globals.RenderString(" 20", 16f + resX, 16f + dy, -1.05f, Globals.HEX2Color("888888"), true);

        // Two buttons drawn in the panel's layer, so they take part in its lighting.
        btnSprite1.Draw(Globals.frameStartTime, null);
        btnSprite2.Draw(Globals.frameStartTime, null);
        
        // Надпись
        Globals.RenderNextLayer(true);
        Globals.RenderSetLight(Globals.lightR, Globals.lightG, Globals.lightB, 1f);
        // Bubbles are drawn every frame, and their visibility is decided by MakeShot and
        // MakeAppearAfterShot.
        for (int i = 0; i < bubbleSprites.Count; i++) bubbleSprites[i].Draw(Globals.frameStartTime, null);

        Globals.RenderNextLayer(true);
        // Shared overlays of the base class, each on its own layer.
        DrawLabels(t, dt);
        Globals.RenderNextLayer(true);
        DrawFrames(t, dt);

        DrawButtons(t, dt);
    }

    public void DrawPrint(float t, float dt)
    {
        // Draws the printer scene and runs its printing state machine: panel, belts, sand glass,
        // schematic window, pin, print progress, the move to the belt, dialogue and overlays.
        DrawBackEffect(t, dt); // back effect сами пишут в рендер при необходимости

        Globals.RenderNextLayer(true);
        DrawSprites(t, dt); // anims

        // Принтер
        Globals.RenderNextLayer(true);
        // Ленты
        trackSprite1.Draw(Globals.frameStartTime, null);
        trackSprite2.Draw(Globals.frameStartTime, null);
        trackSprite3.Draw(Globals.frameStartTime, null);
        trackSprite4.Draw(Globals.frameStartTime, null);
        trackSprite5.Draw(Globals.frameStartTime, null);

        Globals.RenderNextLayer(true);
        // Resource panel frame and names. The amounts use RenderFormatInt padded to 4 with '#',
        // and only Metal, Atomics, Psi-Matter and Circuits read the counters that
        // AddAllSandToPrinter reduces.
        Globals.RenderString("Crafting Resources", 2f, 29f, 0f, Globals.HEX2Color("736341"), true);
        Globals.RenderString(".---------------------.", 1f, 28f, 0.1f, Globals.HEX2Color("1d1910"));
        for (int i = 0; i < 10; i++)
        {
            Globals.RenderString("|", 1f, 27f - i, 0.1f, Globals.HEX2Color("1d1910"));
            Globals.RenderString("|", 23f, 27f - i, 0.1f, Globals.HEX2Color("1d1910"));
        }

        Globals.RenderString("---------------'", 8f, 17f, 0.1f, Globals.HEX2Color("1d1910"));
        Globals.RenderString("Metal", 12f, 27f, 0f, Globals.HEX2Color("4646e1"), true);
        Globals.RenderString("Plastic", 12f, 26f, 0f, Globals.HEX2Color("4646e1"), true);
        Globals.RenderString("Fibers", 12f, 25f, 0f, Globals.HEX2Color("4646e1"), true);
        Globals.RenderString("Bio", 12f, 24f, 0f, Globals.HEX2Color("4646e1"), true);
        Globals.RenderString("Stardust", 12f, 23f, 0f, Globals.HEX2Color("4646e1"), true);
        Globals.RenderString("Atomics", 12f, 22f, 0f, Globals.HEX2Color("4646e1"), true);
        Globals.RenderString("Minerals", 12f, 21f, 0f, Globals.HEX2Color("4646e1"), true);
        Globals.RenderString("Psi-Matter", 12f, 20f, 0f, Globals.HEX2Color("4646e1"), true);
        Globals.RenderString("Fuel", 12f, 19f, 0f, Globals.HEX2Color("4646e1"), true);
        Globals.RenderString("Circuits", 12f, 18f, 0f, Globals.HEX2Color("4646e1"), true);
        Globals.RenderFormatInt(countMetal, 4, '#', 6f, 27f, 0f, Globals.HEX2Color("040404"), Globals.HEX2Color("888888"), true);
        Globals.RenderFormatInt(231, 4, '#', 6f, 26f, 0f, Globals.HEX2Color("040404"), Globals.HEX2Color("888888"), true);
        Globals.RenderFormatInt(7, 4, '#', 6f, 25f, 0f, Globals.HEX2Color("040404"), Globals.HEX2Color("888888"), true);
        Globals.RenderFormatInt(120, 4, '#', 6f, 24f, 0f, Globals.HEX2Color("040404"), Globals.HEX2Color("888888"), true);
        Globals.RenderFormatInt(0, 4, '#', 6f, 23f, 0f, Globals.HEX2Color("040404"), Globals.HEX2Color("888888"), true);
        Globals.RenderFormatInt(countAtomic, 4, '#', 6f, 22f, 0f, Globals.HEX2Color("040404"), Globals.HEX2Color("888888"), true);
        Globals.RenderFormatInt(1085, 4, '#', 6f, 21f, 0f, Globals.HEX2Color("040404"), Globals.HEX2Color("888888"), true);
        Globals.RenderFormatInt(countPsi, 4, '#', 6f, 20f, 0f, Globals.HEX2Color("040404"), Globals.HEX2Color("888888"), true);
        Globals.RenderFormatInt(10, 4, '#', 6f, 19f, 0f, Globals.HEX2Color("040404"), Globals.HEX2Color("888888"), true);
        Globals.RenderFormatInt(countCircuits, 4, '#', 6f, 18f, 0f, Globals.HEX2Color("040404"), Globals.HEX2Color("888888"), true);

        Globals.RenderNextLayer(true);
        resSprite1.Draw(Globals.frameStartTime, null);
        resSprite2.Draw(Globals.frameStartTime, null);
        resSprite3.Draw(Globals.frameStartTime, null);
        resSprite4.Draw(Globals.frameStartTime, null);
        resSprite5.Draw(Globals.frameStartTime, null);
        resSprite6.Draw(Globals.frameStartTime, null);
        resSprite7.Draw(Globals.frameStartTime, null);
        resSprite8.Draw(Globals.frameStartTime, null);
        resSprite9.Draw(Globals.frameStartTime, null);
        resSprite10.Draw(Globals.frameStartTime, null);

        Globals.RenderNextLayer(true);
        bodySprite.Draw(Globals.frameStartTime, null);
        trackSprite.Draw(Globals.frameStartTime, null);
        trackUpSprite.Draw(Globals.frameStartTime, null);
        pipeSprite.Draw(Globals.frameStartTime, null);
        btnSprite.Draw(Globals.frameStartTime, null);
        // песок стакан
        if (Globals.frameStartTime >= Globals.sandTime)
        {
            // One sand cell is drained every 0.15 s, at row 6, alternating between column 4 and
            // column 5 by the parity of Globals.sandMode.
            Globals.sandTime = Globals.frameStartTime + 0.15f;
            Globals.sandMode++;
            sand1.DeleteOneSand(6, Globals.sandMode % 2 == 0 ? 4 : 5);
        }

        // The sand box is tilted with the pipe sprite's angles so the sand sits inside the pipe as
        // it moves.
        sand1.SetRotation(pipeSprite.ax10, pipeSprite.ay10, pipeSprite.az10);
        sand1.Draw(Globals.frameStartTime);

        // Вкладки
        backSprite1.Draw(Globals.frameStartTime, null);
        backSprite2.Draw(Globals.frameStartTime, null);
        backSprite3.Draw(Globals.frameStartTime, null);
        backSprite4.Draw(Globals.frameStartTime, null);
        backSprite5.Draw(Globals.frameStartTime, null);
        // Schematic window frame. The left edge has a gap at rows 17 to 19 and the inner edge
        // skips row 24.
        Globals.RenderString("/====================================================\\", 41f, 29f, 0.1f, Globals.HEX2Color("18184e"));
        for (int i = 0; i < 16; i++)
        {
            if (i < 9 || i > 11)
            {
                Globals.RenderString("|", 41f, 28f - i, 0.1f, Globals.HEX2Color("18184e"));
                if (i != 4)
                    Globals.RenderString("H", 42f, 28f - i, 0.1f, Globals.HEX2Color("04040c"));
            }

            Globals.RenderString("H", 93f, 28f - i, 0.1f, Globals.HEX2Color("04040c"));
            Globals.RenderString("|", 94f, 28f - i, 0.1f, Globals.HEX2Color("18184e"));
        }

        Globals.RenderString("\\==============/=====================================/", 41f, 12f, 0.1f,
            Globals.HEX2Color("18184e"));
        // '+' marks beside every list entry except the selected one at row 24.
        Globals.RenderString("+", 44f, 28f, 0.1f, Globals.HEX2Color("ff5e00"));
        Globals.RenderString("Flamethrower Quadcopter", 46f, 28f, 0.1f, Globals.HEX2Color("888888"), true);
        Globals.RenderString("+", 44f, 26f, 0.1f, Globals.HEX2Color("ff5e00"));
        Globals.RenderString("Stellar Bike", 46f, 26f, 0.1f, Globals.HEX2Color("888888"), true);
        Globals.RenderString("Chatter Robot Head", 46f, 24f, 0.1f, Globals.HEX2Color("aaaaaa"), true);
        Globals.RenderString("+", 44f, 22f, 0.1f, Globals.HEX2Color("ff5e00"));
        Globals.RenderString("+", 44f, 20f, 0.1f, Globals.HEX2Color("ff5e00"));
        Globals.RenderString("+", 44f, 18f, 0.1f, Globals.HEX2Color("ff5e00"));
        Globals.RenderString("+", 44f, 16f, 0.1f, Globals.HEX2Color("ff5e00"));
        backSprite6.Draw(Globals.frameStartTime, null);
        backSprite7.Draw(Globals.frameStartTime, null);
        Globals.RenderString(".---------------.", 73f, 26f, 0.1f, Globals.HEX2Color("090909"));
        Globals.RenderString("|               |", 73f, 25f, 0.1f, Globals.HEX2Color("090909"));
        Globals.RenderString("|               |", 73f, 24f, 0.1f, Globals.HEX2Color("090909"));
        Globals.RenderString("|               |", 73f, 23f, 0.1f, Globals.HEX2Color("090909"));
        // Recipe box for the selected entry: icon, dash and amount, using the same amounts that
        // AddAllSandToPrinter deducts.
        resSprite3_1.Draw(Globals.frameStartTime, null);
        resSprite3_2.Draw(Globals.frameStartTime, null);
        resSprite3_3.Draw(Globals.frameStartTime, null);
        resSprite3_4.Draw(Globals.frameStartTime, null);
        Globals.RenderString("-", resSprite3_1.x + 3f, resSprite3_1.y, 0.1f, Globals.HEX2Color("090909"));
        Globals.RenderString("-", resSprite3_2.x + 3f, resSprite3_2.y, 0.1f, Globals.HEX2Color("090909"));
        Globals.RenderString("-", resSprite3_3.x + 3f, resSprite3_3.y, 0.1f, Globals.HEX2Color("090909"));
        Globals.RenderString("-", resSprite3_4.x + 3f, resSprite3_4.y, 0.1f, Globals.HEX2Color("090909"));
        Globals.RenderFormatInt(10, 2, '#', resSprite3_1.x + 4f, resSprite3_1.y, 0.05f,
            Globals.HEX2Color("070707"), Globals.HEX2Color("888888"), true);
        Globals.RenderFormatInt(10, 2, '#', resSprite3_2.x + 4f, resSprite3_2.y, 0.05f,
            Globals.HEX2Color("070707"), Globals.HEX2Color("888888"), true);
        Globals.RenderFormatInt(25, 2, '#', resSprite3_3.x + 4f, resSprite3_3.y, 0.05f,
            Globals.HEX2Color("070707"), Globals.HEX2Color("888888"), true);
        Globals.RenderFormatInt(17, 2, '#', resSprite3_4.x + 4f, resSprite3_4.y, 0.05f,
            Globals.HEX2Color("070707"), Globals.HEX2Color("888888"), true);
        // Frame around the description text at rows 14 to 23.
        Globals.RenderString("  |\\  ", 46f, 23f, 0.1f, Globals.HEX2Color("131313"));
        Globals.RenderString("  | \\--====================================|  ", 46f, 22f, 0.1f,
            Globals.HEX2Color("131313"));
        Globals.RenderString(" /                                          \\ ", 46f, 21f, 0.1f,
            Globals.HEX2Color("131313"));
        Globals.RenderString(":                                            :", 46f, 20f, 0.1f,
            Globals.HEX2Color("131313"));
        Globals.RenderString("|                                            |", 46f, 19f, 0.1f,
            Globals.HEX2Color("131313"));
        Globals.RenderString("|                                            |", 46f, 18f, 0.1f,
            Globals.HEX2Color("131313"));
        Globals.RenderString("|                                            |", 46f, 17f, 0.1f,
            Globals.HEX2Color("131313"));
        Globals.RenderString(":                                            :", 46f, 16f, 0.1f,
            Globals.HEX2Color("131313"));
        Globals.RenderString(" \\                                          / ", 46f, 15f, 0.1f,
            Globals.HEX2Color("131313"));
        Globals.RenderString("  '--====================================--'  ", 46f, 14f, 0.1f,
            Globals.HEX2Color("131313"));
        Globals.RenderString("Chatter Robot Head. A constant talker.", 50f, 20f, 0.1f, Globals.HEX2Color("4646e1"), true);
        Globals.RenderString("Impossible to shut up. If placed on   ", 50f, 19f, 0.1f, Globals.HEX2Color("4646e1"), true);
        Globals.RenderString("screen, the head will chatter so much ", 50f, 18f, 0.1f, Globals.HEX2Color("4646e1"), true);
        Globals.RenderString("that opponents will get distracted and", 50f, 17f, 0.1f, Globals.HEX2Color("4646e1"), true);
        Globals.RenderString("skip their turn.                      ", 50f, 16f, 0.1f, Globals.HEX2Color("4646e1"), true);
        Globals.RenderString("\\            /", 42f, 11f, 0.1f, Globals.HEX2Color("18184e"));
        Globals.RenderString(" '----------' ", 42f, 10f, 0.1f, Globals.HEX2Color("18184e"));
        Globals.RenderString("Schematics", 44f, 11f, 0.1f, Globals.HEX2Color("4646e1"), true);

        Globals.RenderNextLayer(true);
        upThnigSprite.Draw(Globals.frameStartTime, null);
        // Draws the visible pin, which is null only before the first PosPrintPin.
        if (pinSprite != null) pinSprite.Draw(Globals.frameStartTime, null);
        // Принтер печатает
        if (printingFlag)
        {
            // Copies one cell every 0.05 s. An image of 20 by 10 cells therefore takes about 10
            // seconds.
            if (Globals.frameStartTime >= printingTime)
            {
                // Set when the last row is done, so the final step copies no cell.
                bool exFlag = false;
                Sprite spr = printedSprites[printingID];
                printingTime = Globals.frameStartTime + 0.05f;
                // The cursor moves left along a row, then wraps to the last column of the row
                // above. Passing row 0 ends the print.
                if (--printingCol < 0)
                {
                    printingCol = printerOriginCS.cols - 1;
                    if (--printingRow < 0)
                    {
                        exFlag = true;
                        printingFlag = false;
                        // The finished print is replaced by a full RobotTalk1 sprite at the same
                        // position, without the appear settings of the printed copy.
                        printedSprites[printingID] = new Sprite(Globals.cSprites.cs["RobotTalk1"], spr.x, spr.y, spr.z);
                        // Остановка трека
                        trackSprite.freezeFrame = -1;
                        trackUpSprite.freezeFrame = 0;
                        // The finished item travels to x 85.5, 61.5 or 37.5 for prints 0, 1 and 2
                        // or later, at y 10 and z 0.
                        printedMoveFlag = true;
                        printedFrom = new Vector3(spr.x, spr.y, spr.z);
                        printedTo = new Vector3(73.5f + (printingID == 0 ? 12f : printingID == 1 ? -12f : -36f), 10f, 0f);
                        printedMoveTime = Globals.frameStartTime;
                    }
                }

                if (!exFlag)
                {
                    // PosPrintPin adds the 10 back, so the pin stands above column printingCol of
                    // the sprite. Its height index is rows − row − 1, rising from 0 on the last
                    // row to rows − 1 on row 0, and rows beyond seven show no pin.
                    PosPrintPin(spr.x - 10f + printingCol, Mathf.RoundToInt(printerOriginCS.rows - printingRow - 1));
                    printPinFromX = spr.x - 10f + printingCol;
                    printPinFromY = Mathf.RoundToInt(printerOriginCS.rows - printingRow - 1);
                    // Copies code, pattern, colour and height of one cell from the source into the
                    // print.
                    spr.cs.codes[0, printingRow, printingCol] = printerOriginCS.codes[0, printingRow, printingCol];
                    spr.cs.pattern[printingRow, printingCol] = printerOriginCS.pattern[printingRow, printingCol];
                    spr.cs.colors[0, printingRow, printingCol] = printerOriginCS.colors[0, printingRow, printingCol];
                    spr.cs.heights[0, printingRow, printingCol] = printerOriginCS.heights[0, printingRow, printingCol];
                    // Stores the time since the print started. Cells not yet printed keep the
                    // value ten seconds ahead set in StartPrint.
                    spr.appearTimeMatrix[printingRow, printingCol] = Globals.frameStartTime - spr.appearTime;
                }
            }
        }

        if (printedMoveFlag)
        {
            // The move lasts one second. When it ends the belts under the item start, and after
            // the first print the dialogue begins two seconds later at step 0.
            float f = Globals.frameStartTime - printedMoveTime;
            if (f > 1f)
            {
                printedMoveFlag = false;
                // Print 0 starts segment 1, print 1 segments 2 and 3, and later prints segments 4
                // and 5, the ones under each landing spot.
                if (printingID == 0) trackSprite1.freezeFrame = 0;
                else if (printingID == 1)
                {
                    trackSprite2.freezeFrame = 0;
                    trackSprite3.freezeFrame = 0;
                }
                else
                {
                    trackSprite4.freezeFrame = 0;
                    trackSprite5.freezeFrame = 0;
                }

                if (printingID == 0)
                {
                    bubbleTime = Globals.frameStartTime + 2f;
                    bubbleID = 0;
                }
            }
            else
            {
                // Moves along a quadratic ease, and the pin blends back from its last print
                // position to the rest position (9, 3).
                f = Globals.easingQuad(f);
                printedSprites[printingID].x = printedFrom.x * (1f - f) + printedTo.x * f;
                printedSprites[printingID].y = printedFrom.y * (1f - f) + printedTo.y * f;
                printedSprites[printingID].z = printedFrom.z * (1f - f) + printedTo.z * f;
                PosPrintPin(printPinFromX * (1f - f) + 9f * f, Mathf.RoundToInt((1f - f) * printPinFromY + f * 3f));
            }
        }

        for (int i = 0; i < printedSprites.Count; i++)
            printedSprites[i].Draw(Globals.frameStartTime, null);

        // Bubbles
        Globals.RenderNextLayer(true);
        // Dialogue runs from bubbleID 0. It advances every two seconds and, when entering steps 3
        // and 13, orders the second and third prints, each starting 2.5 s later.
        if (bubbleID >= 0 && bubbleID < bubbleString1.Count)
        {
            if (Globals.frameStartTime >= bubbleTime)
            {
                bubbleTime = Globals.frameStartTime + 2f;
                bubbleID++;
                if (bubbleID == 3)
                    AddAllSandToPrinter();
                if (bubbleID == 13)
                    AddAllSandToPrinter();
            }

            if (bubbleID < bubbleString1.Count)
            {
                // Each list has its own bubble position, and empty entries show nothing. The third
                // list passes an extra false.
                if (bubbleString1[bubbleID] != "")
                    Globals.RenderBubbleText(bubbleString1[bubbleID], 85f, 8f, -5f, Globals.HEX2Color("090909"),
                        Globals.HEX2Color("888888"));
                if (bubbleString2[bubbleID] != "")
                    Globals.RenderBubbleText(bubbleString2[bubbleID], 61f, 8f, -5f, Globals.HEX2Color("090909"),
                        Globals.HEX2Color("888888"));
                if (bubbleString3[bubbleID] != "")
                    Globals.RenderBubbleText(bubbleString3[bubbleID], 48f, 8f, -5f, Globals.HEX2Color("090909"),
                        Globals.HEX2Color("888888"), false);
            }
        }

        // Кнопки
        Globals.RenderNextLayer(true);
        // Back button drawn above the dialogue.
        backBtnSprite.Draw(Globals.frameStartTime, null);

        Globals.RenderNextLayer(true);
        DrawLabels(t, dt);
        Globals.RenderNextLayer(true);
        DrawFrames(t, dt); // заставки

        DrawButtons(t, dt);
    }

    public void DrawFire(float t, float dt)
    {
        // Draws the plasma rift scene: background, fire, the muzzle light, the wheel, the plasma
        // beam, labels, buttons and overlays.
        DrawBackEffect(t, dt); // back effect сами пишут в рендер при необходимости

        Globals.RenderNextLayer(true);
        DrawSprites(t, dt); // anims

        // Fire
        Globals.RenderNextLayer(true);
        // Fire is drawn before the wheel, so the fire dots left by the beam show on the earlier
        // layer.
        fire.Draw(t, dt);
        // Вспышка выстрела
        if (t - plasmaFlashTime < 0.25f)
        {
            // Muzzle light fades over 0.25 s as (1 − 4e)², so 0.1 s after the shot it is at 0.36.
            float level = 1f - (t - plasmaFlashTime) * 4f;
            level *= level;
            if (level <= 1f)
                Globals.AddToLightmap(Globals.lightR, Globals.lightG, Globals.lightB, traceShotPos.x, traceShotPos.y,
                    10f, 0, 0, 0, new Color(1f * level, 0.8f * level, 0.25f * level));
        }

        // Колесо
        Globals.RenderNextLayer(true);
        Globals.RenderSetLight(Globals.lightR, Globals.lightG, Globals.lightB, 1f);
        // Drawing the wheel updates its image, which DrawPlasma changes for 0.1 s per shot.
        wheelSprite.Draw(t, null);
        // Plasma
        Globals.RenderNextLayer(true);
        // Beam is advanced and drawn here every frame, including while idle, when it only checks
        // whether the next shot is due.
        DrawPlasma(t);

        // Labels
        Globals.RenderNextLayer(true);
        Globals.RenderString("Plasma Rift", 2f, 28f, -4f, Globals.HEX2Color("ff8800"), true);
        Globals.RenderString("-----------", 2f, 27f, 0.1f, Globals.HEX2Color("884400"));
        Globals.RenderString("Many valuable resources can be found here.", 2f, 26f, -4f,
            Globals.HEX2Color("4646e1"), true);
        Globals.RenderString("The entrance is guarded by a powerful", 2f, 25f, -4f, Globals.HEX2Color("4646e1"), true);
        Globals.RenderString("autonomous bot called Dart.", 2f, 24f, -4f, Globals.HEX2Color("4646e1"), true);

        btnMenuSprite.Draw(t, null);
        btnRetreatSprite.Draw(t, null);
        btnAttackSprite.Draw(t, null);
        btnTalkSprite.Draw(t, null);

        Globals.RenderNextLayer(true);
        DrawLabels(t, dt);
        Globals.RenderNextLayer(true);
        DrawFrames(t, dt); // заставки

        DrawButtons(t, dt);
    }

    public void DrawXMas(float t, float dt)
    {
        // Draws the forest scene: star ribbons, the moon, snow, the four trees around a moving
        // point light, the fly and its shots, the hero, HP bars and dialogue.
        float x0, y0, z0, r0;
        int count = 0;
        string starStr = "+f=i-b.e:r";

        // Point light on a looping path: x within 48 ± 40, y within 15 ± 7 and z within 10 ± 11.
        // All four crowns share it and a light spot is added at its x and y.
        treeBig3d.pointLightPos = new Vector3(48f + 40f * Mathf.Sin(t * 0.5f), 15f + 7f * Mathf.Sin(t * 3f),
            10f + 11f * Mathf.Cos(t * 0.5f));
        treeTall3d.pointLightPos = treeBig3d.pointLightPos;
        treeBackA3d.pointLightPos = treeBig3d.pointLightPos;
        treeBackB3d.pointLightPos = treeBig3d.pointLightPos;
        Globals.AddToLightmap(Globals.lightR, Globals.lightG, Globals.lightB, treeBig3d.pointLightPos.x, treeBig3d.pointLightPos.y, 9, 0, 0, 0,
            new Color(0.6f, 0.3f, 0));

        // Same layered ribbons as DrawHiRes but with sin instead of a triangle wave, starting at y
        // 9 without scrolling.
        for (int layer = 0; layer < 3; layer++)
        {
            for (int i = 0; i < 3 + layer; i++)
            {
                for (int j = 0 + 0; j < 96; j++)
                {
                    x0 = j;
                    y0 = 9f - count + Mathf.Sin((0.5f - layer * 0.1f + i * 0.005f) * j + 0.1f * i + layer) *
                        (0.5f + layer * 0.3f);
                    // Very dark base colour scaled by 0.1 to 0.3 per layer and four times brighter
                    // on sparkles.
                    Color col = new Color(0.0078f, 0.039f, 0.05f);
                    col *= (1f + layer * layer * 0.5f) * 0.1f;
                    if (Mathf.Sin((0.5f - layer * 0.1f + i * 0.005f) * j + 0.1f * i + layer + t * (1f + i * 0.3f)) > 0.8f)
                        col *= 4f;
                    // Characters are picked from starStr by the same fixed formula as in
                    // DrawHiRes.
                    Globals.RenderChr(starStr[(i * layer * 777 + j * 7 + i * 77) % 10], x0, y0, 40f, col);
                }

                count++;
            }

            Globals.RenderNextLayer(true);
            Globals.RenderSetLight(Globals.lightR, Globals.lightG, Globals.lightB, layer == 0 ? 0.1f : 1.0f);
        }

        Globals.RenderNextLayer(true);
        // Moon updates with no extra pose.
        moon3d.Update(t, dt, 0f, 0f, 0f, 0f, 0f, 0f, null, 0, false);

        // Снег
        if (t > snowTime)
        {
            // Spawns one flake every 0.1 s at y 30 with random x, horizontal speed −2 to 3 and
            // vertical speed −0.5 to −3.
            snowTime = t + 0.1f;
            snowArray.Add(new Vec4(Globals.Range(0, 96), 30f, Globals.Range(-2f, 3f), Globals.Range(-0.5f, -3f)));
        }

        // Removes flakes below y −1 first, stepping i back after each removal so the next flake is
        // not skipped.
        for (int i = 0; i < snowArray.Count; i++)
        {
            if (snowArray[i].y < -1f)
            {
                snowArray.RemoveAt(i--);
                continue;
            }
        }

        // Moves each flake by its speeds times dt and draws it brighter the faster it falls, by w²
        // × 0.3. A speed of −3 gives 2.7 times the base colour, −0.5 gives 0.075.
        for (int i = 0; i < snowArray.Count; i++)
        {
            snowArray[i].x += dt * snowArray[i].z;
            snowArray[i].y += dt * snowArray[i].w;
            Globals.RenderChr('+', snowArray[i].x, snowArray[i].y, -1f,
                new Color(0.05f, 0.075f, 0.1f) * (snowArray[i].w * snowArray[i].w) * 0.3f);
        }

        // Колбас
        float kolbasDZ = 0f;
        // Shake after a hit: f runs 0 to 1 over half a second and the offset is 5 × sin(6πf) × (1
        // − f), three swings shrinking to 0.
        if (stukKolbas)
        {
            float f = (t - stukTime) * 2f;
            if (f >= 1f)
            {
                stukKolbas = false;
                f = 1f;
            }

            kolbasDZ = 5f * Mathf.Sin((f * Mathf.PI * 6f)) * (1f - f);
        }

        // Background trees are updated first so the near trees end up on later layers.
        stvolBackA3d.Update(t, dt, 0f, 0f, 0f, 0f, 0f, 0f, null, 0, false);
        treeBackA3d.Update(t, dt, 0f, 0f, 0f, 0f, 0f, 0f, null, 0, false);
        stvolBackB3d.Update(t, dt, 0f, 0f, 0f, 0f, 0f, 0f, null, 0, false);
        treeBackB3d.Update(t, dt, 0f, 0f, 0f, 0f, 0f, 0f, null, 0, false);
        Globals.RenderNextLayer(true);
        // The fly is placed on the point light. It is drawn before the near trees when the light's
        // z is greater than the big crown's z, and after them otherwise.
        if (treeBig3d.pointLightPos.z > treeBig3d.z)
        {
            flySprite.x = treeBig3d.pointLightPos.x;
            flySprite.y = treeBig3d.pointLightPos.y;
            flySprite.z = treeBig3d.pointLightPos.z;
            flySprite.Draw(t, null);
            Globals.RenderNextLayer(true);
        }

        stvolBig3d.Update(t, dt, 0f, 0f, 0f, 0f, 0f, 0f, null, 0, false);
        treeBig3d.Update(t, dt, 0f, 0f, 0f, 0f, 0f, 0f, null, 0, false);
        // The shake goes in the third pose slot of the trunk, doubled, and in the fourth pose slot
        // of the crown, the slots DrawCalmar fills with cal_ay and cal_az.
        stvolTall3d.Update(t, dt, 0f, kolbasDZ * 2f, 0f, 0f, 0f, 0f, null, 0, false);
        treeTall3d.Update(t, dt, 0f, 0f, kolbasDZ, 0f, 0f, 0f, null, 0, false);
        Globals.RenderNextLayer();
        if (treeBig3d.pointLightPos.z <= treeBig3d.z)
        {
            flySprite.x = treeBig3d.pointLightPos.x;
            flySprite.y = treeBig3d.pointLightPos.y;
            flySprite.z = treeBig3d.pointLightPos.z;
            flySprite.Draw(t, null);
        }

        // Beam from just below and right of the fly to the point (57, 2). z0 and r0 hold the end x
        // and y because RenderLine takes four integers.
        x0 = flySprite.x + 1f;
        y0 = flySprite.y - 1f;
        z0 = 57f;
        r0 = 2f;
        // The beam lasts one second: white until 0.7 s, then the orange shot colour, faint grey,
        // and faint grey with an extra 1. The pattern changes six times per second.
        if (t - flyShotTime <= 1f)
        {
            int frame = Mathf.FloorToInt((t - flyShotTime) * 6f) % 3;
            if (t - flyShotTime <= 0.7f)
            {
                Globals.RenderLine((int)x0, (int)y0, (int)z0, (int)r0, -2.05f, flyShotLinePtrn[frame], Color.white);
            }
            else if (t - flyShotTime <= 0.8f)
            {
                Globals.RenderLine((int)x0, (int)y0, (int)z0, (int)r0, -2.05f, flyShotLinePtrn[frame], flyShotColor);
            }
            else if (t - flyShotTime <= 0.9f)
            {
                Globals.RenderLine((int)x0, (int)y0, (int)z0, (int)r0, -2.05f, flyShotLinePtrn[frame],
                    Color.grey * 0.05f);
            }
            else if (t - flyShotTime <= 1f)
            {
                Globals.RenderLine((int)x0, (int)y0, (int)z0, (int)r0, -2.05f, flyShotLinePtrn[frame],
                    Color.grey * 0.05f, 1);
            }

            // Hero wobble after a hit: 25 × sin(10πe) × (1 − 1.3e) degrees, whose factor falls to
            // 0 at about 0.77 s.
            heroSprite.SetRotation(0f, 0f, 25f * Mathf.Sin((t - flyShotTime) * Mathf.PI * 10f) *
                                           (1f - ((t - flyShotTime) * 1.3f)));
        }

        // The fly shoots only when three seconds have passed since its last shot, it is above y 17
        // and not beyond the big crown in z.
        if (t - flyShotTime >= 3f && flySprite.y > 17f && flySprite.z <= treeBig3d.z)
        {
            shotCount++;
            flyShotTime = t;
            heroSprite.SetBlink(flyShotColor, 0.9f);
            // Each shot takes 5 from hpHero. From the third shot on it also moves the dialogue to
            // its next stop.
            hpHero -= 5;
            if (shotCount >= 3)
                bubbleID++;
            Globals.sounds.Play("shot_plazma");
        }

        Globals.RenderNextLayer();
        heroSprite.Draw(t, null);
        // HP
        Globals.RenderNextLayer();
        // HP bars take a maximum of 250 for the hero and 1300 for the tree.
        Globals.DrawHP(42f, 2f, -3f, hpHero, 250);
        Globals.DrawHP(74f, 24f, -3f, hpTree, 1300);
        // The "-10" label rises seven rows per second from the last hit and is drawn every frame.
        Globals.RenderString("-10", 75f, 25f + (t - stukTime) * 7f, -4f, Globals.HEX2Color("ff3300"));
        // The "-5" label is drawn for three seconds after a shot, rising 2.5 rows per second.
        if (t - flyShotTime <= 3f)
            Globals.RenderString("-5", 43f, 3f + (t - flyShotTime) * 2.5f, -4f, Globals.HEX2Color("ff3300"));

        // Buttons
        Globals.RenderNextLayer(true);

        btnMenuSprite.Draw(t, null);
        btnRetreatSprite.Draw(t, null);
        btnInvSprite.Draw(t, null);
        btnCraftSprite.Draw(t, null);

        // Надпись
        if (bubbleID >= 0 && bubbleID < bubbleString1.Count)
        {
            // Advances every two seconds, but steps back if the next entry is missing or empty.
            // From index 1 the lines run to "There are plenty of trees here!" and then wait there
            // until the next shot pushes past the empty entry.
            if (Globals.frameStartTime >= bubbleTime)
            {
                bubbleTime = Globals.frameStartTime + 2f;
                bubbleID++;
                if (bubbleID >= bubbleString1.Count || bubbleString1[bubbleID] == "") bubbleID--;
            }

            if (bubbleID < bubbleString1.Count)
            {
                // The current line is drawn every frame, including an empty one right after a
                // shot.
                Globals.RenderBubbleText(bubbleString1[bubbleID], 53f, 5f, -5f, Globals.HEX2Color("090909"),
                    Globals.HEX2Color("888888"));
            }
        }

        Globals.RenderString("Fiber Fir Forest", 40f, 28f, -4f, Globals.HEX2Color("0427bd"));
    }

    public void DrawCalmar(float t, float dt)
    {
        // Entrance scale: over 1.5 s the model's x and y scale go from 10 to 1 along a quadratic
        // ease, as f + 10 × (1 − f). The final value 1 is set exactly when it ends.
        if (calmarEnterScreenFlag)
        {
            float f = (t - calmarEnterScreenTime) / 1.5f;
            if (f >= 1f)
            {
                calmarEnterScreenFlag = false;
                calmar3d.scaleVector = new Vector3(1f, 1f, 1f);
            }
            else
            {
                f = Globals.easingQuad(f);
                calmar3d.scaleVector = new Vector3(f + 10f * (1f - f), f + 10f * (1f - f), 1f);
            }
        }

        // Background is drawn after the scale update and before the model.
        DrawBackEffect(t, dt);

        Globals.RenderNextLayer(true);
        badaBoomSprite.Draw(t, null);
        Globals.RenderString("Effulgence RPG", 79f, 28f, -1f, Globals.COLOR_CREY_6, true);
        // While alive the model turns by 40 × sin(0.5t) on y and 20 × sin(0.7t) on z. Update is
        // called twice, with −1 and then 1 as its tenth argument, each on its own layer.
        if (!calmarKilled)
        {
            cal_ay = 40f * Mathf.Sin(t * 0.5f);
            cal_az = 20f * Mathf.Sin(t * 0.7f);
            Globals.RenderNextLayer(true);
            calmar3d.Update(t, dt, cal_ax, cal_ay, cal_az, cal_dx, cal_dy, cal_dz, null, -1, false);
            Globals.RenderNextLayer(true);
            calmar3d.Update(t, dt, cal_ax, cal_ay, cal_az, cal_dx, cal_dy, cal_dz, null, 1, false);
        }

        Globals.RenderNextLayer(true);
        // Sand from KillCalmar is drawn on the last layer.
        sand.Draw(Globals.frameStartTime);
    }

    public void DrawPoly(float t, float dt)
    {
        // Same structure as DrawCalmar without the entrance scale, using poly3d and polyKilled.
        DrawBackEffect(t, dt);

        Globals.RenderNextLayer(true);
        Globals.RenderString("Effulgence RPG", 63f, 23f, -1f, Globals.COLOR_CREY_6, true);
        Globals.RenderNextLayer(true);
        if (!polyKilled)
        {
            cal_ay = 40f * Mathf.Sin(t * 0.5f);
            cal_az = 20f * Mathf.Sin(t * 0.7f);
            Globals.RenderNextLayer(true);
            poly3d.Update(t, dt, cal_ax, cal_ay, cal_az, cal_dx, cal_dy, cal_dz, null, -1, false);
            Globals.RenderNextLayer(true);
            poly3d.Update(t, dt, cal_ax, cal_ay, cal_az, cal_dx, cal_dy, cal_dz, null, 1, false);
        }

        Globals.RenderNextLayer(true);
        sand.Draw(Globals.frameStartTime);
    }

    public void DrawColumn(float t, float dt)
    {
        // Draws the five column segments, each with its own rotation, around a shared moving point
        // light, then the sandbox.
        DrawBackEffect(t, dt);

        Globals.RenderNextLayer(true);
        Quaternion quat;
        // Same spin table as KillColumn, indexed by segment.
        float[] tMults = { 6f, 10f, 10f, 10f, 8f };
        // Light path: x within 36 ± 10, y within 15 ± 10, and z = 30 × cos²(t), which stays
        // between 0 and 30.
        Vector3 pntPos = new Vector3(36f + 10f * Mathf.Sin(t), 15f + 10f * Mathf.Sin(t * 3f),
                30f * Mathf.Cos(t) * Mathf.Cos(t));
        if (!columnKilled)
        {
            for (int i = 0; i < column3D_1.Count; i++)
            {
                // Each segment tilts up to 10° around x at its own rate and spins around y at
                // tMults[i] × 2.5 degrees per second.
                quat =
                    Quaternion.Euler(Mathf.Sin(t * (1f + 0.3f * i)) * 10f, t * tMults[i] * 2.5f, 0f);
                column3D_1[i].pointLightPos = pntPos;
                column3D_1[i].Update(t, dt, 0f, 0f, 0f, 0f, 0f, 0f, null, -1, false, quat);
            }

            // Second pass with 1 as the tenth argument, rebuilding the same rotations.
            Globals.RenderNextLayer(true);
            for (int i = 0; i < column3D_1.Count; i++)
            {
                quat =
                    Quaternion.Euler(Mathf.Sin(t * (1f + 0.3f * i)) * 10f, t * tMults[i] * 2.5f, 0f);
                column3D_1[i].Update(t, dt, 0f, 0f, 0f, 0f, 0f, 0f, null, 1, false, quat);
            }
        }

        Globals.RenderNextLayer(true);
        sand.Draw(t);
    }

    public void DrawHairBoss(float t, float dt)
    {
        // Draws the hair boss scene: hair group and beard group swaying together, the hat riding
        // on the beard, labels, the two beams, the sandbox and any bubble still within its time.
        DrawBackEffect(t, dt);
        Globals.RenderNextLayer(true);
        float hairsAddX, hairsAddY;
        // Shared sway: ±10 horizontally and ±2 vertically, added to both groups.
        float csin = 10f * Mathf.Sin(t * 2f);
        float fsin = 2f * Mathf.Sin(t * 0.7f);
        // Hair strands are read only while hairsVisible is set, which StartAppearHairs sets after
        // filling the list with five strands.
        if (hairsVisible)
        {
            hairsAddX = hairsX;
            hairsAddY = hairsY;
            if (hairsAppearFlag)
            {
                // Slides the hair group in from 30 cells left over two seconds. The square root
                // makes it fast at first and slow at the end.
                float f = (t - hairsAppearTime) * 0.5f;
                if (f >= 1f)
                {
                    hairsAppearFlag = false;
                    f = 1f;
                }

                f = Mathf.Sqrt(f);
                hairsAddX = hairsX - (1f - f) * 30f;
            }

            // Five strands spread four cells apart in two rows at depths −1 and 0.
            hairs[0].SetPos(hairsAddX + 0f + csin, hairsAddY + 0f + fsin, -1f);
            hairs[1].SetPos(hairsAddX + 4f + csin, hairsAddY + 1f + fsin, -1f);
            hairs[2].SetPos(hairsAddX + 8f + csin, hairsAddY + 0f + fsin, -1f);
            hairs[3].SetPos(hairsAddX + 2f + csin, hairsAddY + 1f + fsin, 0f);
            hairs[4].SetPos(hairsAddX + 6f + csin, hairsAddY + 1f + fsin, 0f);
            for (int i = 0; i < hairs.Count; i++) hairs[i].Draw(t, dt);
            Globals.RenderNextLayer(true);
            // The hair sprite follows the group, one row above the strands.
            hairSprite.x = hairsAddX + csin;
            hairSprite.y = hairsAddY + 1f + fsin;
            hairSprite.Draw(t, null);
        }

        Globals.RenderNextLayer(true);
        // The hair offsets are reused here for the beard.
        hairsAddX = beardX;
        hairsAddY = beardY;
        if (beardsAppearFlag)
        {
            // The beard slides in from 50 cells right over two seconds with the same square-root
            // ease.
            float f = (t - beardsAppearTime) * 0.5f;
            if (f >= 1f)
            {
                beardsAppearFlag = false;
                f = 1f;
            }

            f = Mathf.Sqrt(f);
            hairsAddX = beardX + (1f - f) * 50f;
        }

        if (shotToBeardFlag)
        {
            // Hit bounce of the beard over two seconds, an offset of sin(20f) × sqrt(1 − f) × 5
            // that dies out at the end.
            float f = (t - shotToBeardTime) * 0.5f;
            if (f >= 1f)
            {
                shotToBeardFlag = false;
                f = 1f;
            }

            hairsAddY += Mathf.Sin(20f * f) * Mathf.Sqrt(1f - f) * 5f;
        }

        // The beard strands sit in a row from the group origin, and the fixed sideways pulls set
        // in InitShowOff give them their shape.
        beard[0].SetPos(hairsAddX + 0f + csin, hairsAddY + 0f + fsin, -1f);
        beard[1].SetPos(hairsAddX + 2f + csin, hairsAddY - 0.5f + fsin, -1f);
        beard[2].SetPos(hairsAddX + 4f + csin, hairsAddY - 0.8f + fsin, -1f);
        beard[3].SetPos(hairsAddX + 6f + csin, hairsAddY - 0.8f + fsin, -1f);
        beard[4].SetPos(hairsAddX + 8f + csin, hairsAddY - 0.8f + fsin, -1f);
        beard[5].SetPos(hairsAddX + 0f + csin, hairsAddY - 0.5f + fsin, -1f);
        beard[6].SetPos(hairsAddX + 12f + csin, hairsAddY - 0f + fsin, -1f);
        for (int i = 0; i < beard.Count; i++) beard[i].Draw(t, dt);
        Globals.RenderNextLayer(true);
        // The beard sprite and the hat are placed from the same offsets, so the hat moves with the
        // beard's slide and bounce.
        beardSprite.x = hairsAddX + 1.5f + csin;
        beardSprite.y = hairsAddY + 1.5f + fsin;
        beardSprite.Draw(t, null);
        Globals.RenderNextLayer(true);
        hat3d.x = hairsAddX + 6f + csin;
        hat3d.y = hairsAddY + 9.5f + fsin;
        // Small point light circling in front of the hat at z −4.
        hat3d.pointLightPos = new Vector3(hat3d.x + 10f * Mathf.Sin(t * 2f), hat3d.y + 4f * Mathf.Sin(t * 3f), -4f);
        hat3d.Update(t, dt, 0f, 0f, 0f, 0f, 0f, 0f, null, 0);
        Globals.RenderNextLayer();
        Globals.RenderString("Effulgence RPG", 2f, 1f, -5f, labelColor);
        Globals.RenderString("Wishlist & Play Demo on Steam", 2f, 0f, -4f, labelColor * 0.3f);

        // Beam from the first hair strand to just under the hat. It flickers between white and
        // grey in 0.05 s steps for 0.3 s and fades until 0.5 s. The flag clears after one second.
        // hairs[0] must exist, so this runs only after StartAppearHairs.
        if (fireToBeardFlag)
        {
            float f = t - shotToBeardTime;
            float dskx = hairs[0].x + 3f;
            float dsky = hairs[0].y;
            float dfkx = hat3d.x;
            float dfky = hat3d.y - 6f;
            if (f <= 0.05f)
            {
                // The fractional parts of the start point are passed at the end so the integer
                // line can start at the exact position.
                Globals.RenderLine((int)dskx, (int)dsky, (int)dfkx, (int)dfky, -2.05f, "MA!PLAS", Color.white,
                    0, 0, null, 1f, 1f, dskx - (int)dskx, dsky - (int)dsky);
            }
            else if (f <= 0.1f)
            {
                Globals.RenderLine((int)dskx, (int)dsky, (int)dfkx, (int)dfky, -2.05f, "MA!PLAS", Color.grey * 0.2f,
                    0, 0, null, 1f, 1f, dskx - (int)dskx, dsky - (int)dsky);
            }
            else if (f <= 0.15f)
            {
                Globals.RenderLine((int)dskx, (int)dsky, (int)dfkx, (int)dfky, -2.05f, "MA!PLAS", Color.white,
                    0, 0, null, 1f, 1f, dskx - (int)dskx, dsky - (int)dsky);
            }
            else if (f <= 0.2f)
            {
                Globals.RenderLine((int)dskx, (int)dsky, (int)dfkx, (int)dfky, -2.05f, "MA!PLAS", Color.grey * 0.2f,
                    0, 0, null, 1f, 1f, dskx - (int)dskx, dsky - (int)dsky);
            }
            else if (f <= 0.25f)
            {
                Globals.RenderLine((int)dskx, (int)dsky, (int)dfkx, (int)dfky, -2.05f, "MA!PLAS", Color.white,
                    0, 0, null, 1f, 1f, dskx - (int)dskx, dsky - (int)dsky);
            }
            else if (f <= 0.3f)
            {
                Globals.RenderLine((int)dskx, (int)dsky, (int)dfkx, (int)dfky, -2.05f, "MA!PLAS", Color.gray * 0.2f,
                    0, 0, null, 1f, 1f, dskx - (int)dskx, dsky - (int)dsky);
            }
            else if (f <= 0.5f)
            {
                Globals.RenderLine((int)dskx, (int)dsky, (int)dfkx, (int)dfky, -2.05f, "MA!PLAS", Color.grey * 0.05f,
                    0, 0, null, 1f, 1f, dskx - (int)dskx, dsky - (int)dsky);
            }

            if (f > 1f)
            {
                fireToBeardFlag = false;
                f = 1f;
            }
        }

        // Beam from the first hair strand to the beard sprite with the same flicker timing. It
        // reads hairs[0] after ShotToHairs has hidden the strands, which works because the list
        // keeps them.
        if (shotToHairFlag)
        {
            float f = t - shotToHairTime;
            float dskx = hairs[0].x + 2f;
            float dsky = hairs[0].y;
            float dfkx = beardSprite.x + 4f;
            float dfky = beardSprite.y - 1f;
            if (f <= 0.05f)
            {
                Globals.RenderLine((int)dskx, (int)dsky, (int)dfkx, (int)dfky, -2.05f, "MA!PLAS", Color.white,
                    0, 0, null, 1f, 1f, dskx - (int)dskx, dsky - (int)dsky);
            }
            else if (f <= 0.1f)
            {
                Globals.RenderLine((int)dskx, (int)dsky, (int)dfkx, (int)dfky, -2.05f, "MA!PLAS", Color.grey * 0.2f,
                    0, 0, null, 1f, 1f, dskx - (int)dskx, dsky - (int)dsky);
            }
            else if (f <= 0.15f)
            {
                Globals.RenderLine((int)dskx, (int)dsky, (int)dfkx, (int)dfky, -2.05f, "MA!PLAS", Color.white,
                    0, 0, null, 1f, 1f, dskx - (int)dskx, dsky - (int)dsky);
            }
            else if (f <= 0.2f)
            {
                Globals.RenderLine((int)dskx, (int)dsky, (int)dfkx, (int)dfky, -2.05f, "MA!PLAS", Color.grey * 0.2f,
                    0, 0, null, 1f, 1f, dskx - (int)dskx, dsky - (int)dsky);
            }
            else if (f <= 0.25f)
            {
                Globals.RenderLine((int)dskx, (int)dsky, (int)dfkx, (int)dfky, -2.05f, "MA!PLAS", Color.white,
                    0, 0, null, 1f, 1f, dskx - (int)dskx, dsky - (int)dsky);
            }
            else if (f <= 0.3f)
            {
                Globals.RenderLine((int)dskx, (int)dsky, (int)dfkx, (int)dfky, -2.05f, "MA!PLAS", Color.gray * 0.2f,
                    0, 0, null, 1f, 1f, dskx - (int)dskx, dsky - (int)dsky);
            }
            else if (f <= 0.5f)
            {
                Globals.RenderLine((int)dskx, (int)dsky, (int)dfkx, (int)dfky, -2.05f, "MA!PLAS", Color.grey * 0.05f,
                    0, 0, null, 1f, 1f, dskx - (int)dskx, dsky - (int)dsky);
            }

            if (f > 1f)
            {
                shotToHairFlag = false;
                f = 1f;
            }
        }

        // Sand from ShotToHairs is drawn after both groups.
        Globals.RenderNextLayer(true);
        sand.Draw(t);
        Globals.RenderNextLayer(true);
        // A bubble is drawn while its time is at or after t, so ShowBubble(bid, dur) shows it for
        // dur seconds.
        for (int i = 0; i < bubbleTimes.Count; i++)
            if (bubbleTimes[i] >= t)
                tBubbles[i].Draw(t, false);
    }

    public void StartAppearHairs()
    {
        // Rebuilds the five hair strands each time the group returns and starts the two-second
        // slide-in. Their positions are replaced in the next DrawHairBoss frame.
        hairs.Clear();
        hairs.Add(new Hair(-20f, 14f, 0f, -90f, 1.2f, ":beard", Globals.COLOR_CREY_F, 3.3f, 30f));
        hairs.Add(new Hair(-16f, 15f, 0f, 90f, 1.2f, ":selkcah", Globals.COLOR_CREY_F, 3.3f, -30f));
        hairs.Add(new Hair(-12f, 14f, 0f, -90f, 1.2f, ":beard", Globals.COLOR_CREY_F, 3.3f, 30f));
        hairs.Add(new Hair(-18f, 15f, 0f, 90f, 1f, ":selkcah", Globals.COLOR_CREY_2, 3.3f, -20f));
        hairs.Add(new Hair(-14f, 15f, 0f, 90f, 1f, ":selkcah", Globals.COLOR_CREY_2, 3.3f, -10f));
        // Opposite sideways pulls on the two outer front strands.
        hairs[0].gravityStrengthH = -10f;
        hairs[2].gravityStrengthH = 10f;
        hairsVisible = true;
        hairsAppearFlag = true;
        hairsAppearTime = Globals.frameStartTime;
    }

    public void ShotToBeard()
    {
        // Starts both the beam to the hat and the beard bounce from the same time.
        fireToBeardFlag = true;
        shotToBeardFlag = true;
        shotToBeardTime = Globals.frameStartTime;
    }

    public void ShotToHairs()
    {
        // Hides the hair group and breaks the hair sprite and every strand into sand, then starts
        // the beam toward the beard. The strands stay in the list, so the beam can still start
        // from hairs[0].
        hairsVisible = false;
        sand.AddSprite(hairSprite, Mathf.RoundToInt(hairSprite.y) + 1,
            Mathf.RoundToInt(hairSprite.x) + 2, 0, Globals.frameStartTime, 0.2f,
            0.03f);
        for (int i = 0; i < hairs.Count; i++)
            sand.AddHair(hairs[i], 0, 3, Globals.frameStartTime, Globals.frameStartDeltaTime, 0.3f, 0.0f);
        shotToHairFlag = true;
        shotToHairTime = Globals.frameStartTime;
    }

    public void ShowBubble(int bid, float dur)
    {
        // Shows bubble bid for dur seconds and plays a sound. bid must be below the eight entries
        // made in InitShowOff.
        bubbleTimes[bid] = Globals.frameStartTime + dur;
        PlaySnd("heal_one");
    }

    public void PlaySnd(string s)
    {
        // Thin wrapper that lets CreateDelayCall play a named sound by targeting this method by
        // name with a string argument.
        Globals.sounds.Play(s);
    }

    // Screen drawing function
    public override void DrawScreen(float t, float dt)
    {
        // Calls the draw method for the scene that InitShowOff built. The ids here must match the
        // cases there, since each draw method uses objects only its own case creates.
        switch (ID)
        {
            default:
                break;
            // Harpy Scene
            case 1:
                DrawHarpy(t, dt);
                break;
            // Printer Scene
            case 2:
                DrawPrint(t, dt);
                break;
            // Plasma Rift Scene
            case 3:
                DrawFire(t, dt);
                break;
            // XMas Tree Scene
            case 4:
                DrawXMas(t, dt);
                break;
            // Calmar (Head Shot)
            case 5:
                DrawCalmar(t, dt);
                break;
            // Poly 
            case 6:
                DrawPoly(t, dt);
                break;
            // Dragon Scene
            case 7:
                DrawHiRes(t, dt);
                break;
            // Bars
            case 8:
                DrawBars(t, dt);
                break;
            // Column
            case 9:
                DrawColumn(t, dt);
                break;
            // Hair Boss
            case 10:
                DrawHairBoss(t, dt);
                break;
        }
    }

    // On Screen clicked
    public override void ClickScreen(float x, float y)
    {
    }

    // On Key pressed
    public override void KeyPressScreen()
    {
    }

    // Callback when screen is leaved
    public override void OnLeaveScreen(int toScreenID)
    {
    }

    // Callback when screen is entered
    public override void OnEnterScreen(int fromScreenID)
    {
        // Starts the entrance scale for every scene, though only DrawCalmar reads it. Only the
        // hair boss scene goes on to schedule a dialogue.
        calmarEnterScreenTime = Globals.frameStartTime;
        calmarEnterScreenFlag = true;
        if (ID != 10) return;

        // Dialog
        float t = 0f;
        // Timeline from entry, with t as a running offset: beard slides in at 0, hairs appear at
        // 2.5 s, first beard shot at 11.5 s, hairs shattered at 14 s, back at 16 s, second beard
        // shot at 21.5 s, shattered at 24.5 s, back at 26.5 s and shattered again at 28.5 s.
        beardsAppearFlag = true;
        beardsAppearTime = Globals.frameStartTime;
        // Every call is named by a string and carries its own arguments, so a renamed method or a
        // changed signature has to be changed here too.
        Globals.CreateDelayCall(this, "PlaySnd", t + 0.2f, "appear");
        t += 2.5f;
        Globals.CreateDelayCall(this, "StartAppearHairs", t);
        Globals.CreateDelayCall(this, "PlaySnd", t + 0.2f, "appear3");
        // Bubbles 0 and 1 at 5.0 and 8.0 s, for 3 and 3.5 s.
        Globals.CreateDelayCall(this, "ShowBubble", t + 2.5f, 0, 3f);
        Globals.CreateDelayCall(this, "ShowBubble", t + 5.5f, 1, 3.5f);
        t += 9f;
        // ShotToBeard at 11.5 s with bubble 2 at 12.5 s for 1.5 s.
        Globals.CreateDelayCall(this, "ShotToBeard", t);
        Globals.CreateDelayCall(this, "PlaySnd", t, "turel_attack");
        Globals.CreateDelayCall(this, "ShowBubble", t + 1f, 2, 1.5f);
        t += 2.5f;
        // First shatter at 14 s, with the break sound 0.1 s later.
        Globals.CreateDelayCall(this, "ShotToHairs", t);
        Globals.CreateDelayCall(this, "PlaySnd", t, "turel_attack");
        Globals.CreateDelayCall(this, "PlaySnd", t + 0.1f, "destroying1");
        t += 2f;
        // Hairs return at 16 s, with bubbles 3 and 4 at 17 and 19 s.
        Globals.CreateDelayCall(this, "StartAppearHairs", t);
        Globals.CreateDelayCall(this, "PlaySnd", t + 0.2f, "appear3");
        Globals.CreateDelayCall(this, "ShowBubble", t + 1f, 3, 2f);
        Globals.CreateDelayCall(this, "ShowBubble", t + 3f, 4, 2.5f);
        t += 5.5f;
        // Second beard shot at 21.5 s and bubble 5 at 22.5 s for 3 s.
        Globals.CreateDelayCall(this, "ShotToBeard", t);
        Globals.CreateDelayCall(this, "PlaySnd", t, "turel_attack");
        Globals.CreateDelayCall(this, "ShowBubble", t + 1f, 5, 3f);
        t += 3f;
        // Second shatter at 24.5 s.
        Globals.CreateDelayCall(this, "ShotToHairs", t);
        Globals.CreateDelayCall(this, "PlaySnd", t, "turel_attack");
        Globals.CreateDelayCall(this, "PlaySnd", t + 0.1f, "destroying1");
        t += 2f;
        // Hairs return at 26.5 s.
        Globals.CreateDelayCall(this, "StartAppearHairs", t);
        Globals.CreateDelayCall(this, "PlaySnd", t + 0.2f, "appear3");
        t += 2f;
        // Last shatter at 28.5 s, followed by bubbles 6 and 7 at 31.5 and 33.5 s.
        Globals.CreateDelayCall(this, "ShotToHairs", t);
        Globals.CreateDelayCall(this, "PlaySnd", t, "turel_attack");
        Globals.CreateDelayCall(this, "PlaySnd", t + 0.1f, "destroying1");
        Globals.CreateDelayCall(this, "ShowBubble", t + 3f, 6, 2f);
        Globals.CreateDelayCall(this, "ShowBubble", t + 5f, 7, 2.5f);
    }

    // Distance from a cell to the nearest cell with another code (breadth-first search), -1 if none
    private static int BreadthFirstSearch(int frame0, int row0, int col0, bool diagonals, CS src)
    {
        // Searches outward from the start cell through cells with the same code and returns the
        // step count to the first neighbour whose code differs. Cells outside the image are not
        // counted as different, so a region touching the border is measured only to other codes.
        // It returns −1 when the region has no other-code neighbour, for example a frame filled
        // with one code.
        int code = src.codes[frame0, row0, col0];
        (int dr, int dc)[] straight = { (-1, 0), (1, 0), (0, -1), (0, 1) };
        (int dr, int dc)[] withDiagonals = { (-1, 0), (1, 0), (0, -1), (0, 1), (-1, -1), (-1, 1), (1, -1), (1, 1) };
        (int dr, int dc)[] dirs = diagonals ? withDiagonals : straight;
        // Each call allocates its own visited grid, which covers only the given frame.
        bool[,] visited = new bool[src.rows, src.cols];
        Queue<(int row, int col, int dist)> queue = new Queue<(int row, int col, int dist)>();
        visited[row0, col0] = true;
        queue.Enqueue((row0, col0, 0));
        // Breadth-first order means the first differing neighbour found is a nearest one. With
        // diagonals a step includes corners, so the distance is the larger of the row and column
        // gaps.
        while (queue.Count > 0)
        {
            (int row, int col, int dist) cell = queue.Dequeue();
            foreach ((int dr, int dc) dir in dirs)
            {
                int nr = cell.row + dir.dr;
                int nc = cell.col + dir.dc;
                // Neighbours off the image or already queued are skipped.
                if (nr < 0 || nr >= src.rows || nc < 0 || nc >= src.cols || visited[nr, nc]) continue;
                int nd = cell.dist + 1;
                // Returns the distance as soon as it is found. Three steps away in a 'c' run gives
                // 3, which the dragon pass turns into '#'.
                if (src.codes[frame0, nr, nc] != code) return nd;
                // Only same-code cells are queued, so the search never leaves the start cell's
                // connected region.
                visited[nr, nc] = true;
                queue.Enqueue((nr, nc, nd));
            }
        }

        // No cell of another code could be reached.
        return -1;
    }

    private static bool ColorApproximately(Color a, Color b, float tol = 0.01f)
    {
        // Colours match when all four channels, alpha included, differ by at most the tolerance,
        // 0.01 by default. A red channel off by 0.005 still matches.
        return Mathf.Abs(a.r - b.r) <= tol && Mathf.Abs(a.g - b.g) <= tol && Mathf.Abs(a.b - b.b) <= tol &&
               Mathf.Abs(a.a - b.a) <= tol;
    }
}
