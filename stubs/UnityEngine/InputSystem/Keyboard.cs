// Stand-in for the Input System's Keyboard (one keyboard, driven by InputHost).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>The keyboard; keys are pressed by the host through InputHost.</summary>
    public class Keyboard
    {
        readonly KeyControl[] _keys;
        readonly List<KeyControl> _allKeys = new List<KeyControl>();

        Keyboard()
        {
            var values = (Key[])Enum.GetValues(typeof(Key));
            _keys = new KeyControl[values.Length];
            foreach (Key key in values)
            {
                _keys[(int)key] = new KeyControl(key);
                if (key != Key.None)
                {
                    _allKeys.Add(_keys[(int)key]);
                }
            }
        }

        /// <summary>
        /// A single keyboard always exists here, so current is never null, unlike the Input System,
        /// where it is null when no keyboard device is present.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl this[Key key]
        {
            get { return _keys[(int)key]; }
        }

        /// <summary>Every key, in Key order.</summary>
        public IReadOnlyList<KeyControl> allKeys
        {
            get { return _allKeys; }
        }

        public KeyControl aKey => this[Key.A];
        public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E];
        public KeyControl iKey => this[Key.I];
        public KeyControl nKey => this[Key.N];
        public KeyControl sKey => this[Key.S];
        public KeyControl uKey => this[Key.U];
        public KeyControl wKey => this[Key.W];
        public KeyControl xKey => this[Key.X];
        public KeyControl yKey => this[Key.Y];
        public KeyControl f3Key => this[Key.F3];
        public KeyControl f6Key => this[Key.F6];
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl rightCtrlKey => this[Key.RightCtrl];
        public KeyControl leftAltKey => this[Key.LeftAlt];
        public KeyControl rightAltKey => this[Key.RightAlt];

        internal void Advance()
        {
            foreach (KeyControl key in _keys)
            {
                key.Advance();
            }
        }
    }
}
