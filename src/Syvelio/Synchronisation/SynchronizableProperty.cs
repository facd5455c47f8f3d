/*
 * Names one member of OwningNode to replicate and sets whether it always replicates.
 */
namespace Syvelio.Synchronisation;

using Godot;

public record struct SynchronizableProperty(string PropertyName, bool ReplicateAlways, Node OwningNode);
