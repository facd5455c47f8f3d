/*
 * Holds an integer count on a scene node and writes each newly set value, tagged with the node
 * name, to the log when the exported debugging flag is on.
 */
using Godot;
using Syvelio.Foundation.Observability;

namespace VALLANOR.VALLANOR.Scripts.Authoring;

[GlobalClass]
public partial class Counter : Node
{
    private int _currentCount;
    public int CurrentCount
    {
        get => _currentCount;
        set
        {
            _currentCount = value;
            if (_enableDebugging)
                Log.Write($"Count ({Name}): {_currentCount}");
        }
    }
    
    [Export] private bool _enableDebugging;
}
