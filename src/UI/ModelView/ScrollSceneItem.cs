/*
 * Wraps a laid-out scene object as a reusable scroll item. Its size is captured, subclasses add
 * components, and then the children are detached and exposed as Views. Disposal tears down the
 * detached children, then everything registered through AddOwnerhip with the game's
 * DisposeCollector, and finally the wrapped object.
 */
using System.Collections.Generic;
using Monosyne;
using Monosyne.Components;
using Monosyne.Ext;
using Monosyne.MVC;
using Monosyne.Content;
using Monosyne.Scene.V2;

namespace SYDENOR.Common.UI.ModelView
{
    public class ScrollSceneItem : IScrollItem, IDisposableOwner
    {
        public readonly IHierarchicContentManager ContentManager;
        protected readonly SceneObject _sceneObject;
        protected List<SceneObject> WrappedDetachedSceneObjects;
        public IReadOnlyList<GameComponent> Views => WrappedDetachedSceneObjects;

        public virtual Size ItemSize { get; private set; }

        protected ScrollSceneItem(SceneObject sceneObject, IHierarchicContentManager contentManager)
        {
            ContentManager = contentManager;
            _sceneObject = sceneObject;
            // Size is read before the children are detached, so ItemSize reflects the original
            // layout.
            ItemSize = sceneObject.Size;
            // Runs before ExtractChildren, so anything a subclass adds here is detached along with
            // the rest.
            InitializeComponents();
            WrappedDetachedSceneObjects = sceneObject.ExtractChildren();
        }

        public virtual void Dispose()
        {
            foreach (SceneObject so in WrappedDetachedSceneObjects)
            {
                so.Dispose();
            }
           
            _sceneObject.Game.DisposeCollector.DisposeAndRemove(this);
            _sceneObject.Dispose();
        }

        protected virtual void InitializeComponents()
        { 
        }

        public T AddOwnerhip<T>(T obj) where T : System.IDisposable
        {
            return _sceneObject.Game.DisposeCollector.Add(this, obj);
        }

        public T RemoveOwnership<T>(T obj) where T : System.IDisposable
        {
            return _sceneObject.Game.DisposeCollector.Remove(this, obj);
        }
    }
}
