/*
 * Shows one scanner row as a description label beside a status label whose text and tint are set
 * together. On ready it checks that both labels are assigned and passes their Text properties to
 * SynchronizationUtils.CreateSynchronizer. Only Text is listed, so the Modulate tint set by
 * SetLineContent is not among the synchronized properties.
 */
using Godot;
using System.Collections.Generic;
using Syvelio.Foundation.Debug;
using Syvelio.Synchronisation;

namespace VALLANOR.VALLANOR.Tools.MSBox;

[GlobalClass]
public partial class SimplewireScannerLine : PanelContainer, ISynchronizable
{
	[Export] private Label _descriptionLabel = null!;
	[Export] private Label _statusLabel = null!;

	public override void _Ready()
	{
		base._Ready();

		this.AssertNotNull(_descriptionLabel);
		this.AssertNotNull(_statusLabel);

		// This must follow the asserts because GetSynchronizableProperties reads both label fields
		// and hands them over as property owners.
		SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());
	}

	public void SetLineContent(string descriptionText, string statusText, Color statusColor)
	{
		_descriptionLabel.Text = descriptionText;

		_statusLabel.Text = statusText;
		_statusLabel.Modulate = statusColor;
	}

	public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
	{
		yield return new SynchronizableProperty(Label.PropertyName.Text, false, _descriptionLabel);
		yield return new SynchronizableProperty(Label.PropertyName.Text, false, _statusLabel);
	}
}
