// Stand-in for the Monosyne engine's texture reader (the engine cannot be had): decodes through the image provider into a texture of that size.
using System.IO;
using Monosyne.Media;
using Monosyne.Platform;

namespace Monosyne.Graphics
{
    public static class TextureReader
    {
        /// <summary>
        /// Returns null when the bytes are no image. The stream stays open and, when it can seek, is put
        /// back where it was, so the same stream can be read again.
        /// </summary>
        public static Texture2D ReadTexture(Stream stream, IImageProvider imageProvider, IPlatform platform)
        {
            var start = stream.CanSeek ? stream.Position : 0;
            var image = imageProvider.Decode(stream, default);
            if (stream.CanSeek)
            {
                stream.Position = start;
            }
            return image == null ? null : new Texture2D(image.Width, image.Height);
        }
    }
}
