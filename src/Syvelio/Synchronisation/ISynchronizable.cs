/*
 * Declares a single method that returns an object's synchronizable properties as a sequence.
 */
using System.Collections.Generic;

namespace Syvelio.Synchronisation;

public interface ISynchronizable
{
    IEnumerable<SynchronizableProperty> GetSynchronizableProperties();
}
