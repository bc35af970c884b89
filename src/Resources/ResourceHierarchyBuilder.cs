/*
 * Walks a file storage tree depth-first and builds a chain of hierarchic content managers, where
 * each directory holding files gets its own manager parented to its nearest ancestor's manager.
 * Build sets the root prefix and a fresh Map, then BuildHierarchy chooses a manager per directory
 * and recurses through BuildSubdirectory, which opens a sub-storage for each subdirectory. A
 * directory containing a file ending in package.zip or package.bip is served from that archive
 * instead of its loose files. Map keys are directory paths relative to the root with forward
 * slashes, and Tags are the root-stripped paths.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Monosyne;
using Monosyne.Content;
using Monosyne.Resource.Package;
using Monosyne.Storage;
using Monosyne.Utils;


namespace SYDENOR.Common.Resources
{
    public class ResourceHierarchyBuilder
    {
        private readonly Game _game;

        /// <summary>
        /// Root directory of the storage passed to Build; every Tag and Map key is made by cutting
        /// this prefix off a full path, so it must be set before recursion starts.
        /// </summary>
        private string _rootPath;

        public ResourceHierarchyBuilder(Game game)
            { _game = game; }

        public Dictionary<string, IHierarchicContentManager> Map { get; protected set; }
        public IHierarchicContentManager ContentMgr { get; protected set; }

        /// <summary>
        /// Map and ContentMgr are unset until this runs; calling it again replaces both with a new
        /// hierarchy.
        /// </summary>
        public void Build(IFileStorage rootStorage)
        {
            _rootPath = rootStorage.RootDirectory;
            Map = new Dictionary<string, IHierarchicContentManager>();
            ContentMgr = BuildHierarchy(null, rootStorage);
        }

        private IHierarchicContentManager BuildHierarchy(IHierarchicContentManager parentContentMgr, IFileStorage storage)
        {
            var entries = storage.GetEntries();
            var files = entries.Where(e => e.Type == StorageEntry.EntryType.File).ToArray();
            var packageFiles = files.Where(f => IsPackage(f.Path)).ToArray();

            IHierarchicContentManager contentMgr;

            // Only directories with at least one file get their own manager and Map entry; a
            // directory holding only subdirectories hands its parent's manager down instead.
            if(files.Any())
            {
                if(packageFiles.Any())
                {
                    // When several package files exist, only the first one returned by the storage
                    // is used.
                    var file = packageFiles.First();

                    if(file.Path.EndsWith(".zip"))
                    {
                        var zipStorage = new ZipStorage(storage.CreateZipArchive(Path.GetFileName(file.Path), false), string.Empty);

                        // Tag keeps the leading separator because nothing trims it: root "C:/res"
                        // and file "C:/res/ui/package.zip" give "/ui/package.zip".
                        contentMgr = new HierarchicContentManager(parentContentMgr, new ContentManager(_game, zipStorage))
                            { Tag = file.Path.Substring(_rootPath.Length) };
                    }
                    else if(file.Path.EndsWith(".bip"))
                    {
                        Package package = storage.CreateBinaryPackage(Path.GetFileName(file.Path), true);

                        // A binary package is opened through the storage by file name and served
                        // by a PackageContentManager instead of a plain ContentManager.
                        contentMgr = new HierarchicContentManager(parentContentMgr, new PackageContentManager(_game, package))
                            { Tag = file.Path.Substring(_rootPath.Length) };
                    }
                    else
                    {
                        contentMgr = parentContentMgr ?? new ContentManagerNode() { Tag = storage.RootDirectory };
                    }
                }
                else
                {
                    // Without a package, the loose files are served from a sub-storage over this
                    // same directory.
                    contentMgr = new HierarchicContentManager(parentContentMgr, new ContentManager(_game, storage.CreateSubStorage(string.Empty)))
                        { Tag = storage.RootDirectory.Substring(_rootPath.Length) };
                }

                // Dictionary.Add throws if two directories normalize to the same key; the root
                // directory itself maps to the empty key.
                AddName(storage.RootDirectory, contentMgr);
            }
            else
            {
                // A placeholder node is created only at the top level; deeper empty directories
                // reuse the parent so their children attach to the nearest ancestor with content.
                contentMgr = parentContentMgr ?? new ContentManagerNode() { Tag = storage.RootDirectory };
            }

            var subDirs = entries.Where(e => e.Type == StorageEntry.EntryType.Subdirectory);
            foreach(var entry in subDirs)
            {
                BuildSubdirectory(contentMgr, entry, storage);
            }

            return contentMgr;
        }

        /// <summary>
        /// Requires childPath to start with parentPath and strips both slash kinds from the ends:
        /// "C:/res/ui/icons" under "C:/res" gives "ui/icons".
        /// </summary>
        public static string GetSubPath(string childPath, string parentPath)
        {
            Monosyne.Src.Utils.Guard.IsTrue(childPath.StartsWith(parentPath), "");
            return childPath.Substring(parentPath.Length).Trim(new[] { '\\', '/' });
        }

        private void BuildSubdirectory(IHierarchicContentManager contentMgr, StorageEntry entry, IFileStorage storage)
        {
            var archivePath = GetSubPath(entry.Path, storage.RootDirectory);
            // The sub-storage is disposed as soon as its subtree has been built.
            using(var subStorage = storage.CreateSubStorage(archivePath))
            {
                BuildHierarchy(contentMgr, subStorage);
            }
        }

        private void AddName(string directoryPath, IHierarchicContentManager contentMgr)
        {
            var path = GetSubPath(directoryPath, _rootPath);
            Map.Add(PathUtils.FixSlashes(path), contentMgr);
        }

        /// <summary>
        /// Suffix match, so a name such as "mypackage.zip" also counts; the comparison is
        /// case-sensitive.
        /// </summary>
        private static bool IsPackage(string path)
            { return path.EndsWith("package.zip") || path.EndsWith("package.bip"); }
    }
}
