/*
 * Moves a grab interaction to a fixed position when performed. It reads the interaction's current
 * transform, replaces only the origin and writes it back, so the existing rotation is kept.
 */
namespace Syvelio.Authoring.Actions.Interactions.Grab;

using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Interactions;

/// <summary>
/// Sets the interaction's position, works for controller and headset only
/// </summary>
[GlobalClass]
public partial class SetGrabInteractionPositionAction : SyvelioAction
{
    [Export]
    private GrabInteraction _grabInteraction;
        
    [Export]
    private Vector3 _position;

    public override void _Ready()
    {
        base._Ready();
        this.AssertNotNull(_grabInteraction);
    }

    public override void Perform()
    {
        var currentTransform = _grabInteraction.TransformPredictedOrServer;
        currentTransform.Origin = _position;
        
        _grabInteraction.SetTransformPredictedOrServer(currentTransform);
    }
}
