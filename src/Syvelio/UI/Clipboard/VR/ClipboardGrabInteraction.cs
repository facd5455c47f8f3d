/*
 * Lets a caller ask for high-frequency replication of the grabbed clipboard for a set number of
 * seconds, and the server counts that time down after each base post-process step.
 */
using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Interaction.Interactions;

namespace Syvelio.UI.Clipboard.VR;

[GlobalClass]
public partial class ClipboardGrabInteraction : GrabInteraction
{
    /// If more than zero, the clipboard node requires high frequency replication updates.
    private float _forceSyncTimer = 0;

    public override bool RequiresHighFrequencyReplication => _forceSyncTimer > 0;

    public void RequestForceSync(float seconds = 0.5f)
    {
        _forceSyncTimer = seconds;
    }

    public override void InteractionPostProcess(Interactable self, double delta)
    {
        base.InteractionPostProcess(self, delta);
        // Only the server counts down, so on other peers the timer keeps whatever value was last
        // set.
        if (!Multiplayer.IsServer()) return;

        if (_forceSyncTimer > 0)
        {
            _forceSyncTimer -= (float)delta;
        }
    }
}
