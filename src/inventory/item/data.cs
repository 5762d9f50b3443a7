/*
 * Serializable item shapes. save, with location and upd, describes one stored item as profile data
 * and server replies carry it, and response lists items to add and ids to delete after a save.
 * data is an item template with Unity assets, json holds a template as text with width and height
 * in place of size, and instance pairs an item id with its template.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace inventory.item {
    [System.Serializable]
    public class location {
        public int x;
        public int y;
        /// <summary>
        /// Set when the item lies rotated; manager.place_item rotates the object for it, swapping
        /// width and height on the grid.
        /// </summary>
        public bool r;
    }
    
    [System.Serializable]
    public class upd {
        public int stack_obj_count;
    }
    
    [System.Serializable]
    public class save {
        public string id;
        /// <summary>
        /// Template key that manager.get_item looks up to find the item's data.
        /// </summary>
        public string tpl;
        public string parent_id;
        public string slot_id;
        public location location;
        
        public upd upd;
    }

    [System.Serializable]
    public class response {
        public save[] add;
        public string[] del;
    }
    
    [System.Serializable]
    public class data {
        public string id;
        public string item_name;
        public string short_name;
        public string description;

        public string bg_color;
        public GameObject prefab;
        public Sprite icon;

        public float weight = 1f;
        public Vector2Int size = new Vector2Int(1, 1);

        public int stack_obj_max = 1;
        public int stack_obj_count = 1;
    }
    
    public class json {
        [JsonProperty("name")]
        public string item_name;
        public string short_name;
        public string description;
        public string bg_color;
        public string prefab;
        public string icon;
    
        public float weight = 1f;
        public int width = 1;
        public int height = 1;

        public int stack_obj_max = 1;
        public int stack_obj_count = 1;
    }
    
    [System.Serializable]
    public class instance {
        public string id;
        public data d;

        public instance(string _id, data _d) {
            this.id = _id;
            this.d = _d;
        }
    }
}
