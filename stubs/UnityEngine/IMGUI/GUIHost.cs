// Stand-in for Unity's IMGUI frame pass: records each frame's controls and applies host clicks and typing.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    /// <summary>
    /// Runs the frame's IMGUI pass for the engine loop and is the host's window on it.
    /// Clicks: QueueClick picks the first enabled Button/Toggle of the last frame whose text contains
    /// the given text; in the next frame that control (same kind, rect and own text), or failing
    /// that the first one whose own text contains it, returns clicked once.
    /// Typing: TypeText goes to the TextField with keyboard focus, that is the one named by
    /// GUI.FocusControl, else the one last clicked with the mouse, else the first TextField of the
    /// last frame; in the next frame that field returns its text with the typed text added.
    /// Backspace: in each frame it is held, the focused field loses its last character.
    /// </summary>
    public static class GUIHost
    {
        static List<GUIRecord> s_frame = new List<GUIRecord>();
        static List<GUIRecord> s_last = new List<GUIRecord>();
        static readonly Stack<Vector2> s_offsets = new Stack<Vector2>();
        static readonly Stack<Rect> s_clips = new Stack<Rect>();
        static Rect s_clip;
        static EventType s_eventType;

        static string s_focusName;
        static bool s_hasFocusRect;
        static Rect s_focusRect;

        static string s_clickText;
        static GUIRecord s_clickTarget;

        static string s_typeText;
        static GUIRecord s_typeTarget;
        static bool s_backspace;

        static bool s_hasPressedRect;
        static Rect s_pressedRect;

        /// <summary>Origin of the current GUI space on the screen (moved by open scroll views).</summary>
        internal static Vector2 Offset { get; private set; }

        internal static string NextControlName;

        /// <summary>Every control drawn in the last completed frame, in draw order.</summary>
        public static IReadOnlyList<GUIRecord> LastFrame
        {
            get { return s_last; }
        }

        /// <summary>Whether the last queued click reached a control (set when its frame ends).</summary>
        public static bool LastClickFound { get; private set; }

        /// <summary>Clicks, in the next frame, the first Button/Toggle whose text contains this (any case).</summary>
        public static void QueueClick(string textContains)
        {
            s_clickText = textContains;
            s_clickTarget = null;
            LastClickFound = false;
            foreach (GUIRecord record in s_last)
            {
                if ((record.Kind == "Button" || record.Kind == "Toggle") && record.Enabled && Contains(record.Text, textContains))
                {
                    s_clickTarget = record;
                    break;
                }
            }
        }

        /// <summary>
        /// Types text into the focused IMGUI TextField in the next frame. Returns false when the last
        /// frame drew no enabled TextField.
        /// </summary>
        public static bool TypeText(string text)
        {
            GUIRecord target = null;
            foreach (GUIRecord record in s_last)
            {
                if (record.Kind == "TextField" && record.Enabled && !string.IsNullOrEmpty(s_focusName) && record.Name == s_focusName)
                {
                    target = record;
                    break;
                }
            }
            foreach (GUIRecord record in s_last)
            {
                if (target == null && record.Kind == "TextField" && record.Enabled && s_hasFocusRect && SameRect(record.Rect, s_focusRect))
                {
                    target = record;
                }
            }
            foreach (GUIRecord record in s_last)
            {
                if (target == null && record.Kind == "TextField" && record.Enabled)
                {
                    target = record;
                }
            }
            if (target == null)
            {
                return false;
            }
            s_typeText = s_typeTarget == target ? s_typeText + text : text;
            s_typeTarget = target;
            return true;
        }

        internal static void BeginOnGUI()
        {
            s_frame = new List<GUIRecord>();
            s_offsets.Clear();
            s_clips.Clear();
            Offset = new Vector2(0f, 0f);
            s_clip = new Rect(0f, 0f, Screen.width, Screen.height);
            // Each frame runs a single pass with a single event: a mouse down, up or drag if one
            // happened, else Repaint, with no Layout pass. Unity instead calls OnGUI once per
            // event, so when two buttons change in one frame only the first is reported here.
            NextControlName = null;
            GUI.color = Color.white;
            GUI.backgroundColor = Color.white;
            GUI.enabled = true;

            Mouse mouse = Mouse.current;
            Vector2 pointer = mouse.position.ReadValue();
            Vector2 delta = mouse.delta.ReadValue();
            var e = new Event { screenMousePosition = new Vector2(pointer.x, Screen.height - pointer.y), type = EventType.Repaint };
            ButtonControl[] buttons = { mouse.leftButton, mouse.rightButton, mouse.middleButton };
            for (int i = 0; i < buttons.Length && e.type == EventType.Repaint; i++)
            {
                if (buttons[i].wasPressedThisFrame)
                {
                    e.type = EventType.MouseDown;
                    e.button = i;
                }
            }
            for (int i = 0; i < buttons.Length && e.type == EventType.Repaint; i++)
            {
                if (buttons[i].wasReleasedThisFrame)
                {
                    e.type = EventType.MouseUp;
                    e.button = i;
                }
            }
            for (int i = 0; i < buttons.Length && e.type == EventType.Repaint; i++)
            {
                if (buttons[i].isPressed && (delta.x != 0f || delta.y != 0f))
                {
                    e.type = EventType.MouseDrag;
                    e.button = i;
                }
            }
            if (e.type == EventType.MouseDown)
            {
                s_hasPressedRect = false;
            }
            s_eventType = e.type;
            Event.current = e;
            // Keys never arrive as KeyDown events here, so Event.current carries no key codes.
            // Typed text comes only through TypeText, and a held Backspace deletes one character
            // every frame rather than on key repeat as in Unity.
            s_backspace = Keyboard.current[Key.Backspace].isPressed && TypeText("");
        }

        internal static void EndOnGUI()
        {
            foreach (GUIRecord record in s_frame)
            {
                if ((record.Kind == "Button" || record.Kind == "Toggle") && string.IsNullOrEmpty(record.OwnText))
                {
                    record.Text = LabelsInside(record.Rect);
                }
            }
            if (s_clickText != null)
            {
                LastClickFound = false;
                s_clickText = null;
                s_clickTarget = null;
            }
            s_typeText = null;
            s_typeTarget = null;
            s_backspace = false;
            if (s_eventType == EventType.MouseUp)
            {
                s_hasPressedRect = false;
            }
            s_last = s_frame;
            s_frame = new List<GUIRecord>();
            Event.current = null;
        }

        internal static GUIRecord Add(string kind, Rect position, string text)
        {
            var record = new GUIRecord
            {
                Kind = kind,
                Rect = new Rect(position.x + Offset.x, position.y + Offset.y, position.width, position.height),
                Text = text ?? "",
                OwnText = text ?? "",
                Enabled = GUI.enabled,
                Name = NextControlName
            };
            NextControlName = null;
            s_frame.Add(record);
            return record;
        }

        /// <summary>Records a Button or Toggle and tells whether it was clicked this frame.</summary>
        internal static bool Clickable(string kind, Rect position, string text, bool on)
        {
            GUIRecord record = Add(kind, position, text);
            record.On = on;
            if (!record.Enabled)
            {
                return false;
            }
            // A host click returns true whatever the frame's event is, with no mouse press or
            // release. A Unity button reports a click only on the mouse up that follows its own
            // mouse down.
            if (s_clickText != null && IsClickTarget(record))
            {
                s_clickText = null;
                s_clickTarget = null;
                LastClickFound = true;
                return true;
            }
            Event e = Event.current;
            if (e != null && e.button == 0 && MouseOver(record.Rect))
            {
                if (e.type == EventType.MouseDown)
                {
                    s_hasPressedRect = true;
                    s_pressedRect = record.Rect;
                    e.Use();
                }
                else if (e.type == EventType.MouseUp && s_hasPressedRect && SameRect(s_pressedRect, record.Rect))
                {
                    s_hasPressedRect = false;
                    e.Use();
                    return true;
                }
            }
            return false;
        }

        internal static string TextField(Rect position, string text, int maxLength)
        {
            GUIRecord record = Add("TextField", position, text);
            if (!record.Enabled)
            {
                return text;
            }
            Event e = Event.current;
            if (e != null && e.type == EventType.MouseDown && e.button == 0 && MouseOver(record.Rect))
            {
                s_focusName = record.Name;
                s_hasFocusRect = true;
                s_focusRect = record.Rect;
                e.Use();
            }
            if (s_typeTarget != null && IsTypeTarget(record))
            {
                text = (text ?? "") + s_typeText;
                if (s_backspace && text.Length > 0)
                {
                    text = text.Substring(0, text.Length - 1);
                }
                if (maxLength > 0 && text.Length > maxLength)
                {
                    text = text.Substring(0, maxLength);
                }
                record.Text = text;
                s_typeText = null;
                s_typeTarget = null;
            }
            return text;
        }

        internal static void PushScrollView(Rect position, Vector2 scrollPosition)
        {
            // Only the offset and clip change; no scrollbar controls are recorded for the view.
            s_offsets.Push(Offset);
            s_clips.Push(s_clip);
            var view = new Rect(position.x + Offset.x, position.y + Offset.y, position.width, position.height);
            float xMin = Math.Max(s_clip.x, view.x);
            float yMin = Math.Max(s_clip.y, view.y);
            float xMax = Math.Min(s_clip.x + s_clip.width, view.x + view.width);
            float yMax = Math.Min(s_clip.y + s_clip.height, view.y + view.height);
            s_clip = new Rect(xMin, yMin, Math.Max(0f, xMax - xMin), Math.Max(0f, yMax - yMin));
            Offset = new Vector2(view.x - scrollPosition.x, view.y - scrollPosition.y);
        }

        internal static void PopScrollView()
        {
            Offset = s_offsets.Pop();
            s_clip = s_clips.Pop();
        }

        internal static void Focus(string name)
        {
            s_focusName = name;
            s_hasFocusRect = false;
        }

        static bool IsClickTarget(GUIRecord record)
        {
            if (s_clickTarget != null && record.Kind == s_clickTarget.Kind && record.OwnText == s_clickTarget.OwnText && SameRect(record.Rect, s_clickTarget.Rect))
            {
                return true;
            }
            return (record.Kind == "Button" || record.Kind == "Toggle") && Contains(record.OwnText, s_clickText);
        }

        static bool IsTypeTarget(GUIRecord record)
        {
            if (!string.IsNullOrEmpty(s_typeTarget.Name))
            {
                return record.Name == s_typeTarget.Name;
            }
            return SameRect(record.Rect, s_typeTarget.Rect);
        }

        static bool MouseOver(Rect screenRect)
        {
            Vector2 p = Event.current.screenMousePosition;
            return screenRect.Contains(p) && s_clip.Contains(p);
        }

        static string LabelsInside(Rect rect)
        {
            var texts = new List<string>();
            foreach (GUIRecord record in s_frame)
            {
                if (record.Kind != "Label" || string.IsNullOrEmpty(record.Text) || texts.Contains(record.Text))
                {
                    continue;
                }
                var centre = new Vector2(record.Rect.x + record.Rect.width * 0.5f, record.Rect.y + record.Rect.height * 0.5f);
                if (rect.Contains(centre))
                {
                    texts.Add(record.Text);
                }
            }
            return string.Join(" | ", texts);
        }

        static bool Contains(string text, string part)
        {
            return text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        static bool SameRect(Rect a, Rect b)
        {
            return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;
        }
    }
}
