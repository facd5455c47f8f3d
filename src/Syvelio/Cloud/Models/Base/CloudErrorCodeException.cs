/*
 * Extends CloudException with an error code string kept apart from the message, so handlers can
 * branch on CloudErrorCode without parsing the text.
 */
namespace Syvelio.Cloud.Models.Base;

public class CloudErrorCodeException : CloudException
{
	public CloudErrorCodeException(string cloudErrorCode, string message) : base(message)
	{
		this.cloudErrorCode = cloudErrorCode;
	}

	private readonly string cloudErrorCode;
	public string CloudErrorCode => this.cloudErrorCode;
}
