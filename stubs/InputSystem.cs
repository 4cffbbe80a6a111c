// Stand-in for Unity's Input System (UnityEngine.InputSystem, .Controls): not Unity's code, written from its public
// API. There is no device backend: the host sets key, text, pointer and button states (SetKey, TypeText, SetPosition,
// SetButton) and calls InputSystem.Update() once per frame, which applies them in order, latches this frame's edges,
// delivers text through Keyboard.onTextInput and fires the callbacks of enabled InputActions.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None = 0,
        Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
        Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        OEM1, OEM2, OEM3, OEM4, OEM5,
        IMESelected,
        AltGr = RightAlt,
        LeftWindows = LeftMeta,
        RightWindows = RightMeta,
        LeftApple = LeftMeta,
        RightApple = RightMeta,
        LeftCommand = LeftMeta,
        RightCommand = RightMeta
    }

    public abstract class InputControl
    {
        internal abstract object ReadValueAsObject();
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
        internal override object ReadValueAsObject() { return ReadValue(); }
    }

    public abstract class InputDevice : InputControl
    {
        readonly Dictionary<string, InputControl> controls = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        internal T Add<T>(string controlName, T control) where T : InputControl
        {
            controls[controlName] = control;
            return control;
        }

        internal override object ReadValueAsObject() { return null; }

        // By control path name ("enter", "leftButton", ...), ignoring case.
        internal InputControl Find(string controlName)
        {
            return controls.TryGetValue(controlName, out var c) ? c : null;
        }
    }

    public class Keyboard : InputDevice
    {
        static Keyboard instance;

        /// <summary>
        /// This stub never returns null here, because the first read creates the one keyboard.
        /// Unity's Keyboard.current is null when no keyboard is connected.
        /// </summary>
        public static Keyboard current
        {
            get
            {
                if (instance == null) instance = new Keyboard();
                return instance;
            }
        }

        readonly KeyControl[] keys = new KeyControl[(int)Key.IMESelected + 1];
        readonly ButtonControl anyKey = new ButtonControl();
        readonly ButtonControl ctrl = new ButtonControl();
        readonly ButtonControl shift = new ButtonControl();
        readonly ButtonControl alt = new ButtonControl();

        Keyboard()
        {
            // Control names as in binding paths: "enter", "leftArrow", "a", "1" (Digit1), "numpad1", "f2", ...
            foreach (Key k in Enum.GetValues(typeof(Key)))
            {
                if (k == Key.None || keys[(int)k] != null) continue;
                string n = k.ToString();
                n = char.ToLowerInvariant(n[0]) + n.Substring(1);
                if (k >= Key.Digit1 && k <= Key.Digit0) n = n.Substring(5);
                keys[(int)k] = Add(n, new KeyControl());
            }
            Add("anyKey", anyKey);
            Add("ctrl", ctrl);
            Add("shift", shift);
            Add("alt", alt);
        }

        public KeyControl this[Key key]
        {
            get
            {
                int i = (int)key;
                if (i <= 0 || i >= keys.Length) throw new ArgumentOutOfRangeException(nameof(key));
                return keys[i];
            }
        }

        public event Action<char> onTextInput;

        // Host: queues a key going down or up; applied by the next InputSystem.Update().
        public void SetKey(Key key, bool down)
        {
            KeyControl control = this[key];
            InputSystem.Queue(() =>
            {
                control.SetState(down);
                bool any = false;
                foreach (var k in keys) if (k != null && k.isPressed) any = true;
                anyKey.SetState(any);
                ctrl.SetState(this[Key.LeftCtrl].isPressed || this[Key.RightCtrl].isPressed);
                shift.SetState(this[Key.LeftShift].isPressed || this[Key.RightShift].isPressed);
                alt.SetState(this[Key.LeftAlt].isPressed || this[Key.RightAlt].isPressed);
            });
        }

        // Host: queues typed characters; the next InputSystem.Update() delivers them through onTextInput.
        public void TypeText(string s)
        {
            foreach (char ch in s)
            {
                char c = ch;
                InputSystem.Queue(() => onTextInput?.Invoke(c));
            }
        }
    }

    public class Pointer : InputDevice
    {
        internal Pointer()
        {
            position = Add("position", new Vector2Control());
        }

        // In pixels, y = 0 at the bottom of the screen.
        public Vector2Control position { get; private set; }
    }

    public class Mouse : Pointer
    {
        static Mouse instance;

        /// <summary>
        /// This stub never returns null here, because the first read creates the one mouse. Unity's
        /// Mouse.current is null when no mouse is connected.
        /// </summary>
        public static Mouse current
        {
            get
            {
                if (instance == null) instance = new Mouse();
                return instance;
            }
        }

        /// <summary>
        /// Only position, leftButton and rightButton exist in this stub. Unity's Mouse also has
        /// middleButton, scroll, delta and more, so binding paths to those controls find nothing
        /// here and read as unactuated.
        /// </summary>
        Mouse()
        {
            leftButton = Add("leftButton", new ButtonControl());
            rightButton = Add("rightButton", new ButtonControl());
        }

        public ButtonControl leftButton { get; private set; }
        public ButtonControl rightButton { get; private set; }

        // Host: queues a pointer move in pixels, y = 0 at the bottom of the screen.
        public void SetPosition(Vector2 pixels)
        {
            InputSystem.Queue(() => position.value = pixels);
        }

        // Host: queues a button change (0 left, 1 right).
        public void SetButton(int button, bool down)
        {
            ButtonControl b = button == 0 ? leftButton : rightButton;
            InputSystem.Queue(() => b.SetState(down));
        }
    }

    public static class InputSystem
    {
        static readonly List<Action> queue = new List<Action>();
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();

        // Number of Update() calls so far; the edge flags compare against it.
        internal static int updateCount;

        internal static void Queue(Action change)
        {
            lock (queue) queue.Add(change);
        }

        // Applies the queued changes in order; after each one, every enabled action whose value changed fires.
        public static void Update()
        {
            // Nothing in this stub runs by itself: queued changes reach the controls only when the
            // host calls Update(). Unity, in its default update mode, processes input on its own
            // every frame.
            updateCount++;
            Action[] changes;
            lock (queue)
            {
                changes = queue.ToArray();
                queue.Clear();
            }
            foreach (var change in changes)
            {
                change();
                foreach (var action in enabledActions.ToArray())
                {
                    if (action.enabled) action.Evaluate();
                }
            }
        }

        // "<Keyboard>/enter", "<Mouse>/position", ...; null for devices that are not present (gamepads).
        internal static InputControl FindControl(string path)
        {
            int slash = path.IndexOf('/');
            if (slash < 0) return null;
            string device = path.Substring(0, slash).Trim('<', '>');
            string control = path.Substring(slash + 1);
            if (device == "Keyboard") return Keyboard.current.Find(control);
            if (device == "Mouse" || device == "Pointer") return Mouse.current.Find(control);
            return null;
        }
    }

    public enum InputActionType
    {
        Value = 0,
        Button = 1,
        PassThrough = 2
    }

    public enum InputActionPhase
    {
        Disabled = 0,
        Waiting = 1,
        Started = 2,
        Performed = 3,
        Canceled = 4
    }

    // A binding path, or a composite ("2DVector", "OneModifier") followed by its named parts.
    internal struct InputBinding
    {
        public string name;
        public string path;
        public bool isComposite;
        public bool isPartOfComposite;
    }

    public class InputAction
    {
        readonly List<InputBinding> bindings = new List<InputBinding>();
        InputActionPhase phase = InputActionPhase.Disabled;
        object lastValue;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name;
            this.type = type;
            if (!string.IsNullOrEmpty(binding)) bindings.Add(new InputBinding { path = binding });
        }

        public string name { get; private set; }
        public InputActionType type { get; private set; }
        public bool enabled { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        internal void AddBindingEntry(InputBinding b) { bindings.Add(b); }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            phase = InputActionPhase.Waiting;
            InputSystem.enabledActions.Add(this);
            // A button already held does not trigger; a value action takes its initial state on the next update.
            lastValue = type == InputActionType.Value ? DefaultValue() : ReadCurrent();
        }

        public void Disable()
        {
            if (!enabled) return;
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed)
            {
                phase = InputActionPhase.Canceled;
                Fire(canceled, DefaultValue());
            }
            enabled = false;
            phase = InputActionPhase.Disabled;
            InputSystem.enabledActions.Remove(this);
        }

        bool IsVector()
        {
            foreach (var b in bindings)
            {
                if (b.isComposite ? b.path == "2DVector" : (b.path.EndsWith("/position") || b.path.EndsWith("Stick") || b.path.EndsWith("/dpad")))
                    return true;
            }
            return false;
        }

        object DefaultValue() { return IsVector() ? (object)Vector2.zero : 0f; }

        static float Magnitude(object v)
        {
            if (v is Vector2 vec) return vec.magnitude;
            if (v is float f) return Math.Abs(f);
            return 0f;
        }

        static bool Pressed(string path)
        {
            InputControl c = path != null ? InputSystem.FindControl(path) : null;
            return c != null && Magnitude(c.ReadValueAsObject()) >= 0.5f;
        }

        // The value of the most actuated binding (the first one on ties).
        object ReadCurrent()
        {
            object best = DefaultValue();
            float bestMag = 0f;
            for (int i = 0; i < bindings.Count; i++)
            {
                object v = null;
                if (bindings[i].isComposite)
                {
                    var parts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (int j = i + 1; j < bindings.Count && bindings[j].isPartOfComposite; j++) parts[bindings[j].name] = bindings[j].path;
                    parts.TryGetValue("up", out string up);
                    parts.TryGetValue("down", out string down);
                    parts.TryGetValue("left", out string left);
                    parts.TryGetValue("right", out string right);
                    parts.TryGetValue("modifier", out string modifier);
                    parts.TryGetValue("binding", out string binding);
                    if (bindings[i].path == "2DVector")
                    {
                        // Digital parts, normalised (a diagonal is (0.71, 0.71)).
                        v = new Vector2((Pressed(right) ? 1f : 0f) - (Pressed(left) ? 1f : 0f),
                            (Pressed(up) ? 1f : 0f) - (Pressed(down) ? 1f : 0f)).normalized;
                    }
                    else
                    {
                        // OneModifier: the binding while the modifier is held.
                        v = Pressed(modifier) && Pressed(binding) ? 1f : 0f;
                    }
                }
                else if (!bindings[i].isPartOfComposite)
                {
                    InputControl c = InputSystem.FindControl(bindings[i].path);
                    if (c != null) v = c.ReadValueAsObject();
                }
                float mag = Magnitude(v);
                if (mag > bestMag)
                {
                    best = v;
                    bestMag = mag;
                }
            }
            return best;
        }

        // Button: started + performed when pressed, canceled when released. Value: started + performed when it
        // leaves its default, performed on every change, canceled when back at the default. PassThrough:
        // performed on every change.
        internal void Evaluate()
        {
            object v = ReadCurrent();
            if (v is Vector2 a && lastValue is Vector2 b ? a.x == b.x && a.y == b.y : Equals(v, lastValue)) return;
            object prev = lastValue;
            lastValue = v;
            bool threshold = type == InputActionType.Button;
            bool was = threshold ? Magnitude(prev) >= 0.5f : Magnitude(prev) > 0f;
            bool now = threshold ? Magnitude(v) >= 0.5f : Magnitude(v) > 0f;
            if (type == InputActionType.PassThrough)
            {
                phase = InputActionPhase.Performed;
                Fire(performed, v);
            }
            else if (now && (!was || type == InputActionType.Value))
            {
                if (!was)
                {
                    phase = InputActionPhase.Started;
                    Fire(started, v);
                }
                phase = InputActionPhase.Performed;
                Fire(performed, v);
            }
            else if (!now && was && phase == InputActionPhase.Performed)
            {
                phase = InputActionPhase.Canceled;
                Fire(canceled, v);
                phase = InputActionPhase.Waiting;
            }
        }

        void Fire(Action<CallbackContext> handler, object value)
        {
            if (handler != null) handler(new CallbackContext(phase, value));
        }

        public struct CallbackContext
        {
            readonly object value;

            internal CallbackContext(InputActionPhase phase, object value)
            {
                this.phase = phase;
                this.value = value;
            }

            public InputActionPhase phase { get; }

            public TValue ReadValue<TValue>() where TValue : struct
            {
                if (value is TValue t) return t;
                throw new InvalidOperationException("Cannot read value of type '" + typeof(TValue).Name + "' from an action of type '" + value.GetType().Name + "'");
            }
        }
    }

    public class InputActionMap : IEnumerable<InputAction>
    {
        readonly List<InputAction> actions = new List<InputAction>();

        public InputActionMap(string name = null) { this.name = name; }

        public string name { get; private set; }
        public bool enabled { get; private set; }

        internal void AddActionEntry(InputAction action) { actions.Add(action); }

        public void Enable()
        {
            enabled = true;
            foreach (var a in actions) a.Enable();
        }

        public void Disable()
        {
            enabled = false;
            foreach (var a in actions) a.Disable();
        }

        public IEnumerator<InputAction> GetEnumerator() { return actions.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public static class InputActionSetupExtensions
    {
        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = InputActionType.Value, string binding = null)
        {
            var a = new InputAction(name, type, binding);
            map.AddActionEntry(a);
            return a;
        }

        public static void AddBinding(this InputAction action, string path)
        {
            action.AddBindingEntry(new InputBinding { path = path });
        }

        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite)
        {
            action.AddBindingEntry(new InputBinding { path = composite, isComposite = true });
            return new CompositeSyntax(action);
        }

        public struct CompositeSyntax
        {
            readonly InputAction action;

            internal CompositeSyntax(InputAction action) { this.action = action; }

            public CompositeSyntax With(string name, string binding)
            {
                action.AddBindingEntry(new InputBinding { name = name, path = binding, isPartOfComposite = true });
                return this;
            }
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        bool pressed;
        int pressedUpdate = -1;
        int releasedUpdate = -1;

        public bool isPressed { get { return pressed; } }
        public bool wasPressedThisFrame { get { return pressedUpdate == InputSystem.updateCount; } }
        public bool wasReleasedThisFrame { get { return releasedUpdate == InputSystem.updateCount; } }

        public override float ReadValue() { return pressed ? 1f : 0f; }

        internal void SetState(bool down)
        {
            if (down == pressed) return;
            pressed = down;
            if (down) pressedUpdate = InputSystem.updateCount;
            else releasedUpdate = InputSystem.updateCount;
        }
    }

    /// <summary>
    /// In this stub a key adds nothing to a button. Unity's KeyControl also exposes keyCode and
    /// scanCode.
    /// </summary>
    public class KeyControl : ButtonControl
    {
    }

    /// <summary>
    /// In this stub the vector is read only as a whole. Unity's Vector2Control also has x and y
    /// child controls that bindings can address.
    /// </summary>
    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 value;

        public override Vector2 ReadValue() { return value; }
    }
}

namespace UnityEngine.InputSystem.XInput
{
    internal class XInputPlaceholder { }
}

namespace UnityEngine.InputSystem.DualShock
{
    internal class DualShockPlaceholder { }
}
