/*
 * Filters touch events against a set of rectangles. Touches inside any rectangle pass through;
 * touches outside raise TouchOutsideAllowedAreas and, in exclusive mode, are accepted and blocked.
 * Rectangles are either passed in directly or computed once at construction from each scene
 * object's touchable area or full size, mapped through its parent's transform. Later movement of
 * those objects is therefore not reflected.
 */
using System;
using System.Linq;
using Monosyne;
using Monosyne.Events;
using Monosyne.Ext;
using Monosyne.Models;
using Monosyne.Scene.V2;
using XLog;

using SceneObject = Monosyne.Scene.V2.SceneObject;

namespace SYDENOR.Common
{
    public class RectangularTouchFilter : IEventFilter
    {
        private readonly Rectangle[] _rects;
        private readonly string _name;
        private readonly bool _exclusive;

        private static readonly Logger Log = LogManager.Default.GetLogger("RectangularTouchFilter");
        private static readonly Random Rand = new Random();

        public enum Mode
        {
            TouchArea,
            Size
        }

        protected Rectangle[] Rects
        {
            get { return _rects; }
        }

        /// <summary>
        /// Unnamed filters get a random four-digit name, so 7 becomes "0007"; the name is used only
        /// in the log message.
        /// </summary>
        public RectangularTouchFilter(Mode mode, params SceneObject[] objects): this(mode, Rand.Next(1000).ToString("D4"), true, objects)
        {
        }

        public event Action TouchOutsideAllowedAreas = () => { };

        public RectangularTouchFilter(Mode mode, string name, bool exclusive = true, params SceneObject[] objects)
        {
            _name = name;
            _exclusive = exclusive;
            _rects = objects.Select(o => CalculateRectangle(o, mode)).ToArray();
        }

        private Rectangle CalculateRectangle(SceneObject sceneObject, Mode mode)
        {
            // The object must have a Parent. Only the parent's accumulated transform is taken
            // here, because the object's own position, origin and scale are applied by hand below.
            var transform = sceneObject.Parent.CalculateTransformModel();
            Vector2D pos, size;
            if (mode == Mode.TouchArea)
            {
                var touchablePosition = sceneObject.TransformModel.Position - sceneObject.TransformModel.Origin + sceneObject.TouchableArea.Position;

                pos = transform.TransformVector(touchablePosition);
                // Size is the far corner mapped through the transform minus the mapped near
                // corner; for example, a 100x50 area at scale 2 spans 200x100 before the parent
                // transform.
                size = transform.TransformVector(new Vector2D(sceneObject.TouchableArea.Width, sceneObject.TouchableArea.Height) * sceneObject.TransformModel.Scale + touchablePosition) - pos;
            }
            else
            {
                var topLeft = sceneObject.TransformModel.Position - sceneObject.TransformModel.Origin;
                pos = transform.TransformVector(topLeft);
                size = transform.TransformVector(new Vector2D(sceneObject.Size.Width, sceneObject.Size.Height) * sceneObject.TransformModel.Scale + topLeft) - pos;
            }
            // Casting to int truncates fractional widths and heights toward zero.
            return new Rectangle(pos, new Size((int)size.X, (int)size.Y));
        }

        /// <summary>
        /// This constructor leaves _name null and _exclusive false, so outside touches raise the
        /// event but are never consumed.
        /// </summary>
        public RectangularTouchFilter(params Rectangle[] rects)
        {
            _rects = rects;
        }

        public virtual bool FilterEvent(IEventListener listener, Event e)
        {
            var te = e as TouchEvent;
            if (te != null)
            {
                foreach (var rect in _rects)
                {
                    if (rect.Contains(te.Touch.Location))
                    {
                        // Returning false lets the touch continue to the listener.
                        return false;
                    }
                }
                Log.Debug(string.Format("TouchOutsideAllowedAreas invoked in {0}", _name));
                TouchOutsideAllowedAreas();
                if (_exclusive)
                {
                    e.Accept();
                    return true;
                }
            }
            // Events that are not touches are never filtered.
            return false;
        }
    }
}
