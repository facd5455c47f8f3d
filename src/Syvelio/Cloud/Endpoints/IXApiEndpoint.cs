/*
 * Declares xAPI calls: pushing one statement, whose response body is typed only as object, and
 * looking up an agent by name and home page.
 */
using System.Threading;
using System.Threading.Tasks;
using Syvelio.Cloud.Models;
using Syvelio.Cloud.Networking;

namespace Syvelio.Cloud.Endpoints;

public interface IXApiEndpoint
{
    public Task<CloudApiClientResponse<object>> PushStatement(XApiStatement statement, CancellationToken cancellationToken = default);
    public Task<CloudApiClientResponse<XApiAgentResponse>> GetAgent(string name, string homePage, CancellationToken cancellationToken = default);
}
