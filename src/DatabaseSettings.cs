using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Npgsql;

namespace SalonBooking;

/// <summary>
/// The PostgreSQL connection, from database.json in %APPDATA%\SalonBooking\.
/// </summary>
internal sealed class DatabaseSettings
{
    // The defaults match the database that the README's start command sets up.
    [JsonPropertyName("host")]
    public string Host { get; set; } = "localhost";

    [JsonPropertyName("port")]
    public int Port { get; set; } = 5432;

    [JsonPropertyName("database")]
    public string Database { get; set; } = "salonbooking";

    [JsonPropertyName("username")]
    public string Username { get; set; } = "salonbooking";

    [JsonPropertyName("password")]
    public string Password { get; set; } = "salonbooking";

    public static DatabaseSettings LoadOrCreateDefault()
    {
        string path = PollCheckpointStore.AppDataFile("database.json");
        if (File.Exists(path))
        {
            return JsonSerializer.Deserialize<DatabaseSettings>(File.ReadAllText(path)) ?? new DatabaseSettings();
        }

        // Written out so the user has a file to edit.
        var defaults = new DatabaseSettings();
        File.WriteAllText(path, JsonSerializer.Serialize(defaults, new JsonSerializerOptions { WriteIndented = true }));
        return defaults;
    }

    public string ToConnectionString()
    {
        return new NpgsqlConnectionStringBuilder
        {
            Host = Host,
            Port = Port,
            Database = Database,
            Username = Username,
            Password = Password,
        }.ConnectionString;
    }
}
