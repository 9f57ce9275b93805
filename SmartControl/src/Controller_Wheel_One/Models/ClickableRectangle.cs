/*
 * Models an axis-aligned rectangular clickable region that maps an area of an overlay image to one
 * user-selectable input. Its area is computed once, from width and height, when it is built. Hit
 * testing checks the point against all four edges. A nested factory holds shared dimensions and an
 * input type, so equal-sized rectangles can be created at different positions.
 */
using System.Windows;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Util;

namespace SmartControl.Controller_Wheel_One.Models
{
    public class ClickableRectangle : IClickableInput
    {
        /// <summary>
        /// X and Y are the corner with the smallest coordinates. Width and Height extend from that
        /// corner in the positive direction, as Contains shows.
        /// </summary>
        public readonly double X, Y, Width, Height;
        public string OverlayImageFilename { get; }
        public double SurfaceArea { get; }
        
        public EUserSelectableInputType InputType { get; }
        public int InputId { get; }

        #region Factory

        public ClickableRectangle(double x, double y, double width, double height, string overlayImageFilename, EUserSelectableInputType inputType, int inputId)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            OverlayImageFilename = overlayImageFilename;
            SurfaceArea = MathUtil.SurfaceArea(Width, Height);
            InputType = inputType;
            InputId = inputId;
        }

        /// <summary>
        /// All four edges are inclusive. With X=10 and Width=20, any x from 10 through 30 passes
        /// the horizontal test, and the same holds vertically with Y and Height.
        /// </summary>
        public bool Contains(Point point) => point.X >= X && point.X <= X + Width && point.Y >= Y && point.Y <= Y + Height;

        /// <summary>
        /// Stores width, height and input type across calls. UsingDimensions and UsingInputType
        /// overwrite them and return the same factory for chaining.
        /// </summary>
        public class Factory
        {
            private double _width, _height;
            private EUserSelectableInputType _inputType;

            public Factory(double width, double height, EUserSelectableInputType inputType)
            {
                _width = width;
                _height = height;
                _inputType = inputType;
            }

            public Factory UsingDimensions(in double width, in double height)
            {
                _width = width;
                _height = height;
                return this;
            }

            public Factory UsingInputType(in EUserSelectableInputType inputType)
            {
                _inputType = inputType;
                return this;
            }

            /// <summary>
            /// Every rectangle built here takes the factory's current dimensions and input type;
            /// only position, image and id vary per call.
            /// </summary>
            public ClickableRectangle Create(in string overlayImageFilename, in int inputId, in double x, in double y) =>
                new ClickableRectangle(x, y, _width, _height, overlayImageFilename, _inputType, inputId);
        }
        #endregion

    }
}
