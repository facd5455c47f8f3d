/*
 * Fluent helpers that each change an HttpRequestMessage in place and return the same instance, so
 * CloudApiClient can chain URL, header and body setup before sending.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Web;
using Syvelio.Settings.Player;

namespace Syvelio.Cloud.Networking
{
    public static class HttpRequestMessageExtensions
    {
        /// <summary>
        /// Does nothing when the request has no content yet, so it must be called after the body is
        /// set.
        /// </summary>
        public static HttpRequestMessage WithJsonContentType(this HttpRequestMessage request)
        {
            if (request.Content != null)
            {
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            }

            return request;
        }

        public static HttpRequestMessage WithBearerToken(this HttpRequestMessage request, string token)
        {
            request.Headers.Add("Authorization", "Bearer " + token);

            return request;
        }

        /// <summary>
        /// Serializes with default options, so names come from JsonPropertyName attributes and
        /// enums are written as numbers; this replaces any existing content.
        /// </summary>
        public static HttpRequestMessage WithJsonBody<T>(this HttpRequestMessage request, T payload)
        {
            var json = JsonSerializer.Serialize(payload);

            request.Content = new StringContent(json, Encoding.UTF8, "application/json");

            return request;
        }
        public static HttpRequestMessage WithHeader(this HttpRequestMessage request, string key,  string value)
        {
            request.Headers.Add(key, value);

            return request;
        }
        /// <summary>
        /// Rebuilds the whole query string, replacing any existing value for the key and encoding
        /// the new one; for example, limit 20 on a bare path gives ?limit=20.
        /// </summary>
        public static HttpRequestMessage WithQueryParam(this HttpRequestMessage request, string key, string value)
        {
            if (request.RequestUri is null)
            {
                throw new System.ArgumentException("HttpRequestMessage.RequestUri cannot be null");
            }
            var uriBuilder = new UriBuilder(request.RequestUri);
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);
            query[key] = value;
            uriBuilder.Query = query.ToString() ?? string.Empty;
            request.RequestUri = uriBuilder.Uri;

            return request;
        }
        public static HttpRequestMessage WithAzureBlobType(this HttpRequestMessage request)
        {
            // Azure Blob Storage requires this header on a Put Blob request to know which kind of
            // blob to create.
            request.WithHeader("x-ms-blob-type", "BlockBlob");

            return request;
        }

        public static HttpRequestMessage WithTenantIdIfSet(this HttpRequestMessage request, ILocalPlayerSettingsService localPlayerSettings)
        {
            // Without the key, no header is sent; if the key is present but its value is null, an
            // empty x-tenant-id header is still added.
            if (!localPlayerSettings.HasKey("SelectedTenantId"))
                return request;

            var tenantId = localPlayerSettings.GetString("SelectedTenantId");
            request.WithHeader("x-tenant-id", tenantId ?? "");

            return request;
        } 

        public static HttpRequestMessage WithPaginationParams(this HttpRequestMessage request, int limit, string? continueToken)
        {
            request.WithQueryParam("limit", limit.ToString());
            // The token is sent only when it is non-blank, so the first page is requested with
            // limit alone.
            if (!string.IsNullOrWhiteSpace(continueToken))
            {
                request.WithQueryParam("continueToken", continueToken);
            }
            return request;
        } 
    }
}
