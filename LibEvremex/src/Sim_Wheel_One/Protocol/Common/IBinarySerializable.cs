/*
 * Contract for objects that turn themselves into a byte array.
 */
namespace LibEvremex.Sim_Wheel_One.Protocol.Common
{
    public interface IBinarySerializable
    {
        byte[] Serialize();
    }
}
