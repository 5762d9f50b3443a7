/*
 * Drives the stash grid, item rotation, player movement and asset loader directly, outside any
 * scene, and checks positions, sizes and speeds against worked numbers at 64 units a tile. xUnit
 * builds a new instance per test, so host.start runs before each one, while the static data_path
 * folder is shared by all tests of the class. The item helper gives each item object a child icon
 * Image before init.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Threading.Tasks;
using inventory;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The project's stash, movement and loader on the engine stand-in. Its state is global, so each
// test starts a new host session.
public class engine_tests
{
    static readonly string data_path = Directory.CreateTempSubdirectory().FullName;

    public engine_tests() => host.start(typeof(net.client).Assembly, data_path, Path.Combine(data_path, "user"));

    static inventory.item.inventory item(int w, int h)
    {
        var go = new GameObject("item", typeof(RectTransform));
        var icon = new GameObject("icon", typeof(RectTransform), typeof(Image));
        icon.transform.SetParent(go.transform);
        var i = go.AddComponent<inventory.item.inventory>();
        host.set(i, "icon", icon.GetComponent<Image>());
        i.init(new inventory.item.instance("id", new inventory.item.data { size = new Vector2Int(w, h) }));
        return i;
    }

    [Fact]
    public void grid_places_takes_and_turns_items()
    {
        var g = new GameObject("grid", typeof(RectTransform), typeof(grid)).GetComponent<grid>();
        g.init(4, 3);
        var a = item(2, 2);
        Assert.True(g.place_item(a, new Vector2Int(1, 1)));
        // Tile (1, 1) at 64 units a tile: x = 1 × 64 = 64, and y goes down, giving −64.
        Assert.Equal(new Vector3(64, -64, 0), a.transform.localPosition);
        Assert.False(g.place_item(item(1, 1), new Vector2Int(2, 2)));
        Assert.False(g.place_item(item(1, 2), new Vector2Int(3, 2)));
        Assert.False(g.place_item(item(1, 1), new Vector2Int(-1, 0)));

        Assert.Same(a, g.take_item(new Vector2Int(2, 2)));
        Assert.True(g.is_space_available(new Vector2Int(0, 0), new Vector2Int(4, 3)));

        var tall = item(1, 4);
        // A 1×4 item is too tall for three rows upright, so insert_item is expected to turn it to
        // 4×1 at the origin.
        Assert.True(g.insert_item(tall));
        Assert.True(tall.get_rot());
        Assert.Equal(new Vector2Int(0, 0), tall.get_pos());
        Assert.False(g.insert_item(item(4, 3)));

        g.transform.localPosition = new Vector3(100, 500, 0);
        // Pointer minus grid origin is (150, −70); 150 / 64 gives column 2 and 70 / 64 gives row
        // 1.
        Assert.Equal(new Vector2Int(2, 1), g.get_tile_pos(new Vector2(250, 430)));
    }

    [Fact]
    public void item_rotate_swaps_its_size_from_the_template()
    {
        var i = item(2, 3);
        // rotate returns the new turned state, true then false, and the second call brings the
        // size back to the template's 2×3.
        Assert.True(i.rotate());
        Assert.Equal(new Vector2Int(3, 2), i.get_size());
        // 3 × 64 by 2 × 64.
        Assert.Equal(new Vector2(192, 128), i.get_rt().sizeDelta);
        Assert.False(i.rotate());
        Assert.Equal(new Vector2Int(2, 3), i.get_size());
    }

    [Fact]
    public void movement_sprint_and_crouch_exclude_each_other_and_jump_needs_ground()
    {
        var go = new GameObject("player", typeof(CharacterController));
        var m = new entity.movement(go.transform, go.GetComponent<CharacterController>());
        // Crouch is ignored while sprinting, so the sprint speed of 5 stays; once sprint is
        // toggled off, crouch takes and the next sprint is ignored, giving 2.
        m.sprint();
        m.crouch();
        Assert.Equal(5f, m.get_speed());
        m.sprint();
        m.crouch();
        m.sprint();
        Assert.Equal(2f, m.get_speed());

        host.step();
        m.jump();
        m.move(new Vector2(0, 0));
        Assert.Equal(0f, go.transform.position.y);
        float top = 0;
        for (int i = 0; i < 90; i++)
        {
            host.step();
            // The jump at step 10 comes while airborne, so the peak is expected to stay one jump
            // high rather than two.
            if (i == 1 || i == 10) m.jump();
            m.move(new Vector2(0, 0));
            top = Math.Max(top, go.transform.position.y);
        }
        Assert.InRange(top, 0.9f, 1.2f);
    }

    [Fact]
    public async Task loader_keeps_to_its_folder_and_loads_bundles_and_icons()
    {
        var dir = Directory.CreateDirectory(Path.Combine(data_path, "StreamingAssets", "windows")).FullName;
        File.WriteAllText(Path.Combine(dir, "crate.bundle"), "lid\nbox\n");
        var png = new byte[24];
        new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }.CopyTo(png, 0);
        BinaryPrimitives.WriteInt32BigEndian(png.AsSpan(16), 128);
        BinaryPrimitives.WriteInt32BigEndian(png.AsSpan(20), 64);
        File.WriteAllBytes(Path.Combine(dir, "icon.png"), png);
        // A copy one folder up makes ../icon.png name a real file, so a null icon shows that a
        // path outside windows is refused, not merely missing.
        File.WriteAllBytes(Path.Combine(data_path, "StreamingAssets", "icon.png"), png);

        var outside = await loader.item_load(new inventory.item.json { prefab = "../windows/../crate.bundle", icon = "../icon.png" });
        Assert.Null(outside.prefab);
        Assert.Null(outside.icon);

        var loaded = await loader.item_load(new inventory.item.json { prefab = "crate.bundle", icon = "icon.png" });
        Assert.Equal("lid", loaded.prefab.name);
        Assert.Equal(new Rect(0, 0, 128, 64), loaded.icon.rect);
        Assert.Null((await loader.item_load(new inventory.item.json { icon = "missing.png" })).icon);
    }
}
