// Stand-in for the Monosyne engine's game loop (the engine cannot be had): the host drives frames with Initialize() and Tick(ms); nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Monosyne.Components;
using Monosyne.Events;
using Monosyne.Ext.Utils;
using Monosyne.Graphics;
using Monosyne.Platform;
using Monosyne.Scene.V2;
using Monosyne.Src.Utils;
using Monosyne.Threading;

namespace Monosyne
{
    public interface IFramePulse
    {
        /// <summary>Raised once per frame with the frame time in milliseconds.</summary>
        event Action<float> FramePulsate;
    }

    public interface IThreadEnvironment
    {
        SynchronizationContext SynchronizationContext { get; }

        TaskScheduler TaskScheduler { get; }

        int ManagedThreadId { get; }

        /// <summary>Queues the action to the game thread; it never runs inline.</summary>
        void MarshalAsync(Action action);
    }

    public class GameTime
    {
        internal GameTime()
        {
        }
    }

    internal sealed class PulseSource : IFramePulse
    {
        public event Action<float> FramePulsate;

        internal void Raise(float milliseconds)
        {
            FramePulsate?.Invoke(milliseconds);
        }
    }

    public static class GameTimer
    {
        private static IFramePulse _defaultPulser;

        public static void SetDefaultPulser(IFramePulse pulser)
        {
            _defaultPulser = pulser;
        }

        /// <summary>
        /// Completes once the pulser (the default one when null) has pulsed `time`; cancels with
        /// OperationCanceledException.
        /// </summary>
        public static Task Wait(TimeSpan time, IFramePulse pulser, CancellationToken cancellationToken)
        {
            pulser = pulser ?? _defaultPulser ?? throw new ArgumentNullException(nameof(pulser));
            if (time <= TimeSpan.Zero)
            {
                return Task.CompletedTask;
            }
            var completion = new TaskCompletionSource<bool>();
            var left = time.TotalMilliseconds;
            var registration = default(CancellationTokenRegistration);
            Action<float> onPulse = null;
            onPulse = ms =>
            {
                left -= ms;
                if (left <= 0)
                {
                    pulser.FramePulsate -= onPulse;
                    registration.Dispose();
                    completion.TrySetResult(true);
                }
            };
            pulser.FramePulsate += onPulse;
            registration = cancellationToken.Register(() =>
            {
                pulser.FramePulsate -= onPulse;
                completion.TrySetCanceled(cancellationToken);
            });
            return completion.Task;
        }
    }

    /// <summary>
    /// The game. Host side: Initialize() once, then Tick(ms) per frame; the thread calling them is
    /// the game thread. A frame runs what was queued to the game thread before it, then the
    /// ExecuteOnNextFrame actions queued before it, raises FramePulse (unless paused), clears the
    /// QuadBatch and calls OnRenderFrame.
    /// </summary>
    public class Game : IDisposable
    {
        private readonly GameThreadQueue _thread;
        private readonly PulseSource _pulse = new PulseSource();
        private readonly List<GameComponent> _components = new List<GameComponent>();
        private readonly List<Action> _nextFrame = new List<Action>();
        private bool _initialized;
        private bool _paused;
        private bool _disposed;

        protected Game(IPlatform platform)
        {
            Platform = platform;
            _thread = (GameThreadQueue)platform.GameThreadEnvironment;
            var mode = platform.GameView.CurrentDisplayMode;
            RenderSupport = new RenderSupport(mode.Width, mode.Height);
            DisposeCollector = new DisposeCollector();
            // A tap is queued to the game thread and dispatched to the scene in the next Tick.
            platform.TouchPanel.Tapped += OnTapped;
        }

        public IPlatform Platform { get; }

        public GameView GameView
        {
            get { return Platform.GameView; }
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return Platform.GraphicsDevice; }
        }

        public IFramePulse FramePulse
        {
            get { return _pulse; }
        }

        public RenderSupport RenderSupport { get; }

