/*
 * Sets the hint manager's main hint text to the exported multiline string. PrintHelpText logs that
 * text after the caller's index.
 */
using Godot;
using Syvelio.Authoring.Actions;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class RequestHelpTextChangeAction : SyvelioAction
{
	[Export(PropertyHint.MultilineText, "")]
	private string _helpText = "";

	public override void Perform()
	{
		HintManager.Singleton.CurrentHintText = _helpText;
	}
	
	public void PrintHelpText(int index)
	{
		GD.Print(index + ": " + _helpText);
	}
}
