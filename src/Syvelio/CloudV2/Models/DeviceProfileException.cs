/*
 * Exception type that only forwards its message to CloudException.
 */
using Syvelio.Cloud.Models.Base;

namespace Syvelio.CloudV2.Models;

public class DeviceProfileException : CloudException
{
    public DeviceProfileException(string message) : base(message) { }
}
