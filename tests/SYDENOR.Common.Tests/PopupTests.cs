/*
 * Tests popups shown through a view context that registers them on the navigation stack. ShowModal
 * yields an OperationResult only after the popup's hide has finished, and only one modal is shown
 * at a time unless a Lock or a child context is used. Back, cancellation and disposal all end with
 * a result that has no value. SnapshotBackSceneObject keeps only the newest view live and draws
 * older ones into a snapshot texture. Stage supplies a started game, a plain view and a context on
 * it, and its Start runs each call on the game thread. Done fails a test whose task is still
 * running instead of blocking on Result.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core;
using Monosyne;
using Monosyne.Ext.Scene;
using Monosyne.Platform;
using Monosyne.Scene.V2;
using SYDENOR.Common.Screen;
using SYDENOR.Common.UI;
using SYDENOR.Common.UI.Controls;
using SYDENOR.Common.UI.ViewContext;
using ViewContext = SYDENOR.Common.UI.ViewContext.ViewContext;

namespace SYDENOR.Common.Tests
{
    public class PopupTests
    {
        [Fact]
        public void ShowModalGivesTheClosedValueAfterTheHide()
        {
            using (var stage = new Stage())
            {
                var popup = stage.Popup();
                // No behaviour is passed, so the default one is used: the popup's parent is scaled
                // in and a fade object behind it darkens the screen.
                var task = stage.Start(() => stage.Context.ShowModal(popup, CancellationToken.None));
                // After 40 frames the show has settled, with a scale of 1 and a fade of 0.8.
                stage.Frames(40);
                Assert.Same(popup, stage.Game.NavigationStack.Last());
                Assert.Equal(1f, popup.Parent.TransformModel.Scale.X);
                Assert.Equal(0.8f, Assert.IsType<FadeSceneObject>(popup.Parent.Parent).Fade, 3);

                // DoClose starts the hide: 10 frames in, the task is still running and the scale
                // is below 1; 20 more frames finish it, and the result carries 7.
                popup.DoClose(7);
                stage.Frames(10);
                Assert.False(task.IsCompleted);
                Assert.True(popup.Parent.TransformModel.Scale.X < 1f);
                stage.Frames(20);
                Assert.Equal(7, Done(task).Value);
                Assert.Null(popup.Parent);
                Assert.Null(stage.Game.NavigationStack.Last());
                // Closing cancels the popup's close token.
                Assert.True(popup.Token.IsCancellationRequested);
            }
        }

        [Fact]
        public void EveryBehaviourShowsAndClosesOnAPlainAndASnapshotView()
        {
            using (var stage = new Stage())
            {
                // The snapshot object serves as a second view to show popups on.
                var snapshot = new SnapshotBackSceneObject(stage.Game);
                stage.Game.AddComponent(snapshot);
                var fadedOut = 0;
                // Factories give each run a fresh behaviour; the one with a fade-out task counts
                // how often that task is run.
                Func<IShowingBehavior>[] behaviours =
                {
                    () => ShowingBehaviorHelper.SnapshotBackShowingWithHideBehavior,
                    () => ShowingBehaviorHelper.NoFadeSnapshotBackShowingWithHideBehavior,
                    () => ShowingBehaviorHelper.NoFadeShowingBehavior,
                    () => ShowingBehaviorHelper.DefaultShowingBehavior,
                    () => ShowingBehaviorHelper.SnapshotBackShowingBehavior,
                    () => ShowingBehaviorHelper.EmptyShowingBehavior,
                    () => ShowingBehaviorHelper.FadeShowingBehavior,
                    () => ShowingBehaviorHelper.NullShowingBehavior,
                    () => new GenericShowingBehaviorWithFadeOutTask { FadeOutTask = () => Task.FromResult(++fadedOut) },
                    () => new TournamaniaSaPopupShowingBeahavior(new Rectangle(100, 100, 200, 100))
                };
                // Every behaviour is run on both views, which makes 20 shows in all.
                foreach (var view in new[] { stage.View, snapshot })
                {
                    IViewContext context = new ViewContext(view, stage.Game.NavigationStack, null);
                    for (var i = 0; i < behaviours.Length; i++)
                    {
                        var popup = stage.Popup();
                        var behaviour = behaviours[i]();
                        var task = stage.Start(() => context.ShowModal(popup, CancellationToken.None, behaviour));
                        stage.Frames(40);
                        Assert.Same(popup, stage.Game.NavigationStack.Last());
                        Assert.Equal(1f, popup.Parent.TransformModel.Scale.X);
                        if (behaviour is TournamaniaSaPopupShowingBeahavior)
                        {
                            // The behaviour built from a rectangle places four fade objects at 0.8
                            // beside the popup's parent.
                            Assert.Equal(4, popup.Parent.Parent.Children.OfType<FadeSceneObject>().Count(f => Math.Abs(f.Fade - 0.8f) < 1e-4));
                        }

                        // Closing with the loop index gives each result a different value to
                        // check.
                        popup.DoClose(i);
                        stage.Frames(30);
                        Assert.Equal(i, Done(task).Value);
                        Assert.Null(popup.Parent);
                        Assert.Single(popup.Children);
                        Assert.Null(stage.Game.NavigationStack.Last());
                        // On the plain view nothing is left; the snapshot view keeps one child,
                        // its live container.
                        Assert.Equal(view == snapshot ? 1 : 0, view.Children.Count);
                    }
                }
                // The fade-out task ran once for each view.
                Assert.Equal(2, fadedOut);
                Assert.False(snapshot.Texture.Visible);
            }
        }

        [Fact]
        public void OneModalAtATimeAndLockHoldsTheSlotUntilDisposed()
        {
            using (var stage = new Stage())
            {
                var stack = stage.Game.NavigationStack;
                var first = stage.Popup();
                var second = stage.Popup();
                // The first popup shows at once; the second waits for the slot, so its Parent is
                // still null.
                var firstTask = stage.Modal(first);
                var secondTask = stage.Modal(second);
                Assert.Null(second.Parent);
                // Closing the first lets the second show within three frames.
                first.DoClose(1);
                stage.Frames(3);
                Assert.Equal(1, Done(firstTask).Value);
                Assert.Same(second, stack.Last());

                var giveUp = new CancellationTokenSource();
                // A Lock whose token is cancelled before the slot frees ends as a cancelled task.
                var givenUpLock = stage.Start(() => stage.Context.Lock(giveUp.Token));
                giveUp.Cancel();
                stage.Frames(1);
                Assert.True(givenUpLock.IsCanceled);
                // This Lock waits behind the second popup and completes only after that popup
                // closes; the context it returns then holds the slot.
                var lockTask = stage.Start(() => stage.Context.Lock());
                Assert.False(lockTask.IsCompleted);
                second.DoClose(2);
                stage.Frames(3);
                Assert.Equal(2, Done(secondTask).Value);
                var locked = Done(lockTask);

                var blocked = stage.Popup();
                var blockedTask = stage.Modal(blocked);
                // While the lock is held, a popup on the main context waits, but popups on the
                // locked context and on a child context show at once.
                foreach (var context in new[] { locked, stage.Context.CreateChild() })
                {
                    var inner = stage.Popup();
                    var innerTask = stage.Modal(inner, context);
                    Assert.Same(inner, stack.Last());
                    inner.DoClose(4);
                    stage.Frames(3);
                    Assert.Equal(4, Done(innerTask).Value);
                }
                Assert.Null(blocked.Parent);
                // Disposing the locked context frees the slot, so the waiting popup shows.
                locked.Dispose();
                stage.Frames(3);
                Assert.Same(blocked, stack.Last());
                blocked.DoClose(5);
                stage.Frames(3);
                Assert.Equal(5, Done(blockedTask).Value);
            }
        }

        [Fact]
        public void BackCancellationAndDisposalGiveAnEmptyResult()
        {
            using (var stage = new Stage())
            {
                var stack = stage.Game.NavigationStack;
                var back = stage.Popup();
                var backTask = stage.Modal(back);
                // CancelLast acts as back: the result has no value and the close token is
                // cancelled.
                Assert.True(stack.CancelLast());
                stage.Frames(3);
                Assert.False(Done(backTask).HasValue);
                Assert.True(back.Token.IsCancellationRequested);

                // Cancelled while waiting for the slot, then while shown.
                var showing = new CancellationTokenSource();
                var waiting = new CancellationTokenSource();
                var shown = stage.Popup();
                var queued = stage.Popup();
                var shownTask = stage.Start(() => stage.Context.ShowModal(shown, showing.Token));
                var queuedTask = stage.Start(() => stage.Context.ShowModal(queued, waiting.Token));
                // Cancelled while it waits, the queued popup ends with no value and never replaces
                // the shown one.
                waiting.Cancel();
                stage.Frames(2);
                Assert.False(Done(queuedTask).HasValue);
                Assert.Same(shown, stack.Last());
                // Cancelling the shown popup's token hides it and leaves the view empty.
                showing.Cancel();
                stage.Frames(3);
                Assert.False(Done(shownTask).HasValue);
                Assert.Null(shown.Parent);
                Assert.Empty(stage.View.Children);
                Assert.Null(stack.Last());

                var skipped = stage.Popup();
                // A popup that skips stack registration still shows, but CancelLast finds nothing,
                // so only DoClose ends it.
                skipped.SkipRegistrationInNavigationStack = true;
                var skippedTask = stage.Modal(skipped);
                Assert.NotNull(skipped.Parent);
                Assert.False(stack.CancelLast());
                skipped.DoClose(6);
                stage.Frames(3);
                Assert.Equal(6, Done(skippedTask).Value);

                var childLifetime = new CancellationTokenSource();
                var child = stage.Context.CreateChild(childLifetime.Token);
                var inParent = stage.Popup();
                var inChild = stage.Popup();
                var parentTask = stage.Modal(inParent);
                var childTask = stage.Modal(inChild, child);
                // Ending the child context's lifetime ends only the popup shown through it; the
                // parent's popup stays on the stack.
                childLifetime.Cancel();
                stage.Frames(3);
                Assert.False(Done(childTask).HasValue);
                Assert.Same(inParent, stack.Last());
                // Disposing the context ends its shown popup with no value and makes later
                // CreateChild calls throw ObjectDisposedException.
                stage.Context.Dispose();
                stage.Frames(3);
                Assert.False(Done(parentTask).HasValue);
                Assert.Null(stack.Last());
                Assert.Empty(stage.View.Children);
                Assert.Throws<ObjectDisposedException>(() => stage.Context.CreateChild());
            }
        }

        [Fact]
        public void SnapshotBackKeepsOnlyTheNewestViewLive()
        {
            using (var stage = new Stage())
            {
                var game = stage.Game;
                var snapshot = new SnapshotBackSceneObject(game);
                game.AddComponent(snapshot);
                var views = Enumerable.Range(0, 3).Select(i => new SceneObject(game)).ToArray();
                // The first view goes into a live container, and the snapshot texture stays
                // hidden.
                snapshot.AddView(views[0]);
                var live = views[0].Parent;
                Assert.False(snapshot.Texture.Visible);
                // Adding a second view moves the first under a snapshot render target and puts the
                // new one in the same live container, and the texture is shown.
                snapshot.AddView(views[1]);
                Assert.IsType<SnapshotRenderTargetSceneObject>(views[0].Parent);
                Assert.Same(live, views[1].Parent);
                Assert.True(snapshot.Texture.Visible && snapshot.Texture.Active);
                // Removing the newest view puts the previous one back in the live container and
                // hides the texture.
                snapshot.RemoveView(views[1]);
                Assert.Same(live, views[0].Parent);
                Assert.False(snapshot.Texture.Visible);

                // A view that is not the newest may go only from the snapshot; a stranger throws.
                snapshot.AddView(views[1]);
                snapshot.AddView(views[2]);
                // View 0 is detached, and the texture stays shown because view 1 is still drawn
                // into the snapshot.
                snapshot.RemoveView(views[0]);
                Assert.Null(views[0].Parent);
                Assert.True(snapshot.Texture.Visible);
                // With view 1 gone only the live view 2 is left, so the texture is hidden again.
                snapshot.RemoveView(views[1]);
                Assert.False(snapshot.Texture.Visible);
                Assert.Same(live, views[2].Parent);
                Assert.Throws<InvalidOperationException>(() => snapshot.RemoveView(new SceneObject(game)));

                // A popup on it darkens the snapshot texture while shown.
                var popup = stage.Popup();
                var task = stage.Start(() => new ViewContext(snapshot, game.NavigationStack, null)
                    .Show(popup, CancellationToken.None, ShowingBehaviorHelper.SnapshotBackShowingBehavior));
                game.Frames(40);
                // 51 is 0.2 x 255, so the texture is drawn at a fifth of its brightness while the
                // popup is up.
                Assert.Equal(new Color(51, 51, 51, 255), snapshot.Texture.TransformModel.Color);
                // The texture takes touches while the popup is shown and stops once it closes.
                Assert.True(snapshot.Texture.IsTouchable);
                popup.DoClose(1);
                game.Frames(3);
                Assert.Equal(1, Done(task).Value);
                Assert.False(snapshot.Texture.IsTouchable);

                // After the switch to portrait and one frame, Reset rebuilds the texture at the
                // new projection's size, which is taller than it is wide.
                game.ScreenManager.Orientation = GameOrientation.Portrait;
                game.Frames(1);
                snapshot.Reset();
                var projection = game.GetCurrentProjection();
                Assert.Equal((int)projection.Width, snapshot.Texture.TextureRenderer.Texture.Width);
                Assert.Equal((int)projection.Height, snapshot.Texture.TextureRenderer.Texture.Height);
                Assert.True(projection.Height > projection.Width);
            }
        }

        /// <summary>
        /// Asserts completion before reading Result, so a test that hangs fails with a message
        /// instead of blocking.
        /// </summary>
        private static T Done<T>(Task<T> task)
        {
            Assert.True(task.IsCompleted, "the task is still running");
            return task.Result;
        }

        private sealed class TestPopup : Popup<int>
        {
            public TestPopup(Game game)
                : base(new SceneObject(game), null)
            {
            }

            /// <summary>
            /// Exposes the protected CloseToken so tests can check that closing cancels it.
            /// </summary>
            public CancellationToken Token
            {
                get { return CloseToken; }
            }
        }

        /// <summary>A started game with a plain view and a context on it.</summary>
        private sealed class Stage : IDisposable
        {
            private readonly TestAssets _assets = TestAssets.Default();
            public readonly TestGame Game;
            public readonly SceneObject View;
            public readonly IViewContext Context;

            public Stage()
            {
                Game = new TestGame(new StandInPlatform(1280, 720, _assets.Folder));
                Game.Initialize();
                Game.Frames(1);
                View = new SceneObject(Game);
                Game.AddComponent(View);
                Context = new ViewContext(View, Game.NavigationStack, "test");
            }

            /// <summary>Starts the call on the game thread in the next frame.</summary>
            public Task<T> Start<T>(Func<Task<T>> call)
            {
                Task<T> task = null;
                // MarshalAsync queues the call for the game thread; the frame that follows runs it
                // and sets task, which is then returned.
                Game.Platform.GameThreadEnvironment.MarshalAsync(() => task = call());
                Game.Frames(1);
                return task;
            }

            public TestPopup Popup()
            {
                return new TestPopup(Game);
            }

            public void Frames(int count)
            {
                Game.Frames(count);
            }

            /// <summary>ShowModal without effects, on this stage's context unless another is given.</summary>
            public Task<OperationResult<int>> Modal(TestPopup popup, IViewContext context = null)
            {
                // NullShowingBehavior skips the show and hide effects, so a few frames are enough
                // to settle each step.
                return Start(() => (context ?? Context).ShowModal(popup, CancellationToken.None, ShowingBehaviorHelper.NullShowingBehavior));
            }

            public void Dispose()
            {
                // The game is disposed before the assets folder it was started on.
                Game.Dispose();
                _assets.Dispose();
            }
        }
    }
}
