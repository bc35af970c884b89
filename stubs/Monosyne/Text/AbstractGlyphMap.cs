// Stand-in for the Monosyne engine's glyph map (the engine cannot be had): the stand-in's own format, a plain text file whose first line is the line height.
using System.Globalization;
using System.IO;

namespace Monosyne.Text
{
    /// <summary>A font reduced to its line height; lines after the first are ignored.</summary>
    public class AbstractGlyphMap
    {
        private AbstractGlyphMap(float lineHeight)
        {
            LineHeight = lineHeight;
        }

        internal float LineHeight { get; }

        internal static AbstractGlyphMap Read(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                return new AbstractGlyphMap(float.Parse(reader.ReadLine().Trim(), CultureInfo.InvariantCulture));
            }
        }
    }
}
