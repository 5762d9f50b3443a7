/*
 * Joins a real HTTPS test server through net.manager and net.client and checks the id each reply
 * carries: 0 on success, 1 when the connection fails, 2 or 401 from the server. Each test gets a
 * fresh server on its own random port, a fresh host session and a new client component, and
 * Dispose blocks until that server stops. wait pumps host frames until a task finishes and fails
 * the test after the time limit.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// net/ as the game joins it, against the server stand-in over HTTPS.
public class net_tests : IDisposable
{
    readonly string data_path = Directory.CreateTempSubdirectory().FullName;
    readonly int port = free_port();
    readonly Microsoft.AspNetCore.Builder.WebApplication server_app;
    readonly net.client client;

    public net_tests()
    {
        server_app = server.start(Path.Combine(data_path, "StreamingAssets", "ssl", "ca.crt"), "127.0.0.1", port);
        host.start(typeof(net.client).Assembly, data_path, Path.Combine(data_path, "user"));
        net.manager.set_port(port);
        client = new GameObject("client", typeof(net.client)).GetComponent<net.client>();
    }

    public void Dispose() => server_app.DisposeAsync().AsTask().Wait();

    // Above 32767, which a short can't hold.
    public static int free_port()
    {
        while (true)
        {
            var p = Random.Shared.Next(33000, 60000);
            // Binding and releasing a listener shows the port free at that moment; a port in use
            // throws, and another one is drawn.
            try { var l = new TcpListener(IPAddress.Loopback, p); l.Start(); l.Stop(); return p; }
            catch (SocketException) { }
        }
    }

    public static T wait<T>(Task<T> task, float seconds = 10)
    {
        Assert.True(host.run_until(() => task.IsCompleted, seconds));
        return task.Result;
    }

    [Fact]
    public void login_gives_the_servers_error_or_a_session_that_later_requests_send()
    {
        Assert.True(wait(client.validate_version()));
        Assert.Equal(401, wait(net.manager.get<object>("/client/globals")).id);

        var wrong = wait(client.login("player@example.com", "nope"));
        Assert.Equal((2, "wrong email or password"), (wrong.id, wrong.msg));
        Assert.Null(client.session_id);

        Assert.Equal(0, wait(client.login("player@example.com", "secret")).id);
        Assert.NotNull(client.session_id);
        Assert.Equal(0, wait(net.manager.get<object>("/client/globals")).id);
    }

    [Fact]
    public void nothing_listening_another_ca_or_no_answer_is_an_error()
    {
        net.manager.set_port(free_port());
        Assert.Equal(1, wait(net.manager.get<object>("/client/game/keepalive")).id);

        var silent = new TcpListener(IPAddress.Loopback, free_port());
        silent.Start();
        net.manager.set_port(((IPEndPoint)silent.LocalEndpoint).Port);
        // The listener accepts but never replies, so failure comes only when the client gives up;
        // hence 40 seconds rather than 10.
        Assert.False(wait(client.validate_version(), 40));
        silent.Stop();

        var empty = new TcpListener(IPAddress.Loopback, free_port());
        empty.Start();
        // Answers one request with 200 and an empty body over plain HTTP, which is why the
        // protocol is switched; the empty body is expected to make loading() fail.
        Task.Run(() => { using var c = empty.AcceptTcpClient(); var s = c.GetStream(); s.Read(new byte[4096]); s.Write("HTTP/1.1 200 OK\r\nContent-Length: 0\r\n\r\n"u8); });
        net.manager.set_protocol("http");
        net.manager.set_port(((IPEndPoint)empty.LocalEndpoint).Port);
        Assert.False(wait(client.loading()));
        net.manager.set_protocol("https");
        empty.Stop();

        var other_port = free_port();
        // Its CA sits outside StreamingAssets/ssl, so the client is expected not to trust it and
        // to report 1, while the first server still answers 0.
        using var other = server.start(Path.Combine(data_path, "other_ca.crt"), "127.0.0.1", other_port);
        net.manager.set_port(other_port);
        Assert.Equal(1, wait(net.manager.get<object>("/client/game/keepalive")).id);
        net.manager.set_port(port);
        Assert.Equal(0, wait(net.manager.get<object>("/client/game/keepalive")).id);
    }
}
