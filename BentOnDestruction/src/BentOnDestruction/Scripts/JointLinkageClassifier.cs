using BentOnDestruction.Scripts.DataStructures;
using UnityEngine;

namespace BentOnDestruction.Scripts {

    /// <summary>
    /// Sorts a connector by substrings of its own name and its parent's name. All matches are
    /// case-sensitive.
    /// </summary>
    public static class JointLinkageClassifier
    {
        public static (GroupType groupType, BeamType beamType, JointLinkageType linkageType) ClassifyLinkage(Transform transform)
        {
            // group type is either column or slab,
            // beam type can be cbeam or lbeam
            // linkage type is either channel, angle or channel column

            var linkageType = JointLinkageType.Channel;
            var beamType = BeamType.CBeam;
            var name = transform.name;

            // "Channel" is tested before "Angle", so a name containing both is classed as Channel.
            // A name with neither keeps the Channel default.
            if (name.Contains("Channel"))
            {
                linkageType = name.Contains("Column") ? JointLinkageType.ChannelColumn : JointLinkageType.Channel;
            }
            else if (name.Contains("Angle"))
            {
                linkageType = JointLinkageType.Angle;
            }

            // Determine beam type more precisely
            if (name.StartsWith("C"))
            {
                beamType = BeamType.CBeam;
            }
            else if (name.StartsWith("L"))
            {
                beamType = BeamType.LBeam;
            }

            // The transform needs a parent; a root transform has none to read a name from.
            var groupType = transform.parent.name.Contains("COLUMN") ? GroupType.Column : GroupType.Slab;

            // Return all three values as a tuple
            return (groupType, beamType, linkageType);
        }

        public static float CalculateMassByVolume(float unitMassPerMeterCube, Bounds meshBounds)
        {
            // Scales by the bounds' volume. Size (2, 4, 4) gives 32 m³, so the result is 32 × unit mass.
            return unitMassPerMeterCube * meshBounds.size.x * meshBounds.size.y * meshBounds.size.z;
        }
    }
}
