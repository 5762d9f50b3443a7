// Plays the engine's part for the game on the engine stand-in: builds the scene that the scripts
// expect, runs frames and takes the user's commands from standard input, one a line.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class program
{
    // From the repository root, after the server: dotnet run --project example
    public static void Main()
    {
        host.start(typeof(net.client).Assembly, "src", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Program"));
        scene.build();
        var lines = new BlockingCollection<string>();
        new Thread(() => {
            for (string line; (line = Console.ReadLine()) != null;) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        double wait_until = 0;
        while (!host.quit)
        {
            if (clock.Elapsed.TotalSeconds >= wait_until)
            {
                if (lines.TryTake(out var line)) wait_until = clock.Elapsed.TotalSeconds + scene.command(line);
                else if (lines.IsCompleted) break;
            }
            host.step();
        }
    }
}

public static class scene
{
    static GameObject ui(string name, GameObject parent, float x, float y, float w, float h, params Type[] components)
    {
        var g = new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray());
        g.transform.SetParent(parent?.transform);
        g.transform.localPosition = new Vector3(x, y, 0);
        ((RectTransform)g.transform).sizeDelta = new Vector2(w, h);
        return g;
    }

    static GameObject button(string name, GameObject parent, float x, float y) => ui(name, parent, x, y, 150, 40, typeof(Button));

    // The scene as the engine would load it: every serialized field that the scripts read is set.
    public static void build()
    {
        var item_prefab = host.make_prefab(ui("item", null, 0, 0, 64, 64));
        var icon = ui("icon", item_prefab, 0, 0, 64, 64, typeof(Image));
        var background = ui("background", item_prefab, 0, 0, 64, 64, typeof(Image));
        var item_script = item_prefab.AddComponent<inventory.item.inventory>();
        host.set(item_script, "icon", icon.GetComponent<Image>());
        host.set(item_script, "background", background.GetComponent<Image>());

        var game = new GameObject("game", typeof(init.config), typeof(net.client), typeof(profile.main), typeof(inventory.manager));
        host.set(game.GetComponent<inventory.manager>(), "item_prefab", item_prefab);

        var canvas = ui("canvas", null, 0, 720, 1280, 720, typeof(ui.panels), typeof(ui.login), typeof(ui.menu), typeof(ui.input));
        var login = ui("panel_login", canvas, 0, 0, 1280, 720);
        var login_script = canvas.GetComponent<ui.login>();
        host.set(login_script, "input_email", ui("input_email", login, 480, -250, 320, 40, typeof(TMP_InputField)).GetComponent<TMP_InputField>());
        host.set(login_script, "input_password", ui("input_password", login, 480, -300, 320, 40, typeof(TMP_InputField)).GetComponent<TMP_InputField>());
        host.set(login_script, "toggle_remember", ui("toggle_remember", login, 480, -350, 320, 30, typeof(Toggle)).GetComponent<Toggle>());
        host.set(login_script, "button_next", button("button_next", login, 480, -400).GetComponent<Button>());
        host.set(login_script, "button_exit", button("button_exit", login, 650, -400).GetComponent<Button>());
        host.set(login_script, "text_err", ui("text_err", login, 480, -450, 320, 40, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());

        var loading = ui("panel_loading", canvas, 0, 0, 1280, 720);
        host.set(login_script, "text_loading", ui("text_loading", loading, 540, -300, 200, 40, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
        host.set(ui("spinner", loading, 608, -360, 64, 64, typeof(spinner)).GetComponent<spinner>(), "speed", 180f);

        var menu = ui("panel_menu", canvas, 0, 0, 1280, 720);
        var menu_script = canvas.GetComponent<ui.menu>();
        foreach (var (name, y) in new[] { ("button_menu", -250), ("button_character", -300), ("button_logout", -350), ("button_exit", -400) })
            host.set(menu_script, name, button(name, menu, 565, y).GetComponent<Button>());
        host.set(menu_script, "login_manager", login_script);

        var character = ui("panel_character", canvas, 0, 0, 1280, 720, typeof(CanvasGroup), typeof(ui.character));
        var scroll = ui("stash_scroll", character, 40, -40, 660, 640, typeof(inventory.scroll_rect));
        var content = ui("stash_content", scroll, 0, 0, 660, 640);
        scroll.GetComponent<inventory.scroll_rect>().content = (RectTransform)content.transform;
        var stash = ui("stash", content, 8, -8, 640, 768, typeof(inventory.grid));
        var character_script = character.GetComponent<ui.character>();
        host.set(character_script, "sel_item_parent", ui("sel_item_parent", character, 0, 0, 0, 0).transform);
        host.set(character_script, "stash", stash.GetComponent<inventory.grid>());
        host.set(character_script, "stash_data", new inventory.grid.data { id = "stash", size_x = 10, size_y = 12 });
        host.set(character_script, "stash_scroll", scroll.GetComponent<inventory.scroll_rect>());
        host.set(character_script, "stash_content", content.transform);

        var panels = canvas.GetComponent<ui.panels>();
        (panels.panel_login, panels.panel_loading, panels.panel_menu, panels.panel_character) = (login, loading, menu, character);
        host.set(canvas.GetComponent<ui.input>(), "inventory_panel", character);

        var player = new GameObject("player", typeof(CharacterController), typeof(player.manager));
        var controller = player.GetComponent<CharacterController>();
        (controller.height, controller.center) = (1.7f, new Vector3(0, 0.85f, 0));
        var look_target = new GameObject("look_target");
        look_target.transform.SetParent(player.transform);
        look_target.transform.localPosition = new Vector3(0, 1.6f, 0);
        host.set(player.GetComponent<player.manager>(), "look_target", look_target.transform);
    }

    // An object by name or path.
    public static GameObject find(string name) => host.scene(false).FirstOrDefault(e => e.path == name || e.obj.name == name).obj;

    // Runs one command; gives the seconds to wait before the next.
    public static float command(string line)
    {
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        float number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        switch (words.FirstOrDefault())
        {
            case "type": find(words[1]).GetComponent<TMP_InputField>().text = words.Length > 2 ? words[2] : ""; break;
            case "click": find(words[1]).GetComponent<Button>().onClick.Invoke(); break;
            case "toggle": var t = find(words[1]).GetComponent<Toggle>(); t.isOn = !t.isOn; break;
            case "key": host.press_key(Enum.Parse<KeyCode>(words[1])); break;
            case "mouse": host.pointer(new Vector2(number(1), number(2))); break;
            case "down": host.button(true); break;
            case "up": host.button(false); break;
            case "scroll": host.scroll(number(1)); break;
            case "move": host.move(new Vector2(number(1), number(2))); break;
            case "look": host.look(new Vector2(number(1), number(2))); break;
            case "wait": return number(1);
            case "show": show(); break;
            case "quit": Application.Quit(); break;
            case null: break;
            default: Console.WriteLine($"unknown command: {line}"); break;
        }
        return 0;
    }

    // Stands in for the screen.
    static void show()
    {
        foreach (var (path, g) in host.scene(true))
        {
            var line = $"{path} at {g.transform.position}";
            if (g.transform is RectTransform r) line += $" size {r.sizeDelta}";
            if (!g.transform.localRotation.Equals(Quaternion.identity)) line += $" turned {g.transform.localRotation}";
            if (g.GetComponent<TMP_InputField>() is TMP_InputField input) line += $" text \"{input.text}\"";
            if (g.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI text) line += $" text \"{text.text}\"";
            if (g.GetComponent<CanvasGroup>() is CanvasGroup group) line += $" alpha {group.alpha}";
            if (g.GetComponent<Toggle>() is Toggle toggle) line += $" isOn {toggle.isOn}";
            Console.WriteLine(line);
        }
        Console.WriteLine($"cursor {Cursor.lockState}");
    }
}
