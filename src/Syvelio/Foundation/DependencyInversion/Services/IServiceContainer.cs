/*
 * Type-keyed service registry; Get returns a nullable T, and the overwriteExisting flag of
 * Register defaults to false.
 */
namespace Syvelio.Foundation.DependencyInversion.Services;

public interface IServiceContainer {
    void Register<T>(T instance, bool overwriteExisting = false);
    T? Get<T>();
    bool IsServiceRegistered<T>();
}
