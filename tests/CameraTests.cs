/*
 * Checks that the CamScreen texture and the terrain grass follow the chosen date. The test runs
 * with the servers from the shared collection and covers the image fetched at start, an image for
 * a typed past date after Set Date, and an archive reply that comes when the live feed cannot
 * connect.
 */
using System.Reflection;
using Xunit;

public class CameraTests : SceneTest
{
    [Fact]
    public void LiveImageReachesTheScreenAndThatDaysImageSetsTheGrass()
    {
        WetlandScene.Build(false);
        // The grass height counts as set once it differs from the stub's default DetailPrototype
        // height of 2.
        Until(() => Texture("CamScreen") != null && Grass.detailPrototypes[0].maxHeight != 2f);
        Assert.EndsWith("/cell3/2016/11/17/1479412800.jpg", Texture("CamScreen").url);
        // November: 5 less two thirds for each month from June.
        Near(5 - 5 * 4 / 6f, Grass.detailPrototypes[0].maxHeight);
        // The 16:00 image (102, 107, 46) at quarter weight, plus November's base colour.
        var tint = Grass.wavingGrassTint;
        Near(102 / 255f / 4 + 0.084 * 1.8, tint.r);
        Near(107 / 255f / 4 + 0.084 * 2.3, tint.g);
        Near(46 / 255f / 4 + 0.084 * 2.25, tint.b);
    }

    [Fact]
    public void PastDateBringsThatDatesImageAndItsGrass()
    {
        WetlandScene.Build(false);
        Until(() => Grass.detailPrototypes[0].maxHeight != 2f);
        Key("t");
        // Fields 8, 9 and 10 are the GUI controls in the order they were drawn after t was
        // pressed, and all three are typed in one frame.
        Type((8, "2016"), (9, "6"), (10, "15"));
        Click("Set Date");
        Until(() => Texture("CamScreen").url.EndsWith("/cell3/2016/6/15/1466006400.jpg"));
        Until(() => Grass.detailPrototypes[0].maxHeight == 5f);
    }

    [Fact]
    public void AnArchiveReplyBeforeAnyLiveImageLeavesTheScreenWorking()
    {
        WetlandScene.Build(false);
        // The live feed is out of reach, so only the archive answers.
        typeof(ImageController).GetField("liveURL", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Get<ImageController>("CamScreen"), "ws://127.0.0.1:1");
        Frame();
        Key("t");
        Type((8, "2016"), (9, "6"), (10, "15"));
        Click("Set Date");
        Until(() => Grass.detailPrototypes[0].maxHeight == 5f);
        // Returning to the present and opening the date form again checks that a second archive
        // request still updates the screen.
        Click("Present Time");
        Frame();
        Key("t");
        Type((8, "2016"), (9, "11"), (10, "16"));
        Click("Set Date");
        Until(() => Texture("CamScreen").url.EndsWith("/cell3/2016/11/16/1479312000.jpg"));
    }
}
