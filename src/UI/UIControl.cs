/*
 * Hosts a loaded root scene object as its child on the same game, keeps the content manager it
 * came with, and runs two initialization hooks during construction.
 */
using Monosyne.Content;
using SYDENOR.Common;
using XLog;
using SceneObject = Monosyne.Scene.V2.SceneObject;
using Monosyne.Scene.V2;

namespace SYDENOR.Common.UI
{
	public class UIControl : SceneObject, IDisposableOwner
    {
        protected readonly SceneObject _sceneObject;
        public readonly IHierarchicContentManager ContentManager;

		protected UIControl(SceneObject rootSceneObject, IHierarchicContentManager contentManager)
			        : base(rootSceneObject.Game)
		{
			_sceneObject = rootSceneObject;
			ContentManager = contentManager;
			AddChild(_sceneObject);

		    Size = _sceneObject.Size;

		    // Both hooks are virtual calls from this base constructor, so their overrides run
		    // before a derived constructor's body and can't rely on anything that body assigns.
		    InitializeComponents();
			InitializeComponentsManual();
		}

		protected virtual void InitializeComponentsManual()
		{
			
		}

		protected virtual void InitializeComponents()
		{
			
		}

	    protected override void Dispose(bool disposing)
	    {
		    base.Dispose(disposing);
	    }

	    T IDisposableOwner.AddOwnerhip<T>(T obj)
	    {
		    return base.AddOwnerhip(obj);
	    }

	    T IDisposableOwner.RemoveOwnership<T>(T obj)
	    {
		    return base.RemoveOwnership(obj);
	    }
    }
}
