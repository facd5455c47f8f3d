/*
 * Stops an exported AudioStreamPlayer from Perform. The multiplayer authority sends StopOnClient
 * to peers and, through CallLocal, to itself. Any other peer stops its own player directly.
 */
using Godot;
using Godot.Collections;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.DependencyInversion.Services;

namespace Syvelio.Authoring.Actions.Audio
{
	[GlobalClass]
	public partial class StopAudioStreamAction : SyvelioAction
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
			if (IsMultiplayerAuthority())
			{
				Rpc(MethodName.StopOnClient);
			}
			else
			{
				_player!.Stop();
			}
		}
		
		[Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = true)]
		private void StopOnClient()
		{
			// A peer without a local player, as reported by the injected platform info, leaves its
			// player untouched.
			if (!_platformInfo.HasLocalPlayer) return;
			StopAudio();
		}
		
		private void StopAudio()
		{
			_player!.Stop();
		}
	}
}
