/*
 * Builds and drives one clickable button made of labels and a frame, or of a single sprite. Each
 * constructor stores layout and input settings, records the starting anchor in crX/crY/crZ and
 * calls Calc. Calc sizes the button, works out its top-left corner and creates the parts. SetPos
 * later moves the parts by their offset from that anchor; left/top stay as they were, and the hit
 * tests add the same offset instead. Draw animates the shared ax value while the mouse hovers and
 * hands it to every part, and the CheckOn methods run the callback and a sound when their input
 * matches.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Receives the button that was activated.
/// </summary>
public delegate void CallbackPuchButton(Button button);

public class Button
{
    /// <summary>
    /// Layout styles read by Calc. bsLeftTab and bsLeftTabOn get the same auto width as bsRegular.
    /// Calc creates parts only for bsRegular, bsRegularKey and bsSprite.
    /// </summary>
    public const int bsRegular = 0;
    public const int bsRegularKey = 1;
    public const int bsLeftTab = 2;
    public const int bsLeftTabOn = 3;
    public const int bsSprite = 4;

    public int style;
    /// <summary>
    /// Text of the main label. When notFromRes is false it is passed through Globals.S before
    /// measuring; otherwise it is used literally.
    /// </summary>
    public string strID;
    /// <summary>
    /// Extra text for bsRegularKey, drawn in labelA before the colon and strID.
    /// </summary>
    public string strParam;
    public float x;
    public float y;
    public float z;
    /// <summary>
    /// Anchor given at construction. OnLNGChange rebuilds from it, and SetPos and the hit tests use
    /// x - crX and y - crY as the move offset.
    /// </summary>
    public float crX;
    public float crY;
    public float crZ;
    /// <summary>
    /// Size in character cells. Calc recomputes cols when autoWidth is set for a text style.
    /// </summary>
    public int cols;
    public int rows;

    public int alignH;
    public int alignV;
    public bool autoWidth;
    public bool notFromRes;
    public bool useWide;

    /// <summary>
    /// Top-left cell computed by Calc; rows extend downward from top.
    /// </summary>
    public float left;
    public float top;

    public bool selectable;
    public bool selectLeftFlag = true;
    public bool selectRightFlag = true;
    public bool enabled = true;      //Disabled - not processed -> not visible

    /// <summary>
    /// Parts created by Calc. Which ones are non-null depends on style and text, and Draw and
    /// SetPos skip the null ones.
    /// </summary>
    public Label label;
    public Label labelA;
    public Label labelB;
    public Frame frame;
    public Sprite sprt;
    /// <summary>
    /// Used only by the sprite constructor, to size the button and build sprt.
    /// </summary>
    public CS cs;

    /// <summary>
    /// Key.None turns off keyboard activation in CheckOnKeyPress.
    /// </summary>
    public Key hotKey;
    /// <summary>
    /// Compared with the NwnConst.GP_ ids by the CheckOn...Press methods.
    /// </summary>
    public int gamePadButton;

    public CallbackPuchButton callback;
    public int tag;

    /// <summary>
    /// Animated value given to every part on each Draw; it eases between fromAX and toAX on hover.
    /// </summary>
    public float ax;
    /// <summary>
    /// Hover state from the previous Draw; a change starts a new animation.
    /// </summary>
    public bool mouseOverWas = false;
    /// <summary>
    /// Start time and start ax of the current hover animation.
    /// </summary>
    public float mouseOverTime = 0f;
    public float mouseOverAX;
    /// <summary>
    /// 1 while easing toward toAX, -1 while easing toward fromAX, 0 when idle.
    /// </summary>
    public int mouseOveDirect = 0;

    public bool wasEnabled = true;

    //--------------------
    public float fromAX = 5f;
    /// <summary>
    /// At rest ax is fromAX and fully hovered it is toAX; Calc resets ax to fromAX.
    /// </summary>
    public float toAX = 20f;

    /// <summary>
    /// The w and h arguments become cols and rows. Calc overwrites cols when autoW is true and the
    /// style is one of the text styles.
    /// </summary>
    public Button(
        int btnStyle,
        string sid, 
        float xx, 
        float yy, 
        float zz, 
        int w, 
        int h, 
        int alH, 
        int alV, 
        CallbackPuchButton call, 
        Key hKey, 
        int gamePadKey = 0,
        bool autoW = true,
        string sParam = "",
        bool noRes = false,
        bool isWide = true
    )
    {
        style = btnStyle;
        strID = sid;
        x = xx; y = yy; z = zz;
        crX = xx; crY = yy; crZ = zz;
        cols = w;
        rows = h;
        alignH = alH;
        alignV = alV;
        callback = call;
        autoWidth = autoW;
        strParam = sParam;
        hotKey = hKey;
        gamePadButton = gamePadKey;
        notFromRes = noRes;
        useWide = isWide;
        Calc(x, y, z);
    }

    /// <summary>
    /// Sprite button sized from cs_.cols and cs_.rows, with left/bottom alignment and no auto
    /// width, so Calc builds only sprt.
    /// </summary>
    public Button(
        CS cs_,
        float xx,
        float yy,
        float zz,
        CallbackPuchButton call,
        Key hKey,
        int gamePadKey = 0,
        bool isWide = true
    )
    {
        style = bsSprite;
        strID = "";
        x = xx; y = yy; z = zz;
        crX = xx; crY = yy; crZ = zz;
        cols = cs_.cols;
        rows = cs_.rows;
        alignH = NwnConst.ALIGN_HORIZONTAL_LEFT;
        alignV = NwnConst.ALIGN_VERTICAL_BOTTOM;
        callback = call;
        autoWidth = false;
        strParam = "";
        hotKey = hKey;
        gamePadButton = gamePadKey;
        notFromRes = true;
        useWide = isWide;
        cs = cs_;
        Calc(x, y, z);
    }

    /// <summary>
    /// Builds every part anew on each call, replacing earlier labels and frame, and drops any hover
    /// animation back to fromAX.
    /// </summary>
    public void Calc(float xx, float yy, float zz)
    {
        ax = fromAX;

        x = xx; y = yy; z = zz;
        // Example: if Globals.S returns "Play" for bsRegular, cols = 4 + 4 = 8. For bsRegularKey
        // with "Save" and strParam "F2", cols = 4 + 5 + 2 = 11; an empty text gives one cell less,
        // 0 + 5 + 2 - 1 = 6.
        if(autoWidth) {
            string s = notFromRes ? strID : Globals.S(strID);
            switch(style) {
            case bsRegular:
                cols = s.Length + 4;
                break;
            case bsRegularKey:
                cols = s.Length + 5 + strParam.Length - (s == "" ? 1 : 0);
                break;
            case bsLeftTab:
                cols = s.Length + 4;
                break;
            case bsLeftTabOn:
                cols = s.Length + 4;
                break;
            }
        }

        // Example with x 50 and cols 8: left is 50 for left alignment, 43 for right alignment (the
        // last cell lands on x), and 46 otherwise (centred).
        if (alignH == NwnConst.ALIGN_HORIZONTAL_LEFT) {
            left = x;
        }
        else if (alignH == NwnConst.ALIGN_HORIZONTAL_RIGHT) {
            left = x - cols + 1;
        } 
        else {
            left = x - 0.5f * cols;
        }

        // With ALIGN_VERTICAL_BOTTOM, the anchor row y becomes top; any other value puts top rows
        // - 1 above y.
        if (alignV == NwnConst.ALIGN_VERTICAL_BOTTOM) {
            top = y;
        }
        else {
            top = y + rows - 1;
        }

        float cx;
        float cy;

        // A local function so bsRegularKey can redo the corner after widening. It also sets cx/cy,
        // the button centre; e.g. left 46, top 10, cols 8 and rows 3 give 50 and 8.5.
        void calc_left_top()
        {
            if (alignH == NwnConst.ALIGN_HORIZONTAL_LEFT) {
                left = x;
            }
            else if (alignH == NwnConst.ALIGN_HORIZONTAL_RIGHT) {
                left = x - cols + 1;
            }
            else {
                left = x - 0.5f * cols;
            }

            if (alignV == NwnConst.ALIGN_VERTICAL_BOTTOM) {
                top = y;
            }
            else {
                top = y + rows - 1;
            }

            cx = left + 0.5f * cols;
            cy = top - 0.5f * rows;
        }

        calc_left_top();


        switch (style) {
        case bsRegular:
            label = new Label(strID, left + 2, top - 1, z - 5, Globals.HEX2Color("ff8800"), 2, 4, false, 0, useWide, notFromRes);
            frame = new Frame(Globals.cSprites.cs["ButtonFrame1"], 2, 3, 0, 2, left, top, z, cols, rows);
            label.periodicT.SetPeriodicAngleY(15f, 1.1f);
            // Each part's periodicT centre is the offset from its own corner to the button centre,
            // so all parts share one centre point.
            label.periodicT.cx = cx - label.left;
            label.periodicT.cy = label.top - cy;
            label.periodicT.cz = 1.7f;
            label.rotated = true;
            label.ax = ax;
            frame.sprt.periodicT.SetPeriodicAngleY(15f, 1.1f);
            frame.sprt.rotated = true;
            frame.sprt.ax = ax;
            break;
        case bsRegularKey:
            // labelA is built first because its measured maxW, not strParam.Length, sets the final
            // width.
            labelA = new Label(strParam, left + 2, top - 1, z - 5, Globals.HEX2Color("008B00"), 2, 4, false, 0, false, true, true);

            int lblWidth = labelA.maxW;     //hot key name width

            if (style == bsRegularKey) {
                if(autoWidth) {
                    string s = notFromRes ? strID : Globals.S(strID);
                    // Width is recomputed with the measured key width. The corner is then
                    // recalculated and labelA moved onto the new left, since it was placed with
                    // the old one.
                    cols = s.Length + 5 + lblWidth - (s == "" ? 1 : 0);
                }

                calc_left_top();

                labelA.x = left + 2;
                labelA.crX = left + 2;
            }

            // With an empty strID no colon and no text label are created, and the button shows
            // only the key text and frame.
            if(strID != "") {
                // The colon sits right after the key text, and strID starts one cell further.
                labelB = new Label(":", left + 2 + lblWidth, top - 1, z - 4.9f, Globals.HEX2Color("181818"), 2, 4, false, 0, false, true);
                label = new Label(strID, left + 3 + lblWidth, top - 1, z - 5, Globals.HEX2Color("ff8800"), 2, 4, false, 0, useWide, notFromRes);
            }

            frame = new Frame(Globals.cSprites.cs["ButtonFrame1"], 2, 3, 0, 2, left, top, z, cols, rows);
            labelA.periodicT.SetPeriodicAngleY(15f, 1.1f);
            labelA.periodicT.cx = cx - labelA.left;
            labelA.periodicT.cy = labelA.top - cy;
            labelA.periodicT.cz = 1.7f;
            labelA.rotated = true;
            labelA.ax = ax;

            if (strID != "") {
                labelB.periodicT.SetPeriodicAngleY(15f, 1.1f);
                labelB.periodicT.cx = cx - labelB.left;
                labelB.periodicT.cy = labelB.top - cy;
                labelB.periodicT.cz = 1.5f;
                labelB.rotated = true;
                labelB.ax = ax;

                label.periodicT.SetPeriodicAngleY(15f, 1.1f);
                label.periodicT.cx = cx - label.left;
                label.periodicT.cy = label.top - cy;
                label.periodicT.cz = 1.7f;
                label.rotated = true;
                label.ax = ax;
            }

            frame.sprt.periodicT.SetPeriodicAngleY(15f, 1.1f);
            frame.sprt.rotated = true;
            frame.sprt.ax = ax;
            break;
        case bsSprite:
            // The sprite is placed at the computed top-left corner.
            sprt = new Sprite(cs, left, top, z);
            sprt.periodicT.SetPeriodicAngleY(15f, 1.1f);
            sprt.rotated = true;
            sprt.ax = ax;
            break;
        }
    }

    /// <summary>
    /// Hit test in cells: x runs from left to left + cols and y from top - rows + 1 to top + 1,
    /// both shifted by the SetPos offset; e.g. top 10 and rows 3 accept y from 8 to 11. A hit calls
    /// callback, so it must be set, then plays the sound.
    /// </summary>
    public bool CheckOnClick(float xx, float yy)
    {
        if (!enabled) {
            return false;
        }

        float deltaX = x - crX;
        float deltaY = y - crY;
        if (xx >= left + deltaX && xx <= left + cols + deltaX &&
            yy <= top + 1 + deltaY && yy >= top - rows + 1 + deltaY) {
            callback(this);
            Globals.sounds.Play("beep4");
            return true;
        }
        return false;

    }

    /// <summary>
    /// isPressed is true on every poll while the key is held, so each call during that time fires
    /// the callback again.
    /// </summary>
    public bool CheckOnKeyPress()
    {
        if (!enabled || hotKey == Key.None) {
            return false;
        }
        if (Keyboard.current[hotKey].isPressed) {
            callback(this);
            Globals.sounds.Play("beep4");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reads no device state: any call on a button bound to GP_FIRE fires it, so the caller decides
    /// when fire happened. The gamepad methods below follow the same pattern, each with its own id.
    /// </summary>
    public bool CheckOnFirePress()
    {
        if (!enabled) {
            return false;
        }
        if (gamePadButton == NwnConst.GP_FIRE) {
            callback(this);
            Globals.sounds.Play("beep4");
            return true;
        }
        return false;
    }

    public bool CheckOnEscPress()
    {
        if (!enabled) {
            return false;
        }
        if (gamePadButton == NwnConst.GP_ESC) {
            callback(this);
            Globals.sounds.Play("beep4");
            return true;
        }
        return false;
    }

    public bool CheckOnMenuPress()
    {
        if (!enabled) {
            return false;
        }
        if (gamePadButton == NwnConst.GP_MENU) {
            callback(this);
            Globals.sounds.Play("beep4");
            return true;
        }
        return false;
    }

    public bool CheckOnNorthPress()
    {
        if (!enabled) {
            return false;
        }
        if (gamePadButton == NwnConst.GP_NORTH) {
            callback(this);
            Globals.sounds.Play("beep4");
            return true;
        }
        return false;
    }

    public bool CheckOnEastPress()
    {
        if (!enabled) {
            return false;
        }
        if (gamePadButton == NwnConst.GP_EAST) {
            callback(this);
            Globals.sounds.Play("beep4");
            return true;
        }
        return false;
    }

    public bool CheckOnNextPress()
    {
        if (!enabled) {
            return false;
        }
        if (gamePadButton == NwnConst.GP_NEXT) {
            callback(this);
            Globals.sounds.Play("beep4");
            return true;
        }
        return false;
    }

    public bool CheckOnPrevPress()
    {
        if (!enabled) {
            return false;
        }
        if (gamePadButton == NwnConst.GP_PREV) {
            callback(this);
            Globals.sounds.Play("beep4");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Rebuilds only buttons that have a label whose text comes through Globals.S, starting from
    /// the construction anchor so new text can change the width. This also resets x/y to crX/crY.
    /// </summary>
    public void OnLNGChange()
    {
        if (label != null && !notFromRes) {
            Calc(crX, crY, crZ);
        }
    }

    /// <summary>
    /// Keeps each part's offset from the construction anchor; e.g. a label created at crX + 2 ends
    /// up at xx + 2. left/top are not recomputed. z becomes -1 when omitted.
    /// </summary>
    public void SetPos(float xx, float yy, float zz = -1f)
    {
        x = xx; y = yy; z = zz;
        if(label != null) {
            label.x = x + (label.crX - crX);
            label.y = y + (label.crY - crY);
            label.z = z + (label.crZ - crZ);
            label.Calc();
        }
        if (labelA != null) {
            labelA.x = x + (labelA.crX - crX);
            labelA.y = y + (labelA.crY - crY);
            labelA.z = z + (labelA.crZ - crZ);
            labelA.Calc();
        }
        if (labelB != null) {
            labelB.x = x + (labelB.crX - crX);
            labelB.y = y + (labelB.crY - crY);
            labelB.z = z + (labelB.crZ - crZ);
            labelB.Calc();
        }
        if(frame != null) {
            frame.x = x + (frame.crX - crX);
            frame.y = y + (frame.crY - crY);
            frame.z = z + (frame.crZ - crZ);
            // The frame sprite copies the frame position rather than keeping an offset of its own.
            frame.sprt.x = frame.x;
            frame.sprt.y = frame.y;
            frame.sprt.z = frame.z;
        }
        if (sprt != null) {
            sprt.x = x + (sprt.crX - crX);
            sprt.y = y + (sprt.crY - crY);
            sprt.z = z + (sprt.crZ - crZ);
        }
    }

    /// <summary>
    /// Converts the mouse pixel position to cells with CHAR_WIDTH_SCREEN and CHAR_HEIGHT_SCREEN and
    /// tests it against the same rectangle as CheckOnClick. force draws even a disabled button.
    /// </summary>
    public void Draw(float t, bool force = false)
    {
        if(!force && !enabled) {
            return;
        }

        Vector2 pos = Mouse.current.position.ReadValue();
        Vector2 mPos = new Vector2(pos.x / (Globals.CHAR_WIDTH_SCREEN), pos.y / (Globals.CHAR_HEIGHT_SCREEN));

        float deltaX = x - crX;
        float deltaY = y - crY;

        bool mouseOver;
        if (mPos.x >= left + deltaX && mPos.x <= left + cols + deltaX &&
            mPos.y <= top + 1 + deltaY && mPos.y >= top - rows + 1 + deltaY) {
            mouseOver = true;
        }
        else {
            mouseOver = false;
        }

        // Entering or leaving stores the current ax as the start, so a reversal mid-animation
        // continues from where ax is now. Only entering beeps.
        if (mouseOver && !mouseOverWas) {
            mouseOverAX = ax;
            mouseOverTime = t;
            mouseOveDirect = 1;
            mouseOverWas = true;
            Globals.sounds.Play("beep1");
        }
        else if (!mouseOver && mouseOverWas) {
            mouseOverAX = ax;
            mouseOverTime = t;
            mouseOveDirect = -1;
            mouseOverWas = false;
        }

        if (mouseOveDirect != 0) {
            // The animation lasts until t has advanced by 1/3; e.g. 0.1 later tt = 0.3. Entering
            // uses quad easing toward toAX and leaving uses bounce easing toward fromAX; once tt
            // reaches 1, ax snaps to the target and the animation stops.
            float tt = (t - mouseOverTime) * 3f;
            if (tt >= 1f) {
                ax = mouseOveDirect > 0 ? toAX : fromAX;
                mouseOveDirect = 0;
            }
            else if (mouseOveDirect > 0) {
                tt = Globals.easingQuad(tt);
                ax = mouseOverAX * (1f - tt) + toAX * tt;
            }
            else {
                tt = Globals.easingBounce(tt);
                ax = mouseOverAX * (1f - tt) + fromAX * tt;
            }
        }

        // Every part gets the same ax before drawing, so they move together.
        if (label != null) {
            label.ax = ax;
            label.Draw(t);
        }
        if (labelA != null) {
            labelA.ax = ax;
            labelA.Draw(t);
        }
        if (labelB != null) {
            labelB.ax = ax;
            labelB.Draw(t);
        }

        if (frame != null) {
            frame.sprt.ax = ax;
            frame.Draw(t);
        }
        if(sprt != null) {
            sprt.ax = ax;
            sprt.Draw(t);
        }
    }
}
