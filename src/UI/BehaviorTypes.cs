/*
 * Contracts for showing and hiding a child inside a view. Each returns an IDisposable, and hiding
 * also takes a cancellation token. The fade-out variant hides as an awaitable task.
 */
using Monosyne.Scene.V2;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SYDENOR.Common.UI
{
    public interface IShowingBehavior
    {
        IDisposable Show(SceneObject view, SceneObject child);
    }

    public interface IHidingBehavior
    {
        IDisposable Hide(SceneObject view, SceneObject child, CancellationToken cancellationToken);
    }

    public interface IHidingWithFadeOutTaskBehavior
    {
        Task Hide();
    }
}
