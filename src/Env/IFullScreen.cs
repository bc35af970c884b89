/*
 * Contract for entering and leaving full-screen mode, with ModeChanged reporting each new mode.
 */
using System;

namespace SYDENOR.Common.Env
{
    public interface IFullScreen
    {
        event Action<bool> ModeChanged;
        bool IsFullScreenEnabled { get; }
        bool IsFullScreenMode { get; }

        void EnterFullSreenMode();
        void ExitFullScreenMode();
    }
}
