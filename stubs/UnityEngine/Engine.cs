// Stand-in for Unity's player loop: the host builds a scene, feeds one frame's input and calls Frame about 60 times a second.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine.AI;

namespace UnityEngine
{
    public static class Engine
    {
        public static readonly List<GameObject> objects = new List<GameObject>();

        // One frame's input: key names, button names, the scroll wheel, a click on GUI control N, values for GUI controls.
        public static readonly HashSet<string> Keys = new HashSet<string>(), Buttons = new HashSet<string>();
        public static float Scroll;
        public static int Click = -1;
        public static readonly Dictionary<int, string> Values = new Dictionary<int, string>();

        // What the last frame drew, numbered in draw order, and what each object's audio filters wrote.
        public static List<GuiControl> Controls = new List<GuiControl>();
        public static readonly Dictionary<GameObject, float[]> Audio = new Dictionary<GameObject, float[]>();
        internal static List<GuiControl> drawing = new List<GuiControl>();

        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>(), woken = new HashSet<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static Stopwatch clock = Stopwatch.StartNew();
        static int frame;

        static MonoBehaviour[] Live() => objects.ToArray().Where(o => o.activeInHierarchy)
            .SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToArray();

        public static void Frame()
        {
            var now = (float)clock.Elapsed.TotalSeconds;
            Time.deltaTime = frame == 0 ? 0 : now - Time.time;
            Time.time = now;
            frame++;

            // A Start earlier in this pass may turn an object off: its Start waits until it is on again.
            var fresh = Live().Where(b => !started.Contains(b)).ToArray();
            foreach (var b in fresh.Where(woken.Add)) Call(b, "Awake");
            foreach (var b in fresh)
                if (b.gameObject.activeInHierarchy && started.Add(b) && Call(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
            foreach (var b in Live()) if (started.Contains(b)) Call(b, "Update");
            foreach (var c in coroutines.ToArray()) Resume(c);
            foreach (var agent in Object.FindObjectsOfType<NavMeshAgent>()) agent.Advance(Time.deltaTime);

            drawing = new List<GuiControl>();
            foreach (var b in Live()) Call(b, "OnGUI");
            Controls = drawing;
            foreach (var b in Live().Where(b => Method(b, "OnAudioFilterRead") != null))
            {
                var data = new float[2048];
                Call(b, "OnAudioFilterRead", data, 2);
                Audio[b.gameObject] = data;
            }

            ClearInput();
        }

        static void ClearInput()
        {
            Keys.Clear(); Buttons.Clear(); Values.Clear(); Scroll = 0; Click = -1;
        }

        public static void Quit()
        {
            foreach (var b in started.ToArray()) Call(b, "OnApplicationQuit");
            foreach (var b in started.ToArray()) Call(b, "OnDestroy");
        }

        // Quits the scene and empties the engine, for a host that builds another scene.
        public static void Reset()
        {
            Quit();
            objects.Clear(); coroutines.Clear(); started.Clear(); woken.Clear(); Audio.Clear(); Controls.Clear();
            ClearInput();
            RenderSettings.fog = false;
            clock = Stopwatch.StartNew();
            frame = 0;
            Time.time = 0;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            Step(c);
            if (!c.done) coroutines.Add(c);
            return c;
        }

        internal static void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in coroutines.Where(c => c.routine == routine)) c.done = true;
        }

        // A coroutine resumes no earlier than the next frame, once what it waits for is over; one that is stopped or whose object is off ends.
        static void Resume(Coroutine c)
        {
            if (c.done || !c.owner.gameObject.activeInHierarchy) c.done = true;
            else if (c.frame == frame || c.wait is WWW w && !w.isDone || c.wait is WaitForSeconds && Time.time < c.until
                     || c.wait is Coroutine other && !other.done) return;
            else Step(c);
            if (c.done) coroutines.Remove(c);
        }

        static void Step(Coroutine c)
        {
            try
            {
                c.done = !c.routine.MoveNext();
                c.wait = c.done ? null : c.routine.Current;
                c.frame = frame;
                if (c.wait is WaitForSeconds s) c.until = Time.time + s.seconds;
            }
            catch (Exception e)
            {
                c.done = true;
                Print(e);
            }
        }

        static MethodInfo Method(MonoBehaviour b, string name)
        {
            var key = (b.GetType(), name);
            if (!methods.TryGetValue(key, out var m))
                methods[key] = m = b.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return m;
        }

        static object Call(MonoBehaviour b, string name, params object[] args)
        {
            try { return Method(b, name)?.Invoke(b, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Print(e.InnerException); }
            return null;
        }

        // As Unity's console shows an uncaught exception: its type, message and where it was thrown.
        static void Print(Exception e) =>
            Debug.LogError(e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n')[0].Trim());
    }
}
