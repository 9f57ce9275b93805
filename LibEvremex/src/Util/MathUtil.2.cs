/*
 * Static geometry and range helpers: planar Euclidean distance, circle and rectangle area, and
 * integer clamping.
 */
namespace LibEvremex.Util
{
    using System;

    public static class MathUtil
    {
        public static double EuclidianDistance(double x1, double y1, double x2, double y2)
        {
            return Math.Sqrt(Math.Pow(x1 - x2, 2) + Math.Pow(y1 - y2, 2));
        }

        public static double SurfaceArea(double radius)
        {
            return Math.PI * Math.Pow(radius, 2);
        }

        public static double SurfaceArea(double width, double heigth)
        {
            return width * heigth;
        }

        /// <summary>
        /// If lower exceeds upper, the lower check wins: Clamp(5, 10, 0) returns 10.
        /// </summary>
        public static int Clamp(in int x, in int lower, in int upper)
        {
            if (x < lower) return lower;
            if (x > upper) return upper;
            return x;
        }
    }
}
