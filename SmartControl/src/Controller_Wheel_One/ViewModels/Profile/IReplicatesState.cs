/*
 * A contract for taking over state from another object, which is passed untyped as object.
 */
namespace SmartControl.Controller_Wheel_One.ViewModels.Profile
{
    public interface IReplicatesState
    {
        /// <summary>
        /// The in modifier only stops the callee from reassigning the caller's reference; the
        /// object it points to can still be changed.
        /// </summary>
        void TryReplicateState(in object that);
    }
}
