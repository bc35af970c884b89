/*
 * Defines one string constant naming the sound for a button click.
 */
namespace SYDENOR.Common.UI.Sound
{
    public class UISound
    {
        public const string ButtonClick = "spin_click";
    }
}
