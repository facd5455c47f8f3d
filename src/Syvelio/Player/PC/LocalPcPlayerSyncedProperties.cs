/*
 * Adds a laser pointer's remote-visibility flag and a local interactor reference to the common
 * synced player properties, both assigned through exported fields and checked for null when the
 * node becomes ready.
 */
using Godot;
using Syvelio.Interaction.Common;
using Syvelio.UI.Pointer;

namespace Syvelio.Player.PC
{
        public partial class LocalPcPlayerSyncedProperties : Common.LocalPlayerSyncedProperties
        {
                /// <summary>
                /// Read through on each access, so it relies on _laserPointer having been assigned.
                /// </summary>
                public bool ShowRemoteLaserPointer => _laserPointer.ShowRemoteLaserPointer;

                [Export]
                private UiPointerBase _laserPointer;

                [Export] public required LocalInteractor LocalInteractor;

                public override void _Ready()
                {
                        base._Ready();
                        Foundation.Debug.AssertionExceptionCustom.AssertNotNull(this, _laserPointer);
                        Foundation.Debug.AssertionExceptionCustom.AssertNotNull(this, LocalInteractor);
                }
        }
}
