/*
 * These tests cover the debug console component drawing a display's lines and debug lines
 * refreshing at their sample rate. Display is a minimal IDebugDisplay whose lines update on the
 * game's frame pulse. The first test feeds it into a DebugConsoleComponent, advances one frame,
 * and reads the text the quad batch received. The second test calls Update on each line type by
 * hand and checks when its content changes.
 */
using System.Collections.Generic;
using System.Linq;
using Monosyne;
using Monosyne.Ext;
using Monosyne.Platform;
using SYDENOR.Common.DebugInfo;

namespace SYDENOR.Common.Tests
{
    public class DebugConsoleTests
    {
        /// <summary>A game's own display: updates its lines on the frame pulse, lists them by priority.</summary>
        private class Display : IDebugDisplay
        {
            private readonly List<DebugLine> _lines = new List<DebugLine>();

            public Display(IFramePulse pulse)
            {
                pulse.FramePulsate += ms => _lines.ForEach(l => l.Update(ms));
            }

            public IReadOnlyList<LineWithColor> GetDebugLines()
            {
                // OrderBy(l => l) uses DebugLine's own ordering. The test expects priority 5
                // first, then 3, then 1, so higher priorities list first. Invisible lines are
                // skipped.
                return _lines.OrderBy(l => l).Where(l => l.IsVisible).Select(l => l.LineWithColor).ToList();
            }

            public bool ShowRunningLog { get; set; }

            public int MaxLines => 5;

            public void AddLine(DebugLine line) => _lines.Add(line);

            public void RemoveLine(DebugLine line) => _lines.Remove(line);
        }

        private static readonly Color Green = new Color(0, 255, 0, 255);
        private static readonly Color Red = new Color(255, 0, 0, 255);

        [Fact]
        public void ConsoleDrawsTheDisplayLinesByPriorityOneLineHeightApart()
        {
            // The glyph map reads only the first line of "debug/font.txt", so 24 becomes the line
            // height that separates the drawn lines.
            var entries = new Dictionary<string, string> { { "scene.resolution", "640" }, { "debug/font.txt", "24\n" } };
            using (var assets = new TestAssets(entries))
            using (var game = new TestGame(new StandInPlatform(1280, 720, assets.Folder)))
            {
                game.Initialize();
                var display = new Display(game.FramePulse);
                var status = new TextDebugLine(5, "net ok", Green);
                display.AddLine(new DebugLine(1, "v1.0"));
                display.AddLine(status);
                // A custom line builds its text from the milliseconds passed to Update and picks a
                // color from the palette it is given.
                display.AddLine(new CustomDebugLine(3, (ms, colors) => new LineWithColor("frame " + ms, colors.WarningColor)));
                var settings = new DebugConsoleSettings("debug", "font.txt");
                game.AddComponent(new DebugConsoleComponent(game, display, game.ResourceManager.GetContentManager("debug"), settings));

                // The expected "frame 16" shows that one frame of the test game passes 16 ms to
                // the pulse. The line without a color is drawn in InfoColor.
                game.Frames(1);
                var texts = game.RenderSupport.QuadBatch.Texts;
                Assert.Equal(new[] { "net ok", "frame 16", "v1.0" }, texts.Select(t => t.Text));
                Assert.Equal(new[] { Green, DebugLine.DebugColors.WarningColor, DebugLine.DebugColors.InfoColor }, texts.Select(t => t.Color));
                var leftTop = game.GetCurrentProjection().GetLeftTop();
                Assert.All(texts, t => Assert.Equal(leftTop.X, t.Position.X));
                // Each line sits one line height below the previous one: 0, 24 and 48 from the
                // projection's top edge, all at its left edge.
                Assert.Equal(new[] { 0f, 24f, 48f }, texts.Select(t => t.Position.Y - leftTop.Y));

                status.Change("net down", Red);
                game.Frames(1);
                var changed = game.RenderSupport.QuadBatch.Texts[0];
                // Change appears on the next frame, still in first place because the line keeps
                // its priority of 5.
                Assert.Equal(("net down", Red), (changed.Text, changed.Color));
            }
        }

        [Fact]
        public void LinesRefreshAtTheirSampleRate()
        {
            var calls = new List<float>();
            var sampled = new CustomDebugLine(0, (ms, colors) =>
            {
                calls.Add(ms);
                return new LineWithColor("n" + calls.Count, colors.CriticalColor);
            }, 3);
            for (var frame = 1; frame <= 7; frame++)
            {
                sampled.Update(frame);
            }
            // With a rate of 3, over updates given 1 to 7 the test expects the function to run
            // only at 1, 4 and 7, and the line keeps the third result.
            Assert.Equal(new[] { 1f, 4f, 7f }, calls);
            Assert.Equal(new LineWithColor("n3", DebugLine.DebugColors.CriticalColor), sampled.LineWithColor);
            var once = 0;
            var rateZero = new CustomDebugLine(0, (ms, colors) => new LineWithColor("z" + ++once, colors.InfoColor), 0);
            for (var frame = 1; frame <= 3; frame++)
            {
                rateZero.Update(frame);
            }
            // A rate of 0 builds the text once, at the first update, and never again.
            Assert.Equal("z1", rateZero.LineWithColor.Text);

            var frozen = new DebugLine(0, "fixed", Green);
            frozen.Update(1);
            Assert.Equal(new LineWithColor("fixed", Green), frozen.LineWithColor);

            var text = new TextDebugLine(0, "ready", Green, 2);
            text.Update(1);
            Assert.Equal(new LineWithColor("ready", Green), text.LineWithColor);
            text.Change("busy", Red);
            // Change alone does not alter LineWithColor; the next Update brings in the new text
            // and color.
            Assert.Equal(new LineWithColor("ready", Green), text.LineWithColor);
            text.Update(2);
            Assert.Equal(new LineWithColor("busy", Red), text.LineWithColor);
        }
    }
}
