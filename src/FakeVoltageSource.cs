/*
 * Simulated source that pushes equal and opposite voltages onto its two pins each evaluation.
 */
using Godot;

[GlobalClass]
public partial class FakeVoltageSource : VoltageSource
{
	public override void Evaluate(double delta)
	{
		// DC splits the voltage across the pins: 10 V gives +5 V and −5 V.
		float PositivePinVoltage = (Voltage / 2);
		if (!InstantVoltage && Frequency > 0)
		{
			// AC uses engine uptime in seconds; at 50 Hz, after 0.005 s the angle is π/2 plus
			// `Phase`.
			PositivePinVoltage = (float)Mathf.Sin(2f * Mathf.Pi * Frequency * (Time.GetTicksUsec() / 1e6) + Phase) * (Voltage);
		}

		PositivePin?.SetVoltage(PositivePinVoltage, Frequency, Phase, DisplayDcAcAsOpposite);
		NegativePin?.SetVoltage(-PositivePinVoltage, Frequency, Phase, DisplayDcAcAsOpposite);
	}
}
