/*
 * Button carrying a string value that defaults to its Text when left empty, and can be read or set
 * from code.
 */
using Godot;

namespace Syvelio.UI.Theme.Custom.Dropdown;


public partial class SyvelioDropdownItem : Godot.Button
{
    [Export] private string _value = "";

	public override void _Ready()
	{
		if (string.IsNullOrEmpty(_value))
			_value = Text;
	}

    public void SetValue(string newValue)
	{
		_value = newValue;
	}

	public string GetValue()
	{
		return _value;
	}
}
