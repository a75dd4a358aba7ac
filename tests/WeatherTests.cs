/*
 * Drives the wetland scene's weather through keys, typed fields and button clicks. It then reads
 * rain intensity, snow terrain height, wind zone, sky hour, fog and colour-curve keys from named
 * scene objects. Error paths are checked through log lines: bad date input and stream replies with
 * no row or no weather. One test points the weather URL at a local listener that never answers and
 * checks that frames still finish in time.
 */
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using DigitalRuby.RainMaker;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;

public class WeatherTests : SceneTest
{
    /// <summary>
    /// These properties look the objects up on every read, so Until can poll them while frames
    /// advance.
    /// </summary>
    static float Rain => Get<BaseRainScript>("RainPrefab").RainIntensity;
    static float Snow => Obj("SnowTerrain").transform.position.y;
    static WindZone Wind => Get<WindZone>("WindZone");
    static ColorCorrectionCurves Curves => Get<ColorCorrectionCurves>("Camera");

    [Fact]
    public void StartLoadsForecastAndConditionsAndTheRefreshAppliesTheWindSensor()
    {
        WetlandScene.Build(false);
        Started();
        Assert.Equal(0.33f, Rain);
        // The wind sensor reads 12.5: strength 12.5 / 100 + 0.2; speed and amount from the inspector's 0.2.
        Until(() => Grass.wavingGrassSpeed == 0.2f);
        Near(0.325, Grass.wavingGrassStrength);
        Assert.Equal(0.2f, Grass.wavingGrassAmount);
        Key("k");
        // Today's forecast epoch, 2016-11-17 23:00 UTC, shown 9 hours earlier.
        Assert.Contains(Engine.Controls, c => c.text == "Date: 2016/11/17 02:00:00PM");
    }

    [Fact]
    public void AWeatherServerThatDoesNotAnswerHoldsNoFrame()
    {
        // Port 0 lets the OS pick a free port; nothing ever answers, so any request to it hangs.
        var stalled = new TcpListener(IPAddress.Loopback, 0);
        stalled.Start();
        WetlandScene.Build(false);
        // Reflection sets the private weatherUrl field before any frame runs.
        typeof(AnimEnv).GetField("weatherUrl", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(Get<AnimEnv>("Camera"), "http://127.0.0.1:" + ((IPEndPoint)stalled.LocalEndpoint).Port + "/");
        // Frames run on their own thread so Join(3000) can limit the wait; ran is false if 10
        // frames take longer than 3 seconds.
        var frames = new Thread(() => { for (int i = 0; i < 10; i++) Frame(); });
        frames.Start();
        var ran = frames.Join(3000);
        // Stopping the listener frees any stuck request, and the second Join waits for the thread
        // to end before the assert.
        stalled.Stop();
        frames.Join();
        Assert.True(ran);
    }

    [Fact]
    public void PastWeatherFollowsSetDateAndSetTimeAndPresentTimeReturnsToNow()
    {
        WetlandScene.Build(false);
        Started();
        Key("t");
        // Fields 8, 9 and 10 get year, month and day; the month-13 test below gets an out-of-range
        // error from field 9.
        Type((8, "2016"), (9, "11"), (10, "17"));
        Click("Set Date");
        // 2016-11-17 00:00: snow 1.5, -2 °C, visibility 2, wind 20 from 300°.
        Until(() => Snow == 6f);
        Assert.Equal(0f, Rain);
        Assert.Equal(0f, SkyHour);
        Assert.False(RenderSettings.fog);
        // Wind 20 gives (20 - 2.2) / 30 ≈ 0.593 for windMain.
        Near((20 - 2.2) / 30, Wind.windMain);
        Near(300, Wind.transform.rotation.eulerAngles.y, 0.1);
        Near((11.8 - 2) / 9, Get<GlobalFog>("Camera").heightDensity);
        Near(12 / 67.0, Curves.blueChannel.keys[0].value);

        // Fields 12 and 13 get hour and minute, so 16:00 is applied.
        Type((12, "16"), (13, "0"));
        Click("Set Time");
        // 16:00: light rain, 6 °C, no snow.
        Until(() => Rain == 0.33f);
        Assert.Equal(-6f, Snow);
        Assert.Equal(16f, SkyHour);
        Near(4 / 67.0, Curves.blueChannel.keys[0].value);

        Click("Present Time");
        // Present time moves the sky back toward BostonHour within 0.05 and turns weatherControl
        // off.
        Until(() => System.Math.Abs(SkyHour - BostonHour) < 0.05);
        Assert.False(Get<AnimEnv>("Camera").weatherControl);
    }

    [Fact]
    public void ForecastPanelAppliesTheChosenDayAndGoesBackToPresent()
    {
        WetlandScene.Build(false);
        Started();
        Key("k");
        Type((3, "3"));
        Click("Set Days");
        // Day 3: high 2, low -4, 3 cm of snow, no rain, 25 km/h.
        Assert.Equal(12f, Snow);
        Assert.Equal(0f, Rain);
        Assert.Equal(10f, SkyHour);
        Near(11 / 67.0, Curves.blueChannel.keys[0].value);
        // The 25 km/h wind gives (25 - 2.2) / 30 = 0.76.
        Near((25 - 2.2) / 30, Wind.windMain);
        Type((3, "5"));
        Click("Set Days");
        // Day 5: high 18, low 12, 8.2 mm of rain, no snow.
        Assert.Equal(-6f, Snow);
        Assert.Equal(1f, Rain);
        Near(5 / 87.0, Curves.redChannel.keys[0].value);
        // On the warm rainy day the red curve takes the value and blue drops to 0.
        Assert.Equal(0f, Curves.blueChannel.keys[0].value);
        Click("Back To Present");
        Assert.False(Get<AnimEnv>("Camera").forecast);
    }

    [Fact]
    public void SetDateWithAnEmptyFieldOrMonth13IsLoggedAndTheSceneGoesOn()
    {
        WetlandScene.Build(false);
        Started();
        Key("t");
        Type((8, "2016"), (9, ""), (10, "17"));
        Click("Set Date");
        // The empty month field ends in a FormatException that is logged, not thrown out of the
        // click.
        Assert.Contains("Error: FormatException", Log);
        Type((9, "13"));
        Click("Set Date");
        Assert.Contains("Error: ArgumentOutOfRangeException", Log);
        // One more frame still draws the "Set Date" control, so both errors left the panel
        // working.
        Frame();
        Assert.Contains(Engine.Controls, c => c.text == "Set Date");
    }

    [Fact]
    public void StreamRepliesWithNoRowOrNoWeatherAreLogged()
    {
        WetlandScene.Build(false);
        Started();
        // Reflection gets the private queue so the test can push raw stream replies without a live
        // connection.
        var queue = (Queue)typeof(AnimEnv).GetField("websocketQueue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Get<AnimEnv>("Camera"));
        // An empty array has no row to read and logs "Wrong Index".
        queue.Enqueue("[]");
        Frame();
        Assert.Contains("Warning: Wrong Index", Log);
        queue.Enqueue("[{\"sensor\": 1}]");
        Frame();
        Assert.Contains("Warning: Got unknown websocket message", Log);
    }
}
