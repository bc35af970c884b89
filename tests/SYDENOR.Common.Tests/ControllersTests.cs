using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Core;
using Core.Controllers.Infra.Events;
using Monosyne.Platform;
using Monosyne.Scene.V2;
using SYDENOR.Common.Controllers;
using SYDENOR.Common.Controllers.Infra;
using SYDENOR.Common.Utils;
using ViewContext = SYDENOR.Common.UI.ViewContext.ViewContext;

namespace SYDENOR.Common.Tests
{
    public class ControllersTests
    {
        private sealed class Ping : IEvent
        {
        }

        private sealed class Pong : IEvent
        {
        }

        /// <summary>
        /// No Probe in these tests sets Handles to this type, so it shows what dispatch does when
        /// nobody accepts an event.
        /// </summary>
        private sealed class Unhandled : IEvent
        {
        }

        /// <summary>
        /// Finish, Break and Swap expose the protected Complete, Fail and RemoveAndAdd to the
        /// tests. Handles selects the event type accepted, Fast sets the initialization mode, and
        /// InitThread records which thread ran OnInitialize.
        /// </summary>
        private sealed class Probe : ControllerWithResultBase<int>
        {
            private readonly List<string> _log;
            private readonly string _name;
            public bool Fast;
            public int InitThread;
            public Type Handles;

            public Probe(List<string> log, string name)
            {
                _log = log;
                _name = name;
            }

            public override bool HasFastInitialization => Fast;

            protected override void OnInitialize()
            {
                InitThread = Environment.CurrentManagedThreadId;
                _log.Add(_name + ".init");
            }

            protected override void OnStart() => _log.Add(_name + ".start");

            // "!" marks that the stop token was already cancelled when OnStop ran.
            protected override void OnStop() => _log.Add(_name + ".stop" + (IsControllerAlive ? "" : "!"));

            protected override void OnDispose() => _log.Add(_name + ".dispose");

            protected override bool HandleEvent(IEvent e)
            {
                // IsInstanceOfType also accepts subclasses of Handles. A null Handles accepts
                // nothing, and returning false lets the dispatcher keep looking for a handler.
                var handled = Handles != null && Handles.IsInstanceOfType(e);
                if (handled)
                    _log.Add(_name + " got " + e.GetType().Name);
                return handled;
            }

            public void Finish(int value) => Complete(value);

            public void Break(Exception e) => Fail(e);

            public void Swap(ControllerBase oldController, ControllerBase newController) => RemoveAndAdd(oldController, newController);
        }

        /// <summary>
        /// Needed only because the tests must construct a ControllerResultBase and read its
        /// Controller property.
        /// </summary>
        private sealed class Outcome : ControllerResultBase
        {
            public Outcome(ControllerBase controller) : base(controller)
            {
            }
        }

        /// <summary>
        /// The nested usings dispose the game before the assets folder it was built from.
        /// </summary>
        private static void WithGame(Action<TestGame> body)
        {
            using (var assets = TestAssets.Default())
            using (var game = new TestGame(new StandInPlatform(800, 600, assets.Folder)))
            {
                game.Initialize();
                body(game);
            }
        }

        [Fact]
        public void BuilderSetsCanvasAndContextAndInitializesOnTheRightThread()
        {
            WithGame(game =>
            {
                var log = new List<string>();
                var view = new SceneObject(game);
                var context = new ViewContext(view, game.NavigationStack, "main");
                // The builder gets its own canvas, yet the test expects Canvas to be the context's
                // view, so the context's view takes precedence over WithCanvas. Set runs on the
                // probe before Build, which leaves it Initialized.
                var built = new ControllerBuilder<Probe>(new Probe(log, "a"))
                    .WithCanvas(new SceneObject(game)).WithContext(context).Set(p => p.Handles = typeof(Ping)).Build();
                Assert.Same(view, built.Canvas);
                Assert.Same(context, built.ViewContext);
                Assert.Equal(typeof(Ping), built.Handles);
                Assert.Equal(ControllerState.Initialized, built.State);

                var caller = Environment.CurrentManagedThreadId;
                // With fast initialization the test expects BuildAsync to finish before it
                // returns, with OnInitialize running on the calling thread.
                var fast = new ControllerBuilder<Probe>(new Probe(log, "f")).Set(p => p.Fast = true).BuildAsync();
                Assert.True(fast.IsCompleted);
                Assert.Equal(caller, fast.Result.InitThread);
                // Without fast initialization the test expects OnInitialize on another thread and
                // allows up to 5000 ms for it.
                var slow = new ControllerBuilder<Probe>(new Probe(log, "s")).BuildAsync();
                Assert.True(SpinWait.SpinUntil(() => slow.IsCompleted, 5000));
                Assert.NotEqual(caller, slow.Result.InitThread);
            });
        }

