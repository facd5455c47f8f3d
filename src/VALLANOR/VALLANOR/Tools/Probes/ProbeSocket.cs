/*
 * Acts as a 3D slot that a probe can be plugged into, and enables its collider only while that is
 * allowed. The collider is on only when a held probe's shape fits, the situation state matches (or
 * the socket accepts Any), the socket is empty and it is visible; every input to that rule re-runs
 * UpdateCollider. Clicks raise Clicked on the server, while hover changes go to peer 1 by RPC and
 * are raised there with the sender's id. Socket and Desocket store the probe's path, which
 * _Process uses to glide toward the probe's resting point when following is on. Child conditions
 * answer queries by step, color, activity and channel.
 */
using System;
using System.Collections.Generic;
using VALLANOR.VALLANOR.Scripts.SituationNodeSystem;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Interaction.Common;
using Syvelio.Synchronisation;
using Syvelio.Utilities;
using Math = Syvelio.Utilities.Math;

namespace VALLANOR.VALLANOR.Tools.Probes;

[GlobalClass]
public partial class ProbeSocket : Interactable
{
	/// <summary>
	/// Static, so listeners see every socket; the int is the id of the peer that acted.
	/// </summary>
	public static event Action<ProbeSocket, int> Clicked;
	public static event Action<ProbeSocket, int> Hovered;
	public static event Action<ProbeSocket, int> Unhovered;

	[Export] private CollisionShape3D _collisionShape3D;

	[Export] public Probe.ProbeShape ProbeShape;

	[Export]
	private SituationState _compatibleState = SituationState.Any;

	[Export] private bool _followProbeRestingPoint = false;

	[Synchronize] public bool IsSocketed
	{
		get => _isSocketed;
		private set
		{
			_isSocketed = value;
			UpdateCollider();
		}
	}
	private bool _isSocketed = false;

	private ProbeSocketCondition[] _conditions;
	/// <summary>
	/// Child conditions are found once and cached; a null result becomes an empty array, so the
	/// loops below simply run zero times.
	/// </summary>
	public ProbeSocketCondition[] Conditions => _conditions ??= this.GetChildrenOfType<ProbeSocketCondition>() ?? [];

	[Synchronize] private bool CompatibleProbeHeld
	{
		get => _compatibleProbeHeld;
		set
		{
			_compatibleProbeHeld = value;
			UpdateCollider();
		}
	}
	private bool _compatibleProbeHeld = false;

	private bool _stateIsCompatible = false;
	public Situation Situation { get; private set; }

	private Node3D _originalParent;
	private NodePath _connectedProbePath = new NodePath();
	public bool FollowProbeRestingPoint => _followProbeRestingPoint;

	public void UpdateCollider()
	{
		// Example: with _compatibleState Any and a matching probe held, an empty and visible
		// socket gives true inside, so Disabled is false.
		_collisionShape3D.Disabled = !((_stateIsCompatible || _compatibleState == SituationState.Any) && CompatibleProbeHeld && !IsSocketed && IsVisibleInTree());
	}

	public override void _EnterTree()
	{
		base._EnterTree();
		// Kept so _Process can drift back to this transform when no probe is connected.
		_originalParent = GetParent<Node3D>();
	}

	public override void _Ready()
	{
		base._Ready();
		AssertionExceptionCustom.AssertNotNull(this, _collisionShape3D);

		OnStart += HandleOnStart;
		OnStartHover += HandleOnStartHoverOnClient;
		OnStopHover += HandleOnStopHoverOnClient;

		VisibilityChanged += UpdateCollider;
		Situation = GetParentOrNull<Situation>();
	}

	public override void _Process(double delta)
	{
		base._Process(delta);
		if (!_followProbeRestingPoint)
		{
			// Sockets that don't follow switch processing off on their first frame, so this runs
			// only once for them.
			SetProcess(false);
			return;
		}
		// When the stored path doesn't resolve to a probe, the original parent's transform is used
		// instead.
		var globalTransform = ProbeHelper.TryGetProbe(this, _connectedProbePath, out var probe) ? probe._restingPoint.GlobalTransform : _originalParent.GlobalTransform;
		GlobalTransform = Math.SmoothTowards(GlobalTransform, globalTransform, delta, 18);
	}

