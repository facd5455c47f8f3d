/*
 * On the server, drives a state machine to a chosen target state by searching its transition graph
 * and then replaying the path it finds. _Ready starts collecting reachable states breadth-first.
 * _Process turns the two exported flags into one-shot reset or traversal requests, and
 * ResetAndTransitionToState offers the same from code. Each attempt runs a depth-first search from
 * the current state that fills _transitions, then fires those transitions in order with a short
 * delay. The static IsTraversing flag blocks new flag requests while an attempt runs, and
 * OnTraversalDone fires after every attempt, whether it succeeded or not.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Godot;
using Syvelio.Authoring.StateMachine;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;

namespace VALLANOR.VALLANOR.Scripts.Authoring;

[GlobalClass]
public partial class StateMachineTraverser : Node
{
    [Export] private StateMachine _stateMachine;
    [Export] private State _toState;
    /// <summary>
    /// Upper bound on transitions examined in one search; once it is passed, every further check
    /// also exceeds it, so each level of the recursion unwinds with false.
    /// </summary>
    [Export] private int _maxTraversalCount = 2000;
    /// <summary>
    /// Milliseconds awaited after each replayed transition.
    /// </summary>
    [Export(PropertyHint.Range, "0, 100")] private int _delayBetweenTransitions = 20;
    
    /// <summary>
    /// Inspector switches that _Process reads and clears; if both are set, the reset runs first and
    /// the traversal on a later frame.
    /// </summary>
    [Export] private bool _attemptTraversal;
    [Export] private bool _attemptReset;
    
    private int _traversalCount;
    /// <summary>
    /// Path found by the search, stored target-first: the final transition is added at the deepest
    /// level and earlier ones as the recursion unwinds.
    /// </summary>
    private readonly List<Transition> _transitions = new();
    /// <summary>
    /// States already entered by the current search, so cycles in the graph are not followed again.
    /// </summary>
    private readonly HashSet<State> _visitedStates = new();
    /// <summary>
    /// States in breadth-first discovery order from the state that was current at startup;
    /// ResetAndTransitionToState uses list position as a rough distance. Built only on the server.
    /// </summary>
    private List<State> _allStatesInStateMachine;
    private CancellationTokenSource _cancellation;
    public static Action OnTraversalDone;
    public static bool IsTraversing { get; private set; }

    public override void _Ready()
    {
        base._Ready();
        AssertionExceptionCustom.AssertNotNull(this, _stateMachine);
        if (Multiplayer.IsServer())
        {
            CreateListOfAllStatesInStateMachine();
        }
        
        _cancellation = new CancellationTokenSource();
    }

    public override void _Process(double delta)
    {
        base._Process(delta);
        if (!Multiplayer.IsServer()) return;
        if (IsTraversing) return;
        
        if (_attemptReset)
        {
            _attemptReset = false;
            _stateMachine.GoToInitialState();
            return;
        }

        if (_attemptTraversal)
        {
            _attemptTraversal = false;
            _ = TryTransitionToState();
        }
    }

    /// <summary>
    /// Works out the positions of the current and target states in the discovery list. If the
    /// target comes later, it first searches forward from the current state; if that is skipped or
    /// fails, it resets to the initial state and searches from there. Example: current at index 2
    /// and target at index 5 tries forward first, while a target at index 1, or one not found and
    /// left at -1, goes straight to the reset.
    /// </summary>
    public async Task ResetAndTransitionToState(State state)
    {
        _toState = state;
        
        var currentState = _stateMachine.GetCurrentState();
        var toStateIndex = -1;
        var currentStateIndex = -1;
        for (var i = 0; i < _allStatesInStateMachine.Count; i++)
        {
            if (_allStatesInStateMachine[i] != currentState) continue;
            currentStateIndex = i;
            break;
        }
        
        for (var i = 0; i < _allStatesInStateMachine.Count; i++)
        {
            if (_allStatesInStateMachine[i] != _toState) continue;
            toStateIndex = i;
            break;
        }
        
        //We are closer going forward than we are if we reset
        var smartResetSucceeded = false;
        if (toStateIndex > currentStateIndex)
        {
            var smartReset = await TryTransitionToState();
            if (smartReset) smartResetSucceeded = true;
        }

        if (!smartResetSucceeded)
        {
            _stateMachine.GoToInitialState();
            await TryTransitionToState();
        }
    }

    private async Task<bool> TryTransitionToState()
    {
        // Set before the first await so _Process ignores flag requests until this attempt ends.
        IsTraversing = true;
        _traversalCount = 0;

        var canTransition = await TryBuildTransitionSequenceRequiredToReachState();
        if (canTransition)
        {
            Log.Write("Transition to state succeeded");
            await TransitionToState();
        }
        else
        {
            Log.Write("Transition to state failed");
        }
        
        Log.Write("Traversal count: " + _traversalCount);
        IsTraversing = false;
        OnTraversalDone?.Invoke();
        
        return canTransition;
    }
    
    /// <summary>
    /// Being async void lets _Ready return at once while the list fills over later frames.
    /// </summary>
    private async void CreateListOfAllStatesInStateMachine()
    {
        _allStatesInStateMachine = new List<State>();
        
        // Polls every 20 ms until the machine reports a valid current state, which becomes the
        // root.
        while (_allStatesInStateMachine.Count == 0)
        {
            var currentState = _stateMachine.GetCurrentState();
            if (IsInstanceValid(currentState))
            {
                _allStatesInStateMachine.Add(currentState);
            }
            await Task.Delay(20);
        }
        
        var statesAdded = new List<State>();
        foreach (var transition in _allStatesInStateMachine[0].GetTransitions())
        {
            if (IsInstanceValid(transition.ToState))
            {
                statesAdded.Add(transition.ToState);
                _allStatesInStateMachine.Add(transition.ToState);
            }
        }
        var statesToParse = statesAdded.ToArray();
        statesAdded.Clear();

        // Each pass expands the states found in the previous pass, so states are added level by
        // level; Contains keeps each state once, and the loop ends when a pass finds nothing new.
        while (statesToParse.Length != 0)
        {
            foreach (var state in statesToParse)
            {
                foreach (var transition in state.GetTransitions())
                {
                    if (IsInstanceValid(transition.ToState) && !_allStatesInStateMachine.Contains(transition.ToState))
                    {
                        statesAdded.Add(transition.ToState);
                        _allStatesInStateMachine.Add(transition.ToState);
                    }
                }
                await Task.Delay(20);
            }
            statesToParse = statesAdded.ToArray();
            statesAdded.Clear();
        }
    }
    
    private async Task<bool> TryBuildTransitionSequenceRequiredToReachState()
    {
        var currentState = _stateMachine.GetCurrentState();
        if (currentState == null || _toState == null)
        {
            return false;
        }

        // Being already at the target counts as failure, so ResetAndTransitionToState then resets
        // and walks again from the initial state.
        if (currentState == _toState)
        {
            Log.Write("Is already at target state.");
            return false;
        }
        _transitions.Clear();
        // Cancels any earlier search still waiting on the old token, then starts a fresh source
        // for this one.
        await _cancellation.CancelAsync();
        _cancellation = new CancellationTokenSource();
        _visitedStates.Clear();
        // The start state is marked visited so paths that loop back to it are skipped.
        _visitedStates.Add(currentState);
        return await CheckTransitionsInStateRecursive(_cancellation.Token, currentState);
    }

    private async Task<bool> CheckTransitionsInStateRecursive(CancellationToken cancellationToken, State state)
    {
        var transitions = state.GetTransitions();
        foreach (var transition in transitions)
        {
            _traversalCount++;
            if (_traversalCount > _maxTraversalCount)
            {
                Log.Write("Max traversal count was hit... Exiting");
                return false;
            }
            
            // The search stops at the first path depth-first order reaches, which need not be the
            // shortest.
            if (transition.ToState == _toState)
            {
                Log.Write("Added transition: final");
                _transitions.Add(transition);
                return true;
            }
            // HashSet.Add returns false for a state already visited, so that branch is skipped.
            if (!_visitedStates.Add(transition.ToState)) continue;
            if (await CheckTransitionsInStateRecursive(cancellationToken, transition.ToState))
            {
                Log.Write("Added transition: recursive");
                _transitions.Add(transition);
                return true;
            }
            Log.Write("No successful traversal.." + transition.GetParent().Name);

            // Yields briefly after each failed branch; a cancelled token makes this await throw.
            await Task.Delay(1, cancellationToken);
        }
        return false;
    }

    private async Task TransitionToState()
    {
        var startingState = _stateMachine.GetCurrentState();
        AssertionExceptionCustom.AssertNotNull(this, startingState);
        
        // Walks the list backwards because it is stored target-first. Example: path A->B->C is
        // stored as [B->C, A->B], so i=1 plays A->B and then i=0 plays B->C.
        for (var i = _transitions.Count - 1; i >= 0; i--)
        {
            // The transition's actions run before the machine is moved into its target state.
            _transitions[i].TriggerActions();
            _stateMachine.GoToState(_transitions[i].ToState);
            await Task.Delay(_delayBetweenTransitions);
        }
    }
}
