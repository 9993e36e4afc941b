/*
 * Plain data object that System.Text.Json fills from the API's camelCase fields. The polling
 * checkpoint is built from UpdatedAt, and the repository upserts rows keyed on Id.
 */
using System;
using System.Text.Json.Serialization;

namespace SalonBooking;

/// <summary>
/// One appointment as the API gives it.
/// </summary>
internal sealed class Appointment
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = "";

    [JsonPropertyName("location")]
    public string Location { get; set; } = "";

    [JsonPropertyName("clientName")]
    public string ClientName { get; set; } = "";

    [JsonPropertyName("service")]
    public string Service { get; set; } = "";

    [JsonPropertyName("startsAt")]
    public DateTime StartsAt { get; set; }

    [JsonPropertyName("updatedAt")]
    public DateTime UpdatedAt { get; set; }
}
