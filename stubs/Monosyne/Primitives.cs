// Stand-in for the Monosyne engine's value types (the engine cannot be had): vectors, sizes, rectangles, colours, 2D transforms.
using System;

namespace Monosyne
{
    public struct Unit
    {
        public static readonly Unit Nothing = new Unit();
    }

    public struct Vector2D
    {
        public static readonly Vector2D Zero = new Vector2D(0f, 0f);

        public float X;
        public float Y;

        public Vector2D(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2D operator +(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X + b.X, a.Y + b.Y);
        }

        public static Vector2D operator -(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X - b.X, a.Y - b.Y);
        }

        public static Vector2D operator *(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X * b.X, a.Y * b.Y);
        }
    }

    /// <summary>
    /// A scale-and-translate transform: v * Scale + Translation.
    /// </summary>
    public struct Matrix2D
    {
        public static readonly Matrix2D Identity = new Matrix2D(new Vector2D(1f, 1f), Vector2D.Zero);

        private readonly Vector2D _scale;
        private readonly Vector2D _translation;

        internal Matrix2D(Vector2D scale, Vector2D translation)
        {
            _scale = scale;
            _translation = translation;
        }

        public Vector2D TransformVector(Vector2D v)
        {
            return v * _scale + _translation;
        }

        /// <summary>
        /// The transform that applies inner first, then this one.
        /// </summary>
        internal Matrix2D Then(Matrix2D inner)
        {
            return new Matrix2D(inner._scale * _scale, TransformVector(inner._translation));
        }
    }

    public struct Size : IEquatable<Size>
    {
        public static readonly Size Empty = new Size(0, 0);

        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        public bool IsZero
        {
            get { return Width == 0 && Height == 0; }
        }

        public bool Equals(Size other)
        {
            return Width == other.Width && Height == other.Height;
        }

        public override bool Equals(object obj)
        {
            return obj is Size && Equals((Size)obj);
        }

        public override int GetHashCode()
        {
            return Width * 397 ^ Height;
        }

        public override string ToString()
        {
            return string.Format("{0}x{1}", Width, Height);
        }
    }

    public struct SizeF
    {
        public SizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; }

        public float Height { get; }
    }

    public struct Rectangle : IEquatable<Rectangle>
    {
        public Rectangle(int x, int y, int width, int height)
        {
            Left = x;
            Top = y;
            Width = width;
            Height = height;
        }

        public Rectangle(Vector2D position, Size size)
            : this((int)position.X, (int)position.Y, size.Width, size.Height)
        {
        }

        public int Left { get; }

        public int Top { get; }

        public int Width { get; }

        public int Height { get; }

        public int Right
        {
            get { return Left + Width; }
        }

        public int Bottom
        {
            get { return Top + Height; }
        }

        public Vector2D Position
        {
            get { return new Vector2D(Left, Top); }
        }

        public bool Contains(Vector2D point)
        {
            return point.X >= Left && point.X < Right && point.Y >= Top && point.Y < Bottom;
        }

        public RectangleF ToRectangleF()
        {
            return new RectangleF(Left, Top, Width, Height);
        }

        public Vector2D GetMidpoint()
        {
            return new Vector2D(Left + Width / 2f, Top + Height / 2f);
        }

        public bool Equals(Rectangle other)
        {
            return Left == other.Left && Top == other.Top && Width == other.Width && Height == other.Height;
        }

        public override bool Equals(object obj)
        {
            return obj is Rectangle && Equals((Rectangle)obj);
        }

        public override int GetHashCode()
        {
            return ((Left * 397 ^ Top) * 397 ^ Width) * 397 ^ Height;
        }

        public override string ToString()
        {
            return string.Format("[{0}, {1}, {2}x{3}]", Left, Top, Width, Height);
        }
    }

    public struct RectangleF : IEquatable<RectangleF>
    {
        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float X { get; }

        public float Y { get; }

        public float Width { get; }

        public float Height { get; }

        public Rectangle ToRectangle()
        {
            return new Rectangle((int)Math.Round(X), (int)Math.Round(Y), (int)Math.Round(Width), (int)Math.Round(Height));
        }

        public Vector2D GetLeftTop()
        {
            return new Vector2D(X, Y);
        }

        public Vector2D GetMidpoint()
        {
            return new Vector2D(X + Width / 2f, Y + Height / 2f);
        }

        public bool Equals(RectangleF other)
        {
            return X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;
        }

        public override bool Equals(object obj)
        {
            return obj is RectangleF && Equals((RectangleF)obj);
        }

        public override int GetHashCode()
        {
            return ((X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Width.GetHashCode()) * 397 ^ Height.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("[{0}, {1}, {2}x{3}]", X, Y, Width, Height);
        }
    }

    public struct ColorF
    {
        public ColorF(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        internal float R { get; }

        internal float G { get; }

        internal float B { get; }

        internal float A { get; }
    }

    public struct Color : IEquatable<Color>
    {
        public static readonly Color Black = new Color(0, 0, 0, 255);

        internal static readonly Color White = new Color(255, 255, 255, 255);

        private readonly byte _r;
        private readonly byte _g;
        private readonly byte _b;
        private readonly byte _a;

        public Color(int r, int g, int b, int a)
        {
            _r = ToByte(r);
            _g = ToByte(g);
            _b = ToByte(b);
            _a = ToByte(a);
        }

        public Color(ColorF color)
            : this(ToInt(color.R), ToInt(color.G), ToInt(color.B), ToInt(color.A))
        {
        }

        public bool Equals(Color other)
        {
            return _r == other._r && _g == other._g && _b == other._b && _a == other._a;
        }

        public override bool Equals(object obj)
        {
            return obj is Color && Equals((Color)obj);
        }

        public override int GetHashCode()
        {
            return _r << 24 | _g << 16 | _b << 8 | _a;
        }

        private static byte ToByte(int value)
        {
            return (byte)Math.Max(0, Math.Min(255, value));
        }

        private static int ToInt(float value)
        {
            return (int)Math.Round(value * 255f);
        }
    }
}
