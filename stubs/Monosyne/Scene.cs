// Stand-in for the Monosyne engine's scene graph (the engine cannot be had): components, scene objects and their renderers' settings; no rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using Monosyne.Components;
using Monosyne.Events;
using Monosyne.Graphics;
using Monosyne.Graphics.States;
using Monosyne.Models;
using Monosyne.Renderers;

namespace Monosyne.Components
{
    public enum ComponentRemoveMode
    {
        DefaultDispose,
        Detach,
        Dispose,
        RemoveAndDestroy
    }

    public class GameComponent : IDisposable
    {
        public GameComponent(Game game)
        {
            Game = game;
        }

        public Game Game { get; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>A disposed component leaves the game's component list.</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Game?.ForgetComponent(this);
            }
        }
    }
}

namespace Monosyne.Models
{
    /// <summary>
    /// Where an object sits in its parent: a point p of the object maps to
    /// (p - Origin) * Scale + Position.
    /// </summary>
    public class TransformModel
    {
        public Vector2D Position { get; set; }

        public Vector2D Origin { get; set; }

        public Vector2D Scale { get; set; } = new Vector2D(1f, 1f);

        public Color Color { get; set; } = Color.White;

        internal Matrix2D ToParent()
        {
            return new Matrix2D(Scale, Position - Origin * Scale);
        }
    }
}

namespace Monosyne.Scene.V2
{
    public class SceneObject : GameComponent, IEventListener
    {
        private readonly List<SceneObject> _children = new List<SceneObject>();
        private readonly List<IDisposable> _owned = new List<IDisposable>();
        private readonly List<IEventFilter> _eventFilters = new List<IEventFilter>();
        private bool _initialized;
        private bool _disposed;

        public SceneObject(Game game)
            : base(game)
        {
        }

        public event Action<SceneObject, AbstractTouchEvent> TouchEvent;

        public SceneObject Parent { get; private set; }

        /// <summary>The live list of children, in insertion order.</summary>
        public IList<SceneObject> Children
        {
            get { return _children; }
        }

        public ICollection<IEventFilter> EventFilters
        {
            get { return _eventFilters; }
        }

        public string Id { get; set; }

        public Size Size { get; set; }

        /// <summary>Higher draws on top.</summary>
        public int DrawOrder { get; set; }

        public bool Hidden { get; set; }

        public bool Visible { get; set; } = true;

        /// <summary>An inactive object is neither drawn nor touched.</summary>
        public bool Active { get; set; } = true;

        public TransformModel TransformModel { get; } = new TransformModel();

        public bool IsTouchable { get; set; }

        /// <summary>The touch area in the object's own coordinates.</summary>
        public Rectangle TouchableArea { get; set; }

        public IFramePulse FramePulse
        {
            get { return Game.FramePulse; }
        }

        public RenderSupport RenderSupport
        {
            get { return Game.RenderSupport; }
        }

        internal bool IsDrawn
        {
            get { return Visible && Active && !Hidden; }
        }

        /// <summary>Sets the parent, appends, calls OnChildAdded and initializes the child when this is initialized.</summary>
        public void AddChild(SceneObject child)
        {
            child.Parent?.RemoveChild(child);
            child.Parent = this;
            _children.Add(child);
            OnChildAdded(child);
            if (_initialized)
            {
                child.Initialize();
            }
        }

        /// <summary>Detaches the child; it is not disposed.</summary>
        public void RemoveChild(SceneObject child)
        {
            RemoveChild(child, ComponentRemoveMode.Detach);
        }

        /// <summary>Removes the child and disposes it unless mode is Detach.</summary>
        public void RemoveChild(SceneObject child, ComponentRemoveMode mode)
        {
            if (!_children.Remove(child))
            {
                return;
            }
            child.Parent = null;
            OnChildRemoved(child, mode);
            if (mode != ComponentRemoveMode.Detach)
            {
                child.Dispose();
            }
        }

        public void RemoveAllChildren(ComponentRemoveMode mode)
        {
            foreach (var child in _children.ToList())
            {
                RemoveChild(child, mode);
            }
        }

        /// <summary>Detaches all children and returns them.</summary>
        public List<SceneObject> ExtractChildren()
        {
            var children = _children.ToList();
            foreach (var child in children)
            {
                RemoveChild(child);
            }
            return children;
        }

        /// <summary>The transform from this object's coordinates to the screen's (the projection's).</summary>
        public Matrix2D CalculateTransformModel()
        {
            var toParent = TransformModel.ToParent();
            return Parent == null ? toParent : Parent.CalculateTransformModel().Then(toParent);
        }

        public T AddOwnerhip<T>(T obj) where T : IDisposable
        {
            _owned.Add(obj);
            return obj;
        }

        public T RemoveOwnership<T>(T obj) where T : IDisposable
        {
            _owned.Remove(obj);
            return obj;
        }

        /// <summary>Runs OnInitialize once, then initializes the children.</summary>
        public void Initialize()
        {
            if (_initialized)
            {
                return;
            }
            _initialized = true;
            OnInitialize();
            foreach (var child in _children.ToList())
            {
                child.Initialize();
            }
        }

        /// <summary>Runs OnDeinitialize and OnInitialize again on an initialized object.</summary>
        public void ReInitialize()
        {
            if (!_initialized)
            {
                return;
            }
            OnDeinitialize();
            OnInitialize();
        }

