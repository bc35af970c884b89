/*
 * Lets code announce that the social session or the game session expired. Each event starts with
 * an empty handler, so firing it with no subscribers does not throw.
 */
using System;

namespace SYDENOR.Common.SocialNetwork
{
    public class UnauthorizedSessionHandler
    {
        public event Action SocialSessionExpired = () => { };
        public event Action GameSessionExpired = () => { };

        public void FireSocialSessionExpired()
        {
            SocialSessionExpired();
        }

        public void FireGameSessionExpired()
        {
            GameSessionExpired();
        }
    }
}
