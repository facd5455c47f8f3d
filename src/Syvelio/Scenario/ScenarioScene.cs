/*
 * Scene root for a scenario. At runtime it picks where the local player spawns and records the
 * positions of players who leave, so they can rejoin there. The _breakoutRooms map is not an
 * exported field. It reaches the inspector and the scene file through _Set, _Get and
 * _GetPropertyList, and PeekBreakoutRooms reads it from a PackedScene without instancing it. In
 * _Ready, the spawn point is chosen in priority order: a group from the session mode, then saved
 * rejoin data for this user and platform, then a random exported spawn point. _rejoinPlayerData is
 * written only on the multiplayer authority and is listed as the property for the synchronizer
 * created in _Ready.
 */
using System;
using System.Collections.Generic;
using Godot;
using Godot.Collections;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;
using Syvelio.Foundation.Debug;
using Syvelio.Synchronisation;

namespace Syvelio.Scenario
{
    [Tool]
    public partial class ScenarioScene : Node3D, ISynchronizable
    {
        [ExportCategory("Settings")]
        [Export]
        Node3D[] _spawnPoints;

        [Export]
        bool _ignoreRejoinPlayerData = false;

        /// <summary>
        /// Keyed by user id plus a platform suffix; each value is a two-element array of position
        /// then Euler rotation.
        /// </summary>
        Godot.Collections.Dictionary<string, Vector3[]> _rejoinPlayerData = new();
        Godot.Collections.Dictionary<string, string> _breakoutRooms;

        IPlatformInfo _platformInfo;

        /// <summary>
        /// Returning true tells Godot this property was handled here; false leaves every other
        /// property to the engine's normal handling.
        /// </summary>
        public override bool _Set(StringName property, Variant value)
        {
            if (property == PropertyName._breakoutRooms) {
                _breakoutRooms = value.AsGodotDictionary<string, string>();
                return true;
            }

            return false;
        }

        public override Variant _Get(StringName property)
        {
            // While _breakoutRooms is null, a default (Nil) Variant is returned, the same as for
            // properties not handled here.
            if (property == PropertyName._breakoutRooms && _breakoutRooms != null)
                return _breakoutRooms;

            return default;
        }

        public override Array<Dictionary> _GetPropertyList()
        {
            return new Array<Dictionary> {
                new() {
                    { "name", PropertyName._breakoutRooms },
                    { "type", (int)Variant.Type.Dictionary },
                    { "hint", (int)PropertyHint.DictionaryType },
                    { "hint_string", $"{(int)Variant.Type.String}/{(int)PropertyHint.None}:;{(int)Variant.Type.String}/{(int)PropertyHint.File}:*.tscn" },
                    { "usage", (int)PropertyUsageFlags.Default }
                }
            };
        }

        /// <summary>
        /// Scans the stored properties of node index 0, the scene root, in the packed SceneState,
        /// and returns null if the root has no stored _breakoutRooms value.
        /// </summary>
        public static Godot.Collections.Dictionary<string, string> PeekBreakoutRooms(PackedScene scenarioScene)
        {
            SceneState state = scenarioScene.GetState();

            for (int i = 0; i < state.GetNodePropertyCount(0); i++)
            {
                if (state.GetNodePropertyName(0, i) == PropertyName._breakoutRooms)
                    return state.GetNodePropertyValue(0, i).AsGodotDictionary<string, string>();
            }

            return null;
        }

        public override void _EnterTree()
        {
            // As a tool script this also runs in the editor, where no services or players exist,
            // so runtime setup is skipped.
            if (Engine.IsEditorHint())
                return;

            _platformInfo = AppServiceLocator.Get<IPlatformInfo>();

            // TopLevel makes this node's transform ignore its parent's transform.
            TopLevel = true;
        }

        public override void _Ready()
        {
            if (Engine.IsEditorHint())
                return;

            // Enforces the precondition that the default spawn choice depends on, a non-empty
            // _spawnPoints.
            if (_spawnPoints is not { Length: > 0 })
                throw new AssertionException($"{nameof(ScenarioScene)}: {nameof(_spawnPoints)} must have at least 1 element.");

            SynchronizationUtils.CreateSynchronizer(this, GetSynchronizableProperties());

            // Only the authority subscribes, so only its copy of the rejoin data is written.
            if (IsMultiplayerAuthority())
                AppServiceLocator.Get<IAppEventService>().OnPlayerLeftSendRejoinData += SaveRejoinSpawnPoint;

            if (_platformInfo.HasLocalPlayer)
            {
                bool spawnPointExists = false;

                if (AppServiceLocator.Get<ILocalPlayerInfoService>().GetSessionMode() is SessionModeWithCrossRoomFeatures sessionMode
                    && sessionMode.DesiredSpawnPointGroup is { } desiredSpawnPointGroup)
                    SetSpawnPointToDesiredGroup(desiredSpawnPointGroup, ref spawnPointExists);

                if (!spawnPointExists
                    && AppServiceLocator.Get<ILocalPlayerInfoService>().TryGetId(out string userId))
                {
                    bool isXrDevice = AppServiceLocator.Get<IPlatformInfo>().IsXrDevice;

                    // For example, user "abc" on an XR device looks up the key "abcVR".
                    if (!_ignoreRejoinPlayerData
                        && _rejoinPlayerData.TryGetValue(GetUniqueUserPlatformKey(userId, isXrDevice), out Vector3[] lastKnownSpawnPoint))
                    {
                        // Index 0 is the position and index 1 the rotation, matching the array
                        // built in SaveRejoinSpawnPoint.
                        Vector3 savedPlayerPosition = lastKnownSpawnPoint[0];
                        Vector3 savedPlayerRotation = lastKnownSpawnPoint[1];

                        SetRejoinSpawnPointFromSavedPlayerOrigin(savedPlayerPosition, savedPlayerRotation);
                        spawnPointExists = true;
                    }
                }

                if (!spawnPointExists)
                    SetSpawnPointDefault();
            }

            // Raised in every runtime instance, including when no local player exists.
            AppServiceLocator.Get<IAppEventService>().ScenarioLoaded();
        }

