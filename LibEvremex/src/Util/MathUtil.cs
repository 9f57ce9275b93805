using System;

namespace LibEvremex.Util
{
  public static class MathUtil
  {
    /// <summary>
    /// e.g. (0, 0) to (3, 4) gives 5.
    /// </summary>
    public static double EuclidianDistance(double x1, double y1, double x2, double y2)
    {
      return Math.Sqrt(Math.Pow(x1 - x2, 2) + Math.Pow(y1 - y2, 2));
    }

    public static double SurfaceArea(double radius)
    {
      // Circle area πr², e.g. radius 2 gives about 12.57.
      return Math.PI * Math.Pow(radius, 2);
    }

    public static double SurfaceArea(double width, double heigth)
    {
      return width * heigth;
    }

    /// <summary>
    /// Clamps a value between a lower and a upper boundary and returns it.
    /// </summary>
    /// <param name="x">Clamped value</param>
    /// <param name="lower">Lower boundary</param>
    /// <param name="upper">Upper boundary</param>
    public static int Clamp(in int x, in int lower, in int upper)
    {
      // Expects lower ≤ upper, e.g. Clamp(5, 0, 3) gives 3.
      return x < lower ? lower : x > upper ? upper : x;
    }

  }
}
