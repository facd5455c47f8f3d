/*
 * Captures and restores snapshots of a node subtree. Each snapshot is keyed by an ID and maps
 * every descendant's absolute path to its position, rotation and visibility, plus any values an
 * ISaveable child returns. _Ready records initialState on the authority and swaps in snapshots
 * held by the exported resource. SaveNodes records a new snapshot, SaveDataToResource writes them
 * to disk, and ResetToID applies one back.
 */
using Godot;
using Godot.Collections;
using Syvelio.Foundation.Observability;
using System.Collections.Concurrent;
using static Godot.Image;

namespace Syvelio.SaveManager;

[GlobalClass]
public partial class SaveManager : Node3D
{
    [Export] private SavedStatesResource _savedStatesResource;
    [Export] private Node3D _alterativeRootNode;
    private Godot.Collections.Dictionary _initialState = new();
    private Godot.Collections.Dictionary<StringName, Godot.Collections.Dictionary> _savedStates = new();


    public override void _Ready()
    {
        base._Ready();
        // Non-authority peers skip both capture and loading, so their _savedStates stays empty.
        if (!IsMultiplayerAuthority()) return; //Handled Locally No Reason to Sync On Creation, just So Later Loading Doesn't Break

        // The entry must exist first because SaveChildren adds into it; this capture walks this
        // node's subtree even when an alternative root is set.
        _savedStates["initialState"] = new Godot.Collections.Dictionary();
        SaveChildren("initialState", this);

        var loadedData = LoadDataFromResource();
        if (loadedData.Count > 0)
        {
            // A non-empty load replaces the whole dictionary, including the initialState just
            // captured.
            _savedStates = loadedData;

            // Keep the resource synced so future saves start from loaded data
            if (_savedStatesResource != null)
                _savedStatesResource.States = loadedData;

            Log.Write("Loaded Saved States", LogLevel.Info);
        }
        else
        {
            Log.Write("No Saved States", LogLevel.Error);
        }

    }
    public void SaveDataToResource()
    {
        if (_savedStatesResource == null)
            _savedStatesResource = new SavedStatesResource();

        // Always store the *current* runtime dictionary
        _savedStatesResource.States = _savedStates;

        Error saveError = ResourceSaver.Save(_savedStatesResource, "res://SavedData.tres");
        if (saveError != Error.Ok)
        {
            Log.Write($"Could not save states: {saveError}", LogLevel.Error);
            return;
        }
        Log.Write("Saved Save States", LogLevel.Info);
    }

    public Godot.Collections.Dictionary<StringName, Godot.Collections.Dictionary> LoadDataFromResource()
    {
        // An absent or empty resource yields a fresh empty dictionary, which _Ready treats as
        // nothing saved.
        if (_savedStatesResource?.States is { Count: > 0 })
            return _savedStatesResource.States; // Already a Dictionary

        return new Godot.Collections.Dictionary<StringName, Godot.Collections.Dictionary>();
    }




    /// <summary>
    /// Walks depth-first, recording each descendant but not root itself. Add throws on a path
    /// already in the state, or when an ISaveable returns a key already set from the transform.
    /// </summary>
    public void SaveChildren(StringName stateId, Node root)
    {
        foreach (Node child in root.GetChildren(true))
        {

            var values = new Godot.Collections.Dictionary();

            NodePath nodePath = child.GetPath();

            if (child is Node3D node3d)
            {
                values.Add(Node3D.PropertyName.Position, node3d.Position);
                values.Add(Node3D.PropertyName.Rotation, node3d.Rotation);
                values.Add(Node3D.PropertyName.Visible, node3d.Visible);
            }


            if (child is ISaveable saveableNode)
            {
                var saveValue = saveableNode.Save();
                foreach (var setting in saveValue)
                {
                    values.Add(setting.PropertyName, setting.Value);
                }

            }

            _savedStates[stateId].Add(nodePath, values);

            if (child.GetChildCount() > 0)
                SaveChildren(stateId, child);
        }
    }
    
    private static void TrySetKey(Node node, Godot.Collections.Dictionary<string, Variant> properties, StringName stringName)
    {
        if (properties.TryGetValue(stringName, out var position))
            node.Set(stringName, position);
    }
    public void SaveNodes(StringName saveID)
    {
        // Replacing the entry rather than reusing it keeps Add from hitting paths left over when
        // an ID is saved again.
        if (_savedStates.ContainsKey(saveID))
        {
            _savedStates[saveID] = new Godot.Collections.Dictionary();
        }
        else
        {
            _savedStates.Add(saveID, new Godot.Collections.Dictionary());
        }
        if (_alterativeRootNode == null)
        {
            SaveChildren(saveID, this);
        }
        else
        {
            SaveChildren(saveID, _alterativeRootNode);
        }
    }
    public void ResetToID(StringName ID)
    {

        foreach (var kv in _savedStates[ID])
        {
            var (path, properties) = kv;

            // Stored paths are absolute, so GetNode resolves them from this node whichever root
            // was walked.
            Node node = GetNode(path.AsNodePath());

            // Keys become plain strings so TrySetKey and ISaveable.Load read one key type; keys
            // that are absent, as on non-3D nodes, leave the property untouched.
            var dict = new Godot.Collections.Dictionary<string, Variant>(properties.AsGodotDictionary());

            TrySetKey(node, dict, Node3D.PropertyName.Position);
            TrySetKey(node, dict, Node3D.PropertyName.Rotation);
            TrySetKey(node, dict, Node3D.PropertyName.Visible);

            // Runs after the transform is restored, so a saveable node can adjust or override
            // those values.
            if (node is ISaveable saveableNode)
            {
                saveableNode.Load(dict);
            }
        }
    }
    public void ResetToStart()
    {
        ResetToID("initialState");
    }
}
