/*
 * Drives the start-up flow: shows the loading panel while the server is pinged and its version
 * checked, then the login panel, prefilled from a saved JSON file if one exists. Submitting logs
 * in, saves the credentials, then waits for loading before opening the menu. Logout closes all
 * panels, awaits the server logout and returns to login.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ui
{
    public class login : MonoBehaviour
    {
        [Serializable] class login_data
        {
            [JsonProperty("email")] public string email;
            [JsonProperty("password")] public string password;
            [JsonProperty("remember")] public bool remember;
        }

        [SerializeField] TMP_InputField input_email;
        [SerializeField] TMP_InputField input_password;
        [SerializeField] Button button_next;
        [SerializeField] Button button_exit;

        [SerializeField] TextMeshProUGUI text_err;
        [SerializeField] TextMeshProUGUI text_loading;

        [SerializeField] Toggle toggle_remember;

        private string path_auth_save;

        panels panel;

        async void Start()
        {
            panel = GetComponent<panels>();

            path_auth_save = Path.Combine(Application.persistentDataPath, "auth");

            panel.open_loading();
            text_loading.gameObject.SetActive(false);
            await net.client.Instance.keepalive();
            // A failed version check returns before the buttons get their listeners, leaving the
            // loading panel up.
            if(!await net.client.Instance.validate_version()) return;

            panel.open_login();
            
            button_next.onClick.AddListener(on_next);
            button_exit.onClick.AddListener(on_exit);

            // Without a saved file the fields keep their scene values.
            if(File.Exists(path_auth_save))
            {
                var data = File.ReadAllText(path_auth_save);
                var login_data = JsonConvert.DeserializeObject<login_data>(data);
                input_email.text    = login_data.email;
                input_password.text = login_data.password;
                toggle_remember.isOn = login_data.remember;
            }
        }

        public async void on_next()
        {
            var resp = await net.client.Instance.login(input_email.text, input_password.text);

            // Any nonzero id is a failed login; its message is shown and nothing is saved.
            if(resp.id!=0)
            {
                Debug.LogFormat("{0}", resp.msg);
                text_err.text = resp.msg;
                return;
            }

            save_credentials();
            text_err.text = "";

            panel.open_loading();
            text_loading.gameObject.SetActive(true);
            // If loading fails, the loading panel stays open.
            if(!await net.client.Instance.loading()) return;

            panel.open_menu();
        }

        public async void on_logout()
        {
            panel.close_all();
            await net.client.Instance.logout();
            panel.open_login();
        }

        public void on_exit()
        {
            Application.Quit();
        }

        private void save_credentials()
        {
            // The email and remember flag are always saved, but the password only when remember is
            // on, else an empty string, so a later Start fills in an empty password field.
            var data = new login_data{
                email       = input_email.text,
                password    = toggle_remember.isOn ? input_password.text : "",
                remember    = toggle_remember.isOn,
            };
            var json_data = JsonConvert.SerializeObject(data);

            // CreateText creates or overwrites the file before the mode is set.
            var sw = File.CreateText(path_auth_save);
            // Only the user may read the file, as it can hold the password.
            if(!OperatingSystem.IsWindows())
                File.SetUnixFileMode(path_auth_save, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            sw.Write(json_data);
            sw.Close();
        }
    }
}
