/*
 * When performed, this joins with commas the texts whose paired socket conditions are still
 * enabled. It writes the result to the hint manager's append text. Conditions and texts are paired
 * by index.
 */
using Godot;
using Godot.Collections;
using Syvelio.Authoring.Actions;
using Syvelio.Foundation.Debug;
using VALLANOR.VALLANOR.Tools.Probes;

namespace VALLANOR.VALLANOR.Scripts.Authoring.Actions;

[GlobalClass]
public partial class RequestHelpTextAppendChangeDependingOnSocketsRemainingAction : SyvelioAction
{
	[Export]
	private ProbeSocketCondition[] _probeSocketConditions;
	[Export]
	private int _lineBreaks = 2;
	[Export]
	private string _beforeText = "";
	[Export]
	private string _afterText = "";
	[Export]
	private string[] _appendTexts;

	public override void _Ready()
	{
		base._Ready();
		
		AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _probeSocketConditions);
		AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _appendTexts);
		// Equal lengths keep the index i in Perform within range for _appendTexts.
		if (_appendTexts.Length != _probeSocketConditions.Length)
		{
			throw new AssertionException("Arrays must have the exact same length.");
		}
	}
	
	public override void Perform()
	{
		string text = "";
		
		for (int i = 0; i < _probeSocketConditions.Length; i++)
		{
			// A condition that is already disabled drops its paired text.
			if (_probeSocketConditions[i].Disabled != false)
			{
				continue;
			}
			if (text != "")
			{
				text += ",";
			}
			text += _appendTexts[i];
		}

		// Example: texts A, B and C with only B disabled give "A,C". With _lineBreaks set to 2,
		// the result is two newlines, then _beforeText, then "A,C", then _afterText. If every
		// condition is disabled, the append text is cleared to empty, with no wrapper added.
		if (text != "")
		{
			string textBreaks = "";
			for (int i = 0; i < _lineBreaks; i++)
			{
				textBreaks += "\n";
			}
			text = textBreaks + _beforeText + text + _afterText;
		}
		
		HintManager.Singleton.CurrentAppendText = text;
	}
}
