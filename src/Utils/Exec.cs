/*
 * Composes async delegates with wrapper functions that each receive the next inner delegate and
 * decide how and whether to call it, such as the recovery helpers. ExecStrategy keeps a reusable
 * list of wrappers and builds the chain anew on each Run, while ExecBuilder wraps its stored
 * delegate step by step and runs it on Build.
 */
using System;
using System.Threading.Tasks;

namespace SYDENOR.Common.Utils
{
    public class Exec
    {
        public static ExecBuilder<T> AsyncBlock<T>(Func<Task<T>> action)
        {
            return new ExecBuilder<T>(action);
        }

        public static ExecBuilder AsyncBlock(Func<Task> action)
        {
            return new ExecBuilder(action);
        }

        public static ExecStrategy<T> CreateStrategy<T>(params Func<Func<Task<T>>, Task<T>>[] funcs)
        {
            return new ExecStrategy<T>(funcs);
        }

        public static ExecStrategy CreateStrategy(params Func<Func<Task>, Task>[] funcs)
        {
            return new ExecStrategy(funcs);
        }
    }

    public class ExecStrategy<T>
    {
        private readonly Func<Func<Task<T>>, Task<T>>[] _funcs;

        public ExecStrategy(Func<Func<Task<T>>, Task<T>>[] funcs)
        {
            _funcs = funcs;
        }

        public Task<T> Run(Func<Task<T>> funcOfTask)
        {
            Func<Task<T>> action = funcOfTask;

            // Wrappers nest in array order, so the last one is outermost: for funcs {a, b} the
            // chain is b(() => a(funcOfTask)), meaning b is entered first and a sits next to the
            // wrapped call.
            foreach (var func in _funcs)
            {
                // A copy is taken so each lambda captures this pass's inner delegate, not the
                // variable reassigned on the next pass.
                var inner = action;
                action = () => func(inner);
            }

            // The chain is rebuilt on each Run, so one strategy can wrap many different delegates.
            return action();
        }
    }

    public class ExecStrategy
    {
        private readonly Func<Func<Task>, Task>[] _funcs;

        public ExecStrategy(Func<Func<Task>, Task>[] funcs)
        {
            _funcs = funcs;
        }

        public Task Run(Func<Task> funcOfTask)
        {
            Func<Task> action = funcOfTask;

            foreach (var func in _funcs)
            {
                var inner = action;
                action = () => func(inner);
            }

            return action();
        }
    }

    public class ExecBuilder<T>
    {
        private Func<Task<T>> _action;

        public ExecBuilder(Func<Task<T>> action)
        {
            _action = action;
        }

        public ExecBuilder<T> With(Func<Func<Task<T>>, Task<T>> recovery)
        {
            var givenAction = _action;

            // Each With wraps what came before, so the last recovery added is outermost; the
            // builder changes itself and returns this.
            _action = () => recovery(givenAction);
            return this;
        }

        public Task<T> Build()
        {
            // Build invokes the chain and returns its task; each call runs the whole chain again.
            return _action();
        }
    }

    public class ExecBuilder
    {
        private Func<Task> _action;

        public ExecBuilder(Func<Task> action)
        {
            _action = action;
        }

        public ExecBuilder With(Func<Func<Task>, Task> recovery)
        {
            var givenAction = _action;

            _action = () => recovery(givenAction);
            return this;
        }

        public Task Build()
        {
            return _action();
        }
    }
}
