/*
 * When performed, this replaces the hint manager's append text with the exported string. The
 * default empty string clears it.
 */
using Godot;
using Syvelio.Authoring.Actions;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class RequestHelpTextAppendChangeAction : SyvelioAction
{
	[Export]
	private string _appendText = "";

	public override void Perform()
	{
		HintManager.Singleton.CurrentAppendText = _appendText;
	}
}
