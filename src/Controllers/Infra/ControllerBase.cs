/*
 * Runs a tree of UI controllers through a fixed lifecycle. Initialize moves a controller from
 * Created to Initialized. Start and Stop move it between Running and Stopped and carry the change
 * down to its children. Dispose tears down the whole subtree. Events travel either up the Parent
 * chain or down through the children until some HandleEvent returns true. Two token sources give
 * subclasses cancellation tied to stopping and to disposal, and ControllerWithResultBase exposes a
 * task that a subclass settles once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Core.Controllers.Infra.Events;
using Monosyne;
using Monosyne.Scene.V2;
using SYDENOR.Common.Logging;
using SYDENOR.Common.UI;
using SYDENOR.Common.Utils;
using Monosyne.Ext;
using XLog;
using XLog.Mixins;
using Size = Monosyne.Size;

namespace SYDENOR.Common.Controllers.Infra
{
    /// <summary>
    /// States in the order a controller normally passes through them; Start can bring a Stopped
    /// controller back to Running, while Disposed is final.
    /// </summary>
    public enum ControllerState
    {
        Created,
        Initialized,
        Running,
        Stopped,
        Disposed,
    }

    public abstract class ControllerBase : IDisposable
    {
        protected static Logger Log = LogManager.Default.GetLogger("ControllerBase");

        public SceneObject Canvas;

        private readonly string _controllerName;

        /// <summary>
        /// Kept in insertion order; DispatchDivingEvent walks it from the end, so the most recently
        /// added child sees events first.
        /// </summary>
        private readonly List<ControllerBase> _childControllers = new List<ControllerBase>();
        /// <summary>
        /// Returns the live list, so adding to it directly skips the Parent assignment and the
        /// automatic start done by AddController.
        /// </summary>
        public List<ControllerBase> Childs => _childControllers;

        public IViewContext ViewContext { get; protected set; }

        public ControllerState State { get; private set; }
        public ControllerBase Parent { get; set; }

        /// <summary>
        /// Recreated on every Start and cancelled on Stop, so each running period gets a fresh
        /// token; it is null until the first Start, so StopToken and IsControllerAlive can only be
        /// read after starting.
        /// </summary>
        private CancellationTokenSource _stopToken;
        public CancellationToken StopToken => _stopToken.Token;
        protected bool IsControllerAlive => !StopToken.IsCancellationRequested;

        /// <summary>
        /// Created in Initialize and cancelled in Dispose, after the children are disposed and
        /// before OnDispose runs.
        /// </summary>
        private CancellationTokenSource _disposeToken;
        protected CancellationToken DisposeToken => _disposeToken.Token;

        protected ControllerBase()
        {
            State = ControllerState.Created;
            // The runtime type name is used only in log messages.
            _controllerName = GetType().Name;
        }

        public virtual bool HasFastInitialization => false;

        public void SetCanvas(SceneObject canvas)
        {
            Canvas = canvas;
        }

        public void SetViewContext(IViewContext viewContext)
        {
            ViewContext = viewContext;
            // The hook runs after the property is assigned, so overrides already see the new
            // ViewContext.
            OnViewContextChanged(viewContext);
        }

        /// <summary>
        /// Allowed once, and only from Created. The dispose token exists before OnInitialize, so
        /// subclass setup can use DisposeToken. State changes only after OnInitialize returns, so
        /// an exception leaves the controller in Created.
        /// </summary>
        public void Initialize()
        {
            if (State != ControllerState.Created)
            {
                throw new InvalidOperationException($"Initialized called from non-'{ControllerState.Created}' state");
            }

            _disposeToken = new CancellationTokenSource();
            Log.Trace(LogCategory.Core | LogCategory.Init, $"Initializing '{_controllerName}'");
            OnInitialize();
            State = ControllerState.Initialized;
        }

        /// <summary>
        /// Does nothing if already Running. The subclass starts before its children, and State
        /// becomes Running only after all of them. A child added during OnStart is therefore
        /// started by the loop, not by AddController. The loop runs over a snapshot, so a starting
        /// child may add or remove siblings.
        /// </summary>
        public void Start()
        {
            if (State == ControllerState.Created || State == ControllerState.Disposed)
            {
                throw new InvalidOperationException("Controller should be initialized before adding");
            }

            if (State != ControllerState.Running)
            {
                _stopToken = new CancellationTokenSource();
                Log.Info(LogCategory.Core, $"Starting '{_controllerName}'");
                OnStart();
                foreach (var c in _childControllers.ToArray())
                {
                    c.Start();
                }
                State = ControllerState.Running;
            }
        }

        /// <summary>
        /// Throws only from Created; from Initialized, Stopped or Disposed it does nothing. The
        /// token is cancelled first so pending work sees the stop, then running children stop, and
        /// OnStop runs last, after the whole subtree.
        /// </summary>
        public void Stop()
        {
            if (State == ControllerState.Created)
            {
                throw new InvalidOperationException("Controller can not be stopped from current state");
            }

            if (State == ControllerState.Running)
            {
                Log.Info(LogCategory.Core, $"Stopping '{_controllerName}'");
                _stopToken.Cancel();
                foreach (var c in _childControllers.ToArray())
                {
                    if (c.State == ControllerState.Running)
                    {
                        c.Stop();
                    }
                }
                OnStop();
                State = ControllerState.Stopped;
            }
        }

        /// <summary>
        /// Stops a running controller first, then tears down only from Initialized or Stopped; a
        /// Created or already Disposed controller is left as is, so repeated calls do nothing.
        /// Children are disposed before this controller's token and OnDispose, so teardown goes
        /// from the leaves up.
        /// </summary>
        public void Dispose()
        {
            if (State == ControllerState.Running)
            {
                Stop();
            }

            if (State == ControllerState.Initialized || State == ControllerState.Stopped)
            {
                Log.Trace(LogCategory.Core, $"Disposing '{_controllerName}'");
                foreach (var c in _childControllers.ToArray())
                {
                    c.Dispose();
                }
                _disposeToken.Cancel();
                OnDispose();
                State = ControllerState.Disposed;
            }
        }

        protected abstract void OnInitialize();
        protected abstract void OnStart();
        protected abstract void OnStop();
        protected abstract void OnDispose();

        protected virtual void OnViewContextChanged(IViewContext viewContext)
        {
        }

        /// <summary>
        /// Parent is set first so the child can bubble events at once. A child added to a running
        /// parent is started immediately, which requires it to be initialized already. Adding the
        /// same controller twice lists it twice.
        /// </summary>
        public void AddController(ControllerBase controller)
        {
            controller.Parent = this;
            _childControllers.Add(controller);
            if (State == ControllerState.Running)
            {
                controller.Start();
            }
        }

        /// <summary>
        /// Stops and disposes the child before detaching it, so the child must have left Created,
        /// since Stop throws there.
        /// </summary>
        public void RemoveController(ControllerBase controller)
        {
            controller.Stop();
            controller.Dispose();
            controller.Parent = null;
            _childControllers.Remove(controller);
        }

        /// <summary>
        /// Tries this controller's handler, then climbs one Parent link per call; an event that no
        /// controller up to the root handles is only logged as a warning.
        /// </summary>
        public void DispatchBubblingEvent(IEvent e)
        {
            if (HandleEvent(e))
            {
                Log.Trace(LogCategory.Core, $"Handled event '{e.GetType().Name}' by '{_controllerName}'");
            }
            else if (Parent != null)
            {
                Log.Trace(LogCategory.Core, $"Passing event '{e.GetType().Name}' to parent");
                Parent.DispatchBubblingEvent(e);
            }
            else
            {
                Log.Warn(LogCategory.Core, $"Event '{e.GetType().Name}' is unprocessed");
            }
        }

        /// <summary>
        /// Depth-first: this controller, then each child subtree from last to first, ending at the
        /// first handler that returns true. Example: with children A then B, B and its descendants
        /// are tried before A.
        /// </summary>
        public bool DispatchDivingEvent(IEvent e)
        {
            if (HandleEvent(e))
            {
                return true;
            }
            for (var i = _childControllers.Count - 1; i >= 0; i--)
            {
                if (_childControllers[i].DispatchDivingEvent(e))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handles nothing by default; an override returns true to consume the event, which ends
        /// both bubbling and diving.
        /// </summary>
        protected virtual bool HandleEvent(IEvent e)
        {
            return false;
        }

        /// <summary>
        /// Either argument may be null, which makes this a plain remove or a plain add; removal
        /// happens before the addition.
        /// </summary>
        protected void RemoveAndAdd(ControllerBase oldController, ControllerBase newController)
        {
            if (oldController != null)
            {
                RemoveController(oldController);
            }

            if (newController != null)
            {
                AddController(newController);
            }
        }
    }

    public abstract class ControllerResultBase
    {
        /// <summary>
        /// A weak reference, so a result object does not keep its controller alive.
        /// </summary>
        private readonly WeakReference<ControllerBase> _weakReference;

        protected ControllerResultBase(ControllerBase controller)
        {
            _weakReference = new WeakReference<ControllerBase>(controller);
        }

        public ControllerBase Controller => _weakReference.GetUnsafe();
    }

    /// <summary>
    /// Result settles only once: Complete and Fail use the Try forms, so any call after the first
    /// outcome is ignored.
    /// </summary>
    public abstract class ControllerWithResultBase<T> : ControllerBase
    {
        private readonly TaskCompletionSource<T> _resultSource = new TaskCompletionSource<T>();

        public Task<T> Result => _resultSource.Task;

        protected void Complete(T result)
        {
            _resultSource.TrySetResult(result);
        }

        protected void Fail(Exception e)
        {
            _resultSource.TrySetException(e);
        }
    }

    /// <summary>
    /// For controllers whose result carries no value, with Unit as the type argument.
    /// </summary>
    public abstract class ControllerWithResultBase : ControllerWithResultBase<Unit>
    {
    }
}
