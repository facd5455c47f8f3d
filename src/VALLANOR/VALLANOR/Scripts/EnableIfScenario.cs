/*
 * Shows this control only when its exported scenario equals the static CurrentScenario, which is
 * read during _Ready.
 */
using Godot;

namespace VALLANOR.VALLANOR.Scripts;

[GlobalClass]
public partial class EnableIfScenario : Control
{
	[Export] private VallanorScenarioType _scenario;
	
	public enum VallanorScenarioType
	{
		DetDigitaleHus,
		EltavleByg,
	}

	public static VallanorScenarioType CurrentScenario;
	
	public override void _Ready()
	{
		base._Ready();

		this.SetVisible(_scenario == CurrentScenario);
		// Re-checks on every visibility change, so showing it in another scenario hides it again.
		VisibilityChanged += () => this.SetVisible(_scenario == CurrentScenario);
	}
}
