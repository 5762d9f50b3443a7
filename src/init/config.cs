/*
 * On Awake, reads client.config.json from the folder above Application.dataPath and passes its
 * protocol, address and port to net.manager's setters; a missing file logs an error and leaves
 * those settings unchanged.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace init {
    public class config : MonoBehaviour {
        private string path;
        
        private class client_config {
            public string proto;
            public string ip;
            public int port;
        }
        
        private void Awake() {
            path = System.IO.Path.Combine(Application.dataPath, "..", "client.config.json");

            if (!System.IO.File.Exists(path)) {
                Debug.LogErrorFormat("no such file {0}", path);
                return;
            }

            string text = System.IO.File.ReadAllText(path);
            client_config cfg = JsonConvert.DeserializeObject<client_config>(text);
            net.manager.set_protocol(cfg.proto);
            net.manager.set_ip(cfg.ip);
            net.manager.set_port(cfg.port);
        }
    }
}
