// Stand-in for the Monosyne engine's binary package (the engine cannot be had): a .bip is read as a zip archive, the stand-in's own choice.
using System.IO.Compression;
using Monosyne.Storage;

namespace Monosyne.Resource.Package
{
    public class Package
    {
        internal Package(ZipArchive archive)
        {
            Storage = new ZipStorage(archive, string.Empty);
        }

        internal ZipStorage Storage { get; }
    }
}
