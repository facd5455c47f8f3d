/*
 * Marks a field or property for replication by CreateSynchronizer; when ReplicateAlways is false,
 * the OnChange mode is used.
 */
using System;

namespace Syvelio.Synchronisation;


[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public sealed class SynchronizeAttribute : Attribute
{
    public bool ReplicateAlways { get; }

    public SynchronizeAttribute(bool replicateAlways = false)
    {
        ReplicateAlways = replicateAlways;
    }
}
