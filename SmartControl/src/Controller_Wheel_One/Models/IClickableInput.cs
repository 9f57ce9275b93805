using System.Windows;

namespace SmartControl.Controller_Wheel_One.Models
{
    /// <summary>
    /// Interface for a user input that's clickable and positioned on a wheel.
    /// </summary>
    public interface IClickableInput
    {
        /// <summary>
        /// Indicates the overlay image resource filename.
        /// </summary>
        string OverlayImageFilename { get; }
        
        /// <summary>
        /// Interaction detection for selected input is done by calculating if a surface area
        /// of a user input type has been clicked based on its height and width alone. 
        /// </summary>
        double SurfaceArea { get; }
        
        /// <summary>
        /// When surface area approximation isn't enough, use InputType to determine sub-mode
        /// specific behaviour, such as making sure a rotary encoder's outer orbit of a surface
        /// behaves differently than the inner orbit when detecting hits.
        /// </summary>
        EUserSelectableInputType InputType { get; }
        
        /// <summary>
        /// Identifier of this input.
        /// </summary>
        int InputId { get; }
        
        /// <summary>
        /// Determines whether a given point is within this input's area.
        /// </summary>
        /// <param name="point">Point to check if it's within this input's area.</param>
        /// <returns>Boolean value stating whether or not the point is within this input's area.</returns>
        bool Contains(Point point);
    }
}
