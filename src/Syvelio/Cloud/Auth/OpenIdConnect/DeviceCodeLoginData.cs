/*
 * Immediate outcome of starting a device-code login: a success carries the user code and
 * activation URL with Message null, while a failure carries only Message.
 */
namespace Syvelio.Cloud.Auth.OpenIdConnect
{
    public class DeviceCodeLoginData
    {
        public bool Succeeded;
        public string Message;
        public string UserCode;
        public string ActivationUrl;

        public static DeviceCodeLoginData CreateSucceeded(string userCode, string activationUrl)
        {
            return new DeviceCodeLoginData() {Succeeded = true, UserCode = userCode, ActivationUrl = activationUrl};
        }

        public static DeviceCodeLoginData CreateFailed(string message)
        {
            return new DeviceCodeLoginData() {Succeeded = false, Message = message};
        }
    }
}
