/*
 * Builds a ClipboardController from the tabs, content, navigation controller and tween settings
 * set in the editor when the node becomes ready, then initializes it. Controller is null until
 * _Ready runs, so other nodes should read it only after that.
 */
using Godot;
using System;
using Syvelio.Foundation.Debug;
using Godot.NativeInterop;
using Syvelio.UI.Clipboard.Common;


namespace Syvelio.UI.Clipboard.VR;

[GlobalClass]
public partial class Clipboard3D : Node3D
{
    [Export] private ClipboardTab3D[] _tabs = Array.Empty<ClipboardTab3D>();
    [Export] private ClipboardContent3D _content;
    [Export] private float _animationTime = 0.2f;
    [Export] private Tween.TransitionType _transitionType = Tween.TransitionType.Cubic;
    [Export] private ClipboardNavigationController3D _navigationController;
    
    public ClipboardController Controller { get; private set; }
    
    public override void _Ready()
    {
        // Only content and navigation controller are checked; an empty tab array is accepted as
        // is.
        AssertionExceptionCustom.AssertNotNull(this, _content);
        AssertionExceptionCustom.AssertNotNull(this, _navigationController);

        Controller = new ClipboardController(this, _tabs, _content, _navigationController, _animationTime, _transitionType);
        // The controller is initialized before the navigation controller, so navigation starts
        // against an already set up clipboard.
        Controller.Initialize();
        _navigationController.Initialize();
    }
}
