using System.Linq;
using UnityEngine;
using Xunit;

public class GraphTests : SceneTest
{
    [Fact]
    public void GraphBoardShowsTemperatureKey2SwitchesToHumidityAndIShowsAndHidesIt()
    {
        WetlandScene.Build(false);
        Frame();
        var board = Obj("Graphs");
        Assert.False(board.activeSelf);
        Key("i");
        Until(() => Texture("Graphs") != null);
        Assert.Contains(".temperature,8)", Texture("Graphs").url);
        Key("2");
        Until(() => Texture("Graphs").url.Contains(".humidity,8)"));
        Key("i");
        Assert.False(board.activeSelf);
    }

    static GameObject[] Quads() => Engine.objects.Where(o => o.name.StartsWith("0x") && o.GetComponent<Renderer>() != null).ToArray();

    [Fact]
    public void NodeGraphsStandOverNodesWithDataAndFollowKeys()
    {
        WetlandScene.Build(false);
        Until(() => Quads().Length == 2 && Quads().All(q => q.GetComponent<Renderer>().material.mainTexture != null));
        // 0x8257 has no data in the graph store, so it gets no quad and stays out of the combined graph.
        Assert.Equal(new[] { "0x8274", "0x826D" }, Quads().Select(q => q.name));
        Assert.Contains("{0x8274,0x826D}.sht_temperature,8)", Texture("NodeGraphs").url);
        var quad = Quads()[0].transform;
        Near(new Vector3(207.1f, 3f - 6.4f, 200.4f), quad.position);
        var toCamera = Obj("Camera").transform.position - quad.position;
        toCamera.y = 0;
        // It faces straight away from the camera: its forward and the way to the camera are opposite unit vectors.
        Near(2, Vector3.Distance(quad.rotation * new Vector3(0, 0, 1), toCamera.normalized));

        Key("2");
        Until(() => Texture("NodeGraphs").url.Contains(".sht_humidity,-12)") && ((Texture2D)quad.GetComponent<Renderer>().material.mainTexture).url.Contains("sht_humidity"));
        Key("i");
        Until(() => Texture("NodeGraphs").url.Contains("from=-6days"));
        Key("p");
        Until(() => Texture("NodeGraphs").url.Contains("from=-5days"));
        var height = quad.position.y;
        Key("o");
        Near(height + 15.8, quad.position.y);
        Frame();
        Key("o");
        Near(height, quad.position.y);
    }

    [Fact]
    public void AKeyWhileTheNodeGraphsAreBuiltRefreshesThemWithoutError()
    {
        WetlandScene.Build(false);
        Until(() => Log.Contains("{0x8257}.sht_temperature"));
        // Each frame now waits until every fetch is answered: the third probe, the combined graph, the first quad,
        // then the second quad is added while the key's refresh fetches the first.
        foreach (var key in new[] { null, null, "2", null, null, null })
        {
            System.Threading.Thread.Sleep(500);
            if (key != null) Engine.Keys.Add(key);
            Engine.Frame();
        }
        Until(() => Quads().Length == 2);
        Assert.DoesNotContain("InvalidOperationException", Log);
    }
}
