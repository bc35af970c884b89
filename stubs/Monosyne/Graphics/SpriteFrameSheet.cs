// Stand-in for the Monosyne engine's sprite frame sheet (the engine cannot be had): one frame, the whole texture.
using System;

namespace Monosyne.Graphics
{
    public class SpriteFrameSheet : IDisposable
    {
        private SpriteFrameSheet(Texture2D texture)
        {
            Texture = texture;
        }

        /// <summary>The wrapped texture; null once the sheet is disposed.</summary>
        public Texture2D Texture { get; private set; }

        public static SpriteFrameSheet Create(Texture2D texture)
        {
            return new SpriteFrameSheet(texture);
        }

        public void Dispose()
        {
            Texture = null;
        }
    }
}
