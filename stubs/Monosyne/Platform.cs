// Stand-in for the Monosyne engine's platform (the engine cannot be had): the host builds a StandInPlatform from a screen size and an asset folder.
using System;
using Monosyne.Graphics;
using Monosyne.Input;
using Monosyne.Media;
using Monosyne.Storage;
using Monosyne.Threading;

namespace Monosyne.Platform
{
    public enum ScreenOrientation
    {
        Landscape,
        Portrait
    }

    public interface IPlatform
    {
        GraphicsDevice GraphicsDevice { get; }

        FileSystem FileSystem { get; }

        GameView GameView { get; }

        SoftInput SoftInput { get; }

        IThreadEnvironment GameThreadEnvironment { get; }

        TouchPanel TouchPanel { get; }

        object GetMediaProvider(Type providerType);
    }

    public class DisplayMode
    {
        internal DisplayMode(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        public Size Size
        {
            get { return new Size(Width, Height); }
        }

        public override string ToString()
        {
            return string.Format("DisplayMode[{0}x{1}]", Width, Height);
        }
    }

    public class GameView
    {
        internal GameView(int width, int height)
        {
            CurrentDisplayMode = new DisplayMode(width, height);
        }

        public event Action<DisplayMode> DisplayModeChange;

        public DisplayMode CurrentDisplayMode { get; private set; }

        public ScreenOrientation SupportedOrientation { get; set; }

        /// <summary>Host side: changes the display mode and raises DisplayModeChange on the calling thread.</summary>
        public void SetDisplayMode(int width, int height)
        {
            CurrentDisplayMode = new DisplayMode(width, height);
            DisplayModeChange?.Invoke(CurrentDisplayMode);
        }
    }

    public class FileSystem
    {
        internal FileSystem(IFileStorage assetStorage)
        {
            AssetStorage = assetStorage;
        }

        public IFileStorage AssetStorage { get; }
    }

    public class SoftInput
    {
        internal SoftInput()
        {
        }

        public void Hide()
        {
            // The stand-in has no on-screen keyboard, so it is never shown.
        }
    }

    /// <summary>
    /// The platform a host builds: a screen of width x height pixels, assets read from assetFolder,
    /// a touch panel the host taps, and the game-thread environment Game.Tick runs.
    /// </summary>
    public class StandInPlatform : IPlatform
    {
        private readonly IImageProvider _imageProvider = new StbImageProvider();

        public StandInPlatform(int width, int height, string assetFolder)
        {
            GameView = new GameView(width, height);
            FileSystem = new FileSystem(new DirectoryStorage(assetFolder));
        }

        public GraphicsDevice GraphicsDevice { get; } = new GraphicsDevice();

        public FileSystem FileSystem { get; }

        public GameView GameView { get; }

        public SoftInput SoftInput { get; } = new SoftInput();

        public IThreadEnvironment GameThreadEnvironment { get; } = new GameThreadQueue();

        public TouchPanel TouchPanel { get; } = new TouchPanel();

        /// <summary>An IImageProvider for typeof(IImageProvider); null for anything else.</summary>
        public object GetMediaProvider(Type providerType)
        {
            return providerType == typeof(IImageProvider) ? _imageProvider : null;
        }
    }
}
