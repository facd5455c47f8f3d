/*
 * Holds a single public exported button field, Zs_Button, and no behaviour.
 */
using Godot;
using VALLANOR.VALLANOR.Scripts.Helper;

namespace VALLANOR.VALLANOR.Tools.Installationtester;

public partial class InstallationTesterZLoopScreen : Control
{
    [Export] public Button Zs_Button;
}
