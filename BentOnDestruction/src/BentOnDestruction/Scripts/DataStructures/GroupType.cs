/*
 * Two group kinds; values follow declaration order, Column 0, Slab 1.
 */
namespace BentOnDestruction.Scripts.DataStructures
{
    public enum GroupType
    {
        Column,
        Slab,
    }
}
