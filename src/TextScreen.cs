/*
 * Base class for a text-mode screen. It registers itself in Globals.screens under its ID and owns
 * the sprites, labels, frames and buttons it draws in layers. Each input event goes first to the
 * enabled buttons; then, unless a modal info window is open, it goes to a virtual *Screen hook
 * that subclasses override. A keyboard and gamepad cursor can step through enabled, selectable
 * buttons and press them. ChangeScreen calls OnLeave on the old screen and OnEnter on the new one,
 * and those calls subscribe and unsubscribe text input and show or hide the game-object sprites.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Video;
using UnityEngine.Networking;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.XInput;
using UnityEngine.InputSystem.DualShock;


// экран с текстом и кнопками
public class TextScreen
{
    public int ID;
    public List<Sprite> sprites = new List<Sprite>();
    public List<Label> labels = new List<Label>();
    public List<Frame> frames = new List<Frame>();
    public List<Button> buttons = new List<Button>();
    public List<GameObjectSprite> gameObjectSprites = new List<GameObjectSprite>();

    /// <summary>
    /// Index into buttons of the button under the cursor; -1 means no button is selected.
    /// </summary>
    public int curButtonID = -1;

    public BackEffect backEffect;
    public EditLine modalEditLine;
    public bool modalEditLineActivated;
    public InfoWindow modalInfoWindow;
    public bool modalInfoWindowActivated;
    public bool hideButtonsInModal;

    public bool hasButtonsCursor;
    public Sprite leftCursorSprite;
    public Sprite rightCursorSprite;

    public bool doNotDrawHeroHP;

    public bool typeBombUsedFlag;
    public bool mouseOnTypeBombFlag;
    public List<Boss> bosses = new List<Boss>();
    public List<Hero> heroes = new List<Hero>();

    /// <summary>
    /// Frame time of the last OnEnter, used to ignore character input for a short time after the
    /// screen opens.
    /// </summary>
    public float embargoTime;

    public FlyCaption flyCaption;
    public Fire fire;
    public FireJet fireJet;
 
    public BattleController battleController;    
    public BattleProg battleProg;

    public FlyToResesManager flyToResesManager;

    /// <summary>
    /// Stored so that the same delegate instance can later be removed from
    /// Keyboard.current.onTextInput.
    /// </summary>
    private Action<char> textInputHandler;
    
    /// <summary>
    /// Registers this instance in Globals.screens under sid, replacing any earlier screen with that
    /// ID.
    /// </summary>
    public TextScreen(int sid)
    {
        ID = sid;
        Globals.screens[ID] = this;
        leftCursorSprite = new Sprite( Globals.cSprites.cs["LeftCursor2"], 0f, 0f, -3.5f, true );
        rightCursorSprite = new Sprite( Globals.cSprites.cs["RightCursor2"], 0f, 0f, -3.5f, true );
        flyToResesManager = new FlyToResesManager( 8 );
    }

    /// <summary>
    /// Does nothing when btn is not in this screen's buttons list.
    /// </summary>
    public void SetCursorToButton(Button btn) 
    {
        int id = buttons.IndexOf(btn);
        if (id < 0) return;

        curButtonID = id;
        SetCursorSpritesPos();
    }
    public void EnableCursor(float z = -5f) 
    { 
        hasButtonsCursor = true;
        leftCursorSprite.z = z;
        rightCursorSprite.z = z;
        SetCursorSpritesPos(); 
    }
    public void DisableCursor() 
    { 
        hasButtonsCursor = false;        
    }

    /// <summary>
    /// The left cursor sits its own width in columns to the left of the button, the right cursor
    /// sits just past the button's right edge, and both are centred on the button's rows. The
    /// offsets subtract crX and crY from the button position.
    /// </summary>
    public void SetCursorSpritesPos() 
    {
        if (curButtonID < 0) return;
        Button b = buttons[curButtonID];
        float buttonX = b.x - b.crX;
        float buttonY = b.y - b.crY;

        leftCursorSprite.x = b.left + buttonX - leftCursorSprite.cs.cols; // левый курсор рисуем левее кнопки на в X колонок       
        leftCursorSprite.y = b.top + buttonY - (b.rows - leftCursorSprite.cs.rows) / 2; // центрируем его по вертикали

        rightCursorSprite.x = b.left + b.cols + buttonX; // правый курсор рисуем правее кнопки
        rightCursorSprite.y = b.top + buttonY - (b.rows - leftCursorSprite.cs.rows) / 2; // центрируем его по вертикали
    }

    /// <summary>
    /// Keeps the current selection if it is still enabled and selectable; otherwise selects the
    /// first such button, or -1 if there is none.
    /// </summary>
    public void AutoSelectCursorButton() // выбираем первую доступную кнопку
    {
        if (curButtonID >= 0 && curButtonID < buttons.Count && buttons[curButtonID].enabled && buttons[curButtonID].selectable) return; // кнопка уже выбрана и доступна

        curButtonID = -1;
        for (int i = 0; i < buttons.Count; i++) 
        if (buttons[i].enabled && buttons[i].selectable)
        {
            curButtonID = i;
            break;
        }
        SetCursorSpritesPos();
    }
    /// <summary>
    /// Steps forward with wrap-around and checks each button at most once. Example: with three
    /// buttons, the cursor on 2 and button 0 disabled, it moves to 1. If nothing else qualifies,
    /// the cursor ends back on the current button or stays where it was.
    /// </summary>
    public void NextButtonCursor() 
    {         
        if (curButtonID < 0) { AutoSelectCursorButton(); return; }
        // ищем следующую кнопку
        int i = curButtonID;
        for (int k = 0; k < buttons.Count; k++)         
        {
            i++; if (i >= buttons.Count) i = 0;
            if (buttons[i].enabled && buttons[i].selectable) 
            {                
                curButtonID = i; 
                break; 
            }                        
        }
        SetCursorSpritesPos();      
        Globals.sounds.Play("counter",false);
    }
    /// <summary>
    /// Mirror of NextButtonCursor, stepping backward and wrapping from 0 to the last button.
    /// </summary>
    public void PrevButtonCursor() 
    { 
        if (curButtonID < 0) { AutoSelectCursorButton(); return; }
        // ищем предыдущую кнопку
        int i = curButtonID;
        for (int k = 0; k < buttons.Count; k++)
        {
            i--; if (i < 0) i = buttons.Count - 1;
            if (buttons[i].enabled && buttons[i].selectable) 
            {
                curButtonID = i; 
                break; 
            }            
        }
        SetCursorSpritesPos();
        Globals.sounds.Play("counter",false);
    }
    public void PushCursorButton() 
    { 
        if (curButtonID < 0) return;
        Button b = buttons[curButtonID];
        if (!b.enabled) return;   
        b.callback(b);
        Globals.sounds.Play("beep4",false);        
    }

    /// <summary>
    /// Closes any window already open first, so the old window's buttons are restored before
    /// modalInfoWindow is replaced. Each other button's enabled state is saved in wasEnabled before
    /// it is disabled.
    /// </summary>
    public void ShowModalInfoWindow(InfoWindow infoWin, bool hideScreenButtons = false) 
    {
        if (modalInfoWindowActivated) HideModalInfoWindow();
        modalInfoWindow = infoWin;
        modalInfoWindowActivated = true;
        hideButtonsInModal = hideScreenButtons;
        if (hideButtonsInModal)
        for(int i=0;i<buttons.Count;i++)
        if (buttons[i] != modalInfoWindow.okButton && buttons[i] != modalInfoWindow.cancelButton)
        {
            buttons[i].wasEnabled = buttons[i].enabled;
            buttons[i].enabled = false;
        }
    }
    /// <summary>
    /// Restores the enabled states saved by ShowModalInfoWindow, leaving the window's own OK and
    /// Cancel buttons untouched.
    /// </summary>
    public void HideModalInfoWindow()
    {
        if (!modalInfoWindowActivated) return;
        modalInfoWindowActivated = false;
        if (hideButtonsInModal)
        for (int i = 0; i < buttons.Count; i++)
        if (buttons[i] != modalInfoWindow.okButton && buttons[i] != modalInfoWindow.cancelButton)
        {
            buttons[i].enabled = buttons[i].wasEnabled;
        }
    }
    public void Lightmap(float t, float dt) 
    { 
        LightmapScreen(t, dt);
    }
    /// <summary>
    /// Passes the global frame start time and delta to the effect instead of its own t and dt
    /// arguments.
    /// </summary>
    public void DrawBackEffect(float t, float dt)
    {
        if (backEffect != null) backEffect.Update(Globals.frameStartTime, Globals.frameStartDeltaTime);
    }
    public void DrawSprites(float t, float dt)
    {
        for (int i = 0; i < sprites.Count; i++)
        if (sprites[i].enabled) sprites[i].Draw(t);
    }
    public void DrawFrames(float t, float dt)
    {
        for (int i = 0; i < frames.Count; i++)
        if (frames[i].enabled) frames[i].Draw(t);
    }
    public void DrawLabels(float t, float dt)
    {
        for (int i = 0; i < labels.Count; i++)
            if (labels[i].enabled) labels[i].Draw(t);
    }
    /// <summary>
    /// The cursor sprites are drawn only for the selected button, and each side only if that
    /// button's select flag for that side is set.
    /// </summary>
    public void DrawButtons(float t, float dt)
    {
        for (int i = 0; i < buttons.Count; i++)
        if (buttons[i].enabled) buttons[i].Draw(t);
        if (hasButtonsCursor)
        if (curButtonID >= 0)
        {
            if (buttons[curButtonID].selectLeftFlag) leftCursorSprite.Draw(t);
            if (buttons[curButtonID].selectRightFlag) rightCursorSprite.Draw(t);
        }
    }
    /// <summary>
    /// The edit line is drawn before the screen and the info window after it. The fly-to manager
    /// and the type-bomb effect each follow a RenderNextLayer call.
    /// </summary>
    public void Draw(float t, float dt)
    {
        if (modalEditLineActivated) modalEditLine.Draw(t, dt);
        Globals.UpdateZCUT(dt);
        DrawScreen(t, dt);
        if (modalInfoWindowActivated) modalInfoWindow.Draw(t);

        Globals.RenderNextLayer(true);
        
        flyToResesManager.Draw( t, dt );
        Globals.RenderNextLayer(true);

        if (battleController != null) battleController.DrawTypeBombEffect(t, dt);
    }
    /// <summary>
    /// Buttons receive the click even while a modal window is open, which lets that window's OK and
    /// Cancel react; the screen hook and the type bomb are skipped in that case.
    /// </summary>
    public void Click(float x, float y)
    {
        for (int i = 0; i < buttons.Count; i++)
        if (buttons[i].enabled) buttons[i].CheckOnClick(x, y);
        if (modalInfoWindowActivated) return;        
        // Type-bomb hit box: x from typeBombLeft-4 to typeBombLeft+13 and y within ±2.5 of
        // typeBombTop. The click counts only on turnMode 0, while the bomb is activated and not
        // yet used.
        if (battleController != null && !typeBombUsedFlag && battleController.turnMode == 0 && Globals.typeBombActivated && x >= Globals.typeBombLeft - 4 && y <= Globals.typeBombTop + 2.5f
            && x <= Globals.typeBombLeft + 13 && y >= Globals.typeBombTop - 2.5f)
        {
            battleController.OpenTypeBomb();
        }

        ClickScreen(x,y);
    }
    public void MouseUp(float x, float y) 
    { 
        if (modalInfoWindowActivated) return;
        MouseUpScreen(x,y);
    }
    public void ClickRight(float x, float y, bool down) 
    { 
        if (modalInfoWindowActivated) return;
        ClickRightScreen(x, y, down);
    }
    /// <summary>
    /// Recomputes mouseOnTypeBombFlag over the same hit box as Click, then forwards the move to the
    /// screen hook.
    /// </summary>
    public void MouseMove(float x, float y)
    {
        if (modalInfoWindowActivated) return;
        if (battleController != null && battleController.turnMode == 0) // если бой и это наш ход
        {
            if (typeBombUsedFlag) mouseOnTypeBombFlag = false;
            else
            {
                mouseOnTypeBombFlag = false;
                if (x >= Globals.typeBombLeft - 4 && y <= Globals.typeBombTop + 2.5f && x <= Globals.typeBombLeft + 13 && y >= Globals.typeBombTop - 2.5f)
                    mouseOnTypeBombFlag = true;
            }
        }
        MouseMoveScreen(x, y);
    }
    /// <summary>
    /// An open edit line takes all key presses. With the cursor enabled, W/A step backward and S/D
    /// step forward through ArrowPress, and Enter or Space presses the selected button.
    /// </summary>
    public void KeyPress()
    {
        if (modalEditLineActivated) { modalEditLine.KeyPress(); return; }

        if (hasButtonsCursor && !modalInfoWindowActivated)
        {            
            if (Keyboard.current[Key.W].isPressed) this.ArrowPress(0);
            if (Keyboard.current[Key.A].isPressed) this.ArrowPress(2);
            if (Keyboard.current[Key.S].isPressed) this.ArrowPress(1);
            if (Keyboard.current[Key.D].isPressed) this.ArrowPress(3);
            if (Keyboard.current[Key.Enter].isPressed || Keyboard.current[Key.Space].isPressed) 
            {
                this.PushCursorButton();
                return; // чтобы кнопки не среагировали второй раз
            }                 
        }
               
        for (int i = 0; i < buttons.Count; i++)
        if (buttons[i].enabled) buttons[i].CheckOnKeyPress();
        if (modalInfoWindowActivated) return;
        // Delete opens the type bomb under the same conditions as a click on it.
        if (battleController != null && !typeBombUsedFlag && battleController.turnMode == 0 && Globals.typeBombActivated && Keyboard.current[Key.Delete].isPressed)
        {
            battleController.OpenTypeBomb();
        }

        KeyPressScreen();
    }
    public void GPMenuPress()
    {
        for (int i = 0; i < buttons.Count; i++)
        if (buttons[i].enabled) buttons[i].CheckOnMenuPress();
        if (modalInfoWindowActivated) return;

        MenuPressScreen();
         
    }
    /// <summary>
    /// Presses the cursor button and then still runs the buttons' own fire checks.
    /// </summary>
    public void FirePress()
    {
        if (hasButtonsCursor && !modalInfoWindowActivated) PushCursorButton();
        for (int i = 0; i < buttons.Count; i++)
        if (buttons[i].enabled) buttons[i].CheckOnFirePress();
        if (modalInfoWindowActivated) return;
        FirePressScreen();        
    }

    /// <summary>
    /// Escape also opens the type bomb when it is available on the player's turn, before the
    /// screen's own escape handling.
    /// </summary>
    public void EscPress()
    {
        for (int i = 0; i < buttons.Count; i++)
        if (buttons[i].enabled) buttons[i].CheckOnEscPress();
        if (modalInfoWindowActivated) return;

        if (battleController != null && !typeBombUsedFlag && battleController.turnMode == 0 && Globals.typeBombActivated) // esc
        {
            battleController.OpenTypeBomb();
        }

        EscPressScreen();
    }

    public void PageNextPress()
    {
        for (int i = 0; i < buttons.Count; i++) 
        if (buttons[i].enabled) buttons[i].CheckOnNextPress();
        if (modalInfoWindowActivated) return;
        PageNextPressScreen();
    }
    public void PagePrevPress()
    {
        for (int i = 0; i < buttons.Count; i++) 
        if (buttons[i].enabled) buttons[i].CheckOnPrevPress();
        if (modalInfoWindowActivated) return;
        PagePrevPressScreen();
    }
    public void EastPress()
    {
        for (int i = 0; i < buttons.Count; i++) 
        if (buttons[i].enabled) buttons[i].CheckOnEastPress();
        if (modalInfoWindowActivated) return;
        EastPressScreen();
    }

    public void NorthPress()
    {
        for (int i = 0; i < buttons.Count; i++) 
        if (buttons[i].enabled) buttons[i].CheckOnNorthPress();
        if (modalInfoWindowActivated) return;
        NorthPressScreen();
    }

    /// <summary>
    /// Directions 0 and 2 move the cursor backward and 1 and 3 move it forward. The direction is
    /// then still passed to ArrowPressScreen unless a modal window is open.
    /// </summary>
    public void ArrowPress(int dir)
    {        
        if (modalEditLineActivated) { modalEditLine.ArrowPress(dir); return; }
        if (hasButtonsCursor && !modalInfoWindowActivated)
        {
            switch (dir) 
            {
                case 0: this.PrevButtonCursor(); break;
                case 2: this.PrevButtonCursor(); break;
                case 1: this.NextButtonCursor(); break; 
                case 3: this.NextButtonCursor(); break;
            }
        }
        if (modalInfoWindowActivated) return;
        ArrowPressScreen(dir);
    }
    public void ArrowStickPress(int dir) 
    {        
        if (modalInfoWindowActivated) return;
        ArrowStickPressScreen(dir);
    }

    public void CtrlPress(Key key) 
    {        
        if (modalEditLineActivated) { modalEditLine.CtrlPress(key); return; }
        if (modalInfoWindowActivated) return;
        CtrlPressScreen(key);
    }

    /// <summary>
    /// Input arriving within 0.1 s of OnEnter is dropped, measured against embargoTime.
    /// </summary>
    public void onCharacterInput(Char ch)
    {
        if (Globals.frameStartTime - this.embargoTime < 0.1f) return; // чтобы в глобальных кнопках не добавлялась буква при выходе со страницы - учитываем этот случай

        if (modalEditLineActivated) { modalEditLine.onCharacterInput(ch); return; }
        if (modalInfoWindowActivated) return;
        onCharacterInputScreen(ch);
    }

    /// <summary>
    /// Hides game-object sprites only temporarily, so that OnEnter can show again those marked
    /// wasEnabled.
    /// </summary>
    public void OnLeave(int toScreenID)
    {
        for (int i = 0; i < this.gameObjectSprites.Count; i++) gameObjectSprites[i].HideTemp();        
        if (textInputHandler != null) Keyboard.current.onTextInput -= textInputHandler;        
        OnLeaveScreen(toScreenID);
    }
    /// <summary>
    /// The handler is created once; removing it before adding it keeps a repeated OnEnter from
    /// subscribing it twice. The cursor is re-validated because buttons may have changed while the
    /// screen was away.
    /// </summary>
    public void OnEnter(int fromScreenID)
    {        
        for (int i = 0; i < this.gameObjectSprites.Count; i++) if (this.gameObjectSprites[i].wasEnabled) this.gameObjectSprites[i].Show(); 
        this.embargoTime = Globals.frameStartTime;
        if (textInputHandler == null) textInputHandler = (char character) => { this.onCharacterInput(character); };
        Keyboard.current.onTextInput -= textInputHandler;
        Keyboard.current.onTextInput += textInputHandler;
        if (hasButtonsCursor) AutoSelectCursorButton();
        OnEnterScreen(fromScreenID);        
    }
    /// <summary>
    /// Switches sprite localisation and then refreshes the buttons, labels and hook of every
    /// registered screen, not just this one.
    /// </summary>
    public void OnLNGChange()
    {
        Globals.cSprites.SwitchLocal(Globals.curLNG);
        foreach(int k in Globals.screens.Keys)
        {
            for (int j = 0; j < Globals.screens[k].buttons.Count; j++) Globals.screens[k].buttons[j].OnLNGChange();
            for (int j = 0; j < Globals.screens[k].labels.Count; j++) Globals.screens[k].labels[j].OnLNGChange();
            Globals.screens[k].OnLNGChangeScreen();
        }
    }
    public void OnLNGChangeScreenID(int sid)
    {
        for (int j = 0; j < Globals.screens[sid].buttons.Count; j++) Globals.screens[sid].buttons[j].OnLNGChange();
        for (int j = 0; j < Globals.screens[sid].labels.Count; j++) Globals.screens[sid].labels[j].OnLNGChange();
        Globals.screens[sid].OnLNGChangeScreen();
    }

    // обрабатываем действие на этом экране
    public virtual void LightmapScreen(float t, float dt) { }    
    public virtual void ClickScreen(float x, float y) { }
    public virtual void MouseUpScreen(float x, float y) { }
    public virtual void ClickRightScreen(float x, float y, bool down) { }
    public virtual void MouseMoveScreen(float x, float y) { }
    public virtual void KeyPressScreen() { }
    public virtual void FirePressScreen() { }
    public virtual void EscPressScreen() { }
    public virtual void MenuPressScreen() { }
    public virtual void PageNextPressScreen() { }
    public virtual void PagePrevPressScreen() { }
    public virtual void EastPressScreen() { }
    public virtual void NorthPressScreen() { }
    public virtual void CtrlPressScreen(Key key) { }
    public virtual void ArrowPressScreen(int dir) { }

    public virtual void ArrowStickPressScreen(int dir) { }
    public virtual void onCharacterInputScreen(Char ch) { }
    public virtual void OnLeaveScreen(int toScreenID) { }
    public virtual void OnEnterScreen(int fromScreenID) { }
    public virtual void OnLNGChangeScreen() { }


    /// <summary>
    /// Draw order is back effect, sprites, frames, labels and then buttons, with a RenderNextLayer
    /// call between each group.
    /// </summary>
    public virtual void DrawScreen(float t, float dt)
    {
        DrawBackEffect(t, dt);
        Globals.RenderNextLayer(true);
        DrawSprites(t,dt);
        Globals.RenderNextLayer(true);
        DrawFrames(t,dt);
        Globals.RenderNextLayer(true);
        DrawLabels(t,dt);
        Globals.RenderNextLayer(true);
        DrawButtons(t,dt);
    }
    
   
    public virtual void OnLocationComplete() { }
    public virtual void OnLocationFailed() { }

    /// <summary>
    /// A fromScreenID of 0 skips OnLeave. Globals.curScreen is set only after the new screen's
    /// OnEnter has run.
    /// </summary>
    public static void ChangeScreen(int fromScreenID, int toScreenID)
    {
        if (fromScreenID != 0) Globals.screens[fromScreenID].OnLeave(toScreenID);
        Globals.curScreenID = toScreenID;
        Globals.screens[toScreenID].OnEnter(fromScreenID);
        Globals.curScreen = Globals.screens[toScreenID];
    }
}
