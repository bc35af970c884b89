/*
 * Holds one debug line's text and colour as a value type. Equality compares the text with ordinal
 * string equality and the colour with Color.Equals.
 */
using System;
using Monosyne;

namespace SYDENOR.Common.DebugInfo
{
    public struct LineWithColor : IEquatable<LineWithColor>
    {
        public string Text;
        public Color Color;

        public LineWithColor(string text, Color color)
            : this()
        {
            Text = text;
            Color = color;
        }

        public bool Equals(LineWithColor other)
        {
            return Text == other.Text && Color.Equals(other.Color);
        }
    }
}
