// Replacement for Core's base types and interfaces (Core cannot be had): exceptions, results, settings, threading, UI, events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Core
{
    /// <summary>Root of the recoverable failures.</summary>
    public class AppException : Exception
    {
        public AppException()
        {
        }

        public AppException(string message) : base(message)
        {
        }

        public AppException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>A remote side could not be reached.</summary>
    public class NoResponseException : AppException
    {
        public NoResponseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>The outcome of an operation; no value means it was cancelled.</summary>
    public class OperationResult<T>
    {
        private readonly T _value;

        public OperationResult()
        {
        }

        public OperationResult(T value)
        {
            _value = value;
            HasValue = true;
        }

        public bool HasValue { get; }

        public T Value
        {
            get
            {
                if (!HasValue)
                {
                    throw new InvalidOperationException("The operation has no value.");
                }
                return _value;
            }
        }
    }
}

namespace Core.UI
{
    public interface IViewContext<out T>
    {
        T View { get; }
    }
}

namespace Core.Controllers.Infra.Events
{
    /// <summary>Marks an event that travels through the controller tree.</summary>
    public interface IEvent
    {
    }
}

namespace Core.Network
{
    public enum NetworkConnection
    {
        None,
        Wifi,
        Cellular
    }
}

namespace Core.Threading
{
    public interface IThreadEnvironment
    {
        int ManagedThreadId { get; }
        SynchronizationContext SynchronizationContext { get; }
        TaskScheduler TaskScheduler { get; }
    }
}

namespace Core.Settings
{
    public interface IObjectSerializer
    {
        T Read<T>(Stream stream);
        void Write<T>(Stream stream, T value);
    }

    public interface IKeyValueStorage
    {
        /// <summary>Returns defaultValue when the key is missing.</summary>
        T Get<T>(string key, T defaultValue);
        bool TryGet<T>(string key, out T value);
        void Put<T>(string key, T value);
        void Clear();
        bool IsSet<T>(string key);
        void Remove(string key);
        IList<string> GetAllKeys();
    }

    /// <summary>A key-value storage whose contents are kept safe; same members.</summary>
    public interface ISecureKeyValueStorage : IKeyValueStorage
    {
    }
}
