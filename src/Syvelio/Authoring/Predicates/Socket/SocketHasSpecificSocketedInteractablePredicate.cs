/*
 * Reports whether a configured socket currently holds one specific configured interactable, and
 * answers only on the multiplayer authority.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;

namespace Syvelio.Authoring.Predicates.Socket
{
	[GlobalClass]
	public partial class SocketHasSpecificSocketedInteractablePredicate : SyvelioPredicate
	{
		[Export]
		private Syvelio.Interaction.InteractionAreas.Socket _socket;
		[Export]
		private Syvelio.Interaction.Common.Interactable _interactable;
		public override void _Ready()
		{
			base._Ready();
			// Both exported references are asserted at ready so Evaluate can dereference them
			// without null checks.
			AssertionExceptionCustom.AssertNotNull(this, _socket);
			AssertionExceptionCustom.AssertNotNull(this, _interactable);
		}

		public override bool Evaluate()
		{
			// Other peers log a warning and get false.
			if (!IsMultiplayerAuthority())
			{
				Log.Write("Tried to evaluate a SocketHasSpecificSocketedInteractablePredicate in a client-side context, but it only works on servers.", LogLevel.Warning, LogContext.None, true);
				return false;
			}
			// Casting to object forces a reference-identity comparison.
			return (object)_socket.ServerSocketedInteractable == (object)_interactable;
		}
	}
}
