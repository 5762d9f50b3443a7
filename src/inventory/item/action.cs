/*
 * Shapes of the inventory actions that profile.main queues and posts to the server; each carries
 * an action string naming its kind, the item id and, for move and add, where the item goes.
 */
using UnityEngine;

namespace inventory.item {
    [System.Serializable]
    public class action {
        [System.Serializable]
        public class to {
            public string id;
            public string container;
            public location location;
        }

        public abstract class is_action {
            public string action;
        }
        
        [System.Serializable]
        public class move : is_action {
            public string item;
            public to to;
        }

        [System.Serializable]
        public class add : is_action {
            public string item;
            public string parent;
            public string slot;
        }

        [System.Serializable]
        public class remove : is_action {
            public string item;
        }
    }
}
