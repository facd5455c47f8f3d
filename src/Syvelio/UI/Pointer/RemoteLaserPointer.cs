/*
 * Shows the laser and target indicator only while the shared remote-laser flag is set, rechecked
 * each frame after base processing.
 */
using Godot;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;

namespace Syvelio.UI.Pointer;

public partial class RemoteLaserPointer : UiPointerBase
{
   public override void _Process(double delta)
    {
        base._Process(delta);

        ShowLaser = ShowRemoteLaserPointer ? LaserShow.Show : LaserShow.Hide;
        ShowTargetIndicator = ShowRemoteLaserPointer;
    }
}
