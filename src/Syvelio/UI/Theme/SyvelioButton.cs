/*
 * Button that can drop focus after each press, toggled per instance in the editor.
 */
using Godot;
using Godot.Bridge;

namespace Syvelio.UI.Theme
{
	[GlobalClass]
	public partial class SyvelioButton : Button
	{
		/// <summary>
		/// Defaults to off, so presses keep focus as usual.
		/// </summary>
		[Export] private bool _releaseFocusOnPress = false;
		public override void _Pressed()
		{
			base._Pressed();
			if (_releaseFocusOnPress)
			{
				ReleaseFocus();
			}
		}
	}
}
