/*
 * Marks one end of a colored wire between its parent Situation and NextSituation as a Godot node.
 * On entering the tree it registers itself with both situations and subscribes to the static
 * ResetShortCircuit action, which clears its short circuit link. ApplyShortCircuit links this end
 * and the given end to each other, links their far ends to each other as well, and records this
 * end in the static singleton.
 */
using System;
using System.Linq;
using VALLANOR.VALLANOR.Scripts.Helper;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Utilities;
using AssertionException = Syvelio.Foundation.Debug.AssertionException;

namespace VALLANOR.VALLANOR.Scripts.SituationNodeSystem;

[GlobalClass]
public partial class WireEnd : Node
{
    /// <summary>
    /// Finds the matching end at NextSituation: the first wire of the same color there whose
    /// NextSituation points back to this end's Situation, or null when there is no NextSituation.
    /// </summary>
    public WireEnd OtherWireEnd
    {
        get
        {
            if (NextSituation is null)
                return null;
            NextSituation.Wires.TryGetValue(Color, out var wires);
            return wires.FirstOrDefault(wire => wire.NextSituation == Situation);
        }
    }
    
    public static WireEnd ShortCircuitConnectionSingleton;
    public static Action ResetShortCircuit;
    
    public Situation Situation;
    public enum WireColor {Brown, Blue, Green}
    [Export] public WireColor Color;
    [Export] public Situation NextSituation;
    [ExportGroup("Optional")]
    [Export] public WireEnd ShortCircuitConnection;
    
    
    public override void _EnterTree()
    {
        base._EnterTree();
        var situation = this.GetParentOfType<Situation>();
        this.AssertNotNull(situation);
        Situation = situation;
        Situation.TryAddWire(this);
        NextSituation?.TryAddWire(this);
        // Every live end subscribes, so one call to ResetShortCircuit clears the short circuit
        // links on all of them.
        ResetShortCircuit += OnResetShortCircuit;
    }

    public override void _ExitTree()
    {
        base._ExitTree();
        ResetShortCircuit -= OnResetShortCircuit;
    }

    void OnResetShortCircuit()
    {
        ShortCircuitConnection = null;
    }
    
    public void ApplyShortCircuit(WireEnd shortCircuitedWireEnd)
    {
        ShortCircuitConnection = shortCircuitedWireEnd;
        var thisOtherWireEnd = OtherWireEnd;
        var shortCircuitedOtherWireEnd = shortCircuitedWireEnd.OtherWireEnd;
        
        ShortCircuitConnection.ShortCircuitConnection = this;
        thisOtherWireEnd.ShortCircuitConnection = shortCircuitedOtherWireEnd;
        shortCircuitedOtherWireEnd.ShortCircuitConnection = thisOtherWireEnd;
        ShortCircuitConnectionSingleton = this;
    }
    
    
}
