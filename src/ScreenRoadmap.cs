/*
 * Draws an animated roadmap screen: rows of wavy scrolling text, two lit 3D columns spinning above
 * a box and hero sprite, and four numbered sections whose heading and item lines type out one
 * after another. The constructor builds the sprites, the columns and four empty timing lists. Each
 * time the screen is entered, StartTextAppear fills those lists with start times from the current
 * frame time. DrawScreen reads them every frame to decide when each line starts typing and when
 * its green marker shows, so it indexes appearT only after StartTextAppear has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class ScreenRoadmap : TextScreen {
	public Sprite heroSprite;
	public Sprite boxSprite;
	public Vec2 targetVec;
	public List<Sprite> cloudSprites = new List<Sprite>();
	public Color waveColor;
	public Color itemsColor1;
	public Color itemsColor2;
	public List<Sprite> digitsSprites = new List<Sprite> ();

	public List<Sprite3D> column3D = new List<Sprite3D>();

	public ScreenRoadmap():base(29) {
		backEffect = new BackEffect (3, "-:-map*+RoAd");

		// The Back button is wired to PushBack and also fires on Escape, which gives the screen
		// its way out.
		buttons.Add( new Button(1,"btnBack",94,29,0,5,3,1,4,new CallbackPuchButton(PushBack),Key.Escape,16,true,"Esc#202020;(#808080;B#202020;)",false,true));

		heroSprite = new Sprite (Globals.cSprites.cs ["HeroWithSword2"], 11, 12.2f, 1f, true);
		boxSprite = new Sprite (Globals.cSprites.cs ["BoxEmpty2"], 6, 9, 1f, true);
		targetVec = new Vec2 (0,100);

		heroSprite.SetTracePosition( 3, 0, targetVec);

		for(int n=0;n<3;n++){
			cloudSprites.Add(new Sprite(Globals.cSprites.cs ["Cloud1"], Globals.Range(0, 80), Globals.Range(17, 24), 3, true));
		}

		// Each digit sprite anchors one roadmap section: DrawScreen starts that section's text 6
		// units right of the digit's x, at the digit's y.
		digitsSprites.Add (new Sprite (Globals.cSprites.cs ["DIGIT1"], 26, 28, -3, true));
		digitsSprites.Add (new Sprite (Globals.cSprites.cs ["DIGIT2"], 60, 25, -3, true));
		digitsSprites.Add (new Sprite (Globals.cSprites.cs ["DIGIT3"], 28, 17, -3, true));
		digitsSprites.Add (new Sprite (Globals.cSprites.cs ["DIGIT4"], 60, 15, -3, true));

		waveColor = Globals.HEX2Color("22eef1");
		itemsColor1 = Globals.HEX2Color("ff2427");
		itemsColor2 = Globals.HEX2Color("ff547f");

		Sprite3D column3DSprite;

		// Both columns get the same lighting setup. DrawScreen overwrites pointLightPos and the
		// position every frame, so the values set here only matter before the first draw.
		column3DSprite = new Sprite3D (18f,20, 10f);
		column3DSprite.lightMode = 1;
		column3DSprite.pointColor = Globals.HEX2Color( "ff8800");
		column3DSprite.havePointLight = true;
		column3DSprite.pointLightPos = new Vector3( -5,5,30);
		column3DSprite.minColorK = 0.4f;
		column3DSprite.lightFlag = true;
		column3DSprite.lightVector = new Vector3 (5,-5,0);
		column3DSprite.GenerateColumn(20, 4f, 0.6f, Globals.HEX2Color("584936")*2.5f, new string[] { 
			"+ !  !  !  !   ",
			" !  +  ! !   ! ",
			"   !  +    !   " 
		},"",Globals.HEX2Color( "0088FF"),4, 0.9f, false, 0.04f);

		column3DSprite.zShadeFlag = true;
		column3DSprite.zShadeFactor = 3f;
		column3DSprite.zCut = 0f;

		column3D.Add( column3DSprite);


		column3DSprite = new Sprite3D(48f,19.5f, 10f);
		column3DSprite.lightMode = 1;
		column3DSprite.havePointLight = true;
		column3DSprite.pointColor = Globals.HEX2Color( "ff8800");
		column3DSprite.pointLightPos = new Vector3( -5,5,30);
		column3DSprite.minColorK = 0.4f;
		column3DSprite.lightFlag = true;
		column3DSprite.lightVector = new Vector3 (5,-5,0);
		column3DSprite.GenerateColumn(1, 5.2f, 1f, Globals.HEX2Color("22eef1")*3f, new string[] { 
			"Effulgence-RPG---"
		},"",Globals.HEX2Color( "0088FF"),4, 0.9f, false, 0f);

		column3DSprite.zShadeFlag = true;
		column3DSprite.zShadeFactor = 3f;
		column3DSprite.zCut = 0f;

		column3D.Add( column3DSprite);
		// This is one timing list per digit sprite. StartTextAppear indexes appearT[n] for every
		// digit, so there must be as many lists as digitsSprites has entries (four). appearT's
		// field initializer runs before this constructor body, so the list already exists here.
		appearT.Add (new List<float> ());
		appearT.Add (new List<float> ());
		appearT.Add (new List<float> ());
		appearT.Add (new List<float> ());
	}


	public void PushBack(Button btn){
		
		Globals.ChangeToScreen (2);

	}

	public List<List<float>> appearT = new List<List<float>> ();

	/// <summary>
	/// This restarts every section's intro. Each digit fades in from an offset whose z grows by 2
	/// per section (-2, 0, 2, 4), and the line start times are rebuilt from the current frame time.
	/// </summary>
	public void StartTextAppear() {
		for (int n = 0; n < digitsSprites.Count; n++) {

			digitsSprites [n].fadeColor = Color.white;

			digitsSprites [n].SetAppear (Globals.frameStartTime, 3f, new Vector3 (0f, 5f, -2f + n*2f), new Vector3 (1f, 1f, 2f));

			appearT [n].Clear ();
			// Section 0 gets 4 times (a heading and three items) and the others get 5 (a heading
			// and four items). DrawScreen reads appearT[0] up to index 3 and the rest up to index
			// 4, so these counts must stay in step with the text drawn. For example, n = 2 gives
			// start+2, start+2.2, start+2.4, start+2.6 and start+2.8.
			for(int m=0;m<(n==0 ? 4 : 5);m++){
				appearT [n].Add (Globals.frameStartTime + n + 0.2f * m);
			}

		}

	}

	public override void DrawScreen(float t, float dt) {
		DrawBackEffect (t, dt);

		Globals.RenderNextLayer (true, false);
		DrawSprites (t, dt);
		Globals.RenderNextLayer (true, false);
		Globals.RenderNextLayer (true, false);
		Globals.RenderClearRect (0, 6, 96, 7);

		float px, py;
		float speed1, speed2, sizeb, sizeb1, sizeb2, sin1, sin2, sin3;
		string text = "Update~Waves~";
		// The wave has 7 rows (j) of 103 glyphs (i). The character comes from (j + i) mod text
		// length, so each row is shifted by one letter.
		for (int j = 0; j < 7; j++) {
			for (int i = 0; i < 103; i++) {
				
				// This is row scale and brightness. j = 0 gives 2.0 and j = 6 gives 2 − 12/7 ≈
				// 0.29, so later rows get smaller swings and dimmer colour. The integer product
				// 2*j is divided by 7.0f, so the division is done in floating point.
				sizeb = 2.0f- 2 * j / 7.0f;
				speed1 = 0.1f / sizeb;
				speed2 = 0.4f / sizeb;
				sizeb1 = 4.1f;
				sizeb2 = 5.3f;

				// Squaring (s + s²) makes this term non-negative and peaky. It pushes glyphs one
				// way on the first axis and the other way on the second (py −0.6·sin1, px +sin1).
				sin1 = Mathf.Sin(0.3f * sizeb1 * Globals.frameStartTime + 0.2f * speed1 * i / sizeb);
				sin1 = sin1 + sin1 * sin1;
				sin1 *= sin1;
				sin1 *= sizeb * 0.5f;
				
				py = (float)i + (float)Mathf.Sin(sizeb1 * Globals.frameStartTime + speed1 * i) * sizeb * 0.5f;
			
				sin2 = (sizeb1 * Globals.frameStartTime + speed1 * i + 0.4f * Mathf.Sin(sizeb2 * Globals.frameStartTime + speed2 * i));
		
				// 13 − 13/(0.25j + 1) spreads the rows apart: row 0 sits at 0 and row 4 at 13 −
				// 6.5 = 6.5, with a sine wobble scaled by sizeb on top.
				px = 13.0f - 13.0f / (0.25f * j + 1.0f) + (float)Mathf.Sin(sin2) * sizeb;
				sin3 = 0;
				// Glyphs briefly whiten while the wave phase, taken modulo 2π, is between 0.7 and
				// 1.2. This adds 0.6·0.1 of white to their colour.
				if( sin2 % (Mathf.PI*2) > 0.7f && sin2 % (Mathf.PI*2) < 1.2f){
					sin3 = 0.1f;
				}
				
				py -= sin1 * 0.6f;
				px += sin1;
				px = px - 3;
				// py comes from the column index i and is passed as the first position argument;
				// px is passed as the second.
				Globals.RenderChr ((int)text [(j + i) % text.Length], py-2, px, -1+j, waveColor * sizeb+Color.white*sin3 * 0.6f, false, true, false);
				// Only the first row gets two trailing ghost glyphs, one and two units behind it,
				// at 15% and 7% of its colour.
				if (j == 0) {
					Globals.RenderChr ((int)text [(j + i + 2) % text.Length], py-2, px-1, -1+j, waveColor * sizeb * 0.15f, false, true, false);
					Globals.RenderChr ((int)text [(j + i + 5) % text.Length], py-2, px-2, -1+j, waveColor * sizeb * 0.07f, false, true, false);
					}
				}
			}

		Globals.RenderNextLayer (true, false);

		// Only the first column3D.Count entries are read (two). A third column would need its own
		// entry here and a branch in the rotation choice below.
		float []rotSpeed = new float[]{ 50,10,10,10,8};
		// The point light for both columns circles over time. Its z follows 30·cos²(t), so it
		// never goes behind zero.
		Vector3 lightPos = new Vector3 (17 + 10 * Mathf.Sin (t), 15 + 10 * Mathf.Sin (t*3), 30 * Mathf.Cos (t) * Mathf.Cos (t));
		for (int n = 0; n < column3D.Count; n++) {
			Quaternion q;
			if (n == 0) {
				// Column 0 spins only around Y, at 50·2.5 = 125 degrees per unit of t. Column 1
				// turns at 25 degrees per unit and also tilts ±15 degrees.
				q = Quaternion.Euler (0, t * rotSpeed [n] * 2.5f, 0);
			} else {
				q = Quaternion.Euler (Mathf.Sin (t * 2) * 15, t * rotSpeed [n] * 2.5f, 0);
			}
			column3D [n].x = targetVec.x;
			// Columns stack vertically from targetVec: column 0 at y+7 and column 1 four units
			// lower.
			column3D [n].y = targetVec.y+7 - n * 4;
			column3D [n].pointLightPos = lightPos;
			column3D [n].Update (t, dt, 0, 0, 0, 0, 0, 0, null, -1, false, q);
		}
	
	

		Globals.RenderNextLayer (true, false);

		Globals.RenderNextLayer (true, false);
		boxSprite.Draw (t);
		Globals.RenderNextLayer (true, false);
		heroSprite.Draw (t);
		for (int n = 0; n < column3D.Count; n++) {
			Quaternion q;
			if (n == 0) {
				q = Quaternion.Euler (0, t * rotSpeed [n] * 2.5f, 0);
			} else {
				q = Quaternion.Euler (Mathf.Sin (t * 2) * 15, t * rotSpeed [n] * 2.5f, 0);
			}

			// Each column is updated again with 1 in place of the earlier -1. The box and hero are
			// drawn between the two passes, so the order of these calls decides how the sprites
			// and columns overlap.
			column3D [n].Update (t, dt, 0, 0, 0, 0, 0, 0, null, 1, false, q);
		}
		for (int n = 0; n < digitsSprites.Count; n++) {
			digitsSprites [n].Draw (t);
		}




		// For each section, py is the left edge and px the current line. RenderTypeStringCR
		// returns how many lines it used, so px drops by that plus one blank line before the next
		// item.
		py = digitsSprites [0].x+6;
		px = digitsSprites [0].y;

		text = Globals.S ("roadmapOne");
		// Passing t minus the line's start time makes typing begin only once that start time is
		// reached. The same start time gates the green marker drawn two units left of each item.
		int cursor = Globals.RenderTypeStringCR (text, t - appearT[0][0], py, px, -3f, Color.yellow, Color.white, 25, true, true, false);
		px -=cursor + 1;
		// Items are indented 2 units past the heading so the marker at py−2 lines up under the
		// heading's first column.
		py+=2;

		if (t >= appearT [0] [1]) {Globals.RenderChr (43, py-2, px, -3, Color.green, false, true, false); }
		text = Globals.S ("roadmapOne1");
		cursor = Globals.RenderTypeStringCR (text, t - appearT [0] [1], py, px, -3, itemsColor1, Color.white, 25, true, true, false);
		px -= cursor+1;

		if (t >= appearT [0] [2]) {Globals.RenderChr (43, py-2, px, -3, Color.green, false, true, false); }		
		text = Globals.S ("roadmapOne2");
		cursor = Globals.RenderTypeStringCR (text, t - appearT [0] [2], py, px, -3, itemsColor2, Color.white, 25, true, true, false);
		px -= cursor + 1;

		if (t >= appearT [0] [3]) {Globals.RenderChr (43, py-2, px, -3, Color.green, false, true, false); }		
		text = Globals.S ("roadmapOne3");
		cursor = Globals.RenderTypeStringCR (text, t - appearT [0] [3], py, px, -3, itemsColor1, Color.white, 25, true, true, false);


		py = digitsSprites [1].x+6;
		px = digitsSprites [1].y;
		text = Globals.S ("roadmapTwo");
		cursor = Globals.RenderTypeStringCR (text, t - appearT[1][0], py, px, -3f, Color.yellow, Color.white,29, true, true, false);
		px -=cursor + 1;
		py+=2;
		if (t >= appearT [1] [1]) {Globals.RenderChr (43, py-2, px, -3, Color.green, false, true, false); }
		text = Globals.S ("roadmapTwo1");
		cursor = Globals.RenderTypeStringCR (text, t - appearT [1] [1], py, px, -3, itemsColor1, Color.white, 27, true, true, false);

		px -= cursor+1;

		if (t >= appearT [1] [2]) {Globals.RenderChr (43, py-2, px, -3, Color.green, false, true, false); }
		text = Globals.S ("roadmapTwo2");
		cursor = Globals.RenderTypeStringCR (text, t - appearT [1] [2], py, px, -3, itemsColor2, Color.white, 27, true, true, false);
		px -= cursor+1;

		if (t >= appearT [1] [3]) {Globals.RenderChr (43, py-2, px, -3, Color.green, false, true, false); }		
		text = Globals.S ("roadmapTwo3");
		cursor = Globals.RenderTypeStringCR (text, t - appearT [1] [3], py, px, -3, itemsColor1, Color.white, 27, true, true, false);
		px -= cursor+1;

		// The marker check and the text assignment share this line. The text assignment runs every
		// frame, not only once the marker is due.
		if (t >= appearT [1] [4]) {Globals.RenderChr (43, py-2, px, -3, Color.green, false, true, false); }			text = Globals.S ("roadmapTwo4");
		cursor = Globals.RenderTypeStringCR (text, t - appearT [1] [4], py, px, -3, itemsColor2, Color.white, 27, true, true, false);

		py = digitsSprites [2].x+6;
		px = digitsSprites [2].y;
		text = Globals.S ("roadmapThree");


		cursor = Globals.RenderTypeStringCR (text, t - appearT[2][0], py, px, -3, Color.yellow, Color.white, 25, true, true, false);
		px-= cursor + 1;
		py+=2;
		if (t >= appearT [2] [1]) {Globals.RenderChr (43, py-2, px, -3, Color.green, false, true, false); }				
		text = Globals.S ("roadmapThree1");
		cursor = Globals.RenderTypeStringCR (text, t - appearT [2] [1], py, px, -3, itemsColor1, Color.white, 25, true, true, false);
		px -= cursor+1;
		if (t >= appearT [2] [2]) {Globals.RenderChr (43, py-2, px, -3, Color.green, false, true, false); }		
		text = Globals.S ("roadmapThree2");
		cursor = Globals.RenderTypeStringCR (text, t - appearT [2] [2], py, px, -3, itemsColor2, Color.white, 25, true, true, false);
		px -= cursor+1;
		if (t >= appearT [2] [3]) {Globals.RenderChr (43, py-2, px, -3, Color.green, false, true, false); }
		text = Globals.S ("roadmapThree3");
		cursor = Globals.RenderTypeStringCR (text, t - appearT [2] [3], py, px, -3, itemsColor1, Color.white, 25, true, true, false);
		px -= cursor+1;
		if (t >= appearT [2] [4]) {Globals.RenderChr (43, py-2, px, -3, Color.green, false, true, false); }			text = Globals.S ("roadmapThree4");
		cursor = Globals.RenderTypeStringCR (text, t - appearT [2] [4], py, px, -3, itemsColor2, Color.white, 25, true, true, false);


		py = digitsSprites [3].x+6;
		px = digitsSprites [3].y;
		text = Globals.S ("roadmapFour");
		cursor = Globals.RenderTypeStringCR (text, t - appearT[3][0], py, px, -3, Color.yellow, Color.white,29, true, true, false);
		px -= cursor+1;
		py+=2;
		if (t >= appearT [3] [1]) {Globals.RenderChr (43, py-2, px, -3, Color.green, false, true, false); }		
		text = Globals.S ("roadmapFour1");
		cursor = Globals.RenderTypeStringCR (text, t - appearT [3] [1], py, px, -3, itemsColor1, Color.white, 27, true, true, false);
		px -= cursor+1;
		if (t >= appearT [3] [2]) {Globals.RenderChr (43, py-2, px, -3, Color.green, false, true, false); }		
		text = Globals.S ("roadmapFour2");
		cursor = Globals.RenderTypeStringCR (text, t - appearT [3] [2], py, px, -3, itemsColor2, Color.white, 27, true, true, false);
		px -= cursor+1;
		if (t >= appearT [3] [3]) {Globals.RenderChr (43, py-2, px, -3, Color.green, false, true, false); }		
		text = Globals.S ("roadmapFour3");
		cursor = Globals.RenderTypeStringCR (text, t - appearT [3] [3], py, px, -3, itemsColor1, Color.white, 27, true, true, false);
		px -= cursor+1;
		if (t >= appearT [3] [4]) {Globals.RenderChr (43, py-2, px, -3, Color.green, false, true, false); }		text = Globals.S ("roadmapFour4");
		cursor = Globals.RenderTypeStringCR (text, t - appearT [3] [4], py, px, -3, itemsColor2, Color.white, 27, true, true, false);

		Globals.RenderNextLayer (false, false);



		// These strings build the top-left header: a grey "EARLY ACCESS" tag, the localized
		// roadmap title and a rule made of dashes.
		Globals.RenderString ("EARLY ACCESS", 4, 28, 0, Globals.COLOR_CREY_4, false, true, false,false);
		text = Globals.S ("btnRoadmap");
		Globals.RenderString (text, 4, 27, 0, Globals.COLOR_CREY_F, true, true, false,false);
		Globals.RenderString ("-@", 4, 26, 0, Globals.COLOR_CREY_1, false, true, false,false);


		Globals.RenderString ("300", 6, 26, 0, Globals.COLOR_CREY_6, true, true, false,false);
		Globals.RenderString ("bps", 6+("300").Length, 26, 0, Globals.COLOR_CREY_2, false, true, false,false);
		// The dash count is the title length minus 8, so a title of 12 characters gives 4 dashes
		// starting at x = 12. A title of 8 characters or fewer draws none.
		for (int i = 0; i < text.Length - ("300".Length) - 5; i++) {
			Globals.RenderChr (45, 9+ ("300").Length + i, 26, 0, Globals.COLOR_CREY_1, false, true, false);
		}

		Globals.RenderNextLayer (true, false);




		DrawLabels (t,dt);

		Globals.RenderNextLayer (true, false);
		// Frames and buttons are drawn after the labels, so they sit on the final layer.
		DrawFrames (t,dt);
		DrawButtons (t, dt);
	}
	public override void ClickScreen(float x, float y) {

		


	}
	public override void MouseMoveScreen(float x, float y) {

	}
	public override void MouseUpScreen(float x, float y) {

	}
	public override void ClickRightScreen(float x, float y, bool down) {

	}
	public override void KeyPressScreen() {

	}
	public override void MenuPressScreen() {

	}

	public override void FirePressScreen() {
	}
	public override void EscPressScreen() {
	}
	public override void PageNextPressScreen() {
	}
	public override void PagePrevPressScreen() {
	}
	public override void EastPressScreen() {

	}
	public override void NorthPressScreen() {

	}
	public override void CtrlPressScreen(Key key) {

	}
	public override void ArrowPressScreen(int dir) {

	}
	public override void ArrowStickPressScreen(int dir) {

	}
	public override void onCharacterInputScreen(char ch) {
	}

	public override void OnLeaveScreen(int toScreenID){

	}
	/// <summary>
	/// Entering from any screen replays the whole staggered intro, because every start time is
	/// rebuilt from the current frame.
	/// </summary>
	public override void OnEnterScreen(int fromScreenID){
		StartTextAppear ();
	}
}
