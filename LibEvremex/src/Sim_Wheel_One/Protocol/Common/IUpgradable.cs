/*
 * Contract for converting an object into a newer type T, covariant in T.
 */
namespace LibEvremex.Sim_Wheel_One.Protocol.Common
{
    public interface IUpgradable<out T>
    {
        T Upgrade();
    }
}
