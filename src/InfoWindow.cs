/*
 * Builds and runs a modal message window made of a swaying frame, a generated background, a text
 * label and either an OK button or OK and Cancel buttons. The constructor adds the label and
 * buttons to the TextScreen's lists but leaves them disabled. Show enables them, sets
 * Globals.narrativeDialogStarted and hands the window to the screen as modal. A button press
 * passes MakeHide to Globals.CreateDelayCall with a 0.1 delay; MakeHide disables everything, calls
 * HideModalInfoWindow and then runs the OK or Cancel callback. Draw renders nothing until Show has
 * been called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;


public class InfoWindow
{

	/// <summary>
	/// Values for type: the constructor creates only OK for WIN_OK, OK and Cancel for WIN_OKCANCEL,
	/// and no button for any other value.
	/// </summary>
	public const int WIN_OK = 0;
	public const int WIN_OKCANCEL = 1;

	/// <summary>
	/// Values for AddArrow; any other value adds no arrow.
	/// </summary>
	public const int ARROW_UP_RIGHT = 0;
	public const int ARROW_UP_LEFT = 1;
	public const int ARROW_DOWN_RIGHT = 2;
	public const int ARROW_DOWN_LEFT = 3;

	public bool enabled;
	public int type;
	public float left;
	public float top;
	public float Z;
	public int cols;
	public int rows;
	public string strRes;

	public Frame frame;
	public Label label;
	public Button okButton;
	public Button cancelButton;

	public CS backCS;
	public Sprite backSprite;

	public CallbackWindow callbackOk;
	public CallbackWindow callbackCancel;

	public List<Sprite> arrowSprites = new List<Sprite>();

	public TextScreen screen;
	public int tag;

	public InfoWindow(TextScreen scr, int tp, float x, float y, float z, int w, int h, string sRes, CallbackWindow callOk, CallbackWindow callCancel = null, int topMargin = 2, int leftMargin = 2)
	{
		screen = scr;
		type = tp;

		left = x;
		top = y;
		Z = z;
		cols = w;
		rows = h;

		strRes = sRes;
		callbackOk = callOk;
		callbackCancel = callCancel;

		frame = new Frame(Globals.cSprites.cs["WinFrame1"], 2, 3, 0, 2, left, top, Z, cols, rows);
		frame.sprt.periodicT.SetPeriodicAngleX(7.0f, 1.7f);
		frame.sprt.periodicT.SetPeriodicAngleY(7.0f, 1.1f);
		frame.sprt.rotated = true;

		Color co = Globals.HEX2Color("080f19");
		string codes = "+*&#.,:'%$@-";
		// The background is two cells smaller than the window in each direction and is placed one
		// cell in from its left and top, inside the frame.
		backCS = new CS(cols - 2, rows - 2, 1);
		float sinx;
		for(int y1 = 0; y1 < rows - 2; y1 ++)
		{
			for(int x1 = 0; x1 < cols - 2; x1++)
			{
				// sinx is the squared sine of the column's share of the width, near 0 at the side
				// columns and near 1 mid-window. Colour therefore fades towards the middle while
				// height peaks there; with cols 12, column 5 gives about 0.98.
				sinx = Mathf.Sin(3.1415927f * x1 / (cols - 1));
				sinx = sinx * sinx;
				backCS.codes[0, y1, x1] = codes[Globals.Range(0, codes.Length)];
				backCS.colors[0, y1, x1] = co * 0.4f * (1.0f - sinx) * Globals.Range(0.5f, 1.5f);
				backCS.heights[0, y1, x1] = Mathf.Sin(3.1415927f * x1 / (cols - 1));
			}
		}
		backSprite = new Sprite(backCS, left + 1, top - 1, Z + 0.1f, true);
		backSprite.periodicT.SetPeriodicAngleX(2.0f, 1.7f);
		backSprite.periodicT.SetPeriodicAngleY(7.0f, 1.1f);
		backSprite.rotated = true;

		label = new Label(strRes, left + 2 + leftMargin, top - topMargin, z - 0.1f, Globals.HEX2Color("225588"), 2, 4, true,
			cols - 4 - 2 * leftMargin, true, false, true, false);
		label.periodicT.SetPeriodicAngleY(4.0f, 1.1f);
		// The label sways about the window centre, stored as offsets from the label's own left and
		// top.
		label.periodicT.cx = left + 0.5f * cols - label.left;
		label.periodicT.cy = label.top - (top - 0.5f * rows);
		label.periodicT.cz = 1.7f;
		label.rotated = true;
		// The label and buttons start disabled although they are already in the screen's lists;
		// Show turns them on.
		label.enabled = false;
		screen.labels.Add(label);

		switch (type)
		{
			case WIN_OK:
				// Buttons sit 5 rows above the window bottom. A lone OK is centred; with Cancel,
				// OK sits three quarters across minus 1 and Cancel one quarter across plus 1.
				okButton = new Button(1, "btnOk", left + 0.5f * cols, top - rows + 5.0f, Z - 0.1f, 5, 3, 3, 4, PushOK,
					Key.Enter,
					32, true, "Enter#202020;(#808080;A#202020;)", false, true);
				okButton.selectable = false;
				okButton.enabled = false;
				screen.buttons.Add(okButton);
				break;
			case WIN_OKCANCEL:
				okButton = new Button(1, "btnOk", left + 0.75f * cols - 1.0f, top - rows + 5.0f, Z - 0.1f, 5, 3, 3, 4, PushOK,
					Key.Enter,
					32, true, "Enter#202020;(#808080;A#202020;)", false, true);
				cancelButton = new Button(1, "btnCancel", left + 0.25f * cols + 1.0f, top - rows + 5.0f, Z - 0.1f, 5, 3, 3, 4, PushCancel,
					Key.Escape,
					16, true, "Esc#202020;(#808080;B#202020;)", false, true);
				okButton.selectable = false;
				okButton.enabled = false;
				cancelButton.selectable = false;
				cancelButton.enabled = false;
				screen.buttons.Add(okButton);
				screen.buttons.Add(cancelButton);
				break;
		}
	}

	public void AddArrow(int tp, float x, float y, float z)
	{
		switch (tp)
		{
			case ARROW_UP_RIGHT:
				arrowSprites.Add(new Sprite(Globals.cSprites.cs["DiagonalArrowRightUp"], x, y, z, true));
				break;
			case ARROW_UP_LEFT:
				arrowSprites.Add(new Sprite(Globals.cSprites.cs["DiagonalArrowLeftUp"], x, y, z, true));
				break;
			case ARROW_DOWN_RIGHT:
				arrowSprites.Add(new Sprite(Globals.cSprites.cs["DiagonalArrowRight"], x, y, z, true));
				break;
			case ARROW_DOWN_LEFT:
				arrowSprites.Add(new Sprite(Globals.cSprites.cs["DiagonalArrowLeft"], x, y, z, true));
				break;
		}
	}

	public void Show(bool hideScreenButtons = false)
	{
		Globals.narrativeDialogStarted = true;
		enabled = true;
		label.enabled = true;
		if (okButton != null)
		{
			okButton.enabled = true;
		}
		if (cancelButton != null)
		{
			cancelButton.enabled = true;
		}
		screen.ShowModalInfoWindow(this, hideScreenButtons);
	}

	public void MakeHide(bool isOK = true)
	{
		Globals.narrativeDialogStarted = false;
		enabled = false;
		label.enabled = false;
		if (okButton != null)
		{
			okButton.enabled = false;
		}
		if (cancelButton != null)
		{
			cancelButton.enabled = false;
		}

		// The window is hidden before the callback runs, so the callback sees it disabled and
		// already passed to HideModalInfoWindow.
		screen.HideModalInfoWindow();
		if (isOK)
		{
			if (callbackOk != null)
			{
				callbackOk(this);
			}
		}
		else
		{
			if (callbackCancel != null)
			{
				callbackCancel(this);
			}
		}
	}

	public void PushOK(Button btn)
	{
		Globals.CreateDelayCall(this, "MakeHide", 0.1f, true);
	}

	public void PushCancel(Button btn)
	{
		Globals.CreateDelayCall(this, "MakeHide", 0.1f, false);
	}

	public void Draw(float t)
	{
		if (!enabled)
		{
			return;
		}

		Globals.RenderClearRect(left, top, cols, rows);
		backSprite.Draw(t);
		Globals.RenderNextLayer();
		frame.Draw(t);
		label.Draw(t);
		// okButton is drawn with no null check; both window types create it.
		okButton.Draw(t);
		if (cancelButton != null)
		{
			cancelButton.Draw(t);
		}

		// Arrows go on a later layer than the frame and buttons.
		Globals.RenderNextLayer();
		for (int i = 0; i < arrowSprites.Count; i ++)
		{
			arrowSprites[i].Draw(t);
		}
	}
}
