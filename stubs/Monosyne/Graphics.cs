// Stand-in for the Monosyne engine's graphics layer (the engine cannot be had): projection and viewport maths, states, and a batch that records drawn text; no rendering.
using System;
using System.Collections.Generic;
using Monosyne.Graphics.States;
using Monosyne.Src.Graphics;
using Monosyne.Utils.RenderSupportRender;

namespace Monosyne.Graphics
{
    public enum AspectMode
    {
        Auto,
        UniformToFit
    }

    [Flags]
    public enum ClearPlane
    {
        Color = 1,
        Depth = 2,
        Stencil = 4
    }

    public enum TextureFunction
    {
        Modulate
    }

    public abstract class Effect
    {
    }

    public class VertexColor : Effect
    {
        public VertexColor(RenderSupport renderSupport)
        {
        }

        public TextureFunction TextureFunction { get; set; }
    }

    /// <summary>A texture's size; it holds no pixels.</summary>
    public class Texture2D
    {
        internal Texture2D(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }

    /// <summary>A screen area, in pixels.</summary>
    public struct ViewPort : IEquatable<ViewPort>
    {
        private ViewPort(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        internal int X { get; }

        internal int Y { get; }

        internal int Width { get; }

        internal int Height { get; }

        /// <summary>
        /// Auto: the whole area. UniformToFit: the largest rectangle of the projection's aspect,
        /// centred in the area.
        /// </summary>
        public static ViewPort CreateViewPort(int x, int y, int width, int height, RectangleF projection, AspectMode mode)
        {
            if (mode == AspectMode.Auto || projection.Width <= 0 || projection.Height <= 0)
            {
                return new ViewPort(x, y, width, height);
            }
            var scale = Math.Min(width / projection.Width, height / projection.Height);
            var fitWidth = (int)Math.Round(projection.Width * scale);
            var fitHeight = (int)Math.Round(projection.Height * scale);
            return new ViewPort(x + (width - fitWidth) / 2, y + (height - fitHeight) / 2, fitWidth, fitHeight);
        }

        /// <summary>Maps a screen point inside this viewport onto the projection.</summary>
        internal Vector2D ToProjection(Vector2D screenPoint, RectangleF projection)
        {
            return new Vector2D(
                projection.X + (screenPoint.X - X) * projection.Width / Width,
                projection.Y + (screenPoint.Y - Y) * projection.Height / Height);
        }

        public bool Equals(ViewPort other)
        {
            return X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;
        }

        public override bool Equals(object obj)
        {
            return obj is ViewPort && Equals((ViewPort)obj);
        }

        public override int GetHashCode()
        {
            return ((X * 397 ^ Y) * 397 ^ Width) * 397 ^ Height;
        }

        public override string ToString()
        {
            return string.Format("ViewPort[{0}, {1}, {2}x{3}]", X, Y, Width, Height);
        }
    }

    public class GraphicsDevice
    {
        internal GraphicsDevice()
        {
        }

        /// <summary>Raised when the device is (re)created; the stand-in's device never is.</summary>
        public event Action DeviceReady;

        public T CreateState<T>(ProjectionDescription description) where T : ProjectionState
        {
            return (T)new ProjectionState(description);
        }

        public void Clear(ClearPlane planes, Color color, float depth, int stencil)
        {
            // Nothing is rendered, so there is nothing to clear; Game.Tick empties the QuadBatch.
        }
    }

    /// <summary>What a frame is drawn with. Starts with the projection and viewport of the whole screen.</summary>
    public class RenderSupport
    {
        internal RenderSupport(int width, int height)
        {
            DefaultProjectionState = new ProjectionState(ProjectionDescription.TwoDimensional(new RectangleF(0, 0, width, height)));
            DefaultRasterizerContext = new RasterizerContext(ViewPort.CreateViewPort(0, 0, width, height, default(RectangleF), AspectMode.Auto));
        }

        public BatchStateManager BatchStateManager { get; } = new BatchStateManager();

        public BlendStatesManager BlendStatesManager { get; } = new BlendStatesManager();

        public RasterizerContextBuilder RasterizerContextBuilder { get; } = new RasterizerContextBuilder();

        public ProjectionState DefaultProjectionState { get; set; }

        public RasterizerContext DefaultRasterizerContext { get; set; }

        public QuadBatch QuadBatch { get; } = new QuadBatch();
    }
}

namespace Monosyne.Graphics.States
{
    using Monosyne.Graphics;

    public class BlendState
    {
        internal BlendState()
        {
        }
    }

    public class ProjectionDescription
    {
        private ProjectionDescription(RectangleF parallelProjection)
        {
            ParallelProjection = parallelProjection;
        }

        public RectangleF ParallelProjection { get; }

        public static ProjectionDescription TwoDimensional(RectangleF projection)
        {
            return new ProjectionDescription(projection);
        }
    }

    public class ProjectionState
    {
        internal ProjectionState(ProjectionDescription description)
        {
            Description = description;
        }

        public ProjectionDescription Description { get; }
    }

    public class RasterizerContextDescription
    {
        public ViewPort ViewPort { get; set; }

        public bool ViewPortEnable { get; set; }
    }

    public class RasterizerContext
    {
        internal RasterizerContext(ViewPort viewPort)
        {
            ViewPort = viewPort;
        }

        public ViewPort ViewPort { get; }
    }
}

namespace Monosyne.Utils.RenderSupportRender
{
    using Monosyne.Graphics;
    using Monosyne.Graphics.States;

    /// <summary>A stack of (blend state, effect) pairs.</summary>
    public class BatchStateManager
    {
        private readonly Stack<KeyValuePair<BlendState, Effect>> _states = new Stack<KeyValuePair<BlendState, Effect>>();

        internal BatchStateManager()
        {
        }

        public void PushStates(BlendState blendState, Effect effect)
        {
            _states.Push(new KeyValuePair<BlendState, Effect>(blendState, effect));
        }

        public void PopStates()
        {
            _states.Pop();
        }
    }

    public class BlendStatesManager
    {
        internal BlendStatesManager()
        {
        }

        public BlendState AlphaBlend { get; } = new BlendState();
    }

    public class RasterizerContextBuilder
    {
        internal RasterizerContextBuilder()
        {
        }

        public RasterizerContext Build(RasterizerContextDescription description)
        {
            return new RasterizerContext(description.ViewPort);
        }
    }
}

namespace Monosyne.Src.Graphics
{
    /// <summary>Records the text drawn in the current frame; Game.Tick empties it at the start of each frame.</summary>
    public class QuadBatch
    {
        private readonly List<DrawnText> _texts = new List<DrawnText>();

        internal QuadBatch()
        {
        }

        /// <summary>Host side: the text drawn so far in this frame.</summary>
        public IReadOnlyList<DrawnText> Texts
        {
            get { return _texts; }
        }

        public void DrawText(string text, Vector2D position, Color color)
        {
            _texts.Add(new DrawnText(text, position, color));
        }

        internal void Clear()
        {
            _texts.Clear();
        }
    }

    public class DrawnText
    {
        internal DrawnText(string text, Vector2D position, Color color)
        {
            Text = text;
            Position = position;
            Color = color;
        }

        public string Text { get; }

        public Vector2D Position { get; }

        public Color Color { get; }
    }
}
