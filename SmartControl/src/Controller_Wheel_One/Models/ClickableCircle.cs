/*
 * Models a circular clickable region that maps a spot on an overlay image to one user-selectable
 * input. Hit testing compares the cursor's distance from the stored centre with the radius. A
 * nested factory holds a shared diameter and input type, so many equal-sized circles can be
 * stamped out at different positions.
 */
using System.Windows;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Util;

namespace SmartControl.Controller_Wheel_One.Models
{
    public class ClickableCircle : IClickableInput
    {
       
        /// <summary>
        /// X and Y act as the centre: Contains measures the cursor's distance from this point.
        /// </summary>
        public readonly double X, Y, Radius;
        public string OverlayImageFilename { get; }
        public double SurfaceArea { get; }

        public EUserSelectableInputType InputType { get; }
        public int InputId { get; }

        #region Factory

        public ClickableCircle(double x, double y, double radius, string overlayImageFilename, EUserSelectableInputType inputType, int inputId)
        {
            X = x;
            Y = y;
            Radius = radius;
            OverlayImageFilename = overlayImageFilename;
            // The area is computed once here from the radius, so it stays fixed for the life of
            // the instance.
            SurfaceArea = MathUtil.SurfaceArea(Radius);
            InputType = inputType;
            InputId = inputId;
        }

        /// <summary>
        /// The comparison uses &lt;=, so a point lying exactly on the circle's edge counts as
        /// inside.
        /// </summary>
        public bool Contains(Point cursorPoint) => MathUtil.EuclidianDistance(cursorPoint.X, cursorPoint.Y, X, Y) <= Radius;

        /// <summary>
        /// Keeps the diameter and input type between calls. The Using methods change them in place
        /// and return the same factory, so calls can be chained before Create.
        /// </summary>
        public class Factory
        {
            private double _diameter;
            private EUserSelectableInputType _inputType;

            public Factory(double diameter, EUserSelectableInputType inputType)
            {
                _diameter = diameter;
                _inputType = inputType;
            }

            public Factory UsingDiameter(double diameter)
            {
                _diameter = diameter;
                return this;
            }

            public Factory UsingInputType(in EUserSelectableInputType inputType)
            {
                _inputType = inputType;
                return this;
            }

            /// <summary>
            /// The factory stores a diameter but the circle needs a radius, so it is halved here: a
            /// diameter of 40 gives a circle of radius 20.
            /// </summary>
            public ClickableCircle Create(in string overlayImageFilename, in int inputId, in double x, in double y) =>
                new ClickableCircle(x, y, _diameter / 2.0, overlayImageFilename, _inputType, inputId);
        }
        #endregion

    }
    
    
}
