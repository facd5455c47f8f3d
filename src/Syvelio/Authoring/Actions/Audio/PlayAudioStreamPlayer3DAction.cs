/*
 * Plays an exported AudioStreamPlayer3D when Perform runs. The multiplayer authority broadcasts
 * PlayOnClient by RPC, and CallLocal makes that call run on the authority as well. Any other peer
 * plays its own player directly.
 */
using Godot;
using Godot.Collections;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;

namespace Syvelio.Authoring.Actions.Audio
{
	[GlobalClass]
	public partial class PlayAudioStreamPlayer3DAction : SyvelioAction
	{
		[Export] private AudioStreamPlayer3D? _player;
		private IPlatformInfo _platformInfo = null!;
		
		public override void _Ready()
		{
			base._Ready();
			
			_platformInfo = AppServiceLocator.Get<IPlatformInfo>();
			
			AssertionExceptionCustom.AssertNotNull(this, _player);
		}
		
		public override void Perform()
		{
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
			// A peer whose platform info reports no local player returns without playing.
			if (!_platformInfo.HasLocalPlayer) return;

			_player!.Play();
		}
	}
}
