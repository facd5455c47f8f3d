/*
 * Sets a grab interaction's rotation from Euler angles set in the editor. It reads the current
 * transform, replaces only the basis and writes it back, so the position is kept.
 */
namespace Syvelio.Authoring.Actions.Interactions.Grab;

using System;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Interactions;

/// <summary>
/// Sets the interaction's rotation, works for controller and headset only
/// </summary>
[GlobalClass]
public partial class SetGrabInteractionRotationAction : SyvelioAction
{
    [Export]
    private GrabInteraction _grabInteraction;
    
    /// <summary>
    /// Values are stored in radians, while the editor shows degrees. or_greater and or_less allow
    /// values beyond ±360.
    /// </summary>
    [Export(PropertyHint.Range, "-360,360,0.1,or_greater,or_less,radians")]
    private Vector3 _eulerAngles;
    
    [Export]
    private EulerOrder _eulerOrder = EulerOrder.Yxz;

    public override void _Ready()
    {
        base._Ready();
        this.AssertNotNull(_grabInteraction);
    }

    public override void Perform()
    {
        var currentTransform = _grabInteraction.TransformPredictedOrServer;
        currentTransform.Basis = Basis.FromEuler(_eulerAngles, _eulerOrder);
        
        _grabInteraction.SetTransformPredictedOrServer(currentTransform);
    }
}
