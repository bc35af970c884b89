// Stand-in for the Monosyne engine's events and touch input (the engine cannot be had): taps from the host become touch events.
using System;
using System.Threading;
using Monosyne.Events;
using Monosyne.Graphics;

namespace Monosyne.Events
{
    public abstract class Event
    {
        internal bool IsAccepted { get; private set; }

        /// <summary>Marks the event handled, which stops its dispatch.</summary>
        public void Accept()
        {
            IsAccepted = true;
        }
    }

    public abstract class AbstractTouchEvent : Event
    {
    }

    public class TouchEvent : AbstractTouchEvent
    {
        /// <summary>A touch at a point of the projection (coordinate system).</summary>
        internal TouchEvent(Vector2D location)
        {
            Touch = new Touch(location);
        }

        public Touch Touch { get; }
    }

    public class Touch
    {
        internal Touch(Vector2D location)
        {
            Location = location;
        }

        public Vector2D Location { get; }
    }

    public interface IEventListener
    {
    }

    public interface IEventFilter
    {
        /// <summary>Returning true stops the event.</summary>
        bool FilterEvent(IEventListener listener, Event e);
    }
}

namespace Monosyne.Input
{
    /// <summary>
    /// The touch panel. Host side: Tap(x, y) is a tap at a screen point, ignored while disabled.
    /// A tap flows synchronously to the subscribers (the Game and any GesturesTranslator), which
    /// queue their work to the game thread: it is delivered in the next Game.Tick.
    /// </summary>
    public class TouchPanel
    {
        internal TouchPanel()
        {
        }

        internal event Action<Vector2D> Tapped;

        public bool IsEnabled { get; set; } = true;

        public void Tap(int x, int y)
        {
            if (IsEnabled)
            {
                Tapped?.Invoke(new Vector2D(x, y));
            }
        }
    }

    public class Gesture
    {
        internal Gesture()
        {
        }

        internal bool IsRetained { get; private set; }

        /// <summary>Turns the recognizer on.</summary>
        public void Retain()
        {
            IsRetained = true;
        }
    }

    public class GesturesGroup
    {
        internal GesturesGroup()
        {
        }

        public Gesture LongTap { get; } = new Gesture();

        public Gesture Swipe { get; } = new Gesture();

        public Gesture Tap { get; } = new Gesture();
    }

    /// <summary>
    /// Turns the panel's taps, while GesturesGroup.Tap is retained, into TouchEvents at the
    /// screen point mapped through ViewPort onto CoordinateSystem, and raises Translated with them
    /// through the given SynchronizationContext.
    /// </summary>
    public class GesturesTranslator : IDisposable
    {
        private readonly TouchPanel _touchPanel;
        private readonly SynchronizationContext _context;

        public GesturesTranslator(TouchPanel touchPanel, SynchronizationContext context, RectangleF coordinateSystem, ViewPort viewPort)
        {
            _touchPanel = touchPanel;
            _context = context;
            CoordinateSystem = coordinateSystem;
            ViewPort = viewPort;
            _touchPanel.Tapped += OnTapped;
        }

        public event Action<Event> Translated;

        public GesturesGroup GesturesGroup { get; } = new GesturesGroup();

        public RectangleF CoordinateSystem { get; set; }

        public ViewPort ViewPort { get; set; }

        public void Dispose()
        {
            _touchPanel.Tapped -= OnTapped;
        }

        private void OnTapped(Vector2D screenPoint)
        {
            if (!GesturesGroup.Tap.IsRetained)
            {
                return;
            }
            var touch = new TouchEvent(ViewPort.ToProjection(screenPoint, CoordinateSystem));
            _context.Post(_ => Translated?.Invoke(touch), null);
        }
    }
}
