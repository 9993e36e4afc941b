using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using AppointmentsApi;
using Xunit;

// The tests share %APPDATA% (a fresh folder per run) and the API setting, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SalonBooking.Tests;

internal static class TestSupport
{
    public const string ClientId = "test-client";
    public const string ClientSecret = "test-secret";

    /// <summary>Starts the API stand-in on a free port and points the program at it.</summary>
    public static StandInApi StartStandIn(string appointmentsFile)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        AccessTokenProvider.ApiBaseUrl = $"http://localhost:{port}/";
        return new StandInApi(port, ClientId, ClientSecret, appointmentsFile);
    }

    public static string WriteAppointments(string file, params Appointment[] appointments)
    {
        File.WriteAllText(file, JsonSerializer.Serialize(appointments));
        return file;
    }
}
