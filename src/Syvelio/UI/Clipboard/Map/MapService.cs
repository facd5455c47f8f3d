/*
 * Holds one registered MapProvider at a time and collects the spawn point groups of the
 * MapAreaPlayerIndicators found under its tab content. It answers two queries: which cross-room
 * players are in a given room and area, and which tracked group has a spawn point nearest a 3D
 * position. Register and unregister update the group set before raising MapProviderAdded or
 * MapProviderRemoved. BeforeTeleported only forwards to OnBeforeTeleported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using Syvelio.CrossRoom;
using Syvelio.Utilities;

namespace Syvelio.UI.Clipboard.Map;

public class MapService : IMapService
{
	private readonly ICrossRoomFeaturesService _crossRoomFeaturesService;
	
	private readonly HashSet<StringName> _areaSpawnPointGroups;

	public MapService(ICrossRoomFeaturesService crossRoomFeaturesService)
	{
		this._crossRoomFeaturesService = crossRoomFeaturesService;
		_areaSpawnPointGroups = new HashSet<StringName>();
	}

	public event Action<MapProvider> MapProviderAdded;
	public event Action<MapProvider> MapProviderRemoved;
	public event Action OnBeforeTeleported;

	public MapProvider CurrentMapProvider { get; private set; }

	public IEnumerable<CrossRoomPlayer> GetPlayersInArea(string roomName, StringName areaName)
	{
		// With no current session the null-conditional yields null and ?? substitutes an empty
		// collection, so callers never receive null.
		return _crossRoomFeaturesService.GetCurrentSessionOrNull()?.Players.Where(player => player.RoomName == roomName && player.MapAreaName == areaName)
		       ?? [];
	}

	public void RegisterMapProvider(MapProvider mapProvider)
	{
		// A second registration throws before any state changes.
		if (CurrentMapProvider != null)
		{
			throw new InvalidOperationException(
				$"Tried to register a new map, but one was already registered. Old: {CurrentMapProvider}. New: {mapProvider}");
		}

		CurrentMapProvider = mapProvider;

		foreach (var areaPlayerIndicators in HierarchyUtils.GetChildrenOfType<MapAreaPlayerIndicators>(mapProvider.TabContent, true))
		{
			_areaSpawnPointGroups.Add(areaPlayerIndicators.SpawnPointGroup);
		}

		MapProviderAdded?.Invoke(mapProvider);
	}

	public void UnregisterMapProvider(MapProvider mapProvider)
	{
		// Unregistering any provider other than the current one does nothing.
		if (CurrentMapProvider != mapProvider)
		{
			return;
		}

		CurrentMapProvider = null;

		foreach (var areaPlayerIndicators in HierarchyUtils.GetChildrenOfType<MapAreaPlayerIndicators>(mapProvider.TabContent, true))
		{
			_areaSpawnPointGroups.Remove(areaPlayerIndicators.SpawnPointGroup);
		}

		MapProviderRemoved?.Invoke(mapProvider);
	}

	public StringName GetClosestAreaSpawnPointGroup(SceneTree sceneTree, Vector3 globalPosition)
	{
		var smallestDistance = float.MaxValue;
		StringName closestGroupName = null;

		foreach (var group in _areaSpawnPointGroups)
		{
			foreach (var spawnPointNode in sceneTree.GetNodesInGroup(group))
			{
				if (spawnPointNode is Node3D spawnPoint)
				{
					var spawnPos = spawnPoint.GlobalPosition;
					var distance = globalPosition.DistanceSquaredTo(spawnPos);

					// Squared distance orders the same as distance without a square root. Because
					// the comparison is <=, ties go to the group visited last. Null is returned
					// when no tracked group has a Node3D member.
					if (distance <= smallestDistance)
					{
						smallestDistance = distance;
						closestGroupName = group;
					}
				}
			}
		}

		return closestGroupName;
	}

	public void BeforeTeleported()
	{
		OnBeforeTeleported?.Invoke();
	}
}
