using System;
using System.Threading;
using System.Threading.Tasks;

namespace SalonBooking;

/// <summary>
/// Credentials are good when the API grants an access token for them.
/// </summary>
internal static class CredentialVerifier
{
    internal sealed class VerificationResult
    {
        public VerificationResult(bool success, string? errorMessage)
        {
            Success = success;
            ErrorMessage = errorMessage;
        }

        public bool Success { get; }

        public string? ErrorMessage { get; }
    }

    public static async Task<VerificationResult> VerifyAsync(string clientId, string clientSecret, CancellationToken ct)
    {
        try
        {
            await new AccessTokenProvider(clientId, clientSecret).GetTokenAsync(ct);
            return new VerificationResult(true, null);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception exception)
        {
            // The connection's failure is often wrapped; its inner message names the cause.
            return new VerificationResult(false, exception.InnerException?.Message ?? exception.Message);
        }
    }
}