        /// <summary>Draws the visible, active children in DrawOrder.</summary>
        public virtual void Draw(GameTime time, RenderSupport renderSupport)
        {
            foreach (var child in _children.OrderBy(c => c.DrawOrder).ToList())
            {
                if (child.IsDrawn)
                {
                    child.Draw(time, renderSupport);
                }
            }
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnDeinitialize()
        {
        }

        protected virtual void OnChildAdded(SceneObject component)
        {
        }

        protected virtual void OnChildRemoved(SceneObject component, ComponentRemoveMode mode)
        {
        }

        /// <summary>Leaves the parent, disposes the children and what this owns, and deinitializes.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _disposed = true;
                Parent?.RemoveChild(this, ComponentRemoveMode.Dispose);
                foreach (var child in _children.ToList())
                {
                    RemoveChild(child, ComponentRemoveMode.Dispose);
                }
                if (_initialized)
                {
                    _initialized = false;
                    OnDeinitialize();
                }
                foreach (var owned in _owned.ToList())
                {
                    owned.Dispose();
                }
                _owned.Clear();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Offers a touch to this subtree: this object's filters first (one returning true stops the
        /// touch), then the children from the top-most down, then this object's TouchEvent when it is
        /// touchable and the touch is inside its TouchableArea. Returns true once the touch is stopped
        /// or accepted.
        /// </summary>
        internal bool OfferTouch(Events.TouchEvent touch)
        {
            if (!IsDrawn)
            {
                return false;
            }
            foreach (var filter in _eventFilters.ToList())
            {
                if (filter.FilterEvent(this, touch))
                {
                    return true;
                }
            }
            foreach (var child in _children.OrderBy(c => c.DrawOrder).Reverse().ToList())
            {
                if (child.OfferTouch(touch))
                {
                    return true;
                }
            }
            if (IsTouchable && Contains(touch.Touch.Location))
            {
                TouchEvent?.Invoke(this, touch);
                return touch.IsAccepted;
            }
            return false;
        }

        private bool Contains(Vector2D point)
        {
            var transform = CalculateTransformModel();
            var area = TouchableArea;
            var a = transform.TransformVector(area.Position);
            var b = transform.TransformVector(new Vector2D(area.Right, area.Bottom));
            return point.X >= Math.Min(a.X, b.X) && point.X < Math.Max(a.X, b.X)
                && point.Y >= Math.Min(a.Y, b.Y) && point.Y < Math.Max(a.Y, b.Y);
        }
    }

    /// <summary>Draws TextureRenderer.Texture with Effect (nothing is rendered).</summary>
    public class TextureSceneObject : SceneObject
    {
        public TextureSceneObject(Game game)
            : base(game)
        {
        }

        public Effect Effect { get; set; }

        public TextureRenderer TextureRenderer { get; } = new TextureRenderer();
    }

    /// <summary>
    /// Renders its children into a Width x Height texture: the texture is made when the object is
    /// initialized or re-initialized, and Renderer.TextureReady is raised with it then and after
    /// each frame its children were drawn.
    /// </summary>
    public class RenderTargetSceneObject : SceneObject
    {
        private Texture2D _texture;

        public RenderTargetSceneObject(Game game)
            : base(game)
        {
        }

        public RenderTargetRenderer Renderer { get; } = new RenderTargetRenderer();

        public int Width { get; set; }

        public int Height { get; set; }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            _texture = new Texture2D(Width, Height);
            Renderer.RaiseTextureReady(_texture);
        }

        protected override void OnDeinitialize()
        {
            _texture = null;
            base.OnDeinitialize();
        }

        public override void Draw(GameTime time, RenderSupport renderSupport)
        {
            base.Draw(time, renderSupport);
            if (_texture != null)
            {
                Renderer.RaiseTextureReady(_texture);
            }
        }
    }

    /// <summary>Draws a sprite with NormalSpriteRenderer and BlendState (nothing is rendered).</summary>
    public class SpriteRendererSceneObject : SceneObject
    {
        public SpriteRendererSceneObject(Game game)
            : base(game)
        {
        }

        public BlendState BlendState { get; set; }

        public SpriteRenderer NormalSpriteRenderer { get; } = new SpriteRenderer();
    }

    /// <summary>Shows the frame sheet it refers to (null shows nothing); the sheet is not owned.</summary>
    public class SpriteReferenceSceneObject : SpriteRendererSceneObject
    {
        public SpriteReferenceSceneObject(Game game)
            : base(game)
        {
        }

        public SpriteFrameSheet SpriteFrameSheetReference { get; set; }
    }
}

namespace Monosyne.Ext.Scene
{
    using Monosyne.Scene.V2;

    /// <summary>A dark layer of opacity Fade (0..1) over FadeRectangle, beneath its children.</summary>
    public class FadeSceneObject : SceneObject
    {
        public FadeSceneObject(Game game, float fade)
            : base(game)
        {
            Fade = fade;
        }

        public float Fade { get; set; }

        public RectangleF FadeRectangle { get; set; }
    }
}

namespace Monosyne.Renderers
{
    public enum StretchMode
    {
        Fit,
        Stretch
    }

    public class SpriteRenderer
    {
        internal SpriteRenderer()
        {
        }

        public StretchMode StretchMode { get; set; }
    }

    public class TextureRenderer
    {
        internal TextureRenderer()
        {
        }

        public Texture2D Texture { get; set; }
    }

    public class RenderTargetRenderer
    {
        internal RenderTargetRenderer()
        {
        }

        public event Action<Texture2D> TextureReady;

        public Rectangle CoordinateSystem { get; set; }

        internal void RaiseTextureReady(Texture2D texture)
        {
            TextureReady?.Invoke(texture);
        }
    }
}
