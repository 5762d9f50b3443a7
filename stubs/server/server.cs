// Stand-in for the game's server, not the server: the one account, its profile and the item
// catalogue of data.json, held in memory and answered from each request, over HTTPS with a CA and
// a certificate that it makes at start.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public static class server
{
    // From the repository root: dotnet run --project stubs/server -- CA_PATH
    public static void Main(string[] args)
    {
        var config = JsonNode.Parse(File.ReadAllText("client.config.json"));
        var app = start(args[0], (string)config["ip"], (int)config["port"]);
        Console.WriteLine($"game server stand-in at https://{config["ip"]}:{config["port"]}");
        app.WaitForShutdown();
    }

    // Writes the CA as PEM to ca_path and listens at ip:port.
    public static WebApplication start(string ca_path, string ip, int port)
    {
        var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
        var certificate = make_certificates(ca_path, ip);
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Parse(ip), port, l => l.UseHttps(certificate)));
        var app = builder.Build();
        var sessions = new ConcurrentDictionary<string, string>();
        string[] open = { "/client/game/keepalive", "/client/game/version/validate", "/launcher/profile/login" };

        app.Use(async (ctx, next) => {
            if (open.Contains(ctx.Request.Path.Value) || sessions.ContainsKey(ctx.Request.Cookies["SESSID"] ?? "")) await next();
            else ctx.Response.StatusCode = 401;
        });
        app.MapGet("/client/game/keepalive", () => reply(0));
        app.MapPost("/client/game/version/validate", async (HttpRequest req) => {
            var b = await JsonNode.ParseAsync(req.Body);
            var version = $"{b?["major"]}.{b?["minor"]}.{b?["build"]}";
            return version == (string)data["version"] ? reply(0) : reply(1, $"version {version} is not the server's {data["version"]}");
        });
        app.MapPost("/launcher/profile/login", async (HttpRequest req) => {
            var b = await JsonNode.ParseAsync(req.Body);
            string email = b?["email"]?.ToString(), password = b?["password"]?.ToString();
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)) return reply(1, "enter your email and password");
            if (email != (string)data["account"]["email"] || password != (string)data["account"]["password"]) return reply(2, "wrong email or password");
            var id = Guid.NewGuid().ToString("N");
            sessions[id] = email;
            return reply(0, "", id);
        });
        app.MapGet("/client/globals", () => reply(0, "", data["globals"]));
        app.MapGet("/client/items", () => reply(0, "", data["items"]));
        app.MapGet("/client/game/profile/list", () => { lock (data) return reply(0, "", data["profile"]); });
        app.MapPost("/client/game/profile/items/moving", async (HttpRequest req) => {
            var actions = (await JsonNode.ParseAsync(req.Body)).AsArray();
            lock (data) return reply(0, "", apply(data, actions));
        });
        app.MapGet("/client/game/logout", (HttpRequest req) => {
            sessions.TryRemove(req.Cookies["SESSID"], out _);
            return reply(0);
        });
        app.Start();
        return app;
    }

    static IResult reply(int err, string msg = "", JsonNode data = null) =>
        Results.Text(new JsonObject { ["err"] = err, ["msg"] = msg, ["data"] = data?.DeepClone() }.ToJsonString(), "application/json");

    // The actions of inventory/item/action.cs, in order.
    static JsonObject apply(JsonNode data, JsonArray actions)
    {
        var items = data["profile"]["inv"]["items"].AsArray();
        var added = new JsonArray();
        var removed = new JsonArray();
        foreach (var a in actions)
        {
            var id = a["item"]?.ToString();
            var found = items.FirstOrDefault(i => (string)i["id"] == id);
            if ((string)a["action"] == "move" && found != null)
            {
                found["parent_id"] = a["to"]["id"]?.DeepClone();
                found["slot_id"] = a["to"]["container"]?.DeepClone();
                found["location"] = a["to"]["location"]?.DeepClone();
            }
            else if ((string)a["action"] == "remove" && found != null)
            {
                items.Remove(found);
                removed.Add(id);
            }
            else if ((string)a["action"] == "add" && data["items"][id] != null
                && free_place(data, (string)a["parent"], (string)a["slot"], id) is (int x, int y))
            {
                var item = new JsonObject {
                    ["id"] = Guid.NewGuid().ToString("N"), ["tpl"] = id,
                    ["parent_id"] = (string)a["parent"], ["slot_id"] = (string)a["slot"],
                    ["location"] = new JsonObject { ["x"] = x, ["y"] = y, ["r"] = false },
                    ["upd"] = new JsonObject { ["stack_obj_count"] = 1 }
                };
                items.Add(item);
                added.Add(item.DeepClone());
            }
        }
        return new JsonObject { ["add"] = added, ["del"] = removed };
    }

    // The first place on the stash grid where the template fits, row by row.
    static (int, int)? free_place(JsonNode data, string parent, string slot, string tpl)
    {
        int w = (int)data["stash"]["width"], h = (int)data["stash"]["height"];
        var taken = new bool[w, h];
        foreach (var i in data["profile"]["inv"]["items"].AsArray().Where(i => (string)i["parent_id"] == parent && (string)i["slot_id"] == slot))
        {
            var template = data["items"][(string)i["tpl"]];
            var (x, y, sx, sy) = ((int)i["location"]["x"], (int)i["location"]["y"], (int)template["width"], (int)template["height"]);
            if ((bool)i["location"]["r"]) (sx, sy) = (sy, sx);
            for (int dx = 0; dx < sx; dx++) for (int dy = 0; dy < sy; dy++)
                if (x + dx < w && y + dy < h) taken[x + dx, y + dy] = true;
        }
        int tw = (int)data["items"][tpl]["width"], th = (int)data["items"][tpl]["height"];
        for (int y = 0; y <= h - th; y++) for (int x = 0; x <= w - tw; x++)
            if (!Enumerable.Range(0, tw * th).Any(k => taken[x + k % tw, y + k / tw])) return (x, y);
        return null;
    }

    static X509Certificate2 make_certificates(string ca_path, string ip)
    {
        using var ca_key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var ca_request = new CertificateRequest("CN=game server stand-in CA", ca_key, HashAlgorithmName.SHA256);
        ca_request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        ca_request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
        using var ca = ca_request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ca_path)));
        File.WriteAllText(ca_path, ca.ExportCertificatePem());

        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=" + ip, key, HashAlgorithmName.SHA256);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Parse(ip));
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        using var signed = request.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), RandomNumberGenerator.GetBytes(8));
        using var with_key = signed.CopyWithPrivateKey(key);
        return X509CertificateLoader.LoadPkcs12(with_key.Export(X509ContentType.Pfx), null);
    }
}
