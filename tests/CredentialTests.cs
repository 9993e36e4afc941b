/*
 * Checks credential handling against a StandInApi server. It covers verification through a real
 * token request, the JSON round trip of saved credentials, and AccessTokenProvider's token cache
 * across a server restart.
 */
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AppointmentsApi;
using Xunit;

namespace SalonBooking.Tests;

public class CredentialTests
{
    [Fact]
    public async Task Verify_GrantsTheApisCredentials_AndRefusesAWrongSecret()
    {
        using StandInApi api = TestSupport.StartStandIn(TestSupport.WriteAppointments(Path.GetTempFileName()));

        CredentialVerifier.VerificationResult granted = await CredentialVerifier.VerifyAsync(TestSupport.ClientId, TestSupport.ClientSecret, CancellationToken.None);
        CredentialVerifier.VerificationResult refused = await CredentialVerifier.VerifyAsync(TestSupport.ClientId, "wrong", CancellationToken.None);

        Assert.True(granted.Success);
        Assert.False(refused.Success);
        // The refusal text is the API's own error field. AccessTokenProvider puts it in an
        // HttpRequestException, and CredentialVerifier passes that exception's message through.
        Assert.Equal("invalid_client", refused.ErrorMessage);
    }

    [Fact]
    public void CredentialStore_LoadsWhatWasSaved_WithTheSecretAsTyped()
    {
        CredentialStore.Save(new CredentialStore.Credentials("client", " secret ", "Downtown"));

        Assert.True(CredentialStore.TryLoad(out CredentialStore.Credentials saved));
        Assert.Equal(("client", " secret ", "Downtown"), (saved.ClientId, saved.ClientSecret, saved.Location));
    }

    [Fact]
    public async Task Token_IsUsedAgain_AndAskedAfreshAfterTheApiRefusesIt()
    {
        string file = TestSupport.WriteAppointments(Path.GetTempFileName());
        var tokens = new AccessTokenProvider(TestSupport.ClientId, TestSupport.ClientSecret);
        var client = new AppointmentsApiClient(tokens);
        string first;
        using (TestSupport.StartStandIn(file))
        {
            first = await tokens.GetTokenAsync(CancellationToken.None);
            await client.GetUpdatedSinceAsync(null, "", CancellationToken.None);
            // Before its renew time the cached token is returned without a new request.
            Assert.Equal(first, await tokens.GetTokenAsync(CancellationToken.None));
        }

        // A restarted API knows none of the tokens it gave before.
        using (TestSupport.StartStandIn(file))
        {
            // The old token draws a 401. The client then calls Invalidate and throws from
            // EnsureSuccessStatusCode.
            await Assert.ThrowsAsync<HttpRequestException>(() => client.GetUpdatedSinceAsync(null, "", CancellationToken.None));
            // With the token dropped, this call fetches a new token from the restarted server, so
            // it succeeds.
            await client.GetUpdatedSinceAsync(null, "", CancellationToken.None);
            Assert.NotEqual(first, await tokens.GetTokenAsync(CancellationToken.None));
        }
    }
}
