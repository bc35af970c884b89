/*
 * Relays an unauthorized call to LoginRequire subscribers; the empty default handler keeps the
 * call from throwing when nobody subscribes.
 */
using System;

namespace SYDENOR.Common.SocialNetwork
{
    public class SocialNetworkUnauthorizedHandler
    {
        public void UserUnauthorized()
        {
            LoginRequire();
        }

        public event Action LoginRequire = () => { };
    }
}
