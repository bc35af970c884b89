// Stand-in for the Monosyne engine's content managers (the engine cannot be had): raw streams and cached assets from a storage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Monosyne.Resource.Package;
using Monosyne.Storage;
using Monosyne.Text;

namespace Monosyne.Content
{
    public interface IContentManager
    {
        Stream OpenStream(string path);

        T Load<T>(string path);
    }

    public interface IHierarchicContentManager : IContentManager, IDisposable
    {
        IEnumerable<IHierarchicContentManager> Children { get; }

        IHierarchicContentManager Parent { get; set; }

        void UnLoad();
    }

    /// <summary>
    /// Reads the files of its storage (paths relative to the storage's root) and keeps each loaded asset
    /// until UnLoad. The storage is the manager's: Dispose disposes it. A missing file throws
    /// FileNotFoundException.
    /// </summary>
    public class ContentManager : IContentManager, IDisposable
    {
        private readonly IFileStorage _storage;
        private readonly Dictionary<string, object> _assets = new Dictionary<string, object>();

        public ContentManager(Game game, IFileStorage storage)
        {
            _storage = storage;
        }

        public Stream OpenStream(string path)
        {
            return _storage.OpenStream(path);
        }

        public T Load<T>(string path)
        {
            lock (_assets)
            {
                if (!_assets.TryGetValue(path, out var asset))
                {
                    using (var stream = OpenStream(path))
                    {
                        asset = Read(typeof(T), stream, path);
                    }
                    _assets.Add(path, asset);
                }
                return (T)asset;
            }
        }

        public void UnLoad()
        {
            lock (_assets)
            {
                foreach (var asset in _assets.Values.OfType<IDisposable>())
                {
                    asset.Dispose();
                }
                _assets.Clear();
            }
        }

        public void Dispose()
        {
            UnLoad();
            _storage.Dispose();
        }

        private static object Read(Type type, Stream stream, string path)
        {
            if (type == typeof(AbstractGlyphMap))
            {
                return AbstractGlyphMap.Read(stream);
            }
            throw new NotSupportedException($"The stand-in cannot load '{path}' as {type.Name}");
        }
    }

    /// <summary>Reads the files of a binary package.</summary>
    public class PackageContentManager : ContentManager
    {
        public PackageContentManager(Game game, Package package)
            : base(game, package.Storage)
        {
        }
    }

    /// <summary>
    /// A node of the content tree: joins its parent's Children, looks for a file in its own content
    /// first and then asks its parent (and so on up to the root). UnLoad and Dispose reach its children.
    /// </summary>
    public class HierarchicContentManager : IHierarchicContentManager
    {
        private readonly IContentManager _content;
        private readonly List<IHierarchicContentManager> _children = new List<IHierarchicContentManager>();
        private IHierarchicContentManager _parent;

        public HierarchicContentManager(IHierarchicContentManager parent, IContentManager contentManager)
        {
            _content = contentManager;
            Parent = parent;
        }

        public string Tag { get; set; }

        public IEnumerable<IHierarchicContentManager> Children => _children;

        public IHierarchicContentManager Parent
        {
            get { return _parent; }
            set
            {
                (_parent as HierarchicContentManager)?._children.Remove(this);
                _parent = value;
                (_parent as HierarchicContentManager)?._children.Add(this);
            }
        }

        public Stream OpenStream(string path)
        {
            return Find(path, cm => cm.OpenStream(path));
        }

        public T Load<T>(string path)
        {
            return Find(path, cm => cm.Load<T>(path));
        }

        public void UnLoad()
        {
            (_content as ContentManager)?.UnLoad();
            foreach (var child in _children.ToArray())
            {
                child.UnLoad();
            }
        }

        public void Dispose()
        {
            foreach (var child in _children.ToArray())
            {
                child.Dispose();
            }
            (_content as IDisposable)?.Dispose();
            Parent = null;
        }

        public override string ToString()
        {
            return $"{GetType().Name} '{Tag}'";
        }

        private T Find<T>(string path, Func<IContentManager, T> read)
        {
            if (_content != null)
            {
                try
                {
                    return read(_content);
                }
                catch (FileNotFoundException) when (Parent != null)
                {
                }
            }
            if (Parent == null)
            {
                throw new FileNotFoundException($"'{path}' is found neither in {this} nor above it", path);
            }
            return read(Parent);
        }
    }

    /// <summary>A node with no content of its own: every file comes from its parent.</summary>
    public class ContentManagerNode : HierarchicContentManager
    {
        public ContentManagerNode()
            : base(null, null)
        {
        }
    }
}
