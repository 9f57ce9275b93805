/*
 * Base for output kinds that store a 16-bit Value. Two outputs are equal only when their Type
 * matches and their ValueForComparison is equal; subclasses may override ValueForComparison.
 */
using System;

namespace SmartControl.Controller_MagShift_Shared.Models
{
    public abstract class Output
    {
        public ushort Value { get; set; } = 0;

        public virtual ushort ValueForComparison => Value;

        public abstract OutputType Type { get; }

        public enum OutputType
        {
            Button, Keyboard, Media
        }

        public override bool Equals(object maybeOtherOutput)
        {
            // A null or non-Output argument fails this pattern test, so the method returns false.
            if ((maybeOtherOutput is Output otherOutput) == false)
            {
                return false;
            }

            if (otherOutput.Type != Type)
            {
                return false;
            }

            return otherOutput.ValueForComparison.Equals(ValueForComparison);
        }
    }
}
