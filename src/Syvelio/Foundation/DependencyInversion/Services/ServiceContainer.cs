/*
 * Stores one instance per type argument in a dictionary guarded by a lock, so registration and
 * lookup can come from several threads.
 */
using System;
using System.Collections.Generic;

namespace Syvelio.Foundation.DependencyInversion.Services;

/// <summary>
/// The app's <see cref="IServiceContainer"/>: one instance per registered type.
/// </summary>
public class ServiceContainer : IServiceContainer
{
    private readonly Dictionary<Type, object?> _services = new();

    public void Register<T>(T instance, bool overwriteExisting = false)
    {
        lock (_services)
        {
            // Without overwriteExisting, a second Register for the same T is ignored and the first
            // instance stays.
            if (overwriteExisting || !_services.ContainsKey(typeof(T)))
                _services[typeof(T)] = instance;
        }
    }

    public T? Get<T>()
    {
        // An unregistered type yields default, as does a type registered with null; only
        // IsServiceRegistered tells them apart.
        lock (_services)
            return _services.TryGetValue(typeof(T), out var service) ? (T?)service : default;
    }

    public bool IsServiceRegistered<T>()
    {
        lock (_services)
            return _services.ContainsKey(typeof(T));
    }
}
