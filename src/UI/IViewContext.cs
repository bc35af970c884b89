/*
 * Extends the core view context over SceneObject. ShowModal and Show return a popup's outcome as
 * an OperationResult, and their showing behavior may be left null. Lock awaits a locked context,
 * and CreateChild makes a child context, both cancellable. Disposal comes from IDisposable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Core;
using Monosyne.Scene.V2;
using SYDENOR.Common.Controllers.Infra;

namespace SYDENOR.Common.UI
{
    public interface IViewContext : Core.UI.IViewContext<SceneObject>, IDisposable
    {
        Task<OperationResult<T>> ShowModal<T>(Popup<T> popup, CancellationToken cancellationToken, IShowingBehavior showingBehavior = null);
        Task<OperationResult<T>> Show<T>(Popup<T> popup, CancellationToken cancellationToken, IShowingBehavior showingBehavior = null);
        Task<IViewContext> Lock(CancellationToken cancellationToken = default(CancellationToken));
        IViewContext CreateChild(CancellationToken cancellationToken = default(CancellationToken));
    }
}
