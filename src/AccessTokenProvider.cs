using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace SalonBooking;

/// <summary>
/// Bearer tokens for the API by the client-credentials grant, each used again until shortly
/// before it expires.
/// </summary>
internal sealed class AccessTokenProvider
{
    // The one place the API setting is read; the tests point it at their own stand-in.
    internal static string ApiBaseUrl = ConfigurationManager.AppSettings["ApiBaseUrl"];

    internal static readonly HttpClient Http = new();

    // Renewed this long before expiry so a token never lapses between fetching and use.
    private static readonly TimeSpan ExpiryMargin = TimeSpan.FromSeconds(60);

    private readonly string _clientId;
    private readonly string _clientSecret;
    private string? _token;
    private DateTime _renewAtUtc;

    public AccessTokenProvider(string clientId, string clientSecret)
    {
        _clientId = clientId;
        _clientSecret = clientSecret;
    }

    public async Task<string> GetTokenAsync(CancellationToken ct)
    {
        if (_token is not null && DateTime.UtcNow < _renewAtUtc)
        {
            return _token;
        }

        var form = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "client_credentials",
            ["client_id"] = _clientId,
            ["client_secret"] = _clientSecret,
        });
        using HttpResponseMessage response = await Http.PostAsync(ApiBaseUrl + "oauth/token", form, ct).ConfigureAwait(false);
        string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            // The API's own error (e.g. invalid_client) is the message the user sees.
            string? error = JsonSerializer.Deserialize<TokenResponse>(body)?.Error;
            throw new HttpRequestException(error ?? $"{(int)response.StatusCode} {response.ReasonPhrase}");
        }

        TokenResponse token = JsonSerializer.Deserialize<TokenResponse>(body)!;
        _token = token.AccessToken;
        _renewAtUtc = DateTime.UtcNow.AddSeconds(token.ExpiresIn) - ExpiryMargin;
        return _token!;
    }

    /// <summary>Drops the token after the API refused it, so the next call asks afresh.</summary>
    public void Invalidate() => _token = null;

    private sealed class TokenResponse
    {
        [JsonPropertyName("access_token")]
        public string? AccessToken { get; set; }

        [JsonPropertyName("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonPropertyName("error")]
        public string? Error { get; set; }
    }
}
