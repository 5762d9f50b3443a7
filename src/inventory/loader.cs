/*
 * Builds item definitions from JSON entries, loading each item's prefab from an AssetBundle and
 * its icon from an image file, both under StreamingAssets/windows. items_load awaits item_load for
 * one entry at a time. load_prefab keeps bundles in a static dictionary keyed by full path until
 * unload_bundles unloads them all. resolve_path turns each relative path into a full path and
 * returns null for any that leaves the base folder.
 */
using System;
using System.IO; 
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using inventory.item;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace inventory 
{
	public static class async_op_ext
	{
		/// <summary>
		/// Lets code await a Unity AsyncOperation: the completed event resolves a
		/// TaskCompletionSource, and that task's awaiter is returned.
		/// </summary>
		public static System.Runtime.CompilerServices.TaskAwaiter GetAwaiter(this AsyncOperation op) {
			var tcs = new System.Threading.Tasks.TaskCompletionSource<object> ();
			op.completed += (_) => tcs.SetResult(null);
			return ((System.Threading.Tasks.Task)tcs.Task).GetAwaiter ();
		}
	}
	public static class loader 
	{
		private static string platform_dir = "windows";
		private static Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();

		public static async System.Threading.Tasks.Task<Dictionary<string, data>> items_load(Dictionary<string, json> data){
			var dict = new Dictionary<string, data> ();
			foreach (var pair in data) {
				var item = await item_load (pair.Value);
				// The dictionary key becomes the item's id and is also the key of the result.
				item.id = pair.Key;
				dict [pair.Key] = item;
			}
			return dict;
		}
		public static void unload_bundles(){
			foreach (var bundle in bundles.Values) {
				// Unload(true) also destroys the objects already loaded from each bundle.
				if (bundle != null){ bundle.Unload (true); }
			}
			bundles.Clear ();
		}
		public static async System.Threading.Tasks.Task<item.data> item_load(item.json data) {
			var item = new item.data {
				item_name = data.item_name,
				short_name = data.short_name,
				description = data.description,
				bg_color = data.bg_color,
				weight = data.weight,
				size = new Vector2Int(data.width, data.height),
				stack_obj_max = data.stack_obj_max,
				stack_obj_count = data.stack_obj_count,
				prefab = await load_prefab (data.prefab),
				icon = load_icon (data.icon)
			};
			return item;
		}
		private static async System.Threading.Tasks.Task<GameObject> load_prefab(string p){
			if (string.IsNullOrEmpty (p)) { return null; }
			string path = resolve_path (p);
			if (path == null) {
				Debug.LogErrorFormat ("bundle path outside of asset folder: {0}", p);
				return null;
			}

			// A file loads only once while its bundle stays loaded, so items that share it
			// share the bundle.
			if (!bundles.TryGetValue (path, out var bundle)) {
				var bundle_request = AssetBundle.LoadFromFileAsync (path);
				await bundle_request;
				bundle = bundle_request.assetBundle;
			}
			if (bundle == null){
				Debug.LogErrorFormat ("failed to load bundle {0}", p);
				return null;
			}

		// getting the bundle item during loading_end stage in application lifetime isn't 
		// recommended, caching it at the loading would be better option
			string name = Path.GetFileNameWithoutExtension (p);
			// The asset is looked up by the file name without extension, e.g. "items/rifle.bundle"
			// looks for "rifle"; if none matches, the first GameObject in the bundle is used.
			var asset_request = bundle.LoadAssetAsync<GameObject>(name);
			await asset_request;

			var item = asset_request.asset as GameObject;
			if (item == null) {
				await bundle.LoadAllAssetsAsync<GameObject> ();
				item = bundle.LoadAllAssets<GameObject> ().FirstOrDefault ();
			}
			if (item == null) {
				Debug.LogErrorFormat ("no gameobject in the {0} bundle", p);
				bundle.Unload (true);
				return null;
			}
			// Cached only after a GameObject was found, so a bundle without one is not kept.
			bundles [path] = bundle;
			
			return item;
		}
		private static Sprite load_icon(string p){
			if (string.IsNullOrEmpty (p)) { return null; }
			string path = resolve_path (p);
			if (path == null) {
				Debug.LogErrorFormat("icon path outside of asset folder: {0}", p);
				return null;
			}
			if (!File.Exists(path)) {
				Debug.LogErrorFormat("icon not found: {0}", path);
				return null;
			}
			var bytes = File.ReadAllBytes(path);
			// The 2x2 size is temporary: LoadImage resizes the texture to the decoded image and
			// returns false when the bytes cannot be decoded. The sprite covers the whole texture
			// with a centred pivot.
			var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
			if (!texture.LoadImage(bytes)) {
				return null;
			}
			return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		}
		private static string resolve_path(string p){
			string base_dir = Path.GetFullPath (Path.Combine (Application.streamingAssetsPath, platform_dir));
			string path = Path.GetFullPath (Path.Combine (base_dir, p));
			// The trailing separator stops a sibling folder such as "windows2" from passing the
			// prefix test; GetFullPath has already resolved ".." segments, and an absolute p makes
			// Path.Combine return p itself, so both cases are checked here.
			string prefix = base_dir.EndsWith (Path.DirectorySeparatorChar.ToString ()) ? base_dir : base_dir + Path.DirectorySeparatorChar;
			if (!path.StartsWith (prefix, StringComparison.Ordinal)) { return null; }
			return path;
		}
	}
}
