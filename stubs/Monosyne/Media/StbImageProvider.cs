// Stand-in for the Monosyne engine's image decoding (the engine cannot be had): hands the bytes on to StbImageSharp.
using System.IO;
using Monosyne.Images;
using StbImageSharp;

namespace Monosyne.Media
{
    public interface IImageProvider
    {
        /// <summary>Reads the stream to its end; returns null when the bytes are no image.</summary>
        Image Decode(Stream stream, ImageOption options);
    }

    public class StbImageProvider : IImageProvider
    {
        public Image Decode(Stream stream, ImageOption options)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            var bytes = copy.ToArray();
            if (ImageInfo.FromStream(new MemoryStream(bytes)) == null)
            {
                return null;
            }
            var result = ImageResult.FromMemory(bytes, ColorComponents.RedGreenBlueAlpha);
            return new Image(result.Width, result.Height);
        }
    }
}
