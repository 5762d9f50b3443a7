/*
 * Keeps the player's profile data in a persistent singleton and syncs inventory changes with the
 * server. Move, add and remove requests become action objects in a queue. Add and remove flush the
 * queue at once, while moves wait for the timed save loop that load_data starts. A save posts the
 * whole queue, then builds objects for items the server added and destroys those it deleted; on
 * failure the sent actions go back to the queue. load_inventory builds the UI from the loaded item
 * list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using inventory.item;
using net;
using ui;
using action = inventory.item.action;

namespace profile {
    [System.Serializable]
    public class info {
        public string nickname;
        public int exp;
        public int lvl;
        public int reg_date;
    }

    [System.Serializable]
    public class inv {
        public save[] items;
        public string stash;
        public string equipment;
    }

    [System.Serializable]
    public class data {
        public string id;
        public info info;
        public inv inv;
    }
    
    public class main : MonoBehaviour {
        private List<action.is_action> actions = new List<action.is_action>();
        
        [SerializeField] private float save_interval = 60f;
        
        public static main Instance;
        [SerializeField] public data data;
        
        private Coroutine save_co = null;

        void Awake() {
            if(Instance != null && Instance != this) {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy() {
            stop_save();
            if(Instance == this) {
                Instance = null;
            }
        }
        
        public void start_save() {
            if (save_co != null) {
                return;
            }
            save_co = StartCoroutine(save_loop());
        }
        
        public void stop_save() {
            if (save_co == null) {
                return;
            }
            StopCoroutine(save_co);
            save_co = null;
        }

        private IEnumerator save_loop() {
            // One wait object serves every cycle; real time keeps saving while Time.timeScale is
            // zero.
            WaitForSecondsRealtime wait = new WaitForSecondsRealtime(save_interval);

            while (true) {
                yield return wait;
                save();
            }
        }

        private void Update() {
            if (Input.GetKeyDown(KeyCode.K)) {
                // The K and S keys request fixed item templates into the stash's main slot.
                item_add("1794745481780136366", data.inv.stash, "main");
            }
            
            if (Input.GetKeyDown(KeyCode.S)) {
                item_add("1794745598025122800", data.inv.stash, "main");
            }
        }

        public void load_data(data d) {
            this.data = d;
            // Logging out stops the loop; each call to load_data adds another handler to
            // on_logout.
            client.Instance.on_logout += stop_save;
            start_save();
        }

        public async Task save() {
            if (actions.Count == 0) return;
            // Actions queued while this request is under way wait for the next save.
            var sent = actions;
            actions = new List<action.is_action>();
            net.models.api_resp<response> r = await manager.post<response>("/client/game/profile/items/moving", sent);
            // A nonzero r.id counts as failure. The batch goes back ahead of newer actions to keep
            // their order: if [move A] fails while [add B] was queued, the queue becomes [move A,
            // add B].
            if (r.id != 0) {
                Debug.LogErrorFormat("err: {0}", r.msg);
                actions.InsertRange(0, sent);
                return;
            }

            // Added items go through load_item, the same path as the initial load.
            foreach (save i in r.data.add) {
                load_item(i);
            }

            foreach (string id in r.data.del) {
                inventory.manager.instance.delete_item(id);
            }
        }

        public void load_inventory() {
            // Needs a character object in the scene, and needs the manager's item templates to be
            // set.
            FindObjectOfType<character>().init();
            foreach (save item in this.data.inv.items) {
                load_item(item);
            }
        }

        private inventory.item.inventory load_item(save item) {
            // tpl picks the template, and the save's own id becomes the instance id that later
            // moves and deletes refer to.
            inventory.item.data item_data = inventory.manager.instance.get_item(item.tpl);

            instance i = new instance(item.id, item_data);
            inventory.item.inventory item_object = inventory.manager.instance.create_item();
            item_object.init(i);

            inventory.manager.instance.place_item(item_object, item.parent_id, item.slot_id, item.location);

            return item_object;
        }
        
        /// <summary>
        /// Being async void, the caller continues before any save it triggers completes.
        /// </summary>
        private async void action_add(action.is_action a) {
            actions.Add(a);
            
            // Only add and remove flush at once; moves stay queued until the next timed save or
            // one of these.
            if(a.action == "add" || a.action == "remove") {
                await save();
            }
        }
        
        public void item_move(string item, action.to to) {
            action.move a = new action.move();
            a.action = "move";
            a.item = item;
            a.to = to;
            
            action_add(a);
        }

        public void item_add(string item, string parent, string slot) {
            action.add a = new action.add();
            a.action = "add";
            a.item = item;
            a.parent = parent;
            a.slot = slot;
            
            action_add(a);
        }

        public void item_remove(string item) {
            action.remove a = new action.remove();
            a.action = "remove";
            a.item = item;

            action_add(a);
        }

        public data get_data() {
            return data;
        }
    }
}
