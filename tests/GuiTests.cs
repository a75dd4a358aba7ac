/*
 * Drives the scene through key presses, typed values, clicks, the scroll axis and a named button,
 * and checks what each one changes. Sensor vision switches node lights, particles, the camera
 * effect and the sky slider. The help panel and the credit each hide after a delay. R respawns the
 * player, and scrolling raises the camera. Two inputs toggle the headlight.
 */
using UnityEngine;
using Xunit;

public class GuiTests : SceneTest
{
    [Fact]
    public void SensorVisionLightsNodesAndItsSliderAndQuestionMarkMoveTheSkyClock()
    {
        WetlandScene.Build(false);
        Frame();
        Key("tab");
        var node = Obj("0x8274").transform;
        Assert.True(node.Find("Temp").GetComponent<Light>().enabled);
        Assert.True(node.Find("SensorParticle").GetComponent<ParticleSystem>().isPlaying);
        Assert.True(Get<CameraEffect>("Camera").m_Enable);
        Assert.Equal(23f, SkyHour);
        // The slider is found by its kind among the controls drawn in the last frame, and typing
        // "6" into it moves the sky hour to 6 in the next frame.
        Type((Engine.Controls.FindIndex(c => c.kind == "Slider"), "6"));
        Assert.Equal(6f, SkyHour);
        Click("?");
        Near(BostonHour, SkyHour);

        // The hour is set by hand before leaving sensor vision, and the check after tab shows that
        // the hour goes back to BostonHour.
        Get<TOD_Sky>("Sky").Cycle.Hour = 3;
        Key("tab");
        Near(BostonHour, SkyHour);
        Assert.False(node.Find("Temp").GetComponent<Light>().enabled);
        Assert.False(node.Find("SensorParticle").GetComponent<ParticleSystem>().isPlaying);
        Assert.False(Get<CameraEffect>("Camera").m_Enable);
        Assert.DoesNotContain(Engine.Controls, c => c.kind == "Slider");
    }

    [Fact]
    public void HelpPanelHidesAfterThreeSecondsHAndEscapeMShowsTheNextCreditForTwo()
    {
        WetlandScene.Build(false);
        Frame();
        var help = Obj("HelpPanel");
        Assert.True(help.activeSelf);
        Until(() => !help.activeSelf, 5);
        Assert.True(Time.time >= 3f);
        Key("h");
        Assert.True(help.activeSelf);
        Key("escape");
        Assert.False(help.activeSelf);
        Key("m");
        var shown = Time.time;
        Assert.Contains(Engine.Controls, c => c.text == "The Bog Blues - Lee Hollis");
        // Waits until no GUI control is listed. Together with the check after it, this shows the
        // credit stays up for at least two seconds.
        Until(() => Engine.Controls.Count == 0, 4);
        Assert.True(Time.time - shown >= 2f);
    }

    [Fact]
    public void WalkingRRespawnsThePlayerAndScrollRaisesTheCamera()
    {
        WetlandScene.Build(false);
        Frame();
        Key("r");
        Near(new Vector3(186.3f, 5.06f, 340.331f), Obj("Player").transform.position);
        var height = Obj("Camera").transform.position.y;
        // Feeds Input.GetAxis("Mouse ScrollWheel"). One frame at 0.5 is expected to raise the
        // camera by one unit.
        Engine.Scroll = 0.5f;
        Frame();
        Near(height + 1, Obj("Camera").transform.position.y);
    }

    [Fact]
    public void DrivingFAndTheHeadLightButtonToggleTheHeadlight()
    {
        WetlandScene.Build(true);
        Frame();
        var light = Get<Light>("HeadLight");
        Assert.False(light.enabled);
        Key("f");
        Assert.True(light.enabled);
        // Goes through Input.GetButtonDown, which reads Engine.Buttons.
        Engine.Buttons.Add("HeadLight");
        Frame();
        Assert.False(light.enabled);
    }
}
