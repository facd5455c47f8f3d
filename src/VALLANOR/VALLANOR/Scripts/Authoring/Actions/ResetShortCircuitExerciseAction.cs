/*
 * Resets the linked short-circuit exercise and then picks a random outlet of the exported type, in
 * that order, when performed.
 */
using Godot;
using Syvelio.Authoring.Actions;
using Syvelio.Foundation.Debug;
using static VALLANOR.VALLANOR.Scripts.ShortCircuitExercise;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class ResetShortCircuitExerciseAction : SyvelioAction
{
	[Export] private ShortCircuitExercise _shortCircuitExercise;
	/// <summary>
	/// Passed to SelectRandomOutlet; it is not asserted at ready because an enum field always holds
	/// a value.
	/// </summary>
	[Export] private ShortCircuitType _type;
	
	public override void _Ready()
	{
		base._Ready();
		AssertionExceptionCustom.AssertNotNull(this, _shortCircuitExercise);
	}
	
	public override void Perform()
	{
		_shortCircuitExercise.ResetShortCircuitExercise();
		_shortCircuitExercise.SelectRandomOutlet(_type);
	}
}
