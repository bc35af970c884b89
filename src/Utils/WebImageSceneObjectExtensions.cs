/*
 * Turns an image load into a task that subscribes to Loaded through TaskUtils.FromEvent before Url
 * is set, so a Loaded raised during that assignment is still caught.
 */
using System.Threading.Tasks;
using Monosyne.Ext;
using SYDENOR.Common.UI.Controls;

namespace SYDENOR.Common.Utils
{
    public static class WebImageSceneObjectExtensions
    {
        public static Task<bool> LoadImageAsync(this WebImageSceneObject o, string url)
        {
            var task = TaskUtils.FromEvent<bool>(h => o.Loaded += h, h => o.Loaded -= h);
            o.Url = url;

            return task;
        }
    }
}
