/*
 * A debug line whose text and colour come from a delegate. The delegate gets the frame time and
 * the shared colour set, and is called once every sampleRateInFrames frames, starting with the
 * first Update.
 */
using System;

namespace SYDENOR.Common.DebugInfo
{
    public class CustomDebugLine : DebugLine
    {
        public CustomDebugLine(int priority, Func<float, DebugColors, LineWithColor> updateDelegate, int sampleRateInFrames = 1)
            : base(priority, sampleRateInFrames)
        {
            _updateDelegate = updateDelegate;
        }

        protected override void UpdateDebugLine(float gameTime)
        {
            Update(_updateDelegate(gameTime, DebugColors));
        }

        private readonly Func<float, DebugColors, LineWithColor> _updateDelegate;
    }
}
