/*
 * Exception that FacebookSocialNetwork throws for a failed Facebook call, carrying the
 * SocialErrorType so callers can branch without inspecting the inner exception.
 */
using System;
using Core;

namespace SYDENOR.Common.SocialNetwork
{
    public class SocialNetworkException : AppException
    {
        public SocialErrorType ErrorType { get; private set; }

        public SocialNetworkException(string message, Exception innerException, SocialErrorType errorType)
            : base(message, innerException)
        {
            ErrorType = errorType;
        }
    }
}
