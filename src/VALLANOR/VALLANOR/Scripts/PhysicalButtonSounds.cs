/*
 * Plays button sounds for the exported Interactable. Hover sounds play only on the local peer. The
 * press is detected on the server and sent by RPC, so every peer, the server included, plays the
 * press sound.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Interaction.Common;
using Syvelio.Sounds;

namespace VALLANOR.VALLANOR.Scripts
{
    [GlobalClass]
    public partial class PhysicalButtonSounds : Node3D
    {
        [Export] private Interactable _interactable;
        private readonly ISoundEffectService _soundEffectService = AppServiceLocator.Get<ISoundEffectService>();

        public override void _Ready()
        {
            base._Ready();
            this.AssertNotNull(_interactable);
            _interactable.OnStart += OnStartInteract;
            _interactable.OnStartHover += OnStartHover;
        }

        public override void _ExitTree()
        {
            base._ExitTree();
            // Unsubscribing mirrors _Ready so the Interactable keeps no handlers pointing at a
            // node that has left the tree.
            _interactable.OnStart -= OnStartInteract;
            _interactable.OnStartHover -= OnStartHover;
        }

        private void OnStartInteract()
        {
            // Only the server broadcasts the press, and CallLocal makes the server play the sound
            // too.
            if (Multiplayer.IsServer())
            {
                Rpc(MethodName.PlayInteractSound);
            }
        }

        [Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = true)]
        private void PlayInteractSound()
        {
            _soundEffectService.PlayUIPress();
        }

        private void OnStartHover()
        {
            _soundEffectService.PlayUIHover();
        }
    }
}
