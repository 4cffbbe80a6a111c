/*
 * Edits one line of text on a TextScreen, with a blinking cursor sprite created once in the
 * constructor and added to the screen's sprite list. Open sets the starting text, puts the cursor
 * at its end and raises the screen's modal flag. KeyPress handles Home, End, Delete, Backspace,
 * Enter and Escape, and onCharacterInput inserts typed characters. Close hides the cursor, clears
 * the modal flag and reports the result with the session id through the callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// success comes from Close: KeyPress passes true on Enter and false on Escape. sessionID is the
/// value given to Open.
/// </summary>
public delegate void CallbackEditLine(bool success, int sessionID);

public class EditLine
{
    public Color color = Color.white;
    public string text = "";
    /// <summary>
    /// onCharacterInput refuses characters beyond this count; text passed to Open is not shortened.
    /// </summary>
    public int maxLen = 8;

    public bool enabled;
    public float x;
    public float y;
    public float z;

    public bool digitsOnlyFlag;

    public int cursorPos;
    public Texture2D cursorTex;
    public GameObjectSprite cursorGOS;
    /// <summary>
    /// Time at which Draw next toggles the cursor. Each edit pushes it a full period ahead, so the
    /// cursor stays visible while typing.
    /// </summary>
    public float cursorBlinkTime;
    public float cursorBlinkDur = .6f;

    public CallbackEditLine callback;
    public TextScreen parentScreen;

    public int sessionID;

    /// <summary>
    /// The cursor is 0.2 of a character wide and one character high, and starts hidden.
    /// </summary>
    public EditLine(TextScreen pScreen, CallbackEditLine call, int len)
    {
        parentScreen = pScreen;
        callback = call;
        maxLen = len;
        cursorTex = Globals.CreateColorTexture(Color.white);
        cursorGOS = new GameObjectSprite(Globals.CreatePixelSpriteWH(cursorTex,
            .2f * Globals.CHAR_WIDTH / Globals.PIXEL_WIDTH,
            Globals.CHAR_HEIGHT / Globals.PIXEL_HEIGHT));
        cursorGOS.SetPos(0f, 0f, -9f);
        cursorGOS.Hide();
        parentScreen.gameObjectSprites.Add(cursorGOS);
    }

    /// <summary>
    /// sid is handed back in the callback so a caller can tell edit sessions apart.
    /// </summary>
    public void Open(float xx, float yy, float zz, string defaultStr, bool digitsOnly = false, int sid = 0)
    {
        enabled = true;
        cursorGOS.Show();
        x = xx; y = yy; z = zz;
        text = defaultStr;
        digitsOnlyFlag = digitsOnly;
        sessionID = sid;
        cursorPos = text.Length;
        parentScreen.modalEditLineActivated = true;
        SetCursorPos();
    }

    public void Close(bool success)
    {
        enabled = false;
        cursorGOS.Hide();
        parentScreen.modalEditLineActivated = false;
        callback(success, sessionID);
    }

    /// <summary>
    /// Places the cursor 0.4 cell left of the cell at cursorPos; e.g. x 10 and cursorPos 3 give
    /// 12.6, just before the fourth character.
    /// </summary>
    public void SetCursorPos()
    {
        cursorGOS.SetPos(
            x + cursorPos - .4f,
            y,
            z
        );
    }

    public void Draw(float t, float dt)
    {
        if (!enabled) {
            return;
        }

        for(int i = 0; i < text.Length; i++) {
            Globals.RenderChr(text[i],
                x + i,
                y,
                z,
                color);
        }

        // Toggles the cursor's visibility once every cursorBlinkDur of t.
        if (t > cursorBlinkTime) {
            cursorBlinkTime = t + cursorBlinkDur;
            if (cursorGOS.enabled) {
                cursorGOS.Hide();
            }
            else {
                cursorGOS.Show();
            }
        }
    }

    /// <summary>
    /// Keeps the cursor within 0..text.Length; other dir values only reshow the cursor.
    /// </summary>
    public void ArrowPress(int dir)
    {
        if(dir == NwnConst.LEFT_ARROW) {
            cursorPos--;
            if (cursorPos < 0) {
                cursorPos = 0;
            }
        }
        else if(dir == NwnConst.RIGHT_ARROW) {
            cursorPos++;
            if(cursorPos > text.Length) {
                cursorPos = text.Length;
            }
        }
        SetCursorPos();
        cursorGOS.Show();
        cursorBlinkTime = Globals.frameStartTime + cursorBlinkDur;
    }

    public void CtrlPress(Key key)
    {

    }

    /// <summary>
    /// Polls held keys, so several branches can act in one call and repeat on later calls while a
    /// key stays down.
    /// </summary>
    public void KeyPress()
    {
        if (Keyboard.current[Key.End].isPressed) {
            cursorPos = text.Length;
            SetCursorPos();
            cursorGOS.Show();
            cursorBlinkTime = Globals.frameStartTime + cursorBlinkDur;
        }
        if (Keyboard.current[Key.Home].isPressed) {
            cursorPos = 0;
            SetCursorPos();
            cursorGOS.Show();
            cursorBlinkTime = Globals.frameStartTime + cursorBlinkDur;
        }
        if (Keyboard.current[Key.Delete].isPressed) {
            if (cursorPos < text.Length) {
                text = text.Remove(cursorPos, 1);
                SetCursorPos();
                cursorGOS.Show();
                cursorBlinkTime = Globals.frameStartTime + cursorBlinkDur;
            }
        }
        if (Keyboard.current[Key.Backspace].isPressed) {
            if(cursorPos > 0) {
                // The pre-decrement deletes the character before the cursor: "abc" with the cursor
                // at 2 becomes "ac" with the cursor at 1.
                text = text.Remove(--cursorPos, 1);
                SetCursorPos();
                cursorGOS.Show();
                cursorBlinkTime = Globals.frameStartTime + cursorBlinkDur;
            }
        }
        if (Keyboard.current[Key.Enter].isPressed) {
            Close(true);
        }
        if (Keyboard.current[Key.Escape].isPressed) {
            Close(false);
        }

    }

    public void onCharacterInput(char ch)
    {
        // Characters below space are ignored; the length and digit checks drop a character without
        // any feedback.
        if (ch >= ' ') {
            if (text.Length >= maxLen) {
                return;
            }
            if (digitsOnlyFlag && (ch < '0' || ch > '9')) {
                return;
            }

            if(cursorPos == text.Length) {
                text += ch;
            }
            else if (cursorPos == 0) {
                text = ch + text;
            }
            else {
                // Middle insert: "ac" with the cursor at 1 plus 'b' gives "abc" and moves the
                // cursor to 2.
                text = text.Substring(0, cursorPos) + ch +
                    text.Substring(cursorPos, text.Length - cursorPos);
            }
            cursorPos++;
            SetCursorPos();
            cursorGOS.Show();
            cursorBlinkTime = Globals.frameStartTime + cursorBlinkDur;
        }
    }
}
