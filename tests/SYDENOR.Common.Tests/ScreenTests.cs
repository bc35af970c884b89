/*
 * Checks ScreenManager and ScreenSettings on a simulated display. Across 4:3 to 16:9, the 960x640
 * authoring rectangle is widened into a landscape and a portrait coordinate system. A requested
 * orientation takes effect only on the next frame, while a display-mode change rebuilds the view
 * port at once, and taps are translated into game coordinates. TestGame drives the frames, and its
 * TouchTranslator, current projection and view port are compared with the manager's events.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Monosyne;
using Monosyne.Events;
using Monosyne.Graphics;
using Monosyne.Platform;
using SYDENOR.Common.Screen;

namespace SYDENOR.Common.Tests
{
    /// <summary>
    /// Resources are authored at 3:2: height 640 gives 960x640. Both coordinate systems keep that
    /// rectangle centred on (480, 320); the short screen side is always 640 units.
    /// </summary>
    public class ScreenTests
    {
        [Fact]
        public void PortraitGameOnARotatedDisplayGetsTapsInPortraitCoordinates()
        {
            using (var assets = TestAssets.Default())
            {
                var platform = new StandInPlatform(1280, 720, assets.Folder);
                using (var game = new TestGame(platform))
                {
                    game.Initialize();
                    game.Frames(1);

                    // The requested orientation and the rotated display both settle after the next
                    // frame.
                    game.ScreenManager.Orientation = GameOrientation.Portrait;
                    platform.GameView.SetDisplayMode(720, 1280);
                    game.Frames(1);
                    // 720x1280 scales by 640 / 720 ≈ 0.889, so the height is 1280 / 0.889 ≈ 1138
                    // and y = 320 − 1138 / 2 = −249.
                    Assert.Equal(new Rectangle(160, -249, 640, 1138), game.ScreenManager.CoordinateSystem);

                    // Taps are in display pixels: the display centre (360, 640) and its top-left
                    // corner.
                    platform.TouchPanel.Tap(360, 640);
                    platform.TouchPanel.Tap(0, 0);
                    // The test advances two frames before reading the translated touches.
                    game.Frames(2);
                    var points = game.Translated.Cast<TouchEvent>().Select(e => e.Touch.Location).ToList();
                    Assert.Equal(2, points.Count);
                    // The display centre maps to the rectangle centre, (480, 320).
                    Assert.Equal(480f, points[0].X, 2);
                    Assert.Equal(320f, points[0].Y, 2);
                    // The top-left corner maps to the coordinate system's own origin, (160, −249).
                    Assert.Equal(160f, points[1].X, 2);
                    Assert.Equal(-249f, points[1].Y, 2);
                }
            }
        }

        [Fact]
        public void CoordinateSystemsFollowTheScreenFrom4x3To16x9AndAreClampedOutside()
        {
            // 4:3 is inside the range (strict comparison): 1024 / 1.2 = 853 wide, (960 - 853) / 2 truncates to 53.
            var narrow = AssertSettings(1024, 768, new Rectangle(53, 0, 853, 640), new Rectangle(160, -106, 640, 853),
                                        AspectType.Ratio4X3);
            // 1280x720 scales by 720 / 640 = 1.125, so the width is 1280 / 1.125 ≈ 1138 and x =
            // (960 − 1138) / 2 = −89. Portrait swaps the sides around the same centre, giving y =
            // (640 − 1138) / 2 = −249. A 16:9 screen lists every type from itself down to 4:3.
            var wide = AssertSettings(1280, 720, new Rectangle(-89, 0, 1138, 640), new Rectangle(160, -249, 640, 1138),
                                      AspectType.Ratio16X9, AspectType.Ratio5X3, AspectType.Ratio3X2, AspectType.Ratio4X3);

            // 2:1 is clamped to 16:9; 5:4 to 4:3 (no type at or below it: the default entry, 4:3).
            AssertSettings(2048, 1024, wide.LandscapeCoordinateSystem, wide.PortraitCoordinateSystem,
                           AspectType.Ratio16X9, AspectType.Ratio5X3, AspectType.Ratio3X2, AspectType.Ratio4X3);
            // 5:4 is narrower than 4:3, so it gets the 4:3 rectangles and only that type.
            AssertSettings(1280, 1024, narrow.LandscapeCoordinateSystem, narrow.PortraitCoordinateSystem, AspectType.Ratio4X3);

            // A portrait display is measured as landscape.
            var portrait = AssertSettings(720, 1280, wide.LandscapeCoordinateSystem, wide.PortraitCoordinateSystem,
                                          AspectType.Ratio16X9, AspectType.Ratio5X3, AspectType.Ratio3X2, AspectType.Ratio4X3);
            // LandscapeSize swaps the portrait display's sides to 1280x720.
            Assert.Equal(new Size(1280, 720), portrait.LandscapeSize);

            // The basis is the narrower of the screen and 3:2.
            Assert.Same(AspectRatio.Aspect3X2, wide.BasisAspectRatio);
            // On 4:3 the screen is narrower than 3:2, so the basis is the screen's own ratio
            // object.
            Assert.Same(narrow.ScreenRatio, narrow.BasisAspectRatio);
            Assert.Equal("4x3", narrow.BasisAspectRatio.AsAspectString());
        }

        [Fact]
        public void OrientationChangesOnTheNextFrameOnceAndTheDisplayModeRebuildsTheViewPort()
        {
            using (var assets = TestAssets.Default())
            {
                // On a portrait display the manager starts in portrait; SlotsGame's landscape follows a frame later.
                var tall = new StandInPlatform(720, 1280, assets.Folder);
                using (var tallGame = new TestGame(tall))
                {
                    tallGame.Initialize();
                    // Before any frame the manager uses the portrait system that matches the tall
                    // display.
                    Assert.Equal(new Rectangle(160, -249, 640, 1138), tallGame.ScreenManager.CoordinateSystem);
                    tallGame.Frames(1);
                    // After one frame the translator uses the landscape system that SlotsGame asks
                    // for.
                    Assert.Equal(new RectangleF(-89, 0, 1138, 640), tallGame.TouchTranslator.CoordinateSystem);
                }

                var platform = new StandInPlatform(1280, 720, assets.Folder);
                using (var game = new TestGame(platform))
                {
                    game.Initialize();
                    game.Frames(1);
                    var screen = game.ScreenManager;
                    var events = new List<object>();
                    screen.CoordinateSystemChanged += r => events.Add(r);
                    screen.OrientationChanged += o => events.Add(o);
                    screen.ProjectionChanged += p => events.Add(p);
                    screen.ViewPortChanged += v => events.Add(v);
                    // NormalizedScreenSize scales the display so its height is 640: 1280 × 640 /
                    // 720 ≈ 1138.
                    Assert.Equal(new Size(1138, 640), screen.NormalizedScreenSize);

                    screen.Orientation = GameOrientation.Portrait;
                    // The platform learns at once which orientation it may rotate to, but the
                    // manager's Orientation and its events wait for the next frame.
                    Assert.Equal(ScreenOrientation.Portrait, platform.GameView.SupportedOrientation);
                    Assert.Equal(GameOrientation.Landscape, screen.Orientation);
                    Assert.Empty(events);

                    // The display rotates: the whole screen at once; SlotsGame letterboxes the landscape
                    // projection until the next frame, and its translator follows.
                    var whole = ViewPort.CreateViewPort(0, 0, 720, 1280, default(RectangleF), AspectMode.Auto);
                    platform.GameView.SetDisplayMode(720, 1280);
                    // Only ViewPortChanged fires on the display change.
                    Assert.Equal(new object[] { whole }, events);
                    // Until the orientation switches, the game keeps the landscape projection and
                    // fits it uniformly into the tall display.
                    Assert.Equal(ViewPort.CreateViewPort(0, 0, 720, 1280, new RectangleF(-89, 0, 1138, 640), AspectMode.UniformToFit),
                                 game.GetCurrentViewPort());
                    Assert.Equal(game.GetCurrentViewPort(), game.TouchTranslator.ViewPort);
                    events.Clear();

                    game.Frames(1);
                    var portrait = new Rectangle(160, -249, 640, 1138);
                    // The next frame raises the coordinate system, projection, orientation and
                    // view port events once each; their order is not checked.
                    Assert.Equal(4, events.Count);
                    Assert.Contains(portrait, events);
                    Assert.Contains(portrait.ToRectangleF(), events);
                    Assert.Contains(GameOrientation.Portrait, events);
                    Assert.Contains(whole, events);
                    Assert.Equal(portrait.ToRectangleF(), game.GetCurrentProjection());
                    Assert.Equal(portrait.ToRectangleF(), game.TouchTranslator.CoordinateSystem);
                    Assert.Equal(whole, game.GetCurrentViewPort());
                    Assert.Equal(whole, game.TouchTranslator.ViewPort);
                    // In portrait the height 1280 maps to 640, so the width is 720 × 0.5 = 360.
                    Assert.Equal(new Size(360, 640), screen.NormalizedScreenSize);

                    events.Clear();
                    // Requesting the orientation already in effect raises nothing.
                    screen.Orientation = GameOrientation.Portrait;
                    game.Frames(2);
                    Assert.Empty(events);

                    // After Dispose the manager no longer reacts to display changes: no event
                    // fires and the game keeps the last view port.
                    game.Dispose();
                    platform.GameView.SetDisplayMode(1280, 720);
                    Assert.Empty(events);
                    Assert.Equal(whole, game.GetCurrentViewPort());
                }
            }
        }

        private static ScreenSettings AssertSettings(int width, int height, Rectangle landscape, Rectangle portrait,
                                                     params AspectType[] types)
        {
            // Besides the 640 authoring height, the display mode is the only input to the
            // settings.
            var settings = new ScreenSettings(new StandInPlatform(width, height, Path.GetTempPath()).GameView.CurrentDisplayMode, 640);
            Assert.Equal(landscape, settings.LandscapeCoordinateSystem);
            Assert.Equal(portrait, settings.PortraitCoordinateSystem);
            // Types come nearest first, and the first entry must be the screen's own type.
            Assert.Equal(types, settings.SupportedAspectTypesByProximity);
            Assert.Equal(types[0], settings.ScreenRatio.Type);
            return settings;
        }
    }
}
