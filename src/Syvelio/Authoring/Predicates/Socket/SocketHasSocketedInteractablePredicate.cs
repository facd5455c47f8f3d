/*
 * A predicate that is true when the exported socket's occupied state equals the exported flag;
 * _Ready asserts the socket is set, so a missing one fails there rather than in Evaluate.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;

namespace Syvelio.Authoring.Predicates.Socket
{
	[GlobalClass]
	public partial class SocketHasSocketedInteractablePredicate : SyvelioPredicate
	{
		[Export]
		private Syvelio.Interaction.InteractionAreas.Socket _socket;
		[Export]
		private bool _hasSocketedInteractable;
		public override void _Ready()
		{
			base._Ready();
			AssertionExceptionCustom.AssertNotNull(this, _socket);
		}

		public override bool Evaluate()
		{
			return _socket.HasSocketedInteractable == _hasSocketedInteractable;
		}
	}
}