	#region Events
	private void HandleOnStart()
	{
		if (Multiplayer.IsServer())
		{
			// Falls back to peer 1 when there is no interactor.
			Clicked?.Invoke(this, Interactor?.GetMultiplayerAuthority() ?? 1);
		}
	}

	private void HandleOnStartHoverOnClient()
	{
		// Peer 1 is the server; CallLocal lets the handler also run when the server itself hovers.
		RpcId(1, MethodName.HandleOnStartHoverOnServer);
	}

	private void HandleOnStopHoverOnClient()
	{
		RpcId(1, MethodName.HandleOnStopHoverOnServer);
	}

	/// <summary>
	///     Handle client hover event.
	/// </summary>
	[Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
	private void HandleOnStartHoverOnServer()
	{
		Hovered?.Invoke(this, Multiplayer.GetRemoteSenderId());
	}

	/// <summary>
	///     Handle client unhover event.
	/// </summary>
	[Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
	private void HandleOnStopHoverOnServer()
	{
		Unhovered?.Invoke(this, Multiplayer.GetRemoteSenderId());
	}
	#endregion

	public void TryShowGhost(Probe.ProbeShape heldProbeShape)
	{
		// A magnet can plug in a normal magnet stick to
		CompatibleProbeHeld = ProbeShape == heldProbeShape || (ProbeShape == Probe.ProbeShape.Magnet && heldProbeShape == Probe.ProbeShape.Normal);
	}

	public void Socket(Probe probe)
	{
		IsSocketed = true;
		// Only the path is kept; _Process resolves it again each frame.
		_connectedProbePath = probe.GetPath();
	}

	public void Desocket()
	{
		IsSocketed = false;
		_connectedProbePath = new NodePath();
	}

	/// <summary>
	///     Checks for shape matching, since there is a special case for magnets.
	/// </summary>
	public bool CheckShape(Probe.ProbeShape probeShape)
	{
		return ProbeShape == probeShape || (ProbeShape == Probe.ProbeShape.Magnet && probeShape == Probe.ProbeShape.Normal);
	}

	/// <summary>
	///     Does not check for shape cause it is checked for being socketed anyway.
	/// </summary>
	public bool CheckConditionOnChannel(Probe.ProbeStep probeStep, Probe.ProbeColor probeColor, bool conditionMustBeActive, int channel)
	{
		// Returns on the first condition that passes all four checks, so later matches are never
		// examined.
		foreach (var condition in Conditions)
		{
			if (condition.CheckColor(probeColor) &&
			    condition.CheckEnabled(conditionMustBeActive) &&
			    condition.CheckStep(probeStep) &&
			    condition.Channel == channel)
			{
				return true;
			}
		}

		return false;
	}

	private readonly List<int> _fulfilledConditionChannels = [];

	/// <summary>
	///     Does not check for shape cause it is checked for being socketed anyway.
	/// </summary>
	public bool CheckConditionGetChannels(Probe.ProbeStep probeStep, Probe.ProbeColor probeColor, bool conditionMustBeActive, out List<int> fulfilledConditionChannels)
	{
		// The caller gets this shared field, which the next call clears, so it must be copied to
		// be kept. A channel appears once per matching condition, so duplicates are possible.
		fulfilledConditionChannels = _fulfilledConditionChannels;
		_fulfilledConditionChannels.Clear();
		foreach (var condition in Conditions)
		{
			if (condition.CheckColor(probeColor) &&
			    condition.CheckEnabled(conditionMustBeActive) &&
			    condition.CheckStep(probeStep))
			{
				_fulfilledConditionChannels.Add(condition.Channel);
			}
		}

		return _fulfilledConditionChannels.Count > 0;
	}

	public void SituationStateView(SituationState situationState)
	{
		// An exact match is required here; the Any case is accepted in UpdateCollider instead.
		_stateIsCompatible = _compatibleState == situationState;
		UpdateCollider();
	}
}
