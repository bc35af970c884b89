/*
 * Turns a touch outside a set of scene objects into a cancellation. It installs a
 * RectangularTouchFilter on the Navigator root and registers itself on the NavigationStack.
 * Cancel, reached by an outside touch or through the stack, removes both and raises Canceled. Add
 * and Remove must be called on the game thread; the filter swap is marshalled through the thread
 * environment, while stack registration happens at once.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Monosyne;
using Monosyne.Ext;
using Monosyne.Scene.V2;
using Monosyne.Src.Utils;
using XLog;

namespace SYDENOR.Common
{
    public class TouchHook : ICancallable, IDisposable
    {
        private readonly string _name;
        private readonly Navigator _navigator;
        private readonly NavigationStack _navigationStack;
        private readonly IThreadEnvironment _threadEnvironment;
        private readonly SceneObject[] _ignoredObjects;

        private RectangularTouchFilter _touchFilter;

        public event Action Canceled = () => { };
        /// <summary>
        /// Keeps repeated Add calls from registering on the stack more than once, while each call
        /// still rebuilds the filter.
        /// </summary>
        private bool _registered;

        private static readonly Logger Log = LogManager.Default.GetLogger("TouchHook");

        public TouchHook(string name, Navigator navigator, NavigationStack navigationStack, IThreadEnvironment threadEnvironment, params SceneObject[] ignoredObjects)
        {
            _name = name;
            _navigator = navigator;
            _navigationStack = navigationStack;
            _threadEnvironment = threadEnvironment;
            _ignoredObjects = ignoredObjects;
        }

        public static Task Apply(string name, Navigator navigator, NavigationStack navigationStack, IThreadEnvironment threadEnvironment, bool exclusive = true, params SceneObject[] extraObjects)
        {
            var hook = new TouchHook(name, navigator, navigationStack, threadEnvironment);
            hook.Add(exclusive, extraObjects);

            // The task is built from the hook's Canceled event, and its unsubscribe step also
            // disposes the hook, removing the filter and stack entry.
            return TaskUtils.FromEvent(action => { hook.Canceled += action; },
                action =>
                {
                    hook.Canceled -= action;
                    hook.Dispose();
                });
        }

        public void Add(bool exclusive = true, params SceneObject[] extraObjects)
        {
            Guard.EnsureThread(Guard.ThreadType.Game);

            // Removing before adding replaces any earlier filter, so calling Add again with other
            // extraObjects leaves a single filter on the root.
            _threadEnvironment.MarshalAsync(() =>
            {
                RemoveTouchFilter();
                AddTouchFilter(exclusive, extraObjects);
            });

            if (_registered) return;
            _navigationStack.Register(this);
            _registered = true;

            Log.Trace($"'{_name}' touch hook added.");
        }

        public void Remove()
        {
            Guard.EnsureThread(Guard.ThreadType.Game);

            _threadEnvironment.MarshalAsync(() =>
            {
                RemoveTouchFilter();
            });
            // Unregister runs even when the hook is not registered; the stack simply raises
            // Updated without removing anything.
            _navigationStack.Unregister(this);
            _registered = false;

            Log.Trace($"'{_name}' touch hook removed.");
        }

        public void Cancel()
        {
            Remove();
            Canceled();
        }

        /// <summary>
        /// Accept behaves exactly like Cancel, so AcceptLast on the stack also dismisses the hook
        /// and raises Canceled.
        /// </summary>
        public void Accept()
        {
            Cancel();
        }

        public void Dispose()
        {
            Remove();
        }

        private void AddTouchFilter(bool exclusive, params SceneObject[] extraObjects)
        {
            // Rectangles are taken from the objects' touchable areas at this moment. Touches
            // inside any of them pass, and any other touch cancels the hook.
            _touchFilter = new RectangularTouchFilter(RectangularTouchFilter.Mode.TouchArea, _name, exclusive, _ignoredObjects.Concat(extraObjects).ToArray());
            _touchFilter.TouchOutsideAllowedAreas += Cancel;
            _navigator.Root.EventFilters.Add(_touchFilter);
        }

        private void RemoveTouchFilter()
        {
            if (_touchFilter != null)
            {
                // Unhooking Cancel before removal keeps a discarded filter from cancelling the
                // hook later.
                _touchFilter.TouchOutsideAllowedAreas -= Cancel;
                _navigator.Root.EventFilters.Remove(_touchFilter);
            }
        }
    }
}
