/*
 * Creates a root SceneObject and adds it to the game as a component, giving other code a shared
 * Root for children and event filters. Disposing removes and disposes that root.
 */
using Monosyne;
using Monosyne.Components;
using Monosyne.Scene.V2;

namespace SYDENOR.Common
{
    public class Navigator : GameComponent
    {
        private readonly SceneObject _rootScene;

        public Navigator(Game game) : base(game)
        {
            _rootScene = new SceneObject(game);
            _rootScene.Id = "Navigator.RootScene";
            game.AddComponent(_rootScene);
        }

        public SceneObject Root
        {
            get { return _rootScene; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Game.RemoveComponent(_rootScene, ComponentRemoveMode.DefaultDispose);
            }
            base.Dispose(disposing);
        }
    }
}
