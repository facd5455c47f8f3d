/*
 * Line2D node tagged with the Outlet value it represents.
 */
namespace VALLANOR.VALLANOR.Tools.MSBox;

using global::VALLANOR.VALLANOR.Scripts.Helper;
using Godot;

[GlobalClass]
public partial class InstallationMapPart : Line2D {
    [Export] public Outlet MapPartType;
}
