using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SalonBooking;

internal sealed class PollStatus
{
    public PollStatus(string message, bool isError)
    {
        Message = message;
        IsError = isError;
    }

    public string Message { get; }

    public bool IsError { get; }
}

/// <summary>
/// Polls the API at once and then on every tick, handing each batch of new or changed
/// appointments on and moving the checkpoint past it.
/// </summary>
internal sealed class AppointmentPollingService : IAsyncDisposable
{
    private static readonly TimeSpan Interval = TimeSpan.FromMinutes(1);

    private readonly AppointmentsApiClient _client;
    private readonly Func<IReadOnlyList<Appointment>, CancellationToken, Task> _onAppointmentsReceived;
    private readonly IProgress<PollStatus> _progress;
    private readonly string _location;
    private readonly CancellationTokenSource _cts = new();
    private readonly PeriodicTimer _timer = new(Interval);
    private Task _loop = Task.CompletedTask;

    public AppointmentPollingService(
        AppointmentsApiClient client,
        Func<IReadOnlyList<Appointment>, CancellationToken, Task> onAppointmentsReceived,
        IProgress<PollStatus> progress,
        string location)
    {
        _client = client;
        _onAppointmentsReceived = onAppointmentsReceived;
        _progress = progress;
        _location = location;
    }

    public void Start()
    {
        _loop = Task.Run(() => RunAsync(_cts.Token));
    }

    private async Task RunAsync(CancellationToken ct)
    {
        PollCheckpoint checkpoint = PollCheckpointStore.Load();
        do
        {
            try
            {
                int count = await PollOnceAsync(checkpoint, ct).ConfigureAwait(false);
                _progress.Report(new PollStatus($"Last poll {DateTime.Now:HH:mm:ss}: {count} new or changed appointments.", false));
            }
            catch (Exception) when (ct.IsCancellationRequested)
            {
                return;
            }
            catch (Exception exception)
            {
                // The loop goes on; the next tick tries again.
                _progress.Report(new PollStatus($"Last poll {DateTime.Now:HH:mm:ss} failed: {exception.InnerException?.Message ?? exception.Message}", true));
            }
        }
        while (await _timer.WaitForNextTickAsync(ct).ConfigureAwait(false));
    }

    private async Task<int> PollOnceAsync(PollCheckpoint checkpoint, CancellationToken ct)
    {
        List<Appointment> fetched = await _client.GetUpdatedSinceAsync(checkpoint.LastUpdatedAt, _location, ct).ConfigureAwait(false);

        // Those at exactly the checkpoint's time whose ids are known were handed on by an earlier poll.
        List<Appointment> fresh = fetched
            .Where(a => !(a.UpdatedAt == checkpoint.LastUpdatedAt && checkpoint.IdsAtBoundary.Contains(a.Id)))
            .ToList();

        await _onAppointmentsReceived(fresh, ct).ConfigureAwait(false);

        // Moved only after the batch is stored, so a failed poll fetches the same batch again.
        if (fresh.Count > 0)
        {
            DateTime newest = fresh.Max(a => a.UpdatedAt);
            if (newest != checkpoint.LastUpdatedAt)
            {
                checkpoint.LastUpdatedAt = newest;
                checkpoint.IdsAtBoundary.Clear();
            }
            checkpoint.IdsAtBoundary.UnionWith(fresh.Where(a => a.UpdatedAt == newest).Select(a => a.Id));
            PollCheckpointStore.Save(checkpoint);
        }

        return fresh.Count;
    }

    public async ValueTask DisposeAsync()
    {
        _cts.Cancel();
        _timer.Dispose();
        try
        {
            await _loop.ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // The loop ends by cancellation.
        }
        _cts.Dispose();
    }
}
