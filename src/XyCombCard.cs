/*
 * Models one card: the constructor picks three glyph characters and a sprite resource key from the
 * card type, copies the cached sprite data into a new instance, and builds the body, active-frame
 * and glyph-cursor sprites. Each of the three glyph slots is a 3x3 cell block on the body that
 * EnableGlyph and DisableGlyph repaint in place, with glyphFlags recording which slots are filled.
 * The Start methods only set a flag and a start time. Draw runs each frame and uses those
 * timestamps to advance the hover tilt, movement and effects, then draws frame, body and cursor.
 * SetPos keeps the frame and cursor placed relative to the body.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.InputSystem;
using System;
using UnityEngine.Rendering.VirtualTexturing;

/// <summary>
/// Each value selects, in the XyCombCard constructor, a three-character glyph string and a sprite
/// resource key.
/// </summary>
public enum CardType {
	Reroll,
	Block,
	Plus,
	Initiative,
	Double,
	Swap,
	Erase,
	Wildcard,
	Neighbor,
	Overcharge,
	Mirror,
	Freeze,
}

public class XyCombCard {
	/// <summary>
	/// Centre cell of each glyph slot as (column, row) on the body sprite; every slot paints rows
	/// y-1..y+1 and columns x-1..x+1, so slot 1 covers columns 4 to 6 of rows 5 to 7.
	/// </summary>
	public static Vector2Int[] glyphPoses = new Vector2Int[3] {
		new Vector2Int(2, 6), new Vector2Int(5, 6), new Vector2Int(8, 6)
	};
	/// <summary>
	/// Height given to a slot's centre cell when filled; glyphHeightOff is used when it is emptied.
	/// </summary>
	public static float glyphHeightOn = -0.3125f;
	public static float glyphHeightOff = -0.2125f;

	public static Color GLYPH_UNIQUE_COLOR = Globals.HEX2Color("FFFFFF");
	public static Color GLYPH_SHARED_COLOR = Globals.HEX2Color("00FF00");
	public static Color GLYPH_COMMON_COLOR = Globals.HEX2Color("FF36FF");

	public static Color GLYPH_DISABLED_COLOR = Globals.HEX2Color("444444");
	public static Color GLYPH_DISABLED_BR_COLOR = Globals.HEX2Color("010101");
	public static Color GLYPH_ENABLED_BR_COLOR = Globals.HEX2Color("0A0A0A");
	/// <summary>
	/// Per-card frame colours, read from the card's own sprite in the constructor, so they can
	/// differ between card types.
	/// </summary>
	public Color GLYPH_DISABLED_FR_COLOR;
	public Color GLYPH_ENABLED_FR_COLOR;

	public Color ACT_EFFECT_COLOR;

	public CardType type;
	public char[] glyphs;

	public bool isAI;
	public bool active;
	public bool used;
	public bool[] glyphFlags;
	public bool mouseOver;
	/// <summary>
	/// Any value above zero switches Draw to the frozen rendering; for odd-indexed scatter
	/// positions the character code '0' plus this count is drawn.
	/// </summary>
	public int freezeCnt;

	public float x, y, z;
	public float ax, ay;
	public Sprite bodySprite;
	public string resStr;
	public Sprite frameSprite;

	public CS glyphCS;
	public Sprite glyphCursor;
	/// <summary>
	/// -1 means no cursor; SetPos and Draw only place and draw the cursor when this is 0 to 2.
	/// </summary>
	public int glyphCursorID = -1;

	public Dictionary<(int, int), Color> saveColor = new Dictionary<(int, int), Color>();

	public bool appearEffectFlag;
	public float appearEffectTime;

	public bool fillEffectFlag;
	public float fillEffectTime;

	public bool actEffectFlag;
	public float actEffectTime;

	public bool actEffect2Flag;
	public float actEffect2Time;

	public float actTT, actR1, actR2;
	public Sprite actEffectSprite;

	public float freezeTime;
	public List<Vector2> freezePoses = new List<Vector2>();

	public XyComb game;
	public XyCombCard(CardType tp, XyComb game_, bool isAI_ = false) {
		string resStr = "";
		game = game_;
		type = tp;
		glyphFlags = new bool[3];
		active = false;
		used = false;
		isAI = isAI_;
		x = 0;
		y = 0;
		x = 0f;
		switch (type) {
		case CardType.Reroll:
			glyphs = "R1*".ToCharArray();
			resStr = "cardReroll";
			break;
		case CardType.Block:
			glyphs = "B1#".ToCharArray();
			resStr = "cardBlock";
			break;
		case CardType.Plus:
			glyphs = "P2@".ToCharArray();
			resStr = "cardPlus";
			break;
		case CardType.Initiative:
			glyphs = "I2*".ToCharArray();
			resStr = "cardInitiative";
			break;
		case CardType.Double:
			glyphs = "D3#".ToCharArray();
			resStr = "cardDouble";
			break;
		case CardType.Swap:
			glyphs = "S3@".ToCharArray();
			resStr = "cardSwap";
			break;
		case CardType.Erase:
			glyphs = "E4*".ToCharArray();
			resStr = "cardErase";
			break;
		case CardType.Wildcard:
			glyphs = "W4#".ToCharArray();
			resStr = "cardWildcard";
			break;
		case CardType.Neighbor:
			glyphs = "N5@".ToCharArray();
			resStr = "cardNeighbor";
			break;
		case CardType.Overcharge:
			glyphs = "O5*".ToCharArray();
			resStr = "cardOvercharge";
			break;
		case CardType.Mirror:
			glyphs = "M6#".ToCharArray();
			resStr = "cardMirror";
			break;
		case CardType.Freeze:
			glyphs = "F6@".ToCharArray();
			resStr = "cardFreeze";
			break;
		}

		// At this point the field initialiser has already run, so the card starts at the resting
		// tilt of 5.
		ax = fromAX;
		ay = 0f;

		// The cached sprite data is copied element by element into a newly constructed cs2, and
		// the glyph methods write into bodySprite.cs afterwards; pattern has no frame index, so it
		// is copied only on frame 0.
		CS cs1 = Globals.cSprites.cs[resStr];
		CS cs2 = new CS(cs1.cols, cs1.rows, cs1.frames);
		for (int f = 0; f < cs1.frames; f++) {
			cs2.t[f] = cs1.t[f];
			for (int r = 0; r < cs1.rows; r++) {
				cs2.patternLineFlags[r] = cs1.patternLineFlags[r];
				for (int c = 0; c < cs1.cols; c++) {
					cs2.codes[f, r, c] = cs1.codes[f, r, c];
					if (f == 0) {
						cs2.pattern[r, c] = cs1.pattern[r, c];
					}
					cs2.heights[f, r, c] = cs1.heights[f, r, c];
					cs2.colors[f, r, c] = cs1.colors[f, r, c];
				}
			}
		}
		cs2.lightNoSelf = cs1.lightNoSelf;
		cs2.lightNo = cs1.lightNo;
		cs2.dark = cs1.dark;
		cs2.hasLight = cs1.hasLight;
		cs2.sum_t = cs1.sum_t;
		cs2.nextMultiCSName = cs1.nextMultiCSName;
		cs2.multiDuration = cs1.multiDuration;
		bodySprite = new Sprite(cs2, x, y, z, true);
		bodySprite.stonedColor = Globals.HEX2Color("9999ff");
		bodySprite.rotated = true;
		bodySprite.periodicT.cx = 0.5f * bodySprite.cs.cols;
		bodySprite.periodicT.cy = 0.5f * bodySprite.cs.rows;
		bodySprite.periodicT.cz = 0f;
		bodySprite.periodicT.SetPeriodicAngleY(20f, 1.5f, 0f);
		bodySprite.ax = ax;
		bodySprite.ay = ay;
		this.resStr = resStr;

		// These reads must come before DisableAllGlyphs: cell (row 5, column 1) lies inside slot
		// 0's block and is repainted there. Cells (0,3) and (1,0) lie outside every slot.
		GLYPH_DISABLED_FR_COLOR = bodySprite.cs.colors[0, 5, 1];
		GLYPH_ENABLED_FR_COLOR = bodySprite.cs.colors[0, 0, 3];
		ACT_EFFECT_COLOR = bodySprite.cs.colors[0, 1, 0];

		DisableAllGlyphs();

		// The frame sits one cell left of and one row above the body and shares its periodic
		// transform, so both sway together.
		frameSprite = new Sprite(Globals.cSprites.cs["cardActiveFrame"], x - 1, y + 1, z, true);
		frameSprite.rotated = true;
		frameSprite.periodicT = bodySprite.periodicT;
		frameSprite.ax = ax;
		frameSprite.ay = ay;

		// The cursor is a small sprite whose centre cell (1,1) later receives a glyph character in
		// EnableGlyphCursor.
		glyphCS = CS.createFadedByCS(Globals.cSprites.cs["GlyphFrame"], 2, 0.4f, 0.4f);
		glyphCursor = new Sprite(glyphCS, 0f, 0f, 0f, true);
		glyphCursor.rotated = true;
		glyphCursor.ax = ax;
		glyphCursor.ay = ay;

	}

	public void MakeUsed() {
		used = true;
		active = false;

		// Drops the periodic transform set in the constructor for the body only; frameSprite keeps
		// its own.
		bodySprite.periodicT = default;

		// Passing hide dims each centre cell to a tenth of the disabled colour and replaces its
		// character with '-'.
		DisableGlyph(0, true);
		DisableGlyph(1, true);
		DisableGlyph(2, true);
		DisableGlyphCursor();
	}

	public void MakeUnused() {
		used = false;
		active = true;

		bodySprite.periodicT = default;

		EnableGlyph(0);
		EnableGlyph(1);
		EnableGlyph(2);
	}

	public void MakeActive() {
		active = true;

		// Schedules four white blinks on the frame, 0.2 s apart, through delayed calls addressed
		// by method name.
		Globals.CreateDelayCall(frameSprite, "SetBlink", 0.2f, Color.white, 0.1f);
		Globals.CreateDelayCall(frameSprite, "SetBlink", 0.4f, Color.white, 0.1f);
		Globals.CreateDelayCall(frameSprite, "SetBlink", 0.6f, Color.white, 0.1f);
		Globals.CreateDelayCall(frameSprite, "SetBlink", 0.8f, Color.white, 0.1f);
	}

	public void DisableGlyph(int id, bool hide = false) {
		// Writes into every frame, since the sprite may animate through several. The top row of
		// the block gets '-' characters, but the bottom row's characters are left as they are.
		// Without hide, the centre keeps whatever character it already had.
		glyphFlags[id] = false;

		for (int f = 0; f < bodySprite.cs.frames; f++) {
			bodySprite.cs.colors[f, glyphPoses[id].y, glyphPoses[id].x] = GLYPH_DISABLED_COLOR;
			bodySprite.cs.colors[f, glyphPoses[id].y, glyphPoses[id].x - 1] = GLYPH_DISABLED_BR_COLOR;
			bodySprite.cs.colors[f, glyphPoses[id].y, glyphPoses[id].x + 1] = GLYPH_DISABLED_BR_COLOR;
			bodySprite.cs.colors[f, glyphPoses[id].y - 1, glyphPoses[id].x] = GLYPH_DISABLED_FR_COLOR;
			bodySprite.cs.colors[f, glyphPoses[id].y - 1, glyphPoses[id].x - 1] = GLYPH_DISABLED_FR_COLOR;
			bodySprite.cs.colors[f, glyphPoses[id].y - 1, glyphPoses[id].x + 1] = GLYPH_DISABLED_FR_COLOR;
			bodySprite.cs.colors[f, glyphPoses[id].y + 1, glyphPoses[id].x] = GLYPH_DISABLED_FR_COLOR;
			bodySprite.cs.colors[f, glyphPoses[id].y + 1, glyphPoses[id].x - 1] = GLYPH_DISABLED_FR_COLOR;
			bodySprite.cs.colors[f, glyphPoses[id].y + 1, glyphPoses[id].x + 1] = GLYPH_DISABLED_FR_COLOR;
			bodySprite.cs.codes[f, glyphPoses[id].y - 1, glyphPoses[id].x] = '-';
			bodySprite.cs.codes[f, glyphPoses[id].y - 1, glyphPoses[id].x - 1] = '-';
			bodySprite.cs.codes[f, glyphPoses[id].y - 1, glyphPoses[id].x + 1] = '-';
			bodySprite.cs.heights[f, glyphPoses[id].y, glyphPoses[id].x] = glyphHeightOff;
			if (hide) {
				bodySprite.cs.colors[f, glyphPoses[id].y, glyphPoses[id].x] = GLYPH_DISABLED_COLOR * 0.1f;
				bodySprite.cs.codes[f, glyphPoses[id].y, glyphPoses[id].x] = '-';
			}
		}
	}

	public void DisableAllGlyphs() {
		DisableGlyph(0);
		DisableGlyph(1);
		DisableGlyph(2);
	}

	public void EnableGlyph(int id) {
		Color cc = Color.white;
		glyphFlags[id] = true;
		// The slot index alone decides the colour; an id outside 0..2 leaves white but would
		// already fail indexing glyphFlags.
		switch (id) {
		case 0:
			cc = GLYPH_UNIQUE_COLOR;
			break;
		case 1:
			cc = GLYPH_SHARED_COLOR;
			break;
		case 2:
			cc = GLYPH_COMMON_COLOR;
			break;
		}
		for (int f = 0; f < bodySprite.cs.frames; f++) {
			bodySprite.cs.colors[f, glyphPoses[id].y, glyphPoses[id].x] = cc;
			bodySprite.cs.colors[f, glyphPoses[id].y, glyphPoses[id].x - 1] = GLYPH_ENABLED_BR_COLOR;
			bodySprite.cs.colors[f, glyphPoses[id].y, glyphPoses[id].x + 1] = GLYPH_ENABLED_BR_COLOR;
			bodySprite.cs.colors[f, glyphPoses[id].y - 1, glyphPoses[id].x] = GLYPH_ENABLED_FR_COLOR;
			bodySprite.cs.colors[f, glyphPoses[id].y - 1, glyphPoses[id].x - 1] = GLYPH_ENABLED_FR_COLOR;
			bodySprite.cs.colors[f, glyphPoses[id].y - 1, glyphPoses[id].x + 1] = GLYPH_ENABLED_FR_COLOR;
			bodySprite.cs.colors[f, glyphPoses[id].y + 1, glyphPoses[id].x] = GLYPH_ENABLED_FR_COLOR;
			bodySprite.cs.colors[f, glyphPoses[id].y + 1, glyphPoses[id].x - 1] = GLYPH_ENABLED_FR_COLOR;
			bodySprite.cs.colors[f, glyphPoses[id].y + 1, glyphPoses[id].x + 1] = GLYPH_ENABLED_FR_COLOR;
			// The glyph char goes in the slot centre cell, which also gets the slot colour.
			bodySprite.cs.codes[f, glyphPoses[id].y, glyphPoses[id].x] = glyphs[id];
			// The top row of the block becomes '=+=' while the slot is filled.
			bodySprite.cs.codes[f, glyphPoses[id].y - 1, glyphPoses[id].x] = '+';
			bodySprite.cs.codes[f, glyphPoses[id].y - 1, glyphPoses[id].x - 1] = '=';
			bodySprite.cs.codes[f, glyphPoses[id].y - 1, glyphPoses[id].x + 1] = '=';
			bodySprite.cs.heights[f, glyphPoses[id].y, glyphPoses[id].x] = glyphHeightOn;
		}
	}

	public void EnableGlyphCursor(int gid, int colorid = 0) {
		glyphCursorID = gid;
		Color cc = Color.white;
		Color frC = Globals.COLOR_CREY_6;
		float ht = 1f;
		// A filled slot shows its slot colour and sits at -0.5; an empty one is grey at -0.4. The
		// initial height of 1 is always replaced.
		if (this.glyphFlags[gid]) {
			switch (gid) {
			case 0:
				cc = GLYPH_UNIQUE_COLOR;
				break;
			case 1:
				cc = GLYPH_SHARED_COLOR;
				break;
			case 2:
				cc = GLYPH_COMMON_COLOR;
				break;
			}
			ht = -0.5f;
		} else {
			cc = GLYPH_DISABLED_COLOR;
			ht = -0.4f;
		}
		// colorid 1 and 2 choose other frame colours; any other value keeps COLOR_CREY_6.
		if (colorid == 1)
			frC = Globals.HEX2Color("228822");
		if (colorid == 2)
			frC = Globals.HEX2Color("ff2200");
		this.glyphCursor.cs.ChangeFramesColor(frC, frC * 0.3f);

		for (int f = 0; f < glyphCursor.cs.frames; f++) {
			this.glyphCursor.cs.codes[f, 1, 1] = this.glyphs[gid];
			this.glyphCursor.cs.colors[f, 1, 1] = cc;
			this.glyphCursor.cs.heights[f, 1, 1] = ht;
		}
		// Called so the cursor is positioned at once, since SetPos only places it when
		// glyphCursorID is set.
		this.SetPos(this.x, this.y, this.z);
	}

	public void DisableGlyphCursor() {
		glyphCursorID = -1;
	}

	public void StartAppearEffect() {
		appearEffectFlag = true;
		appearEffectTime = Globals.frameStartTime;
	}

	public void StartFillEffect(int gid) {
		fillEffectFlag = true;
		fillEffectTime = Globals.frameStartTime;

		bodySprite.SetBlink(Color.white, 0.1f);
	}

	public void StartActEffect() {
		actEffectFlag = true;
		actEffectTime = Globals.frameStartTime;
	}

	public void StartActEffect2() {
		actEffect2Flag = true;
		actEffect2Time = Globals.frameStartTime;
	}

	public void StopActEffect2() {
		actEffect2Flag = false;
	}

	public bool moveFlag;
	public float moveTime;
	public float moveDur = 1f;
	public Vector3 moveFromV;
	public Vector3 moveToV;

	public void StartMove(Vector3 fromV, Vector3 toV, float speed = 15f) {
		moveFlag = true;
		moveTime = Globals.frameStartTime;
		moveFromV = fromV;
		moveToV = toV;
		// Duration is the value Globals.rhoTXT2 gives for the x/y endpoints divided by speed; z
		// does not affect it.
		moveDur = Globals.rhoTXT2(fromV.x, fromV.y, toV.x, toV.y) / speed;
	}

	public float fromAX = 5f;
	public float toAX = 20f;
	public bool mouseOverWas;
	public float mouseOverTime;
	public float mouseOverAX;
	public int mouseOveDirect;

	/// <summary>
	/// The default zz lies below the -1E+06 threshold, so omitting it keeps the current z.
	/// </summary>
	public void SetPos(float xx, float yy, float zz = -1.000001E+06f) {
		this.x = xx;
		this.y = yy;
		if (zz > -1E+06f)
			this.z = zz;
		this.bodySprite.x = this.x;
		this.bodySprite.y = this.y;
		this.bodySprite.z = this.z;
		this.frameSprite.x = this.x - 1f;
		this.frameSprite.y = this.y + 1f;
		this.frameSprite.z = this.z;
		if (this.glyphCursorID >= 0) {
			// Puts the cursor's centre cell over the slot centre. For example, slot 1 on a card at
			// x = 10 gives cursor x = 14, and cell 1 of the cursor lands at 15 = 10 + 5.
			this.glyphCursor.x = this.x + (float)glyphPoses[this.glyphCursorID].x - 1f;
			this.glyphCursor.y = this.y - (float)glyphPoses[this.glyphCursorID].y + 1f;
			this.glyphCursor.z = this.z - 0.0001f;

			// The pivot is re-expressed relative to the cursor so it turns with the body. For cx
			// this reduces to the body's cx minus the slot column.
			var t = this.bodySprite.periodicT;
			t.cx = this.x + this.bodySprite.periodicT.cx - this.glyphCursor.x - 1f;
			t.cy = this.y - this.bodySprite.periodicT.cy - this.glyphCursor.y - 1f;
			t.cz = this.bodySprite.periodicT.cz;

			this.glyphCursor.periodicT = t;
		}
	}
	public int GetFilledCount() {
		int res = 0;
		for (int t = 0; t < this.glyphFlags.Length; t++)
			if (glyphFlags[t])
				res++;
		return res;
	}
	/// <summary>
	/// Returns the lowest unfilled slot, or -1 when all three are filled.
	/// </summary>
	public int GetNonFilledGlyphID() {
		for (int t = 0; t < this.glyphFlags.Length; t++)
			if (glyphFlags[t] == false)
				return t;
		return -1;
	}

	public void Draw(float t, float dt) {
		float dx = 0f;
		float dy = 0f;
		float dz = 0f;

		// The mouse pixel position is converted to character cells. The card's hit box is 11
		// columns wide and runs from one row above y to seven rows below it.
		Vector2 pos = (Vector2)Mouse.current.position.ReadValue();
		Vector2 pose = new Vector2(pos.x / Globals.CHAR_WIDTH_SCREEN, pos.y / Globals.CHAR_HEIGHT_SCREEN);
		if (pose.x >= this.x && pose.x <= this.x + 11f && pose.y <= this.y + 1f && pose.y >= this.y - 7f)
			this.mouseOver = true;
		else
			this.mouseOver = false;

		float kt;

		// Edges of hover are detected with mouseOverWas. Each edge records the current ax, so a
		// reversal mid-animation continues from where the tilt was.
		if (this.mouseOver && !mouseOverWas) {
			mouseOverAX = ax;
			mouseOverTime = t;
			mouseOveDirect = 1;
			mouseOverWas = true;
			Globals.sounds.Play("beep1");
		}
		else if (!this.mouseOver && mouseOverWas) {
			mouseOverAX = ax;
			mouseOverTime = t;
			mouseOveDirect = -1;
			mouseOverWas = false;
		}

		if (mouseOveDirect != 0) {
			// A tilt transition lasts a third of a second. Entering eases quadratically toward
			// toAX (20); leaving bounces back to fromAX (5).
			kt = (t - mouseOverTime) * 3f;
			if (kt >= 1f) {
				ax = mouseOveDirect > 0 ? toAX : fromAX;
				mouseOveDirect = 0;
			}
			else if (mouseOveDirect > 0) {
				kt = Globals.easingQuad(kt);
				ax = mouseOverAX * (1f - kt) + toAX * kt;
			}
			else {
				kt = Globals.easingBounce(kt);
				ax = mouseOverAX * (1f - kt) + fromAX * kt;
			}
		}

		if (moveFlag) {
			kt = (t - moveTime) / this.moveDur;
			if (kt >= 1f) {
				kt = 1f;
				moveFlag = false;
				StartAppearEffect();
			}
			// Bounce-eased interpolation; when kt reaches 1 the card snaps to moveToV and the
			// appear wobble starts.
			var v = Vector3.Lerp(moveFromV, moveToV, Globals.easingBounce(kt));
			SetPos(v.x, v.y, v.z);
		}

		if (appearEffectFlag) {
			kt = t - appearEffectTime;
			if (kt >= 1f) {
				kt = 1f;
				appearEffectFlag = false;
			}
			// A one-second sideways wobble of two full sine periods whose amplitude falls linearly
			// from 40 to 0. At kt = 0.125 it gives 35 × sin(π/2) = 35.
			dx = (40f - kt * 40f) * Mathf.Sin(kt * 4f * Mathf.PI);
		}

		if (fillEffectFlag) {
			kt = t - fillEffectTime;
			if (kt >= 1f) {
				kt = 1f;
				fillEffectFlag = false;
			}

			// Lasts one second and is zero at both ends. Its peak of -50 comes where 1-(1-kt)³ =
			// 0.5, near kt = 0.21.
			dy = -50f * Mathf.Sin((1f - ((1f - kt) * (1f - kt) * (1f - kt))) * Mathf.PI);

			// For the first half second a line runs from the cursor to the dice's current glyph.
			// Its colour fades as 1-2kt, and the last argument flips every 0.1 s.
			if (kt < 0.5f)
				Globals.RenderLine((int)glyphCursor.x, (int)glyphCursor.y, (int)game.dice.curGlyphX, (int)game.dice.curGlyphY, -5f, 60, Globals.COLOR_CREY_A * (1f - kt * 2f), 1, (int)(kt * 10f) % 2);
		}

		if (actEffectFlag) {
			// Scaled by 0.5, so this effect lasts two seconds.
			kt = (t - actEffectTime) * 0.5f;
			if (kt >= 1f) {
				kt = 1f;
				actEffectFlag = false;
			}

			actTT = kt;

			dy = -35f * Mathf.Sin(Globals.easingBounce(kt) * 2f * Mathf.PI);

			// Both radii stay 0 until kt passes 0.35, then grow as the cube of kt-0.25, with actR2
			// always 7 larger. At kt = 1 they reach about 54.8 and 61.8.
			if (kt > 0.35f) {
				float tt = kt - 0.25f;
				actR1 = tt * tt * tt * 130f;
				actR2 = tt * tt * tt * 130f + 7f;

			}
			else {
				actR1 = 0f;
				actR2 = 0f;
			}
		}

		if (actEffect2Flag) {
			// Has no end time and runs until StopActEffect2. Because this block runs last, its dy
			// replaces dy from the act or fill effects when several are active.
			kt = (t - actEffect2Time) * 0.5f;

			dy = Mathf.Sin(kt * 2f * Mathf.PI);
			// With s the sine value, dy is -15 when s is 0 and 20 when s is ±1, repeating every
			// two seconds.
			dy = (1f - (1f - dy * dy) * (1f - dy * dy)) * 35f - 15f;

			actTT = kt;

			actR1 = 6;
			actR2 = 10;
		}



		// The vertical offset dy is added to the ax angle and the horizontal dx to ay, for body
		// and frame alike.
		this.bodySprite.ax = ax + dy;
		this.bodySprite.ay = ay + dx;
		this.bodySprite.az = dz;

		this.frameSprite.ax = ax + dy;
		this.frameSprite.ay = ay + dx;
		this.frameSprite.az = dz;

		// The frame is drawn only for an active, unused card, before the body.
		if (!used && active)
			this.frameSprite.Draw(t, null, -1f, -1f);

		if (freezeCnt > 0) {
			this.bodySprite.Draw(t, null, 1f, -1f);
			// Every 0.4 s, a fresh set of Globals.Range(5, 13) random cell positions is picked
			// inside the body's bounds for the frost characters.
			if (t >= freezeTime) {
				freezeTime = t + 0.4f;
				freezePoses.Clear();
				int num = Globals.Range(5, 13);
				for (int i = 0; i < num; i++)
					freezePoses.Add(new Vector2(Globals.Range(0, bodySprite.cs.cols), Globals.Range(0, bodySprite.cs.rows)));
			}
			Globals.RenderNextLayer(true);

			// Even-indexed positions show '*', odd ones the freeze count digit, all in the body's
			// stonedColor and slightly in front of it.
			for (int i = 0; i < freezePoses.Count; i++)
				Globals.RenderChr((i % 2 == 0) ? '*' : '0' + freezeCnt, bodySprite.x + freezePoses[i].x, bodySprite.y - freezePoses[i].y, bodySprite.z - 0.1f, bodySprite.stonedColor);

		}
		else
			this.bodySprite.Draw(t, null, -1f, used ? 0.7f : -1f);

		// The cursor is drawn on its own layer with the body's current angles, so it tilts and
		// wobbles with the card.
		if (this.glyphCursorID >= 0) {
			Globals.RenderNextLayer(true);
			this.glyphCursor.ax = this.bodySprite.ax;
			this.glyphCursor.ay = this.bodySprite.ay;
			this.glyphCursor.Draw(t);
			Globals.RenderNextLayer(true);
		}

	}
}
