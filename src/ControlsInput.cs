/*
 * Receives the callbacks of the Controls action map and forwards each performed action to
 * whichever screen object Globals.curScreen holds, with screens 18 and 20 also driving
 * Globals.sprtEditor3D and screen 24 taking raw stick vectors. Every handler except the three
 * mouse ones first drops its event while Time.realtimeSinceStartup is below clickEmbargoTime, so
 * setting that field mutes buttons, sticks and keys for a span. Stick moves become single arrow
 * steps no closer together than joystickDelay, measured on Globals.frameStartTime. Mouse positions
 * are scaled from pixels into character-cell units, and keyboard shortcuts are found by polling
 * Keyboard.current whenever any key action is performed.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.XInput;

public class ControlsInput : Controls.IActionMapActions
{
    /// <summary>
    /// Scratch value shared by every handler: each call overwrites it with the value it just read,
    /// so nothing from an earlier event survives in it.
    /// </summary>
    private Vector2 v;
    private Vector2 vv;
    /// <summary>
    /// Last pointer position in character-cell units, rebuilt from v by each mouse handler before
    /// it is passed on.
    /// </summary>
    private Vector2 vt;
    /// <summary>
    /// Globals.frameStartTime of the last stick step that was passed on; the rate limit in
    /// OnMoveStick measures from here.
    /// </summary>
    private float lastMoveTime;
    /// <summary>
    /// Minimum gap in seconds between two stick steps.
    /// </summary>
    private float joystickDelay = 0.13f;

    /// <summary>
    /// Realtime moment until which most input is ignored; the comparisons are strict, so input
    /// resumes exactly at this time, and the default of 0 never blocks anything.
    /// </summary>
    public float clickEmbargoTime;

    /// <summary>
    /// Turns a directional value into arrow presses on the current screen; unlike the stick handler
    /// it has no rate limit and calls curScreen without a null check.
    /// </summary>
    public void OnMove(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        v = context.ReadValue<Vector2>();
        if (context.phase == InputActionPhase.Performed)
        {
            // The four tests are independent, so a diagonal such as (0.5, 0.5) sends both 3 and 0;
            // values within ±0.3 on an axis send nothing for it. Codes are 0 for y up, 1 for y
            // down, 2 for x left, 3 for x right.
            if (v.x > 0.3f) Globals.curScreen.ArrowPress(3);
            if (v.x < -0.3f) Globals.curScreen.ArrowPress(2);
            if (v.y > 0.3f) Globals.curScreen.ArrowPress(0);
            if (v.y < -0.3f) Globals.curScreen.ArrowPress(1);
        }

        //Sprite Editor
        if (context.phase == InputActionPhase.Performed)
        {
            // On these two screens the same step reaches both the current screen above and
            // sprtEditor3D, in that order.
            if (Globals.curScreenID == 18 || Globals.curScreenID == 20)
            {
                if (v.x > 0.3f) Globals.sprtEditor3D.MoveCursorRight();
                if (v.x < -0.3f) Globals.sprtEditor3D.MoveCursorLeft();
                if (v.y > 0.3f) Globals.sprtEditor3D.MoveCursorUp();
                if (v.y < -0.3f) Globals.sprtEditor3D.MoveCursorDown();
            }
        }
    }

    /// <summary>
    /// Stick handler that either hands the raw vector to the screen at index 24 or, on other
    /// screens, emits at most one arrow step per joystickDelay.
    /// </summary>
    public void OnMoveStick(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        v = context.ReadValue<Vector2>();
        //planet maps
        if (context.phase == InputActionPhase.Performed)
        {
            // Screen 24 receives the full analogue vector through a cast of Globals.screens[24]
            // and returns before the rate limit, so every performed stick event reaches it.
            if (Globals.curScreenID == 24)
            {
                ((ScreenPlanet)Globals.screens[24]).StickMove(v);
                return;
            }
        }

        // Example: with a step passed on at frameStartTime 10.00, events until just before 10.13
        // are dropped; one at 10.13 passes. The test runs before the phase check, so events of any
        // phase are dropped inside the window.
        if (Globals.frameStartTime < (lastMoveTime + joystickDelay)) return;
        if (context.phase == InputActionPhase.Performed)
        {
            // Only a step restarts the 0.13 s window: the Started event that comes with the
            // first Performed one, when the stick leaves its rest, does not.
            lastMoveTime = Globals.frameStartTime;
            // The else chain sends one direction only, checked in the order right, left, up, down,
            // so (0.5, 0.5) sends 3 alone, unlike OnMove.
            if (v.x > 0.3f) Globals.curScreen.ArrowStickPress(3);
            else
            if (v.x < -0.3f) Globals.curScreen.ArrowStickPress(2);
            else
            if (v.y > 0.3f) Globals.curScreen.ArrowStickPress(0);
            else
            if (v.y < -0.3f) Globals.curScreen.ArrowStickPress(1);
        }
    }

    /// <summary>
    /// This and the button handlers that follow share one pattern: skip during the embargo, then
    /// forward only the Performed phase, so Started and Canceled events of a press do nothing.
    /// </summary>
    public void OnFire(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            Globals.curScreen.FirePress();
        }
    }

    public void OnGamePadMenu(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            Globals.curScreen.GPMenuPress();
        }
    }

    public void OnEsc(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            Globals.curScreen.EscPress();
        }
    }

    public void OnPageNext(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            Globals.curScreen.PageNextPress();
        }
    }

    public void OnPagePrev(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            Globals.curScreen.PagePrevPress();
        }
    }

    public void OnEast(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            Globals.curScreen.EastPress();
        }
    }

    public void OnNorth(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            Globals.curScreen.NorthPress();
        }
    }

    /// <summary>
    /// The Ctrl handlers each pass one fixed Key value to the same CtrlPress method and, unlike the
    /// plain button handlers, check curScreen for null first.
    /// </summary>
    public void OnCtrlC(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            if (Globals.curScreen != null) Globals.curScreen.CtrlPress(Key.C);
        }
    }

    public void OnCtrlV(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            if (Globals.curScreen != null) Globals.curScreen.CtrlPress(Key.V);
        }
    }

    public void OnCtrlX(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            if (Globals.curScreen != null) Globals.curScreen.CtrlPress(Key.X);
        }
    }

    public void OnCtrlA(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            if (Globals.curScreen != null) Globals.curScreen.CtrlPress(Key.A);
        }
    }

    public void OnCtrlEnter(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            if (Globals.curScreen != null) Globals.curScreen.CtrlPress(Key.Enter);
        }
    }

    public void OnCtrlHome(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            if (Globals.curScreen != null) Globals.curScreen.CtrlPress(Key.Home);
        }
    }

    public void OnCtrlEnd(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            if (Globals.curScreen != null) Globals.curScreen.CtrlPress(Key.End);
        }
    }

    public void OnCtrlInsert(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            if (Globals.curScreen != null) Globals.curScreen.CtrlPress(Key.Insert);
        }
    }

    public void OnCtrlDelete(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            if (Globals.curScreen != null) Globals.curScreen.CtrlPress(Key.Delete);
        }
    }

    public void OnCtrlPageUp(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            if (Globals.curScreen != null) Globals.curScreen.CtrlPress(Key.PageUp);
        }
    }

    public void OnCtrlPageDown(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            if (Globals.curScreen != null) Globals.curScreen.CtrlPress(Key.PageDown);
        }
    }

    public void OnCtrlZ(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            if (Globals.curScreen != null) Globals.curScreen.CtrlPress(Key.Z);
        }
    }

    public void OnCtrlY(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            if (Globals.curScreen != null) Globals.curScreen.CtrlPress(Key.Y);
        }
    }

    public void OnClick(InputAction.CallbackContext context)
    {
        // The position comes from the current mouse, not from the action value, so the click lands
        // wherever the pointer is when the callback runs.
        v = Mouse.current.position.ReadValue();
        // Divides pixels by the screen's cell size without rounding: with a cell width of 16, x =
        // 200 gives 12.5. Input System positions start at the bottom-left, so vt.y counts cells
        // upward from the bottom edge.
        vt = new Vector2(v.x / (float)Globals.CHAR_WIDTH_SCREEN, v.y / (float)Globals.CHAR_HEIGHT_SCREEN);
        if (context.phase == InputActionPhase.Performed)
        {
            if (Globals.curScreen != null) Globals.curScreen.Click(vt.x, vt.y);
        }
        // Canceled marks the button's release, which goes to MouseUp at the pointer's position at
        // that moment.
        if (context.phase == InputActionPhase.Canceled)
        {
            if (Globals.curScreen != null) Globals.curScreen.MouseUp(vt.x, vt.y);
        }

        //Sprite Editor
        if (context.phase == InputActionPhase.Performed)
        {
            // sprtEditor3D gets the same cell coordinates after the current screen has handled the
            // click.
            if (Globals.curScreenID == 18 || Globals.curScreenID == 20)
            {
                Globals.sprtEditor3D.MouseClick(vt.x, vt.y);
            }
        }
    }

    public void OnMouseClickRight(InputAction.CallbackContext context)
    {
        v = Mouse.current.position.ReadValue();
        vt = new Vector2(v.x / (float)Globals.CHAR_WIDTH_SCREEN, v.y / (float)Globals.CHAR_HEIGHT_SCREEN);
        if (context.phase == InputActionPhase.Performed)
        {
            // The third argument tells the screen whether this is the press (true) or the release
            // (false) of the right button.
            if (Globals.curScreen != null) Globals.curScreen.ClickRight(vt.x, vt.y, true);
        }
        if (context.phase == InputActionPhase.Canceled)
        {
            if (Globals.curScreen != null) Globals.curScreen.ClickRight(vt.x, vt.y, false);
        }
    }

    public void OnMouseMove(InputAction.CallbackContext context)
    {
        // The pointer position comes from the action's own value here, then is scaled into cells
        // exactly as in the click handlers.
        v = context.ReadValue<Vector2>();
        vt = new Vector2(v.x / (float)Globals.CHAR_WIDTH_SCREEN, v.y / (float)Globals.CHAR_HEIGHT_SCREEN);
        if (context.phase == InputActionPhase.Performed)
        {
            if (Globals.curScreen != null) Globals.curScreen.MouseMove(vt.x, vt.y);
        }
    }

    /// <summary>
    /// Fires on any key action, passes it to the current screen, then checks which particular keys
    /// are held to run shortcuts.
    /// </summary>
    public void OnKeyDown(InputAction.CallbackContext context)
    {
        if (Time.realtimeSinceStartup < clickEmbargoTime)
        {
            return;
        }

        if (context.phase == InputActionPhase.Performed)
        {
            if (Globals.curScreen != null) Globals.curScreen.KeyPress();
        }

        //Sprite Editor
        if (context.phase == InputActionPhase.Performed)
        {
            if (Globals.curScreenID == 18 || Globals.curScreenID == 20)
            {
                // Polling isPressed means every shortcut key held down at that moment fires, so
                // two held keys run two actions, and a key still held runs again when another key
                // triggers this handler.
                if (Keyboard.current[Key.Tab].isPressed)
                {
                    Globals.sprtEditor3D.ToggleRotated();
                }
                if (Keyboard.current[Key.Enter].isPressed)
                {
                    Globals.sprtEditor3D.ToggleShadedEluminated();
                }

                if (Keyboard.current[Key.Home].isPressed)
                {
                    Globals.sprtEditor3D.ColorNext();
                }
                if (Keyboard.current[Key.End].isPressed)
                {
                    Globals.sprtEditor3D.ColorPrev();
                }
                if (Keyboard.current[Key.Backspace].isPressed)
                {
                    Globals.sprtEditor3D.Colorize();
                }
                if (Keyboard.current[Key.Insert].isPressed)
                {
                    Globals.sprtEditor3D.ToggleEluminated();
                }
                if (Keyboard.current[Key.Delete].isPressed)
                {
                    Globals.sprtEditor3D.ToggleCursor();
                }
                if (Keyboard.current[Key.RightCtrl].isPressed)
                {
                    Globals.sprtEditor3D.PrintCurrentID();
                }
                if (Keyboard.current[Key.F2].isPressed)
                {
                    // Saves under a fixed relative file name, so each save replaces the previous
                    // one.
                    Globals.sprtEditor3D.SaveToFile("sprt3d.txt");
                }


                if (Keyboard.current[Key.F5].isPressed)
                {
                    Globals.sprtEditor3D.RandomDeform();
                }
                if (Keyboard.current[Key.PageUp].isPressed)
                {
                    Globals.sprtEditor3D.MakeHigher();
                }
                if (Keyboard.current[Key.PageDown].isPressed)
                {
                    Globals.sprtEditor3D.MakeLower();
                }
            }

            // This and the following shortcuts sit outside the screen 18/20 test and work on every
            // screen, with no check on curScreen.
            if (Keyboard.current[Key.G].isPressed)
            {
                // Cycles the scheme through 0 to 7: the increment from 7 gives 8, which fails the
                // bound and is set back to 0.
                if (++Globals.curColorScheme > 7) Globals.curColorScheme = 0;
            }

            // Each numpad key stores its glow amount before ResetPools runs, so the pools are
            // reset after the new value is in place.
            if (Keyboard.current[Key.Numpad1].isPressed)
            {
                Globals.fontGlowAmount = 1;
                Globals.chrRender.ResetPools();
            }
            if (Keyboard.current[Key.Numpad2].isPressed)
            {
                Globals.fontGlowAmount = 2;
                Globals.chrRender.ResetPools();
            }
            if (Keyboard.current[Key.Numpad3].isPressed)
            {
                Globals.fontGlowAmount = 3;
                Globals.chrRender.ResetPools();
            }
            // Captures at the current window size in pixels, read at the moment of the key press.
            if (Keyboard.current[Key.F12].isPressed)
            {
                OffscreenRendererSRGB.Capture("screen", Screen.width, Screen.height);
            }
        }
    }
}
