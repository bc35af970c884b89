/*
 * Keeps cancellable items in registration order and lets callers cancel or accept the most
 * recently registered one. Updated fires after every Register and Unregister.
 */
using System;
using System.Collections.Generic;

namespace SYDENOR.Common
{
    public class NavigationStack
    {
        private LinkedList<ICancallable> _stack;

        public event Action Updated = () => { };
        
        public NavigationStack()
        {
            _stack = new LinkedList<ICancallable>();
        }

        public void Register(ICancallable item)
        {
            _stack.AddLast(item);
            Updated();
        }

        public void Unregister(ICancallable item)
        {
            // LinkedList.Remove drops the first matching node and returns false if the item is
            // absent. Updated is raised in both cases.
            _stack.Remove(item);
            Updated();
        }

        public ICancallable Last()
        {
            if (_stack.Count == 0) return null;

            return _stack.Last.Value;
        }

        public bool CancelLast()
        {
            if (_stack.Count == 0) return false;

            // The item is not popped here; it must unregister itself, as TouchHook does from
            // Cancel.
            _stack.Last.Value.Cancel();
            return true;
        }

        public bool AcceptLast()
        {
            if (_stack.Count == 0) return false;

            _stack.Last.Value.Accept();
            return true;
        }
    }
}
