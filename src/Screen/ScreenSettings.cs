/*
 * Derives the screen's landscape size, aspect ratio and coordinate systems from a display mode and
 * a design resolution height. The constructor logs the mode, normalizes it to landscape, ranks the
 * supported aspect types the screen can fit, and keeps the measured ratio under the best-ranked
 * type. It then computes a design width as height times 3:2 and builds landscape and portrait
 * rectangles in design units, positioned relative to the design area. Screens narrower than 4:3 or
 * wider than 16:9 are laid out as if they were exactly 4:3 or 16:9. All fields are readonly and
 * set once in the constructor.
 */
using System;
using System.Linq;

using Monosyne;
using Monosyne.Platform;

using SYDENOR.Common.Logging;
using SYDENOR.Common.Utils;

using XLog;


namespace SYDENOR.Common.Screen
{
    public class ScreenSettings
    {
        private static readonly Logger Log = LogManager.Default.GetLogger("ScreenSettings");

        public static readonly AspectRatio ZeroPointAspectRatio = AspectRatio.Aspect3X2;

        public readonly Size LandscapeSize;
        public readonly int ResolutionHeight;

        public readonly Rectangle LandscapeCoordinateSystem;
        public readonly Rectangle PortraitCoordinateSystem;

        public readonly AspectRatio ScreenRatio;
        public readonly AspectType[] SupportedAspectTypesByProximity;

        public ScreenSettings(DisplayMode displayMode, int resolutionHeight)
        {
            Log.Info(LogCategory.UiEngine | LogCategory.Init, string.Format("Desired display mode: {0}", displayMode));

            ResolutionHeight = resolutionHeight;

            float aspectRatio;
            ResolveSettings(displayMode, out LandscapeSize, out aspectRatio);

            SupportedAspectTypesByProximity = GetClosestAspectTypes(aspectRatio);
            ScreenRatio = new AspectRatio(SupportedAspectTypesByProximity[0], aspectRatio);

            Log.Info(LogCategory.UiEngine | LogCategory.Init, string.Format("Game screen resolved. {0}, {1}", LandscapeSize, ScreenRatio));

            // Example: resolutionHeight 640 gives round(640 * 1.5) = 960.
            int resourceWidth =
                Convert.ToInt32(Math.Round(resolutionHeight * ZeroPointAspectRatio.Ratio));

            LandscapeCoordinateSystem = CalculateLandscapeCoordinateSystem(LandscapeSize, ScreenRatio, resourceWidth, resolutionHeight);
            PortraitCoordinateSystem = CalculatePortraitCoordinateSystem(LandscapeSize, ScreenRatio, resourceWidth, resolutionHeight);
        }

        public AspectRatio BasisAspectRatio
            { get { return ScreenRatio.Ratio < ZeroPointAspectRatio.Ratio ? ScreenRatio : ZeroPointAspectRatio; } }

        private static AspectType[] GetClosestAspectTypes(float ratio)
        {
            // Keeps types no wider than the screen, within tolerance, widest first: ratio 1.6
            // yields [Ratio3X2, Ratio4X3].
            var list = AspectRatio.All.Where(ar => ar.Ratio < ratio || (ar.Ratio - ratio).IsInsignificant(Constants.ToleranceF)).
                                       OrderByDescending(r => r.Ratio).
                                       Select(r => r.Type).
                                       ToArray();

            if(list.Length == 0)
            {
                // A screen narrower than every supported type gets a single entry holding the
                // enum's default value, so index 0 in the constructor always exists.
                list = new AspectType[1];
            }

            return list;
        }

        private static void ResolveSettings(DisplayMode mode, out Size landscapeSize, out float aspectRatio)
        {
            // Portrait modes are swapped, so 640x1136 becomes 1136x640 and the ratio is always at
            // least 1.
            landscapeSize = mode.Height > mode.Width ? new Size(mode.Height, mode.Width) : new Size(mode.Width, mode.Height);
            aspectRatio = (float)landscapeSize.Width / landscapeSize.Height;
        }

        private static Rectangle CalculateLandscapeCoordinateSystem(Size landscapeSize, AspectRatio screenRatio,
                                                                   int resourceWidth, int resourceHeight)
        {
            Rectangle rect;
            if(screenRatio.LessThan4X3 || screenRatio.MoreThan16X9)
            {
                // Example for a 2.0 screen at height 640: width = 640 * 16/9 rounded = 1138,
                // giving Rectangle(-89, 0, 1138, 640).
                rect = CalculateFixedHeightCoordinateSystem(screenRatio.LessThan4X3 ? AspectRatio.Aspect4X3.Ratio : AspectRatio.Aspect16X9.Ratio,
                                                            resourceWidth, resourceHeight);
            }
            else
            {
                // Example 2048x1536 at height 640: width = 2048 / 2.4 = 853, x = -((853 - 960) /
                // 2) = 53, giving Rectangle(53, 0, 853, 640).
                rect = CalculateFixedHeightCoordinateSystem(landscapeSize, resourceWidth, resourceHeight);
            }
            return rect;
        }

