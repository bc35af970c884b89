/*
 * Builds the showing behaviors and animation pieces that popups are shown with. The static
 * properties hand out preset behaviors that differ only in option flags and fade settings, and the
 * Configure extensions let a caller adjust one before use. The other methods each build one
 * effect: a centered container, a scale tween, a fade layer, a darkened snapshot that takes all
 * touches, or a snapshot holder. Each returns an IDisposable that stops its tween and undoes the
 * effect, and several also return a setter so the child can be attached after the effect exists.
 */
using System;
using Monosyne;
using Monosyne.Components;
using Monosyne.Ext;
using Monosyne.Ext.Scene;
using Monosyne.Ext.Utils;
using Monosyne.Graphics;
using Monosyne.Scene.V2;
using Monosyne.Utils;
using Monosyne.Utils.RenderSupportRender;
using Monosyne.Utils.Tweeners;
using SYDENOR.Common.Logging;
using SYDENOR.Common.UI.Controls;
using SYDENOR.Common.UI.Sound;
using SYDENOR.Common.Utils;
using XLog;
using XLog.Level;

namespace SYDENOR.Common.UI.ViewContext
{
    public static class ShowingBehaviorHelper
    {
        static readonly Logger Log = LogManager.Default.GetLogger("ShowingBehavior");

        /// <summary>
        /// Length of the default scale-in tween passed to Animator.LinearInterpolation; with the
        /// default scale limits the object grows from 0.6 to 1 over this duration.
        /// </summary>
        public const float DefaultShowDuration = 500;
        public const float DefaultScaleFrom = 0.6f;
        public const float DefaultScaleTo = 1f;
        public const float InitialFadeCoefficient = 1f;
        /// <summary>
        /// Animated fades multiply the tweened value by a coefficient such as this one, and the
        /// tweens in this class also pass 0.8 as the parameter of the elastic easing.
        /// </summary>
        public const float DefaultFadeCoefficient = 0.8f;

        public static IUISound UiSound;

        public static ShowingBehaviorBuilder Build(SceneObject view, SceneObject child)
        {
            return new ShowingBehaviorBuilder(view, child);
        }

        /// <summary>
        /// Each preset property builds a new instance on every read, so configuring one result
        /// never changes what later callers receive.
        /// </summary>
        public static GenericShowingWithHideBehavior SnapshotBackShowingWithHideBehavior
        {
            get
            {
                return new GenericShowingWithHideBehavior
                {
                    Flags = ShowingBehaviorOptions.Fade | ShowingBehaviorOptions.Scale | ShowingBehaviorOptions.Snapshot
                };
            }
        }

        public static GenericShowingWithHideBehavior NoFadeSnapshotBackShowingWithHideBehavior
        {
            get
            {
                return new GenericShowingWithHideBehavior
                {
                    Flags = ShowingBehaviorOptions.Scale | ShowingBehaviorOptions.Snapshot
                };
            }
        }

        public static GenericShowingBehavior NoFadeShowingBehavior
        {
            get {
                return new GenericShowingBehavior
                {
                    Flags = ShowingBehaviorOptions.Scale | ShowingBehaviorOptions.Snapshot
                };
            }
        }

        public static GenericShowingBehavior DefaultShowingBehavior
        {
            get
            {
                return new GenericShowingBehavior
                {
                    Flags = ShowingBehaviorOptions.Fade | ShowingBehaviorOptions.Scale
                };
            }
        }

        public static GenericShowingBehavior SnapshotBackShowingBehavior
        {
            get {
                return new GenericShowingBehavior
                {
                    Flags = ShowingBehaviorOptions.Fade | ShowingBehaviorOptions.Scale | ShowingBehaviorOptions.Snapshot
                };
            }
        }

        public static GenericShowingBehavior EmptyShowingBehavior
        {
            get
            {
                // A fade of zero strength that is set at once rather than tweened, combined with a
                // snapshot.
                return new GenericShowingBehavior
                {
                    Flags = ShowingBehaviorOptions.Fade | ShowingBehaviorOptions.Snapshot,
                    FadeSettings =
                    {
                        InitialFadeCoefficient = 0.0f,
                        FadeCoefficient = 0.0f,
                        Animate = false
                    }
                };
            }
        }

        public static GenericShowingBehavior FadeShowingBehavior
        {
            get {
                // Fade only, at a full strength of 1 instead of the 0.8 default.
                return new GenericShowingBehavior
                {
                    Flags = ShowingBehaviorOptions.Fade,
                    FadeSettings =
                    {
                        FadeCoefficient = 1f
                    }
                };
            }
        }

