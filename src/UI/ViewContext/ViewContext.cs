/*
 * Shows popups on one scene view and ties their lifetime to cancellation. Each show registers the
 * popup in the shared navigation stack, applies a showing behavior, awaits the popup's Close event
 * and then undoes the effect. ShowModal serializes shows through a one-slot semaphore, which Lock
 * also takes and holds until the returned context is disposed. Disposing cancels a token linked
 * into every pending show, and CreateChild returns a context on the same view that ends when the
 * given token is cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Core;
using Core.UI;
using Monosyne;
using Monosyne.Components;
using Monosyne.Events;
using Monosyne.Ext;
using Monosyne.Ext.Scene;
using Monosyne.Ext.Utils;
using Monosyne.Graphics;
using Monosyne.Scene.V2;
using Monosyne.Src.Utils;
using Monosyne.Utils;
using Monosyne.Utils.RenderSupportRender;
using Nito.AsyncEx;
using SYDENOR.Common.Logging;
using SYDENOR.Common.UI.Controls;
using SYDENOR.Common.UI.Sound;
using XLog;
using XLog.Level;
using ViewContext = SYDENOR.Common.UI.ViewContext.ViewContext;

namespace SYDENOR.Common.UI.ViewContext
{
    public class ViewContext : IViewContext, IViewContext<SceneObject>, IDisposable
    {
        public delegate ViewContext Factory(SceneObject view, string tag);

        private static readonly Logger Log = LogManager.Default.GetLogger("ViewContext");
        /// <summary>
        /// Shared by all instances; each generated tag takes the next number.
        /// </summary>
        private static int _counter;

        private readonly SceneObject _view;
        private readonly NavigationStack _navigationStack;
        private readonly Action _disposeCallback;
        private readonly CancellationTokenSource _disposeCts;
        /// <summary>
        /// Has one slot, taken by ShowModal for the length of a show and by Lock until the locked
        /// context is disposed.
        /// </summary>
        private readonly AsyncSemaphore _semaphore;
        public readonly string Tag;

        public ViewContext(SceneObject view, NavigationStack navigationStack, string tag)
            : this(view, navigationStack, tag, null)
        {
            // Only the public constructor fills in a missing tag: an id-based tag is preferred,
            // and otherwise a counter tag such as Tag->3 is used.
            if (string.IsNullOrEmpty(tag))
            {
                if (view.Id != null)
                {
                    Tag = "ViewId->" + view.Id;
                }
                else
                {
                    Tag = "Tag->" + (++_counter);
                }
            }
        }

        protected ViewContext(SceneObject view, NavigationStack navigationStack, string tag, Action disposeCallback)
        {
            _view = view;
            _navigationStack = navigationStack;
            _disposeCallback = disposeCallback;
            Tag = tag;
            _disposeCts = new CancellationTokenSource();
            _semaphore = new AsyncSemaphore(1);
        }

        /// <summary>
        /// The token's cancelled state serves as the disposed flag, so repeat calls do nothing. The
        /// callback, which for a locked context releases the parent's semaphore, runs before
        /// pending shows are cancelled.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (!_disposeCts.IsCancellationRequested)
            {
                if (_disposeCallback != null)
                {
                    _disposeCallback();
                }

                _disposeCts.Cancel();
            }
        }

        public SceneObject View
        {
            get { return _view; }
        }

        public async Task<OperationResult<T>> ShowModal<T>(Popup<T> popup, CancellationToken cancellationToken, IShowingBehavior showingBehavior = null)
        {
            Log.Info(LogCategory.UiEngine, "ShowModal - " + popup.GetType().Name);
            // Linked so that either disposing this context or cancelling the caller's token ends
            // both the wait and the show.
            var linked = CancellationTokenSource.CreateLinkedTokenSource(_disposeCts.Token, cancellationToken);
            var token = linked.Token;
            var acquired = false;

            try
            {
                await _semaphore.WaitAsync(token);
                // Set only after the wait succeeds, so a cancelled wait does not release a slot it
                // never took.
                acquired = true;

                return await ShowInternal(popup, token, showingBehavior);
            }
            catch (OperationCanceledException)
            {
                Log.Debug(LogCategory.UiEngine, string.Format("Showing modal {0} was cancelled", popup.GetType().Name));
                // A cancelled wait returns an empty result instead of throwing; a cancelled show
                // is turned into an empty result inside ShowInternal.
                return new OperationResult<T>();
            }
            finally
            {
                if (acquired)
                {
                    _semaphore.Release();
                }
                linked.Dispose();
            }
        }

        /// <summary>
        /// Does not take the semaphore, so it can run alongside a modal show. A continuation
        /// disposes the linked source once the task ends, whatever the outcome.
        /// </summary>
        public Task<OperationResult<T>> Show<T>(Popup<T> popup, CancellationToken cancellationToken, IShowingBehavior showingBehavior = null)
        {
            Log.Info(LogCategory.UiEngine, "Show - " + popup.GetType().Name);
            var linked = CancellationTokenSource.CreateLinkedTokenSource(_disposeCts.Token, cancellationToken);
            var task = ShowInternal(popup, linked.Token, showingBehavior);
            task.ContinueWith(t => linked.Dispose(), TaskContinuationOptions.ExecuteSynchronously);

            return task;
        }

        private async Task<OperationResult<T>> ShowInternal<T>(Popup<T> popup, CancellationToken cancellationToken, IShowingBehavior showingBehavior)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return new OperationResult<T>();
            }

            Guard.EnsureThread(Guard.ThreadType.Main);

            if (!popup.SkipRegistrationInNavigationStack)
                _navigationStack.Register(popup);

            IShowingBehavior behavior = null;
            IDisposable showEffect = null;

            try
            {
                // When no behavior is given, the fade, scale and snapshot preset with hiding is
                // used.
                behavior = showingBehavior ?? ShowingBehaviorHelper.SnapshotBackShowingWithHideBehavior;
                showEffect = behavior.Show(_view, popup);
                
                popup.OnShow();

                var res = await TaskUtils.FromEvent<OperationResult<T>>(
                    handler => popup.Close += handler,
                    handler => popup.Close -= handler,
                    cancellationToken);

                // On a normal close the effect is undone here and showEffect is cleared, so the
                // finally block does not undo it a second time.
                await HideWithFadeOut(behavior);
                showEffect.Dispose();
                showEffect = null;

                return res;
            }
            catch (OperationCanceledException)
            {
                return new OperationResult<T>();
            }
            finally
            {
                var hidingBehavior = behavior as IHidingBehavior;  
                
                // Behaviors that can hide run their hide effect for 300 ms on the game's frame
                // pulse before it is disposed. This is skipped once cancelled, and a cancellation
                // during the wait is swallowed so the cleanup below still runs.
                if (hidingBehavior != null && !cancellationToken.IsCancellationRequested)
                {
                    using (hidingBehavior.Hide(_view, popup, cancellationToken))
                    {
                        try
                        {
                            await GameTimer.Wait(TimeSpan.FromMilliseconds(300), _view.Game.FramePulse, cancellationToken);
                        }
                        catch (OperationCanceledException)
                        {
                        }
                    }
                }

                // showEffect is still set only when the normal close path was not completed, for
                // example after cancellation or an exception, so the effect is undone here
                // instead.
                if (showEffect != null)
                {
                    await HideWithFadeOut(behavior);
                }
                showEffect?.Dispose();
                if (!popup.SkipRegistrationInNavigationStack)
                    _navigationStack.Unregister(popup);
            }
        }

        private async Task HideWithFadeOut(IShowingBehavior behavior)
        {
            var hideWithFadeOut = behavior as IHidingWithFadeOutTaskBehavior;
            if(hideWithFadeOut != null)
                await hideWithFadeOut.Hide();
        }

        /// <summary>
        /// Waits for the semaphore, then returns a new context on the same view whose dispose
        /// callback releases it, so modal shows on this context wait until the lock holder disposes
        /// it. The locked context has a semaphore of its own, so shows through it are not blocked
        /// by the lock.
        /// </summary>
        public async Task<IViewContext> Lock(CancellationToken cancellationToken = default(CancellationToken))
        {
            if (_disposeCts.IsCancellationRequested)
            {
                throw new ObjectDisposedException("ViewContext");
            }

            // Cancelling the token gives up the wait without taking the slot.
            await _semaphore.WaitAsync(cancellationToken);
            return new ViewContext(_view, _navigationStack, string.Format(LockedTagFormat, Tag, ++_counter), () => _semaphore.Release());
        }

        public IViewContext CreateChild(CancellationToken cancellationToken = default(CancellationToken))
        {
            if (_disposeCts.IsCancellationRequested)
            {
                throw new ObjectDisposedException("ViewContext");
            }

            // Example: a parent tagged ViewId->main with the counter at 4 gives the child the tag
            // ViewId->main:5:Child.
            var child = new ViewContext(_view, _navigationStack, string.Format(ChildTagFormat, Tag, ++_counter));
            // Cancelling the token disposes the child, which ends its popups.
            cancellationToken.Register(() => ((IDisposable)child).Dispose());
            return child;
        }

        /// <summary>
        /// Filled with the parent tag and the next counter value.
        /// </summary>
        readonly string LockedTagFormat = "{0}:{1}:Locked";
        readonly string ChildTagFormat = "{0}:{1}:Child";
    }
}
