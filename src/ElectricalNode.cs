using Godot;

[GlobalClass]
public abstract partial class ElectricalNode : Node
{
}
