/*
 * A full-screen implementation that does nothing. It always reports full screen as disabled and
 * not active, and never raises ModeChanged.
 */
using System;

namespace SYDENOR.Common.Env
{
    public class NoFullScreen : IFullScreen
    {
        public void EnterFullSreenMode()
        {
        }

        public void ExitFullScreenMode()
        {
        }

        public bool IsFullScreenEnabled
        {
            get { return false; }
        }

        public event Action<bool> ModeChanged;

        public bool IsFullScreenMode
        {
            get { return false; }
        }
    }
}
