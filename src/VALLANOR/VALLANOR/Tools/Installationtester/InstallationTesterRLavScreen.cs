/*
 * Godot Control screen exposing one editor-assigned button and no behaviour of its own.
 */
using Godot;

namespace VALLANOR.VALLANOR.Tools.Installationtester;

public partial class InstallationTesterRLavScreen : Control
{
    [Export] public Button R200_Button;
}
