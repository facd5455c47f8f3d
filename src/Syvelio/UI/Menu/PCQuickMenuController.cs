/*
 * Holds an editor-assigned wrist menu reference and defines no behaviour.
 */
using System.Diagnostics.CodeAnalysis;
using Godot;
using Syvelio.Foundation.Debug;

namespace Syvelio.UI.Menu;

public partial class PCQuickMenuController : Node
{
    [Export] private UIWristMenu? _wristMenu;
}
