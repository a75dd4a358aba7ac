/*
 * Shared base for the scene tests. One StandInServers instance serves the whole "scene" collection
 * and is stopped after it. Each test starts and ends with Engine.Reset, with console output
 * captured into a string. Tests feed input through Engine.Keys, Engine.Values, Engine.Click or
 * Engine.Scroll and then run a frame. Until repeats frames until a condition holds, and fails the
 * test if the time limit passes first. Parallel runs are off because every test shares the static
 * engine and the console.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class ServersRunning : IDisposable
{
    readonly StandInServers servers = new StandInServers(Path.Combine(StandInServers.Root(), "stubs", "data"));
    public ServersRunning() { servers.Start(); }
    public void Dispose() => servers.Stop();
}

[CollectionDefinition("scene")]
public class SceneCollection : ICollectionFixture<ServersRunning> { }

// Each test builds the example's scene on an empty engine and runs real frames, with the stand-in servers answering.
[Collection("scene")]
public abstract class SceneTest : IDisposable
{
    readonly StringWriter log = new StringWriter();
    readonly TextWriter console;

    protected SceneTest()
    {
        // WWW logs warnings from pool threads, so writes are synchronized on this writer. Log
        // locks the same object so that a read cannot interleave with a write.
        console = TextWriter.Synchronized(log);
        Console.SetOut(console);
        Engine.Reset();
    }

    public void Dispose() => Engine.Reset();

    protected string Log { get { lock (console) return log.ToString(); } }

    protected static GameObject Obj(string name) => Engine.objects.First(o => o.name == name);
    protected static T Get<T>(string name) => Obj(name).GetComponent<T>();
    protected static Texture2D Texture(string name) => (Texture2D)Get<Renderer>(name).material.mainTexture;
    protected static TerrainData Grass => Get<Terrain>("Terrain").terrainData;
    protected static float SkyHour => Get<TOD_Sky>("Sky").Cycle.Hour;
    /// <summary>
    /// A fixed offset of four hours behind UTC, with no daylight-saving change.
    /// </summary>
    protected static float BostonHour => (float)DateTime.UtcNow.AddHours(-4).TimeOfDay.TotalHours;

    protected static void Frame()
    {
        Engine.Frame();
        // The short sleep lets background fetches progress between frames.
        Thread.Sleep(16);
    }

    protected static void Until(Func<bool> done, double seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!done())
        {
            // Checks the deadline before each frame, so a condition that never holds fails with
            // "timed out" instead of looping forever.
            Assert.True(DateTime.UtcNow < end, "timed out");
            Frame();
        }
    }

    protected static void Key(string name)
    {
        Engine.Keys.Add(name);
        Frame();
    }

    protected static void Click(string text)
    {
        // Finds the control by its text among those drawn in the last frame, and the next frame's
        // GUI.Button with that index returns true.
        Engine.Click = Engine.Controls.FindIndex(c => c.text == text);
        Assert.NotEqual(-1, Engine.Click);
        Frame();
    }

    // Types into GUI fields by number, as `screen` numbers them, in one frame.
    protected static void Type(params (int field, string text)[] fields)
    {
        foreach (var (field, text) in fields) Engine.Values[field] = text;
        Frame();
    }

    // AnimEnv's Start has run to its end, where it finds the controls: the forecast, the stream and the current conditions are in.
    protected static void Started()
    {
        var controls = typeof(AnimEnv).GetField("cd", BindingFlags.Instance | BindingFlags.NonPublic);
        Until(() => controls.GetValue(Get<AnimEnv>("Camera")) != null);
    }

    protected static void Near(double expected, double actual, double within = 0.01) =>
        Assert.InRange(actual, expected - within, expected + within);

    protected static void Near(Vector3 expected, Vector3 actual, float within = 0.1f) =>
        Assert.True((expected - actual).magnitude < within, "expected " + expected + ", was " + actual);
}
