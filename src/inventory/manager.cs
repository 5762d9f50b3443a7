/*
 * A single persistent inventory controller that drags items between grids with the mouse and
 * applies server changes to the UI. Grids report the hovered grid through set_grid. A left press
 * takes the item under the cursor and records its grid, cell and rotation, and while held the item
 * follows the cursor. Release either places it and queues a move on profile.main, or returns it.
 * place_item, create_item and delete_item build, position and destroy item objects for
 * profile.main.
 */
using System.Collections.Generic;
using UnityEngine;
using inventory.item;
using UnityEngine.InputSystem;
using System;

namespace inventory {
    public class manager : MonoBehaviour {
        public static manager instance { get; private set; }

        private grid last_grid = null;
        private Vector2Int last_pos;
        private bool last_rot;

        private grid sel_grid = null;
        private item.inventory sel_item;
        private RectTransform sel_item_rt;
        [SerializeField] private GameObject item_prefab;
        private Transform sel_item_parent;

        private Dictionary<string, item.data> items = null;

        private RectTransform rt;
        private input_actions input;
        
        public event Action on_item_place;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void reset_static() {
            instance = null;
        }

        private void Awake() {
            // A later copy destroys itself, so the first stays the instance across scene loads.
            if(instance != null && instance != this) {
                Destroy(gameObject);
                return;
            }

            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    
        public void Start() {
            rt = GetComponent<RectTransform>();
        }

        void Update() {
            Vector2Int grid_pos = new Vector2Int(-1, -1);
            if(sel_grid != null) {
                grid_pos = sel_grid.get_tile_pos(Input.mousePosition);
            }

            if(Input.GetMouseButtonDown(0)) {
                // take item from grid
                if (sel_grid == null) return;
                
                // A null result, as for an empty cell, means nothing is picked up.
                item.inventory i = sel_grid.take_item(grid_pos);
                if (i == null) return;
                
                set_item(i);
                last_grid = sel_grid;
                // The origin is recorded at pickup, so a failed drop can restore the item with its
                // starting rotation.
                last_pos = sel_item.get_pos();
                last_rot = sel_item.get_rot();
            }

            if (Input.GetMouseButtonUp(0)) {
                // place item on grid
                if (sel_grid == null) {
                    // Releasing outside any grid sends a held item back to where it was picked up.
                    if(sel_item != null && last_grid != null) {
                        place_last_pos(sel_item);
                        null_sel_item();
                    }
                    
                    return;
                }
                if (sel_item != null) {
                    // The move is queued only after the grid accepts the item; the action records
                    // grid id, container slot, cell and rotation.
                    if (sel_grid.place_item(sel_item, grid_pos)) {
                        action.to a = new action.to();
                        a.id = sel_grid.id;
                        a.container = sel_grid.slot_id;
                        a.location = new item.location {
                            x = grid_pos.x,
                            y = grid_pos.y,
                            r = sel_item.get_rot(),
                        };

                        profile.main.Instance.item_move(sel_item.item.id, a);
                    } else {
                        // return item in last pos
                        place_last_pos(sel_item);
                    }
                    
                    null_sel_item();
                }
            }
            
            if (sel_item != null) {
                drag_item();
            }
        }

        public item.inventory create_item() {
            // New items go under the selection parent, so set_sel_parent has to be called before
            // items are created.
            return Instantiate(item_prefab, sel_item_parent).GetComponent<item.inventory>();
        }

        private void place_last_pos(item.inventory i) {
            // Restoring the pickup rotation first gives back the footprint the item had at the
            // saved cell.
            if(i.get_rot() != this.last_rot) {
                i.rotate();
            }

            last_grid.place_item(i, this.last_pos);
        }

        private void on_rotate(InputAction.CallbackContext ctx) {
            if (sel_item == null) return;
            sel_item.rotate();
        }

        private void on_delete(InputAction.CallbackContext ctx) {
            if (sel_grid == null) return;
            Vector2Int pos = sel_grid.get_tile_pos(Input.mousePosition);
            // Delete only queues a remove action; the object is destroyed when the save reply
            // lists its id.
            item.inventory item = sel_grid.get_item(pos);

            if (item == null) return;
            profile.main.Instance.item_remove(item.item.id);
        }

        private void drag_item() {
            sel_item_rt.position = Input.mousePosition;
        }

        public void set_grid(grid g) {
            sel_grid = g;
        }
        
        private void set_item(item.inventory i) {
            sel_item = i;
            sel_item_rt = sel_item.get_rt();
            sel_item_rt.SetParent(sel_item_parent);
        }

        private void null_sel_item() {
            sel_item = null;
            sel_item_rt = null;
        }

        public void place_item(item.inventory item, string parent, string slot, item.location loc) {
            // Each grid whose id matches parent puts the item into its child grid for slot. rotate
            // toggles, so a freshly created item ends up rotated when loc.r is set.
            foreach(grid g in FindObjectsOfType<grid>()) {
                if(g.id == parent) {
                    if (loc.r) {
                        item.rotate();
                    }
                    g.get_chld_grid(slot).place_item(item, new Vector2Int(loc.x, loc.y));
                }
            }
        }

        public void delete_item(item.inventory item) {
            Destroy(item.gameObject);
        }

        public void delete_item(string id) {
            foreach (item.inventory item in FindObjectsOfType<item.inventory>()) {
                if(item.item.id == id) {
                    Destroy(item.gameObject);
                }
            }
        }

        public void set_sel_parent(Transform t) {
            this.sel_item_parent = t;
        }

        public void set_items(Dictionary<string, item.data> d) {
            this.items = d;
        }

        public Dictionary<string, item.data> get_items() {
            return items;
        }

        public item.data get_item(string id) {
            // Indexes the dictionary directly, so set_items must have run first, and an unknown id
            // throws KeyNotFoundException.
            return items[id];
        }

        private void OnEnable() {
            // A new input_actions is created on each enable and disposed on disable, so handlers
            // are bound and unbound in pairs.
            input = new input_actions();

            input.inv.rotate.performed += on_rotate;
            input.inv.delete.performed += on_delete;

            input.Enable();
        }

        private void OnDisable() {
            if(input == null) return;
            input.inv.rotate.performed -= on_rotate;
            input.inv.delete.performed -= on_delete;
            
            input.Disable();
            input.Dispose();
        }
    }
}
