/*
 * Holds the timing and opacity range for a fade animation. The parameterless form fades from 0.6
 * to 1 over the helper's default show duration, using its default coefficients.
 */
namespace SYDENOR.Common.UI.ViewContext
{
    public class FadeSettings
    {
        public FadeSettings() : this(ShowingBehaviorHelper.DefaultShowDuration, 0.6f, 1, ShowingBehaviorHelper.DefaultFadeCoefficient, ShowingBehaviorHelper.InitialFadeCoefficient)
        {            
        }

        public FadeSettings(float duration, float fadeFrom, float fadeTo, float fadeCoefficient, float initialFadeCoefficient)
        {
            Duration = duration;
            FadeFrom = fadeFrom;
            FadeTo = fadeTo;
            FadeCoefficient = fadeCoefficient;
            InitialFadeCoefficient = initialFadeCoefficient;    
        }

        public float InitialFadeCoefficient;
        /// <summary>
        /// Both constructors leave this true; only an object initializer changes it.
        /// </summary>
        public bool Animate = true;
        public float FadeFrom;
        public float FadeTo;
        public float Duration;
        public float FadeCoefficient;
    }
}
