/*
 * Drives an exported AnimationPlayer from Perform, running one of four operations chosen in the
 * inspector. _Ready asserts that a player was assigned, which is why Perform dereferences it
 * without null checks.
 */
using Godot;
using Godot.Collections;
using Syvelio.Foundation;
using Syvelio.Foundation.Debug;

namespace Syvelio.Authoring.Actions.Animation
{
	[GlobalClass]
	public partial class AnimationAction : SyvelioAction
	{
		[Export] private AnimationPlayer? _animationPlayer;
		[Export] private string _animationName = "";
		[Export] private AnimationActionType _animationActionType;
		
		public override void _Ready()
		{
			base._Ready();
			
			AssertionExceptionCustom.AssertNotNull(this, _animationPlayer);
		}
		
		public override void Perform()
		{
			switch (_animationActionType)
			{
				case AnimationActionType.Play:
					_animationPlayer!.Play(_animationName);
					break;
				case  AnimationActionType.Pause:
					_animationPlayer!.Pause();
					break;
				case AnimationActionType.Restart:
					// Stopping first resets the playback position, so the named animation starts
					// again from its beginning rather than continuing from where it was.
					_animationPlayer!.Stop();
					_animationPlayer.Play(_animationName);
					break;
				case AnimationActionType.Resume:
					// Play with no name carries on with the player's current animation instead of
					// switching to _animationName.
					_animationPlayer!.Play();
					break;
			}
		}
		private enum AnimationActionType
		{
			Play, Pause, Restart, Resume
		}
	}
}
