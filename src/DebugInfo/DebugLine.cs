/*
 * DebugLine is a prioritised on-screen debug text with a colour, and DebugColors holds its info,
 * warning and critical palette. Lines either stay frozen with fixed text or refresh through
 * UpdateDebugLine every SamplesRateInFrame frames.
 */
using System;
using Monosyne;

namespace SYDENOR.Common.DebugInfo
{
    public class DebugLine : IComparable<DebugLine>
    {
        /// <summary>
        /// A single shared palette that every line and every CustomDebugLine delegate receives. All
        /// three colours use alpha 160.
        /// </summary>
        public static readonly DebugColors DebugColors = new DebugColors(
            new Color(255, 255, 255, 160),
            new Color(255, 127, 0, 160),
            new Color(255, 0, 0, 160)
            );
        
        protected readonly int SamplesRateInFrame;
        /// <summary>
        /// When true, the frame-driven Update does nothing. Only the public text constructors set
        /// it, so their lines keep their text unless changed explicitly.
        /// </summary>
        protected bool Freeze;
        public readonly int Priority;

        public bool IsVisible;
        
        public DebugLine(int priority, string text)
            : this(priority, text, DebugColors.InfoColor)
        {
        }

        public DebugLine(int priority, string text, Color color)
            : this(true, priority, 0, text, color)
        {
        }

        protected DebugLine(int priority, int samplesRateInFrame)
            : this(false, priority, samplesRateInFrame, string.Empty, DebugColors.InfoColor)
        {
        }

        protected DebugLine(bool freeze, int priority, int samplesRateInFrame, string text, Color color)
        {
            Priority = priority;
            IsVisible = true;
            Freeze = freeze;
            SamplesRateInFrame = samplesRateInFrame;
            // Starting one below the rate makes the first Update reach the rate and refresh at
            // once. With a rate of 3, the counter runs 2→3 (refresh, reset to 0), then 1, 2, 3
            // (refresh), so frames 1, 4, 7 refresh.
            FramesAfterUpdate = samplesRateInFrame - 1;

            LineWithColor = new LineWithColor(text, color);
        }

        public LineWithColor LineWithColor
        {
            get; set;
        }

        protected int FramesAfterUpdate
        {
            get; private set;
        }

        public virtual void Update(float frameTime)
        {
            if (!Freeze)
            {
                FramesAfterUpdate++;
                if (FramesAfterUpdate == SamplesRateInFrame)
                {
                    UpdateDebugLine(frameTime);
                    FramesAfterUpdate = 0;
                }
            }
        }

        public void Update(string text, Color? color = null)
        {
            Update(new LineWithColor(text, color ?? DebugColors.InfoColor));
        }

        public void Update(Color color)
        {
            // The line is replaced only when the colour actually differs, and the text is kept.
            var colorIsTheSame = LineWithColor.Color.Equals(color);
            if (!colorIsTheSame)
            {
                Update(new LineWithColor(LineWithColor.Text, color));
            }
        }

        protected void Update(LineWithColor lineWithColor)
        {
            LineWithColor = lineWithColor;
        }

        protected virtual void UpdateDebugLine(float gameTime)
        { }

        /// <summary>
        /// Equality and hashing use Priority alone, so two lines with the same priority count as
        /// equal whatever their text.
        /// </summary>
        protected bool Equals(DebugLine other)
        {
            return Priority == other.Priority;
        }

        public int CompareTo(DebugLine other)
        {
            // The comparison is negated so that sorting puts the highest priority first.
            return -Priority.CompareTo(other.Priority);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return Equals((DebugLine) obj);
        }

        public override int GetHashCode()
        {
            return Priority.GetHashCode();
        }
    }

    public class DebugColors
    {
        public DebugColors(Color infoColor, Color warningColor, Color criticalColor)
        {
            InfoColor = infoColor;
            WarningColor = warningColor;
            CriticalColor = criticalColor;
        }

        public Color InfoColor { get; private set; }

        public Color WarningColor { get; private set; }

        public Color CriticalColor { get; private set; }
    }
}
