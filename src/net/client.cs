/*
 * Drives the session with the game server through the static net.manager. login stores the session
 * id and starts a keepalive coroutine; loading fetches globals, item definitions and the profile
 * in that order; logout saves, ends the server session and tears down items and bundles. One
 * instance persists across scene loads, and any later one destroys itself.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using profile;
using UnityEngine;
using System.Collections;
using Debug = UnityEngine.Debug;
using net.models;
using inventory.item;
using System.Collections.Generic;

namespace net
{ 
	public class client : MonoBehaviour 
	{
		public static client Instance { get; private set; }
		public string session_id { get; private set; }

		public event Action on_loading_end;
		public event Action on_logout;

		// keepalive 키프 얼라이브 설정
		[SerializeField]
		private float keepalive_interval = 60f;
		private Coroutine keepalive_co;

		private void Awake(){
			if (Instance != null && Instance != this) {
				Destroy (gameObject);
				return;
			}
			Instance = this;
			DontDestroyOnLoad (gameObject);
		}
		/// <summary>
		/// logout is started here without being awaited.
		/// </summary>
		private void OnDestroy(){
			stop_keepalive ();
			if (Instance == this){ Instance = null; }
			logout ();
		}

		// keepalive loop 키프 얼라이브 반복문
		public void start_keepalive (){
			// Prevents a second coroutine; stop_keepalive clears the handle so it can start again.
			if (keepalive_co != null){ return; }
			keepalive_co = StartCoroutine (keepalive_loop ());
		}
		public void stop_keepalive (){
			if (keepalive_co == null){ return; }
			StopCoroutine (keepalive_co);
			keepalive_co = null;
		}
		private IEnumerator keepalive_loop() {
			// WaitForSecondsRealtime ignores Time.timeScale, and the interval is read once when
			// the loop starts; keepalive is called without awaiting, so each call runs on its own.
			var wait = new WaitForSecondsRealtime(keepalive_interval);
			while (true) {
				yield return wait;
				keepalive ();
			}
		}
		public async Task keepalive(){
			// Up to five attempts, each after a one-second wait, stopping at the first reply with
			// id 0.
			for (int i = 0; i< 5; i++){
				await Task.Delay (1000);
				var response = await manager.get<object> ("/client/game/keepalive");
				if (response.id == 0){ break; }
			}
		}

		// validate game version 게임 버젼 확인
		public async Task<bool> validate_version(){
			var resp = await manager.post<object>("/client/game/version/validate", new ver_validate() {
				major = "0",
				minor = "0",
				build = "0"
			});
			return resp.id == 0;
		}

		// login profile 프로필 로그인
		[Serializable]
		private class logout_data {
			[JsonProperty("session_id")]
			public string session_id;
		}
		[Serializable]
		private class ver_validate {
			[JsonProperty("major")]
			public string major;

			[JsonProperty("minor")]
			public string minor;

			[JsonProperty("build")]
			public string build;
		}
		public async Task<net.models.api_resp<string>> login(string email, string password) {
			net.models.login_req request = new net.models.login_req() {
				email = email,
				password = password,
			};

			var response = await manager.post<string>("/launcher/profile/login", request);

			// Only a successful login stores the session and sets the SESSID cookie used by every
			// later request; the response is returned either way so the caller can read msg.
			if (response.id == 0) {
				session_id = response.data;
				manager.set_sessid (response.data);
				start_keepalive ();
			}
			return response;
		}
		public async Task<bool> logout() {
			stop_keepalive ();
			if (string.IsNullOrEmpty (session_id)) {
				return false;
			}

			// Saving is stopped and a final save completes before the server session ends; if the
			// server refuses logout, false is returned and the session id stays set.
			main.Instance.stop_save ();
			await main.Instance.save();
			var response = await manager.get<object> ("/client/game/logout");
			if (response.id != 0) {
				return false;
			}
			// Item objects are destroyed before unload_bundles, which destroys the assets loaded
			// from the bundles.
			var items = FindObjectsOfType<inventory.item.inventory> ();
			foreach (var i in items) {
				Destroy (i.gameObject);
			}
			inventory.loader.unload_bundles();
			manager.clear_sessid ();
			session_id = null;
			on_logout?.Invoke ();
			return true;
		}

		// loading data 로딩 데이터
		public async Task<bool> loading(){
			// Only the id of the globals reply is checked; its data is not used here.
			var response = await manager.get<object> ("/client/globals");
			if (response.id != 0) {
				return false;
			}

			if (!await load_items ()) {
				return false;
			}

			var response_profile = await manager.get<profile.data> ("/client/game/profile/list");
			if (response_profile.id != 0) {
				return false;
			}

			// The profile is loaded before the inventory, and on_loading_end fires only after
			// both.
			main.Instance.load_data (response_profile.data);
			main.Instance.load_inventory ();
			on_loading_end?.Invoke ();

			return true;
		}
		private async Task<bool> load_items(){
			var item_resp = await manager.get<Dictionary<string, json>> ("/client/items");
			if (item_resp.id != 0) {
				return false;
			}

			var items = await inventory.loader.items_load (item_resp.data);
			inventory.manager.instance.set_items (items);
			return true;
		}
	}
}
