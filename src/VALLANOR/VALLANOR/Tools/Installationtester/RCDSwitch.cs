/*
 * Acts as a switch that flips on or off each time OnStart fires, and reports its condition as met
 * only after it has stayed on for more than one second.
 */
using Godot;
using Syvelio.Interaction.Common;
using Syvelio.Synchronisation;

namespace VALLANOR.VALLANOR.Tools.Installationtester;

[GlobalClass]
public partial class RCDSwitch : Interactable, IExternalDeviceCondition
{
 
	private bool _isOn = false;

	[Synchronize(false)]
	public bool IsOn
	{
		get => _isOn;
		set
		{
			// Only an off-to-on change restarts the timer.
			if (_isOn != value && value)
			{
				_timeOfLastTurnOn = Time.GetTicksMsec();
			}
			_isOn = value;
		}
	}

	[Synchronize(false)]
	public bool _isActive = false;

	private ulong _timeOfLastTurnOn = 0;

	private const ulong WaitTimeBeforeConditionAccepted = 1000u;
	public override void _Ready()
	{
		base._Ready();

		OnStart += () => {
			IsOn = !IsOn;
		};
	}

	public bool ConditionResult()
	{
		ulong timeSinceActivation = Time.GetTicksMsec() - _timeOfLastTurnOn;
		// For example, if the switch was turned on at 5000 ms, this returns false at 5800 ms and
		// true at 6001 ms.
		return IsOn && timeSinceActivation > WaitTimeBeforeConditionAccepted;
	}

	public bool IsActive()
	{
		return _isActive;
	}

	public void SetActive(bool isActive)
	{
		_isActive = isActive;
	}
}
