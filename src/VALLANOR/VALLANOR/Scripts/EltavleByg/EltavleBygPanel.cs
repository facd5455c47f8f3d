/*
 * Counts the components held in every socket of the assigned mounting plates and shows one label
 * per component type with a nonzero count. Each time the shared static plate-update event fires,
 * the labels are rebuilt from scratch. The panel subscribes in _Ready and unsubscribes in
 * _ExitTree.
 */
using System;
using Godot;
using Syvelio.Foundation.Debug;

namespace VALLANOR.VALLANOR.Scripts.EltavleByg;

[GlobalClass]
public partial class EltavleBygPanel : AspectRatioContainer
{
	[Export] private Control _dataEntriesParent;
	[Export] private PackedScene _dataEntryScene;
	
	[Export] private MontagePlade[] _montagePlader;

	public override void _Ready()
	{
		base._Ready();
		AssertionExceptionCustom.AssertNotNull(this, _dataEntriesParent);
		AssertionExceptionCustom.AssertNotNull(this, _dataEntryScene);
		AssertionExceptionCustom.AssertArrayNotNullOrEmpty(this, _montagePlader);

		RemoveDataEntries();

		// The event is static, so any plate's update triggers a full recount across all plates in
		// _montagePlader.
		MontagePlade.OnMontagePladeUpdated += UpdateUI;
	}
	
	private void RemoveDataEntries()
	{
		var dataEntries = _dataEntriesParent.GetChildren();
		foreach (var dataEntry in dataEntries)
		{
			dataEntry.QueueFree();
		}
	}

	public override void _ExitTree()
	{
		base._ExitTree();
		// The static event holds this handler, and it would keep firing on a freed panel if the
		// handler were not removed here.
		MontagePlade.OnMontagePladeUpdated -= UpdateUI;
	}

	private void UpdateUI()
	{
		int kompTypeA = 0;
		int kompTypeB = 0;
		int kompTypeC = 0;

		// Get the count of each type of komponent.
		foreach (MontagePlade montagePlade in _montagePlader)
		{
			foreach (KomponentSocket komponentSocket in montagePlade.Sockets)
			{
				// Empty sockets, and occupants that are not a Komponent, are skipped.
				if (komponentSocket.ServerSocketedInteractable is Komponent komponent)
				{
					switch (komponent.KomponentType)
					{
						case Komponent.TypesOfKomponent.KomponentA:
							kompTypeA++;
							break;
						case Komponent.TypesOfKomponent.KomponentB:
							kompTypeB++;
							break;
						case Komponent.TypesOfKomponent.KomponentC:
							kompTypeC++;
							break;
						default:
							// An unrecognised type throws before the old entries are removed, so
							// the previous labels stay on screen.
							throw new ArgumentOutOfRangeException();
					}
				}
			}
		}

		// Remove old data entries.
		RemoveDataEntries();
		
		// Add new data entries for each type of komponent.
		if (kompTypeA > 0)
		{
			// For example, two A and one C give "Type A: 2" and "Type C: 1"; type B gets no label.
			AddDataEntry($"Type A: {kompTypeA}");
		}
		if (kompTypeB > 0)
		{
			AddDataEntry($"Type B: {kompTypeB}");
		}
		if (kompTypeC > 0)
		{
			AddDataEntry($"Type C: {kompTypeC}");
		}
	}

	private void AddDataEntry(string message)
	{
		// The entry scene's root must be a Label, or Instantiate<Label> fails.
		Label dataEntry = _dataEntryScene.Instantiate<Label>();
		dataEntry.Text = message;
		_dataEntriesParent.AddChild(dataEntry);
	}
}
