// Stand-in for the booking service's API, which can't be reached here: a small HttpListener
// server with the token endpoint (client-credentials grant) and the appointments endpoint,
// reading its appointments from a JSON file on every request so that edits show at the next poll.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace AppointmentsApi;

public sealed class StandInApi : IDisposable
{
    private const int ExpiresIn = 3600;

    private readonly HttpListener _listener = new();
    private readonly string _clientId;
    private readonly string _clientSecret;
    private readonly string _appointmentsFile;
    private readonly ConcurrentDictionary<string, DateTime> _tokenExpiries = new();

    public StandInApi(int port, string clientId, string clientSecret, string appointmentsFile)
    {
        _clientId = clientId;
        _clientSecret = clientSecret;
        _appointmentsFile = appointmentsFile;
        _listener.Prefixes.Add($"http://localhost:{port}/");
        _listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    // Usage: AppointmentsApi.exe [port] [clientId] [clientSecret] [appointmentsFile]
    public static void Main(string[] args)
    {
        string Arg(int i, string fallback) => args.Length > i ? args[i] : fallback;
        int port = int.Parse(Arg(0, "5080"));
        string clientId = Arg(1, "salon-client"), clientSecret = Arg(2, "salon-secret");
        string file = Path.GetFullPath(Arg(3, "stubs/AppointmentsApi/appointments.json"));
        using var api = new StandInApi(port, clientId, clientSecret, file);
        Console.WriteLine($"API stand-in on http://localhost:{port}/ - client ID: {clientId}, client secret: {clientSecret}, appointments: {file}");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Dispose() => _listener.Close();

    private void Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = _listener.GetContext(); }
            catch (Exception) { return; }
            try { Handle(context); }
            catch (Exception exception) { Reply(context.Response, 500, new { error = exception.Message }); }
        }
    }

    private void Handle(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string path = request.Url.AbsolutePath;
        if (request.HttpMethod == "POST" && path == "/oauth/token")
        {
            string body = new StreamReader(request.InputStream).ReadToEnd();
            var form = System.Web.HttpUtility.ParseQueryString(body);
            if (form["grant_type"] != "client_credentials" || string.IsNullOrEmpty(form["client_id"])
                || form["client_id"] != _clientId || form["client_secret"] != _clientSecret)
            {
                Reply(context.Response, 401, new { error = "invalid_client" });
                return;
            }

            string token = Guid.NewGuid().ToString("N");
            _tokenExpiries[token] = DateTime.UtcNow.AddSeconds(ExpiresIn);
            Reply(context.Response, 200, new { access_token = token, token_type = "Bearer", expires_in = ExpiresIn });
        }
        else if (request.HttpMethod == "GET" && path == "/appointments")
        {
            string bearer = (request.Headers["Authorization"] ?? "").Replace("Bearer ", "");
            if (!_tokenExpiries.TryGetValue(bearer, out DateTime expiry) || expiry < DateTime.UtcNow)
            {
                Reply(context.Response, 401, new { error = "invalid_token" });
                return;
            }

            string? since = request.QueryString["updated_since"];
            string? location = request.QueryString["location"];
            var all = JsonSerializer.Deserialize<List<Dictionary<string, JsonElement>>>(File.ReadAllText(_appointmentsFile))!;
            var selected = all
                .Where(a => since is null || a["updatedAt"].GetDateTime().ToUniversalTime() >= DateTime.Parse(since).ToUniversalTime())
                .Where(a => string.IsNullOrEmpty(location) || string.Equals(a["location"].GetString(), location, StringComparison.OrdinalIgnoreCase))
                .OrderBy(a => a["updatedAt"].GetDateTime().ToUniversalTime());
            Reply(context.Response, 200, selected);
        }
        else
        {
            Reply(context.Response, 404, new { error = "not_found" });
        }
    }

    private static void Reply(HttpListenerResponse response, int status, object body)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body));
        response.StatusCode = status;
        response.ContentType = "application/json";
        response.OutputStream.Write(bytes, 0, bytes.Length);
        response.Close();
    }
}
