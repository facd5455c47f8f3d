/*
 * Comparison applied to an object count: less, equal or greater.
 */
namespace Syvelio.Authoring.Predicates.ProximityArea3D;

public enum ObjectCountComparator
{
    Less, 
    Equals, 
    Greater
}
