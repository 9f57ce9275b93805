/*
 * Pairs a one-byte command id with a 16-bit value, set only through the constructors; the empty
 * constructor leaves both at zero.
 */
namespace LibEvremex
{
    public class HidMessage
    {
        public HidMessage()
        {

        }
        public HidMessage(byte commandId, ushort value)
        {
            CommandId = commandId;
            Value = value;
        }

        public byte CommandId { get; private set; }
        public ushort Value { get; private set; }
    }
}
