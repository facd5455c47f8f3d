using System;

namespace Syvelio.Foundation.Debug;

/// <summary>
/// Thrown when a condition the code relies on does not hold, such as an unset export.
/// </summary>
public class AssertionException : Exception
{
    public AssertionException(string message) : base(message) { }
}
