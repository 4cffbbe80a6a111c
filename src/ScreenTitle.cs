/*
 * Runs the title screen: it builds all of its controls once in the constructor, then draws and
 * animates them every frame in DrawScreen. Controls are sorted into groups by their tag value: 1
 * is the main menu, 2 is the options panel, 5 is the first-launch language step and 6 is the
 * first-launch glow step. SetupLaunchStep enables the group that matches Globals.firstLaunchStep,
 * and the proceed buttons move that value from 0 to 1 to 2. Once step 2 is reached, mode (0 =
 * menu, 1 = options) together with modeChanging and modeTime drives a one-second slide between the
 * menu and options groups. Each setting that changes is written to PlayerPrefs straight away.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;
using System;

public class ScreenTitle : TextScreen {
	public Sprite captionSprite;
	public Sprite captionRPGSprite;
	public Sprite treeSprite1;
	public Sprite treeSprite2;
	public Sprite treeSprite3;
	/// <summary>
	/// Caption wobble: each caption offset is blended from (titleAX1, titleAY1) to (titleAX2,
	/// titleAY2) over titleDur seconds, starting at titleTime. When a segment ends, DrawScreen
	/// rolls a new random target.
	/// </summary>
	public float titleAX1;
	public float titleAX2 = 10f;
	public float titleAY1;
	public float titleAY2;
	public float titleTime;
	public float titleDur = 1f;
	public Sprite3D planetSprite3D;
	/// <summary>
	/// One entry per path row, six rows in all; DrawScreen only uses the first character of each
	/// entry.
	/// </summary>
	public string[] pathChars = new string[]{".,", ",.", "-+", ":.", "=+", "#o"};
	/// <summary>
	/// While afterIntroFlag is set, DrawScreen runs the staged intro using the absolute times
	/// below, which StartAppearAfterIntro computes.
	/// </summary>
	public bool afterIntroFlag;
	public float afterIntroTime;
	public float afterIntroPlanetTime;
	public float afterIntroTitleTime;
	public float afterIntroGroundTime;
	public float afterIntroTreeTime;
	public float afterIntroEndTime;
	/// <summary>
	/// wasAppear is set only by the intro branch of DrawScreen, so falling leaves appear only after
	/// an intro has run.
	/// </summary>
	public bool wasAppear;
	public float firstAppearTime;
	public float leafsTime;
	/// <summary>
	/// Leaf glyphs cycle through this array by index modulo 4, so it must keep at least four
	/// entries.
	/// </summary>
	public char[] leafChars = new char[]{'L', 'e', 'a', 'f'};
	public List<OneLeaf> leafs = new List<OneLeaf>();
	/// <summary>
	/// mode is 0 for the menu and 1 for options; modeChanging is nonzero during the one-second
	/// slide that began at modeTime.
	/// </summary>
	public int mode;
	public float modeTime;
	public int modeChanging;
	public Frame cursorFrame;
	/// <summary>
	/// Selected options row, from 0 to 4: glow, colour, language, music, sound. setCurPos turns it
	/// into the cursorFrame y position.
	/// </summary>
	public int optCurPosID;
	public Label musicLabel;
	public Label soundLabel;
	public Button proceedButton;
	public Button quitXyCombButton;
	public Button moreInfoButton;
	public Button twitterButton;
	public Color optionValueColor;
	public Color eaTextColor;
	public Color badgeColor;
	public string meStr = "Game by Alex Morrow, Music by Sam Keller";
	public Sprite descEffect;
	public Sprite tenSprite;
	/// <summary>
	/// Start time for typing out the early-access text. -1 means it is not started yet, and
	/// DrawScreen then sets it on the first frame.
	/// </summary>
	public float testDescTime = -1;
	public PeriodicTrans periodicT;


	public ScreenTitle() : base(2) {
		backEffect = new BackEffect(2,"A?n*o+m:a~l,y.");
		captionSprite = new Sprite(Globals.cSprites.cs["Effulgence2"],4,27,5,true);
		captionSprite.fadeColor = Color.white;
		captionSprite.rotated = true;
		captionRPGSprite = new Sprite(Globals.cSprites.cs["RPG2"],73,27,5,true);
		captionRPGSprite.fadeColor = Color.white;
		captionRPGSprite.rotated = true;
		treeSprite1 = new Sprite(Globals.cSprites.cs["Tree1"],6,20,3,true);
		treeSprite1.SetSway(
			new Vector3(21,18,3),new Vector3(1,1.5f,2),new Vector3(3,3,3),new Vector3(1,1,5)
		);
		treeSprite1.fadeColor = Color.white;
		treeSprite2 = new Sprite(Globals.cSprites.cs["Tree1_1"],6,8,3,true);
		treeSprite2.fadeColor = Color.white;
		treeSprite3 = new Sprite(Globals.cSprites.cs["Tree1_2"],6,8,3,true);
		treeSprite3.SetSway(
			new Vector3(13,2,3), new Vector3(5,3,0.3f), new Vector3(4,4,4), new Vector3(1,1,5)
		);
		treeSprite3.fadeColor = Color.white;
		planetSprite3D = new Sprite3D(75, -3, 30);
		planetSprite3D.GenerateSphere(3400, 20, 20, 20, "*.:!$", Globals.HEX2Color("02135c"));
		planetSprite3D.dRotVector = new Vector3(-6,-2,0);
		planetSprite3D.lightVector = new Vector3(-5,9,-3);
		planetSprite3D.rotFlag = true;
		planetSprite3D.cursorGOS.Hide();
		planetSprite3D.RandomDeform();
		planetSprite3D.RandomDeform();

		// bi records where this group begins, so the tag loop further down marks only the menu
		// buttons added here.
		int bi = buttons.Count;
		// Menu buttons in insertion order: 0 play, 1 options, 2 quit, 3 editor, 4 roadmap, 5
		// feedback, 6 twitter, 7 extras, 8 xyComb exit. Code elsewhere uses buttons[3] to mean the
		// editor button, so this order must not change.
		buttons.Add(new Button(1, "btnPlay",		76,19,0,5,3,3,4,	new CallbackPuchButton(PushPlay),			Key.P,		0, true, "P", false, true));
		buttons.Add(new Button(1, "btnOptions",		76,15,0,5,3,3,4,	new CallbackPuchButton(PushOptions),		Key.Tab,	0, true, "Tab", false, true));
		buttons.Add(new Button(0, "btnQuit",		76,11,0,5,3,3,4,	new CallbackPuchButton(PushQuit),			Key.None));
		buttons.Add(new Button(1, "btnEditor",		7,3,0,5,3,3,4,		new CallbackPuchButton(PushEditor),			Key.E,		0, true, "E", false, true));
		buttons.Add(new Button(0, "btnRoadmap",		76,7,0,5,3,3,4,		new CallbackPuchButton(PushWishlist),		Key.None));
		buttons.Add(new Button(0, "lblFeedback",	76,3,0,5,3,3,4,		new CallbackPuchButton(PushFeedback),		Key.None));
		buttons.Add(new Button(0, "lblTwitter",		48,19,0,5,3,3,4,	new CallbackPuchButton(PushTwitter),		Key.None));
		twitterButton = buttons[buttons.Count-1];
		twitterButton.enabled = !Globals.DISABLE_EXTRA_BUTTON;
		buttons.Add(new Button(0, "btnExtras",		49,14,0,5,3,3,4,	new CallbackPuchButton(PushMoreInfo),		Key.None));
		moreInfoButton = buttons[buttons.Count-1];
		moreInfoButton.enabled = !Globals.DISABLE_EXTRA_BUTTON;
		buttons.Add(new Button(0, "xyCombExit",		48,13,0,5,3,3,4,	new CallbackPuchButton(PushXyCombQuit),		Key.None));
		quitXyCombButton = buttons[buttons.Count-1];
		// The xyComb exit button starts disabled; SetupLaunchStep keeps it disabled unless the
		// menu was entered from that screen.
		quitXyCombButton.enabled = false;
		if (Globals.DISABLE_EDITOR) {
			buttons[3].enabled = false;
		}

		// Every menu button except the editor (3) and the xyComb exit (8) is marked selectable.
		buttons[0].selectable = true;
		buttons[1].selectable = true;
		buttons[2].selectable = true;
		buttons[4].selectable = true;
		buttons[5].selectable = true;
		buttons[6].selectable = true;
		buttons[7].selectable = true;

		EnableCursor(-5);
		AutoSelectCursorButton();

		for (int i=bi; i<buttons.Count; i++) {
			buttons[i].tag = 1;
		}

		optionValueColor = Globals.HEX2Color("df6cb5");
		eaTextColor = Globals.HEX2Color("002570") * 0.6f;
		badgeColor = Globals.HEX2Color("6600FF");


		// OPTION BUTTONS...
		bi = buttons.Count;
		int ei = labels.Count;

		buttons.Add(new Button(1, "btnBack",		42,14,0,5,3,2,4,	new CallbackPuchButton(PushBack),			Key.Escape,		16,true,"Esc#202020;(#808080;B#202020;)"));

		float ox = -2,oy =  2;

		// ox and oy shift each block of option controls together. For example, this label lands at
		// x 63, y 19.
		labels.Add(new Label("lblGlowAmount", 65+ox, 17+oy, -3,Color.white,1,4));
		buttons.Add(new Button(1, "+",			69+ox,18+oy,0,5,3,2,4,	new CallbackPuchButton(PushGlow1),			Key.Digit1,		0, true, "1", true, false));
		buttons.Add(new Button(1, "++",			77+ox,18+oy,0,5,3,2,4,	new CallbackPuchButton(PushGlow2),			Key.Digit2,		0, true, "2", true, false));
		buttons.Add(new Button(1, "+++", 		86+ox,18+oy,0,5,3,2,4,	new CallbackPuchButton(PushGlow3),			Key.Digit3,		0, true, "3", true, false));
		// The only three entries in frames are these glow frames, and SelectGlowFrame picks one by
		// index 3 - fontGlowAmount. Their order must match the "+", "++" and "+++" buttons.
		frames.Add(new Frame(Globals.cSprites.cs["SmallFrame1"], 2,3, 0,2, 68+ox,19+oy, 2.2f, 9, 5));
		frames.Add(new Frame(Globals.cSprites.cs["SmallFrame1"], 2,3, 0,2, 76+ox,19+oy, 2.2f, 10, 5));
		frames.Add(new Frame(Globals.cSprites.cs["SmallFrame1"], 2,3, 0,2, 85+ox,19+oy, 2.2f, 11, 5));
		// cursorFrame is kept out of the frames list. It is drawn separately, and only while
		// options are open and settled.
		cursorFrame = new Frame(Globals.cSprites.cs["SidesFrame1"], 2,3, 0,2, 65, 21, 2.2f, 30, 5);

		// color
		ox = 11.5f; oy = 4;
		labels.Add(new Label("lblOptionBackground", 68+ox, 12+oy, -3,Color.white,3,4));
		buttons.Add(new Button(0, "<<<",			57+ox,11+oy,0,5,3,2,4,	new CallbackPuchButton(PushPrevColor),			Key.T,		0, true, "", true, false));
		buttons.Add(new Button(0, ">>>",			73+ox,11+oy,0,5,3,2,4,	new CallbackPuchButton(PushNextColor),			Key.Y,		0, true, "", true, false));

		// lang
		ox = 11.5f; oy = -1;
		// The options panel has its own language selector. A second one, using the same keys, is
		// built below for first-launch step 0.
		labels.Add(new Label("lblCurLang", 68+ox, 11+oy, -3,optionValueColor,3,4));
		buttons.Add(new Button(0, "<<<",			56+ox,12+oy,0,5,3,2,4,	new CallbackPuchButton(PushPrevLng),			Key.K,		0, true, "", true, false));
		buttons.Add(new Button(0, ">>>",			74+ox,12+oy,0,5,3,2,4,	new CallbackPuchButton(PushNextLng),			Key.L,		0, true, "", true, false));

		// Volume Music
		ox = 25; oy = 2;
		labels.Add(new Label("lblMusicVolume",38+ox,4+oy, -3,Color.white,1,4));
		musicLabel = new Label("70%",54.5f+ox,4+oy, -3,optionValueColor,3,4, false, 1, false, true);
		labels.Add(musicLabel);
		buttons.Add(new Button(0, "<<<", 45+ox, 5+oy, 0,5,3,2,4, new CallbackPuchButton(PushVMusicLeft),	Key.H,	0, true, "", true, false));
		buttons.Add(new Button(0, ">>>", 58+ox, 5+oy, 0,5,3,2,4, new CallbackPuchButton(PushVMusicRight),	Key.J,	0, true, "", true, false));

		// Volume Sound
		ox = -3; oy = -2;
		labels.Add(new Label("lblSoundVolume",66+ox,4+oy, -3,Color.white,1,4));
		soundLabel = new Label("100%",82.5f+ox,4+oy, -3,optionValueColor,3,4, false, 1, false, true);
		labels.Add(soundLabel);
		buttons.Add(new Button(0, "<<<", 73+ox, 5+oy, 0,5,3,2,4, new CallbackPuchButton(PushVSoundLeft),	Key.F,	0, true, "", true, false));
		buttons.Add(new Button(0, ">>>", 86+ox, 5+oy, 0,5,3,2,4, new CallbackPuchButton(PushVSoundRight),	Key.G,	0, true, "", true, false));

		// Every button and label added since bi is tagged 2, so the slide code can move the
		// options panel as one group.
		for (int i=bi; i<buttons.Count; i++) {
			buttons[i].tag = 2;
		}
		for (int i=ei; i<labels.Count; i++) {
			labels[i].tag = 2;
		}

		// LANGUAGE SELECT BUTTONS
		bi = buttons.Count;
		ei = labels.Count;

		ox = 0; oy = 2;

		// select language
		labels.Add(new Label("lblSelLng",			68+ox,14+oy,	-3,
			Globals.HEX2Color("8800ff"),3,4));

		labels.Add(new Label("lblCurLang", 68+ox, 11+oy, -3,Color.white,3,4));
		buttons.Add(new Button(0, "<<<",			56+ox,12+oy,0,5,3,2,4,	new CallbackPuchButton(PushPrevLng),			Key.K,		0, true, "", true, false));
		buttons.Add(new Button(0, ">>>",			74+ox,12+oy,0,5,3,2,4,	new CallbackPuchButton(PushNextLng),			Key.L,		0, true, "", true, false));

		// always in title options
		labels.Add(new Label("lblAlwaysOptions",	68+ox, 7+oy, -3, Globals.COLOR_CREY_6,		3,4, true, 30, true));

		buttons.Add(new Button(1, "btnProceed", 	68+ox, 4,     0, 5, 3, 3, 4, new CallbackPuchButton(PushProceed1), Key.Enter,	32, true, "Enter#202020;(#808080;A#202020;)"));

		// Tag 5 controls are shown only while firstLaunchStep is 0.
		for (int i=bi; i<buttons.Count; i++) {
			buttons[i].tag = 5;
		}
		for (int i=ei; i<labels.Count; i++) {
			labels[i].tag = 5;
		}

		// HINT BRIGHTNESS FRAME...
		bi = buttons.Count;
		ei = labels.Count;

		ox = 0; oy = 2;

		// select glow
		labels.Add(new Label("lblSelGlow",			68+ox,14+oy,	-3,
			Globals.HEX2Color("8800ff"),3,4));

		buttons.Add(new Button(0, "<<<",			59+ox,12+oy,0,5,3,2,4,	new CallbackPuchButton(PushPrevGlow),			Key.K,		0, true, "", true, false));
		buttons.Add(new Button(0, ">>>",			71+ox,12+oy,0,5,3,2,4,	new CallbackPuchButton(PushNextGlow),			Key.L,		0, true, "", true, false));

		// always in title options
		labels.Add(new Label("lblAlwaysOptions",	68+ox, 7+oy, -3, Globals.COLOR_CREY_6,		3,4, true, 30, true));

		// Only this proceed button is kept in proceedButton: PushProceed1 disables it briefly, and
		// the step-1 glow preview is drawn relative to it.
		proceedButton = new Button(1, "btnProceed",68+ox,4, 0,5,3,3,4, new CallbackPuchButton(PushProceed2),	Key.Enter,		32, true,"Enter#202020;(#808080;A#202020;)");
		buttons.Add(proceedButton);

		// Tag 6 controls are shown only while firstLaunchStep is 1.
		for (int i=bi; i<buttons.Count; i++) {
			buttons[i].tag = 6;
		}
		for (int i=ei; i<labels.Count; i++) {
			labels[i].tag = 6;
		}




		// All glow frames start hidden; SetupLaunchStep case 2 shows the right one.
		SelectGlowFrame(true);


		periodicT = new PeriodicTrans();
		// Rotation settings for the periodic transform used to draw the badge text.
		periodicT.SetPeriodicAngleX(10,2,0);
		periodicT.SetPeriodicAngleY(15,1,0);

	}
	/// <summary>
	/// Enables exactly one control group per first-launch step by comparing tags. Any
	/// firstLaunchStep value other than 0, 1 or 2 leaves every control as it is.
	/// </summary>
	public void SetupLaunchStep () {	// 0 - lang, 1 - glow
		switch (Globals.firstLaunchStep) {
			case 0 : {
				for (int i=0; i<buttons.Count; i++) {
					buttons[i].enabled = buttons[i].tag == 5;
				}
				for (int i=0; i<labels.Count; i++) {
					labels[i].enabled = labels[i].tag == 5;
				}
				DisableCursor();
			} break;
			case 1 : {
				for (int i=0; i<buttons.Count; i++) {
					buttons[i].enabled = buttons[i].tag == 6;
				}
				for (int i=0; i<labels.Count; i++) {
					labels[i].enabled = labels[i].tag == 6;
				}
				DisableCursor();
			} break;
			// Step 2 turns on both the menu (tag 1) and options (tag 2) groups. Calling
			// SetOptionsControlsPos(1) then pushes the options 60 units to the right, out of view,
			// until PushOptions slides them in.
			case 2 : {
				for (int i=0; i<buttons.Count; i++) {
					buttons[i].enabled = buttons[i].tag != 5 && buttons[i].tag != 6;
				}
				for (int i=0; i<labels.Count; i++) {
					labels[i].enabled = labels[i].tag != 5 && labels[i].tag != 6;
				}

				// The blanket enable above would undo earlier disables, so the editor, xyComb exit
				// and extra buttons are disabled again here.
				if (Globals.DISABLE_EDITOR) {
					buttons[3].enabled = false;
				}
				if (Globals.menuFrom != (int)ScreenENM.xyComb) {
					quitXyCombButton.enabled = false;
				}
				if (Globals.DISABLE_EXTRA_BUTTON) {
					moreInfoButton.enabled = false;
					twitterButton.enabled = false;
				}

				SetOptionsControlsPos(1);
				SelectGlowFrame();
				EnableCursor(-5);
				AutoSelectCursorButton();
				testDescTime = Globals.frameStartTime;
			} break;
		}
	}
	/// <summary>
	/// Volume ids run from 0 to 10 and are shown as tens of percent; for example, id 7 is shown as
	/// "70%".
	/// </summary>
	public void SetupVolumesLabes () {
		musicLabel.id = (Globals.optionsLabelsMusicID*10)+"%";
		musicLabel.Calc();
		soundLabel.id = (Globals.optionsLabelsSoundID*10)+"%";
		soundLabel.Calc();
	}

	/// <summary>
	/// Only works in the settled main menu, and only once for each time Globals.TITLE_ESCAPE_FLAG
	/// is set, because the flag is cleared before play starts.
	/// </summary>
	public void TitleEscape () {
		if (mode != 0 || modeChanging != 0) return;
		if (Globals.TITLE_ESCAPE_FLAG) {
			Globals.TITLE_ESCAPE_FLAG = false;
			PushPlay(null);
		}
	}

	/// <summary>
	/// Advances from the language step to the glow step. The step-1 proceed button shares the Enter
	/// key with this one, so it is disabled for 0.2 s and then turned back on by the delayed
	/// ProceedEnableButton call.
	/// </summary>
	public void PushProceed1 (Button btn) {
		Globals.firstLaunchStep = 1;
		SetupLaunchStep();

		proceedButton.enabled = false;
		Globals.CreateDelayCall(this, "ProceedEnableButton", 0.2f);
	}
	public void ProceedEnableButton () {
		proceedButton.enabled = true;
	}
	public void PushProceed2 (Button btn) {
		Globals.firstLaunchStep = 2;
		SetupLaunchStep();
	}

	/// <summary>
	/// Music and sound volume each step by one id and are clamped to 0..10. A press at either limit
	/// does nothing, so no label update and no PlayerPrefs write happen.
	/// </summary>
	public void PushVMusicRight (Button btn) {
		if (Globals.optionsLabelsMusicID < 10) {
			Globals.optionsLabelsMusicID++;
			SetupVolumesLabes();
			Globals.main.OptionsSetMusicVolumeByID();
			PlayerPrefs.SetInt("MUSIC", Globals.optionsLabelsMusicID);
		}
	}
	public void PushVMusicLeft (Button btn) {
		if (Globals.optionsLabelsMusicID > 0) {
			Globals.optionsLabelsMusicID--;
			SetupVolumesLabes();
			Globals.main.OptionsSetMusicVolumeByID();
			PlayerPrefs.SetInt("MUSIC", Globals.optionsLabelsMusicID);
		}
	}
	public void PushVSoundRight (Button btn) {
		if (Globals.optionsLabelsSoundID < 10) {
			Globals.optionsLabelsSoundID++;
			SetupVolumesLabes();
			Globals.main.OptionsSetSoundVolumeByID(true);
			PlayerPrefs.SetInt("SOUND", Globals.optionsLabelsSoundID);
		}
	}
	public void PushVSoundLeft (Button btn) {
		if (Globals.optionsLabelsSoundID > 0) {
			Globals.optionsLabelsSoundID--;
			SetupVolumesLabes();
			Globals.main.OptionsSetSoundVolumeByID(true);
			PlayerPrefs.SetInt("SOUND", Globals.optionsLabelsSoundID);
		}
	}

	/// <summary>
	/// Blocks clicks for 0.1 s, then picks the next screen. With no loaded save place, the tutorial
	/// is shown first if neither it nor a save has been seen; otherwise play goes to level select
	/// or back to menuFrom. With a loaded save place, 0 means level select and any other value is a
	/// screen id, which is entered with StartZCUT(10).
	/// </summary>
	public void PushPlay (Button btn) {
		if (mode != 0) return;
		Globals.controlsInput.clickEmbargoTime = Time.realtimeSinceStartup+0.1f;
		if (Globals.SAVE_LOADED_PLACE < 0) {	// библиотека не грузила сейв
			if (!Globals.tutorialLocShown && !Globals.SAVE_LOADED) {
				Globals.ChangeToScreen((int)ScreenENM.tutorialLocation);
			} else if (Globals.menuFrom < 0) {
				Globals.ChangeToScreen((int)ScreenENM.selectLevel);
			} else {
				Globals.ChangeToScreen(Globals.menuFrom);
			}
		} else {	// библиотека грузила сейв. нафиг запросы, вертаемся
			Globals.tutorialLocShown = true;
			if (Globals.SAVE_LOADED_PLACE == 0) {
				Globals.ChangeToScreen((int)ScreenENM.selectLevel);
			} else {
				Globals.ChangeToScreen(Globals.SAVE_LOADED_PLACE);
				Globals.StartZCUT(10);
			}
			// Clearing the loaded place means later Play presses follow the normal route above.
			Globals.SAVE_LOADED_PLACE = -1;
		}
	}
	/// <summary>
	/// Starts the slide into options. The cursor is turned off here and turned back on by
	/// DrawScreen only when a slide back to mode 0 finishes.
	/// </summary>
	public void PushOptions (Button btn) {
		if (mode != 0) return;
		modeChanging = 1;
		modeTime = Globals.frameStartTime;
		mode = 1;
		DisableCursor();
	}
	public void PushQuit (Button btn) {
		if (mode != 0) return;
		Globals.main.QuitGame();
	}
	public void PushEditor (Button btn) {
		if (mode != 0) return;
		Globals.ChangeToScreen((int)ScreenENM.editorTitle);
	}
	public void PushBack (Button btn) {
		if (mode != 1) return;
		modeChanging = 1;
		modeTime = Globals.frameStartTime;
		mode = 0;
	}

	/// <summary>
	/// fontGlowAmount stays within 1..3. PushNextGlow counts down and wraps 1 to 3; PushPrevGlow
	/// counts up and wraps 3 to 1. Each change calls ResetPools and is saved as GLOW_AMOUNT.
	/// </summary>
	public void PushNextGlow (Button btn) {
		if (--Globals.fontGlowAmount < 1) Globals.fontGlowAmount = 3;
		Globals.chrRender.ResetPools();
		PlayerPrefs.SetInt("GLOW_AMOUNT", Globals.fontGlowAmount);
	}
	public void PushPrevGlow (Button btn) {
		if (++Globals.fontGlowAmount > 3) Globals.fontGlowAmount = 1;
		Globals.chrRender.ResetPools();
		PlayerPrefs.SetInt("GLOW_AMOUNT", Globals.fontGlowAmount);
	}

	/// <summary>
	/// The option buttons map in reverse: "+" sets glow 3, "++" sets 2 and "+++" sets 1. These work
	/// only while options are open (mode 1).
	/// </summary>
	public void PushGlow1 (Button btn) {
		if (mode != 1) return;
		Globals.fontGlowAmount = 3;
		Globals.chrRender.ResetPools();
		SelectGlowFrame();
		PlayerPrefs.SetInt("GLOW_AMOUNT", Globals.fontGlowAmount);
	}
	public void PushGlow2 (Button btn) {
		if (mode != 1) return;
		Globals.fontGlowAmount = 2;
		Globals.chrRender.ResetPools();
		SelectGlowFrame();
		PlayerPrefs.SetInt("GLOW_AMOUNT", Globals.fontGlowAmount);
	}
	public void PushGlow3 (Button btn) {
		if (mode != 1) return;
		Globals.fontGlowAmount = 1;
		Globals.chrRender.ResetPools();
		SelectGlowFrame();
		PlayerPrefs.SetInt("GLOW_AMOUNT", Globals.fontGlowAmount);
	}


	/// <summary>
	/// Opens a feedback form chosen by the current language id: one for "ru", one shared by "zh"
	/// and "zhc", and one for everything else.
	/// </summary>
	public void PushFeedback (Button btn) {
		if (Globals.curLNG == "ru") {
			Application.OpenURL("https://docs.google.com/forms/d/e/FEEDBACK_FORM_ID_RU/viewform?usp=pp_url&entry.2027755648=300");
		} else if (Globals.curLNG == "zh" || Globals.curLNG == "zhc") {
			Application.OpenURL("https://docs.google.com/forms/d/e/FEEDBACK_FORM_ID_ZH/viewform?usp=pp_url&entry.2027755648=300");
		} else {
			Application.OpenURL("https://docs.google.com/forms/d/e/FEEDBACK_FORM_ID_EN/viewform?usp=pp_url&entry.2027755648=300");
		}
	}
	public void PushTwitter (Button btn) {
		Application.OpenURL("https://x.com/example_studio");
	}
	public void PushMoreInfo (Button btn) {
		Globals.ChangeToScreen((int)ScreenENM.moreInfoScr);
	}
	public void PushWishlist (Button btn) {
		Globals.ChangeToScreen((int)ScreenENM.wishList);
	}
	/// <summary>
	/// Does nothing unless the menu was opened from the xyComb screen. In that case it switches
	/// back first, then tells that screen to finish its game start.
	/// </summary>
	public void PushXyCombQuit (Button btn) {
		if (Globals.menuFrom == (int)ScreenENM.xyComb) {
			Globals.ChangeToScreen(Globals.menuFrom);
			((ScreenXyComb)Globals.screens[(int)ScreenENM.xyComb]).StartGameComplete(true);
		}
	}


	/// <summary>
	/// Hides every frame, then shows the one at index 3 - fontGlowAmount unless hideAll is set. For
	/// example, glow 2 shows frame 1. Glow values outside 1..3 would index outside the three
	/// frames.
	/// </summary>
	public void SelectGlowFrame (bool hideAll = false) {
		for (int i=0; i<frames.Count; i++) {
			frames[i].enabled = false;
		}
		frames[3-Globals.fontGlowAmount].enabled = !hideAll;
	}


	/// <summary>
	/// Steps through Globals.strings.lids with wrap-around. If the current language is not in the
	/// list, it does nothing. ResetPools runs before OnLNGChange so the text is rebuilt for the new
	/// language.
	/// </summary>
	public void PushPrevLng (Button btn) {
		int curla = Globals.strings.lids.IndexOf(Globals.curLNG);
		if (curla < 0) return;
		curla--;
		if (curla < 0) curla = Globals.strings.lids.Count-1;

		Globals.curLNG = Globals.strings.lids[curla];
		Globals.chrRender.ResetPools();
		OnLNGChange();
		PlayerPrefs.SetString("LNG", Globals.curLNG);
	}
	public void PushNextLng (Button btn) {
		int curla = Globals.strings.lids.IndexOf(Globals.curLNG);
		if (curla < 0) return;
		curla++;
		if (curla >= Globals.strings.lids.Count) curla = 0;

		Globals.curLNG = Globals.strings.lids[curla];
		Globals.chrRender.ResetPools();
		OnLNGChange();
		PlayerPrefs.SetString("LNG", Globals.curLNG);
	}

	/// <summary>
	/// Colour schemes wrap within 0..7 and are saved as CLR_MODE.
	/// </summary>
	public void PushPrevColor (Button btn) {
		if (--Globals.curColorScheme < 0) Globals.curColorScheme = 7;
		PlayerPrefs.SetInt("CLR_MODE", Globals.curColorScheme);
	}
	public void PushNextColor (Button btn) {
		if (++Globals.curColorScheme > 7) Globals.curColorScheme = 0;
		PlayerPrefs.SetInt("CLR_MODE", Globals.curColorScheme);
	}

	public void StartTreeAppear () {
		treeSprite1.SetAppear(Globals.frameStartTime, 5, new Vector3(21,17,1), new Vector3(1,1,5));
		treeSprite2.SetAppear(Globals.frameStartTime, 5, new Vector3(21,5,1), new Vector3(1,1,5));
		treeSprite3.SetAppear(Globals.frameStartTime, 5, new Vector3(21,5,1), new Vector3(1,1,5));
	}

	/// <summary>
	/// Moves tag-1 controls between their rest y (crY) at tt = 0 and crY - 30 at tt = 1. For
	/// example, a button at crY 19 with tt 0.5 ends up at y 4.
	/// </summary>
	public void SetTitleControlsPos (float tt) {
		for (int i=0; i<buttons.Count; i++) {
			if (buttons[i].tag != 1) continue;
			buttons[i].SetPos(
				buttons[i].x,
				buttons[i].crY * (1-tt) + (buttons[i].crY-30) * tt,
				buttons[i].z
			);
		}
		for (int i=0; i<labels.Count; i++) {
			if (labels[i].tag != 1) continue;
			labels[i].y = labels[i].crY * (1-tt) + (labels[i].crY-30) * tt;
		}
	}
	/// <summary>
	/// Moves tag-2 controls and every glow frame between their rest x (crX) at tt = 0 and crX + 60
	/// at tt = 1. Each frame's sprite x is set as well, so the sprite moves with the frame.
	/// </summary>
	public void SetOptionsControlsPos (float tt) {
		for (int i=0; i<buttons.Count; i++) {
			if (buttons[i].tag != 2) continue;
			buttons[i].SetPos(
				buttons[i].crX * (1-tt) + (buttons[i].crX+60) * tt,
				buttons[i].y,
				buttons[i].z
			);
		}
		for (int i=0; i<labels.Count; i++) {
			if (labels[i].tag != 2) continue;
			labels[i].x = labels[i].crX * (1-tt) + (labels[i].crX+60) * tt;
		}
		for (int i=0; i<frames.Count; i++) {
			frames[i].x = frames[i].crX * (1-tt) + (frames[i].crX+60) * tt;
			frames[i].sprt.x = frames[i].x;
		}
	}
	/// <summary>
	/// Intro schedule relative to now: the planet grows at 0 s, the caption drops at 1.5 s, the
	/// ground rises at 1.7 s, the trees appear at 2.7 s, and the intro ends at 3.5 s.
	/// </summary>
	public void StartAppearAfterIntro () {
		float crt = Globals.frameStartTime;
		afterIntroFlag = true;
		afterIntroTime = crt;
		afterIntroPlanetTime =	crt;
		afterIntroTitleTime =	crt + 0.25f*6.0f;
		afterIntroGroundTime =	crt + 1.7f;
		afterIntroTreeTime =	crt + 2.7f;
		afterIntroEndTime =		crt + 0.25f*14.0f;

		backEffect.StartAppear();
	}
	public override void OnLNGChangeScreen () {
		// While options are open, this puts the menu group back at its fully slid-away position
		// after a language change.
		if (Globals.firstLaunchStep == 2 && mode == 1) {
			SetTitleControlsPos(1);
		}
	}

	public override void DrawScreen(float t, float dt) {
		float rt;
		// global
		DrawBackEffect(t, dt);
		Globals.RenderNextLayer();

	// BUTTONS...
		DrawSprites(t,dt);
		if (Globals.firstLaunchStep == 2) {
			// A slide lasts one second from modeTime, and rt is clamped to 1 on the frame that
			// ends it. When the slide back to the menu finishes, the cursor returns and the
			// early-access typing restarts.
			if (modeChanging != 0) {
				rt = t - modeTime;
				if (rt >= 1) {
					modeChanging = 0;
					rt = 1;
					if (mode == 0) {
						EnableCursor(-5);
						testDescTime = t;
					}
				}
				rt = Globals.easingQuad(rt);

				// In mode 1 the menu slides away while the options slide in; in mode 0 the reverse
				// happens. Both use the same eased rt.
				if (mode == 1) {
					SetTitleControlsPos(rt);
					SetOptionsControlsPos(1-rt);
				}
				if (mode == 0) {
					SetTitleControlsPos(1-rt);
					SetOptionsControlsPos(rt);
				}
			}
		}
		float y,crt;
		bool skipDrawString;
	// INTRO DISAPEAR TITLE SCREEN...
		if (afterIntroFlag) {
			if (t>=afterIntroEndTime) afterIntroFlag = false;
		}
		if (afterIntroFlag) {
			// The planet grows over 2 s. At rt = 1, zCut is 0, the scale is 1 and every position
			// offset is 0, which matches the plain Update call used once the intro ends.
			rt = (t-afterIntroTime)*0.5f;
			if (rt>1) {
				rt = 1;
				Globals.RenderNextLayer();
			} else {
				rt = Globals.easingQuad(rt);
				Globals.RenderNextLayer();
			}
			planetSprite3D.zCut = -(1-rt*rt)*19;
			planetSprite3D.scaleVector = new Vector3(rt, rt, rt);
			planetSprite3D.Update(	// after intro
				Globals.frameStartTime,Globals.frameStartDeltaTime,
				100*(1-rt),50*(1-rt),0,-28*(1-rt),21*(1-rt),0,
				null, 1
			);
		} else {
			Globals.RenderNextLayer();
			planetSprite3D.Update(
				Globals.frameStartTime,Globals.frameStartDeltaTime,
				0,0,0,0,0,0
			);
		}
		Globals.RenderNextLayer();

	// PATH, CAPTIONS
		for (int i=0; i<leafs.Count; i++) {
			Globals.AddToLightmap(
				Globals.lightR, Globals.lightG, Globals.lightB,
				leafs[i].x+1, leafs[i].y+1, 4,
				0, 0, 0,
				Globals.HEX2Color("df6cb5") * 0.15f, false, 1.7f, 0
			);
		}
		float afterIntroGH = 0;
		skipDrawString = false;
		Globals.RenderSetLight(Globals.lightR, Globals.lightG, Globals.lightB, 1);
		if (afterIntroFlag) {
			// The path text is skipped until the ground time. It then rises from 12 units below to
			// 0 over 2 s.
			rt = (t-afterIntroGroundTime)*0.5f;
			if (rt < 0) {
				skipDrawString = true;
			} else {
				if (rt > 1) rt = 1;
				afterIntroGH = -12*(1-Globals.easingQuad(rt));
			}
		}
	// PATH TEXT..
		if (!skipDrawString) {
		for (int pi=0; pi<6; pi++) {
			for (int i=0; i<96; i++) {
				// Row speed factor rt runs from 0.3 for row 0 to 1.0 for row 5. crt swings about
				// 0.4 ± 0.42, and the brightness is rounded to steps of 1/32. For example, rt 1
				// and crt 0.8 give round(2.56) = 3, so the colour is 0.4 × 3/32 of white.
				rt = 0.3f + 0.7f * pi/5f;
				crt = 0.3f*Mathf.Sin(3*Globals.frameStartTime*rt + pi*2 + i*0.2f/rt ) +
					  0.3f*Mathf.Cos(3*Globals.frameStartTime*rt + pi*2 + i*0.2f/rt ) + 0.4f;
				
				// The bottom row, at y 0, shows meStr in its first columns and the path pattern
				// after that.
				if (pi==5 && i<meStr.Length) {
					Globals.RenderChr(
						meStr[i],	i, 5-pi+afterIntroGH, 16,	Color.white*0.4f *(Mathf.RoundToInt(0.1f*rt*crt*32)/32f),
						false, true
					);
				} else {
				Globals.RenderChr(
					pathChars[pi][0], i, 5-pi+afterIntroGH, 16,
					Color.white*0.4f *(Mathf.RoundToInt(0.1f*rt*crt*32)/32f),
					false, true
				);
				}
			}
		}
		Globals.RenderNextLayer();
		}

		if (!afterIntroFlag) {
			if (Globals.I_AM_DEMO) {
				Globals.RenderString("Demo Version", 1,3, -3, Globals.COLOR_CREY_3	);
				Globals.RenderChr(35, 1,2, -3, Globals.COLOR_CREY_1*0.5f);
				Globals.RenderString("80386", 2,2, -3, Globals.COLOR_CREY_1			);
			} else if (Globals.I_AM_EA) {
				Globals.RenderString("Early Access",1,3, -3, Globals.COLOR_CREY_3);
				Globals.RenderString("v",1,2, 0, Globals.COLOR_CREY_3);
				Globals.RenderString("@", 2,2, 0, Globals.COLOR_CREY_1);
				Globals.RenderString("300", 3,2, 0, Globals.COLOR_CREY_7, true);
				Globals.RenderString("bps", 3+"300".Length,2, 0, Globals.COLOR_CREY_1);
				// Starts the typing timer on the first early-access frame after testDescTime was
				// reset to -1.
				if (testDescTime < 0) {
					testDescTime = t;
				}
				// Two strings type out only in the settled menu of step 2: the first starts 1 s
				// after testDescTime and the second 0.5 s after that.
				if (Globals.firstLaunchStep == 2 && mode == 0 && modeChanging == 0 && t-testDescTime>1) {
					Globals.RenderSetLight(Globals.lightR, Globals.lightG, Globals.lightB, 5);
					rt = (t-testDescTime-1)*0.7f;
					Globals.RenderTypeStringCR(
						Globals.S("early5"),rt, 35,7, -1,
						eaTextColor, Globals.COLOR_CREY_F, 31,
						true,true
					);
					rt = (t-testDescTime-1.5f)*0.7f;
					Globals.RenderTypeStringCR(
						Globals.S("early6"),rt, 15,2, -1,
						eaTextColor, Globals.COLOR_CREY_F, 52,
						true,true
					);
				}
			}
		}

		if (!afterIntroFlag) {
			treeSprite1.Draw(t);
			treeSprite2.Draw(t);
			treeSprite3.Draw(t);
		} else {
			// During the intro the trees are held back until afterIntroTreeTime. Their appear
			// animation is started once, and that first appearance time starts the leaf timer.
			if (t >= afterIntroTreeTime) {	// delayed ground
				if (!wasAppear) {
					wasAppear = true;
					firstAppearTime = t;
					StartTreeAppear();
				}
				treeSprite1.Draw(t);
				treeSprite2.Draw(t);
				treeSprite3.Draw(t);
			}
		}
		Globals.RenderNextLayer();

		if (wasAppear) {
			if (t > firstAppearTime+5) {
				// Starting 5 s after the trees appear, one leaf spawns every 0.6 s. It starts
				// inside the tree sprite's bounds with a sideways speed of 5..15 and a vertical
				// speed of 1..-3.
				if (t > leafsTime+0.6f) {
					leafs.Add(new OneLeaf(
						Globals.Range( treeSprite1.x+4,		treeSprite1.x+treeSprite1.cs.cols -4),
						Globals.Range( treeSprite1.y-2,		treeSprite1.y-treeSprite1.cs.rows +4),
						Globals.Range( 5,	15),
						Globals.Range( 1,	-3),
						t
					));
					leafsTime = t;
				}
			}
		}
		for (int i=0; i<leafs.Count; i++) {
			if (t-leafs[i].time>10) {
				// Leaves are dropped 10 s after they spawn. The i-- makes sure the leaf that moves
				// into the freed slot is still checked.
				leafs.RemoveAt(i--);
			}
		}
		for (int i=0; i<leafs.Count; i++) {
			// Each leaf falls under a constant downward acceleration of 2 per second. Its glyph
			// cycles faster when its sideways speed is higher.
			leafs[i].vy -= dt*2;
			leafs[i].x += dt*leafs[i].vx;
			leafs[i].y += dt*leafs[i].vy;
			Globals.RenderChr(
				leafChars[Mathf.RoundToInt( (t-leafs[i].time) *(1+leafs[i].vx) ) %4 ],
				leafs[i].x, leafs[i].y,
				-0.03f, Globals.HEX2Color("df6cb5")
			);
		}
		Globals.RenderNextLayer();


	// TITLE IMAGES...
		rt = (Globals.frameStartTime-titleTime)/titleDur;
		// When a wobble segment ends, the old target becomes the new start. A new target is rolled
		// within ±30 x and ±20 y, with a duration of 0.6..1.2 s.
		if (rt >= 1) {
			titleAX1 = titleAX2;
			titleAY1 = titleAY2;
			titleAX2 = Globals.Range(-30,30);
			titleAY2 = Globals.Range(-20,20);
			titleDur = Globals.Range(0.6f,1.2f);
			titleTime = Globals.frameStartTime;
			rt = 0;
		}
		rt = Mathf.Sqrt(Globals.easingQuad(rt));
		captionSprite.ax = titleAX1*(1-rt) + titleAX2*rt;
		captionSprite.ay = titleAY1*(1-rt) + titleAY2*rt;
		captionRPGSprite.ax = titleAX1*(1-rt) + titleAX2*rt;
		captionRPGSprite.ay = titleAY1*(1-rt) + titleAY2*rt;
		// The planet's light direction follows the caption wobble.
		planetSprite3D.lightVector = new Vector3(captionSprite.ax, captionSprite.ay, -3);
		if (afterIntroFlag) {	// intro
			// The caption stays at y 40 until the title time, then bounces down to y 27 over about
			// 1.33 s.
			rt = (t-afterIntroTitleTime)*0.75f;
			if (rt < 0) {
				y = 40;
			} else {
				if (rt > 1) rt = 1;
				rt = Globals.easingBounce(rt);
				y = 40*(1-rt) + 27*rt;
			}
			captionSprite.y = y;
			captionRPGSprite.y = y;
		}
		captionSprite.Draw(t);
		captionRPGSprite.Draw(t);


		// glow digits
		if (Globals.firstLaunchStep == 1) {
			// On the glow step, plus signs above the proceed button preview the level: glow 1
			// shows "+++", glow 2 shows "++" and glow 3 shows " +".
			switch (Globals.fontGlowAmount) {
				case 1 : {
					Globals.RenderString("+++",proceedButton.x-1,proceedButton.y+9, -5.05f,
						Color.green);
				} break;
				case 2 : {
					Globals.RenderString("++",proceedButton.x-1,proceedButton.y+9, -5.05f,
						Color.green);
				} break;
				case 3 : {
					Globals.RenderString(" +",proceedButton.x-1,proceedButton.y+9, -5.05f,
						Color.green);
				} break;
			}
		}

		// theme hex
		if (Globals.firstLaunchStep == 2 && mode == 1 && modeChanging == 0) {
			// The colour scheme number is centred on x 80, shifting half a column left for each
			// digit.
			Globals.RenderString(""+Globals.curColorScheme, 80-Globals.GetDigitsCount(Globals.curColorScheme)*0.5f,14,	-3,	optionValueColor,true	);
		}

		// A badgeID of -1, or any other value without a case here, draws no badge. For the
		// language ids kr, jp, zh and zhc, badges 0 and 3 replace their symbol characters with
		// '=', and badges 1 and 2 are not drawn at all.
		switch (Globals.badgeID) {
			case 0 : {
				periodicT.cx = 7;
				periodicT.cy = 19.5f;
				periodicT.cz = -5;
				if (Globals.curLNG != "kr" && Globals.curLNG != "jp" && Globals.curLNG != "zh" && Globals.curLNG != "zhc") {
					Globals.RenderStringT(	"☰Founding☰",
						 2,20, -6,	badgeColor,
						periodicT,t, true, true
					);
				} else {
					Globals.RenderStringT(	"=Founding=",
						 2,20, -6,	badgeColor,
						periodicT,t, true, true
					);
				}
				Globals.RenderStringT(	"Playtester",
					 2,19, -6,	badgeColor,
					periodicT,t, true, true
				);
			} break;
			case 1 : {
				if (Globals.curLNG != "kr" && Globals.curLNG != "jp" && Globals.curLNG != "zh" && Globals.curLNG != "zhc") {
					periodicT.cx = 7;
					periodicT.cy = 19.5f;
					periodicT.cz = -5;
					Globals.RenderStringT(	"STEAMиздат",
						 2,20, -6,	badgeColor,
						periodicT,t, true, true
					);
					Globals.RenderStringT(	"☰Отряд☰☰☰☰",
						 2,19, -6,	badgeColor,
						periodicT,t, true, true
					);
				}
			} break;
			case 2 : {
				if (Globals.curLNG != "kr" && Globals.curLNG != "jp" && Globals.curLNG != "zh" && Globals.curLNG != "zhc") {
					periodicT.cx = 6;
					periodicT.cy = 19.5f;
					periodicT.cz = -5;
					Globals.RenderStringT(	"☰DTF Банда☰☰",
						 1,20, -6,	badgeColor,
						periodicT,t, true, true
					);
					Globals.RenderStringT(	"Верит в Инди",
						 1,19, -6,	badgeColor,
						periodicT,t, true, true
					);
				}
			} break;
			case 3 : {
				periodicT.cx = 7;
				periodicT.cy = 19.5f;
				periodicT.cz = -5;
				Globals.RenderStringT(	"Exclusive",
					 2,20, -6,	badgeColor,
					periodicT,t, true, true
				);
				if (Globals.curLNG != "kr" && Globals.curLNG != "jp" && Globals.curLNG != "zh" && Globals.curLNG != "zhc") {
					Globals.RenderStringT(	"☰☰Build☰☰",
						 2,19, -6,	badgeColor,
						periodicT,t, true, true
					);
				} else {
					Globals.RenderStringT(	"==Build==",
						 2,19, -6,	badgeColor,
						periodicT,t, true, true
					);
				}
			} break;
		}


		// Labels, frames and buttons are hidden for the whole intro. The options cursor frame is
		// drawn only once the options slide has finished.
		if (!afterIntroFlag) {
			Globals.RenderNextLayer();
			DrawLabels(t,dt);
			Globals.RenderNextLayer();
			DrawFrames(t,dt);
			if (mode == 1 && modeChanging == 0) cursorFrame.Draw(t);
			DrawButtons(t,dt);
		}
	}

	public override void ClickScreen(float x, float y) {
	}
	public override void KeyPressScreen() {
		// W, S, A and D stand in for up, down, left and right when no button cursor is active.
		if (!hasButtonsCursor) {
			if (Keyboard.current[Key.W].isPressed) ArrowPressScreen(0);
			if (Keyboard.current[Key.A].isPressed) ArrowPressScreen(2);
			if (Keyboard.current[Key.S].isPressed) ArrowPressScreen(1);
			if (Keyboard.current[Key.D].isPressed) ArrowPressScreen(3);
		}
		if (Keyboard.current[Key.Escape].isPressed) {
			TitleEscape();
		}
	}
	/// <summary>
	/// Keeps the last eight printable characters, in upper case. When that tail ends with one of
	/// the codes in Globals._codes, the badge with that index is toggled: choosing the badge
	/// already shown turns it off (-1). The result is saved as BADGE.
	/// </summary>
	public override void onCharacterInputScreen(char ch) {
		if (char.IsControl(ch)) return;
		ch = char.ToUpperInvariant(ch);
		Globals._inputTail += ch.ToString();
		if (Globals._inputTail.Length > 8) Globals._inputTail = Globals._inputTail.Substring(Globals._inputTail.Length - 8);
		for (int i = 0; i < Globals._codes.Length; i++) {
			if (Globals._inputTail.EndsWith(Globals._codes[i], StringComparison.Ordinal)) {
				if (Globals.badgeID == i) {
					Globals.badgeID = -1;
				} else {
					Globals.badgeID = i;
				}
				PlayerPrefs.SetInt("BADGE", Globals.badgeID);
				break;
			}
		}
	}
	/// <summary>
	/// Direction codes are 0 up, 1 down, 2 left and 3 right. Steps 0 and 1 use only left and right,
	/// to cycle language or glow. In step 2, arrows work only in settled options.
	/// </summary>
	public override void ArrowPressScreen(int dir) {
		if (Globals.firstLaunchStep == 0) {
			if (dir == 2) PushPrevLng(null);
			if (dir == 3) PushNextLng(null);
			return;
		} else if (Globals.firstLaunchStep == 1) {
			if (dir == 2) PushPrevGlow(null);
			if (dir == 3) PushNextGlow(null);
			return;
		} else {
			if (mode != 1 || modeChanging != 0) return;
			switch (dir) {
				case 0 : {		//up
					// Up and down wrap around the five option rows.
					if (--optCurPosID < 0) optCurPosID = 4;
					setCurPos();
				} break;
				case 1 : {		//down
					if (++optCurPosID > 4) optCurPosID = 0;
					setCurPos();
				} break;
				case 2 : {		//left
					// prev:
					if (optCurPosID == 0) {
						switch (Globals.fontGlowAmount) {
							case 1 : {
								PushGlow2(null);
							} break;
							case 2 : {
								PushGlow1(null);
							} break;
							case 3 : {
								PushGlow3(null);
							} break;
							default : return;
						}
					}
					else if (optCurPosID == 1) PushPrevColor	(null);
					else if (optCurPosID == 2) PushPrevLng		(null);
					else if (optCurPosID == 3) PushVMusicLeft	(null);
					else if (optCurPosID == 4) PushVSoundLeft	(null);
				} break;
				case 3 : {		//right
					if (optCurPosID == 0) {
						switch (Globals.fontGlowAmount) {
							case 1 : {
								PushGlow1(null);
							} break;
							case 2 : {
								PushGlow3(null);
							} break;
							case 3 : {
								PushGlow2(null);
							} break;
							default : return;
						}
					}
					else if (optCurPosID == 1) PushNextColor	(null);
					else if (optCurPosID == 2) PushNextLng		(null);
					else if (optCurPosID == 3) PushVMusicRight	(null);
					else if (optCurPosID == 4) PushVSoundRight	(null);
				} break;
			}
		}
	}
	/// <summary>
	/// Maps the option row to the cursor's y position (21, 16, 12, 8 or 4) and moves the frame's
	/// sprite along with it.
	/// </summary>
	void setCurPos () {
		switch (optCurPosID) {
			case 0 : {
				cursorFrame.y = 21;
				cursorFrame.sprt.y = 21;
			} break;
			case 1 : {
				cursorFrame.y = 16;
				cursorFrame.sprt.y = 16;
			} break;
			case 2 : {
				cursorFrame.y = 12;
				cursorFrame.sprt.y = 12;
			} break;
			case 3 : {
				cursorFrame.y = 8;
				cursorFrame.sprt.y = 8;
			} break;
			case 4 : {
				cursorFrame.y = 4;
				cursorFrame.sprt.y = 4;
			} break;
		}
	}

	public override void OnLeaveScreen(int toScreenID) {
	}
	/// <summary>
	/// On every entry, refreshes the volume labels, disables the extra buttons again if needed, and
	/// restarts the early-access typing timer.
	/// </summary>
	public override void OnEnterScreen(int fromScreenID) {
		SetupVolumesLabes();
		if (Globals.DISABLE_EXTRA_BUTTON) {
			moreInfoButton.enabled = false;
			twitterButton.enabled = false;
		}
		testDescTime = Globals.frameStartTime;
		AutoSelectCursorButton();
	}

	/// <summary>
	/// Behaves the same as Escape.
	/// </summary>
	public override void EastPressScreen() {
		TitleEscape();
	}

}
