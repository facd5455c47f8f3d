/*
 * Finds every Counter under the scene root once at ready time and, when performed, sets each one's
 * CurrentCount back to zero.
 */
using Godot;
using Syvelio.Authoring.Actions;
using Syvelio.Foundation.Debug;
using Syvelio.Utilities;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class ResetAllCountersAction : SyvelioAction
{
	private Counter[] _allCounters;
	
	public override void _Ready()
	{
		base._Ready();
		// The list is cached here, so counters added to the tree after ready are not reset.
		_allCounters = HierarchyUtils.GetChildrenOfType<Counter>(GetTree().Root, true);
		
		AssertionExceptionCustom.AssertNotNull(this, _allCounters);
	}
	
	public override void Perform()
	{
		foreach (var counter in _allCounters)
		{
			counter.CurrentCount = 0;
		}
		
	}
}
