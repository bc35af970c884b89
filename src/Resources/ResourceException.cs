/*
 * Exception for resource failures, with the standard parameterless, message, and
 * message-plus-inner-exception constructors.
 */
using System;


namespace SYDENOR.Common.Resources
{
    public class ResourceException : Exception
    {
        public ResourceException()
            { }

        public ResourceException(string message)
            : base(message)
            { }

        public ResourceException(string message, Exception inner)
            : base(message, inner)
            { }
    }
}
