/*
 * Builds a tree of content managers from a zip package in the platform asset storage and hands
 * them out by folder path, counting how many holders each one has. Local managers come from the
 * hierarchy builder and sit in one map that is never changed after construction. External managers
 * are added and removed at runtime in a second map that is guarded by a lock. Callers take a
 * manager with GetOwnedContentManager and dispose the returned OwnedResource; when the count drops
 * to zero, Unload climbs to the highest ancestor whose whole subtree is unused and unloads it
 * there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Monosyne;
using Monosyne.Content;
using Monosyne.Storage;
using Monosyne.Utils;
using SYDENOR.Common.Logging;
using XLog;
using Monosyne.Src.Utils;

namespace SYDENOR.Common.Resources
{
    public class ResourceManager : IResourceManager
    {
        private static readonly Logger Log = LogManager.Default.GetLogger("ResourceManager");

        private readonly IHierarchicContentManager _rootContentManager;
        /// <summary>
        /// Local managers keyed by folder path, filled only in the constructor, so lookups read it
        /// without taking a lock.
        /// </summary>
        private readonly Dictionary<string, Counter<IHierarchicContentManager>> _map;
        /// <summary>
        /// External managers keyed by id; every read and write of this dictionary is done while
        /// holding a lock on the dictionary itself.
        /// </summary>
        private readonly Dictionary<string, Counter<IHierarchicContentManager>> _mapExt;
        private readonly Game _game;

        /// <summary>
        /// True only when assets.version exists in the asset package; RemoteAssetsVersion then
        /// holds the version parsed from it, and is null otherwise.
        /// </summary>
        public readonly bool DownloadFromServer;
        public readonly Version RemoteAssetsVersion;
        public readonly ZipStorage AssetStorage;

        /// <summary>
        /// Integer read from the first line of scene.resolution at the root of the hierarchy.
        /// </summary>
        public int CoordinateSystemHeight { get; private set; }


        public ResourceManager(Game game)
        {
            Log.Info(LogCategory.Resources | LogCategory.Init, "Building content manager hierarchy...");
            _game = game;

            var rhBuilder = new ResourceHierarchyBuilder(game);
            var zipArchive = game.Platform.FileSystem.AssetStorage.CreateZipArchive(PackageName);
            AssetStorage = new ZipStorage(zipArchive, string.Empty);

            rhBuilder.Build(AssetStorage);

            _rootContentManager = rhBuilder.ContentMgr;            
            // Each local manager is wrapped in a Counter whose usage count starts at zero.
            _map = rhBuilder.Map.ToDictionary(kv => kv.Key, kv => new Counter<IHierarchicContentManager>(kv.Value));
            _mapExt = new Dictionary<string, Counter<IHierarchicContentManager>>();
            
            // Must run after _rootContentManager is assigned, because it reads scene.resolution
            // through it; if that file is missing or not an integer, the constructor throws
            // ResourceException.
            CoordinateSystemHeight = DetermineCoordinateSystem();

            var settings = GetRemoteAssetsSettings();
            DownloadFromServer = settings.Item1;
            RemoteAssetsVersion = settings.Item2;
                        
            Log.Info(LogCategory.Resources | LogCategory.Init, "Building content manager hierarchy... OK");
        }

        protected virtual string PackageName { get { return "package.zip"; } }

        /// <summary>
        /// Ids already used by a local manager are rejected, because every lookup checks _map first
        /// and an external entry with that id could never be reached.
        /// </summary>
        public void AddExternalResourcesAs(IFileStorage storage, string id, bool isBinary)
        {
            if (_map.ContainsKey(id))
            {
                var error = String.Format("Content Manager [{0}] already exists as local!", id);
                Log.Warn(LogCategory.Resources, error);
                throw new ResourceException(error);
            }
            // The manager is created outside the lock; only the map update below is locked.
            var contentManager = CreateContentManager(storage, id, isBinary);

			lock (_mapExt) 
			{
				// An existing external entry with the same id is disposed and replaced, and its
				// count starts again at zero.
				Counter<IHierarchicContentManager> old;
				if (_mapExt.TryGetValue(id, out old))
					old.Resource.Dispose();
				_mapExt[id] = new Counter<IHierarchicContentManager>(contentManager);
			}
        }

        /// <summary>
        /// The parent is the nearest local ancestor path: for id "a/b/c" it tries "a/b", then "a",
        /// then the empty string, and stops at the first key found in _map. An id without '/' goes
        /// straight to the empty string. External managers are never chosen as parents, and the
        /// parent is null when nothing matches.
        /// </summary>
        private IHierarchicContentManager CreateContentManager(IFileStorage storage, string id, bool isBinary)
        {
            Counter<IHierarchicContentManager> parentCM;
            var path = id;
            do
            {
                path = path.LastIndexOf('/') == -1 ? String.Empty : path.Substring(0, path.LastIndexOf('/'));
                _map.TryGetValue(path, out parentCM);
            }
            while (parentCM == null && path != String.Empty);

            // Binary package
            if(isBinary)
            {
                // Binary packages are read from "package.bip" through a PackageContentManager; the
                // Tag records the id and the file name.
                var package = storage.CreateBinaryPackage("package.bip", true);
                return new HierarchicContentManager(
                    parent: parentCM != null ? parentCM.Resource : null,
                    contentManager: new PackageContentManager(_game, package)
                )
                {
                    Tag = id + "/package.bip"
                };
            }

            // zip package
            var zipStorage = new ZipStorage(storage.CreateZipArchive("package.zip"), string.Empty);
            // Zip packages are read from "package.zip" through a ContentManager that sits on a
            // ZipStorage.
            return new HierarchicContentManager(
                parent: parentCM != null ? parentCM.Resource : null,
                contentManager: new ContentManager(_game, zipStorage)
            )
            {
                Tag = id + "/package.zip"
            };
        }

        /// <summary>
        /// Affects only external entries; an unknown id does nothing apart from the debug log.
        /// </summary>
        public void RemoveExternalResource(string id)
        {
            Log.Debug(LogCategory.Resources | LogCategory.Delete, string.Format("Remove external resources with id {0}", id));

			lock (_mapExt) 
			{
	            Counter<IHierarchicContentManager> cm;
	            if (_mapExt.TryGetValue(id, out cm)) 
	            {
	                _mapExt.Remove(id);
	                cm.Resource.Dispose();
	            }
			}
        }

        /// <summary>
        /// Returns (true, version) when assets.version exists and its first line parses as a
        /// Version, and (false, null) when the file is absent. Any read or parse failure is logged
        /// and rethrown as ResourceException.
        /// </summary>
        private Tuple<bool, Version> GetRemoteAssetsSettings()
        {
            Log.Debug(LogCategory.Resources | LogCategory.Read, "Getting remote assets settings");
            try
            {
                var path = "assets.version";

                if (AssetStorage.StreamExists(path))
                {
                    using (var stream = AssetStorage.OpenStream(path))
                    using (var sr = new System.IO.StreamReader(stream))
                    {
                        var ver = Version.Parse(sr.ReadLine());
                        return new Tuple<bool, Version>(true, ver);
                    }
                }

                Log.Trace(LogCategory.Resources | LogCategory.Read,
                    string.Format("\"{0}\" doesn't exist in asset storage", path));
            }
            catch (Exception ex)
            {
                Log.Warn(LogCategory.Resources | LogCategory.Read, "Unable to read remote assets settings", ex);
                throw new ResourceException("Unable to read remote assets settings", ex);
            }

            return new Tuple<bool, Version>(false, null);
        }

        private int DetermineCoordinateSystem()
        {
            Log.Debug(LogCategory.Resources, "Determine coordinate system");
            try
            {
                using (var stream = _rootContentManager.OpenStream("scene.resolution"))
                using (var sr = new System.IO.StreamReader(stream))
                {
                    // Surrounding whitespace is trimmed before parsing, so a first line of " 768 "
                    // gives 768.
                    return int.Parse(sr.ReadLine().Trim());
                }
            }
            catch (Exception ex)
            {
                Log.Warn(LogCategory.Resources,
                    "Unable to determine resource coordinate system. Check \"scene.resolution\" file Assets root");
                throw new ResourceException(
                    "Unable to determine resource coordinate system. Check \"scene.resolution\" file Assets root", ex);
            }
        }

        /// <summary>
        /// Local paths are looked up first, then external ids under the lock. Each call adds one
        /// use, and disposing the returned OwnedResource takes one away. For example, with two
        /// holders, the first dispose leaves the count at 1 and nothing happens; the second brings
        /// it to 0 and calls Unload(path).
        /// </summary>
        public OwnedResource<IHierarchicContentManager> GetOwnedContentManager(string path)
        {
            Counter<IHierarchicContentManager> contentManager;
            if (!_map.TryGetValue(path, out contentManager))
            {
				lock (_mapExt) 
				{
					// based on complexity of asset-manager, path like core/items/xyz will fail!
					if(!_mapExt.TryGetValue(path, out contentManager))
					{
						var error = string.Format("Couldn't find folder: '{0}'", path);
						Log.Warn(LogCategory.Resources, error);
	                	throw new ResourceException(error);
					}
				}
            }
            // The "Taking" trace is written only on the first take, while the count is still zero.
            if (contentManager.UsageCount == 0)
            {
                Log.Trace(LogCategory.Resources, String.Format("Taking '{0}'", path));
            }
            contentManager.UsageCount++;
            return new OwnedResource<IHierarchicContentManager>(contentManager.Resource,
                () =>
                {
                    contentManager.UsageCount--;
                    if (contentManager.UsageCount <= 0)
                    {
                        Unload(path);
                    }
                });
        }

        /// <summary>
        /// Must be called on the main thread. For path "a/b" with parent "a", if "a" and all of its
        /// children have zero uses, "a" itself is unloaded. If a sibling "a/c" is still held, "a"
        /// counts as used and only "a/b" is unloaded. Nothing is unloaded while "a/b" or any of its
        /// descendants is held.
        /// </summary>
        private void Unload(string path)
        {
            Guard.EnsureThread(Guard.ThreadType.Main);

            var cm = GetContentManagerUnsafe(path);
            if (IsSelfOrChildrenAreUsed(cm))
            {
                return;
            }

            Log.Trace(LogCategory.Resources | LogCategory.Dispose, String.Format("Unloading '{0}'", path));
            // Since we are free from the usage of a whole branch of content-managers,
            // we can unload the highest one and the unload operation will cascade to
            // the lower hierarchy nodes
            var toUnload = cm;
            while (toUnload.Parent != null)
            {
                if (IsSelfOrChildrenAreUsed(toUnload.Parent)) break;
                toUnload = toUnload.Parent;
            }
            toUnload.UnLoad();
        }

        /// <summary>
        /// Finds the Counter by reference with a linear search over both maps. Any manager in the
        /// tree that is registered in neither map makes this throw, so Unload fails when it reaches
        /// such a node.
        /// </summary>
        private int GetUsageCount(IContentManager cm)
        {
            // This is absolutely ridiculous!
            var rawCm = _map.Values.FirstOrDefault(c => c.Resource == cm);
            if(rawCm == null)
			{
				lock (_mapExt)
				{
					rawCm = _mapExt.Values.FirstOrDefault(c => c.Resource == cm);
				}
			}
            if(rawCm == null)
			{
                throw new ResourceException(String.Format("Returned CM {0} has modified hierarchy", cm));
            }
            return rawCm.UsageCount;
        }

        /// <summary>
        /// Checks whether self or children are used.
        /// Includes the usage counting.
        /// </summary>
        private bool IsSelfOrChildrenAreUsed(IContentManager cm)
        {
            // If parent is used => it's also used
            if (GetUsageCount(cm) > 0)
            {
                return true;
            }
            // Recursively ask children
            var hcm = cm as IHierarchicContentManager;
            // Walks the whole subtree depth-first and stops at the first node with a positive
            // count; a manager that is not hierarchic has no children to check.
            return hcm != null && hcm.Children.Any(IsSelfOrChildrenAreUsed);
        }


        /// <summary>
        /// Looks up the manager without adding a use, so the caller owns nothing and the manager
        /// can be unloaded while still in the caller's hands.
        /// </summary>
        public IHierarchicContentManager GetContentManagerUnsafe(string path)
        {
            Counter<IHierarchicContentManager> cm;
            if (!_map.TryGetValue(path, out cm))
            {
				lock (_mapExt) 
				{
					if (!_mapExt.TryGetValue(path, out cm))
            		{
					    throw new ResourceException(String.Format("Couldn't find folder: '{0}'", path));
                	}
				}
            }
            return cm.Resource;
        }

        /// <summary>
        /// Performs the same lookup as GetContentManagerUnsafe and also leaves the usage count
        /// untouched.
        /// </summary>
        public IHierarchicContentManager GetContentManager(string path)
        {
            Counter<IHierarchicContentManager> cm;
            if (!_map.TryGetValue(path, out cm))
            {
                lock (_mapExt)
                {
                    if (!_mapExt.TryGetValue(path, out cm))
                    {
                        throw new ResourceException(String.Format("Couldn't find folder: '{0}'", path));
                    }
                }
            }
            return cm.Resource;
        }

        /// <summary>
        /// Unencapsulated unload causes some headakes, when usage counter is high
        /// </summary>
        public void UnloadContentManager(string path)
        {
            // Unloads the manager directly, whatever its usage count, and leaves that count as it
            // is.
            Counter<IHierarchicContentManager> cm;
            if (!_map.TryGetValue(path, out cm))
            {
				lock (_mapExt) 
				{
					// if this raise exception...we acknowledge it!
					_mapExt.TryGetValue(path, out cm);
				}
            }
            // cm is null only when the path is in neither map; in that case the method just logs a
            // warning.
            if (cm != null)
            {
                cm.Resource.UnLoad();
            }
            else
            {
                Log.Warn(LogCategory.Resources | LogCategory.Dispose,
                    string.Format("Failed to unload content manager[{0}], because it doesn't exist", path));
            }
        }

        public bool ContentManagerExists(string path)
        {
			// The local map is checked without a lock because it never changes after construction.
			if(_map.ContainsKey(path))
			{
				return true;
			}
			lock(_mapExt)
			{
				return _mapExt.ContainsKey(path);
			}
        }

        public void Dispose()
        {
            // Disposes the package storage and the root of the local tree.
            AssetStorage.Dispose();
            _rootContentManager.Dispose();
        }
    }

    /// <summary>
    /// Pairs a resource with an action that Dispose runs; ResourceManager uses it to release one
    /// use of a content manager.
    /// </summary>
    public class OwnedResource<T> : IDisposable
    {
        public readonly T Resource;
        private readonly Action _onDisposeAction;

        public OwnedResource(T resource, Action onDisposeAction)
        {
            Resource = resource;
            _onDisposeAction = onDisposeAction;
        }

        public void Dispose()
        {
            _onDisposeAction();
        }
    }

    /// <summary>
    /// Holds a resource together with a usage count that starts at zero; ResourceManager changes
    /// the count directly through the public field.
    /// </summary>
    class Counter<T>
    {
        public readonly T Resource;
        public int UsageCount;

        public override string ToString()
        {
            return string.Format("Counter of {0}: {1}", Resource, UsageCount);
        }

        public Counter(T resource)
        {
            Resource = resource;
        }
    }
}
