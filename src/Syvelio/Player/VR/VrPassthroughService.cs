/*
 * Keeps a shared passthrough on/off flag and raises PassthroughEnabledChanged with the new value
 * only when a set actually changes it.
 */
namespace Syvelio.Player.VR;

public class VrPassthroughService : IVrPassthroughService
{
	private bool _isPassthroughEnabled;
	public bool IsPassthroughEnabled
	{
		get => _isPassthroughEnabled;
		set
		{
			if (_isPassthroughEnabled != value)
			{
				_isPassthroughEnabled = value;
				PassthroughEnabledChanged?.Invoke(value);
			}
		}
	}

	public event System.Action<bool>? PassthroughEnabledChanged;
}
