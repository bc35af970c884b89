/*
 * Hides scene objects and stops controllers for a while, returning a disposable that undoes it.
 * Hide and Show dispatch on each item: collections are walked recursively, SceneObjects get their
 * Hidden flag set, ControllerBase instances are stopped or started, and any other type throws
 * NotSupportedException.
 */
using System;
using System.Collections;
using Monosyne.Components;
using Monosyne.Scene.V2;
using Monosyne.Utils;
using SYDENOR.Common.Controllers.Infra;

namespace SYDENOR.Common.Utils
{
    public class VisibilityHelper
    {
        public static IDisposable HideAndStop(params object[] itemsToHide)
        {
            foreach (var o in itemsToHide)
                Hide(o);

            // Collections are enumerated again on dispose, so their current contents are shown; if
            // Hide throws partway through, earlier items stay hidden and no disposable is
            // returned.
            return new DisposableSource(() =>
            {
                foreach (var o in itemsToHide)
                    Show(o);
            });
        }

        private static void Show(object item)
        {
            // A string is also IEnumerable, so it is walked into characters, and each character
            // then throws.
            var enumerable = item as IEnumerable;
            if (enumerable != null)
            {
                foreach (var o in enumerable)
                    Show(o);
                return;
            }

            var so = item as SceneObject;
            if (so != null)
            {
                so.Hidden = false;
                return;
            }

            var controller = item as ControllerBase;
            if (controller != null)
            {
                controller.Start();
                return;
            }

            throw new NotSupportedException(item.GetType().ToString());
        }

        private static void Hide(object item)
        {
            var enumerable = item as IEnumerable;
            if (enumerable != null)
            {
                foreach (var o in enumerable)
                    Hide(o);
                return;
            }

            var so = item as SceneObject;
            if (so != null)
            {
                so.Hidden = true;
                return;
            }

            var controller = item as ControllerBase;
            if (controller != null)
            {
                controller.Stop();
                return;
            }

            throw new NotSupportedException(item.GetType().ToString());
        }
    }
}
