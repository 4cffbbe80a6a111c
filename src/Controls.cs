/*
 * Builds one input action map in code and routes every action in it to a single handler object.
 * The constructor creates all actions up front: arrow keys and d-pad, left stick, pad buttons,
 * Ctrl+key combinations, mouse buttons and position, and any key. ActionMapActions is a thin view
 * over this object that exposes each action and, through SetCallbacks, hooks an IActionMapActions
 * implementation to the started, performed and canceled events of every action. The callback
 * target is stored on the Controls object, so every copy of the view sees the same one. Callbacks
 * fire only while the map is enabled, so a caller creates the object, sets the callbacks, then
 * calls Enable.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The class the Input System generates from the game's .inputactions asset: one action map "ActionMap" whose
/// actions ControlsInput handles through IActionMapActions. Built in code instead of from the asset's JSON.
/// Keyboard keys that the screens read themselves from Keyboard.current (WASD, Enter, Space, Escape, PageUp/PageDown,
/// Q/E, hotkeys) reach them through KeyDown only; Fire, Esc, PageNext/PagePrev, East, North and GamePadMenu are pad
/// buttons (A, B, LB/RB, X, Y, Menu), so one key press is not handled twice.
/// </summary>
public class Controls : IDisposable
{
    /// <summary>
    /// The map owns every action below; each readonly field is filled once in the constructor and
    /// keeps that action for the object's lifetime.
    /// </summary>
    private readonly InputActionMap m_ActionMap;
    /// <summary>
    /// The handler currently hooked, or null; SetCallbacks needs it to unhook the previous handler
    /// before it hooks a new one.
    /// </summary>
    private IActionMapActions m_ActionMapActionsCallbackInterface;
    private readonly InputAction m_ActionMap_Move;
    private readonly InputAction m_ActionMap_MoveStick;
    private readonly InputAction m_ActionMap_Fire;
    private readonly InputAction m_ActionMap_GamePadMenu;
    private readonly InputAction m_ActionMap_Esc;
    private readonly InputAction m_ActionMap_PageNext;
    private readonly InputAction m_ActionMap_PagePrev;
    private readonly InputAction m_ActionMap_East;
    private readonly InputAction m_ActionMap_North;
    private readonly InputAction m_ActionMap_CtrlC;
    private readonly InputAction m_ActionMap_CtrlV;
    private readonly InputAction m_ActionMap_CtrlX;
    private readonly InputAction m_ActionMap_CtrlA;
    private readonly InputAction m_ActionMap_CtrlEnter;
    private readonly InputAction m_ActionMap_CtrlHome;
    private readonly InputAction m_ActionMap_CtrlEnd;
    private readonly InputAction m_ActionMap_CtrlInsert;
    private readonly InputAction m_ActionMap_CtrlDelete;
    private readonly InputAction m_ActionMap_CtrlPageUp;
    private readonly InputAction m_ActionMap_CtrlPageDown;
    private readonly InputAction m_ActionMap_CtrlZ;
    private readonly InputAction m_ActionMap_CtrlY;
    private readonly InputAction m_ActionMap_Click;
    private readonly InputAction m_ActionMap_MouseClickRight;
    private readonly InputAction m_ActionMap_MouseMove;
    private readonly InputAction m_ActionMap_KeyDown;

    public Controls()
    {
        m_ActionMap = new InputActionMap("ActionMap");

        // Arrow keys and the d-pad; WASD is read by the screens' KeyPress.
        m_ActionMap_Move = m_ActionMap.AddAction("Move", InputActionType.Value);
        // The four arrow keys combine into one vector, so holding up and right together gives a
        // single diagonal value instead of two separate events.
        m_ActionMap_Move.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/upArrow")
            .With("Down", "<Keyboard>/downArrow")
            .With("Left", "<Keyboard>/leftArrow")
            .With("Right", "<Keyboard>/rightArrow");
        // The d-pad is a second binding on the same action, so OnMove receives values from either
        // the keyboard or the pad without needing to know which.
        m_ActionMap_Move.AddBinding("<Gamepad>/dpad");

        // The stick gets its own action rather than a binding on Move, so its analog values reach
        // OnMoveStick, separate from the digital d-pad.
        m_ActionMap_MoveStick = m_ActionMap.AddAction("MoveStick", InputActionType.Value, "<Gamepad>/leftStick");
        m_ActionMap_Fire = m_ActionMap.AddAction("Fire", InputActionType.Button, "<Gamepad>/buttonSouth");
        m_ActionMap_GamePadMenu = m_ActionMap.AddAction("GamePadMenu", InputActionType.Button, "<Gamepad>/start");
        m_ActionMap_Esc = m_ActionMap.AddAction("Esc", InputActionType.Button, "<Gamepad>/buttonEast");
        m_ActionMap_PageNext = m_ActionMap.AddAction("PageNext", InputActionType.Button, "<Gamepad>/leftShoulder");
        m_ActionMap_PagePrev = m_ActionMap.AddAction("PagePrev", InputActionType.Button, "<Gamepad>/rightShoulder");
        m_ActionMap_East = m_ActionMap.AddAction("East", InputActionType.Button, "<Gamepad>/buttonWest");
        m_ActionMap_North = m_ActionMap.AddAction("North", InputActionType.Button, "<Gamepad>/buttonNorth");

        // Each call adds one Button action that needs Ctrl held with the named key; the name
        // passed here must also appear in Handler's switch.
        m_ActionMap_CtrlC = AddCtrl("CtrlC", "c");
        m_ActionMap_CtrlV = AddCtrl("CtrlV", "v");
        m_ActionMap_CtrlX = AddCtrl("CtrlX", "x");
        m_ActionMap_CtrlA = AddCtrl("CtrlA", "a");
        m_ActionMap_CtrlEnter = AddCtrl("CtrlEnter", "enter");
        m_ActionMap_CtrlHome = AddCtrl("CtrlHome", "home");
        m_ActionMap_CtrlEnd = AddCtrl("CtrlEnd", "end");
        m_ActionMap_CtrlInsert = AddCtrl("CtrlInsert", "insert");
        m_ActionMap_CtrlDelete = AddCtrl("CtrlDelete", "delete");
        m_ActionMap_CtrlPageUp = AddCtrl("CtrlPageUp", "pageUp");
        m_ActionMap_CtrlPageDown = AddCtrl("CtrlPageDown", "pageDown");
        m_ActionMap_CtrlZ = AddCtrl("CtrlZ", "z");
        m_ActionMap_CtrlY = AddCtrl("CtrlY", "y");

        m_ActionMap_Click = m_ActionMap.AddAction("Click", InputActionType.Button, "<Mouse>/leftButton");
        m_ActionMap_MouseClickRight = m_ActionMap.AddAction("MouseClickRight", InputActionType.Button, "<Mouse>/rightButton");
        // As a PassThrough action, every change of the pointer position reaches OnMouseMove as
        // performed, with no started or canceled phases around it.
        m_ActionMap_MouseMove = m_ActionMap.AddAction("MouseMove", InputActionType.PassThrough, "<Mouse>/position");
        // Any keyboard key fires this action, including keys that also trigger Move or a Ctrl
        // action, so the handler for those keys can run alongside OnKeyDown.
        m_ActionMap_KeyDown = m_ActionMap.AddAction("KeyDown", InputActionType.Button, "<Keyboard>/anyKey");
    }

    /// <summary>
    /// Adds a Button action with a OneModifier composite that triggers only while a Ctrl key is
    /// held and the key is pressed. The key string is a keyboard control name appended to the path:
    /// for example, "pageUp" becomes "&lt;Keyboard&gt;/pageUp".
    /// </summary>
    private InputAction AddCtrl(string name, string key)
    {
        InputAction action = m_ActionMap.AddAction(name, InputActionType.Button);
        action.AddCompositeBinding("OneModifier")
            .With("Modifier", "<Keyboard>/ctrl")
            .With("Binding", "<Keyboard>/" + key);
        return action;
    }

    /// <summary>
    /// Disposing only disables the map, the same as Disable; the actions and any hooked callbacks
    /// stay attached to it.
    /// </summary>
    public void Dispose()
    {
        m_ActionMap.Disable();
    }

    public void Enable()
    {
        m_ActionMap.Enable();
    }

    public void Disable()
    {
        m_ActionMap.Disable();
    }

    /// <summary>
    /// The struct holds nothing but a reference to its Controls object, so copying it is cheap and
    /// every copy reads and writes the same actions and callback state.
    /// </summary>
    public struct ActionMapActions
    {
        private Controls m_Wrapper;
        public ActionMapActions(Controls wrapper) { m_Wrapper = wrapper; }
        public InputAction Move => m_Wrapper.m_ActionMap_Move;
        public InputAction MoveStick => m_Wrapper.m_ActionMap_MoveStick;
        public InputAction Fire => m_Wrapper.m_ActionMap_Fire;
        public InputAction GamePadMenu => m_Wrapper.m_ActionMap_GamePadMenu;
        public InputAction Esc => m_Wrapper.m_ActionMap_Esc;
        public InputAction PageNext => m_Wrapper.m_ActionMap_PageNext;
        public InputAction PagePrev => m_Wrapper.m_ActionMap_PagePrev;
        public InputAction East => m_Wrapper.m_ActionMap_East;
        public InputAction North => m_Wrapper.m_ActionMap_North;
        public InputAction CtrlC => m_Wrapper.m_ActionMap_CtrlC;
        public InputAction CtrlV => m_Wrapper.m_ActionMap_CtrlV;
        public InputAction CtrlX => m_Wrapper.m_ActionMap_CtrlX;
        public InputAction CtrlA => m_Wrapper.m_ActionMap_CtrlA;
        public InputAction CtrlEnter => m_Wrapper.m_ActionMap_CtrlEnter;
        public InputAction CtrlHome => m_Wrapper.m_ActionMap_CtrlHome;
        public InputAction CtrlEnd => m_Wrapper.m_ActionMap_CtrlEnd;
        public InputAction CtrlInsert => m_Wrapper.m_ActionMap_CtrlInsert;
        public InputAction CtrlDelete => m_Wrapper.m_ActionMap_CtrlDelete;
        public InputAction CtrlPageUp => m_Wrapper.m_ActionMap_CtrlPageUp;
        public InputAction CtrlPageDown => m_Wrapper.m_ActionMap_CtrlPageDown;
        public InputAction CtrlZ => m_Wrapper.m_ActionMap_CtrlZ;
        public InputAction CtrlY => m_Wrapper.m_ActionMap_CtrlY;
        public InputAction Click => m_Wrapper.m_ActionMap_Click;
        public InputAction MouseClickRight => m_Wrapper.m_ActionMap_MouseClickRight;
        public InputAction MouseMove => m_Wrapper.m_ActionMap_MouseMove;
        public InputAction KeyDown => m_Wrapper.m_ActionMap_KeyDown;
        public InputActionMap Get() { return m_Wrapper.m_ActionMap; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        /// <summary>
        /// Lets the view be passed wherever an InputActionMap is expected, returning the same map
        /// Get returns.
        /// </summary>
        public static implicit operator InputActionMap(ActionMapActions set) { return set.Get(); }

        /// <summary>
        /// Unhooks the old handler before hooking the new one, so calling it twice with the same
        /// instance leaves each event with exactly one subscription. Passing null removes every
        /// callback and leaves none hooked.
        /// </summary>
        public void SetCallbacks(IActionMapActions instance)
        {
            IActionMapActions old = m_Wrapper.m_ActionMapActionsCallbackInterface;
            if (old != null)
            {
                // Iterating the map visits each action once; the old instance is passed so that
                // Unhook can rebuild the exact delegates Hook added.
                foreach (InputAction action in Get()) Unhook(action, old);
            }
            m_Wrapper.m_ActionMapActionsCallbackInterface = instance;
            if (instance != null)
            {
                foreach (InputAction action in Get()) Hook(action, instance);
            }
        }

        /// <summary>
        /// Chooses the interface method for an action by its name. Any name not listed, which here
        /// is only "KeyDown", falls to the default and goes to OnKeyDown, so an action renamed in
        /// the constructor without a matching change here would silently reach OnKeyDown.
        /// </summary>
        private static Action<InputAction.CallbackContext> Handler(InputAction action, IActionMapActions instance)
        {
            switch (action.name)
            {
                case "Move": return instance.OnMove;
                case "MoveStick": return instance.OnMoveStick;
                case "Fire": return instance.OnFire;
                case "GamePadMenu": return instance.OnGamePadMenu;
                case "Esc": return instance.OnEsc;
                case "PageNext": return instance.OnPageNext;
                case "PagePrev": return instance.OnPagePrev;
                case "East": return instance.OnEast;
                case "North": return instance.OnNorth;
                case "CtrlC": return instance.OnCtrlC;
                case "CtrlV": return instance.OnCtrlV;
                case "CtrlX": return instance.OnCtrlX;
                case "CtrlA": return instance.OnCtrlA;
                case "CtrlEnter": return instance.OnCtrlEnter;
                case "CtrlHome": return instance.OnCtrlHome;
                case "CtrlEnd": return instance.OnCtrlEnd;
                case "CtrlInsert": return instance.OnCtrlInsert;
                case "CtrlDelete": return instance.OnCtrlDelete;
                case "CtrlPageUp": return instance.OnCtrlPageUp;
                case "CtrlPageDown": return instance.OnCtrlPageDown;
                case "CtrlZ": return instance.OnCtrlZ;
                case "CtrlY": return instance.OnCtrlY;
                case "Click": return instance.OnClick;
                case "MouseClickRight": return instance.OnMouseClickRight;
                case "MouseMove": return instance.OnMouseMove;
                default: return instance.OnKeyDown;
            }
        }

        /// <summary>
        /// The same delegate is attached to all three phases, so each handler must check
        /// context.phase or the context's started, performed and canceled flags to tell a press
        /// from a release. For example, pressing the pad's south button calls OnFire with started
        /// and then performed, and releasing it calls OnFire again with canceled.
        /// </summary>
        private static void Hook(InputAction action, IActionMapActions instance)
        {
            Action<InputAction.CallbackContext> h = Handler(action, instance);
            action.started += h;
            action.performed += h;
            action.canceled += h;
        }

        /// <summary>
        /// Handler returns a new delegate each time, but delegates for the same method on the same
        /// target compare equal, so -= removes the ones Hook added.
        /// </summary>
        private static void Unhook(InputAction action, IActionMapActions instance)
        {
            Action<InputAction.CallbackContext> h = Handler(action, instance);
            action.started -= h;
            action.performed -= h;
            action.canceled -= h;
        }
    }

    /// <summary>
    /// Builds a new view on each access; that is cheap, and every view shares this object's map and
    /// callback field.
    /// </summary>
    public ActionMapActions ActionMap => new ActionMapActions(this);

    /// <summary>
    /// One method per action. Each method is called for every phase of its action, and implementers
    /// must provide all of them, even for actions they ignore.
    /// </summary>
    public interface IActionMapActions
    {
        void OnMove(InputAction.CallbackContext context);
        void OnMoveStick(InputAction.CallbackContext context);
        void OnFire(InputAction.CallbackContext context);
        void OnGamePadMenu(InputAction.CallbackContext context);
        void OnEsc(InputAction.CallbackContext context);
        void OnPageNext(InputAction.CallbackContext context);
        void OnPagePrev(InputAction.CallbackContext context);
        void OnEast(InputAction.CallbackContext context);
        void OnNorth(InputAction.CallbackContext context);
        void OnCtrlC(InputAction.CallbackContext context);
        void OnCtrlV(InputAction.CallbackContext context);
        void OnCtrlX(InputAction.CallbackContext context);
        void OnCtrlA(InputAction.CallbackContext context);
        void OnCtrlEnter(InputAction.CallbackContext context);
        void OnCtrlHome(InputAction.CallbackContext context);
        void OnCtrlEnd(InputAction.CallbackContext context);
        void OnCtrlInsert(InputAction.CallbackContext context);
        void OnCtrlDelete(InputAction.CallbackContext context);
        void OnCtrlPageUp(InputAction.CallbackContext context);
        void OnCtrlPageDown(InputAction.CallbackContext context);
        void OnCtrlZ(InputAction.CallbackContext context);
        void OnCtrlY(InputAction.CallbackContext context);
        void OnClick(InputAction.CallbackContext context);
        void OnMouseClickRight(InputAction.CallbackContext context);
        void OnMouseMove(InputAction.CallbackContext context);
        void OnKeyDown(InputAction.CallbackContext context);
    }
}
