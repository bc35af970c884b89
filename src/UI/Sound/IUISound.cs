namespace SYDENOR.Common.UI.Sound
{
    public interface IUISound
    {
        /// <summary>
        /// The sound is chosen by name.
        /// </summary>
        void Play(string soundName);
    }
}
