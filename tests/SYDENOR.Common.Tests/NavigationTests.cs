/*
 * Checks how TouchHook sits on the navigation stack and filters touches against one allowed scene
 * object. Each test starts a 1280 x 720 TestGame and uses Allowed to place a 100 x 100 touch area
 * at the centre of the projection. Taps go through the platform touch panel, and frames are
 * stepped so the game handles them before the assertions. The first test covers a hook made by
 * TouchHook.Apply. The second covers a hook built directly and its Add/Remove cycle: whether an
 * outside tap still reaches an object beneath, and how AcceptLast and CancelLast behave.
 */
using Monosyne;
using Monosyne.Platform;
using Monosyne.Scene.V2;

namespace SYDENOR.Common.Tests
{
    public class NavigationTests
    {
        [Fact]
        public void ApplyEndsOnATapOutsideTheAllowedObjects()
        {
            using (var assets = TestAssets.Default())
            {
                var platform = new StandInPlatform(1280, 720, assets.Folder);
                using (var game = new TestGame(platform))
                {
                    game.Initialize();
                    game.Frames(1);
                    // Apply hands back the hook, whose IsCompleted the test later reads to see
                    // whether it has ended.
                    var hook = TouchHook.Apply("hook", game.Navigator, game.NavigationStack, platform.GameThreadEnvironment, true, Allowed(game));
                    game.Frames(1);
                    Assert.IsType<TouchHook>(game.NavigationStack.Last());

                    // (640, 360) is the middle of 1280 x 720 and so lies inside the allowed area,
                    // which spans 590..690 by 310..410, and the hook stays open.
                    platform.TouchPanel.Tap(640, 360);
                    game.Frames(2);
                    Assert.False(hook.IsCompleted);
                    // (0, 0) is outside that area, so the hook completes, leaves the stack and
                    // takes its filter off the navigator's root.
                    platform.TouchPanel.Tap(0, 0);
                    game.Frames(2);
                    Assert.True(hook.IsCompleted);
                    Assert.Null(game.NavigationStack.Last());
                    Assert.Empty(game.Navigator.Root.EventFilters);
                }
            }
        }

        [Fact]
        public void HookRegistersOnceStopsOnlyWhenExclusiveAndRemoveEndsIt()
        {
            using (var assets = TestAssets.Default())
            {
                var platform = new StandInPlatform(1280, 720, assets.Folder);
                using (var game = new TestGame(platform))
                {
                    game.Initialize();
                    game.Frames(1);
                    var stack = game.NavigationStack;
                    var filters = game.Navigator.Root.EventFilters;
                    // A DrawOrder of -1 and a 10000-wide area centred on the origin put this
                    // object beneath everything and under every tap; reached counts the touches
                    // that the hook lets through.
                    var beneath = new SceneObject(game) { DrawOrder = -1, IsTouchable = true, TouchableArea = new Rectangle(-5000, -5000, 10000, 10000) };
                    var reached = 0;
                    beneath.TouchEvent += (o, e) => reached++;
                    game.AddComponent(beneath);
                    var canceled = 0;
                    // Built with the constructor rather than Apply, so it is not on the stack
                    // until Add is called; canceled counts each Canceled event.
                    var hook = new TouchHook("hook", game.Navigator, stack, platform.GameThreadEnvironment, Allowed(game));
                    hook.Canceled += () => canceled++;

                    // Add again swaps the filter (here for one that lets the touch go on) and registers once.
                    hook.Add();
                    hook.Add(false);
                    game.Frames(1);
                    // Two Add calls leave exactly one filter on the root.
                    Assert.Single(filters);
                    platform.TouchPanel.Tap(0, 0);
                    game.Frames(2);
                    // After Add(false) the outside tap both ends the hook and reaches the object
                    // beneath.
                    Assert.Equal((1, 1), (canceled, reached));
                    Assert.Null(stack.Last());
                    Assert.Empty(filters);

                    hook.Add();
                    game.Frames(1);
                    platform.TouchPanel.Tap(0, 0);
                    game.Frames(2);
                    // A plain Add stops the touch: canceled rises to 2 while reached stays at 1.
                    Assert.Equal((2, 1), (canceled, reached));

                    hook.Add();
                    game.Frames(1);
                    // Remove takes the hook off the stack and its filter off the root without
                    // raising Canceled, so the next tap reaches the object beneath while canceled
                    // stays at 2.
                    hook.Remove();
                    game.Frames(1);
                    Assert.Null(stack.Last());
                    Assert.Empty(filters);
                    platform.TouchPanel.Tap(0, 0);
                    game.Frames(2);
                    Assert.Equal((2, 2), (canceled, reached));

                    hook.Add();
                    // AcceptLast works straight after Add, with no frame in between, and it too
                    // raises Canceled; afterwards neither call finds the hook to act on.
                    Assert.True(stack.AcceptLast());
                    Assert.Equal(3, canceled);
                    Assert.False(stack.CancelLast());
                    Assert.False(stack.AcceptLast());
                }
            }
        }

        /// <summary>A 100 x 100 touch area round the middle of the projection, under the navigator's root.</summary>
        private static SceneObject Allowed(TestGame game)
        {
            // The corner at (-50, -50) with a size of 100 centres the area on the object's
            // position, which the next line moves to the projection midpoint.
            var allowed = new SceneObject(game) { TouchableArea = new Rectangle(-50, -50, 100, 100) };
            allowed.TransformModel.Position = game.GetCurrentProjection().GetMidpoint();
            game.Navigator.Root.AddChild(allowed);
            return allowed;
        }
    }
}
