/*
 * Shows a popup over a dimmed screen that leaves one rectangle undimmed. Show builds a container
 * holding four fade strips that frame the hole, a touchable object over the hole, and a centered
 * object that holds the child. One tween then raises the dimming and scales the child together.
 * The returned IDisposable stops the tween and takes all of it down.
 */
using System;
using System.Linq;
using Monosyne;
using Monosyne.Components;
using Monosyne.Ext;
using Monosyne.Ext.Scene;
using Monosyne.Ext.Utils;
using Monosyne.Scene.V2;
using Monosyne.Utils;
using Monosyne.Utils.Tweeners;
using XLog;
using SYDENOR.Common.Logging;
using SYDENOR.Common.Utils;
using Rectangle = Monosyne.Rectangle;

namespace SYDENOR.Common.UI.ViewContext
{
    public class TournamaniaSaPopupShowingBeahavior : IShowingBehavior
    {
        private static readonly Logger Log = LogManager.Default.GetLogger("TournamaniaSaShowingBehaviour");

        private readonly Rectangle _hole;

        const float FadeCoeff = 0.8f;

        public TournamaniaSaPopupShowingBeahavior(Rectangle hole)
        {
            _hole = hole;
        }

        public IDisposable Show(SceneObject view, SceneObject child)
        {
            var projection = view.Game.GetCurrentProjection().ToRectangle();
            var fadesContainer = new SceneObject(view.Game);
            view.AddChild(fadesContainer);
            Log.Info(LogCategory.UiEngine | LogCategory.Add, "Added fadeContainer to TournamaniaSaPopup");

            // The strips tile the screen around the hole: the left and right strips run the full
            // height, and the top and bottom strips span only the hole's width. Example: a
            // projection of 0,0 sized 1000x800 and a hole at 200,100 sized 300x400 give left
            // 0,0,200x800, top 200,0,300x100, bottom 200,500,300x300 and right 500,0,500x800.
            fadesContainer.AddChild(new FadeSceneObject(view.Game, FadeCoeff)
            {
                FadeRectangle = new RectangleF(projection.Left, projection.Top, _hole.Left - projection.Left, projection.Height)
            });
            fadesContainer.AddChild(new FadeSceneObject(view.Game, FadeCoeff)
            {
                FadeRectangle = new RectangleF(_hole.Left, projection.Top, _hole.Width, _hole.Top - projection.Top)
            });
            fadesContainer.AddChild(new FadeSceneObject(view.Game, FadeCoeff)
            {
                FadeRectangle = new RectangleF(_hole.Left, _hole.Bottom, _hole.Width, projection.Bottom - _hole.Bottom)
            });
            fadesContainer.AddChild(new FadeSceneObject(view.Game, FadeCoeff)
            {
                FadeRectangle = new RectangleF(_hole.Right, projection.Top, projection.Right - _hole.Right, projection.Height)
            });

            // Touchable object whose touch area is exactly the hole rectangle.
            var inputReceiver = new SceneObject(view.Game)
            {
                IsTouchable = true,
                TouchableArea = _hole
            };
            fadesContainer.AddChild(inputReceiver);

            var animationSceneObject = new SceneObject(view.Game);
            // Origin and position both sit at the screen midpoint, so the scale tween grows the
            // child around the center.
            animationSceneObject.TransformModel.Origin = projection.GetMidpoint();
            animationSceneObject.TransformModel.Position = animationSceneObject.TransformModel.Origin;

            animationSceneObject.AddChild(child);
            fadesContainer.AddChild(animationSceneObject);

            var animator = new Animator(animationSceneObject.FramePulse);
            // One tween drives both effects: f runs from 0.6 to 1, so the scale goes from 0.6 to 1
            // while every strip's Fade goes from 0.8*0.6 = 0.48 up to 0.8.
            animator.LinearInterpolation(ShowingBehaviorHelper.DefaultShowDuration, ShowingBehaviorHelper.DefaultScaleFrom, ShowingBehaviorHelper.DefaultScaleTo,
                                       f =>
                                       {
                                           foreach (var fsObject in fadesContainer.Children.OfType<FadeSceneObject>())
                                           {
                                               fsObject.Fade = FadeCoeff * f;
                                           }
                                           animationSceneObject.TransformModel.Scale = new Vector2D(f, f);
                                       },
                                       time => Elastic.EaseOutOnUnitInterval(time, FadeCoeff));

            return new DisposableSource(() =>
            {
                animator.Dispose();
                // The child is detached before the container is destroyed, so RemoveAndDestroy
                // takes down only the strips, the receiver and the animation object, not the
                // popup.
                animationSceneObject.RemoveChild(child);
                view.RemoveChild(fadesContainer, ComponentRemoveMode.RemoveAndDestroy);
                Log.Info(LogCategory.UiEngine | LogCategory.Delete, "Removed FadeContainer from TournamaniaSaPopup");
            });
        }
    }
}
