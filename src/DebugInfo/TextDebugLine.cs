/*
 * A debug line whose text and colour are set through Change and copied into the displayed line on
 * the next Update. This works independently of the sampling rate.
 */
using Monosyne;

namespace SYDENOR.Common.DebugInfo
{
    public class TextDebugLine : DebugLine
    {
        private string _text;
        private Color _color;

        public TextDebugLine(int priority, string text, Color color, int sampleRateInFrames = 1)
            : base(false, priority, sampleRateInFrames, text, color)
        {
            _text = text;
            _color = color;
        }

        public void Change(string text, Color color)
        {
            _text = text;
            _color = color;
        }

        public override void Update(float frameTime)
        {
            base.Update(frameTime);
            // This check runs on every frame, not only on sampled ones, and it replaces the line
            // only when the text or colour differs.
            if (LineWithColor.Text != _text || !LineWithColor.Color.Equals(_color))
            {
                Update(_text, _color);
            }
        }
    }
}
