using Godot;

namespace Syvelio.Authoring.Actions.Interactions.HingeDrive;

using System;
using Syvelio.Authoring.Actions.Interactions.Drive;
using Syvelio.Foundation.Debug;
using Interaction.Interactions;

/// <summary>
/// Sets the progress of a hinge drive interaction to the desired value
/// </summary>
[GlobalClass]
public partial class SetHingeDriveProgressAction : SetDriveProgressAction
{
    [Export]
    protected HingeDriveInteraction Drive { get; set; }
    
    /// <summary>
    /// The range hint only bounds what the inspector lets an author enter; values set from code are
    /// not clamped here.
    /// </summary>
    [Export(PropertyHint.Range, "0,1")]
    protected override float Progress { get; set; }

    public override void _Ready()
    {
        base._Ready();
        this.AssertNotNull(Drive);
    }

    public override void Perform()
    {
        Drive.SetProgressPredictedOrServer(Progress);
    }
}
