/*
 * Checks how the scene hands Pd channels to sound sources by distance. The assertions read the "Pd
 * rcv_manager" log lines and each object's sample buffer in Engine.Audio. The first test runs the
 * full wetland scene. The second builds a manager by hand with two sources and only channel 1, so
 * one source must wait.
 */
using System.Linq;
using System.Text.RegularExpressions;
using LibPDBinding;
using LibPDClasses;
using UnityEngine;
using Xunit;

public class SoundTests : SceneTest
{
    [Fact]
    public void BrookGetsAChannelNearItCarriesItsSamplesAndFreesItOnStopped()
    {
        WetlandScene.Build(false);
        Frame();
        // After the first frame no start is logged yet; Brook's start only shows up after "r" is
        // pressed.
        Assert.DoesNotContain("start Brook", Log);
        Key("r");
        Frame();
        Assert.Contains("Pd rcv_manager: 1 start Brook", Log);
        var brook = Engine.Audio[Obj("Brook")];
        Assert.Contains(brook, sample => sample != 0);
        Assert.Equal(brook[0], brook[1]);
        // Brook plays while Frogs stays all zero, so only the source that got the channel carries
        // samples.
        Assert.All(Engine.Audio[Obj("Frogs")], sample => Assert.Equal(0f, sample));

        // Moving the player away must log a stop for Brook and bring its buffer back to silence.
        Obj("Player").transform.position = new Vector3(0, 2, 0);
        Frame();
        Assert.Contains("Pd rcv_manager: 1 stop Brook", Log);
        Assert.All(Engine.Audio[Obj("Brook")], sample => Assert.Equal(0f, sample));
        Key("r");
        Frame();
        // A second start after pressing "r" again shows the channel freed on stop can be taken
        // once more.
        Assert.Equal(2, Regex.Matches(Log, "1 start Brook").Count);
    }

    [Fact]
    public void WithEveryChannelTakenASourceIsDroppedAndAChannelIsFreedOnlyOnStopped()
    {
        // Opens libpd with 0 input and 1 output channel at 48000 Hz, so the LibPD.Process call
        // below has audio to run.
        LibPD.OpenAudio(0, 1, 48000);
        var listener = new GameObject("Listener");
        var near = new GameObject("Near").AddComponent<LibPdSource>();
        var far = new GameObject("Far").AddComponent<LibPdSource>();
        far.transform.position = new Vector3(30, 0, 0);
        var manager = new ChannelManager(new[] { near, far }, new[] { 1 }, listener, 20, 25);

        // At x = 15 both sources are 15 away; Near gets channel 1 and Far is dropped because no
        // channel is left.
        listener.transform.position = new Vector3(15, 0, 0);
        manager.Update();
        Assert.Contains("Pd rcv_manager: 1 start Near", Log);
        Assert.Contains("Warning: Dropped source: Far", Log);
        // At x = 45, Near is 45 away and Far 15; Near's stop is logged, but Far is dropped a
        // second time because the channel is not free yet.
        listener.transform.position = new Vector3(45, 0, 0);
        manager.Update();
        Assert.Contains("Pd rcv_manager: 1 stop Near", Log);
        Assert.Equal(2, Regex.Matches(Log, "Dropped source: Far").Count);
        // Far starts only after one libpd block has been processed.
        LibPD.Process(1, new float[0], new float[LibPD.BlockSize]);
        listener.transform.position = new Vector3(46, 0, 0);
        manager.Update();
        Assert.Contains("Pd rcv_manager: 1 start Far", Log);

        // A track change goes to channel 0, not to a source channel.
        manager.SetTrack("reeds");
        Assert.Contains("Pd rcv_manager: 0 settrack reeds", Log);
    }
}
