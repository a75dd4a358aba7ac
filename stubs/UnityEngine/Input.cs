// Stand-in for Unity's input, immediate-mode GUI, clock, screen and console: fed and read by the frame loop (Engine).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum KeyCode { Alpha1, Alpha2, Alpha3, Alpha5, Escape, H, I, O, P, R, Tab }

    public static class Input
    {
        // Unity's key names: "1" for Alpha1, "escape", "tab", "i".
        static string Name(KeyCode key) => key.ToString().Replace("Alpha", "").ToLowerInvariant();

        public static bool GetKeyDown(KeyCode key) => GetKeyDown(Name(key));
        public static bool GetKeyDown(string name) => Engine.Keys.Contains(name);
        /// <summary>
        /// Reads the same key set as GetKeyDown, so it is true in the frame a key is pressed;
        /// Unity's GetKeyUp is true in the frame the key is released.
        /// </summary>
        public static bool GetKeyUp(string name) => Engine.Keys.Contains(name);
        public static bool GetButtonDown(string name) => Engine.Buttons.Contains(name);
        /// <summary>
        /// Every axis other than the scroll wheel reads 0 in this stub, while Unity returns the
        /// configured axis's current value.
        /// </summary>
        public static float GetAxis(string name) => name == "Mouse ScrollWheel" ? Engine.Scroll : 0f;
    }

    public class GuiControl
    {
        public string kind, text;
        public override string ToString() => kind + " " + text.Replace("\n", " | ");
    }

    public static class GUI
    {
        static int Record(string kind, string text)
        {
            Engine.drawing.Add(new GuiControl { kind = kind, text = text });
            return Engine.drawing.Count - 1;
        }

        public static void Box(Rect position, string text) => Record("Box", text);
        public static void Label(Rect position, string text) => Record("Label", text);
        public static bool Button(Rect position, string text) => Record("Button", text) == Engine.Click;

        public static string TextField(Rect position, string text, int maxLength)
        {
            var control = Record("TextField", text);
            if (Engine.Values.TryGetValue(control, out var typed))
                Engine.drawing[control].text = text = typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
            return text;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            var control = Record("Slider", value.ToString(CultureInfo.InvariantCulture));
            if (Engine.Values.TryGetValue(control, out var set))
            {
                value = Math.Max(leftValue, Math.Min(rightValue, float.Parse(set, CultureInfo.InvariantCulture)));
                Engine.drawing[control].text = value.ToString(CultureInfo.InvariantCulture);
            }
            return value;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed in this stub; Unity reports the current window or screen size.
        /// </summary>
        public static int width => 1024;
        public static int height => 768;
    }

    public static class Cursor { public static bool visible = true; }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class RenderSettings
    {
        public static bool fog;
        public static Color fogColor;
    }

    public static class Debug
    {
        static void Write(string mark, object message) =>
            Console.WriteLine(mark + (message?.ToString() ?? "Null").Replace("\n", " | "));

        public static void Log(object message) => Write("", message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Write("Error: ", message);
    }
}
