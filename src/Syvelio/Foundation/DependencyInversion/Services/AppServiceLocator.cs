using System;

namespace Syvelio.Foundation.DependencyInversion.Services;

/// <summary>
/// The app-wide service registry, filled at start by ServiceLocatorInitializer.
/// </summary>
public static class AppServiceLocator
{
    private static readonly IServiceContainer Container = new ServiceContainer();

    public static void Register<T>(T instance, bool overwriteExisting = false) => Container.Register(instance, overwriteExisting);

    /// <summary>
    /// Throws when nothing is registered for T; guard with <see cref="IsServiceRegistered{T}"/> where a
    /// service may be absent.
    /// </summary>
    public static T Get<T>()
    {
        if (!Container.IsServiceRegistered<T>())
            throw new InvalidOperationException($"No service is registered for {typeof(T).FullName}.");
        return Container.Get<T>()!;
    }

    public static bool IsServiceRegistered<T>() => Container.IsServiceRegistered<T>();
}
