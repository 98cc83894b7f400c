// Stand-in for Unity's Input System keyboard: Keyboard.current[Key] states fed by Engine.KeyDown/KeyUp/Press/Type.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine.InputSystem
{
    // Unity's values and order.
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, OEM1, OEM2, OEM3, OEM4, OEM5, IMESelected,
        AltGr = RightAlt, LeftWindows = LeftMeta, LeftApple = LeftMeta, LeftCommand = LeftMeta,
        RightWindows = RightMeta, RightApple = RightMeta, RightCommand = RightMeta
    }

    public class KeyControl
    {
        internal bool down;
        internal int downFrame = -1, upFrame = -1;
        public bool isPressed => down;
        public bool wasPressedThisFrame => downFrame == Time.frameCount;
        public bool wasReleasedThisFrame => upFrame == Time.frameCount;
    }

    public class Keyboard
    {
        public static Keyboard current { get; internal set; } = new Keyboard();
        readonly KeyControl[] keys = new KeyControl[(int)Key.IMESelected + 1];
        readonly List<(Key key, bool down, int delay)> pending = new List<(Key, bool, int)>();
        internal readonly StringBuilder typed = new StringBuilder();
        public event Action<char> onTextInput;

        public Keyboard() { for (int i = 0; i < keys.Length; i++) keys[i] = new KeyControl(); }
        public KeyControl this[Key key] => keys[(int)key];
        /// <summary>
        /// anyKey reads the slot for Key.None, which no real key press changes, so it stays
        /// unpressed. In Unity's Input System it reports a press of any key.
        /// </summary>
        public KeyControl anyKey => keys[0];

        internal void Queue(Key k, bool down, int delay) => pending.Add((k, down, delay));

        // Applies queued key changes due this frame, then the typed text.
        internal void BeginFrame()
        {
            var later = new List<(Key, bool, int)>();
            var seen = new HashSet<Key>();
            foreach (var (k, down, delay) in pending)
            {
                // A key goes down and up on different frames, so a press is never lost.
                if (delay > 0 || seen.Contains(k)) { later.Add((k, down, Math.Max(0, delay - 1))); continue; }
                var c = keys[(int)k];
                if (c.down == down) continue;
                seen.Add(k);
                c.down = down;
                if (down) c.downFrame = Time.frameCount; else c.upFrame = Time.frameCount;
            }
            pending.Clear(); pending.AddRange(later);
            if (keys[(int)Key.Backspace].wasPressedThisFrame) InputField.Backspace();
            string text = typed.ToString(); typed.Clear();
            foreach (char ch in text)
            {
                if (onTextInput != null)
                    foreach (Action<char> h in onTextInput.GetInvocationList())
                    {
                        try { h(ch); } catch (Exception e) { Engine.Report(e, "onTextInput"); }
                    }
                InputField.TypeChar(ch);
            }
        }
    }
}
