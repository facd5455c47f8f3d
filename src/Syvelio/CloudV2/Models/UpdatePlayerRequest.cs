/*
 * Body of the player update. The Required and MaxLength(50) attributes take effect only when
 * data-annotation validation runs, because JSON serialization ignores them.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Syvelio.CloudV2.Models;

public class UpdatePlayerRequest
{
    [Required]
    [MaxLength(50)]
    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [Required]
    [MaxLength(50)]
    [JsonPropertyName("externalId")]
    public string ExternalId { get; init; } = "";
}
