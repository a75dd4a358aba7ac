/*
 * Builds the scene and runs real frames to check the animals. The deer picks state 1 or 2. The
 * fawn reaches state 0 within four units of WP1 and then stays still. The deer has left its start,
 * and the heron is closer to WP1 than it was.
 */
using UnityEngine;
using UnityStandardAssets.Characters.ThirdPerson;
using Xunit;

public class AnimalTests : SceneTest
{
    [Fact]
    public void FawnWalksToItsWaypointThenRestsDeerPicksAPaceAndHeronWalks()
    {
        WetlandScene.Build(false);
        Frame();
        var waypoint = Obj("WP1").transform.position;
        var deer = Get<AlphaScript>("Deer");
        var fawn = Get<AlphaFawn>("Fawn");
        var deerStart = deer.transform.position;
        var heronGap = Vector3.Distance(Obj("Heron").transform.position, waypoint);
        Frame();
        Assert.InRange(deer.State, 1, 2);
        // Waits up to five seconds instead of the default ten.
        Until(() => fawn.State == 0, 5);
        Assert.True(Vector3.Distance(fawn.transform.position, waypoint) <= 4);
        var resting = fawn.transform.position;
        Frame();
        Assert.Equal(resting, fawn.transform.position);
        Assert.NotEqual(deerStart, deer.transform.position);
        Assert.True(Vector3.Distance(Obj("Heron").transform.position, waypoint) < heronGap);
    }
}
