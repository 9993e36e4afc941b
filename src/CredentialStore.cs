/*
 * TryLoad and Save read and write one JSON file whose path comes from
 * PollCheckpointStore.AppDataFile. Values go out and come back exactly as given, so whitespace
 * inside the secret survives the round trip.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SalonBooking;

/// <summary>
/// The API credentials, kept as plain JSON beside poll-checkpoint.json.
/// </summary>
internal static class CredentialStore
{
    /// <summary>
    /// The properties are get-only and there is no parameterless constructor, so System.Text.Json
    /// fills them through the constructor. It matches the parameters to properties by name,
    /// ignoring case.
    /// </summary>
    internal sealed class Credentials
    {
        public Credentials(string clientId, string clientSecret, string location)
        {
            ClientId = clientId;
            ClientSecret = clientSecret;
            Location = location;
        }

        [JsonPropertyName("clientId")]
        public string ClientId { get; }

        [JsonPropertyName("clientSecret")]
        public string ClientSecret { get; }

        [JsonPropertyName("location")]
        public string Location { get; }
    }

    private static string CredentialsPath => PollCheckpointStore.AppDataFile("credentials.json");

    public static bool TryLoad(out Credentials saved)
    {
        try
        {
            // A missing or unreadable file counts as nothing saved, so the window opens for entry.
            saved = JsonSerializer.Deserialize<Credentials>(File.ReadAllText(CredentialsPath))!;
            return saved is not null;
        }
        catch (Exception)
        {
            saved = null!;
            return false;
        }
    }

    public static void Save(Credentials credentials)
    {
        // Overwrites any earlier file in full.
        File.WriteAllText(CredentialsPath, JsonSerializer.Serialize(credentials));
    }
}
