/*
 * Base exception for cloud errors; the message may be omitted and is then null.
 */
using System;

namespace Syvelio.Cloud.Models.Base;

public class CloudException: Exception
{
	public CloudException(string message = null) : base(message){}
}
