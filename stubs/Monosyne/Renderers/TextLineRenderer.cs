// Stand-in for the Monosyne engine's text line renderer (the engine cannot be had): hands the line to the quad batch, measures only the line height.
using Monosyne.Src.Graphics;
using Monosyne.Text;

namespace Monosyne.Renderers
{
    public class TextLineRenderer
    {
        public AbstractGlyphMap GlyphMap { get; set; }

        public int LetterSpacing { get; set; }

        public bool UseKerning { get; set; }

        public bool UseAdvance { get; set; }

        public string Text { get; set; }

        /// <summary>The glyph map's line height; the stand-in measures no glyph widths, so Width is 0.</summary>
        public RectangleF TextBounds => new RectangleF(0f, 0f, 0f, GlyphMap.LineHeight);

        /// <summary>Draws the text with its origin at position, both taken through transform.</summary>
        public void Draw(Vector2D position, Vector2D origin, Matrix2D transform, Color color, QuadBatch batch)
        {
            batch.DrawText(Text, transform.TransformVector(position - origin), color);
        }
    }
}
