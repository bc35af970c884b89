/*
 * Wraps an async delegate in try/catch helpers that turn a thrown exception into a fallback value,
 * a recovery callback, or nothing at all. The AppException variants catch only AppException and
 * its subclasses, while the generic variants catch the caller's chosen TException. An optional
 * predicate narrows which caught exceptions are handled, and rejected ones are rethrown with their
 * original stack. Each helper awaits the delegate once without retrying, and exceptions thrown by
 * the callbacks themselves reach the caller.
 */
using Core;
using Core.Utils;
using System;
using System.Threading.Tasks;

namespace SYDENOR.Common.Utils
{
    public class BasicExecutionStrategies
    {
        /// <summary>
        /// Any AppException yields value; exceptions of other types pass through unchanged.
        /// </summary>
        public async Task<T> ReturnOnRecoverableException<T>(Func<Task<T>> funcOfTask, T value)
        {
            try
            {
                return await funcOfTask();
            }
            catch (AppException)
            {
                return value;
            }
        }

        /// <summary>
        /// A null predicate handles every AppException; otherwise value is returned only when
        /// predicate(ex) is true, and the exception is rethrown when it is false.
        /// </summary>
        public async Task<T> ReturnOnException<T>(Func<Task<T>> funcOfTask, T value, Func<AppException, bool> predicate = null)
        {
            try
            {
                return await funcOfTask();
            }
            catch (AppException ex)
            {
                if (predicate == null)
                {
                    return value;
                }
                else if (predicate(ex))
                {
                    return value;
                }
                else
                {
                    // The bare throw keeps the original stack trace rather than restarting it
                    // here.
                    throw;
                }
            }
        }

        /// <summary>
        /// The synchronous action runs inside the catch block, so an exception it throws replaces
        /// the caught AppException.
        /// </summary>
        public async Task ExecuteOnRecoverableException(Func<Task> funcOfTask, Action action)
        {
            try
            {
                await funcOfTask();
            }
            catch (AppException)
            {
                action();
            }
        }

        /// <summary>
        /// A recovery strategy to be executed when the given FUNC throws a recoverable exception.
        /// </summary>
        public async Task<T> ExecuteOnRecoverableException<T>(Func<Task<T>> funcOfTask, Func<Task> onException, T defVal = default(T))
        {
            try
            {
                return await funcOfTask.Invoke();
            }
            catch (AppException)
            {
                // onException is awaited before defVal is returned, so the recovery has finished
                // when the caller resumes; if it throws, that exception reaches the caller instead
                // of defVal.
                await onException.Invoke();
                return defVal;
            }
        }

        public async Task IgnoreException<TException>(Func<Task> action, Func<TException, bool> func = null)
            where TException : Exception
        {
            try
            {
                await action();
            }
            catch (TException ex)
            {
                // A null filter ignores every TException; a filter returning false sends the
                // exception on unchanged.
                if (func == null || func(ex))
                {
                    return;
                }
                else
                {
                    throw;
                }
            }
        }

        public async Task<T> IgnoreException<TException, T>(Func<Task<T>> action, T defVal, Func<TException, bool> func = null)
            where TException : Exception
        {
            try
            {
                return await action();
            }
            catch (TException ex)
            {
                if (func == null || func(ex))
                {
                    return defVal;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// A recovery strategy to be executed when the given FUNC throws a recoverable exception.
        /// If the exception is not predicated, rethrow.
        /// </summary>
        public async Task ExecuteOnException<TException>(Func<Task> action, Func<Task> toDoOnException, Func<TException, bool> predicate = null) where TException : Exception
        {
            try
            {
                await action.Invoke();
            }
            catch (TException ex)
            {
                if (predicate != null)
                {
                    if (!predicate(ex))
                    {
                        throw;
                    }
                }
                await toDoOnException.Invoke();
            }
        }

        /// <summary>
        /// A recovery strategy to be executed when the given FUNC throws a recoverable exception.
        /// If the exception is not predicated, rethrow.
        /// </summary>
        public async Task<T> ExecuteOnException<TException, T>(Func<Task<T>> action, Func<Task> toDoOnException, Func<TException, bool> predicate = null, T defaultVal = default(T)) where TException : Exception
        {
            try
            {
                return await action.Invoke();
            }
            catch (TException ex)
            {
                if (predicate != null)
                {
                    if (!predicate(ex))
                    {
                        throw;
                    }
                }
                await toDoOnException.Invoke();
                // defaultVal is returned only after the recovery completes; left unset it is
                // default(T), e.g. null for a reference type or 0 for an int.
                return defaultVal;
            }
        }
    }
}
