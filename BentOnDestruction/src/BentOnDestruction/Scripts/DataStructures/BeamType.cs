/*
 * Two beam kinds; values follow declaration order, CBeam 0, LBeam 1.
 */
namespace BentOnDestruction.Scripts.DataStructures
{
    public enum BeamType
    {
        CBeam,
        LBeam,
    }
}
