/*
 * Shows the device battery percentage on a slider and a label. On Android it reads the level once
 * in _Ready and then on a repeating timer. On any other platform it hides the panel instead.
 */
using Godot;
using Syvelio.Foundation.Debug;

namespace Syvelio.UI.Clipboard.Common;

public partial class BatteryStatus : Node
{
	[Export] private HSlider _batterySlider;
	[Export] private Label _batteryLevel;
	[Export] private Control _batteryPanel;
	[Export] private int _refreshTimeInSeconds = 10;
	private GodotObject _batteryManagerObject;

	public override void _Ready()
	{
		AssertionExceptionCustom.AssertNotNull(this, _batterySlider);
		AssertionExceptionCustom.AssertNotNull(this, _batteryPanel);

		// Non-Android platforms return before the timer is created, so no refresh is ever
		// scheduled there.
		if (OS.GetName() == "Android")
		{
			GetAndroidBatteryInfo(_batterySlider);
		}
		else
		{
			_batteryPanel.Hide();
			return;
		}

		var batteryTimer = new Timer
		{
			WaitTime = _refreshTimeInSeconds,
			Autostart = true,
			OneShot = false
		};

		batteryTimer.Timeout += (() => { GetAndroidBatteryInfo(_batterySlider); });

		AddChild(batteryTimer);
	}

	private void GetAndroidBatteryInfo(HSlider slider)
	{
		AssertionExceptionCustom.AssertNotNull(this, _batteryLevel);
		int batteryLevel;
		// The battery manager service is looked up once through the Android runtime singleton. It
		// is then cached so later timer ticks only query it.
		if (_batteryManagerObject == null)
		{
			var androidRuntime = Engine.GetSingleton("AndroidRuntime");
			var activity = (GodotObject)androidRuntime.Call("getActivity");
			_batteryManagerObject = (GodotObject)activity.Call("getSystemService", "batterymanager");
		}

		batteryLevel = (int)_batteryManagerObject.Call("getIntProperty", 4);

		slider.Value = batteryLevel;
		_batteryLevel.Text = batteryLevel + "%";
	}
}
