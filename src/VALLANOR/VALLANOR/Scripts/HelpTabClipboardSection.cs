using Godot;
using Syvelio.UI.Clipboard.Common;

namespace VALLANOR.VALLANOR.Scripts;

[GlobalClass]
public partial class HelpTabClipboardSection : ClipboardSection2D
{
}
