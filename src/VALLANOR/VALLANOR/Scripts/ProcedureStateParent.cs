using Godot;

namespace VALLANOR.VALLANOR.Scripts;

/// <summary>
/// The parent class of the procedure state. 
/// </summary>
[GlobalClass]
public partial class ProcedureStateParent : Node
{
}
