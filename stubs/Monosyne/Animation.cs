// Stand-in for the Monosyne engine's animation helpers (the engine cannot be had): actions driven by frame pulses, interpolation and easing.
using System;
using System.Threading;
using Monosyne.Actions;

namespace Monosyne.Actions
{
    public abstract class AbstractAction
    {
        internal abstract void Begin();

        /// <summary>Advances by `milliseconds`; true once the action has finished.</summary>
        internal abstract bool Update(float milliseconds);

        internal abstract void End();
    }

    /// <summary>Drives Action on the pulser's frame pulses from Start() until it ends or Stop().</summary>
    public class ActionActivator
    {
        private readonly IFramePulse _pulser;
        private bool _running;

        public ActionActivator(IFramePulse pulser)
        {
            _pulser = pulser;
        }

        public AbstractAction Action { get; set; }

        /// <summary>Starts the current Action from its beginning.</summary>
        public void Start()
        {
            Action?.Begin();
            if (!_running)
            {
                _running = true;
                _pulser.FramePulsate += OnPulse;
            }
        }

        public void Stop()
        {
            if (_running)
            {
                _running = false;
                _pulser.FramePulsate -= OnPulse;
            }
        }

        /// <summary>Jumps the current Action to its end and stops driving it.</summary>
        public void End()
        {
            Stop();
            Action?.End();
        }

        private void OnPulse(float milliseconds)
        {
            var action = Action;
            if (action == null || action.Update(milliseconds))
            {
                if (Action == action)
                {
                    Stop();
                }
            }
        }
    }
}

namespace Monosyne.Actions.Interval
{
    /// <summary>
    /// Over `time` ms raises ValueChange(interpolation(from, to, timeFunction(t / time))) each
    /// pulse; when the time has run out, raises ValueChange(to) and then Done.
    /// </summary>
    public class InterpolateIntervalAction<T> : AbstractAction
    {
        private float _time;
        private T _from;
        private T _to;
        private Func<T, T, float, T> _interpolation;
        private Func<float, float> _timeFunction = t => t;
        private float _elapsed;
        private bool _finished;

        public event Action<T> ValueChange;

        public event Action Done;

        public InterpolateIntervalAction<T> WithParameters(float time, T from, T to, Func<T, T, float, T> interpolation)
        {
            _time = time;
            _from = from;
            _to = to;
            _interpolation = interpolation;
            return this;
        }

        public InterpolateIntervalAction<T> WithTimeFunction(Func<float, float> timeFunction)
        {
            _timeFunction = timeFunction;
            return this;
        }

        internal override void Begin()
        {
            _elapsed = 0f;
            _finished = false;
        }

        internal override bool Update(float milliseconds)
        {
            if (_finished)
            {
                return true;
            }
            _elapsed += milliseconds;
            if (_elapsed >= _time)
            {
                End();
                return true;
            }
            ValueChange?.Invoke(_interpolation(_from, _to, _timeFunction(_elapsed / _time)));
            return false;
        }

        internal override void End()
        {
            if (_finished)
            {
                return;
            }
            _finished = true;
            ValueChange?.Invoke(_to);
            Done?.Invoke();
        }
    }
}

namespace Monosyne.Utils
{
    /// <summary>Runs the action on the first Dispose().</summary>
    public class DisposableSource : IDisposable
    {
        private Action _onDispose;

        public DisposableSource(Action onDispose)
        {
            _onDispose = onDispose;
        }

        public void Dispose()
        {
            Interlocked.Exchange(ref _onDispose, null)?.Invoke();
        }
    }

    public static class MathHelper
    {
        public static float LinearInterpolation(float from, float to, float amount)
        {
            return from + (to - from) * amount;
        }

        public static double LinearInterpolation(double from, double to, float amount)
        {
            return from + (to - from) * amount;
        }
    }
}

namespace Monosyne.Utils.Tweeners
{
    public static class Cubic
    {
        public static float EaseInOnUnitInterval(float t)
        {
            return t * t * t;
        }
    }

    public static class Elastic
    {
        /// <summary>Elastic ease-out of period p: overshoots 1 and settles; 0 at 0, 1 at 1.</summary>
        public static float EaseOutOnUnitInterval(float t, float p)
        {
            if (t <= 0f)
            {
                return 0f;
            }
            if (t >= 1f)
            {
                return 1f;
            }
            var s = p / 4f;
            return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - s) * (2 * Math.PI) / p) + 1);
        }
    }
}
