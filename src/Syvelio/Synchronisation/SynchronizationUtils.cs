/*
 * Builds MultiplayerSynchronizer children for Godot nodes from members marked with
 * SynchronizeAttribute, optionally adding an explicit list. Reflection yields
 * SynchronizableProperty values, and SynchronizeProperty turns each one into a replication-config
 * entry with a path relative to the synchronizing node. CreateSynchronizer then puts that config
 * on a new synchronizer, which takes the node's authority and is added as the node's child.
 */
namespace Syvelio.Synchronisation;

using Foundation.Observability;
using Godot;
using System.Collections.Generic;
using System.Reflection;

public static class SynchronizationUtils
{
    /// <summary>
    /// Non-public members are included, so private fields and properties can be marked too.
    /// </summary>
    private const BindingFlags bindingFlags = BindingFlags.Instance 
        | BindingFlags.Public 
        | BindingFlags.NonPublic;

    public static SceneReplicationConfig SynchronizeProperty(this SceneReplicationConfig config,
        Node self,
        SynchronizableProperty property)
    {
        // The path is relative to self. For a member of self itself, GetPathTo yields ".", which
        // gives a path such as ".:_health".
        var nodePath = new NodePath($"{self.GetPathTo(property.OwningNode)}:{property.PropertyName}");

        // A duplicate entry is logged and skipped, and the existing entry keeps its replication
        // mode.
        if (config.HasProperty(nodePath))
        {
            Log.Write($"Node {property.OwningNode.Name} tried to add a duplicate property {property.PropertyName}",
                LogLevel.Warning);
            return config;
        }

        config.AddProperty(nodePath);
        config.PropertySetReplicationMode(nodePath, property.ReplicateAlways ? SceneReplicationConfig.ReplicationMode.Always : SceneReplicationConfig.ReplicationMode.OnChange);

        return config;
    }

    public static MultiplayerSynchronizer CreateSynchronizer<T>(this T self) where T : Node
    {
        var synchronizer = new MultiplayerSynchronizer();

        synchronizer.SetName($"{self.Name}Synchronizer");
        // Passing true applies the authority recursively, to the synchronizer and to any children
        // it has.
        synchronizer.SetMultiplayerAuthority(self.GetMultiplayerAuthority(), true);

        SceneReplicationConfig replicationConfig = new();

        foreach (var property in self.GetSynchronizablePropertiesFromAttributes())
        {
            replicationConfig.SynchronizeProperty(self, property);
        }

        synchronizer.SetReplicationConfig(replicationConfig);

        self.AddChild(synchronizer, true, Node.InternalMode.Disabled);

        return synchronizer;
    }

    public static MultiplayerSynchronizer CreateSynchronizer<T>(this T self, IEnumerable<SynchronizableProperty> properties) where T : Node
    {
        var synchronizer = new MultiplayerSynchronizer();

        synchronizer.SetName($"{self.Name}Synchronizer");
        synchronizer.SetMultiplayerAuthority(self.GetMultiplayerAuthority(), true);

        SceneReplicationConfig replicationConfig = new();

        foreach (var property in properties)
        {
            replicationConfig.SynchronizeProperty(self, property);
        }

        // Attribute members are added after the explicit list. When both name the same member, the
        // explicit entry's replication mode is kept and a warning is logged.
        foreach (var property in self.GetSynchronizablePropertiesFromAttributes())
        {
            replicationConfig.SynchronizeProperty(self, property);
        }

        synchronizer.SetReplicationConfig(replicationConfig);

        self.AddChild(synchronizer, true, Node.InternalMode.Disabled);

        return synchronizer;
    }

    /// <summary>
    /// Lazily yields properties first, then fields. ReplicateAlways is copied from each attribute,
    /// and self is the owning node of every result.
    /// </summary>
    public static IEnumerable<SynchronizableProperty> GetSynchronizablePropertiesFromAttributes<T>(this T self) where T : Node
    {
        foreach (var prop in self.GetType().GetProperties(bindingFlags))
        {
            var attr = prop.GetCustomAttribute<SynchronizeAttribute>(inherit: true);
            if (attr != null)
            {
                yield return new SynchronizableProperty(prop.Name, attr.ReplicateAlways, self);
            }
        }

        foreach (var field in self.GetType().GetFields(bindingFlags))
        {
            var attr = field.GetCustomAttribute<SynchronizeAttribute>(inherit: true);
            if (attr != null)
            {
                yield return new SynchronizableProperty(field.Name, attr.ReplicateAlways, self);
            }
        }
    }
}
