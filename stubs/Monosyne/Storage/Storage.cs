// Stand-in for the Monosyne engine's file storages (the engine cannot be had); a binary package (.bip) is read as a zip archive, the stand-in's own choice.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Monosyne.Resource.Package;

namespace Monosyne.Storage
{
    /// <summary>
    /// Files under RootDirectory. Paths given to the methods are relative to RootDirectory; entry Paths are
    /// full (they start with RootDirectory). inMemory: true reads the whole file into memory first.
    /// </summary>
    public interface IFileStorage : IDisposable
    {
        string RootDirectory { get; }

        IEnumerable<StorageEntry> GetEntries();

        Stream OpenStream(string path);

        IFileStorage CreateSubStorage(string path);

        ZipArchive CreateZipArchive(string name, bool inMemory = true);

        Package CreateBinaryPackage(string name, bool inMemory);
    }

    public class StorageEntry
    {
        public enum EntryType
        {
            File,
            Subdirectory
        }

        internal StorageEntry(EntryType type, string path)
        {
            Type = type;
            Path = path;
        }

        public EntryType Type { get; }

        public string Path { get; }
    }

    /// <summary>
    /// Files of a zip archive below root. Paths use '/' and RootDirectory has no leading or trailing '/'
    /// ("" = the archive's root, "core/items" below it). Streams are copies in memory, so they outlive
    /// the archive. The storage made by the constructor owns the archive; its sub-storages share it.
    /// </summary>
    public class ZipStorage : IFileStorage
    {
        private readonly ZipArchive _archive;
        private readonly bool _ownsArchive;

        public ZipStorage(ZipArchive archive, string root)
            : this(archive, root, true)
        {
        }

        private ZipStorage(ZipArchive archive, string root, bool ownsArchive)
        {
            _archive = archive;
            _ownsArchive = ownsArchive;
            RootDirectory = Normalize(root);
        }

        public string RootDirectory { get; }

        public IEnumerable<StorageEntry> GetEntries()
        {
            var prefix = RootDirectory.Length == 0 ? string.Empty : RootDirectory + "/";
            var entries = new List<StorageEntry>();
            lock (_archive)
            {
                // A folder's own entry ends in '/', so it lists as a subdirectory as well.
                foreach (var name in _archive.Entries.Select(e => e.FullName.Replace('\\', '/').TrimStart('/')).Where(n => n.StartsWith(prefix)))
                {
                    var rest = name.Substring(prefix.Length);
                    var slash = rest.IndexOf('/');
                    var entry = slash < 0
                        ? new StorageEntry(StorageEntry.EntryType.File, prefix + rest)
                        : new StorageEntry(StorageEntry.EntryType.Subdirectory, prefix + rest.Substring(0, slash));
                    if (rest.Length > 0 && !entries.Any(e => e.Path == entry.Path))
                    {
                        entries.Add(entry);
                    }
                }
            }
            return entries;
        }

        public bool StreamExists(string path)
        {
            lock (_archive)
            {
                return FindEntry(path) != null;
            }
        }

        public Stream OpenStream(string path)
        {
            lock (_archive)
            {
                var entry = FindEntry(path) ?? throw new FileNotFoundException($"No '{path}' in zip storage '{RootDirectory}'", path);
                var copy = new MemoryStream();
                using (var stream = entry.Open())
                {
                    stream.CopyTo(copy);
                }
                copy.Position = 0;
                return copy;
            }
        }

        public IFileStorage CreateSubStorage(string path)
        {
            return new ZipStorage(_archive, Combine(path), false);
        }

        // The entry is always copied into memory: a stream inside a zip cannot seek.
        public ZipArchive CreateZipArchive(string name, bool inMemory = true)
        {
            return new ZipArchive(OpenStream(name), ZipArchiveMode.Read);
        }

        public Package CreateBinaryPackage(string name, bool inMemory)
        {
            return new Package(CreateZipArchive(name, inMemory));
        }

        public void Dispose()
        {
            if (_ownsArchive)
            {
                _archive.Dispose();
            }
        }

        private ZipArchiveEntry FindEntry(string path)
        {
            var fullName = Combine(path);
            return _archive.Entries.FirstOrDefault(e => e.Name.Length > 0 && Normalize(e.FullName) == fullName);
        }

        private string Combine(string path)
        {
            path = Normalize(path);
            return RootDirectory.Length == 0 ? path : path.Length == 0 ? RootDirectory : RootDirectory + "/" + path;
        }

        private static string Normalize(string path)
        {
            return (path ?? string.Empty).Replace('\\', '/').Trim('/');
        }
    }

    /// <summary>
    /// Files of a folder on disk. RootDirectory is the folder path as given; entry Paths are
    /// Path.Combine(RootDirectory, name).
    /// </summary>
    public class DirectoryStorage : IFileStorage
    {
        public DirectoryStorage(string rootPath)
        {
            RootDirectory = rootPath;
        }

        public string RootDirectory { get; }

        public IEnumerable<StorageEntry> GetEntries()
        {
            var files = Directory.GetFiles(RootDirectory).Select(p => new StorageEntry(StorageEntry.EntryType.File, p));
            var directories = Directory.GetDirectories(RootDirectory).Select(p => new StorageEntry(StorageEntry.EntryType.Subdirectory, p));
            return files.Concat(directories).OrderBy(e => e.Path, StringComparer.Ordinal).ToList();
        }

        public Stream OpenStream(string path)
        {
            var fullPath = Path.Combine(RootDirectory, path);
            if (!File.Exists(fullPath))
            {
                throw new FileNotFoundException($"No '{path}' in directory storage '{RootDirectory}'", fullPath);
            }
            return File.OpenRead(fullPath);
        }

        public IFileStorage CreateSubStorage(string path)
        {
            return new DirectoryStorage(Path.Combine(RootDirectory, path));
        }

        public ZipArchive CreateZipArchive(string name, bool inMemory = true)
        {
            var path = Path.Combine(RootDirectory, name);
            var stream = inMemory ? new MemoryStream(File.ReadAllBytes(path)) : (Stream)File.OpenRead(path);
            return new ZipArchive(stream, ZipArchiveMode.Read);
        }

        public Package CreateBinaryPackage(string name, bool inMemory)
        {
            return new Package(CreateZipArchive(name, inMemory));
        }

        // Holds no open handles: every stream and archive it hands out is the caller's.
        public void Dispose()
        {
        }
    }
}