        public static IShowingBehavior NullShowingBehavior
        {
            get
            {
                // No flags or settings are set here, so this keeps whatever defaults
                // GenericShowingBehavior has.
                return new GenericShowingBehavior();
            }
        }

        /// <summary>
        /// Runs the action on the behavior's own FadeSettings and returns the same instance, so a
        /// call can be chained after a preset property.
        /// </summary>
        public static GenericShowingBehavior ConfigureFade(this GenericShowingBehavior showingBehavior, Action<FadeSettings> configureAction)
        {
            configureAction(showingBehavior.FadeSettings);
            return showingBehavior;
        }

        public static GenericShowingBehavior ConfigureScale(this GenericShowingBehavior showingBehavior, Action<ScaleSettings> configureAction)
        {
            configureAction(showingBehavior.ScaleSettings);
            return showingBehavior;
        }

        /// <summary>
        /// Wraps the child in a new container whose origin and position are both set to the
        /// projection midpoint, so scaling the container grows and shrinks the child around the
        /// screen center. Disposing only detaches the child and leaves the container to the caller.
        /// </summary>
        public static IDisposable AnimationObject(SceneObject view, SceneObject child, out SceneObject animationSceneObject)
        {
            animationSceneObject = new SceneObject(view.Game);
            animationSceneObject.TransformModel.Origin = view.Game.GetCurrentProjection().GetMidpoint();
            animationSceneObject.TransformModel.Position = animationSceneObject.TransformModel.Origin;
            animationSceneObject.AddChild(child);
            // Copied to a local because a lambda cannot capture an out parameter.
            var aso = animationSceneObject;
            return new DisposableSource(() =>
            {
                aso.RemoveChild(child);
            });
        }

        /// <summary>
        /// Tweens a uniform scale from ScaleFrom to ScaleTo over Duration on the given frame pulse
        /// with elastic ease-out; disposing stops the tween wherever it has reached.
        /// </summary>
        public static IDisposable Scale(SceneObject animationSceneObject, IFramePulse framePulse, ScaleSettings scaleSettings)
        {
            var scaleAnimator = new Animator(framePulse);
            scaleAnimator.LinearInterpolation(scaleSettings.Duration, scaleSettings.ScaleFrom, scaleSettings.ScaleTo,
                f => animationSceneObject.TransformModel.Scale = new Vector2D(f, f),
                time => Elastic.EaseOutOnUnitInterval(time, DefaultFadeCoefficient));

            return new DisposableSource(() => { scaleAnimator.Dispose(); });
        }

        /// <summary>
        /// Same tween as Scale but with cubic ease-in, so the change starts slowly and speeds up;
        /// the caller chooses the direction through ScaleFrom and ScaleTo, for example 1 to 0.6 to
        /// shrink.
        /// </summary>
        public static IDisposable ScaleOut(SceneObject animationSceneObject, IFramePulse framePulse, ScaleSettings scaleSettings)
        {
            var scaleAnimator = new Animator(framePulse);
            scaleAnimator.LinearInterpolation(scaleSettings.Duration, scaleSettings.ScaleFrom, scaleSettings.ScaleTo,
                f => animationSceneObject.TransformModel.Scale = new Vector2D(f, f),
                Cubic.EaseInOnUnitInterval);

            return new DisposableSource(() => { scaleAnimator.Dispose(); });
        }

        /// <summary>
        /// Creates a fade layer that starts at InitialFadeCoefficient. It either tweens Fade from
        /// FadeCoefficient*FadeFrom to FadeCoefficient*FadeTo or, when Animate is false, sets the
        /// end value at once. The child is added later through setChildAction, and only a child
        /// added that way is removed on dispose, using childRemoveMode.
        /// </summary>
        public static IDisposable Fade(Game game, IFramePulse framePulse,
            out FadeSceneObject fadeSceneObject, out Action<SceneObject> setChildAction,
            FadeSettings fadeSettings,
            ComponentRemoveMode childRemoveMode = ComponentRemoveMode.RemoveAndDestroy)
        {
            var fsObject = new FadeSceneObject(game, fadeSettings.InitialFadeCoefficient);
            fadeSceneObject = fsObject;

            SceneObject child = null;
            // Remembers the last child passed in so the disposer knows what to remove; a second
            // call replaces the remembered child while the first one stays added.
            setChildAction = newChild =>
            {
                child = newChild;
                fsObject.AddChild(child);
            };

            Animator fadeAnimator = null;
            if (fadeSettings.Animate)
            {
                fadeAnimator = new Animator(framePulse);
                // Example: with FadeCoefficient 0.8 and a tween from 0 to 1, Fade moves from 0 up
                // to 0.8.
                fadeAnimator.LinearInterpolation(fadeSettings.Duration, fadeSettings.FadeFrom, fadeSettings.FadeTo,
                                                 f => fsObject.Fade = fadeSettings.FadeCoefficient*f,
                                                 time => Elastic.EaseOutOnUnitInterval(time, DefaultFadeCoefficient));
            }
            else
            {
                fsObject.Fade = fadeSettings.FadeCoefficient * fadeSettings.FadeTo;
            }

            return new DisposableSource(() =>
            {
                // The tween is stopped first so it no longer writes to the layer once the layer is
                // disposed.
                fadeAnimator.DisposeIfNotNull();

                if (child != null)
                {
                    fsObject.RemoveChild(child, childRemoveMode);
                }

                fsObject.Dispose();
            });
        }

