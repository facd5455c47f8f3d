/*
 * Marks a hoverable object for the scanner. Local hover start and stop events are sent by RPC to
 * peer 1, where they raise the static Hovered and Unhovered events with the sending peer's id. A
 * shared static delegate lets one call enable or disable the collision shape of every target in
 * the tree. Each target starts disabled.
 */
using System;
using Godot;
using Godot.Collections;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using VALLANOR.VALLANOR.Scripts.Helper;

namespace VALLANOR.VALLANOR.Tools.MSBox;

[GlobalClass]
public partial class SimplewireScannerTarget : Interactable
{
	public static event Action<SimplewireScannerTarget, int> Hovered = null!;
	public static event Action<SimplewireScannerTarget, int> Unhovered = null!;

	/// <summary>
	/// This is a plain delegate rather than an event, so any code can invoke it, and each
	/// subscribed target then sets its own collision shape.
	/// </summary>
	public static Action<bool> RequestSetCollisionEnabled = null!;

	[Export] public int[] SignalIndices = null!;
	[Export] public Array<Outlet> MapPartsToUnlock = [];
	[Export] public Node3D ScanningPoint = null!;

	private CollisionShape3D _collisionShape = null!;

	public override void _Ready()
	{
		base._Ready();

		_collisionShape = GetNode<CollisionShape3D>("CollisionShape3D");

		this.AssertNotNull(_collisionShape);

		// Clientside signals to pass to the server
		OnStartHover += HandleOnStartHoverOnClient;
		OnStopHover += HandleOnStopHoverOnClient;

		// Serverside signals to enable/disable all simplewire targets
		RequestSetCollisionEnabled += SetCollisionEnabled;

		// Set everything to disabled to start with
		SetCollisionEnabled(false);
	}

	public override void _ExitTree()
	{
		base._ExitTree();

		// Removing the handler stops a target that has left the tree from being toggled through
		// the shared delegate.
		RequestSetCollisionEnabled -= SetCollisionEnabled;
	}

	private void SetCollisionEnabled(bool setEnabled)
	{
		_collisionShape.Disabled = !setEnabled;
	}

	private void HandleOnStartHoverOnClient()
	{
		// In Godot's high-level multiplayer, peer id 1 is the server, so the server handles every
		// hover report.
		RpcId(1, MethodName.HandleOnStartHoverOnServer);
	}

	private void HandleOnStopHoverOnClient()
	{
		RpcId(1, MethodName.HandleOnStopHoverOnServer);
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
	private void HandleOnStartHoverOnServer()
	{
		Hovered?.Invoke(this, Multiplayer.GetRemoteSenderId());
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
	private void HandleOnStopHoverOnServer()
	{
		Unhovered?.Invoke(this, Multiplayer.GetRemoteSenderId());
	}
}
