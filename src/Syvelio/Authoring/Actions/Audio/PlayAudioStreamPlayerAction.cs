/*
 * Plays an exported AudioStreamPlayer from Perform. On the multiplayer authority, playback goes
 * through an authority-only RPC that CallLocal also runs locally. Elsewhere the player starts at
 * once.
 */
using Godot;
using Godot.Collections;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;

namespace Syvelio.Authoring.Actions.Audio
{
	[GlobalClass]
	public partial class PlayAudioStreamPlayerAction : SyvelioAction
	{
		[Export] private AudioStreamPlayer? _player;
		private IPlatformInfo _platformInfo = null!;
		
		public override void _Ready()
		{
			base._Ready();
			
			_platformInfo = AppServiceLocator.Get<IPlatformInfo>();
			
			AssertionExceptionCustom.AssertNotNull(this, _player);
		}
		
		public override void Perform()
		{
			// Non-authority peers may not send an Authority-mode RPC, so they play only on their
			// own machine.
			if (IsMultiplayerAuthority())
			{
				Rpc(MethodName.PlayOnClient);
			}
			else
			{
				_player!.Play();
			}
		}
		
		[Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = true)]
		private void PlayOnClient()
		{
			// Skips playback where the injected platform info says there is no local player.
			if (!_platformInfo.HasLocalPlayer) return;

			_player!.Play();
		}
	}
}
