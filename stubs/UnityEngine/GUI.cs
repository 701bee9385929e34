/*
 * Stand-in for Unity's immediate-mode GUI: GUI.Button, GUILayout.Button and GUI.Label, with the
 * style types the scripts fill in. A button returns true when a click on its label is pending in
 * this OnGUI pass; the buttons and labels drawn in the last pass are what the screen lists.
 */
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        internal static string pendingClick;
        internal static List<string> lastButtons = new List<string>();
        internal static List<string> lastLabels = new List<string>();

        internal static void BeginPass()
        {
            lastButtons = new List<string>();
            lastLabels = new List<string>();
        }

        public static bool Button(Rect position, string text)
        {
            lastButtons.Add(text);
            if (pendingClick != text)
                return false;
            pendingClick = null;
            return true;
        }

        public static void Label(Rect position, string text)
        {
            lastLabels.Add(text);
        }
    }

    public static class GUILayout
    {
        public static bool Button(string text)
        {
            return GUI.Button(new Rect(), text);
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public class GUIContent
    {
        public string text;

        public GUIContent(string text)
        {
            this.text = text;
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class GUIStyleState
    {
        public Color textColor;
        public Texture2D background;
    }

    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public GUIStyleState onHover = new GUIStyleState();
        public RectOffset padding = new RectOffset();
    }
}
