/*
 * Exercises ResourceManager over a package that TestAssets writes to disk. Each folder holding
 * files gets a content manager whose reads fall back to its parent folder's manager, so core/items
 * can open core.txt. Owners taken with GetOwnedContentManager are counted per folder, and
 * releasing the last one on the game thread unloads the highest ancestor no other owner needs. The
 * Unloaded helper detects an unload as a new font object in a folder's cache. External packages
 * hang under the deepest bundled folder of their id, and ResourceHierarchyBuilder with
 * ResourceHierarchyHolder builds a tree apart from the manager and detaches it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Monosyne.Content;
using Monosyne.Platform;
using Monosyne.Storage;
using Monosyne.Text;
using SYDENOR.Common.Resources;

namespace SYDENOR.Common.Tests
{
    public class ResourcesTests
    {
        /// <summary>
        /// The folders Unloaded checks, in the order its result lists them; the empty string is the
        /// package root, which the result shows as "[]".
        /// </summary>
        private static readonly string[] Folders = { "", "core", "core/items", "lobby" };

        // Every folder has a font.fnt, so a dropped cache (an unload) shows as a new font object.
        private static Dictionary<string, string> Package(bool withVersion = true)
        {
            // Keys are package paths and values are file text. The resolution entry carries spaces
            // and a newline, yet the first test reads it as 768. game/slots/slot.txt leaves game
            // as a folder with no file of its own.
            var entries = new Dictionary<string, string>
            {
                { "scene.resolution", " 768 \n" }, { "font.fnt", "10" },
                { "core/core.txt", "core" }, { "core/font.fnt", "11" },
                { "core/items/item.txt", "items" }, { "core/items/font.fnt", "12" },
                { "lobby/font.fnt", "13" }, { "game/slots/slot.txt", "slot" }
            };
            // Leaving out assets.version turns DownloadFromServer off and leaves
            // RemoteAssetsVersion null, as the refusal test checks.
            if (withVersion)
                entries.Add("assets.version", "1.2.3");
            return entries;
        }

        private static string Read(IContentManager contentManager, string file)
        {
            // Disposing the reader also closes the stream OpenStream returned; a file missing from
            // the folder and from all its ancestors surfaces here as FileNotFoundException.
            using (var reader = new StreamReader(contentManager.OpenStream(file)))
                return reader.ReadToEnd();
        }

        // Loads each folder's font; names the folders whose cached font was dropped since the last call.
        private static string Unloaded(ResourceManager resources, Dictionary<string, object> fonts)
        {
            var dropped = new List<string>();
            foreach (var folder in Folders)
            {
                // Load returns the cached object while the folder's manager stays loaded; after an
                // unload the same call loads a fresh object, which is what the reference
                // comparison below relies on.
                var font = resources.GetContentManager(folder).Load<AbstractGlyphMap>("font.fnt");
                // A folder seen for the first time is only recorded, so the first call on an empty
                // dictionary returns an empty string and serves as a baseline.
                if (fonts.TryGetValue(folder, out var old) && old != font)
                    dropped.Add("[" + folder + "]");
                // Storing the new font makes the next call report only unloads that happen after
                // this one.
                fonts[folder] = font;
            }
            return string.Join(" ", dropped);
        }

        private static ResourceManager Open(TestAssets assets)
        {
            // Builds the manager without initializing the game, so the package checks in its
            // construction can fail on their own.
            return new ResourceManager(new TestGame(new StandInPlatform(1280, 720, assets.Folder)));
        }

        [Fact]
        public void GameReadsItsPackageFoldersThroughTheResourceManager()
        {
            using (var assets = new TestAssets(Package()))
            using (var game = new TestGame(new StandInPlatform(1280, 720, assets.Folder)))
            {
                // Initialize creates the game's ResourceManager from the package in assets.Folder.
                game.Initialize();
                var resources = Assert.IsType<ResourceManager>(game.ResourceManager);

                Assert.Equal(768, resources.CoordinateSystemHeight);
                Assert.True(resources.DownloadFromServer);
                Assert.Equal(new Version(1, 2, 3), resources.RemoteAssetsVersion);
                Assert.All(Folders, folder => Assert.True(resources.ContentManagerExists(folder)));
                // core.txt exists only in core, so reading it through core/items proves the lookup
                // falls back to the parent folder.
                var items = resources.GetContentManager("core/items");
                Assert.Equal("items", Read(items, "item.txt"));
                Assert.Equal("core", Read(items, "core.txt"));

                var fonts = new Dictionary<string, object>();
                // Baseline: records every folder's font and reports nothing.
                Unloaded(resources, fonts);
                // This is the only owner of core/items, and Resource is the same manager
                // GetContentManager returned.
                var owner = resources.GetOwnedContentManager("core/items");
                Assert.Same(items, owner.Resource);
                // With no other owners anywhere, releasing it unloads from the root down, so all
                // four folders get new fonts, lobby included.
                owner.Dispose();
                Assert.Equal("[] [core] [core/items] [lobby]", Unloaded(resources, fonts));
            }
        }

        [Fact]
        public void LastOwnerUnloadsTheHighestUnusedAncestorAndNothingAnOwnedDescendantNeeds()
        {
            using (var assets = new TestAssets(Package()))
            using (var game = new TestGame(new StandInPlatform(1280, 720, assets.Folder)))
            {
                game.Initialize();
                var resources = (ResourceManager)game.ResourceManager;
                var fonts = new Dictionary<string, object>();
                // Baseline before any owner is taken.
                Unloaded(resources, fonts);

                var lobby = resources.GetOwnedContentManager("lobby");
                var items1 = resources.GetOwnedContentManager("core/items");
                var items2 = resources.GetOwnedContentManager("core/items");
                var core = resources.GetOwnedContentManager("core");

                // core/items is still owned twice and needs core, so releasing core's owner
                // unloads nothing.
                core.Dispose();
                Assert.Equal("", Unloaded(resources, fonts));
                // One owner of core/items remains.
                items1.Dispose();
                Assert.Equal("", Unloaded(resources, fonts));
                items2.Dispose();
                // The last core/items owner goes. core is the highest ancestor nobody needs, while
                // the root stays loaded for lobby, so only core and its child are dropped.
                Assert.Equal("[core] [core/items]", Unloaded(resources, fonts));
                lobby.Dispose();
                // lobby held the last owner in the tree, so this unload starts at the root and
                // takes every folder.
                Assert.Equal("[] [core] [core/items] [lobby]", Unloaded(resources, fonts));

                // Only the game thread may release the last owner.
                var offThread = resources.GetOwnedContentManager("lobby");
                Exception error = null;
                // Record.Exception catches the throw on the worker thread; an exception left
                // unhandled there would end the process instead of failing the assertion.
                var thread = new Thread(() => error = Record.Exception(() => offThread.Dispose()));
                thread.Start();
                // The timeout keeps the test from hanging if Dispose blocks, and reading error
                // after Join sees the value the thread wrote.
                Assert.True(thread.Join(5000));
                Assert.IsType<InvalidOperationException>(error);

                // UnloadContentManager ignores owners and cascades; an unknown folder only warns.
                var owned = resources.GetOwnedContentManager("core");
                resources.UnloadContentManager("core");
                // Only core and its child go; the root and lobby stay loaded.
                Assert.Equal("[core] [core/items]", Unloaded(resources, fonts));
                resources.UnloadContentManager("core/nothing");
                // Releasing this owner after the forced unload does not throw.
                owned.Dispose();
            }
        }

        [Fact]
        public void ExternalResourcesHangUnderTheDeepestBundledFolderOfTheirId()
        {
            using (var assets = new TestAssets(Package()))
            using (var ext = new TestAssets(new Dictionary<string, string> { { "extra.txt", "extra" } }))
            using (var game = new TestGame(new StandInPlatform(1280, 720, assets.Folder)))
            {
                game.Initialize();
                var resources = (ResourceManager)game.ResourceManager;
                // Both external packages are read from this one storage, and its package file is
                // renamed between the two calls.
                var storage = new DirectoryStorage(ext.Folder);

                // The flag is false, so the package is read from package.zip. The deepest bundled
                // folder in the id is core/items.
                resources.AddExternalResourcesAs(storage, "core/items/extra", false);
                // The binary package is read from package.bip alone.
                File.Move(Path.Combine(ext.Folder, "package.zip"), Path.Combine(ext.Folder, "package.bip"));
                // elsewhere is not a bundled folder, so this package hangs under the root.
                resources.AddExternalResourcesAs(storage, "elsewhere/bonus", true);

                var extra = resources.GetContentManager("core/items/extra");
                var bonus = resources.GetContentManager("elsewhere/bonus");
                Assert.Equal("extra", Read(extra, "extra.txt"));
                // item.txt comes from the parent, core/items.
                Assert.Equal("items", Read(extra, "item.txt"));
                Assert.Equal("extra", Read(bonus, "extra.txt"));
                // font.fnt falls back to the root's "10". item.txt lives in core/items, which is
                // not on bonus's path to the root, so it is not found.
                Assert.Equal("10", Read(bonus, "font.fnt"));
                Assert.Throws<FileNotFoundException>(() => Read(bonus, "item.txt"));

                // An owned external package keeps the bundled folders above it loaded.
                var fonts = new Dictionary<string, object>();
                Unloaded(resources, fonts);
                // Owning the external package counts as owning a descendant of core/items, core
                // and the root.
                var extraOwner = resources.GetOwnedContentManager("core/items/extra");
                // Taking and releasing a core owner while the extra owner is held drops nothing.
                resources.GetOwnedContentManager("core").Dispose();
                Assert.Equal("", Unloaded(resources, fonts));
                extraOwner.Dispose();
                // The extra owner was the last one and lobby is not owned, so the whole tree
                // unloads.
                Assert.Equal("[] [core] [core/items] [lobby]", Unloaded(resources, fonts));

                // Removal takes the id out of the lookup and detaches the package from core/items'
                // children; the extra variable still refers to the detached manager.
                resources.RemoveExternalResource("core/items/extra");
                Assert.False(resources.ContentManagerExists("core/items/extra"));
                Assert.Throws<ResourceException>(() => resources.GetContentManager("core/items/extra"));
                Assert.DoesNotContain(extra, resources.GetContentManager("core/items").Children);
                // With the removed package gone from the tree, an unload walks it again.
                resources.GetOwnedContentManager("core/items").Dispose();
                // No owner remains after this release, so the unload again reaches every bundled
                // folder.
                Assert.Equal("[] [core] [core/items] [lobby]", Unloaded(resources, fonts));
            }
        }

        [Fact]
        public void UnknownFoldersMissingResolutionAndCollidingIdsAreRefused()
        {
            // Package(false) has no assets.version, bare has no scene.resolution, and badVersion
            // has a version that does not parse.
            using (var assets = new TestAssets(Package(false)))
            using (var bare = new TestAssets(new Dictionary<string, string> { { "font.fnt", "10" } }))
            using (var badVersion = new TestAssets(new Dictionary<string, string> { { "scene.resolution", "768" }, { "assets.version", "x" } }))
            {
                // Open only constructs the manager, so each bad package below fails while the
                // manager is being built.
                var resources = Open(assets);
                Assert.False(resources.DownloadFromServer);
                Assert.Null(resources.RemoteAssetsVersion);

                // "game" holds only a folder: it gets no manager, and "game/slots" hangs under the root.
                Assert.False(resources.ContentManagerExists("game"));
                // game/slots has no font.fnt and no manager above it but the root, so the read
                // returns the root's "10".
                Assert.Equal("10", Read(resources.GetContentManager("game/slots"), "font.fnt"));
                Assert.Throws<ResourceException>(() => resources.GetContentManager("game"));
                // Owned and Unsafe lookups refuse an unknown folder just as GetContentManager
                // does.
                Assert.Throws<ResourceException>(() => resources.GetOwnedContentManager("core/missing"));
                Assert.Throws<ResourceException>(() => resources.GetContentManagerUnsafe("lobby/missing"));
                // core is already a bundled id, so an external package may not take it.
                Assert.Throws<ResourceException>(() => resources.AddExternalResourcesAs(new DirectoryStorage(bare.Folder), "core", false));
                Assert.Throws<ResourceException>(() => Open(bare));
                Assert.Throws<ResourceException>(() => Open(badVersion));
            }
        }

        [Fact]
        public void BuilderMirrorsAFolderTreeAndTheHolderDetachesIt()
        {
            using (var assets = new TestAssets(Package()))
            using (var download = new TestAssets(new Dictionary<string, string> { { "packed.txt", "packed" } }))
            using (var game = new TestGame(new StandInPlatform(1280, 720, assets.Folder)))
            {
                game.Initialize();
                var resources = (ResourceManager)game.ResourceManager;
                // empty holds only the deep folder, so the builder makes no manager for it and
                // hangs empty/deep directly under the builder's root.
                Directory.CreateDirectory(Path.Combine(download.Folder, "empty", "deep"));
                File.WriteAllText(Path.Combine(download.Folder, "empty", "deep", "deep.txt"), "deep");

                var builder = new ResourceHierarchyBuilder(game);
                builder.Build(new DirectoryStorage(download.Folder));
                // Map keys mirror the folder paths, with the empty key for the storage root.
                Assert.Equal(new[] { "", "empty/deep" }, builder.Map.Keys.OrderBy(k => k));
                var deep = builder.Map["empty/deep"];
                Assert.Same(builder.ContentMgr, deep.Parent);
                // The folder's package.zip is its content.
                Assert.Equal("packed", Read(deep, "packed.txt"));
                Assert.Equal("deep", Read(deep, "deep.txt"));

                // GetFolderPath turns core/button.png into core, the folder that holds that file.
                var core = resources.GetContentManager(PathUtils.GetFolderPath("core/button.png"));
                // Setting Parent hangs the built root under core, so deep falls back through core
                // for files it lacks.
                builder.ContentMgr.Parent = core;
                Assert.Equal("core", Read(deep, "core.txt"));
                var released = 0;
                // Disposing the holder runs the release callback once and detaches the built root
                // from core's children.
                new ResourceHierarchyHolder(builder.Map, builder.ContentMgr, () => released++).Dispose();
                Assert.Equal(1, released);
                Assert.DoesNotContain(builder.ContentMgr, core.Children);
                // Once the tree is detached, core.txt is no longer reachable from deep.
                Assert.Throws<FileNotFoundException>(() => Read(deep, "core.txt"));
            }
        }
    }
}
