/*
 * Runs the whole game as a player would. Each test gets a copy of the repository's
 * StreamingAssets/windows files under a temp folder, a client.config.json naming the test's port,
 * a test server and the scene built by scene.build, all driven by text commands. Console output
 * goes to a StringWriter, and sent counts the log lines that equal a request path, which is how
 * tests count requests. start waits for the login panel, run gives each command one frame, and
 * drag and tile turn stash tiles into pointer moves.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Each job from the user's commands, through the scene that example/ builds and the server
// stand-in, on a port of the test's own.
public class scene_tests : IDisposable
{
    readonly string dir = Directory.CreateTempSubdirectory().FullName;
    readonly int port = net_tests.free_port();
    readonly Microsoft.AspNetCore.Builder.WebApplication server_app;
    readonly StringWriter log = new StringWriter();

    public scene_tests()
    {
        var repo = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(repo, "client.config.json"))) repo = Path.GetDirectoryName(repo);
        foreach (var f in Directory.GetFiles(Path.Combine(repo, "src", "StreamingAssets", "windows"), "*", SearchOption.AllDirectories))
        {
            // Keeps each file's path relative to src, so dir/src mirrors the repository's src
            // layout for the copied files.
            var to = Path.Combine(dir, "src", Path.GetRelativePath(Path.Combine(repo, "src"), f));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to);
        }
        // Doubled braces are literal braces in the interpolated string; the first test checks that
        // this port is the one the client reads.
        File.WriteAllText(Path.Combine(dir, "client.config.json"), $"{{\"proto\": \"https\", \"ip\": \"127.0.0.1\", \"port\": {port}}}");
        server_app = server.start(Path.Combine(dir, "src", "StreamingAssets", "ssl", "ca.crt"), "127.0.0.1", port);
        Console.SetOut(log);
    }

    public void Dispose() => server_app.DisposeAsync().AsTask().Wait();

    void start()
    {
        host.start(typeof(net.client).Assembly, Path.Combine(dir, "src"), Path.Combine(dir, "user"));
        scene.build();
        Assert.True(host.run_until(() => panel("panel_login") && !panel("panel_loading")));
    }

    void run(params string[] commands)
    {
        foreach (var c in commands)
        {
            host.run(scene.command(c));
            // One frame after each command lets it take effect before the next.
            host.step();
        }
    }

    void login(string password = "secret")
    {
        run("type input_email player@example.com", "type input_password " + password, "click button_next");
        host.run_until(() => panel("panel_menu") || text("text_err") != "");
    }

    static bool panel(string name) => scene.find(name).activeSelf;
    static string text(string name) => scene.find(name).GetComponent<TextMeshProUGUI>().text;
    static float alpha => scene.find("panel_character").GetComponent<CanvasGroup>().alpha;
    int sent(string url) => log.ToString().Split('\n').Count(l => l.Trim() == url);
    static inventory.item.inventory item(string id) => UnityEngine.Object.FindObjectsOfType<inventory.item.inventory>().FirstOrDefault(i => i.item.id == id);
    /// <summary>
    /// Tile (x, y) to screen pixels, 64 apart with y going down from 640: tile(2, 0) is (208, 640)
    /// and tile(9, 11) is (656, −64).
    /// </summary>
    static string tile(int x, int y) => $"mouse {80 + 64 * x} {640 - 64 * y}";

    profile.data server_profile()
    {
        // Logs in through net.manager without the UI and sets that session on the manager,
        // replacing whatever session the game was using.
        var session = net_tests.wait(net.manager.post<string>("/launcher/profile/login", new net.models.login_req { email = "player@example.com", password = "secret" }));
        net.manager.set_sessid(session.data);
        return net_tests.wait(net.manager.get<profile.data>("/client/game/profile/list")).data;
    }

    void drag(int x, int y, string to, params string[] while_held) => run(new[] { tile(x, y), "down" }.Concat(while_held).Concat(new[] { to, "up" }).ToArray());

    [Fact]
    public void start_reads_the_port_checks_the_version_and_fills_remembered_credentials()
    {
        Directory.CreateDirectory(Path.Combine(dir, "user"));
        File.WriteAllText(Path.Combine(dir, "user", "auth"), "{\"email\": \"a@b.c\", \"password\": \"pw\", \"remember\": true}");
        start();
        Assert.Equal(port, net.manager.server_port);
        Assert.Equal(1, sent("/client/game/version/validate"));
        Assert.Equal("pw", scene.find("input_password").GetComponent<TMP_InputField>().text);
        Assert.True(scene.find("toggle_remember").GetComponent<Toggle>().isOn);
    }

    [Fact]
    public void login_shows_the_servers_message_or_opens_the_menu_with_the_stash()
    {
        start();
        run("type input_email player@example.com", "click button_next");
        Assert.True(host.run_until(() => text("text_err") == "enter your email and password"));
        login("wrong");
        Assert.True(host.run_until(() => text("text_err") == "wrong email or password"));
        login();
        Assert.True(panel("panel_menu"));
        Assert.Equal(new Vector2Int(1, 0), item("item2").get_pos());
        // item3 comes turned from the server, so its 3×2 tiles give 192×128.
        Assert.True(item("item3").get_rot());
        Assert.Equal(new Vector2(192, 128), item("item3").get_rt().sizeDelta);
        Assert.NotNull(inventory.manager.instance.get_item("1794745702318260094").prefab);
        Assert.Equal("", JObject.Parse(File.ReadAllText(Path.Combine(dir, "user", "auth")))["password"]);
    }

    [Fact]
    public void menu_opens_the_character_panel_and_back()
    {
        start();
        login();
        run("click button_character");
        Assert.Equal((1f, false), (alpha, panel("panel_menu")));
        run("click button_character");
        Assert.Equal((0f, true), (alpha, panel("panel_menu")));
    }

    [Fact]
    public void tab_shows_the_stash_frees_the_cursor_and_stops_the_player()
    {
        start();
        run("key Tab");
        // An open stash means alpha 1 and a confined cursor; moving forward for 0.3 s must leave
        // the player at z = 0.
        Assert.Equal((1f, CursorLockMode.Confined), (alpha, Cursor.lockState));
        run("move 0 1", "wait 0.3");
        Assert.Equal(0f, scene.find("player").transform.position.z);
    }

    [Fact]
    public void dragged_items_are_placed_turned_or_put_back_and_the_save_loop_sends_moves()
    {
        start();
        host.set(UnityEngine.Object.FindObjectOfType<profile.main>(), "save_interval", 0.5f);
        login();
        run("key Tab");
        // R pressed mid-drag turns item2 before it drops at tile (0, 2).
        drag(1, 0, tile(0, 2), "key R");
        Assert.Equal((new Vector2Int(0, 2), true), (item("item2").get_pos(), item("item2").get_rot()));
        Assert.True(host.run_until(() => sent("/client/game/profile/items/moving") == 1));
        // Neither drop is accepted, at tile (4, 1) or at (1000, 300), so item1 goes back to (0,
        // 0).
        drag(0, 0, tile(4, 1));
        drag(0, 0, "mouse 1000 300");
        Assert.Equal(new Vector2Int(0, 0), item("item1").get_pos());
        // After host.run(1) there is still one request, so the put-back drags send no move.
        host.run(1);
        Assert.Equal(1, sent("/client/game/profile/items/moving"));
        var moved = server_profile().inv.items.Single(i => i.id == "item2");
        Assert.Equal((0, 2, true), (moved.location.x, moved.location.y, moved.location.r));
    }

    [Fact]
    public void delete_removes_the_item_under_the_pointer_and_k_adds_one()
    {
        start();
        login();
        run(tile(2, 0), "key Delete");
        Assert.True(host.run_until(() => item("item2") == null));
        run("key K");
        // item_move is called straight on the profile, outside the stash UI, and the save below is
        // awaited by pumping frames.
        profile.main.Instance.item_move("item3", new inventory.item.action.to { id = "stash1", container = "main", location = new inventory.item.location { x = 5, y = 5 } });
        Assert.True(host.run_until(() => UnityEngine.Object.FindObjectsOfType<inventory.item.inventory>().Length == 3));
        var saving = profile.main.Instance.save();
        Assert.True(host.run_until(() => saving.IsCompleted));
        var items = server_profile().inv.items;
        Assert.Equal(5, items.Single(i => i.id == "item3").location.x);
        // (1, 0) is the tile item2 held before it was deleted.
        Assert.Equal(new[] { (0, 0), (1, 0) }, items.Where(i => i.tpl == "1794745481780136366").Select(i => (i.location.x, i.location.y)));
        Assert.DoesNotContain(items, i => i.id == "item2");
    }

    [Fact]
    public void keepalive_is_sent_again_after_its_interval()
    {
        start();
        host.set(net.client.Instance, "keepalive_interval", 0.3f);
        login();
        int before = sent("/client/game/keepalive");
        Assert.True(host.run_until(() => sent("/client/game/keepalive") >= before + 2, 5));
    }

    [Fact]
    public void logout_saves_clears_the_stash_and_shows_the_login_then_exit_quits()
    {
        start();
        run("toggle toggle_remember");
        login();
        Assert.Equal("secret", JObject.Parse(File.ReadAllText(Path.Combine(dir, "user", "auth")))["password"]);
        // The auth file holding a password must be readable and writable by its owner only.
        Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(Path.Combine(dir, "user", "auth")));
        var session = net.client.Instance.session_id;
        drag(0, 0, tile(9, 11));
        run("click button_logout");
        Assert.True(host.run_until(() => panel("panel_login")));
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<inventory.item.inventory>());
        Assert.Null(net.client.Instance.session_id);
        // The old session is put back on the manager to show that the server no longer accepts it.
        net.manager.set_sessid(session);
        Assert.Equal(401, net_tests.wait(net.manager.get<object>("/client/globals")).id);
        // The drag to tile (9, 11) reached the server, so logout saved before ending the session.
        Assert.Equal(9, server_profile().inv.items.Single(i => i.id == "item1").location.x);
        run("click button_exit");
        Assert.True(host.quit);
    }

    [Fact]
    public void logout_whose_save_fails_still_shows_the_login()
    {
        start();
        login();
        drag(0, 0, tile(9, 11));
        // Ending the session on the server first makes the save done by logout fail.
        net_tests.wait(net.manager.get<object>("/client/game/logout"));
        run("click button_logout");
        Assert.True(host.run_until(() => panel("panel_login")));
    }

    [Fact]
    public void player_walks_sprints_crouches_and_jumps_the_spinner_turns_and_the_wheel_scrolls()
    {
        start();
        Assert.NotEqual(Quaternion.identity, scene.find("spinner").transform.localRotation);
        var player = scene.find("player").transform;
        run("move 0 1", "wait 0.5");
        float walked = player.position.z;
        run("key LeftShift", "wait 0.5");
        // Sprinting for another 0.5 s must cover 1.3 to 2.2 times the walked distance.
        Assert.InRange(player.position.z - walked, walked * 1.3f, walked * 2.2f);
        run("key LeftShift", "key C", "wait 0.5");
        Assert.True(scene.find("player").GetComponent<CharacterController>().height < 1.4f);
        run("key Space", "wait 0.1");
        Assert.True(player.position.y > 0.2f);

        run("key Tab", tile(5, 8), "scroll -64");
        // ScrollRect here subtracts the wheel delta, so −64 moves the content up to 64.
        Assert.Equal(64f, scene.find("stash_content").transform.localPosition.y);
        // Pressing and dragging from y 128 to 256 is expected to leave the content where the wheel
        // put it.
        run("down", tile(5, 6), "up");
        Assert.Equal(64f, scene.find("stash_content").transform.localPosition.y);
    }
}
