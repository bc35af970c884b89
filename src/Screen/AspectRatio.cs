/*
 * Pairs a width-to-height ratio with one of the supported aspect types. The static constructor
 * builds four shared instances from the private table, and All lists them from narrowest to
 * widest. The public constructor lets a measured screen ratio carry the type it was matched to,
 * and the comparison properties test against the 4:3 and 16:9 instances.
 */
using System;
using System.Collections.Generic;


namespace SYDENOR.Common.Screen
{
    public class AspectRatio
    {
        /// <summary>
        /// Values are about 1.333, 1.5, 1.667 and 1.778; the private constructor reads from this
        /// table.
        /// </summary>
        private static readonly Dictionary<AspectType, float> AspectRatios =
            new Dictionary<AspectType, float>
            {
                {AspectType.Ratio4X3,  4f / 3},
                {AspectType.Ratio3X2,  3f / 2},
                {AspectType.Ratio5X3,  5f / 3},
                {AspectType.Ratio16X9, 16f / 9}
            };

        public static readonly AspectRatio Aspect4X3;
        public static readonly AspectRatio Aspect3X2;
        public static readonly AspectRatio Aspect5X3;
        public static readonly AspectRatio Aspect16X9;

        public static readonly AspectRatio[] All;

        public AspectType Type { get; private set; }
        public float Ratio { get; private set; }

        /// <summary>
        /// Type and Ratio are independent here, so a measured 1.6 may be labelled Ratio3X2 while
        /// keeping 1.6 as its ratio.
        /// </summary>
        public AspectRatio(AspectType type, float ratio)
            { Type = type; Ratio = ratio; }

        /// <summary>
        /// Throws KeyNotFoundException for a type that has no entry in the table.
        /// </summary>
        private AspectRatio(AspectType type)
            { Type = type; Ratio = AspectRatios[type]; }

        static AspectRatio()
        {
            Aspect4X3 = new AspectRatio(AspectType.Ratio4X3);
            Aspect3X2 = new AspectRatio(AspectType.Ratio3X2);
            Aspect5X3 = new AspectRatio(AspectType.Ratio5X3);
            Aspect16X9 = new AspectRatio(AspectType.Ratio16X9);

            All = new[] { Aspect4X3, Aspect3X2, Aspect5X3, Aspect16X9 };
        }

        public string AsAspectString()
        {
            switch(Type)
            {
                case AspectType.Ratio16X9:
                    return "16x9";

                case AspectType.Ratio5X3:
                    return "5x3";

                case AspectType.Ratio4X3:
                    return "4x3";

                case AspectType.Ratio3X2:
                    return "3x2";
            }

            // Reached only for enum values that have no case above.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Strict comparison, so a ratio exactly equal to 4:3 is not LessThan4X3.
        /// </summary>
        public bool LessThan4X3
            { get { return Ratio < Aspect4X3.Ratio; } }

        public bool MoreThan16X9
            { get { return Ratio > Aspect16X9.Ratio; } }

        public override string ToString()
            { return string.Format("Type: {0}, Ratio: {1}", Type, Ratio); }
    }
}
