/*
 * Holds one page of a listed resource: the items, their counts, and a continuation token that
 * GetPage sends back to fetch the next page.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Syvelio.Cloud.Models
{
    [Serializable]
    public class CloudApiPage<T>
    {
        [JsonPropertyName("continueToken")]
        public string? ContinueToken { get; set; }
        [JsonPropertyName("count")]
        public int Count { get; set; }
        [JsonPropertyName("totalCount")]
        public int TotalCount { get; set; }
        [JsonPropertyName("items")]
        public List<T> Items { get; set; } = new();
        /// <summary>
        /// A null, empty or whitespace token means there are no more pages.
        /// </summary>
        public bool HasMorePages { get => !string.IsNullOrWhiteSpace(ContinueToken); }
    }
}
