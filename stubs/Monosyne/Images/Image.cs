// Stand-in for the Monosyne engine's decoded image (the engine cannot be had): RGBA pixels and their size.
namespace Monosyne.Images
{
    public class Image
    {
        internal Image(int width, int height, byte[] pixels)
        {
            Width = width;
            Height = height;
            Pixels = pixels;
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>Four bytes (red, green, blue, alpha) per pixel, row by row from the top.</summary>
        public byte[] Pixels { get; }
    }

    /// <summary>Decode options; the default decodes to RGBA.</summary>
    public struct ImageOption
    {
    }
}
