using Godot;
using Syvelio.Interaction.Common;

namespace VALLANOR.VALLANOR.Tools.Probes
{
    [GlobalClass]
    public partial class ProbeInteractable : Interactable
    {
    }
}
