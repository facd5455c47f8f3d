/*
 * Exposes the local VR player's tracked nodes (player origin, body and both hands) and the two
 * laser pointers' remote-display flags as read-only values. It also holds the per-hand
 * interactors, hand and controller animators and the socket ghost groups, all assigned through
 * Godot exported fields. _Ready runs the base setup and then checks every one of these references,
 * so the getters below can dereference them with the null-forgiving operator. Each getter reads
 * live node state at the moment it is called rather than caching it.
 */
using Godot;
using Godot.Collections;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Player.Common;
using Syvelio.Player.VR.Avatar;
using Syvelio.UI.Pointer;

namespace Syvelio.Player.VR;

public partial class LocalVrPlayerSyncedProperties : LocalPlayerSyncedProperties
{
    [Export] private Node3D? _playerOrigin = null!;

    [Export] private Node3D? _body = null!;

    [Export] private Node3D? _leftHand = null!;

    [Export] private Node3D? _rightHand = null!;

    [Export] private UiPointerBase? _leftPointer = null!;

    [Export] private UiPointerBase? _rightPointer = null!;

    [Export] public XrAvatarHandAnimator? LeftHandXrAvatarHandAnimator;
    [Export] public XrAvatarHandAnimator? RightHandXrAvatarHandAnimator;
    [Export] public TouchControllerAnimator? LeftHandTouchControllerAnimator;
    [Export] public TouchControllerAnimator? RightHandTouchControllerAnimator;

    [Export] required public LocalInteractor? LeftLocalInteractor { get; set; }

    [Export] required public LocalInteractor? RightLocalInteractor { get; set; }

    [Export] required public Array<LocalXrSocketGhostGroup>? LocalXrSocketGhostGroups { get; set; }
    
    /// <summary>
    /// The ! does no runtime check, so reading this before the node is assigned throws a
    /// NullReferenceException instead of failing an assertion.
    /// </summary>
    public Transform3D LeftHandGlobalTransform => _leftHand!.GlobalTransform;

    public Transform3D RightHandGlobalTransform => _rightHand!.GlobalTransform;
    
    /// <summary>
    /// Forwards whatever the pointer reports at the moment of the read.
    /// </summary>
    public bool ShowRemoteLaserPointerLeft => _leftPointer!.ShowRemoteLaserPointer;
    
    public bool ShowRemoteLaserPointerRight => _rightPointer!.ShowRemoteLaserPointer;
    
    public Transform3D BodyGlobalTransform => _body!.GlobalTransform;

    public Transform3D PlayerOriginGlobalTransform => _playerOrigin!.GlobalTransform;

    public override void _Ready()
    {
        base._Ready();
        
        this.AssertNotNull(_playerOrigin);
        this.AssertNotNull(_body);
        this.AssertNotNull(_leftHand);
        this.AssertNotNull(_rightHand);
        
        this.AssertNotNull(_leftPointer);
        this.AssertNotNull(_rightPointer);

        this.AssertNotNull(LeftLocalInteractor);
        this.AssertNotNull(RightLocalInteractor);

        this.AssertNotNull(LeftHandXrAvatarHandAnimator);
        this.AssertNotNull(RightHandXrAvatarHandAnimator);
        this.AssertNotNull(LeftHandTouchControllerAnimator);
        this.AssertNotNull(RightHandTouchControllerAnimator);
        
        this.AssertNotNull(LocalXrSocketGhostGroups);
    }
}
