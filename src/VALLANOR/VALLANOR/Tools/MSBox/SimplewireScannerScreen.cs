/*
 * Drives a scanner display made of one title row and a fixed array of signal rows. Each output
 * gets its own row the first time it is reported, and later reports for it rewrite that row in
 * place. Status values map to fixed text and colours, and unknown values throw. ResetText blanks
 * every row and forgets all assignments.
 */
using System;
using System.Collections.Generic;
using Godot;
using Syvelio.Foundation.Debug;
using Syvelio.Foundation.Observability;

namespace VALLANOR.VALLANOR.Tools.MSBox;

[GlobalClass]
public partial class SimplewireScannerScreen : Control
{
	[Export] private SimplewireScannerLine _title = null!;
	[Export] private SimplewireScannerLine[] _lines = null!;

	/// <summary>
	/// Slot i on the screen shows the output _lineMap[i]. Entries are added one at a time, and
	/// ResetText clears this list.
	/// </summary>
	private readonly List<int> _lineMap = new();

	public override void _Ready()
	{
		base._Ready();

		this.AssertNotNull(_title);
		this.AssertArrayNotNullOrEmpty(_lines);
	}

	public void ResetText()
	{
		// new Color() is all zeros, so cleared rows get a fully transparent tint.
		_title.SetLineContent("", "", new Color());
		_lineMap.Clear();

		foreach (SimplewireScannerLine line in _lines)
		{
			line.SetLineContent("", "", new Color());
		}
	}

	public void UpdateTitle(int outIndex, SimplewireScannerStatus status)
	{
		_title.SetLineContent($"Out {outIndex}", GetStatusText(status), GetStatusColor(status));
	}

	/// <summary>
	/// Rows are assigned in first-seen order, so an output keeps its row until ResetText. For
	/// example, with three rows and outputs 5 and 2 already shown, UpdateSignal(7, Far) fills row 2
	/// with "2: Out 7" and "FAR" in yellow, and a fourth distinct output is logged and dropped.
	/// </summary>
	public void UpdateSignal(int outIndex, SimplewireScannerStatus status)
	{
		bool needNewLine = true;
		for (int i = 0; i < _lineMap.Count; i++)
		{
			if (_lineMap[i] == outIndex)
			{
				needNewLine = false;
				_lines[i].SetLineContent($"{i}: Out {outIndex}", GetStatusText(status), GetStatusColor(status));
				break;
			}
		}

		if (!needNewLine)
		{
			return;
		}

		// The map may never grow past the row count; otherwise _lines[newIndex] below would go out
		// of range.
		if (_lines.Length < _lineMap.Count + 1)
		{
			Log.Write("Trying to add to many lines to the device screen!", LogLevel.Error);
			return;
		}

		_lineMap.Add(outIndex);

		int newIndex = _lineMap.Count - 1;
		_lines[newIndex].SetLineContent($"{newIndex}: Out {outIndex}", GetStatusText(status), GetStatusColor(status));
	}

	/// <summary>
	/// Any value outside the four known statuses throws rather than showing a blank row.
	/// </summary>
	private static string GetStatusText(SimplewireScannerStatus status)
	{
		return status switch
		{
			SimplewireScannerStatus.None => "",
			SimplewireScannerStatus.Lost => "LOST",
			SimplewireScannerStatus.Far => "FAR",
			SimplewireScannerStatus.Near => "NEAR",
			_ => throw new ArgumentOutOfRangeException(nameof(status), status, null)
		};
	}

	private static Color GetStatusColor(SimplewireScannerStatus status)
	{
		return status switch
		{
			SimplewireScannerStatus.None => new Color(),
			SimplewireScannerStatus.Lost => Colors.Red,
			SimplewireScannerStatus.Far => Colors.Yellow,
			SimplewireScannerStatus.Near => Colors.Green,
			_ => throw new ArgumentOutOfRangeException(nameof(status), status, null)
		};
	}
}
