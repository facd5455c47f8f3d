/*
 * When its export flag is set, this node finds the RequestHelpTextChangeAction nodes under the
 * scene tree root at _Ready and has each one print its help text along with its position.
 */
using Godot;
using Syvelio.Utilities;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

public partial class HintPrintHelper : Node
{
    [Export] private bool _printAllHints;

    public override void _Ready()
    {
        base._Ready();
        
        if (!_printAllHints)
        {
            return;
        }

        // Array order here decides the index each action prints with.
        var requestHelpTextChangeActions =
            HierarchyUtils.GetChildrenOfType<RequestHelpTextChangeAction>(GetTree().Root, true);

        for (var index = 0; index < requestHelpTextChangeActions.Length; index++)
        {
            var requestHelpTextChangeAction = requestHelpTextChangeActions[index];
            // Index is the action's position in the found array, so the first action prints with
            // 0.
            requestHelpTextChangeAction.PrintHelpText(index);
        }
    }
}
