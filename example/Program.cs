// Plays the host's part: runs the scene's frames about 60 times a second and reads typed commands for keys and clicks.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        // Any argument equal to "vehicle" puts the camera on the vehicle; any other arguments are
        // ignored.
        WetlandScene.Build(args.Contains("vehicle"));
        // Console lines are queued from their own thread, so the frame loop below never blocks on
        // input.
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            // End of input queues a "quit", so piped commands end the run after the last one.
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        // Commands stay queued until the clock passes this time; frames keep running meanwhile, so
        // "wait 2" issued at 5.0 s holds the next command until 7.0 s, about 120 frames later.
        double waitUntil = 0;
        while (true)
        {
            var frameStart = clock.Elapsed.TotalSeconds;
            // At most one command is taken per frame, and Frame clears the input afterwards, so
            // each key, button, click or set lasts exactly one frame.
            if (frameStart >= waitUntil && commands.TryTake(out var command))
            {
                if (command.Trim() == "quit") break;
                waitUntil = frameStart + Apply(command);
            }
            Engine.Frame();
            // Pads the frame out to 1/60 s; a frame that runs longer gets no sleep and is not made
            // up later.
            var rest = frameStart + 1 / 60.0 - clock.Elapsed.TotalSeconds;
            if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
        }
        Engine.Quit();
        Environment.Exit(0);
    }

    // Applies one command to the next frame; gives the seconds of frames to run before the next command.
    static double Apply(string command)
    {
        // At most three words are kept, so a set value keeps its spaces: "set 4 hello world" gives
        // 4 and "hello world".
        var words = command.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        var arg = words.Length > 1 ? words[1] : "";
        switch (words.FirstOrDefault())
        {
            case "key": Engine.Keys.Add(arg); break;
            case "button": Engine.Buttons.Add(arg); break;
            // The number is parsed with the invariant culture, so "0.5" works on any system
            // locale.
            case "scroll": Engine.Scroll = float.Parse(arg, CultureInfo.InvariantCulture); break;
            case "click": Engine.Click = int.Parse(arg); break;
            // N is the control number listed by "screen" for the last frame.
            case "set": Engine.Values[int.Parse(arg)] = words.Length > 2 ? words[2] : ""; break;
            case "wait": return double.Parse(arg, CultureInfo.InvariantCulture);
            case "screen":
                // Lists the controls drawn in the last frame; their bracketed numbers are the N
                // that click and set expect.
                for (int i = 0; i < Engine.Controls.Count; i++) Console.WriteLine("[" + i + "] " + Engine.Controls[i]);
                break;
            // Everything after "show " is the name, so names containing spaces can be shown.
            case "show": Show(command.Trim().Substring(5)); break;
            // A blank line splits into no words, so FirstOrDefault gives null and nothing happens.
            case null: break;
            default: Console.WriteLine("Commands: key NAME, button NAME, scroll AMOUNT, screen, click N, set N VALUE, show NAME, wait SECONDS, quit"); break;
        }
        return 0;
    }

    static void Show(string name)
    {
        // The first object with that name, whether it is active or not.
        var shown = Engine.objects.FirstOrDefault(o => o.name == name);
        if (shown == null) { Console.WriteLine(name + ": no such object"); return; }
        Console.WriteLine(name + " at " + shown.transform.position + (shown.activeInHierarchy ? ", active" : ", inactive"));
        // Transform is left out because its position is already on the line above.
        foreach (var component in shown.GetComponents<Component>().Where(c => !(c is Transform)))
        {
            Console.WriteLine("  " + component.GetType().Name);
            foreach (var member in Members(component, 0)) Console.WriteLine("    " + member);
        }
    }

    // Public fields and properties declared below Component, as "name: value".
    static IEnumerable<string> Members(object target, int depth) =>
        target.GetType().GetMembers(BindingFlags.Instance | BindingFlags.Public)
            .Where(m => (m is FieldInfo || m is PropertyInfo p && p.GetIndexParameters().Length == 0)
                        && m.DeclaringType != typeof(Component) && m.DeclaringType != typeof(UnityEngine.Object))
            .Select(m => m.Name + ": " + Format(m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target), depth));

    // One level into what a component holds (a TerrainData, a sky's Cycle); a texture as its size and URL.
    static string Format(object value, int depth)
    {
        switch (value)
        {
            case null: return "null";
            case string s: return s;
            case Component c: return c.name;
            case GameObject g: return g.name;
            // Strings are matched first, so they are never split into characters; list items are
            // formatted at the same depth as the list.
            case IEnumerable items: return "[" + string.Join(", ", items.Cast<object>().Select(i => Format(i, depth))) + "]";
        }
        var type = value.GetType();
        // Only classes from the engine's assembly or the sky asset's assembly are opened up, so
        // Vector3, being a struct, prints as text.
        var ours = type.Assembly == typeof(Vector3).Assembly || type.Assembly == typeof(TOD_Sky).Assembly;
        // Depth goes 0 for a component's members, 1 inside one opened value, and 2 inside a class
        // within that; values reached at depth 2 print as plain text.
        if (!ours || !type.IsClass || value is Texture || depth > 1) return Convert.ToString(value, CultureInfo.InvariantCulture);
        // Nested members become "name=value" in braces, so a sky's Cycle shows as {Hour=12}.
        return "{" + string.Join(", ", Members(value, depth + 1).Select(m => m.Replace(": ", "="))) + "}";
    }
}
