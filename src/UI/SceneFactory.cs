/*
 * Reads the scene resource path that a UI type declares through SceneResourceAttribute or a
 * subclass of it, and derives the folder that path sits in.
 */
using System;
using System.Linq;
using System.Reflection;
using Monosyne.Content;
using Monosyne.Scene.V2;
using SYDENOR.Common.Resources;
using XLog;

namespace SYDENOR.Common.UI
{
    public class SceneFactory
    {
        private static readonly Logger Log = LogManager.Default.GetLogger("SceneFactory");

        public static string GetControlResourcePath(Type t)
        {
            return GetControlResourcePath<SceneResourceAttribute>(t);
        }

        public static string GetControlResourcePath<TAttr>(Type t) where TAttr : SceneResourceAttribute
        {
            var attrType = typeof (TAttr);
            TypeInfo ti = t.GetTypeInfo();

            // The exact-type match drops attributes derived from TAttr, which GetCustomAttributes
            // also returns, so asking for the base attribute ignores a subclass attribute on the
            // same type.
            var attr = (TAttr) ti.GetCustomAttributes(attrType).FirstOrDefault(a => a.GetType() == attrType);

            // A type without the attribute is a setup error, reported as InvalidOperationException
            // rather than as a null path.
            if (attr == null)
            {
                throw new InvalidOperationException(
                    $"Type \"{ti.Name}\" has no {typeof (TAttr).Name} defined");
            }

            return attr.SceneObjectResourcePath;
        }

        public static string ResolveContentManager(Type t)
        {
            // Uses the base-attribute lookup, so it throws the same way for an unmarked type.
            return PathUtils.GetFolderPath(GetControlResourcePath(t));
        }
    }

    public class SceneResourceAttribute : Attribute
    {
        public const string AspectPattern = "@";
        public string SceneObjectResourcePath { get; private set; }
        public ScreenConstructor Ctor { get; private set; }

        public SceneResourceAttribute(
            string sceneObjectResourcePath,
            ScreenConstructor ctor = ScreenConstructor.SharedCM)
        {
            SceneObjectResourcePath = sceneObjectResourcePath;
            Ctor = ctor;
        }
    }
}
