/*
 * Fetches appointments from the API's appointments endpoint, building the query from an optional
 * updated-since time and a location. The bearer token comes from AccessTokenProvider. A 401 answer
 * drops the cached token before the request fails, so the next call asks for a new token.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace SalonBooking;

internal sealed class AppointmentsApiClient
{
    private readonly AccessTokenProvider _tokens;

    public AppointmentsApiClient(AccessTokenProvider tokens)
    {
        _tokens = tokens;
    }

    /// <summary>
    /// The appointments updated at or after <paramref name="since"/> (all of them when null),
    /// ordered by UpdatedAt; an empty location means every location.
    /// </summary>
    public async Task<List<Appointment>> GetUpdatedSinceAsync(DateTime? since, string location, CancellationToken ct)
    {
        string url = AccessTokenProvider.ApiBaseUrl + "appointments?";
        if (since is not null)
        {
            // The time is converted to UTC and written in round-trip "o" form; a value of
            // unspecified kind is taken as local time. The trailing & lets the location parameter
            // follow.
            url += "updated_since=" + Uri.EscapeDataString(since.Value.ToUniversalTime().ToString("o")) + "&";
        }
        if (location.Length > 0)
        {
            url += "location=" + Uri.EscapeDataString(location);
        }

        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await _tokens.GetTokenAsync(ct).ConfigureAwait(false));
        using HttpResponseMessage response = await AccessTokenProvider.Http.SendAsync(request, ct).ConfigureAwait(false);
        // Invalidate runs before EnsureSuccessStatusCode throws, so the refused token is not
        // reused on the next poll.
        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            _tokens.Invalidate();
        }
        response.EnsureSuccessStatusCode();

        string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        // A JSON null body gives an empty list, while malformed JSON throws.
        return JsonSerializer.Deserialize<List<Appointment>>(body) ?? new List<Appointment>();
    }
}
