// Stand-in for the Monosyne engine's decoded image (the engine cannot be had): only its size is kept.
namespace Monosyne.Images
{
    public class Image
    {
        internal Image(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }

    /// <summary>Decode options; the default decodes to RGBA.</summary>
    public struct ImageOption
    {
    }
}
