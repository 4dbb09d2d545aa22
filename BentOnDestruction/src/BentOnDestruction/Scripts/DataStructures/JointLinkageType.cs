/*
 * Three linkage kinds, numbered 0 to 2 in declaration order.
 */
namespace BentOnDestruction.Scripts.DataStructures
{
    public enum JointLinkageType
    {
        Channel,
        Angle,
        ChannelColumn,
    }
}
