/*
 * Signals missing connectivity; it derives from Exception directly, so catch blocks for
 * CloudException do not catch it.
 */
using System;

namespace Syvelio.Cloud.Models.Base;

public class ConnectionException : Exception
{
	public ConnectionException() : base("No internet connection.") { }
	public ConnectionException(string message) : base(message) { }
}
