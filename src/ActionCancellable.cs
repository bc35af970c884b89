/*
 * Adapts one delegate to the ICancallable contract: Cancel runs the delegate, and Accept does
 * nothing.
 */
using System;

namespace SYDENOR.Common
{
    public class ActionCancellable : ICancallable
    {
        private readonly Action _action;

        public ActionCancellable(Action action)
        {
            _action = action;
        }

        public void Cancel()
        {
            _action();
        }

        public void Accept()
        {
        }
    }
}
