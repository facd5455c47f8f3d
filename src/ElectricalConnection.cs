/*
 * Links two pins by node path: ResolvePins looks both up under a given root, and IsValid also
 * requires them to be distinct pins.
 */
using Godot;

[GlobalClass]
public partial class ElectricalConnection:Resource
{
	[Export]
	public NodePath Pin1Path { get; set; }
	
	[Export]
	public NodePath Pin2Path { get; set; }

	public ElectricalPin Pin1 { get; private set;}
	public ElectricalPin Pin2 { get; private set;}

	public bool ResolvePins(Node root)
	{
		// A null path leaves any previously resolved pin in place.
		if (Pin1Path != null)
			Pin1 = root.GetNodeOrNull<ElectricalPin>(Pin1Path);
		if (Pin2Path != null)
			Pin2 = root.GetNodeOrNull<ElectricalPin>(Pin2Path);

		return Pin1 != null && Pin2 != null;
	}

	public bool IsValid => Pin1 != null && Pin2 != null && Pin1 != Pin2;
}
