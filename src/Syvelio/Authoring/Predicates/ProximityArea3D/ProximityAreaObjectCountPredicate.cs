/*
 * Compares how many objects are inside an exported proximity area with a fixed count, using the
 * chosen comparator. The count is read live on each Evaluate call.
 */
#nullable enable
using System;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.InteractionAreas;
using Godot;

namespace Syvelio.Authoring.Predicates.ProximityArea3D;

[GlobalClass]
public partial class ProximityAreaObjectCountPredicate : SyvelioPredicate
{
    [Export] private Syvelio.Interaction.InteractionAreas.ProximityArea3D _proximityArea;
    [Export] private ObjectCountComparator _comparator = ObjectCountComparator.Greater;
    /// <summary>
    /// The editor keeps this from going negative. With Greater and a count of 0, a single object in
    /// the area satisfies the predicate.
    /// </summary>
    [Export(PropertyHint.Range, "0,1,or_greater")] private int _count;
    
    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _proximityArea);
    }

    public override bool Evaluate()
    {
        return _comparator switch
        {
            ObjectCountComparator.Less => _proximityArea.ObjectsInArea.Count < _count,
            ObjectCountComparator.Equals => _proximityArea.ObjectsInArea.Count == _count,
            ObjectCountComparator.Greater => _proximityArea.ObjectsInArea.Count > _count,
            _ => throw new ArgumentOutOfRangeException(nameof(_comparator))
        };
    }
}
