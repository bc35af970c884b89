/*
 * Immutable title and message pair whose constructors replace null with an empty string; the
 * one-argument form leaves the title empty.
 */
using System;

namespace SYDENOR.Common.SocialNetwork
{
    public class SocialMessage : ISocialMessage
    {
        public string Title { get; private set; }
        public string Message { get; private set; }

        public SocialMessage(string title, string message)
        {
            Title = title ?? String.Empty;
            Message = message ?? String.Empty;
        }

        public SocialMessage(string message) : this(String.Empty, message)
        {
        }
    }
}
