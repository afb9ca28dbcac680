// Stands in for Unity's engine API: IMGUI (GUI, GUILayout, GUIStyle, GUISkin); layout does nothing, what a pass draws is kept as text (GUILayout.Drawn), and GUILayout.Button answers true once for each press the host asks for with GUILayout.PressNext.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public FontStyle fontStyle;
        public bool richText;
        public bool wordWrap;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            richText = other.richText;
            wordWrap = other.wordWrap;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
        public GUIStyle textArea = new GUIStyle();
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static bool enabled = true;
        public static GUISkin skin = new GUISkin();

        public static void Box(Rect position, string text)
        {
        }

        public static void Label(Rect position, string text)
        {
            GUILayout.Draw(text);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            GUILayout.Draw(text);
        }
    }

    public static class GUILayout
    {
        private static readonly List<string> s_pendingPresses = new List<string>();
        private static readonly List<string> s_drawing = new List<string>();
        private static string[] s_drawn = new string[0];

        /// <summary>What the last OnGUI pass drew, in order: labels and text areas by their text, buttons as [LABEL].</summary>
        public static string[] Drawn
        {
            get { return s_drawn; }
        }

        internal static void Draw(string text)
        {
            s_drawing.Add(text);
        }

        internal static void EndPass()
        {
            s_drawn = s_drawing.ToArray();
            s_drawing.Clear();
        }

        public class HorizontalScope : IDisposable
        {
            public HorizontalScope(params GUILayoutOption[] options)
            {
            }

            public void Dispose()
            {
            }
        }

        public static void PressNext(string label)
        {
            lock (s_pendingPresses)
            {
                s_pendingPresses.Add(label);
            }
        }

        public static bool IsPressPending(string label)
        {
            lock (s_pendingPresses)
            {
                return s_pendingPresses.Contains(label);
            }
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            Draw("[" + text + "]" + (GUI.enabled ? string.Empty : " (disabled)"));
            lock (s_pendingPresses)
            {
                return GUI.enabled && s_pendingPresses.Remove(text);
            }
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            Draw(text);
        }

        public static string TextArea(string text, params GUILayoutOption[] options)
        {
            Draw(text);
            return text;
        }

        public static void Space(float pixels)
        {
        }

        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }

        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
    }
}
