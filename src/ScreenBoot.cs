/*
 * Shows a loading sprite centred on the text grid. On the first draw it records the start time,
 * schedules "StartLoad" for 1.8 seconds later and plays two sounds, the second one 0.6 seconds
 * after the first. Between 0.8 and 1.8 seconds after that start it wobbles the sprite. A language
 * change rewrites the boot label into the sprite's character codes, and input and screen events do
 * nothing.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ScreenBoot : TextScreen {
	public Sprite loadSprite;
	public float showTime;
	public bool firtsShow = true;
	public ScreenBoot () : base (1)
	{
		// Subtracting half the columns and adding half the rows centres the sprite near column 48,
		// row 15.
		loadSprite = new Sprite (Globals.cSprites.cs ["LOADING"], 48 - Globals.cSprites.cs ["LOADING"].cols / 2, 15 + Globals.cSprites.cs ["LOADING"].rows / 2, 0, true);
	}
	public override void LightmapScreen (float t, float dt)
	{
	}
	public override void OnLNGChangeScreen ()
	{
		string s = Globals.S ("lblBoot");
		int x = 31 - s.Length / 2;
		int y = 7;
		// Both passes blank 37 cells from column 13, then write the label centred on column 31.
		// The second pass writes into layer 4, one row up and one column left.
		for (int k = 0; k < 2; k++) {
			for (int i = 0; i<37; i++) {
				loadSprite.cs.codes [3 + k, y - k, 13 + i - k] = (int)' ';
			}
			for (int i = 0; i < s.Length; i++)
				loadSprite.cs.codes [3 + k, y - k, x + i - k] = s [i];
		}
	}
	public override void DrawScreen (float t, float dt)
	{
		if (firtsShow) {
			showTime = t;
			loadSprite.ResetFrames ();
			firtsShow = false;
			Globals.CreateDelayCall (Globals.main, "StartLoad", 1.8f);
			Globals.sounds.Play ("arkanoid_2");
			Globals.CreateDelayCall (Globals.sounds, "Play", 0.6f, "arkanoid_0", false);
		}
		// Shake goes from 0 to 1 over one second, and the (1 - shake) factor shrinks the swing to
		// zero. At shake 0.5 the peaks are 15 and 10.
		float shake = t - showTime - 0.8f;
		if (shake >= 0 && shake <= 1) {
			loadSprite.SetRotation (30 * Mathf.Sin (shake * 12) *(1- shake), 20 * Mathf.Sin (shake * 7) *(1- shake), 0);
		}
		else {
			loadSprite.ax = 0;
			loadSprite.ay = 0;
		}

		loadSprite.Draw (t);
	}
	public override void ClickScreen (float x, float y)
	{
	}
	public override void MouseMoveScreen (float x, float y)
	{
	}
	public override void MouseUpScreen (float x, float y)
	{
	}
	public override void ClickRightScreen (float x, float y, bool down)
	{
	}
	public override void KeyPressScreen ()
	{
	}
	public override void FirePressScreen ()
	{
	}
	public override void EscPressScreen ()
	{
	}
	public override void PageNextPressScreen ()
	{
	}
	public override void PagePrevPressScreen ()
	{
	}
	public override void EastPressScreen ()
	{
	}
	public override void NorthPressScreen ()
	{
	}
	public override void CtrlPressScreen (Key key)
	{
	}
	public override void ArrowPressScreen (int dir)
	{
	}
	public override void onCharacterInputScreen (char ch)
	{
	}
	public override void OnLeaveScreen (int toScreenID)
	{
	}
	public override void OnEnterScreen (int fromScreenID)
	{
	}
	public override void OnLocationComplete ()
	{
	}
	public override void OnLocationFailed ()
	{
	}
}
