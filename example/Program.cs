// The shortest host of a SlotsGame on the engine stand-in of stubs/: it builds the stand-in platform,
// packs assets/ into package.zip (the engine's packaging step), runs a few frames and taps the centre.
using System;
using System.IO;
using System.IO.Compression;
using Monosyne.Events;
using Monosyne.Platform;
using SYDENOR.Common;
using SYDENOR.Common.Resources;

namespace Example
{
    public class ExampleGame : SlotsGame
    {
        public ExampleGame(IPlatform platform) : base(platform)
        {
        }

        protected override IResourceManager CreateResourceManager()
        {
            return new ResourceManager(this);
        }

        protected override void OnTranslated(Event @event)
        {
            // The cast expects every event that reaches this override to be a TouchEvent; any
            // other event type throws InvalidCastException here.
            var location = ((TouchEvent)@event).Touch.Location;
            Console.WriteLine("OnTranslated: tap at ({0}, {1}) in projection coordinates", location.X, location.Y);
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            // Both sizes come from the arguments only when at least two are given, so a single
            // argument still gives 1280 by 720; int.Parse throws FormatException on text that is
            // not a number.
            var width = args.Length >= 2 ? int.Parse(args[0]) : 1280;
            var height = args.Length >= 2 ? int.Parse(args[1]) : 720;

            // The Guid in "N" format is 32 hex digits without hyphens, which gives each run its
            // own folder and its own package.zip.
            var assetFolder = Path.Combine(Path.GetTempPath(), "sydenor-example-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(assetFolder);
            // The zip is written into the folder that the platform receives below, so the folder
            // and the package exist before the platform is built; the assets folder is read from
            // beside the executable.
            ZipFile.CreateFromDirectory(Path.Combine(AppContext.BaseDirectory, "assets"), Path.Combine(assetFolder, "package.zip"));

            // The finally deletes the temporary folder and its zip even when the game throws, and
            // it runs after the using block has disposed the game.
            try
            {
                var platform = new StandInPlatform(width, height, assetFolder);
                using (var game = new ExampleGame(platform))
                {
                    game.Initialize();
                    for (var i = 0; i < 3; i++)
                        game.Tick(16f);

                    var settings = game.ScreenSettings;
                    Console.WriteLine("Screen settings: landscape size {0}, ratio {1} ({2}), resolution height {3}",
                        settings.LandscapeSize, settings.ScreenRatio.Ratio, settings.ScreenRatio.Type, settings.ResolutionHeight);
                    Console.WriteLine("Coordinate system: {0}", game.ScreenManager.CoordinateSystem);

                    // Integer division picks the centre, so 1280 by 720 taps at (640, 360) and an
                    // odd size rounds down; the two ticks after the tap let frames run before the
                    // game is disposed.
                    platform.TouchPanel.Tap(width / 2, height / 2);
                    game.Tick(16f);
                    game.Tick(16f);
                }
                // Exit code 0 is returned only when every step succeeded; an exception leaves Main
                // after the cleanup instead.
                return 0;
            }
            finally
            {
                Directory.Delete(assetFolder, true);
            }
        }
    }
}
