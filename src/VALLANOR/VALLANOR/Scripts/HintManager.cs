using Godot;
using Syvelio.Synchronisation;

namespace VALLANOR.VALLANOR.Scripts;

/// <summary>
/// Holds the hint the help-text actions set and sends hint plus appended text to the help tab.
/// </summary>
[GlobalClass]
public partial class HintManager : Node, ISynchronizable
{
	/// <summary>
	/// The instance of the HintManager node.
	/// </summary>
	public static HintManager Singleton;

	private string _currentHintText = "";
	/// <summary>
	/// Set on the server by the actions; the synchronizer sets it on the clients, which then show it
	/// too.
	/// </summary>
	[Synchronize(false)]
	public string CurrentHintText {
		get {
			return _currentHintText;
		}
		set {
			_currentHintText = value;
			DistributeHintText();
		}
	}

	private string _currentAppendText = "";
	[Synchronize(false)]
	public string CurrentAppendText {
		get {
			return _currentAppendText;
		}
		set {
			_currentAppendText = value;
			DistributeHintText();
		}
	}

	public override void _EnterTree()
	{
		base._EnterTree();

		Singleton = this;
	}

	public override void _Ready()
	{
		base._Ready();

		SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());
		HelpTabContentContainer.RequestHelpTextDistribution += DistributeHintText;
	}

	public override void _ExitTree()
	{
		base._ExitTree();

		HelpTabContentContainer.RequestHelpTextDistribution -= DistributeHintText;
	}

	private void DistributeHintText()
	{
		HelpTabContentContainer.RequestHintTextChange?.Invoke(_currentHintText + _currentAppendText);
	}

	public System.Collections.Generic.IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
	{
		yield break;
	}
}
