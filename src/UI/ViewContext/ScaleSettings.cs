/*
 * Holds the duration and the start and end scale for a scale animation; the parameterless form
 * uses the helper's default duration and scale range.
 */
namespace SYDENOR.Common.UI.ViewContext
{
    public class ScaleSettings
    {
        public ScaleSettings() : this(ShowingBehaviorHelper.DefaultShowDuration, ShowingBehaviorHelper.DefaultScaleFrom, ShowingBehaviorHelper.DefaultScaleTo)
        {
        }

        public ScaleSettings(float duration, float scaleFrom, float scaleTo)
        {
            Duration = duration;
            ScaleFrom = scaleFrom;
            ScaleTo = scaleTo;
        }

        public float ScaleFrom;
        public float ScaleTo;
        public float Duration;
    }
}
