using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Monosyne.Events;
using Monosyne.Platform;
using SYDENOR.Common;
using SYDENOR.Common.Resources;

// Games, the game timer's default pulser and the event aggregator are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SYDENOR.Common.Tests
{
    /// <summary>
    /// A temporary asset folder holding a package.zip written from the given entries (path -> text).
    /// </summary>
    public sealed class TestAssets : IDisposable
    {
        public readonly string Folder;

        public TestAssets(IDictionary<string, string> entries)
        {
            Folder = Path.Combine(Path.GetTempPath(), "sydenor-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            using (var zip = ZipFile.Open(Path.Combine(Folder, "package.zip"), ZipArchiveMode.Create))
            {
                foreach (var entry in entries)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(entry.Key).Open()))
                        writer.Write(entry.Value);
                }
            }
        }

        public static TestAssets Default()
        {
            return new TestAssets(new Dictionary<string, string> { { "scene.resolution", "640" } });
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// The shortest SlotsGame, as a game built on the library defines it.
    /// </summary>
    public class TestGame : SlotsGame
    {
        public readonly List<Event> Translated = new List<Event>();

        public TestGame(IPlatform platform) : base(platform)
        {
        }

        protected override IResourceManager CreateResourceManager()
        {
            return new ResourceManager(this);
        }

        protected override void OnTranslated(Event @event)
        {
            Translated.Add(@event);
        }

        public void Frames(int count)
        {
            for (var i = 0; i < count; i++)
                Tick(16f);
        }
    }
}
