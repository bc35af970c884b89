/*
 * Contract for a debug display that holds added DebugLine entries and returns them as colored
 * lines, up to MaxLines.
 */
using System.Collections.Generic;

namespace SYDENOR.Common.DebugInfo
{
    public interface IDebugDisplay
    {
        IReadOnlyList<LineWithColor> GetDebugLines();
        bool ShowRunningLog { get; set; }
        int MaxLines { get; }
        void AddLine(DebugLine line);
        void RemoveLine(DebugLine line);
    }
}
