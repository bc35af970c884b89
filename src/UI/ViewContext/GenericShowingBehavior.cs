/*
 * Builds show and hide animations for a child view from option flags. Each call to Show makes a
 * new ShowingBehaviorBuilder, turns on fade, scale and snapshot according to Flags, and returns
 * the builder's disposable that ends the animation. The fade-out variant forces all three options
 * and hides by awaiting a caller-supplied task. The hide variant plays a reverse fade and a
 * scale-out with fixed settings.
 */
using System;
using Monosyne;
using Monosyne.Scene.V2;
using Monosyne.Utils;
using SYDENOR.Common.UI.Controls;
using SYDENOR.Common.UI.Sound;

namespace SYDENOR.Common.UI.ViewContext
{
    public class GenericShowingBehavior : IShowingBehavior
    {
        public readonly ScaleSettings ScaleSettings = new ScaleSettings();
        /// <summary>
        /// These instances are shared, so changes to their fields affect every later Show made by
        /// this behavior.
        /// </summary>
        public readonly FadeSettings FadeSettings = new FadeSettings();
        public ShowingBehaviorOptions Flags;

        /// <summary>
        /// Shows the specified child.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="child">The child.</param>
        /// <returns>Disposer to kill the animation.</returns>
        public IDisposable Show(SceneObject view, SceneObject child)
        {
            return CreateBehaviorBuilder(view, child).Show();
        }

        protected virtual ShowingBehaviorBuilder CreateBehaviorBuilder(SceneObject view, SceneObject child)
        {
            ShowingBehaviorBuilder builder = ShowingBehaviorHelper.Build(view, child);

            // Each option is tested separately, so any combination of flags can apply; the builder
            // decides the order in which they take effect.
            if ((Flags & ShowingBehaviorOptions.Fade) == ShowingBehaviorOptions.Fade)
            {
                builder.Fade(FadeSettings);
            }

            if ((Flags & ShowingBehaviorOptions.Scale) == ShowingBehaviorOptions.Scale)
            {
                builder.Scale(ScaleSettings);
            }

            if ((Flags & ShowingBehaviorOptions.Snapshot) == ShowingBehaviorOptions.Snapshot)
            {
                builder.Snapshot();
            }

            return builder;
        }
    }

    public class GenericShowingBehaviorWithFadeOutTask : GenericShowingBehavior, IHidingWithFadeOutTaskBehavior
    {
        public Func<System.Threading.Tasks.Task> FadeOutTask { get; set; }

        protected override ShowingBehaviorBuilder CreateBehaviorBuilder(SceneObject view, SceneObject child)
        {
            // Overwrites Flags on every show, so values set by callers are ignored for this class.
            Flags = ShowingBehaviorOptions.Fade | ShowingBehaviorOptions.Scale | ShowingBehaviorOptions.Snapshot;

            return base.CreateBehaviorBuilder(view, child);
        }

        public virtual async System.Threading.Tasks.Task Hide()
        {
            // With no task set, Hide returns at once and plays no sound.
            if (FadeOutTask != null)
            {
                ShowingBehaviorHelper.UiSound?.Play(UISound.ButtonClick);

                try
                {
                    // Cancellation of the fade-out task ends Hide normally; other exceptions still
                    // propagate.
                    await FadeOutTask();
                }
                catch (OperationCanceledException)
                {
                }
            }
        }
    }

    public class GenericShowingWithHideBehavior : GenericShowingBehavior, IHidingBehavior
    {
        public const float DefaultHideDuration = 300;

        /// <summary>
        /// Hides the specified child.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="child">The child.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Disposer to kill the animation.</returns>
        public IDisposable Hide(SceneObject view, SceneObject child, System.Threading.CancellationToken cancellationToken)
        {
            var builder = ShowingBehaviorHelper.Build(view, child);

            if ((Flags & ShowingBehaviorOptions.Fade) == ShowingBehaviorOptions.Fade)
            {
                // Reverses the show fade, going from 1 down to 0.6 over 300.
                builder.Fade(new FadeSettings(DefaultHideDuration, 1, 0.6f, ShowingBehaviorHelper.DefaultFadeCoefficient, ShowingBehaviorHelper.InitialFadeCoefficient));
            }

            if ((Flags & ShowingBehaviorOptions.Scale) == ShowingBehaviorOptions.Scale)
            {
                // Shrinks from 1 to 0.3 using ScaleOut rather than Scale.
                builder.ScaleOut(new ScaleSettings(DefaultHideDuration, 1, 0.3f));
            }

            if ((Flags & ShowingBehaviorOptions.Snapshot) == ShowingBehaviorOptions.Snapshot)
            {
                builder.Snapshot();
            }

            ShowingBehaviorHelper.UiSound?.Play(UISound.ButtonClick);

            // Show on the builder also runs the hide animation; it starts whatever animation was
            // built.
            return builder.Show();
        }
    }
}