        [Fact]
        public void LifecycleRunsChildrenInOrderRestartsAndRefusesMistakes()
        {
            var log = new List<string>();
            var parent = new Probe(log, "p");
            var child = new Probe(log, "c");
            // Start and Stop are refused before Initialize, and Initialize is refused the second
            // time.
            Assert.Throws<InvalidOperationException>(() => parent.Start());
            Assert.Throws<InvalidOperationException>(() => parent.Stop());
            parent.Initialize();
            child.Initialize();
            Assert.Throws<InvalidOperationException>(() => parent.Initialize());
            parent.AddController(child);
            parent.Start();
            // The repeated Start must be a no-op: the log holds "p.start" and "c.start" only once
            // before the stop.
            parent.Start();
            parent.Stop();
            parent.Start();
            // Restarting after Stop must give a fresh stop token, because the first one was
            // cancelled before OnStop ran ("p.stop!").
            Assert.False(parent.StopToken.IsCancellationRequested);

            var added = new Probe(log, "a");
            added.Initialize();
            // Adding an initialized child to a running parent starts it at once, which gives
            // "a.init" then "a.start".
            parent.AddController(added);
            var swapped = new Probe(log, "s");
            swapped.Initialize();
            // The expected log shows the old child stopped and disposed before the new one starts
            // ("a.stop!", "a.dispose", "s.start"), and Parent moving from the old child to the new
            // one.
            parent.Swap(added, swapped);
            Assert.Null(added.Parent);
            Assert.Same(parent, swapped.Parent);
            Assert.Equal(new[] { child, swapped }, parent.Childs);

            parent.Dispose();
            // The second Dispose must add nothing. The first stops children c and s before p, then
            // disposes them in the same order, and any later Start is refused.
            parent.Dispose();
            Assert.Equal(ControllerState.Disposed, child.State);
            Assert.Throws<InvalidOperationException>(() => parent.Start());
            Assert.Equal(new[]
            {
                "p.init", "c.init", "p.start", "c.start", "c.stop!", "p.stop!", "p.start", "c.start",
                "a.init", "a.start", "s.init", "a.stop!", "a.dispose", "s.start",
                "c.stop!", "s.stop!", "p.stop!", "c.dispose", "s.dispose", "p.dispose",
            }, log);
        }

        [Fact]
        public void EventsBubbleUpToAHandlerAndDiveToTheNewestChildFirst()
        {
            var log = new List<string>();
            var root = new Probe(log, "root") { Handles = typeof(Ping) };
            var older = new Probe(log, "older") { Handles = typeof(Pong) };
            var newer = new Probe(log, "newer") { Handles = typeof(Pong) };
            var leaf = new Probe(log, "leaf");
            // None of these probes is initialized: the test expects AddController and dispatch to
            // work without it.
            root.AddController(older);
            root.AddController(newer);
            newer.AddController(leaf);

            // Ping passes leaf (no Handles) and newer (Pong only) and stops at root. The later
            // Pong stops at newer, so root never sees it.
            leaf.DispatchBubblingEvent(new Ping());
            leaf.DispatchBubblingEvent(new Pong());
            older.DispatchBubblingEvent(new Unhandled());
            // Diving goes to the most recently added child first, so newer takes the Pong and
            // older logs nothing. True means some controller handled it.
            Assert.True(root.DispatchDivingEvent(new Pong()));
            Assert.False(root.DispatchDivingEvent(new Unhandled()));
            Assert.Equal(new[] { "root got Ping", "newer got Pong", "newer got Pong" }, log);
        }

        [Fact]
        public async Task FirstCompleteOrFailWinsAndResultsHoldControllersWeakly()
        {
            var log = new List<string>();
            var done = new Probe(log, "d");
            // Only the first Complete or Fail counts: the later Finish(2) and Break are ignored
            // and the result stays 1.
            done.Finish(1);
            done.Finish(2);
            done.Break(new AppException("late"));
            Assert.Equal(1, await done.Result);
            var failed = new Probe(log, "f");
            var error = new AppException("down");
            failed.Break(error);
            failed.Finish(3);
            // The failed result is a faulted task, so the original exception sits inside the
            // AggregateException.
            Assert.Same(error, failed.Result.Exception.InnerException);

            Assert.Same(done, new Outcome(done).Controller);
            // NoInlining keeps the probe from being reachable from this method's frame. The double
            // collect with finalizers between lets it be reclaimed, so a null Controller shows
            // that the result holds it weakly.
            var lost = OutcomeOfDroppedController();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            Assert.Null(lost.Controller);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Outcome OutcomeOfDroppedController()
        {
            return new Outcome(new Probe(new List<string>(), "gone"));
        }

        [Fact]
        public void HideAndStopHidesNestedItemsAndRestoresThemOnDispose()
        {
            WithGame(game =>
            {
                var a = new SceneObject(game);
                var b = new SceneObject(game);
                var controller = new Probe(new List<string>(), "v");
                controller.Initialize();
                controller.Start();

                // The items may be controllers, which are stopped, and lists of scene objects,
                // which are hidden. Disposing the handle unhides them and restarts the
                // controllers, and an item of another kind, such as 42, is refused with
                // NotSupportedException.
                var handle = VisibilityHelper.HideAndStop(a, new object[] { controller, new List<SceneObject> { b } });
                Assert.True(a.Hidden && b.Hidden);
                Assert.Equal(ControllerState.Stopped, controller.State);
                handle.Dispose();
                Assert.False(a.Hidden || b.Hidden);
                Assert.Equal(ControllerState.Running, controller.State);
                Assert.Throws<NotSupportedException>(() => VisibilityHelper.HideAndStop(42));
            });
        }
    }
}
