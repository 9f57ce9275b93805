/*
 * Fits a piecewise cubic curve through sorted (x, y) points and evaluates it, with straight-line
 * extrapolation outside the range of the points. The constructor copies the points into an
 * immutable sorted dictionary, and Xs and Ys rebuild lists from it on every access. Interpolate(x)
 * finds the segment that holds x, and CalculateConstants derives the slopes at both ends of that
 * segment from neighbouring secants. It turns them into coefficients a + bx + cx² + dx³ in
 * absolute x. Interior slopes drop to zero wherever the data flattens or changes direction, which
 * keeps the curve from overshooting there.
 */
using System;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Linq;

namespace SmartControl.Common.Util
{
    public class CubicSpline
    {
        public class Constants
        {
            public double A { get; }
            public double B { get; }
            public double C { get; }
            public double D { get; }

            public Constants(double a, double b, double c, double d)
            {
                A = a;
                B = b;
                C = c;
                D = d;
            }

            public override string ToString()
            {
                return $"ConstrainedCubicSplines.{nameof(Constants)}(A={A}, B={B}, C={C}, D={D})";
            }
        }

        public readonly ImmutableSortedDictionary<double, double> Points;

        public List<double> Xs => Points.Keys.ToList();
        public List<double> Ys => Points.Values.ToList();

        private int HighestSegmentIndex => Points.Count - 1;

        public CubicSpline(in IDictionary<double, double> points)
        {
            Points = points.ToImmutableSortedDictionary();
        }

        /// <summary>
        /// Segment n spans Xs[n-1]..Xs[n], so valid n is 1..HighestSegmentIndex, and at least two
        /// points are needed.
        /// </summary>
        public Constants CalculateConstants(in int currentSegment)
        {
            // f'(x)
            var firstDerivative = new double[2];

            for (var k = 0; k <= 1; k++)
            {
                // For k = 0, i is the segment's left point, and for k = 1 it is the right point.
                var i = currentSegment - 1 + k;

                if (i == 0 || i == HighestSegmentIndex)
                {
                    // This only happens at the first point of segment 1 or the last point of the
                    // last segment, and the end-segment branches below always overwrite it.
                    firstDerivative[k] = Math.Pow(10, 30);  // Essentially infinity
                }
                else
                {
                    var xA = Xs[i - 1];
                    var xB = Xs[i];
                    var xC = Xs[i + 1];
                    var dx1 = xC - xB;
                    var dx2 = xB - xA;

                    var fPreviousInterval = Ys[i - 1];
                    var fCurrentInterval = Ys[i];
                    var fNextInterval = Ys[i + 1];
                    var df1 = fNextInterval - fCurrentInterval;
                    var df2 = fCurrentInterval - fPreviousInterval;

                    // A flat neighbouring secant or opposite secant signs (a local peak or dip)
                    // force a zero slope. For example, Ys 0, 20, 10 give df1 = -10 and df2 = 20,
                    // whose product is negative.
                    if (df1 == 0 || df2 == 0 || (dx1 / df1 + dx2 / df2) == 0 || df1 * df2 < 0)
                    {
                        firstDerivative[k] = 0;
                    }
                    else
                    {
                        // This is the harmonic mean of the two secant slopes. For example, points
                        // (0,0), (20,20), (40,40) give 2 / (20/20 + 20/20) = 1.
                        firstDerivative[k] = 2 / (DeltaX(xC, xB) / df1 + DeltaX(xB, xA) / df2);
                    }
                }
            }

            var xStart = Xs[currentSegment - 1];
            var xFinish = Xs[currentSegment];
            var yStart = Ys[currentSegment - 1];
            var yFinish = Ys[currentSegment];
            if (currentSegment == 1)
            {
                if (currentSegment == HighestSegmentIndex)
                {
                    // With only two points, both slopes become the secant, so the segment is a
                    // straight line.
                    firstDerivative[1] = (yFinish - yStart) / DeltaX(xFinish, xStart);
                }

                // 1.5 × secant − half the end slope makes secondDerivative[0] zero, so the curve
                // has no curvature at the first point.
                firstDerivative[0] = 1.5 * (yFinish - yStart) / DeltaX(xFinish, xStart) - firstDerivative[1] / 2;
            }

            if (currentSegment == HighestSegmentIndex)
            {
                // This mirrors the start case and makes secondDerivative[1] zero at the last
                // point.
                firstDerivative[1] = 1.5 * (yFinish - yStart) / DeltaX(xFinish, xStart) - firstDerivative[0] / 2;
            }

            // f''(x)
            var secondDerivative = new double[2];

            secondDerivative[0] = -2 * (firstDerivative[1] + 2 * firstDerivative[0]) / DeltaX(xFinish, xStart) + 6 *
                                  (yFinish - yStart) / (Math.Pow(DeltaX(xFinish, xStart), 2));

            secondDerivative[1] = 2 * (2 * firstDerivative[1] + firstDerivative[0]) / DeltaX(xFinish, xStart) - 6 *
                                  (yFinish - yStart) / (Math.Pow(DeltaX(xFinish, xStart), 2));

            // d comes from the change in curvature, c from the linear second derivative, b from
            // matching both end y values, and a from yStart. Because the coefficients are in
            // absolute x, Interpolate takes raw x.
            var d = 1.0 / 6 * (secondDerivative[1] - secondDerivative[0]) / DeltaX(xFinish, xStart);
            var c = (xFinish * secondDerivative[0] - xStart * secondDerivative[1]) / 2 / DeltaX(xFinish, xStart);
            var b = (yFinish - yStart - c * (Math.Pow(xFinish, 2) - Math.Pow(xStart, 2)) -
                     d * (Math.Pow(xFinish, 3) - Math.Pow(xStart, 3))) / DeltaX(xFinish, xStart);
            var a = yStart - b * xStart - c * Math.Pow(xStart, 2) - d * Math.Pow(xStart, 3);

            return new Constants(a, b, c, d);
        }

        /// <summary>
        /// A knot x belongs to the segment on its left. An x beyond the last point throws, and
        /// Interpolate(x) avoids that by extrapolating first.
        /// </summary>
        private Constants CalculateConstants(in double x)
        {
            for (var i = 1; i <= HighestSegmentIndex; i++)
            {
                if (x <= Xs[i])
                {
                    return CalculateConstants(in i);
                }
            }

            throw new ArgumentException("Index out of range");
        }

        public static double Interpolate(in double x, in Constants constants)
        {
            return constants.A + constants.B * x + constants.C * Math.Pow(x, 2) + constants.D * Math.Pow(x, 3);
        }

        public double Interpolate(in double x)
        {
            if (x < Xs.First() || x > Xs.Last())
            {
                return LinearExtrapolation(in x);
            }

            var constants = CalculateConstants(in x);
            return Interpolate(in x, in constants);
        }

        private double LinearExtrapolation(in double x)
        {
            // Extends the first or last segment's secant. For example, points (0,0), (20,20) and x
            // = -5 give k = 1 and a result of -5.
            var index = (x < Xs.First()) ? 1 : HighestSegmentIndex;
            var k = (Ys[index] - Ys[index - 1]) / (DeltaX(Xs[index], Xs[index - 1]));
            return Ys[index] - k * Xs[index] + k * x;
        }

        private static double DeltaX(in double x1, in double x0)
        {
            // Gaps under 0.001 become 1e30 in place of a division by zero, so quotients that use
            // them come out near zero.
            if (Math.Abs(x1 - x0) < 0.001f)
            {
                return Math.Pow(10, 30);
            }

            return x1 - x0;
        }
    }
}
