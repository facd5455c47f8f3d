/*
 * Sends xAPI learning statements and looks up xAPI agents through the shared API client under the
 * xapi path. Before posting, PushStatement rewrites the statement's actor from the local player's
 * device details, which it fetches from the app service locator.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Endpoints.Base;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Networking;
using Syvelio.Foundation;
using Syvelio.Foundation.DependencyInversion.Services;

namespace Syvelio.Cloud.Endpoints
{
    public class XApiEndpoint : CloudEndpoint, IXApiEndpoint
    {
        public XApiEndpoint(ICloudApiClient apiClient) : base(apiClient, "xapi")
        {
        }

        public async Task<CloudApiClientResponse<object>> PushStatement(XApiStatement statement, CancellationToken cancellationToken = default)
        {
            var localPlayerInfoService = AppServiceLocator.Get<ILocalPlayerInfoService>();

            // Without device details the statement is posted with whatever Actor the caller set.
            // With them, the Actor becomes an Agent whose account name is the player's external
            // id, or null if deviceInfo is null.
            if (localPlayerInfoService.TryGetDeviceDetails(out var deviceInfo))
            {   
                // Overriding Actor value with player's external id and our platform.
                statement.Actor = new XApiActor()
                {
                    ObjectType = "Agent",
                    Account = new XApiAccount()
                    {
                        Name = deviceInfo?.PlayerExternalId,
                        HomePage = "https://learning-platform.example" // Always referring to Cloud as the home page for platform learners
                    }
                };
            }
        
            return await ApiClient.Post<XApiStatement, object>($"{Endpoint}/statements", statement, cancellationToken);
        }
        
        public async Task<CloudApiClientResponse<XApiAgentResponse>> GetAgent(
            string name, 
            string homePage, 
            CancellationToken cancellationToken = default)
        {
            // Convert homePage string to base64 encoded string
            var homePageBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(homePage));
            
            // The home page is standard Base64 and then URL-escaped, so homePage ab becomes YWI=
            // and is sent as YWI%3D; the name is escaped the same way.
            return await ApiClient.Get<XApiAgentResponse>($"{Endpoint}/agent?name={Uri.EscapeDataString(name)}&homePage={Uri.EscapeDataString(homePageBase64)}", cancellationToken);
        }
    }
}
