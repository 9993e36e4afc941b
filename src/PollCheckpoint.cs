/*
 * Keeps the poll position as JSON in the per-user application data folder: the newest update time
 * reached, plus a set of ids kept with it. Load gives an empty checkpoint when the file is
 * missing, unreadable or deserializes to null, so a first or damaged run starts from scratch. Save
 * writes a temporary file and then swaps it in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SalonBooking
{
    internal sealed class PollCheckpoint
    {
        [JsonPropertyName("lastUpdatedAt")]
        public DateTime? LastUpdatedAt { get; set; }

        [JsonPropertyName("idsAtBoundary")]
        public HashSet<string> IdsAtBoundary { get; set; } = new HashSet<string>();
    }

    internal static class PollCheckpointStore
    {
        private static string CheckpointPath => AppDataFile("poll-checkpoint.json");

        /// <summary>A file of the program's; the credentials and database settings live there too.</summary>
        internal static string AppDataFile(string name)
        {
            // %APPDATA%\SalonBooking\
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SalonBooking");
            // Created on every call, so a first run can write here before the folder exists.
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        public static PollCheckpoint Load()
        {
            try
            {
                if (!File.Exists(CheckpointPath)) return new PollCheckpoint();
                string json = File.ReadAllText(CheckpointPath);
                return JsonSerializer.Deserialize<PollCheckpoint>(json) ?? new PollCheckpoint();
            }
            catch (Exception)
            {
                return new PollCheckpoint();
            }
        }

        public static void Save(PollCheckpoint checkpoint)
        {
            string json = JsonSerializer.Serialize(checkpoint);
            string path = CheckpointPath;
            // The temporary file sits beside the target, so the replace or move stays within one
            // folder.
            string temp = path + ".tmp";
            File.WriteAllText(temp, json);
            // File.Replace needs an existing target, so the first save moves the temporary file
            // instead; a failure before the swap leaves the previous checkpoint in place.
            if (File.Exists(path))
                File.Replace(temp, path, null);
            else
                File.Move(temp, path);
        }
    }
}
