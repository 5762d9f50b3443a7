// Stand-in for the engine's asset bundles and textures. A bundle file here is a text file that
// names one GameObject a line; a texture keeps only the size read from a PNG's header.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    // Operations here end as they start, so a handler is always added after completion and
    // called at once, as the engine does then.
    public class AsyncOperation
    {
        public event Action<AsyncOperation> completed { add => value(this); remove { } }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object[] allAssets { get; internal set; }
        public Object asset => allAssets.FirstOrDefault();
    }

    public class AssetBundle : Object
    {
        internal static HashSet<string> loaded = new HashSet<string>();
        GameObject[] assets;
        string path;

        // A missing file, or one whose bundle is still loaded, loads as null.
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            path = Path.GetFullPath(path);
            return new AssetBundleCreateRequest {
                assetBundle = !File.Exists(path) || !loaded.Add(path) ? null : new AssetBundle {
                    path = path,
                    assets = File.ReadAllLines(path).Where(l => l.Trim() != "").Select(l => host.make_prefab(new GameObject(l.Trim()))).ToArray()
                }
            };
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) => new AssetBundleRequest { allAssets = assets.Where(a => a is T && a.name == name).ToArray() };
        public AssetBundleRequest LoadAllAssetsAsync<T>() => new AssetBundleRequest { allAssets = assets.Where(a => a is T).ToArray() };
        public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var a in assets) a.destroyed = true;
            loaded.Remove(path);
            destroyed = true;
        }
    }

    public enum TextureFormat { RGBA32 }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        // False for anything but a PNG.
        public bool LoadImage(byte[] data)
        {
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data.Length < 24 || !data.Take(8).SequenceEqual(signature)) return false;
            width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            return true;
        }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { rect = rect };
    }
}
