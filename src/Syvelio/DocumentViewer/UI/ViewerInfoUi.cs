/*
 * Status panel for the document viewer. SetRetry shows the retry button with a fixed
 * download-failure message, while UpdateInfoUI hides the button and shows any given text. Each
 * step first checks IsInstanceValid, so freed nodes are skipped.
 */
using Godot;
using System;
using Syvelio.Foundation.Debug;

namespace Syvelio.DocumentViewer.UI;

public partial class ViewerInfoUi : Control
{
	[Export] private Label _textLabel;
	[Export] private Button _retryButton;
	private Action _retryAction;
	
	public override void _Ready()
	{
		AssertionExceptionCustom.AssertNotNull(this, _textLabel);
		AssertionExceptionCustom.AssertNotNull(this, _retryButton);
	}

	public void SetRetry(Action action)
	{
		if (IsInstanceValid(_retryButton))
		{
			// Each call replaces the handler added by the previous call, so one press runs only the
			// latest action.
			if (_retryAction != null)
			{
				_retryButton.ButtonDown -= _retryAction;
			}
			_retryAction = action;
			_retryButton.ButtonDown += action;
			_retryButton.Show();
		}

		if (IsInstanceValid(_textLabel))
		{
			_textLabel.Text = "Download files failed.";
		}
	}

	public void UpdateInfoUI(string text)
	{
		if (IsInstanceValid(_retryButton))
		{
			// Any retry handler stays subscribed while the button is hidden.
			_retryButton.Hide();
		}

		if (IsInstanceValid(_textLabel))
		{
			_textLabel.Text = text;
		}
	}
}
