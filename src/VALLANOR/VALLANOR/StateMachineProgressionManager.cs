/*
 * Tracks, per procedure, which progression actions have been reached and reports each procedure's
 * completed fraction. _Ready collects the actions under each procedure parent of the selector into
 * two parallel lists, one of action arrays and one of flag arrays. Other code drives the manager
 * through the static request delegates, which the node subscribes to until it leaves the tree.
 * Results go out through OnProgressionUpdated as a procedure index and a fraction.
 */
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using GD = Godot.GD;

namespace VALLANOR.VALLANOR;

[GlobalClass]
public partial class StateMachineProgressionManager : Node
{
    /// <summary>
    /// Static so callers need no reference to this node; invoking one directly while nothing is
    /// subscribed throws, since the field is then null.
    /// </summary>
    public static Action RequestProgressionReset;
    public static Action<Scripts.Authoring.Actions.SetStateMachineProgressionAction> RequestProgression;
    public static Action RequestProgressionView;

    public delegate void ProgressionUpdate(int procedureIndex, float normalizedProgression);

    public static ProgressionUpdate OnProgressionUpdated;

    [Export] private StateMachineSelector _stateMachineSelector;
    [Export] private bool _debug;
    [Export] private int _debugIndex;

    /// <summary>
    /// _progressionIds[p][i] and _progressionFlags[p][i] describe the same action, and index p
    /// follows the selector's procedure parents in order.
    /// </summary>
    private readonly List<Scripts.Authoring.Actions.SetStateMachineProgressionAction[]> _progressionIds = new();
    private readonly List<bool[]> _progressionFlags = new();

    public override void _Ready()
    {
        base._Ready();

        AssertionExceptionCustom.AssertNotNull(this, _stateMachineSelector);

        RequestProgression += SetProgression;
        RequestProgressionView += ProgressionView;
        RequestProgressionReset += ResetAllProgression;

        foreach (var procedureStateParent in _stateMachineSelector.ProcedureStateParents)
        {
            var progressionIdsArray = HierarchyUtils.GetChildrenOfType<Scripts.Authoring.Actions.SetStateMachineProgressionAction>(procedureStateParent, true);
            var progressionFlagsArray = new bool[progressionIdsArray.Length];
            _progressionIds.Add(progressionIdsArray);
            _progressionFlags.Add(progressionFlagsArray);
        }
        
        // Sends the starting fractions, which are zero for any procedure with actions, because
        // every flag starts false.
        ProgressionView();
    }

    public override void _Process(double delta)
    {
        base._Process(delta);

        if (_debug)
        {
            // Reset at once, so setting the exported flag prints exactly one report.
            _debug = false;
            PrintProgression();
        }
    }

    private async void PrintProgression()
    {
        // _debugIndex must be a valid procedure index, or this indexing throws.
        var procedureStateParent = _stateMachineSelector.ProcedureStateParents[_debugIndex];
        GD.Print( $"Progression parent {_debugIndex}: {procedureStateParent.Name}");

        for( int i = 0; i < _progressionFlags[_debugIndex].Length; i++ )
        {
            var progressionIds = _progressionIds[_debugIndex];


            if (!_progressionFlags[_debugIndex][i])
            {
                GD.Print($"{progressionIds[i].GetPath()}");
            }

            // Awaits between entries, so the listing is spread out rather than printed in one go.
            await Task.Delay(1); 
        }
    }

    public override void _ExitTree()
    {
        base._ExitTree();
        // Unsubscribing keeps the static delegates from calling into this node after it has left
        // the tree.
        RequestProgression -= SetProgression;
        RequestProgressionReset -= ResetAllProgression;
        RequestProgressionView -= ProgressionView;
    }

    private void SetProgression(Scripts.Authoring.Actions.SetStateMachineProgressionAction progressionIdToSet)
    {
        for (int listIndex = 0; listIndex < _progressionFlags.Count; listIndex++)
        {
            // Captured before marking so the popup fires only on the change to complete. An empty
            // procedure counts as already complete, so it never fires the popup.
            bool wasComplete = Array.TrueForAll(_progressionFlags[listIndex], flag => flag);
            for(int arrayIndex = 0; arrayIndex <  _progressionFlags[listIndex].Length; arrayIndex++)
            {
                // Matched by reference in every procedure. Example: with flags [true, false] and
                // the second action passed, wasComplete is false, the flags become all true, and
                // the popup for procedure listIndex + 1 is shown.
                if(_progressionIds[listIndex][arrayIndex] == progressionIdToSet)
                    _progressionFlags[listIndex][arrayIndex] = true;
            }

            // The procedure's progression reached its end: procedure parent i is procedure i + 1.
            if (!wasComplete && Array.TrueForAll(_progressionFlags[listIndex], flag => flag))
                Scripts.CompletedProcedurePopupManager.OnDisplayPopupRequested?.Invoke((Scripts.ProcedureManager.ProcedureType)(listIndex + 1));
        }

        // Re-sends every procedure's fraction, including the ones this request left unchanged.
        ProgressionView();
    }

    private void ResetAllProgression()
    {
        for (int listIndex = 0; listIndex < _progressionFlags.Count; listIndex++)
        {
            for (int arrayIndex = 0; arrayIndex < _progressionFlags[listIndex].Length; arrayIndex++)
            {
                    _progressionFlags[listIndex][arrayIndex] = false;
            }

            OnProgressionUpdated?.Invoke(listIndex, 0f);
        }
    }

    private void ProgressionView()
    {
        for (int listIndex = 0; listIndex < _progressionFlags.Count; listIndex++)
        {
            var progressedSteps = 0;
            for (int arrayIndex = 0; arrayIndex < _progressionFlags[listIndex].Length; arrayIndex++)
            {
                if (_progressionFlags[listIndex][arrayIndex])
                    progressedSteps += 1;
            }

            // Example: 3 of 4 flags set gives 3 / 4 = 0.75.
            var normalizedProgression = (float) progressedSteps / _progressionFlags[listIndex].Length;
            OnProgressionUpdated?.Invoke(listIndex, normalizedProgression);
        }
    }
}
