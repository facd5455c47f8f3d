namespace VALLANOR.VALLANOR.Scripts.SituationNodeSystem;

public enum SituationType
{
    /// <summary>
    /// The rest are implicit: LampCeiling 1, LampWall 2, CorrespondenceSwitch 3, LampEarthing 4,
    /// PendantLamp 5. Reordering changes them.
    /// </summary>
    WallSocket = 0,
    LampCeiling,
    LampWall,
    CorrespondenceSwitch,
    LampEarthing,
    PendantLamp,
}
