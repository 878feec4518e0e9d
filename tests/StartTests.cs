/*
 * A plain start must not be refused (null), must register elements and must leave only camStart on
 * the camera stack.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void levelSceneRegistersItsElementsAndReachesTheFirstCamera()
    {
        Assert.Null(Play.start());
        Assert.Contains(CameraControls.elements, e => e != null && e.name == "mine.button1");
        Assert.Equal("camStart", CameraControls.getCurrentCamera().name);
        Assert.Single(CameraControls.cameraStack);
    }
}