        public DisposeCollector DisposeCollector { get; }

        public RectangleF GetCurrentProjection()
        {
            return RenderSupport.DefaultProjectionState.Description.ParallelProjection;
        }

        public ViewPort GetCurrentViewPort()
        {
            return RenderSupport.DefaultRasterizerContext.ViewPort;
        }

        /// <summary>Runs the action at the start of the next frame (on the game thread).</summary>
        public void ExecuteOnNextFrame(Action action)
        {
            lock (_nextFrame)
            {
                _nextFrame.Add(action);
            }
        }

        public void AddComponent(GameComponent component)
        {
            _components.Add(component);
            if (_initialized)
            {
                (component as SceneObject)?.Initialize();
            }
        }

        public void RemoveComponent(GameComponent component, ComponentRemoveMode mode)
        {
            if (_components.Remove(component) && mode != ComponentRemoveMode.Detach)
            {
                component.Dispose();
            }
        }

        internal void ForgetComponent(GameComponent component)
        {
            _components.Remove(component);
        }

        /// <summary>Host side: runs OnInitialize once, then initializes the components added so far.</summary>
        public void Initialize()
        {
            if (_initialized)
            {
                return;
            }
            RunOnGameThread(() =>
            {
                OnInitialize();
                _initialized = true;
                foreach (var component in _components.ToList())
                {
                    (component as SceneObject)?.Initialize();
                }
            });
        }

        /// <summary>Host side: one frame of `milliseconds` on the calling thread.</summary>
        public void Tick(float milliseconds)
        {
            RunOnGameThread(() =>
            {
                _thread.RunPending();
                List<Action> actions;
                lock (_nextFrame)
                {
                    actions = _nextFrame.ToList();
                    _nextFrame.Clear();
                }
                foreach (var action in actions)
                {
                    action();
                }
                if (!_paused)
                {
                    _pulse.Raise(milliseconds);
                }
                RenderSupport.QuadBatch.Clear();
                OnRenderFrame(new GameTime(), RenderSupport);
            });
        }

        public virtual void Pause()
        {
            _paused = true;
        }

        public virtual void Resume()
        {
            _paused = false;
        }

        protected virtual void OnInitialize()
        {
        }

        /// <summary>Draws the visible, active scene components (and their children) in DrawOrder.</summary>
        protected virtual void OnRenderFrame(GameTime time, RenderSupport renderSupport)
        {
            foreach (var sceneObject in _components.OfType<SceneObject>().OrderBy(o => o.DrawOrder).ToList())
            {
                if (sceneObject.IsDrawn)
                {
                    sceneObject.Draw(time, renderSupport);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing || _disposed)
            {
                return;
            }
            _disposed = true;
            Platform.TouchPanel.Tapped -= OnTapped;
            foreach (var component in _components.ToList())
            {
                component.Dispose();
            }
            _components.Clear();
            DisposeCollector.DisposeAll();
            Guard.Unregister(_thread);
        }

        private void RunOnGameThread(Action action)
        {
            _thread.ManagedThreadId = Environment.CurrentManagedThreadId;
            Guard.Register(_thread);
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(_thread.SynchronizationContext);
            try
            {
                action();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        private void OnTapped(Vector2D screenPoint)
        {
            _thread.MarshalAsync(() => DispatchTouch(screenPoint));
        }

        /// <summary>
        /// Offers the touch, mapped onto the projection, to the components from the top-most down;
        /// see SceneObject.OfferTouch.
        /// </summary>
        private void DispatchTouch(Vector2D screenPoint)
        {
            var touch = new TouchEvent(GetCurrentViewPort().ToProjection(screenPoint, GetCurrentProjection()));
            foreach (var sceneObject in _components.OfType<SceneObject>().OrderBy(o => o.DrawOrder).Reverse().ToList())
            {
                if (sceneObject.OfferTouch(touch))
                {
                    return;
                }
            }
        }
    }
}
