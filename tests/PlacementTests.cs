/*
 * Checks that node 0x8274 is moved to the point given by the single GeoRef, with a log line saying
 * so. With no GeoRef or with two, the node stays at the origin and an error is logged.
 */
using UnityEngine;
using Xunit;

public class PlacementTests : SceneTest
{
    [Fact]
    public void NodeStandsWhereGeoRefMapsItsLatitudeLongitudeAndElevation()
    {
        WetlandScene.Build(false);
        Frame();
        // 0x8274 is 0.0025° east and 0.0018° north of the GeoRef at 41.905°N, 3 m up.
        Near(new Vector3(207.1f, 3f, 200.4f), Obj("0x8274").transform.position);
        Assert.Contains("0x8274 Located to position (207.1, 3.0, 200.4)", Log);
    }

    [Theory]
    [InlineData(0, "No GeoRef found")]
    [InlineData(2, "Multiple objects with GeoRef component found")]
    public void WithoutExactlyOneGeoRefTheNodeStaysAndAnErrorIsLogged(int georefs, string error)
    {
        WetlandScene.Build(false);
        // Deactivating the GeoRef hides it from searches that count only active objects, and the
        // other case adds a second GeoRef on a new object.
        if (georefs == 0) Obj("GeoRef").SetActive(false);
        else new GameObject("SecondGeoRef").AddComponent<GeoRef>();
        Frame();
        Assert.Equal(Vector3.zero, Obj("0x8274").transform.position);
        Assert.Contains("Error: " + error, Log);
    }
}
