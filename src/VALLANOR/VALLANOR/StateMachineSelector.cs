/*
 * Keeps a fixed list of states and lets any peer ask peer 1 (the server) to reset the traverser
 * and move it to one of them. On entering the tree it registers itself as the shared instance and
 * gathers the ProcedureStateParent above each state. _Ready then checks the exported references. A
 * request sends the chosen state's node path by RPC, and the receiver ignores it while a
 * transition is loading or when the path is not a listed state.
 */
using Godot;
using System.Collections.Generic;
using VALLANOR.VALLANOR.Scripts;
using VALLANOR.VALLANOR.Scripts.Authoring;
using Syvelio.Authoring.StateMachine;
using Syvelio.Foundation.Debug;
using Syvelio.Utilities;

namespace VALLANOR.VALLANOR;

public partial class StateMachineSelector : Node
{
    public static StateMachineSelector Singleton;
    
    public readonly List<ProcedureStateParent> ProcedureStateParents = new();

    [ExportGroup("External")]
    [Export(PropertyHint.None, "")]
    private StateMachineTraverser _stateMachineTraverser;

    [Export(PropertyHint.None, "")]
    private State[] _states;

    [ExportGroup("Internal")]
    private bool _isLoading;

    public State[] States => _states;

    public override void _EnterTree()
    {
        base._EnterTree();

        Singleton = this;

        foreach (var state in _states)
        {
            var procedureStateParent = HierarchyUtils.GetParentOfType<ProcedureStateParent>(state);

            if (procedureStateParent is null)
            {
                Syvelio.Foundation.Observability.Log.Write("ProcedureStateParent not found", Syvelio.Foundation.Observability.LogLevel.Error, Syvelio.Foundation.Observability.LogContext.None, true);
                // States without a parent are logged and skipped, so this list can be shorter than
                // _states.
                continue;
            }
            ProcedureStateParents.Add(procedureStateParent);
        }

        AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, ProcedureStateParents.ToArray());
    }

    public override void _Ready()
    {
        base._Ready();

        AssertionExceptionCustom.AssertNotNull(this, _stateMachineTraverser);
        AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _states);
    }

    public void RequestTransitionToState(int index)
    {
        // An index outside _states throws here, before any RPC is sent.
        RpcId(1, MethodName.TransitionToState, _states[index].GetPath());
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private async void TransitionToState(NodePath stateNodePath)
    {
        if (_isLoading)
        {
            return;
        }
        
        var state = GetNodeOrNull<State>(stateNodePath);
        if (state is null || System.Array.IndexOf(_states, state) < 0)
        {
            return;
        }

        // Set before the await, so calls that arrive while the transition runs return early.
        _isLoading = true;
            
        await _stateMachineTraverser.ResetAndTransitionToState(state);
            
        _isLoading = false;
    }
}