        private static Rectangle CalculatePortraitCoordinateSystem(Size landscapeSize, AspectRatio screenRatio,
                                                                   int resourceWidth, int resourceHeight)
        {
            Rectangle rect;
            if(screenRatio.LessThan4X3 || screenRatio.MoreThan16X9)
            {
                // Portrait width is fixed at resourceHeight; for the 16:9 clamp at height 640 this
                // gives Rectangle(160, -249, 640, 1138).
                rect = CalculateFixedWidthCoordinateSystem(screenRatio.LessThan4X3 ? AspectRatio.Aspect4X3.Ratio : AspectRatio.Aspect16X9.Ratio,
                                                           resourceWidth, resourceHeight);
            }
            else
            {
                // Swapping width and height gives the real portrait dimensions; 2048x1536 at
                // height 640 yields Rectangle(160, -106, 640, 853).
                rect = CalculateFixedWidthCoordinateSystem(new Size(landscapeSize.Height, landscapeSize.Width),
                                                           resourceWidth, resourceHeight);
            }
            return rect;
        }

        private static Rectangle CalculateFixedHeightCoordinateSystem(float aspectRatio, int resourceWidth, int resourceHeight)
        {
            // Convert.ToInt32 rounds to the nearest integer rather than truncating.
            int width = Convert.ToInt32(resourceHeight * aspectRatio);
            return new Rectangle(-CalculateHalfDelta(width, resourceWidth), 0, width, resourceHeight);
        }

        private static Rectangle CalculateFixedWidthCoordinateSystem(float aspectRatio, int resourceWidth, int resourceHeight)
        {
            // In portrait, the design height becomes the visible width, so the screen ratio scales
            // it to get the visible height.
            int height = Convert.ToInt32(resourceHeight * aspectRatio);

            int x = CalculateHalfDelta(resourceHeight, resourceWidth);
            int y = CalculateHalfDelta(height, resourceHeight);

            return new Rectangle(-x, -y, resourceHeight, height);
        }

        private static Rectangle CalculateFixedHeightCoordinateSystem(Size screenSize, int resourceWidth, int resourceHeight)
        {
            SizeF finalResolution = CalculateScreenSizeInResourceUnits(screenSize.Width, screenSize.Height, resourceHeight);
            // Dividing by the screen height expressed in design units converts the screen width
            // into design units.
            int width = Convert.ToInt32(screenSize.Width / finalResolution.Height);

            return new Rectangle(-CalculateHalfDelta(width, resourceWidth), 0, width, resourceHeight);
        }

        private static Rectangle CalculateFixedWidthCoordinateSystem(Size screenSize, int resourceWidth, int resourceHeight)
        {
            SizeF finalResolution = CalculateScreenSizeInResourceUnits(screenSize.Width, screenSize.Height, resourceHeight);
            int height = Convert.ToInt32(screenSize.Height / finalResolution.Width);

            int x = CalculateHalfDelta(resourceHeight, resourceWidth);
            int y = CalculateHalfDelta(height, resourceHeight);

            return new Rectangle(-x, -y, resourceHeight, height);
        }

        /// <summary>
        /// Expresses each screen dimension as a multiple of one design unit: 2048x1536 over 640
        /// gives (3.2, 2.4).
        /// </summary>
        private static SizeF CalculateScreenSizeInResourceUnits(int width, int height, int resourceUnit)
        {
            float finalWidth = (float)width / resourceUnit;
            float finalHeight = (float)height / resourceUnit;

            return new SizeF(finalWidth, finalHeight);
        }

        private static int CalculateHalfDelta(int x, int y)
        {
            // Integer division truncates toward zero, so (853 - 960) / 2 is -53; callers negate it
            // to centre the rectangle on the design area.
            return (x - y)/2;
        }
    }

    /// <summary>
    /// Exception for screen setups that cannot be handled, with message and
    /// message-plus-inner-exception constructors.
    /// </summary>
    public class UnsupportedScreenException : Exception
    {
        public UnsupportedScreenException(string message)
            : base(message)
        {
        }

        public UnsupportedScreenException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
