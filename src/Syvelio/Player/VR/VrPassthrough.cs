using Godot;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Player.VR.OpenXR;
using Syvelio.Foundation.Debug;

namespace Syvelio.Player.VR;

/// <summary>
/// Enables drawing VR passthrough in front of stuff, and makes the background become see through.
///
/// If you toggle it on, only passthrough will show.
/// If you toggle it off, only opaque VR scene content will show.
///
/// 
/// https://godotengine.org/asset-library/asset/2768
/// </summary>
public partial class VrPassthrough : Node3D
{
    /// <summary>
    /// The state of this script
    /// </summary>
    private enum State
    {
        Off,
        WillSetEnvBlendModeToAlpha,
        WillShow,
        On,
    }

    #region Dependencies

    private readonly IOpenXrInterfaceService _openXrInterfaceService =
        AppServiceLocator.Get<IOpenXrInterfaceService>();

    private readonly IVrPassthroughService _vrPassthroughService =
        AppServiceLocator.Get<IVrPassthroughService>();

    #endregion
    
    private const float OffsetAlongViewForward = 0.1f;
    private const float OffsetDownward = 0.25f;

    [Export] private Node3D _cameraToFollow = null!;

    private State _state = State.Off;
    private OpenXRInterface _openXr = null!;

    public override void _EnterTree()
    {
        // A step that ensures we don't forget to attach the camera
        AssertionExceptionCustom.AssertNotNull(this, _cameraToFollow);
        
        // Step to initialise the OpenXRInterface
        _openXr = _openXrInterfaceService.InterfaceOrNull
                  ?? throw new AssertionException("VrPassthrough requires an OpenXRInterface present on the OpenXrInterfaceService");
        
        // Step to subscribe to a VRPassthroughService
        _vrPassthroughService.PassthroughEnabledChanged += TogglePassthrough;
        // The service is shared and may already report on, so the node is forced to the off state
        // on entry.
        TogglePassthrough(false); // Because the service is shared, this ensures off
    }

    // VrPassthrough is only allowed for a few scenes anyway, so no need to clean this up usually.
    // But, it might matter for unit tests.
    public override void _ExitTree()
    {
        _vrPassthroughService.PassthroughEnabledChanged -= TogglePassthrough;
    }

    private void TogglePassthrough(bool on)
    {
        if (on)
        {
            ProcessMode = ProcessModeEnum.Inherit;
            // Turning on is staged over frames: the blend mode changes on the next process tick
            // and the node shows one tick after that.
            _state = State.WillSetEnvBlendModeToAlpha;
        }
        else
        {
            // Disabling processing also freezes the staged state machine and the camera-following
            // below until the next toggle on.
            ProcessMode = ProcessModeEnum.Disabled;
            _state = State.Off;
            // Turning off is immediate and restores the opaque blend mode, so the scene never
            // stays see-through while the node is hidden.
            _openXr.EnvironmentBlendMode = XRInterface.EnvironmentBlendModeEnum.Opaque;
            Hide();
        }
    }

    public override void _Process(double delta)
    {
        switch (_state)
        {
            case State.WillSetEnvBlendModeToAlpha:
                _state = State.WillShow;
                _openXr.EnvironmentBlendMode = XRInterface.EnvironmentBlendModeEnum.AlphaBlend;
                break;
            case State.WillShow:
                _state = State.On;
                Show();
                break;
        }

        // Keeps the node 0.1 in front of the camera along its view direction (Godot cameras look
        // down -Z) and 0.25 below it.
        GlobalPosition = _cameraToFollow.GlobalPosition
                         - _cameraToFollow.GlobalBasis.Z * OffsetAlongViewForward
                         - Vector3.Up * OffsetDownward;
    }
}
