/*
 * Throws AssertionException when a value is null or an array is null or empty, naming the owner
 * and the argument's source text captured by CallerArgumentExpression; for a node in the tree at
 * /root/Main/P passing _socket, the message is its type name followed by " at /root/Main/P:
 * _socket is null."
 */
using System.Runtime.CompilerServices;
using Godot;

namespace Syvelio.Foundation.Debug;

/// <summary>
/// Asserts that throw <see cref="AssertionException"/> naming the owner and what was null or empty.
/// </summary>
public static class AssertionExceptionCustom
{
    public static void AssertNotNull(object owner, object? value, [CallerArgumentExpression(nameof(value))] string? expression = null)
    {
        if (value is null)
            throw new AssertionException($"{Describe(owner)}: {expression} is null.");
    }

    public static void AssertArrayNotNullOrEmpty<T>(object owner, T[]? array, [CallerArgumentExpression(nameof(array))] string? expression = null)
    {
        if (array is null || array.Length == 0)
            throw new AssertionException($"{Describe(owner)}: {expression} is null or empty.");
    }

    /// <summary>
    /// Nodes outside the tree and resources without a ResourcePath fall back to the bare type name,
    /// like any other owner.
    /// </summary>
    private static string Describe(object owner) => owner switch
    {
        Node node when node.IsInsideTree() => $"{node.GetType().Name} at {node.GetPath()}",
        Resource resource when !string.IsNullOrEmpty(resource.ResourcePath) => $"{resource.GetType().Name} ({resource.ResourcePath})",
        _ => owner.GetType().Name
    };
}

/// <summary>
/// The extension form of <see cref="AssertionExceptionCustom"/>: this.AssertNotNull(value).
/// </summary>
public static class AssertionExtensions
{
    /// <summary>
    /// Forwards expression explicitly; otherwise the inner call would record the text "value"
    /// instead of the caller's argument.
    /// </summary>
    public static void AssertNotNull(this object owner, object? value, [CallerArgumentExpression(nameof(value))] string? expression = null)
        => AssertionExceptionCustom.AssertNotNull(owner, value, expression);

    public static void AssertArrayNotNullOrEmpty<T>(this object owner, T[]? array, [CallerArgumentExpression(nameof(array))] string? expression = null)
        => AssertionExceptionCustom.AssertArrayNotNullOrEmpty(owner, array, expression);
}
