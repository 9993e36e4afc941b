/*
 * Gives a polling loop a fixed wait per call. Each wait returns true when the period elapses and
 * false once Dispose has run, even mid-wait, so the loop can end without an exception.
 * Cancellation from the caller's own token still throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SalonBooking
{
    internal sealed class PeriodicTimer : IDisposable
    {
        private readonly TimeSpan _period;
        private readonly CancellationTokenSource _disposedCts = new CancellationTokenSource();
        // Read once here: the source's Token throws after Dispose, which may run during a wait.
        private readonly CancellationToken _disposedToken;
        private bool _disposed;

        public PeriodicTimer(TimeSpan period)
        {
            // A zero, negative or infinite period would give no usable wait, so it is refused up
            // front.
            if (period <= TimeSpan.Zero || period == Timeout.InfiniteTimeSpan)
                throw new ArgumentOutOfRangeException(nameof(period));
            _period = period;
            _disposedToken = _disposedCts.Token;
        }

        public async ValueTask<bool> WaitForNextTickAsync(CancellationToken cancellationToken)
        {
            if (_disposed) return false;
            using (CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disposedToken))
            {
                try
                {
                    // Each call starts a fresh delay, so time spent between calls adds to the
                    // interval.
                    await Task.Delay(_period, linked.Token).ConfigureAwait(false);
                    return true;
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    // Reached only when the disposal token fired; the filter lets the caller's own
                    // cancellation propagate as an exception.
                    return false;
                }
            }
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            // Cancelling wakes any wait in progress, which then returns false.
            try { _disposedCts.Cancel(); } catch (ObjectDisposedException) { }
            _disposedCts.Dispose();
        }
    }
}
