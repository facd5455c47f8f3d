/*
 * Situation states; Any is -1, and the others count 0 to 3.
 */
namespace VALLANOR.VALLANOR.Scripts.SituationNodeSystem;

public enum SituationState
{
    Any = -1, 
    Covered, 
    Uncovered,
    Detached,
    Split
}
