/*
 * Exercises the polling path end to end against a StandInApi server and the PostgreSQL database
 * named in database.json. It also checks the settings defaults file, PeriodicTimer on dispose, and
 * recovery from a corrupt checkpoint. The main test runs AppointmentPollingService twice, one poll
 * each time, so the second run must pick up from the checkpoint the first run saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppointmentsApi;
using Npgsql;
using Xunit;

namespace SalonBooking.Tests;

public class PollingTests
{
    [Fact]
    public async Task Poll_StoresTheAppointments_AndAServiceFromTheCheckpointHandsOnOnlyWhatIsNew()
    {
        // With no checkpoint, the first poll sends no updated_since and so asks for every
        // appointment.
        File.Delete(PollCheckpointStore.AppDataFile("poll-checkpoint.json"));
        // A fresh prefix per run keeps these ids apart from rows left in the database by earlier
        // runs.
        string run = Guid.NewGuid().ToString("N");
        Appointment At(string id, int hour) => new()
        {
            Id = run + id, Location = "Downtown", ClientName = "Client " + id, Service = "Haircut",
            StartsAt = new DateTime(2026, 2, 1, hour, 0, 0, DateTimeKind.Utc),
            UpdatedAt = new DateTime(2026, 1, 1, hour, 0, 0, DateTimeKind.Utc),
        };
        string connectionString = DatabaseSettings.LoadOrCreateDefault().ToConnectionString();
        string file = TestSupport.WriteAppointments(Path.GetTempFileName(), At("-1", 10), At("-2", 11), At("-3", 11));
        using StandInApi api = TestSupport.StartStandIn(file);

        Assert.Equal(new[] { run + "-1", run + "-2", run + "-3" }, await PollOnceAsync(connectionString));
        using (var connection = new NpgsqlConnection(connectionString))
        {
            connection.Open();
            using var count = new NpgsqlCommand("SELECT count(*) FROM appointments WHERE id LIKE @run", connection);
            count.Parameters.AddWithValue("run", run + "%");
            Assert.Equal(3L, count.ExecuteScalar());
        }

        // One more at the checkpoint's own time and one after it: only those two are new.
        TestSupport.WriteAppointments(file, At("-1", 10), At("-2", 11), At("-3", 11), At("-4", 11), At("-5", 12));
        // The checkpoint now holds hour 11 with ids -2 and -3. The API returns -2, -3 and -4 (all
        // at hour 11) and -5 (hour 12). The boundary filter drops -2 and -3, leaving -4 and -5.
        Assert.Equal(new[] { run + "-4", run + "-5" }, await PollOnceAsync(connectionString));
    }

    // One service as MainForm wires it, stopped after its first poll; gives the ids it handed on.
    private static async Task<List<string>> PollOnceAsync(string connectionString)
    {
        var repository = new AppointmentRepository(connectionString);
        var handedOn = new List<string>();
        // With no synchronisation context, Progress reports on the thread pool, and TrySetResult
        // keeps only the first report.
        var polled = new TaskCompletionSource<PollStatus>();
        var service = new AppointmentPollingService(
            new AppointmentsApiClient(new AccessTokenProvider(TestSupport.ClientId, TestSupport.ClientSecret)),
            async (batch, ct) =>
            {
                await repository.UpsertAsync(batch, ct);
                handedOn.AddRange(batch.Select(a => a.Id));
            },
            new Progress<PollStatus>(status => polled.TrySetResult(status)),
            "");
        service.Start();
        PollStatus outcome = await polled.Task;
        // Disposing cancels the loop while it waits on its one-minute timer, so the service makes
        // no second poll.
        await service.DisposeAsync();
        Assert.False(outcome.IsError, outcome.Message);
        return handedOn;
    }

    [Fact]
    public void DatabaseSettings_WritesTheDefaultsWhereTheFileIsMissing()
    {
        string path = PollCheckpointStore.AppDataFile("database.json");
        File.Delete(path);

        string connectionString = DatabaseSettings.LoadOrCreateDefault().ToConnectionString();

        // The file is written indented, hence the space after the colon.
        Assert.Contains("\"database\": \"salonbooking\"", File.ReadAllText(path));
        Assert.Equal(connectionString, DatabaseSettings.LoadOrCreateDefault().ToConnectionString());
    }

    [Fact]
    public async Task PeriodicTimer_AnswersFalseOnceDisposed()
    {
        var timer = new PeriodicTimer(TimeSpan.FromMinutes(1));
        ValueTask<bool> pending = timer.WaitForNextTickAsync(CancellationToken.None);

        timer.Dispose();

        // Both the wait that was already pending and a later one complete with false rather than
        // throwing.
        Assert.False(await pending);
        Assert.False(await timer.WaitForNextTickAsync(CancellationToken.None));
    }

    [Fact]
    public void PollCheckpointStore_StartsEmptyFromAMalformedFile()
    {
        File.WriteAllText(PollCheckpointStore.AppDataFile("poll-checkpoint.json"), "{ not json");

        PollCheckpoint checkpoint = PollCheckpointStore.Load();

        Assert.Null(checkpoint.LastUpdatedAt);
        Assert.Empty(checkpoint.IdsAtBoundary);
    }
}
