/*
 * Starts a game on a 1280×720 platform, then checks the resulting coordinate system. It taps the
 * screen centre and checks that the translated touch lands at the centre of the current
 * projection. It also checks that taps are dropped while the game is paused and accepted again
 * after it resumes.
 */
using Monosyne;
using Monosyne.Events;
using Monosyne.Platform;

namespace SYDENOR.Common.Tests
{
    public class GameStartTests
    {
        [Fact]
        public void TapReachesOnTranslatedInProjectionCoordinatesUntilPaused()
        {
            using (var assets = TestAssets.Default())
            {
                var platform = new StandInPlatform(1280, 720, assets.Folder);
                using (var game = new TestGame(platform))
                {
                    game.Initialize();
                    // Two frames let initialization and the first layout finish before sizes are
                    // read.
                    game.Frames(2);

                    // 720 / 640 keeps the height; 16:9 widens the 3:2 resources (960) to 1138.
                    Assert.Equal(640, game.ResourceManager.CoordinateSystemHeight);
                    Assert.Equal(640, game.ScreenManager.CoordinateSystem.Height);
                    Assert.Equal(1138, game.ScreenManager.CoordinateSystem.Width);

                    // 640,360 is the centre of the 1280×720 screen. Two frames give the input time
                    // to be translated.
                    platform.TouchPanel.Tap(640, 360);
                    game.Frames(2);
                    var location = Assert.IsType<TouchEvent>(Assert.Single(game.Translated)).Touch.Location;
                    var projection = game.GetCurrentProjection();
                    // The precision argument compares to one decimal place, which allows for float
                    // rounding in the projection.
                    Assert.Equal(projection.X + projection.Width / 2, location.X, 1);
                    Assert.Equal(projection.Y + projection.Height / 2, location.Y, 1);

                    // While paused, the tap yields no translated event, so the count stays at one.
                    game.Pause();
                    platform.TouchPanel.Tap(640, 360);
                    game.Frames(2);
                    Assert.Single(game.Translated);

                    game.Resume();
                    // After resuming, a corner tap adds a second event, which shows that input
                    // handling restarts.
                    platform.TouchPanel.Tap(0, 0);
                    game.Frames(2);
                    Assert.Equal(2, game.Translated.Count);
                }
            }
        }
    }
}
