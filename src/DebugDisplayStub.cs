/*
 * Implements IDebugDisplay as a no-op: added and removed lines are discarded, GetDebugLines always
 * returns the same empty list, and MaxLines is fixed at 10.
 */
using System.Collections.Generic;
using SYDENOR.Common.DebugInfo;
using Monosyne;

namespace SYDENOR.Common
{
    public class DebugDisplayStub : IDebugDisplay
    {
        public void AddLine(DebugLine line)
        {
        }

        public void RemoveLine(DebugLine line)
        {
        }

        /// <summary>
        /// One shared empty list avoids allocating on each GetDebugLines call.
        /// </summary>
        private readonly List<LineWithColor> Empty = new List<LineWithColor>();

        public IReadOnlyList<LineWithColor> GetDebugLines()
        {
            return Empty;
        }

        public bool ShowRunningLog { get; set; }

        public int MaxLines { get { return 10; } }
    }
}