        void SetSpawnPointToDesiredGroup(StringName desiredSpawnPointGroup, ref bool spawnPointExists)
        {
            // The group lookup covers the whole scene tree, not only nodes under this scenario.
            Godot.Collections.Array<Node> spawnPointsWithRightGroup = GetTree().GetNodesInGroup(desiredSpawnPointGroup);

            if (spawnPointsWithRightGroup.Count > 0)
            {
                RandomNumberGenerator rng = new RandomNumberGenerator();
                // RandiRange includes both bounds, so with 3 nodes it picks index 0, 1 or 2. If
                // the picked node is not a Node3D, nothing is set and the caller falls back to the
                // next spawn choice.
                Node3D spawnPointPicked = spawnPointsWithRightGroup[rng.RandiRange(0, spawnPointsWithRightGroup.Count - 1)] as Node3D;

                if (spawnPointPicked != null)
                {
                    AppServiceLocator.Get<ILocalPlayerInfoService>().SetSpawnPoint(spawnPointPicked);
                    spawnPointExists = true;
                }
            }
        }

        public override void _ExitTree()
        {
            if (Engine.IsEditorHint())
                return;

            // Clears the spawn point so the service no longer refers to a node of this scene once
            // it leaves the tree.
            AppServiceLocator.Get<ILocalPlayerInfoService>().SetSpawnPoint(null);

            AppServiceLocator.Get<IAppEventService>().OnPlayerLeftSendRejoinData -= SaveRejoinSpawnPoint;
        }

        void SaveRejoinSpawnPoint(string userId, Vector3 savedPlayerPosition, Vector3 savedPlayerRotation, bool isXrDevice)
        {
            // Non-XR positions are lowered by 1.6 units and XR positions are kept unchanged; for
            // example, a PC player at (0, 1.6, 0) is stored as (0, 0, 0).
            Vector3 playerOriginOffset = isXrDevice
                ? default
                : Vector3.Down * 1.6f;

            // Overwrites any earlier entry for the same user and platform, so only the latest
            // departure is kept.
            _rejoinPlayerData[GetUniqueUserPlatformKey(userId, isXrDevice)] = new[] { savedPlayerPosition + playerOriginOffset, savedPlayerRotation };
        }

        void SetRejoinSpawnPointFromSavedPlayerOrigin(Vector3 savedPlayerPosition, Vector3 savedPlayerRotation)
        {
            // A new marker node takes the saved transform, with the rotation read as Euler angles
            // in radians, relative to this scene once it is added as a child.
            Node3D rejoinSpawn = new()
            {
                Transform = new Transform3D(Basis.FromEuler(savedPlayerRotation), savedPlayerPosition)
            };

            AddChild(rejoinSpawn);

            AppServiceLocator.Get<ILocalPlayerInfoService>().SetSpawnPoint(rejoinSpawn);
        }

        void SetSpawnPointDefault()
        {
            if (_spawnPoints.Length == 0)
                return;

            RandomNumberGenerator rng = new RandomNumberGenerator();
            Node3D spawnPointPicked = _spawnPoints[rng.RandiRange(0, _spawnPoints.Length - 1)];

            AppServiceLocator.Get<ILocalPlayerInfoService>().SetSpawnPoint(spawnPointPicked);
        }

        static string GetUniqueUserPlatformKey(string userId, bool isXrDevice)
        {
            // The suffix keeps separate rejoin entries for the same user on XR and on PC.
            string platformIdentifier = isXrDevice ? "VR" : "PC";
            
            return userId + platformIdentifier;
        }

        public IEnumerable<SynchronizableProperty> GetSynchronizableProperties()
        {
            // Only the rejoin data is listed for synchronization.
            yield return new SynchronizableProperty(PropertyName._rejoinPlayerData, false, this);
        }
    }
}
