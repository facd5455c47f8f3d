using Godot;

namespace VALLANOR.VALLANOR.Scripts;

/// <summary>
/// Sets the current scenario type to the specified type.
/// </summary>
[GlobalClass]
public partial class SetVallanorScenarioTypeOnReady : Node
{
	[Export] private EnableIfScenario.VallanorScenarioType _vallanorScenarioType;

	public override void _Ready()
	{
		base._Ready();
		
		// A static value, so the last node to become ready in a scene decides the scenario.
		EnableIfScenario.CurrentScenario = _vallanorScenarioType;
	}
}