        /// <summary>
        /// Darkens the snapshot texture itself instead of adding a layer. A modulating vertex-color
        /// effect multiplies the texture by a gray of 1 minus the fade. The texture is made
        /// touchable over its full size with a handler that accepts every touch, so touches on the
        /// background are consumed. The previous effect and touch state are saved first and
        /// restored on dispose.
        /// </summary>
        internal static IDisposable Fade(Game game, IFramePulse framePulse,
            SnapshotBackSceneObject snapshotBackObject,
            FadeSettings fadeSettings)
        {
            Animator fadeAnimator = null;

            var texture = snapshotBackObject.Texture;

            var oldEffect = texture.Effect;
            var oldIsTouchable = texture.IsTouchable;
            var oldTouchableArea = texture.TouchableArea;

            texture.Effect = new VertexColor(game.RenderSupport) {TextureFunction = TextureFunction.Modulate};

            Action<SceneObject, Monosyne.Events.AbstractTouchEvent> acceptTouches = (o, e) => e.Accept();
            texture.TouchEvent += acceptTouches;

            texture.IsTouchable = true;
            var textureSize = new Size(texture.TextureRenderer.Texture.Width, texture.TextureRenderer.Texture.Height);
            texture.TouchableArea = new Rectangle(Vector2D.Zero, textureSize);

            if (fadeSettings.Animate)
            {
                fadeAnimator = new Animator(framePulse);
                // With FadeCoefficient 0.8 and f reaching 1, the gray is 1 - 0.8 = 0.2, which
                // leaves the snapshot at a fifth of its brightness.
                fadeAnimator.LinearInterpolation(fadeSettings.Duration, fadeSettings.FadeFrom, fadeSettings.FadeTo,
                                                 f => texture.TransformModel.Color = GetOpaqueColor(1 - fadeSettings.FadeCoefficient * f),
                                                 time => Elastic.EaseOutOnUnitInterval(time, DefaultFadeCoefficient));
            }
            else
            {
                texture.TransformModel.Color = GetOpaqueColor(1 - fadeSettings.FadeCoefficient * fadeSettings.FadeTo);
            }

            return new DisposableSource(() =>
            {
                texture.TouchEvent -= acceptTouches;
                texture.Effect = oldEffect;
                texture.IsTouchable = oldIsTouchable;
                texture.TouchableArea = oldTouchableArea;

                fadeAnimator.DisposeIfNotNull();
            });
        }

        /// <summary>
        /// Gray with all three color channels equal to the coefficient and alpha fixed at 1, so
        /// modulating darkens the texture without making it transparent.
        /// </summary>
        private static Color GetOpaqueColor(float coefficient)
        {
            return new Color(new ColorF(coefficient, coefficient, coefficient, 1f));
        }

        /// <summary>
        /// Returns a setter that adds the child to the snapshot object's view. Disposing removes
        /// only a child added that way, using childRemoveMode, and removes nothing when none was
        /// added; it always writes a log line.
        /// </summary>
        public static IDisposable Snapshot(SnapshotBackSceneObject snapshotBackSceneObject,
            out Action<SceneObject> setChildAction,
            ComponentRemoveMode childRemoveMode = ComponentRemoveMode.RemoveAndDestroy)
        {
            SceneObject child = null;
            setChildAction = newChild =>
            {
                child = newChild;
                snapshotBackSceneObject.AddView(child);
            };

            return new DisposableSource(() =>
            {
                Log.Info(LogCategory.UiEngine | LogCategory.Delete, $"Calling snapshotBackSceneObject.RemoveView: FadeSceneObject with child {child?.GetType().FullName}.");
                if (child != null)
                {
                    snapshotBackSceneObject.RemoveView(child, childRemoveMode);
                }
            });
        }
    }
}
