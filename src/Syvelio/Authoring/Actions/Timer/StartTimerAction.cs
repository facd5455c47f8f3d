using Godot;
using Syvelio.Foundation.Debug;

namespace Syvelio.Authoring.Actions.Timer;

/// <summary>
/// An action that starts the given Godot Timer.
/// </summary>
[GlobalClass]
public partial class StartTimerAction : SyvelioAction
{
    [Export] private Godot.Timer _timer;

    public override void _Ready()
    {
        base._Ready();

        // Checked once here so Perform can call Start with no null check.
        AssertionExceptionCustom.AssertNotNull(this, _timer);
    }

    public override void Perform()
    {
        _timer.Start();
    }
}
